/*
 * Backs each native task dialog with a managed Autodesk.Windows.TaskDialog, reached through a
 * GCHandle stored in the Imp block. ConstructTaskDialogImp allocates that handle and clears the
 * callback data and the text buffer. Each ImpSet method resolves the managed dialog through
 * GetTaskDialog, copies one native value into it (strings via WcharToString) and returns 1; the
 * icon setters return 0 when no icon is found. ShowManagedTaskDialog installs the callback, shows
 * the dialog and copies its results to whichever out-pointers are given. ImpLoadTaskDialogFromXaml
 * can swap the handle's target, and DestructTaskDialogImp frees the text buffer and the handle.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;

internal partial class Module1
{
	internal unsafe static Autodesk.Windows.TaskDialog GetTaskDialog(AdTaskDialogImp* r)
	{
		// Valid only between ConstructTaskDialogImp and DestructTaskDialogImp, while the handle is
		// allocated.
		return (Autodesk.Windows.TaskDialog)GCHandle.FromIntPtr((IntPtr)r->dialog).Target;
	}

	internal unsafe static AdTaskDialogImp* ConstructTaskDialogImp(AdTaskDialogImp* r, AdTaskDialog* owner)
	{
		// The handle keeps the managed dialog alive until DestructTaskDialogImp frees it.
		r->dialog = (void*)GCHandle.ToIntPtr(GCHandle.Alloc(new Autodesk.Windows.TaskDialog()));
		r->owner = owner;
		r->callbackData = 0L;
		// A null text tells DestructTaskDialogImp and ImpGetTaskDialogText that there is no buffer
		// to free yet.
		r->text = null;
		return r;
	}

	internal unsafe static void DestructTaskDialogImp(AdTaskDialogImp* r)
	{
		if (r->text != null)
		{
			// Frees the buffer left by the last ImpGetTaskDialogText call.
			delete(r->text);
		}
		GCHandle.FromIntPtr((IntPtr)r->dialog).Free();
	}

	internal unsafe static int ImpSetTaskDialogIndex(AdTaskDialogImp* r, int index)
	{
		GetTaskDialog(r).Index = index;
		return 1;
	}

	internal unsafe static int ImpSetTaskDialogFlags(AdTaskDialogImp* r, int val)
	{
		GetTaskDialog(r).Flags = val;
		return 1;
	}

	internal unsafe static int ImpSetTaskDialogWindowTitle(AdTaskDialogImp* r, char* pszVal)
	{
		GetTaskDialog(r).WindowTitle = WcharToString(pszVal);
		return 1;
	}

	internal unsafe static int ImpSetTaskDialogMainInstruction(AdTaskDialogImp* r, char* pszVal)
	{
		GetTaskDialog(r).MainInstruction = WcharToString(pszVal);
		return 1;
	}

	internal unsafe static int ImpSetTaskDialogContentText(AdTaskDialogImp* r, char* pszVal)
	{
		GetTaskDialog(r).ContentText = WcharToString(pszVal);
		return 1;
	}

	internal unsafe static int ImpSetTaskDialogVerification(AdTaskDialogImp* r, int bVerification)
	{
		// Any nonzero value counts as checked; for example, 2 gives true.
		GetTaskDialog(r).VerificationChecked = bVerification != 0;
		return 1;
	}

	internal unsafe static int ImpSetTaskDialogFooterHyperlink(AdTaskDialogImp* r, char* pszVal)
	{
		GetTaskDialog(r).FooterHyperlink = WcharToString(pszVal);
		return 1;
	}

	internal unsafe static int ImpSetTaskDialogCollapsedControlText(AdTaskDialogImp* r, char* pszVal)
	{
		GetTaskDialog(r).CollapsedControlText = WcharToString(pszVal);
		return 1;
	}

	internal unsafe static int ImpSetTaskDialogMainIcon(AdTaskDialogImp* r, HICON__* hIcon)
	{
		GetTaskDialog(r).MainIcon = GetIcon(hIcon);
		return 1;
	}

	internal unsafe static int ImpSetTaskDialogId(AdTaskDialogImp* r, char* pszVal)
	{
		GetTaskDialog(r).Id = WcharToString(pszVal);
		return 1;
	}

	internal unsafe static int ImpSetTaskDialogHelpTopic(AdTaskDialogImp* r, char* pszVal)
	{
		GetTaskDialog(r).HelpTopic = WcharToString(pszVal);
		return 1;
	}

	internal unsafe static int ImpSetTaskDialogFooterText(AdTaskDialogImp* r, char* pszVal)
	{
		GetTaskDialog(r).FooterText = WcharToString(pszVal);
		return 1;
	}

	internal unsafe static int ImpSetTaskDialogVerificationText(AdTaskDialogImp* r, char* pszVal)
	{
		GetTaskDialog(r).VerificationText = WcharToString(pszVal);
		return 1;
	}

	internal unsafe static int ImpSetTaskDialogCheckBoxText(AdTaskDialogImp* r, char* pszVal)
	{
		GetTaskDialog(r).ExtraCheckBoxText = WcharToString(pszVal);
		return 1;
	}

	internal unsafe static int ImpSetTaskDialogExpandedInformation(AdTaskDialogImp* r, char* pszVal)
	{
		GetTaskDialog(r).ExpandedInformation = WcharToString(pszVal);
		return 1;
	}

	internal unsafe static int ImpSetTaskDialogExpandedControlText(AdTaskDialogImp* r, char* pszVal)
	{
		GetTaskDialog(r).ExpandedControlText = WcharToString(pszVal);
		return 1;
	}

	internal unsafe static int ImpSetTaskDialogCommonButtons(AdTaskDialogImp* r, int val)
	{
		GetTaskDialog(r).CommonButtons = val;
		return 1;
	}

	internal unsafe static int ImpSetTaskDialogButtons(AdTaskDialogImp* r, _TASKDIALOG_BUTTON* pButtons, int nButtons)
	{
		Autodesk.Windows.TaskDialog dialog = GetTaskDialog(r);
		// Clearing first makes each call replace the list rather than append to it. A count of 0
		// or less leaves the list empty; otherwise pButtons must hold nButtons entries.
		dialog.Buttons.Clear();
		for (int i = 0; i < nButtons; i++)
		{
			dialog.Buttons.Add(new Autodesk.Windows.TaskDialogButton(pButtons[i].nButtonID, WcharToString(pButtons[i].pszButtonText)));
		}
		return 1;
	}

	internal unsafe static int ImpSetTaskDialogRadioButtons(AdTaskDialogImp* r, _TASKDIALOG_BUTTON* pButtons, int nButtons)
	{
		Autodesk.Windows.TaskDialog dialog = GetTaskDialog(r);
		// Same replace-not-append rule as for the push buttons.
		dialog.RadioButtons.Clear();
		for (int i = 0; i < nButtons; i++)
		{
			dialog.RadioButtons.Add(new Autodesk.Windows.TaskDialogButton(pButtons[i].nButtonID, WcharToString(pButtons[i].pszButtonText)));
		}
		return 1;
	}

	internal unsafe static int ImpSetTaskDialogFooterIcon(AdTaskDialogImp* r, char* val, HINSTANCE__* hInstance)
	{
		System.Drawing.Icon icon = GetIconFromResource(val, hInstance);
		// When no icon is found, FooterIcon keeps its previous value.
		if (icon == null)
		{
			return 0;
		}
		GetTaskDialog(r).FooterIcon = icon;
		return 1;
	}

	internal unsafe static int ImpSetTaskDialogFooterIcon(AdTaskDialogImp* r, char* val)
	{
		// This overload looks up the icon with a null instance handle.
		return ImpSetTaskDialogFooterIcon(r, val, null);
	}

	internal unsafe static int ImpSetTaskDialogResource(AdTaskDialogImp* r, char* val, HINSTANCE__* hInstance)
	{
		System.Drawing.Icon icon = GetIconFromResource(val, hInstance);
		if (icon == null)
		{
			return 0;
		}
		// Sets WindowIcon; when no icon is found, it returns 0 and leaves WindowIcon unchanged.
		GetTaskDialog(r).WindowIcon = icon;
		return 1;
	}

	internal unsafe static int ImpSetTaskDialogResource(AdTaskDialogImp* r, char* val)
	{
		return ImpSetTaskDialogResource(r, val, null);
	}

	internal unsafe static int ImpSetTaskDialogDefaultRadioButton(AdTaskDialogImp* r, int nId)
	{
		GetTaskDialog(r).DefaultRadioButton = nId;
		return 1;
	}

	internal unsafe static int ImpSetTaskDialogDefaultButton(AdTaskDialogImp* r, int nId)
	{
		GetTaskDialog(r).DefaultButton = nId;
		return 1;
	}

	internal unsafe static int ImpSetTaskDialogWidth(AdTaskDialogImp* r, uint nVal)
	{
		GetTaskDialog(r).Width = nVal;
		return 1;
	}

	internal unsafe static int ImpSetTaskDialogCallbackData(AdTaskDialogImp* r, long pCallbackData)
	{
		// Stored only in the Imp, not on the managed dialog; HandleTaskDialogCallback passes it to
		// the verification handler.
		r->callbackData = pCallbackData;
		return 1;
	}

	internal unsafe static int ShowManagedTaskDialog(AdTaskDialogImp* r, HWND__* hParent, bool* bVerificationFlagChecked, int* nRadioButtonResult, bool* bExtraCheckBoxChecked)
	{
		Autodesk.Windows.TaskDialog dialog = GetTaskDialog(r);
		// The callback and its data are set again on every show.
		dialog.Callback = TaskDialogCallbackXp;
		// The Imp's own address, as a long, so the callback can get back to this Imp and its
		// callbackData.
		dialog.CallbackData = (long)r;
		int result = dialog.Show((IntPtr)hParent);
		// Each result is written only when its pointer is non-null.
		if (bVerificationFlagChecked != null)
		{
			*bVerificationFlagChecked = dialog.VerificationChecked;
		}
		if (nRadioButtonResult != null)
		{
			*nRadioButtonResult = dialog.RadioButtonResult;
		}
		if (bExtraCheckBoxChecked != null)
		{
			*bExtraCheckBoxChecked = dialog.ExtraCheckBoxChecked;
		}
		return result;
	}

	internal unsafe static int ImpShowTaskDialog(AdTaskDialogImp* r, HWND__* hParent, bool* bVerificationFlagChecked, int* nRadioButtonResult)
	{
		// The extra-checkbox result is not requested here.
		return ShowManagedTaskDialog(r, hParent, bVerificationFlagChecked, nRadioButtonResult, null);
	}

	internal unsafe static int ImpShowTaskDialog(AdTaskDialogImp* r, HWND__* hParent)
	{
		return ShowManagedTaskDialog(r, hParent, null, null, null);
	}

	internal unsafe static char* ImpGetTaskDialogText(AdTaskDialogImp* r)
	{
		// The buffer stays with the Imp until the next call or DestructTaskDialogImp.
		string text = GetTaskDialog(r).ContentText ?? "";
		if (r->text != null)
		{
			delete(r->text);
		}
		// One extra char for the terminator. "Purging 7 layers" has 16 chars, so 17 chars are
		// allocated, 32 bytes are copied, and the terminator goes at index 16.
		r->text = AllocateChars(null, (ulong)text.Length + 1);
		fixed (char* source = text)
		{
			// memmove counts bytes, so the length is doubled for UTF-16 chars.
			memmove(r->text, source, (ulong)text.Length * 2);
		}
		r->text[text.Length] = '\0';
		return r->text;
	}

	internal unsafe static void* AllocateLargeBlock(ulong size)
	{
		return @new(size);
	}

	internal unsafe static int ImpLoadTaskDialogFromXaml(AdTaskDialogImp* r, char* pszXamlFile, char* pszDictKey, TASKDIALOG_KEYVALUE* pKeyValues, int nKeyValues)
	{
		// A root that is not a dictionary, a missing key, or an entry that is not a TaskDialog all
		// give null, so the method returns 0 and leaves the handle untouched.
		IDictionary dictionary = System.Xaml.XamlServices.Load(WcharToString(pszXamlFile)) as IDictionary;
		Autodesk.Windows.TaskDialog dialog = dictionary?[WcharToString(pszDictKey)] as Autodesk.Windows.TaskDialog;
		if (dialog == null)
		{
			return 0;
		}
		// For every public instance property that holds a non-null string, each key is replaced by
		// its value in order; later pairs see the result of earlier ones. Example: "Delete {n}
		// layers" with {n}→7 becomes "Delete 7 layers".
		foreach (PropertyInfo property in typeof(Autodesk.Windows.TaskDialog).GetProperties(BindingFlags.Instance | BindingFlags.Public))
		{
			if (property.GetValue(dialog) is string value)
			{
				for (int i = 0; i < nKeyValues; i++)
				{
					value = value.Replace(WcharToString(pKeyValues[i].key), WcharToString(pKeyValues[i].value));
				}
				property.SetValue(dialog, value);
			}
		}
		GCHandle handle = GCHandle.FromIntPtr((IntPtr)r->dialog);
		// GCHandle is a struct, but setting Target changes the handle's shared entry, so the Imp
		// now reaches the loaded dialog and settings made earlier no longer apply.
		handle.Target = dialog;
		return 1;
	}
}
