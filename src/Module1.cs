/*
 * Connects native-style pointer calls to the managed TaskDialog, ActiveTaskDialog and
 * HideableDialogSettingsDictionary objects, and also keeps the module's load, unload, lock and
 * exit-list state. Native wrapper structs keep an implementation pointer in their first slot. The
 * public wrappers read that slot and forward to Imp functions, which turn null-terminated wide
 * strings into .NET strings and act on the managed objects. Managed objects are reached from
 * native memory through GCHandles whose IntPtr sits in a struct's first slot: Alloc creates the
 * handle, Set or Assign changes its target, Get or Read casts the target back, and Free releases
 * it and zeroes the slot. Module load goes through InitializeLanguageSupport, which raises
 * LoadedDomainCount before RunLoadStages. DomainUnload and Cleanup lower that count, run the exit
 * callbacks, and call UninitializeInDefaultDomain when the count reaches zero.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using HandleSlots;
using std;

internal partial class Module1
{
	/// <summary>
	/// Acts as the once-only guard for DomainUnload. Interlocked.Exchange writes 1 and returns the
	/// old value, so only the caller that saw 0 does the exit work. ResetExitHandled sets it back
	/// to 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int ExitHandled;

	/// <summary>
	/// This field and the three other Progress fields each have a Reset method below that sets them
	/// to Progress.NotStarted.
	/// </summary>
	[FixedAddressValueType]
	internal static Progress NativeInitProgress;

	[FixedAddressValueType]
	internal static Progress VtableInitProgress;

	/// <summary>
	/// DomainUnload does nothing while this is 0. ResetAppDomainInitialized sets it back to 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int AppDomainInitialized;

	[FixedAddressValueType]
	internal static bool DefaultDomainFlag;

	[FixedAddressValueType]
	internal static Progress PerProcessNativeProgress;

	[FixedAddressValueType]
	internal static Progress PerProcessVtableProgress;

	/// <summary>
	/// _initatexit_app_domain sets this equal to __onexitbegin_app_domain, the encoded address of a
	/// freshly allocated block.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static void* __onexitend_app_domain;

	/// <summary>
	/// Holds the IntPtr form of the GCHandle for the module lock object. While it is null,
	/// GetLockHandle returns null instead of a boxed GCHandle.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static void* LockHandle;

	/// <summary>
	/// Counts InitializeLock calls not yet matched by TerminateLock. AddLockReference resets it to
	/// 0 whenever it creates a new lock object. The release that brings it to exactly 0 frees the
	/// lock handle.
	/// </summary>
	[FixedAddressValueType]
	internal static int LockRefCount;

	/// <summary>
	/// Holds the app-domain exit list capacity in entries. It is set to 32 alongside a 256-byte
	/// block, which is 8 bytes per entry.
	/// </summary>
	[FixedAddressValueType]
	internal static ulong __exit_list_size_app_domain;

	/// <summary>
	/// Holds the begin of the app-domain exit list in the form EncodePointer returns, as stored by
	/// _initatexit_app_domain.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static void* __onexitbegin_app_domain;

	[DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* DecodePointer(void* _Ptr);

	/// <summary>
	/// _initatexit_m and _initatexit_app_domain store their 256-byte block address in this encoded
	/// form. The value is only usable as an address after DecodePointer.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* EncodePointer(void* _Ptr);

	[DllImport("msvcrt.dll", EntryPoint = "wcsncpy_s", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int wcsncpy_s(char* p0, ulong p1, char* p2, ulong p3);

	[DllImport("msvcrt.dll", EntryPoint = "free")]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void delete(void* p0, ulong p1);

	/// <summary>
	/// Every Construct path below checks this result for null before constructing into the block.
	/// </summary>
	[DllImport("msvcrt.dll", EntryPoint = "malloc")]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* @new(ulong p0);

	/// <summary>
	/// Each icon setter in this file turns a null result from this call into a 0 or null return
	/// instead of forwarding it.
	/// </summary>
	[DllImport("USER32.dll", EntryPoint = "LoadIconW", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern HICON__* LoadIconW(HINSTANCE__* p0, char* p1);

	[DllImport("KERNEL32.dll", EntryPoint = "GetVersionExW", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int GetVersionExW(_OSVERSIONINFOW* p0);

	[DllImport("USER32.dll", EntryPoint = "SendMessageW", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern long SendMessageW(HWND__* p0, uint p1, ulong p2, long p3);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* qs(ulong p0);

	[DllImport("USER32.dll", EntryPoint = "GetParent", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern HWND__* GetParent(HWND__* p0);

	[DllImport("USER32.dll", EntryPoint = "GetWindowLongW", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int GetWindowLongW(HWND__* p0, int p1);

	[DllImport("KERNEL32.dll", EntryPoint = "LoadLibraryW", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern HINSTANCE__* LoadLibraryW(char* p0);

	[DllImport("msvcrt.dll", EntryPoint = "memmove", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* memmove(void* p0, void* p1, ulong p2);

	[DllImport("msvcrt.dll", EntryPoint = "qt", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void qt(sbyte* p0);

	[DllImport("msvcrt.dll", EntryPoint = "__CxxUnregisterExceptionObject", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void __CxxUnregisterExceptionObject(void* p0, int p1);

	[DllImport("msvcrt.dll", EntryPoint = "__CxxQueryExceptionSize", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int __CxxQueryExceptionSize();

	[DllImport("msvcrt.dll", EntryPoint = "__CxxDetectRethrow", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int __CxxDetectRethrow(void* p0);

	[DllImport("msvcrt.dll", EntryPoint = "__CxxRegisterExceptionObject", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int __CxxRegisterExceptionObject(void* p0, void* p1);

	[DllImport("msvcrt.dll", EntryPoint = "__CxxExceptionFilter", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void qu(void* p0);

	[DllImport("msvcrt.dll", EntryPoint = "_invalid_parameter_noinfo_noreturn", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _invalid_parameter_noinfo_noreturn();

	[DllImport("msvcrt.dll", EntryPoint = "free")]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void delete(void* p0);

	[DllImport("msvcrt.dll", EntryPoint = "__std_exception_copy", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void __std_exception_copy(__std_exception_data* p0, __std_exception_data* p1);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void qu(void* p0, ulong p1);

	[DllImport("msvcrt.dll", EntryPoint = "__std_exception_destroy", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void __std_exception_destroy(__std_exception_data* p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* _getFiberPtrId();

	[DllImport("msvcrt.dll", EntryPoint = "_cexit", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _cexit();

	[DllImport("KERNEL32.dll", EntryPoint = "Sleep", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void Sleep(uint p0);

	[DllImport("msvcrt.dll", EntryPoint = "abort", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void abort();

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void __security_init_cookie();

	[DllImport("msvcrt.dll", EntryPoint = "__FrameUnwindFilter", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

	[DllImport("msvcrt.dll", EntryPoint = "terminate", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void terminate();

	internal unsafe static int GetMessageBoxText(AdMessageBoxImp* r, char* pszText, int len)
	{
		return -1;
	}

	internal static int ConvertButtons(Autodesk.UICore.AdMessageBox.StandardButton btn)
	{
		int result = 0;
		int bit = 0;
		do
		{
			if (((1 << bit) & (int)btn) != 0)
			{
				switch ((int)btn - 1)
				{
				case 0:
					result |= 1;
					break;
				case 1:
					result |= 2;
					break;
				case 3:
					result |= 4;
					break;
				case 7:
					result |= 8;
					break;
				case 15:
					result |= 0x10;
					break;
				case 31:
					result |= 0x20;
					break;
				default:
					return (int)btn;
				}
			}
		}
		while (++bit < 32);
		return result;
	}

	/// <summary>
	/// Maps each set bit among bits 0 to 5 onto the same bit of the result, because mask - 1 for
	/// those bits is 0, 1, 3, 7, 15 and 31, the case labels. A set bit above bit 5 reaches default
	/// and returns btn unchanged, dropping the bits gathered so far. Examples: 0x21 yields 0x21,
	/// 0x41 yields 0x41 through default at bit 6, and 0 matches no bit and yields 0. For bit 31 the
	/// mask is int.MinValue, and subtracting 1 wraps to int.MaxValue, which also goes to default.
	/// </summary>
	internal static int ConvertButtons(int btn)
	{
		int result = 0;
		int bit = 0;
		do
		{
			int mask = 1 << bit;
			if ((mask & btn) != 0)
			{
				switch (mask - 1)
				{
				case 0:
					result |= 1;
					break;
				case 1:
					result |= 2;
					break;
				case 3:
					result |= 4;
					break;
				case 7:
					result |= 8;
					break;
				case 15:
					result |= 0x10;
					break;
				case 31:
					result |= 0x20;
					break;
				default:
					return btn;
				}
			}
		}
		while (++bit < 32);
		return result;
	}

	internal unsafe static IMessageBox* CreateMessageBox(MessageBoxProvider* r)
	{
		// The 32-byte size must equal the size DestroyMessageBox releases. A null from @new
		// returns null with nothing constructed.
		AdMessageBoxImp* ptr = (AdMessageBoxImp*)@new(32uL);
		bool flag = false;
		try
		{
			if (ptr != null)
			{
				IMessageBox* created = (IMessageBox*)ConstructMessageBoxImp(ptr);
				flag = true;
				return created;
			}
			flag = true;
			return null;
		}
		finally
		{
			// flag stays false only when ConstructMessageBoxImp throws. The raw block is then
			// released before the exception propagates, and on success the caller owns it until
			// DestroyMessageBox.
			if (!flag)
			{
				delete(ptr, 32uL);
			}
		}
	}

	internal unsafe static void DestroyMessageBox(MessageBoxProvider* r, IMessageBox* pMsgBox)
	{
		// A null pointer is ignored. Otherwise DestructMessageBoxImp runs first and the 32-byte block
		// allocated in CreateMessageBox is released.
		if (pMsgBox != null)
		{
			DestructMessageBoxImp((AdMessageBoxImp*)pMsgBox);
			delete(pMsgBox, 32uL);
		}
	}

	internal unsafe static AdHideableDialogSettingsDictionary* GetHideableDialogSettingsDictionary()
	{
		// Repeated calls return the same cached pointer, which is created on first use.
		return GetSettingsDictionaryInstance();
	}

	internal unsafe static int SetDefaultWindowTitle(char* pszTitle)
	{
		// Returns 1 for any input, because ApplyDefaultWindowTitle replaces the managed
		// TaskDialog.DefaultWindowTitle and always reports success.
		return ApplyDefaultWindowTitle(pszTitle);
	}

	internal unsafe static int SetDefaultWindowIcon(char* lpIconName)
	{
		// A null instance handle makes LoadIconW look up a predefined system icon. If that fails,
		// 0 is returned and the current default icon is left as it was.
		HICON__* hIcon = LoadIconW(null, lpIconName);
		if (hIcon == null)
		{
			return 0;
		}
		return ApplyDefaultWindowIcon(hIcon);
	}

	internal unsafe static int SetDefaultWindowIcon(char* lpIconName, HINSTANCE__* hInstance)
	{
		// Loads the icon from the given module's resources. It returns 0 when the icon is not
		// found, otherwise the 1 from ApplyDefaultWindowIcon.
		HICON__* hIcon = LoadIconW(hInstance, lpIconName);
		if (hIcon == null)
		{
			return 0;
		}
		return ApplyDefaultWindowIcon(hIcon);
	}

	internal unsafe static int SetDefaultWindowIcon(HICON__* hIcon)
	{
		// Forwards the handle as given, so no 0 result for a missing icon is possible here.
		return ApplyDefaultWindowIcon(hIcon);
	}

	internal unsafe static AdTaskDialog* ConstructTaskDialog(AdTaskDialog* r)
	{
		// The 472-byte size must match the delete in DestructTaskDialog. The finally frees the
		// block only if ConstructTaskDialogImp threw.
		AdTaskDialogImp* ptr = (AdTaskDialogImp*)@new(472uL);
		bool flag = false;
		AdTaskDialogImp* ptr2;
		try
		{
			// ptr2 is the constructed implementation, or null when @new failed. Either value is
			// then written into r's first pointer slot, which every task-dialog wrapper below
			// reads.
			ptr2 = ((ptr != null) ? ConstructTaskDialogImp(ptr, r) : null);
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				delete(ptr, 472uL);
			}
		}
		*(AdTaskDialogImp**)r = ptr2;
		return r;
	}

	internal unsafe static void DestructTaskDialog(AdTaskDialog* r)
	{
		// A null slot is ignored. After the free the slot is set to null, so a second call on the
		// same dialog does nothing.
		AdTaskDialogImp* ptr = *(AdTaskDialogImp**)r;
		if (ptr != null)
		{
			DestructTaskDialogImp(ptr);
			delete(ptr, 472uL);
			*(AdTaskDialogImp**)r = null;
		}
	}

	internal unsafe static void SetTaskDialogIndex(AdTaskDialog* r, int index)
	{
		// This and every task-dialog wrapper below dereference r's first slot and pass the
		// implementation pointer on unchecked. Each therefore expects a dialog built by
		// ConstructTaskDialog and not yet passed to DestructTaskDialog.
		ImpSetTaskDialogIndex(*(AdTaskDialogImp**)r, index);
	}

	internal unsafe static int LoadTaskDialogFromXaml(AdTaskDialog* r, char* pszXamlFile, char* pszDictKey, TASKDIALOG_KEYVALUE* pKeyValues, int nKeyValues)
	{
		return ImpLoadTaskDialogFromXaml(*(AdTaskDialogImp**)r, pszXamlFile, pszDictKey, pKeyValues, nKeyValues);
	}

	internal unsafe static int SetTaskDialogFlags(AdTaskDialog* r, int val)
	{
		return ImpSetTaskDialogFlags(*(AdTaskDialogImp**)r, val);
	}

	internal unsafe static int SetTaskDialogWindowTitle(AdTaskDialog* r, char* pszVal)
	{
		return ImpSetTaskDialogWindowTitle(*(AdTaskDialogImp**)r, pszVal);
	}

	internal unsafe static int SetTaskDialogMainInstruction(AdTaskDialog* r, char* pszVal)
	{
		return ImpSetTaskDialogMainInstruction(*(AdTaskDialogImp**)r, pszVal);
	}

	internal unsafe static int SetTaskDialogContentText(AdTaskDialog* r, char* pszVal)
	{
		return ImpSetTaskDialogContentText(*(AdTaskDialogImp**)r, pszVal);
	}

	internal unsafe static int SetTaskDialogMainIcon(AdTaskDialog* r, char* lpIconName)
	{
		// Uses the system icon lookup with a null instance handle. A missing icon returns 0 and
		// the dialog's main icon is not changed.
		HICON__* hIcon = LoadIconW(null, lpIconName);
		if (hIcon == null)
		{
			return 0;
		}
		return ImpSetTaskDialogMainIcon(*(AdTaskDialogImp**)r, hIcon);
	}

	internal unsafe static int SetTaskDialogMainIcon(AdTaskDialog* r, char* lpIconName, HINSTANCE__* hInstance)
	{
		HICON__* hIcon = LoadIconW(hInstance, lpIconName);
		if (hIcon == null)
		{
			return 0;
		}
		return ImpSetTaskDialogMainIcon(*(AdTaskDialogImp**)r, hIcon);
	}

	internal unsafe static void EnableActiveTaskDialogButton(AdActiveTaskDialog* r, int buttonId, [MarshalAs(UnmanagedType.U1)] bool enable)
	{
		// Active dialogs keep an AdImpActiveTaskDialog pointer in their first slot, written by
		// ConstructActiveTaskDialog.
		ImpEnableActiveTaskDialogButton(*(AdImpActiveTaskDialog**)r, buttonId, enable);
	}

	internal unsafe static int SetTaskDialogFooterText(AdTaskDialog* r, char* pszVal)
	{
		return ImpSetTaskDialogFooterText(*(AdTaskDialogImp**)r, pszVal);
	}

	internal unsafe static int SetTaskDialogVerificationText(AdTaskDialog* r, char* pszVal)
	{
		return ImpSetTaskDialogVerificationText(*(AdTaskDialogImp**)r, pszVal);
	}

	internal unsafe static int SetTaskDialogExpandedInformation(AdTaskDialog* r, char* pszVal)
	{
		return ImpSetTaskDialogExpandedInformation(*(AdTaskDialogImp**)r, pszVal);
	}

	internal unsafe static int SetTaskDialogExpandedControlText(AdTaskDialog* r, char* pszVal)
	{
		return ImpSetTaskDialogExpandedControlText(*(AdTaskDialogImp**)r, pszVal);
	}

	internal unsafe static int SetTaskDialogRadioButtons(AdTaskDialog* r, _TASKDIALOG_BUTTON* pButtons, int nButtons)
	{
		return ImpSetTaskDialogRadioButtons(*(AdTaskDialogImp**)r, pButtons, nButtons);
	}

	internal unsafe static int SetTaskDialogFooterIcon(AdTaskDialog* r, char* val, HINSTANCE__* hInstance)
	{
		return ImpSetTaskDialogFooterIcon(*(AdTaskDialogImp**)r, val, hInstance);
	}

	internal unsafe static int SetTaskDialogResource(AdTaskDialog* r, char* val, HINSTANCE__* hInstance)
	{
		return ImpSetTaskDialogResource(*(AdTaskDialogImp**)r, val, hInstance);
	}

	internal unsafe static int SetTaskDialogDefaultButton(AdTaskDialog* r, int nId)
	{
		return ImpSetTaskDialogDefaultButton(*(AdTaskDialogImp**)r, nId);
	}

	internal unsafe static int SetTaskDialogCallbackData(AdTaskDialog* r, long pCallbackData)
	{
		return ImpSetTaskDialogCallbackData(*(AdTaskDialogImp**)r, pCallbackData);
	}

	internal unsafe static int SetTaskDialogVerification(AdTaskDialog* r, int bVerification)
	{
		return ImpSetTaskDialogVerification(*(AdTaskDialogImp**)r, bVerification);
	}

	internal unsafe static int SetTaskDialogCollapsedControlText(AdTaskDialog* r, char* pszVal)
	{
		return ImpSetTaskDialogCollapsedControlText(*(AdTaskDialogImp**)r, pszVal);
	}

	internal unsafe static int ShowTaskDialog(AdTaskDialog* r, HWND__* hParent, bool* bVerificationFlagChecked, int* nRadioButtonResult)
	{
		return ImpShowTaskDialog(*(AdTaskDialogImp**)r, hParent, bVerificationFlagChecked, nRadioButtonResult);
	}

	internal unsafe static int ShowTaskDialog(AdTaskDialog* r, HWND__* hParent, bool* bVerificationFlagChecked, int* nRadioButtonResult, bool* bExtraCheckBoxChecked)
	{
		// Only this five-argument overload is shown reaching ShowManagedTaskDialog, through the
		// ImpShowTaskDialog defined below. The two- and four-argument overloads call other
		// ImpShowTaskDialog overloads.
		return ImpShowTaskDialog(*(AdTaskDialogImp**)r, hParent, bVerificationFlagChecked, nRadioButtonResult, bExtraCheckBoxChecked);
	}

	internal unsafe static char* GetTaskDialogText(AdTaskDialog* r)
	{
		return ImpGetTaskDialogText(*(AdTaskDialogImp**)r);
	}

	internal unsafe static int SetTaskDialogMainIcon(AdTaskDialog* r, HICON__* hIcon)
	{
		// Takes a handle that is already loaded, so unlike the name-based overloads it has no
		// early 0 return.
		return ImpSetTaskDialogMainIcon(*(AdTaskDialogImp**)r, hIcon);
	}

	internal unsafe static int SetTaskDialogId(AdTaskDialog* r, char* pszVal)
	{
		return ImpSetTaskDialogId(*(AdTaskDialogImp**)r, pszVal);
	}

	internal unsafe static int SetTaskDialogHelpTopic(AdTaskDialog* r, char* pszVal)
	{
		return ImpSetTaskDialogHelpTopic(*(AdTaskDialogImp**)r, pszVal);
	}

	internal unsafe static int SetTaskDialogCheckBoxText(AdTaskDialog* r, char* pszVal)
	{
		return ImpSetTaskDialogCheckBoxText(*(AdTaskDialogImp**)r, pszVal);
	}

	internal unsafe static int SetTaskDialogFooterHyperlink(AdTaskDialog* r, char* pszVal)
	{
		return ImpSetTaskDialogFooterHyperlink(*(AdTaskDialogImp**)r, pszVal);
	}

	internal unsafe static int SetTaskDialogCommonButtons(AdTaskDialog* r, int val)
	{
		return ImpSetTaskDialogCommonButtons(*(AdTaskDialogImp**)r, val);
	}

	internal unsafe static int SetTaskDialogButtons(AdTaskDialog* r, _TASKDIALOG_BUTTON* pButtons, int nButtons)
	{
		return ImpSetTaskDialogButtons(*(AdTaskDialogImp**)r, pButtons, nButtons);
	}

	internal unsafe static int SetTaskDialogFooterIcon(AdTaskDialog* r, char* val)
	{
		return ImpSetTaskDialogFooterIcon(*(AdTaskDialogImp**)r, val);
	}

	internal unsafe static int SetTaskDialogResource(AdTaskDialog* r, char* val)
	{
		return ImpSetTaskDialogResource(*(AdTaskDialogImp**)r, val);
	}

	internal unsafe static int SetTaskDialogDefaultRadioButton(AdTaskDialog* r, int nId)
	{
		return ImpSetTaskDialogDefaultRadioButton(*(AdTaskDialogImp**)r, nId);
	}

	internal unsafe static int SetTaskDialogWidth(AdTaskDialog* r, uint nVal)
	{
		return ImpSetTaskDialogWidth(*(AdTaskDialogImp**)r, nVal);
	}

	internal unsafe static int ShowTaskDialog(AdTaskDialog* r, HWND__* hParent)
	{
		return ImpShowTaskDialog(*(AdTaskDialogImp**)r, hParent);
	}

	internal unsafe static AdActiveTaskDialog* ConstructActiveTaskDialog(AdActiveTaskDialog* r)
	{
		// The 24-byte size is the size of the active-dialog implementation, freed here only if
		// ConstructActiveTaskDialogImp throws.
		AdImpActiveTaskDialog* ptr = (AdImpActiveTaskDialog*)@new(24uL);
		bool flag = false;
		AdImpActiveTaskDialog* ptr2;
		try
		{
			// The result, including null when @new failed, goes into r's first slot, which the
			// active-dialog wrappers read as AdImpActiveTaskDialog*.
			ptr2 = ((ptr != null) ? ConstructActiveTaskDialogImp(ptr, r) : null);
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				delete(ptr, 24uL);
			}
		}
		*(AdImpActiveTaskDialog**)r = ptr2;
		return r;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool SetActiveTaskDialogContent(AdActiveTaskDialog* r, char* content)
	{
		return ImpSetActiveTaskDialogContent(*(AdImpActiveTaskDialog**)r, content);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool SetActiveTaskDialogMainInstruction(AdActiveTaskDialog* r, char* mainInstruction)
	{
		return ImpSetActiveTaskDialogMainInstruction(*(AdImpActiveTaskDialog**)r, mainInstruction);
	}

	internal unsafe static void SetActiveTaskDialogVerificationState(AdActiveTaskDialog* r, [MarshalAs(UnmanagedType.U1)] bool checkedState, [MarshalAs(UnmanagedType.U1)] bool setKeyboardFocusToCheckBox)
	{
		ImpSetActiveTaskDialogVerificationState(*(AdImpActiveTaskDialog**)r, checkedState, setKeyboardFocusToCheckBox);
	}

	internal unsafe static int GetDialogResult(AdHideableDialogSettingsDictionary* r, char* pszId)
	{
		// Gives 0 both for an unknown ID and for a stored result of 0. A caller that must tell
		// these apart can check ContainsDialog first.
		return ImpGetDialogResult(*(AdImpHideableDialogSettingsDictionary**)r, pszId);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool SetDialogResult(AdHideableDialogSettingsDictionary* r, char* pszId, int nResult)
	{
		return ImpSetDialogResult(*(AdImpHideableDialogSettingsDictionary**)r, pszId, nResult);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool SetDialogTitle(AdHideableDialogSettingsDictionary* r, char* pszId, char* pszValue)
	{
		return ImpSetDialogTitle(*(AdImpHideableDialogSettingsDictionary**)r, pszId, pszValue);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool SetDialogCategory(AdHideableDialogSettingsDictionary* r, char* pszId, char* pszValue)
	{
		return ImpSetDialogCategory(*(AdImpHideableDialogSettingsDictionary**)r, pszId, pszValue);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool SetDialogApplication(AdHideableDialogSettingsDictionary* r, char* pszId, char* pszValue)
	{
		return ImpSetDialogApplication(*(AdImpHideableDialogSettingsDictionary**)r, pszId, pszValue);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool SetDialogPreview(AdHideableDialogSettingsDictionary* r, char* pszId, char* pszValue)
	{
		return ImpSetDialogPreview(*(AdImpHideableDialogSettingsDictionary**)r, pszId, pszValue);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ContainsDialog(AdHideableDialogSettingsDictionary* r, char* pszId)
	{
		return ImpContainsDialog(*(AdImpHideableDialogSettingsDictionary**)r, pszId);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AddDialog(AdHideableDialogSettingsDictionary* r, char* pszId, char* pszTitle, char* pszCategory, char* pszAppName, char* pszPreview)
	{
		// Returns false only for a null or empty ID, as ImpAddDialog shows. Null or empty optional
		// strings leave those fields of the new entry at their defaults.
		return ImpAddDialog(*(AdImpHideableDialogSettingsDictionary**)r, pszId, pszTitle, pszCategory, pszAppName, pszPreview);
	}

	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static SettingsHandle* InitSettingsHandle(SettingsHandle* r)
	{
		*(void**)r = (void*)(nint)GCHandle.Alloc(null);
		return r;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void FreeActiveDialogHandle(ActiveDialogHandle* r)
	{
		// Rebuilds the GCHandle from the stored IntPtr and frees it. The first 8 bytes are then
		// zeroed so the slot no longer names the released handle.
		GCHandle gCHandle = (GCHandle)new IntPtr(*(void**)r);
		gCHandle.Free();
		*(long*)r = 0L;
	}

	internal unsafe static System.Drawing.Icon GetIcon(HICON__* hIcon)
	{
		// Wraps an existing native icon handle as a System.Drawing.Icon. The overload below goes
		// the other way and returns the Icon's Handle as an HICON__ pointer.
		return System.Drawing.Icon.FromHandle((IntPtr)hIcon);
	}

	internal unsafe static HICON__* GetIcon(System.Drawing.Icon icon)
	{
		return (HICON__*)icon.Handle.ToPointer();
	}

	internal static int IsNullOrEmpty(string str)
	{
		// Returns 1 for null or "", and 0 for every other string, including whitespace-only ones
		// such as " ".
		if (str != null && str != "")
		{
			return 0;
		}
		return 1;
	}

	internal unsafe static AdTaskDialogVerificationHandler* AdGetTaskDialogVerificationHandler()
	{
		return GetTaskDialogVerificationHandler();
	}

	internal unsafe static void AdSetTaskDialogVerificationHandler(AdTaskDialogVerificationHandler* pVerification)
	{
		SetTaskDialogVerificationHandler(pVerification);
	}

	internal unsafe static AdHideableDialogSettingsDictionary* GetSettingsDictionaryInstance()
	{
		// The first call creates the native wrapper, caches it in SettingsDictionaryInstance and binds
		// it to the managed TaskDialog settings dictionary. Later calls return the same pointer.
		if (SettingsDictionaryInstance == null)
		{
			AdHideableDialogSettingsDictionary* ptr = (AdHideableDialogSettingsDictionary*)@new(8uL);
			bool flag = false;
			AdHideableDialogSettingsDictionary* result;
			try
			{
				// On an exception from ConstructSettingsDictionary the 8-byte block is freed in finally
				// and SettingsDictionaryInstance stays unset.
				result = ((ptr != null) ? ConstructSettingsDictionary(ptr) : null);
				flag = true;
			}
			finally
			{
				if (!flag)
				{
					delete(ptr, 8uL);
				}
			}
			SettingsDictionaryInstance = result;
			// The wrapper's first slot holds the implementation, and the implementation's first
			// slot is the GCHandle whose target this call sets to the managed settings dictionary.
			// Caching comes first, then the attach.
			ImpAttachDictionary(*(AdImpHideableDialogSettingsDictionary**)result, Autodesk.Windows.TaskDialog.HideableDialogSettingsDictionary);
		}
		return SettingsDictionaryInstance;
	}

	internal unsafe static int ApplyDefaultWindowTitle(char* pszTitle)
	{
		// WcharToString reads up to the terminating null character, so pszTitle must be
		// null-terminated.
		Autodesk.Windows.TaskDialog.DefaultWindowTitle = WcharToString(pszTitle);
		return 1;
	}

	internal unsafe static int ApplyDefaultWindowIcon(HICON__* hIcon)
	{
		Autodesk.Windows.TaskDialog.DefaultWindowIcon = GetIcon(hIcon);
		return 1;
	}

	internal unsafe static int ImpShowTaskDialog(AdTaskDialogImp* r, HWND__* hParent, bool* bVerificationFlagChecked, int* nRadioButtonResult, bool* bExtraCheckBoxChecked)
	{
		// Passes all out pointers through unchanged to ShowManagedTaskDialog and returns its
		// result.
		return ShowManagedTaskDialog(r, hParent, bVerificationFlagChecked, nRadioButtonResult, bExtraCheckBoxChecked);
	}

	internal unsafe static void ImpAttachDictionary(AdImpHideableDialogSettingsDictionary* r, Autodesk.Internal.Windows.HideableDialogSettingsDictionary dict)
	{
		// Treats the implementation's first slot as a SettingsHandle. The slot must already hold a
		// GCHandle, and this call only changes that handle's target.
		SetSettingsDictionary((SettingsHandle*)r, dict);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ImpSetDialogTitle(AdImpHideableDialogSettingsDictionary* r, char* pszId, char* pszValue)
	{
		Autodesk.Internal.Windows.HideableDialogSettings value = null;
		// Only updates an entry that already exists: an unknown ID returns false and adds nothing.
		// Category, Application, Preview and Result below use the same lookup.
		if (!GetSettingsDictionary((SettingsHandle*)r).TryGetValue(WcharToString(pszId), out value))
		{
			return false;
		}
		value.Title = WcharToString(pszValue);
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ImpSetDialogCategory(AdImpHideableDialogSettingsDictionary* r, char* pszId, char* pszValue)
	{
		Autodesk.Internal.Windows.HideableDialogSettings value = null;
		if (!GetSettingsDictionary((SettingsHandle*)r).TryGetValue(WcharToString(pszId), out value))
		{
			return false;
		}
		value.Category = WcharToString(pszValue);
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ImpSetDialogApplication(AdImpHideableDialogSettingsDictionary* r, char* pszId, char* pszValue)
	{
		Autodesk.Internal.Windows.HideableDialogSettings value = null;
		if (!GetSettingsDictionary((SettingsHandle*)r).TryGetValue(WcharToString(pszId), out value))
		{
			return false;
		}
		value.Application = WcharToString(pszValue);
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ImpSetDialogPreview(AdImpHideableDialogSettingsDictionary* r, char* pszId, char* pszValue)
	{
		Autodesk.Internal.Windows.HideableDialogSettings value = null;
		if (!GetSettingsDictionary((SettingsHandle*)r).TryGetValue(WcharToString(pszId), out value))
		{
			return false;
		}
		value.Preview = WcharToString(pszValue);
		return true;
	}

	internal unsafe static int ImpGetDialogResult(AdImpHideableDialogSettingsDictionary* r, char* pszId)
	{
		Autodesk.Internal.Windows.HideableDialogSettings value = null;
		if (!GetSettingsDictionary((SettingsHandle*)r).TryGetValue(WcharToString(pszId), out value))
		{
			return 0;
		}
		// A missing ID yields 0, the same value a stored result of 0 gives.
		return value.Result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ImpSetDialogResult(AdImpHideableDialogSettingsDictionary* r, char* pszId, int nResult)
	{
		Autodesk.Internal.Windows.HideableDialogSettings value = null;
		if (!GetSettingsDictionary((SettingsHandle*)r).TryGetValue(WcharToString(pszId), out value))
		{
			return false;
		}
		value.Result = nResult;
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ImpContainsDialog(AdImpHideableDialogSettingsDictionary* r, char* pszId)
	{
		// Converts the ID and asks the managed dictionary directly, so this is true only for an
		// entry added earlier.
		return GetSettingsDictionary((SettingsHandle*)r).ContainsKey(WcharToString(pszId));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ImpAddDialog(AdImpHideableDialogSettingsDictionary* r, char* pszId, char* pszTitle, char* pszCategory, char* pszAppName, char* pszPreview)
	{
		// A null pointer or a first character of '\0' is rejected before any managed object is
		// created.
		if (pszId == null || *pszId == '\0')
		{
			return false;
		}
		Autodesk.Internal.Windows.HideableDialogSettings hideableDialogSettings = new Autodesk.Internal.Windows.HideableDialogSettings();
		hideableDialogSettings.Id = WcharToString(pszId);
		// Each optional field is copied only when its pointer is non-null and its first character
		// is not '\0'. For example, a pszTitle of "" leaves Title at its default.
		if (pszTitle != null && *pszTitle != '\0')
		{
			hideableDialogSettings.Title = WcharToString(pszTitle);
		}
		if (pszCategory != null && *pszCategory != '\0')
		{
			hideableDialogSettings.Category = WcharToString(pszCategory);
		}
		if (pszAppName != null && *pszAppName != '\0')
		{
			hideableDialogSettings.Application = WcharToString(pszAppName);
		}
		if (pszPreview != null && *pszPreview != '\0')
		{
			hideableDialogSettings.Preview = WcharToString(pszPreview);
		}
		GetSettingsDictionary((SettingsHandle*)r).Add(hideableDialogSettings);
		return true;
	}

	internal unsafe static System.Drawing.Icon GetIconFromResource(char* val, HINSTANCE__* hInstance)
	{
		// Returns null instead of an Icon when the resource is not found in hInstance.
		HICON__* ptr = LoadIconW(hInstance, val);
		if (ptr == null)
		{
			return null;
		}
		return System.Drawing.Icon.FromHandle((IntPtr)ptr);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool TaskDialogCallbackXp(Autodesk.Windows.ActiveTaskDialog dlg, Autodesk.Windows.TaskDialogCallbackArgs args, object obj)
	{
		// obj must be a boxed long holding the AdTaskDialogImp address. A value of zero means
		// there is no owner, and the callback returns false.
		AdTaskDialogImp* ptr = (AdTaskDialogImp*)(long)obj;
		if (ptr == null)
		{
			return false;
		}
		return HandleTaskDialogCallback(ptr, dlg, args);
	}

	internal unsafe static int TaskDialogCallbackVista(HWND__* hwnd, uint msg, ulong wParam, long lParam, long lpRefData)
	{
		// Without reference data there is no owner to forward to, so a negative error code is
		// returned. Otherwise HandleTaskDialogCallback's boolean maps to 1 or 0.
		if (lpRefData == 0L)
		{
			return -2147467261;
		}
		if (!HandleTaskDialogCallback((AdTaskDialogImp*)lpRefData, hwnd, msg, wParam, lParam))
		{
			return 0;
		}
		return 1;
	}

	[SecuritySafeCritical]
	internal unsafe static Autodesk.Internal.Windows.HideableDialogSettingsDictionary GetSettingsDictionary(SettingsHandle* r)
	{
		// Returns whatever target SetSettingsDictionary stored. Until then it returns the null
		// target InitSettingsHandle created the handle with.
		GCHandle gCHandle = (GCHandle)new IntPtr(*(void**)r);
		return (Autodesk.Internal.Windows.HideableDialogSettingsDictionary)gCHandle.Target;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static SettingsHandle* SetSettingsDictionary(SettingsHandle* r, Autodesk.Internal.Windows.HideableDialogSettingsDictionary t)
	{
		// Changes the target of the existing handle in place. The IntPtr in r stays the same, so
		// every holder of that value sees the new dictionary.
		GCHandle gCHandle = (GCHandle)new IntPtr(*(void**)r);
		gCHandle.Target = t;
		return r;
	}

	[SecuritySafeCritical]
	internal unsafe static Autodesk.Windows.ActiveTaskDialog GetActiveDialog(ActiveDialogHandle* r)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(void**)r);
		return (Autodesk.Windows.ActiveTaskDialog)gCHandle.Target;
	}

	internal unsafe static ActiveDialogHandle* AssignActiveDialog(ActiveDialogHandle* s, ActiveDialogHandle* r)
	{
		// Copies only the target object from r's handle into s's own handle. Both handles stay
		// separately allocated and must each be freed.
		Autodesk.Windows.ActiveTaskDialog target = ReadActiveDialog(r);
		GCHandle gCHandle = (GCHandle)new IntPtr(*(void**)s);
		gCHandle.Target = target;
		return s;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static ActiveDialogHandle* AssignActiveDialog(ActiveDialogHandle* r, Autodesk.Windows.ActiveTaskDialog t)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(void**)r);
		gCHandle.Target = t;
		return r;
	}

	internal unsafe static ActiveDialogHandle* AllocActiveDialogHandle(ActiveDialogHandle* r, Autodesk.Windows.ActiveTaskDialog t)
	{
		*(void**)r = (void*)(nint)GCHandle.Alloc(t);
		return r;
	}

	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static ActiveDialogHandle* AllocActiveDialogHandle(ActiveDialogHandle* r)
	{
		*(void**)r = (void*)(nint)GCHandle.Alloc(null);
		return r;
	}

	[SecuritySafeCritical]
	internal unsafe static AdTaskDialogVerificationHandlerImp GetVerificationHandler(VerificationHandle* r)
	{
		// Casts the handle's target back. A null target, as left by AllocVerificationHandle, comes
		// back as null.
		GCHandle gCHandle = (GCHandle)new IntPtr(*(void**)r);
		return (AdTaskDialogVerificationHandlerImp)gCHandle.Target;
	}

	[SecuritySafeCritical]
	internal unsafe static AdTaskDialogVerificationHandlerImp ReadVerificationHandler(VerificationHandle* r)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(void**)r);
		return (AdTaskDialogVerificationHandlerImp)gCHandle.Target;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static VerificationHandle* AssignVerificationHandler(VerificationHandle* r, AdTaskDialogVerificationHandlerImp t)
	{
		// Replaces only the target. The handle itself, and so the IntPtr in r, is unchanged.
		GCHandle gCHandle = (GCHandle)new IntPtr(*(void**)r);
		gCHandle.Target = t;
		return r;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void FreeVerificationHandle(VerificationHandle* r)
	{
		// After freeing, the first 8 bytes are zeroed so the slot no longer points at the released
		// handle.
		GCHandle gCHandle = (GCHandle)new IntPtr(*(void**)r);
		gCHandle.Free();
		*(long*)r = 0L;
	}

	/// <summary>
	/// Creates an empty handle with a null target. AssignVerificationHandler later sets the handler
	/// object.
	/// </summary>
	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static VerificationHandle* AllocVerificationHandle(VerificationHandle* r)
	{
		*(void**)r = (void*)(nint)GCHandle.Alloc(null);
		return r;
	}

	[SecuritySafeCritical]
	internal unsafe static Autodesk.Windows.ActiveTaskDialog ReadActiveDialog(ActiveDialogHandle* r)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(void**)r);
		return (Autodesk.Windows.ActiveTaskDialog)gCHandle.Target;
	}

	internal unsafe static ulong GetMaxSize(wstring* r)
	{
		// Gives ulong.MaxValue / 2 - 1, that is 9223372036854775806 characters, for any r. Half
		// the range is used because each character takes 2 bytes.
		return ulong.MaxValue / 2 - 1;
	}

	internal unsafe static char* AllocateChars(allocator* r, ulong _Count)
	{
		// Each character is 2 bytes. A count above long.MaxValue would wrap when doubled, for
		// example 2^63 * 2 becomes 0, so byteCount is clamped to ulong.MaxValue and sent down the
		// large-block path.
		ulong byteCount = _Count * 2;
		if (long.MaxValue < _Count)
		{
			byteCount = ulong.MaxValue;
		}
		void* result;
		// Requests of 4096 bytes or more take the AllocateLargeBlock path and smaller ones use
		// plain new. For example, 3000 chars is 6000 bytes and goes to AllocateLargeBlock, 100 chars
		// is 200 bytes and goes to new, and 0 chars yields null with nothing allocated.
		if (byteCount >= 4096L)
		{
			result = AllocateLargeBlock(byteCount);
		}
		else if (byteCount != 0L)
		{
			result = @new(byteCount);
		}
		else
		{
			result = null;
		}
		return (char*)result;
	}

	internal unsafe static void DestroyBuffer(_String_val._Bxty* r)
	{
	}

	internal unsafe static void DestroyStorage(_Compressed_pair* r)
	{
	}

	internal unsafe static string WcharToString(char* value)
	{
		// Copies characters up to the first '\0', so the pointer must refer to a null-terminated
		// buffer.
		return new string(value);
	}

	internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
	{
		// Never returns normally. Both the first failure and the one raised while handling it are
		// carried in the thrown exception.
		throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
	}

	internal static void ThrowModuleLoadException(string errorMessage)
	{
		throw new ModuleLoadException(errorMessage);
	}

	internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
	{
		throw new ModuleLoadException(errorMessage, innerException);
	}

	internal static void RegisterModuleUninitializer(EventHandler handler)
	{
		// Adds the handler to ModuleUninitializer's list. InitializeUninitializer uses this to
		// hook DomainUnload.
		ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool __scrt_is_safe_for_managed_code()
	{
		// True only when __scrt_native_dllmain_reason is 2 or more.
		return __scrt_native_dllmain_reason > 1;
	}

	[SecuritySafeCritical]
	internal unsafe static int KeepAliveCallback(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	[SecuritySafeCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool NeedsInitialization()
	{
		// True when per-process initialization exists but has not run. It is also true when native
		// initialization exists, has not run, and the native startup state is still uninitialized;
		// all three of those must hold.
		return (HasPerProcess() && !PerProcessInitialized)
			|| (HasNative() && !NativeInitialized && __scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool GetInitializationFlag()
	{
		return InitializationComplete;
	}

	internal static void ResetAppDomainInitialized()
	{
		// This and the Reset methods below each clear a single field and touch nothing else.
		AppDomainInitialized = 0;
	}

	internal static void ResetExitHandled()
	{
		ExitHandled = 0;
	}

	internal static void ResetDefaultDomainFlag()
	{
		DefaultDomainFlag = false;
	}

	internal static void ResetPerProcessNativeProgress()
	{
		PerProcessNativeProgress = Progress.NotStarted;
	}

	internal static void ResetNativeInitProgress()
	{
		NativeInitProgress = Progress.NotStarted;
	}

	internal static void ResetPerProcessVtableProgress()
	{
		PerProcessVtableProgress = Progress.NotStarted;
	}

	internal static void ResetVtableInitProgress()
	{
		VtableInitProgress = Progress.NotStarted;
	}

	[SecuritySafeCritical]
	internal unsafe static void InitializeDefaultDomain(LanguageSupport* r)
	{
		// InitializeLanguageSupport's catch reports the error text last stored in r. Setting it
		// before InitializePerProcess therefore labels any failure from that call.
		SetErrorMessage((ErrorMessageHandle*)r, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		InitializePerProcess();
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void InitializeUninitializer(LanguageSupport* r)
	{
		SetErrorMessage((ErrorMessageHandle*)r, "The C++ module failed to load during registration for the unload events.\n");
		// The message is set first so that a failure while registering DomainUnload reports this
		// text.
		RegisterModuleUninitializer(DomainUnload);
	}

	[SecurityCritical]
	internal static void RunAppExitCallbacks()
	{
		// Runs the registered exit callbacks through _app_exit_callback. DomainUnload and Cleanup
		// both call it before deciding whether to uninitialize the default domain.
		_app_exit_callback();
	}

	[SecurityCritical]
	internal unsafe static int UninitializeDefaultDomain(void* cookie)
	{
		// Exit callbacks run first. The CRT is shut down and its startup state reset only when
		// NativeStartedHere is set, and it is cleared so a second call does not repeat _cexit.
		_exit_callback();
		PerProcessInitialized = false;
		if (NativeStartedHere)
		{
			_cexit();
			__scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
			NativeStartedHere = false;
		}
		// NativeInitialized is cleared whether or not this call ran _cexit.
		NativeInitialized = false;
		return 0;
	}

	[PrePrepareMethod]
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static void DomainUnload(object sender, EventArgs e)
	{
		// Exchange writes 1 and returns the previous value, so only the first caller after
		// AppDomainInitialized became nonzero gets past this test. Later unload events do nothing.
		if (AppDomainInitialized != 0 && 0 == Interlocked.Exchange(ref ExitHandled, 1))
		{
			// The decrement is taken before the exit callbacks run, so only the caller that drops
			// LoadedDomainCount to zero runs UninitializeInDefaultDomain, once, after them.
			bool lastDomain = Interlocked.Decrement(ref LoadedDomainCount) == 0;
			RunAppExitCallbacks();
			if (lastDomain)
			{
				UninitializeInDefaultDomain();
			}
		}
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void Cleanup(LanguageSupport* r, Exception innerException)
	{
		try
		{
			// Undoes the increment from InitializeLanguageSupport. If that was the last loaded
			// domain, the default domain is uninitialized after the exit callbacks.
			bool lastDomain = Interlocked.Decrement(ref LoadedDomainCount) == 0;
			RunAppExitCallbacks();
			if (lastDomain)
			{
				UninitializeInDefaultDomain();
			}
		}
		catch (Exception exception)
		{
			// If cleanup itself fails, both exceptions are raised together. For example, load
			// failure A followed by cleanup failure B throws ModuleLoadExceptionHandlerException
			// with A as the inner exception and B as the nested one.
			ThrowNestedModuleLoadException(innerException, exception);
		}
	}

	[SecurityCritical]
	internal unsafe static LanguageSupport* ConstructLanguageSupport(LanguageSupport* r)
	{
		// Gives r an error-message GCHandle with a null target. DestructLanguageSupport must free
		// it, and SetErrorMessage needs it to exist first.
		AllocErrorMessageHandle((ErrorMessageHandle*)r);
		return r;
	}

	[SecurityCritical]
	internal unsafe static void DestructLanguageSupport(LanguageSupport* r)
	{
		FreeErrorMessageHandle((ErrorMessageHandle*)r);
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void InitializeLanguageSupport(LanguageSupport* r)
	{
		bool flag = false;
		// The constrained region, together with the increment inside an empty try's finally, keeps
		// the count change and the flag update from being separated partway.
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			SetErrorMessage((ErrorMessageHandle*)r, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				// flag becomes true exactly when LoadedDomainCount was raised, so the catch undoes
				// the increment only if it really happened.
				Interlocked.Increment(ref LoadedDomainCount);
				flag = true;
			}
			// Stages run after the count is raised. A stage that throws sends control to the catch
			// with flag already true.
			RunLoadStages(r);
		}
		catch (Exception innerException)
		{
			if (flag)
			{
				// Cleanup runs only when the count was raised, so a failure before the increment
				// leaves LoadedDomainCount unchanged.
				Cleanup(r, innerException);
			}
			// Uses the message most recently stored in r, which names the stage that was running
			// when the load failed.
			ThrowModuleLoadException(GetErrorMessage((ErrorMessageHandle*)r), innerException);
		}
	}

	[SecuritySafeCritical]
	internal unsafe static string GetErrorMessage(ErrorMessageHandle* r)
	{
		// Returns the string last given to SetErrorMessage, or null if none was set since
		// AllocErrorMessageHandle.
		GCHandle gCHandle = (GCHandle)new IntPtr(*(void**)r);
		return (string)gCHandle.Target;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static ErrorMessageHandle* SetErrorMessage(ErrorMessageHandle* r, string t)
	{
		// Replaces the target of the existing handle. Calling this before AllocErrorMessageHandle
		// would read an unset slot.
		GCHandle gCHandle = (GCHandle)new IntPtr(*(void**)r);
		gCHandle.Target = t;
		return r;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void FreeErrorMessageHandle(ErrorMessageHandle* r)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(void**)r);
		gCHandle.Free();
		*(long*)r = 0L;
	}

	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static ErrorMessageHandle* AllocErrorMessageHandle(ErrorMessageHandle* r)
	{
		*(void**)r = (void*)(nint)GCHandle.Alloc(null);
		return r;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static System.ValueType GetLockHandle()
	{
		if (LockHandle != null)
		{
			// Returns the GCHandle boxed as a ValueType, or null when LockHandle is unset, so
			// callers must test for null before unboxing.
			return GCHandle.FromIntPtr(new IntPtr(LockHandle));
		}
		return null;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void SetLockObject(object value)
	{
		// LockHandle is cleared before AllocLockHandle runs, so the handle for the new object
		// replaces any earlier one.
		LockHandle = null;
		AllocLockHandle(value);
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsLockInitialized()
	{
		// True once a lock object exists, meaning after AddLockReference has created one and
		// before FreeLockHandle.
		return GetLockObject() != null;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void AddLockReference()
	{
		if (!IsLockInitialized())
		{
			// When no lock object exists, a new one is created and the count reset. After the
			// increment below the count is 1; a second InitializeLock makes it 2.
			SetLockObject(new object());
			LockRefCount = 0;
		}
		LockRefCount++;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void ReleaseLockReference()
	{
		// Only the release that brings the count to exactly 0 frees the handle. For example, two
		// InitializeLock calls need two TerminateLock calls.
		LockRefCount--;
		if (LockRefCount == 0)
		{
			FreeLockHandle();
		}
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void EnterLock()
	{
		// Monitor.Enter needs a non-null object, so an initialized lock is required. TryEnterLock
		// checks this first and returns false instead.
		Monitor.Enter(GetLockObject());
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void ExitLock()
	{
		Monitor.Exit(GetLockObject());
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryEnterLock()
	{
		bool result = false;
		if (IsLockInitialized())
		{
			// Returns true only when the lock existed and was entered, so a matching TryExitLock
			// is needed only in that case.
			EnterLock();
			result = true;
		}
		return result;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryExitLock()
	{
		bool result = false;
		if (IsLockInitialized())
		{
			ExitLock();
			result = true;
		}
		return result;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool InitializeLock()
	{
		// Adds a reference and then reports whether a lock object now exists, which is true after
		// AddLockReference.
		AddLockReference();
		return IsLockInitialized();
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void TerminateLock()
	{
		ReleaseLockReference();
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static int _initatexit_m()
	{
		int result = 0;
		if (InitializeLock())
		{
			// Allocates 256 bytes for 32 entries of 8 bytes and stores the encoded address. begin
			// and end start equal, and 1 is returned only when the lock is available.
			__onexitbegin_m = EncodePointer(Marshal.AllocHGlobal(256).ToPointer());
			__onexitend_m = __onexitbegin_m;
			__exit_list_size_m = 32uL;
			result = 1;
		}
		return result;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static int _initatexit_app_domain()
	{
		if (InitializeLock())
		{
			// Sets up the app-domain list the same way as _initatexit_m, but returns 1 even when
			// InitializeLock reports no lock.
			__onexitbegin_app_domain = EncodePointer(Marshal.AllocHGlobal(256).ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32uL;
		}
		return 1;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		// Identifies this module through the ThisModule type, so ResolveMethodPointer looks tokens
		// up in this module.
		return typeof(ThisModule).Module.ModuleHandle;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
	{
		// The incoming value is treated as a 32-bit metadata token, not a callable address. It is
		// resolved inside this module to a RuntimeMethodHandle, whose function pointer is
		// returned.
		RuntimeMethodHandle runtimeMethodHandle = GetThisModuleHandle().ResolveMethodHandle((int)(nint)methodToken);
		return (delegate*<void*>)(void*)runtimeMethodHandle.GetFunctionPointer();
	}
}
