// Small working replacement for the C++/CLI runtime's module support (CrtImplementationDetails)
// that Module1's start-up code uses. Nothing starts that code here.
using System;
using System.Collections.Generic;

namespace CrtImplementationDetails
{
    /// <summary>How far a start-up stage has got.</summary>
    internal enum Progress
    {
        START = 0
    }

    /// <summary>Holds the failure message of the start-up stage that runs (a 4-byte StringRoot).</summary>
    internal unsafe struct LanguageSupport { private fixed byte message[4]; }

    /// <summary>This module's type, for its module handle.</summary>
    internal sealed class ThisModule { }

    internal class ModuleLoadException : Exception
    {
        public ModuleLoadException(string message) : base(message) { }

        public ModuleLoadException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>A failure while cleaning up after a failed load; it keeps both causes.</summary>
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
            : base(message, innerException)
        {
            NestedException = nestedException;
        }

        public Exception NestedException { get; private set; }
    }

    /// <summary>
    /// Calls the registered handlers, the last one first, when the application domain unloads or
    /// the process exits.
    /// </summary>
    internal sealed class ModuleUninitializer
    {
        internal static readonly ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

        private readonly List<EventHandler> handlers = new List<EventHandler>();

        private ModuleUninitializer()
        {
            AppDomain.CurrentDomain.DomainUnload += Uninitialize;
            AppDomain.CurrentDomain.ProcessExit += Uninitialize;
        }

        internal void AddHandler(EventHandler handler)
        {
            lock (handlers)
            {
                handlers.Add(handler);
            }
        }

        private void Uninitialize(object sender, EventArgs e)
        {
            EventHandler[] registered;
            lock (handlers)
            {
                registered = handlers.ToArray();
                handlers.Clear();
            }
            for (int i = registered.Length - 1; i >= 0; i--)
            {
                registered[i](sender, e);
            }
        }
    }
}

/// <summary>The native start-up state of the module.</summary>
internal enum __scrt_native_startup_state
{
    __scrt_native_startup_state_uninitialized = 0
}
