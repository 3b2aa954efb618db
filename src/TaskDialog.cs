using System;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;

internal partial class Module1
{
	internal unsafe static Autodesk.Windows.TaskDialog GetTaskDialog(AdTaskDialogImp* r)
	{
		return (Autodesk.Windows.TaskDialog)GCHandle.FromIntPtr((IntPtr)r->dialog).Target;
	}

	internal unsafe static AdTaskDialogImp* ks(AdTaskDialogImp* r, AdTaskDialog* owner)
	{
		r->dialog = (void*)GCHandle.ToIntPtr(GCHandle.Alloc(new Autodesk.Windows.TaskDialog()));
		r->owner = owner;
		r->callbackData = 0L;
		r->text = null;
		return r;
	}

	internal unsafe static void kt(AdTaskDialogImp* r)
	{
		if (r->text != null)
		{
			delete(r->text);
		}
		GCHandle.FromIntPtr((IntPtr)r->dialog).Free();
	}

	internal unsafe static int ku(AdTaskDialogImp* r, int index)
	{
		GetTaskDialog(r).Index = index;
		return 1;
	}

	internal unsafe static int kz(AdTaskDialogImp* r, int val)
	{
		GetTaskDialog(r).Flags = val;
		return 1;
	}

	internal unsafe static int la(AdTaskDialogImp* r, char* pszVal)
	{
		GetTaskDialog(r).WindowTitle = WcharToString(pszVal);
		return 1;
	}

	internal unsafe static int lb(AdTaskDialogImp* r, char* pszVal)
	{
		GetTaskDialog(r).MainInstruction = WcharToString(pszVal);
		return 1;
	}

	internal unsafe static int lc(AdTaskDialogImp* r, char* pszVal)
	{
		GetTaskDialog(r).ContentText = WcharToString(pszVal);
		return 1;
	}

	internal unsafe static int ld(AdTaskDialogImp* r, int bVerification)
	{
		GetTaskDialog(r).VerificationChecked = bVerification != 0;
		return 1;
	}

	internal unsafe static int le(AdTaskDialogImp* r, char* pszVal)
	{
		GetTaskDialog(r).FooterHyperlink = WcharToString(pszVal);
		return 1;
	}

	internal unsafe static int lg(AdTaskDialogImp* r, char* pszVal)
	{
		GetTaskDialog(r).CollapsedControlText = WcharToString(pszVal);
		return 1;
	}

	internal unsafe static int lh(AdTaskDialogImp* r, HICON__* hIcon)
	{
		GetTaskDialog(r).MainIcon = GetIcon(hIcon);
		return 1;
	}

	internal unsafe static int lj(AdTaskDialogImp* r, char* pszVal)
	{
		GetTaskDialog(r).Id = WcharToString(pszVal);
		return 1;
	}

	internal unsafe static int ll(AdTaskDialogImp* r, char* pszVal)
	{
		GetTaskDialog(r).HelpTopic = WcharToString(pszVal);
		return 1;
	}

	internal unsafe static int ln(AdTaskDialogImp* r, char* pszVal)
	{
		GetTaskDialog(r).FooterText = WcharToString(pszVal);
		return 1;
	}

	internal unsafe static int lo(AdTaskDialogImp* r, char* pszVal)
	{
		GetTaskDialog(r).VerificationText = WcharToString(pszVal);
		return 1;
	}

	internal unsafe static int lp(AdTaskDialogImp* r, char* pszVal)
	{
		GetTaskDialog(r).ExtraCheckBoxText = WcharToString(pszVal);
		return 1;
	}

	internal unsafe static int lr(AdTaskDialogImp* r, char* pszVal)
	{
		GetTaskDialog(r).ExpandedInformation = WcharToString(pszVal);
		return 1;
	}

	internal unsafe static int ls(AdTaskDialogImp* r, char* pszVal)
	{
		GetTaskDialog(r).ExpandedControlText = WcharToString(pszVal);
		return 1;
	}

	internal unsafe static int lu(AdTaskDialogImp* r, int val)
	{
		GetTaskDialog(r).CommonButtons = val;
		return 1;
	}

	internal unsafe static int lx(AdTaskDialogImp* r, _TASKDIALOG_BUTTON* pButtons, int nButtons)
	{
		Autodesk.Windows.TaskDialog dialog = GetTaskDialog(r);
		dialog.Buttons.Clear();
		for (int i = 0; i < nButtons; i++)
		{
			dialog.Buttons.Add(new Autodesk.Windows.TaskDialogButton(pButtons[i].nButtonID, WcharToString(pButtons[i].pszButtonText)));
		}
		return 1;
	}

