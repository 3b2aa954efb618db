/*
 * Connects task-dialog notifications to a verification handler that the application registers,
 * kept behind the GCHandle slot in VerificationHandler. SetTaskDialogVerificationHandler allocates
 * that slot on first use and stores a wrapper around the native handler, or null.
 * GetTaskDialogVerificationHandler reads the handler back. On each notification,
 * HandleTaskDialogCallback returns false at once when no handler is set. Otherwise it binds the
 * live managed dialog to a temporary AdActiveTaskDialog, calls the handler, and frees the wrapper
 * afterwards. The ImpSet/ImpEnable methods act on whatever dialog that wrapper has bound, and do
 * nothing (or return false) when none is bound.
 */
using System.Runtime.InteropServices;
using HandleSlots;

internal partial class Module1
{
	// The module's slot for the application's verification handler.
	internal static VerificationHandle VerificationHandler;

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HandleTaskDialogCallback(AdTaskDialogImp* r, Autodesk.Windows.ActiveTaskDialog dlg, Autodesk.Windows.TaskDialogCallbackArgs args)
	{
		// With no handler registered, no wrapper is built and the notification is answered false.
		if (GetTaskDialogVerificationHandler() == null)
		{
			return false;
		}
		AdActiveTaskDialog active;
		// The finally block frees both the handle and the 24-byte block, which is the size of
		// AdImpActiveTaskDialog, even when the handler throws.
		ConstructActiveTaskDialog(&active);
		try
		{
			// Binding dlg lets the handler's SetActiveTaskDialog calls reach this dialog; the
			// binding is released on return, so the handler must not keep the pointer.
			AssignActiveDialog(&active.imp->dialog, dlg);
			fixed (VerificationHandle* handler = &VerificationHandler)
			{
				// r->callbackData is 0 unless ImpSetTaskDialogCallbackData set it.
				return GetVerificationHandler(handler).Verify(&active, args.Notification, args.ButtonId, r->callbackData);
			}
		}
		finally
		{
			FreeActiveDialogHandle(&active.imp->dialog);
			delete(active.imp, 24uL);
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HandleTaskDialogCallback(AdTaskDialogImp* r, HWND__* hwnd, uint msg, ulong wParam, long lParam)
	{
		Autodesk.Windows.ActiveTaskDialog dlg = new Autodesk.Windows.ActiveTaskDialog(GetTaskDialog(r));
		// msg becomes Notification and wParam becomes ButtonId; casting to int keeps only the low
		// 32 bits of wParam.
		return HandleTaskDialogCallback(r, dlg, new Autodesk.Windows.TaskDialogCallbackArgs { Notification = (int)msg, ButtonId = (int)wParam });
	}

	internal unsafe static AdImpActiveTaskDialog* ConstructActiveTaskDialogImp(AdImpActiveTaskDialog* r, AdActiveTaskDialog* owner)
	{
		// The slot must exist before GetActiveDialog reads it.
		AllocActiveDialogHandle(&r->dialog);
		r->owner = owner;
		return r;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ImpSetActiveTaskDialogContent(AdImpActiveTaskDialog* r, char* content)
	{
		Autodesk.Windows.ActiveTaskDialog dialog = GetActiveDialog(&r->dialog);
		// Null when nothing is bound, for example a wrapper constructed outside a callback.
		if (dialog == null)
		{
			return false;
		}
		dialog.SetContent(WcharToString(content));
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ImpSetActiveTaskDialogMainInstruction(AdImpActiveTaskDialog* r, char* mainInstruction)
	{
		Autodesk.Windows.ActiveTaskDialog dialog = GetActiveDialog(&r->dialog);
		if (dialog == null)
		{
			return false;
		}
		dialog.SetMainInstruction(WcharToString(mainInstruction));
		return true;
	}

	internal unsafe static void ImpEnableActiveTaskDialogButton(AdImpActiveTaskDialog* r, int buttonId, [MarshalAs(UnmanagedType.U1)] bool enable)
	{
		// The null-conditional call makes this a no-op when no dialog is bound.
		GetActiveDialog(&r->dialog)?.EnableButton(buttonId, enable);
	}

	internal unsafe static void ImpSetActiveTaskDialogVerificationState(AdImpActiveTaskDialog* r, [MarshalAs(UnmanagedType.U1)] bool checkedState, [MarshalAs(UnmanagedType.U1)] bool setKeyboardFocusToCheckBox)
	{
		GetActiveDialog(&r->dialog)?.SetVerificationCheckBox(checkedState, setKeyboardFocusToCheckBox);
	}

	internal unsafe static AdTaskDialogVerificationHandler* GetTaskDialogVerificationHandler()
	{
		fixed (VerificationHandle* handler = &VerificationHandler)
		{
			// A null in the raw 8-byte slot means it was never allocated, so there is no GCHandle
			// to look up.
			if (*(void**)handler == null)
			{
				return null;
			}
			return GetVerificationHandler(handler)?.Handler;
		}
	}

	internal unsafe static void SetTaskDialogVerificationHandler(AdTaskDialogVerificationHandler* pVerification)
	{
		fixed (VerificationHandle* handler = &VerificationHandler)
		{
			if (*(void**)handler == null)
			{
				// Allocated only on the first set; later calls reuse the same slot.
				AllocVerificationHandle(handler);
			}
			// Passing null clears the handler but keeps the slot allocated.
			AssignVerificationHandler(handler, pVerification == null ? null : new AdTaskDialogVerificationHandlerImp(pVerification));
		}
	}
}
