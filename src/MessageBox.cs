/*
 * Gives native callers a message box object. ConstructMessageBoxImp fills a block with its own
 * two-slot vtable and a GCHandle to a managed AdMessageBox. Show converts the native strings and
 * button flags for the managed call, then converts the answer back. DestructMessageBoxImp frees
 * the handle.
 */
using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
	internal unsafe static AdMessageBoxImp* ConstructMessageBoxImp(AdMessageBoxImp* r)
	{
		// The two vtable slots sit in the block's last 16 bytes, so the block carries its own
		// IMessageBox vtable.
		void** vtable = (void**)((byte*)r + 16);
		vtable[0] = (delegate*<AdMessageBoxImp*, HWND__*, char*, char*, int, int>)&Show;
		vtable[1] = (delegate*<AdMessageBoxImp*, char*, int, int>)&GetMessageBoxText;
		// The slots start at offset 16; 16 + 2 × 8 = 32 bytes, the declared size of
		// AdMessageBoxImp.
		r->vtable = vtable;
		// The handle keeps the managed box alive while only native memory refers to it; it is
		// freed once, in DestructMessageBoxImp.
		r->messageBox = (void*)GCHandle.ToIntPtr(GCHandle.Alloc(new Autodesk.UICore.AdMessageBox()));
		return r;
	}

	internal unsafe static void DestructMessageBoxImp(AdMessageBoxImp* r)
	{
		GCHandle.FromIntPtr((IntPtr)r->messageBox).Free();
	}

	internal unsafe static int Show(AdMessageBoxImp* r, HWND__* hOwner, char* pszText, char* pszCaption, int buttons)
	{
		Autodesk.UICore.AdMessageBox messageBox = (Autodesk.UICore.AdMessageBox)GCHandle.FromIntPtr((IntPtr)r->messageBox).Target;
		Autodesk.UICore.AdMessageBox.StandardButton answer = messageBox.Show((IntPtr)hOwner, WcharToString(pszText), WcharToString(pszCaption), (Autodesk.UICore.AdMessageBox.StandardButton)ConvertButtons(buttons));
		// ConvertButtons is applied in both directions: native flags to StandardButton on the way
		// in, and the answer back to an int.
		return ConvertButtons(answer);
	}
}