	internal unsafe static int ly(AdTaskDialogImp* r, _TASKDIALOG_BUTTON* pButtons, int nButtons)
	{
		Autodesk.Windows.TaskDialog dialog = GetTaskDialog(r);
		dialog.RadioButtons.Clear();
		for (int i = 0; i < nButtons; i++)
		{
			dialog.RadioButtons.Add(new Autodesk.Windows.TaskDialogButton(pButtons[i].nButtonID, WcharToString(pButtons[i].pszButtonText)));
		}
		return 1;
	}

	internal unsafe static int lz(AdTaskDialogImp* r, char* val, HINSTANCE__* hInstance)
	{
		System.Drawing.Icon icon = GetIconFromResource(val, hInstance);
		if (icon == null)
		{
			return 0;
		}
		GetTaskDialog(r).FooterIcon = icon;
		return 1;
	}

	internal unsafe static int lz(AdTaskDialogImp* r, char* val)
	{
		return lz(r, val, null);
	}

	internal unsafe static int mb(AdTaskDialogImp* r, char* val, HINSTANCE__* hInstance)
	{
		System.Drawing.Icon icon = GetIconFromResource(val, hInstance);
		if (icon == null)
		{
			return 0;
		}
		GetTaskDialog(r).WindowIcon = icon;
		return 1;
	}

	internal unsafe static int mb(AdTaskDialogImp* r, char* val)
	{
		return mb(r, val, null);
	}

	internal unsafe static int md(AdTaskDialogImp* r, int nId)
	{
		GetTaskDialog(r).DefaultRadioButton = nId;
		return 1;
	}

	internal unsafe static int me(AdTaskDialogImp* r, int nId)
	{
		GetTaskDialog(r).DefaultButton = nId;
		return 1;
	}

	internal unsafe static int mi(AdTaskDialogImp* r, uint nVal)
	{
		GetTaskDialog(r).Width = nVal;
		return 1;
	}

	internal unsafe static int ml(AdTaskDialogImp* r, long pCallbackData)
	{
		r->callbackData = pCallbackData;
		return 1;
	}

	internal unsafe static int mn(AdTaskDialogImp* r, HWND__* hParent, bool* bVerificationFlagChecked, int* nRadioButtonResult, bool* bExtraCheckBoxChecked)
	{
		Autodesk.Windows.TaskDialog dialog = GetTaskDialog(r);
		dialog.Callback = TaskDialogCallbackXp;
		dialog.CallbackData = (long)r;
		int result = dialog.Show((IntPtr)hParent);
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

	internal unsafe static int mm(AdTaskDialogImp* r, HWND__* hParent, bool* bVerificationFlagChecked, int* nRadioButtonResult)
	{
		return mn(r, hParent, bVerificationFlagChecked, nRadioButtonResult, null);
	}

	internal unsafe static int mm(AdTaskDialogImp* r, HWND__* hParent)
	{
		return mn(r, hParent, null, null, null);
	}

	internal unsafe static char* ms(AdTaskDialogImp* r)
	{
		// The buffer stays with the Imp until the next call or kt.
		string text = GetTaskDialog(r).ContentText ?? "";
		if (r->text != null)
		{
			delete(r->text);
		}
		r->text = AllocateChars(null, (ulong)text.Length + 1);
		fixed (char* source = text)
		{
			memmove(r->text, source, (ulong)text.Length * 2);
		}
		r->text[text.Length] = '\0';
		return r->text;
	}

	internal unsafe static void* nz(ulong p0)
	{
		return @new(p0);
	}

	internal unsafe static int kw(AdTaskDialogImp* r, char* pszXamlFile, char* pszDictKey, TASKDIALOG_KEYVALUE* pKeyValues, int nKeyValues)
	{
		IDictionary dictionary = System.Xaml.XamlServices.Load(WcharToString(pszXamlFile)) as IDictionary;
		Autodesk.Windows.TaskDialog dialog = dictionary?[WcharToString(pszDictKey)] as Autodesk.Windows.TaskDialog;
		if (dialog == null)
		{
			return 0;
		}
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
		handle.Target = dialog;
		return 1;
	}
}
