using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal partial class Module1
{
	internal static bool gc;

	internal static bool gi;

	internal static bool ga;

	internal static bool gf;

	internal static int gd;

	// Begin and end of the process exit list, encoded. Like __onexitbegin_app_domain they are
	// void*: Mono cannot load a pointer-to-function-pointer type.
	internal unsafe static void* gu;

	internal unsafe static void* gy;

	internal static ulong gv;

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

	internal unsafe static void po(LanguageSupport* r)
	{
		DefaultDomainFlag = AppDomain.CurrentDomain.IsDefaultAppDomain();
		if (DefaultDomainFlag)
		{
			InitializeDefaultDomain(r);
		}
		_initatexit_app_domain();
		InitializeUninitializer(r);
		AppDomainInitialized = 1;
		ga = true;
	}

	internal static void pa()
	{
		if (!gc)
		{
			_initatexit_m();
			gc = true;
		}
	}

	internal unsafe static void pr()
	{
		UninitializeDefaultDomain(null);
	}

	internal unsafe static void _app_exit_callback()
	{
		if (__onexitbegin_app_domain == null)
		{
			return;
		}
		void** begin = (void**)DecodePointer(__onexitbegin_app_domain);
		for (void** end = (void**)DecodePointer(__onexitend_app_domain); --end >= begin;)
		{
			if (*end != null)
			{
				((delegate*<void>)*end)();
			}
		}
		Marshal.FreeHGlobal((IntPtr)begin);
		__onexitbegin_app_domain = null;
		__onexitend_app_domain = null;
		__exit_list_size_app_domain = 0uL;
		TerminateLock();
	}

	internal unsafe static void _exit_callback()
	{
		if (gu == null)
		{
			return;
		}
		void** begin = (void**)DecodePointer(gu);
		for (void** end = (void**)DecodePointer(gy); --end >= begin;)
		{
			if (*end != null)
			{
				((delegate*<void>)*end)();
			}
		}
		Marshal.FreeHGlobal((IntPtr)begin);
		gu = null;
		gy = null;
		gv = 0uL;
		TerminateLock();
	}

	internal static bool ow()
	{
		return DefaultDomainFlag;
	}

	internal static bool ox()
	{
		return !gf;
	}

	internal unsafe static void qd(object value)
	{
		LockHandle = (void*)GCHandle.ToIntPtr(GCHandle.Alloc(value));
	}

	internal unsafe static object qe()
	{
		if (LockHandle == null)
		{
			return null;
		}
		return GCHandle.FromIntPtr((IntPtr)LockHandle).Target;
	}

	internal unsafe static void qf()
	{
		GCHandle.FromIntPtr((IntPtr)LockHandle).Free();
		LockHandle = null;
	}
}
