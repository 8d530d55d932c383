// Small working replacement for the C++/CLI runtime's start-up members of Module1 (the native
// start-up state, the exit lock, the exit callback tables), written from what Module1's start-up
// code says of them. Nothing starts that code here.
using System;
using System.Runtime.InteropServices;
using CrtImplementationDetails;

internal partial class Module1
{
	/// <summary>
	/// The reason of the native DllMain call under way: 0 detach, 1 attach, uint.MaxValue when
	/// none is, which is when managed code is safe to run.
	/// </summary>
	internal static uint __scrt_native_dllmain_reason = uint.MaxValue;

	internal static __scrt_native_startup_state __scrt_current_native_startup_state;

	/// <summary>Native start-up was done for this process.</summary>
	internal static bool s_defaultDomainInitializedPerProcess;

	/// <summary>Native start-up was done from DllMain.</summary>
	internal static bool s_defaultDomainInitializedNative;

	/// <summary>The native part was initialized from its DLL.</summary>
	internal static bool s_defaultDomainInitializedNativeFromDll;

	/// <summary>Native start-up ran here, so _cexit must run at the end.</summary>
	internal static bool s_defaultDomainRanNativeStartup;

	/// <summary>How many application domains have the module loaded.</summary>
	internal static int s_domainCount;

	/// <summary>The process exit table: encoded begin and end, and its capacity in slots.</summary>
	internal unsafe static delegate*<void>* __onexitbegin_m;

	internal unsafe static delegate*<void>* __onexitend_m;

	internal static uint __exit_list_size;

	/// <summary>The module is loaded by a process whose native start-up is its own.</summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool HasPerProcess()
	{
		return __scrt_native_dllmain_reason == uint.MaxValue;
	}

	/// <summary>The module is loaded while its DllMain attaches.</summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool HasNative()
	{
		return __scrt_native_dllmain_reason == 1u;
	}

	/// <summary>Initializes the default application domain: the process exit table.</summary>
	internal static void InitializePerProcess()
	{
		s_isDefaultDomain = AppDomain.CurrentDomain.IsDefaultAppDomain();
		if (_initatexit_m() == 0)
		{
			throw new OutOfMemoryException();
		}
		s_defaultDomainInitializedPerProcess = true;
	}

	/// <summary>
	/// The start-up stages, each under its own failure message: the default application domain
	/// when native start-up is needed, the application domain exit table, the unload events.
	/// </summary>
	internal unsafe static void RunInitializationStages(LanguageSupport* languageSupport)
	{
		if (NeedsNativeInitialization())
		{
			InitializeDefaultAppDomain(languageSupport);
		}
		_initatexit_app_domain();
		InitializeUninitializer(languageSupport);
		s_initialized = 1;
	}

	/// <summary>The last application domain is gone: the process-wide part is taken down.</summary>
	internal unsafe static void UninitializeInDefaultDomain()
	{
		UninitializeDefaultDomain(null);
	}

	/// <summary>Records the exit lock object in a handle.</summary>
	internal unsafe static void StoreExitLockHandle(object value)
	{
		s_exitLockHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
	}

	/// <summary>The exit lock object, or null when there is none.</summary>
	internal static object GetExitLock()
	{
		ValueType handle = GetExitLockHandle();
		return handle == null ? null : ((GCHandle)handle).Target;
	}

	/// <summary>Frees the exit lock's handle.</summary>
	internal unsafe static void FreeExitLockHandle()
	{
		ValueType handle = GetExitLockHandle();
		if (handle != null)
		{
			((GCHandle)handle).Free();
			s_exitLockHandle = null;
		}
	}

	/// <summary>Runs the process exit table, the last entry first, and frees it.</summary>
	internal unsafe static void _exit_callback()
	{
		if (__onexitbegin_m != null)
		{
			RunExitTable(__onexitbegin_m, __onexitend_m);
			__onexitbegin_m = null;
			__onexitend_m = null;
		}
	}

	/// <summary>Runs the application domain exit table, the last entry first, and frees it.</summary>
	internal unsafe static void _app_exit_callback()
	{
		if (__onexitbegin_app_domain != null)
		{
			RunExitTable(__onexitbegin_app_domain, __onexitend_app_domain);
			__onexitbegin_app_domain = null;
			__onexitend_app_domain = null;
			UninitializeExitLock();
		}
	}

	private unsafe static void RunExitTable(delegate*<void>* encodedBegin, delegate*<void>* encodedEnd)
	{
		delegate*<void>* begin = (delegate*<void>*)DecodePointer((void*)encodedBegin);
		delegate*<void>* end = (delegate*<void>*)DecodePointer((void*)encodedEnd);
		while (end != begin)
		{
			end = (delegate*<void>*)((nint)end - 4);
			(*end)();
		}
		Marshal.FreeHGlobal(new IntPtr((void*)begin));
	}
}
