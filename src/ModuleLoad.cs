/*
 * Runs the module's load sequence and empties its exit lists. The module initializer constructs a
 * LanguageSupport, runs InitializeLanguageSupport, and destructs it even on failure. RunLoadStages
 * initializes the default domain only when running in it, then sets up the domain's exit list and
 * the uninitializer before marking loading complete. Each exit callback walks its encoded list
 * backwards, calling every non-null entry, then frees and resets the list. LockHandle holds a
 * GCHandle to the lock object that GetLockObject returns.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal partial class Module1
{
	internal static bool PerProcessInitialized;

	internal static bool NativeInitialized;

	internal static bool InitializationComplete;

	internal static bool NativeStartedHere;

	internal static int LoadedDomainCount;

	// Begin and end of the process exit list, encoded. Like __onexitbegin_app_domain they are
	// void*: Mono cannot load a pointer-to-function-pointer type.
	internal unsafe static void* __onexitbegin_m;

	internal unsafe static void* __onexitend_m;

	internal static ulong __exit_list_size_m;

	internal static uint __scrt_native_dllmain_reason = uint.MaxValue;

	internal static __scrt_native_startup_state __scrt_current_native_startup_state;

	[ModuleInitializer]
	internal unsafe static void InitializeModule()
	{
		LanguageSupport languageSupport;
		ConstructLanguageSupport(&languageSupport);
		try
		{
			InitializeLanguageSupport(&languageSupport);
		}
		finally
		{
			DestructLanguageSupport(&languageSupport);
		}
	}

	internal unsafe static void RunLoadStages(LanguageSupport* r)
	{
		// This flag is also what HasPerProcess returns.
		DefaultDomainFlag = AppDomain.CurrentDomain.IsDefaultAppDomain();
		if (DefaultDomainFlag)
		{
			InitializeDefaultDomain(r);
		}
		_initatexit_app_domain();
		InitializeUninitializer(r);
		// Both flags are set only after every stage returns, so an exception in any stage leaves
		// them unset.
		AppDomainInitialized = 1;
		InitializationComplete = true;
	}

	internal static void InitializePerProcess()
	{
		// The flag makes _initatexit_m run at most once.
		if (!PerProcessInitialized)
		{
			_initatexit_m();
			PerProcessInitialized = true;
		}
	}

	internal unsafe static void UninitializeInDefaultDomain()
	{
		UninitializeDefaultDomain(null);
	}

	internal unsafe static void _app_exit_callback()
	{
		// A null begin means the list was never set up or has already run, so the lock is left
		// alone.
		if (__onexitbegin_app_domain == null)
		{
			return;
		}
		void** begin = (void**)DecodePointer(__onexitbegin_app_domain);
		// Because of the pre-decrement, end starts one past the last entry. Three entries at
		// begin[0..2] give end = begin + 3, and run [2], then [1], then [0]; null entries are
		// skipped.
		for (void** end = (void**)DecodePointer(__onexitend_app_domain); --end >= begin;)
		{
			if (*end != null)
			{
				((delegate*<void>)*end)();
			}
		}
		Marshal.FreeHGlobal((IntPtr)begin);
		// Resetting these makes a second call return at the null check.
		__onexitbegin_app_domain = null;
		__onexitend_app_domain = null;
		__exit_list_size_app_domain = 0uL;
		TerminateLock();
	}

	internal unsafe static void _exit_callback()
	{
		if (__onexitbegin_m == null)
		{
			return;
		}
		void** begin = (void**)DecodePointer(__onexitbegin_m);
		// Same backward walk as the domain list, over the process list.
		for (void** end = (void**)DecodePointer(__onexitend_m); --end >= begin;)
		{
			if (*end != null)
			{
				((delegate*<void>)*end)();
			}
		}
		Marshal.FreeHGlobal((IntPtr)begin);
		__onexitbegin_m = null;
		__onexitend_m = null;
		__exit_list_size_m = 0uL;
		TerminateLock();
	}

	internal static bool HasPerProcess()
	{
		return DefaultDomainFlag;
	}

	internal static bool HasNative()
	{
		// True unless native startup was flagged as started by this module.
		return !NativeStartedHere;
	}

	internal unsafe static void AllocLockHandle(object value)
	{
		LockHandle = (void*)GCHandle.ToIntPtr(GCHandle.Alloc(value));
	}

	internal unsafe static object GetLockObject()
	{
		// Null before AllocLockHandle runs and after FreeLockHandle.
		if (LockHandle == null)
		{
			return null;
		}
		return GCHandle.FromIntPtr((IntPtr)LockHandle).Target;
	}

	internal unsafe static void FreeLockHandle()
	{
		GCHandle.FromIntPtr((IntPtr)LockHandle).Free();
		// Cleared so that GetLockObject returns null afterwards.
		LockHandle = null;
	}
}
