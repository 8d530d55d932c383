using System;
using Microsoft.Lync.Model;

namespace LyncPlugin.Core
{
    /// <summary>
    /// Base of the plug-in's modules: each works on the client of one LyncInstance and hears its
    /// sign-in changes until it is disposed.
    /// </summary>
    public abstract class Module : IDisposable
    {
        private readonly LyncInstance core;

        protected Module(LyncInstance core)
        {
            this.core = core;
            core.LyncRegistrationStateChanged += LyncRegistrationChanged;
        }

        /// <summary>
        /// Called when the user signs in (true) or out (false).
        /// </summary>
        protected abstract void LyncRegistrationChanged(bool registered);

        /// <summary>
        /// The connected client, or null while the Lync client is not running.
        /// </summary>
        protected LyncClient GetLyncClient()
        {
            return core.GetLyncClient();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                core.LyncRegistrationStateChanged -= LyncRegistrationChanged;
            }
        }
    }
}
