/*
 * Declares the layouts shared with native callers. Field-less structs with a fixed Size reserve
 * that many bytes, for example the 8-byte GCHandle slots in HandleSlots. The wrapper structs hold
 * a single imp or vtable pointer leading to the real block. AdTaskDialogVerificationHandlerImp
 * calls slot 0 of an application handler's vtable. ModuleUninitializer runs registered handlers
 * when the domain unloads or the process exits, and the ModuleLoadException types carry load
 * failures along with their inner and nested causes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using HandleSlots;

namespace System.Runtime.CompilerServices
{
	// net48 lacks this attribute; the compiler only needs its name to emit the module initializer.
	[AttributeUsage(AttributeTargets.Method, Inherited = false)]
	internal sealed class ModuleInitializerAttribute : Attribute
	{
	}
}

namespace HandleSlots
{
	// GCHandle slots through which native blocks reach managed objects.
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct SettingsHandle
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct ActiveDialogHandle
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct VerificationHandle
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct ErrorMessageHandle
	{
	}
}

namespace std
{
	internal struct wstring
	{
	}

	internal struct allocator
	{
	}

	internal struct _Compressed_pair
	{
	}

	internal struct _String_val
	{
		internal struct _Bxty
		{
		}
	}
}

internal struct HICON__
{
}

internal struct HINSTANCE__
{
}

internal struct HWND__
{
}

[StructLayout(LayoutKind.Sequential, Size = 276)]
internal struct _OSVERSIONINFOW
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct __std_exception_data
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _EXCEPTION_POINTERS
{
}

/// <summary>
/// ImpLoadTaskDialogFromXaml replaces each key with its value in the loaded dialog's string
/// properties.
/// </summary>
internal unsafe struct TASKDIALOG_KEYVALUE
{
	public char* key;

	public char* value;
}

/// <summary>
/// ImpSetTaskDialogButtons and ImpSetTaskDialogRadioButtons copy both fields into managed buttons.
/// </summary>
internal unsafe struct _TASKDIALOG_BUTTON
{
	public int nButtonID;

	public char* pszButtonText;
}

internal enum Progress
{
	NotStarted,
	Started,
	Finished
}

internal enum __scrt_native_startup_state
{
	uninitialized,
	initializing,
	initialized
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct MessageBoxProvider
{
}

internal unsafe struct IMessageBox
{
	public void** vtable;
}

/// <summary>
/// The two fields fill 16 bytes; ConstructMessageBoxImp writes the two vtable slots into the
/// remaining 16.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 32)]
internal unsafe struct AdMessageBoxImp
{
	public void** vtable;

	public void* messageBox;
}

internal unsafe struct AdHideableDialogSettingsDictionary
{
	public AdImpHideableDialogSettingsDictionary* imp;
}

/// <summary>
/// One 8-byte slot, matching the 8 bytes that ConstructSettingsDictionary allocates.
/// </summary>
internal struct AdImpHideableDialogSettingsDictionary
{
	public SettingsHandle settings;
}

internal unsafe struct AdTaskDialog
{
	public AdTaskDialogImp* imp;
}

internal unsafe struct AdActiveTaskDialog
{
	public AdImpActiveTaskDialog* imp;
}

[StructLayout(LayoutKind.Sequential, Size = 472)]
internal unsafe struct AdTaskDialogImp
{
	public void* dialog;

	public AdTaskDialog* owner;

	public long callbackData;

	public char* text;
}

/// <summary>
/// The handle (8 bytes) and owner (8 bytes) take 16 of the 24 bytes that HandleTaskDialogCallback
/// frees.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 24)]
internal unsafe struct AdImpActiveTaskDialog
{
	public ActiveDialogHandle dialog;

	public AdActiveTaskDialog* owner;
}

// Implemented by the application: slot 0 of its vtable answers each task-dialog notification.
internal unsafe struct AdTaskDialogVerificationHandler
{
	public void** vtable;
}

internal struct LanguageSupport
{
	public ErrorMessageHandle errorMessage;
}

internal unsafe class AdTaskDialogVerificationHandlerImp
{
	/// <summary>
	/// Only the pointer is kept, so the application's handler and its vtable must stay valid while
	/// registered.
	/// </summary>
	internal readonly AdTaskDialogVerificationHandler* Handler;

	internal AdTaskDialogVerificationHandlerImp(AdTaskDialogVerificationHandler* handler)
	{
		Handler = handler;
	}

	internal bool Verify(AdActiveTaskDialog* dialog, int notification, int buttonId, long callbackData)
	{
		// Slot 0 is read on every call, so a change to the vtable takes effect at the next
		// notification.
		var verify = (delegate*<AdTaskDialogVerificationHandler*, AdActiveTaskDialog*, int, int, long, bool>)Handler->vtable[0];
		return verify(Handler, dialog, notification, buttonId, callbackData);
	}
}

internal class ModuleLoadException : Exception
{
	internal ModuleLoadException(string message)
		: base(message)
	{
	}

	internal ModuleLoadException(string message, Exception innerException)
		: base(message, innerException)
	{
	}
}

internal class ModuleLoadExceptionHandlerException : ModuleLoadException
{
	internal ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
		: base(message, innerException)
	{
		NestedException = nestedException;
	}

	/// <summary>
	/// Carries a second exception alongside InnerException.
	/// </summary>
	internal Exception NestedException { get; }
}

// Runs the module's unload handlers once, newest first, when the domain unloads or the process exits.
internal class ModuleUninitializer
{
	/// <summary>
	/// As a single static instance, the constructor subscribes to the domain events only once.
	/// </summary>
	internal static readonly ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

	private readonly Stack<EventHandler> handlers = new Stack<EventHandler>();

	private ModuleUninitializer()
	{
		// Both events call RunHandlers, which empties the stack, so whichever event fires second
		// finds nothing left to run.
		AppDomain.CurrentDomain.DomainUnload += RunHandlers;
		AppDomain.CurrentDomain.ProcessExit += RunHandlers;
	}

	internal void AddHandler(EventHandler handler)
	{
		// Locking the stack itself makes an AddHandler call wait while a run is in progress.
		lock (handlers)
		{
			handlers.Push(handler);
		}
	}

	internal void RunHandlers(object sender, EventArgs e)
	{
		lock (handlers)
		{
			while (handlers.Count > 0)
			{
				// If a handler throws, the loop stops and the handlers not yet popped stay on the
				// stack.
				handlers.Pop()(sender, e);
			}
		}
	}
}

// Marks this module, for GetThisModuleHandle.
internal class ThisModule
{
}
