using System;
using Microsoft.Lync.Model;

namespace LyncPlugin.Core
{
    /// <summary>
    /// The connection to the running Lync client, shared by the modules. It tells them when the
    /// user signs in or out, and when the client goes away.
    /// </summary>
    public class LyncInstance : IDisposable
    {
        private static readonly string LOGGER_TAG = "Lync.Core";

        public delegate void LyncRegistrationStateChange(bool registered);

        /// <summary>
        /// Raised when the client's state enters or leaves ClientState.SignedIn.
        /// </summary>
        public event LyncRegistrationStateChange LyncRegistrationStateChanged;

        public delegate void LyncFatalError();

        /// <summary>
        /// Raised when the connected client goes away.
        /// </summary>
        public event LyncFatalError LyncFatalErrorOccurred;

        private LyncClient lyncClient;
        private bool registered;

        public LyncInstance()
        {
            Connect();
        }

        public bool LyncSignedIn
        {
            get
            {
                LyncClient client = GetLyncClient();
                return client != null && client.State == ClientState.SignedIn;
            }
        }

        /// <summary>
        /// The connected client; while the Lync client is not running, each call tries to connect
        /// again and returns null when that fails.
        /// </summary>
        internal LyncClient GetLyncClient()
        {
            if (lyncClient == null)
            {
                Connect();
            }
            return lyncClient;
        }

        private void Connect()
        {
            LyncClient client;
            try
            {
                client = LyncClient.GetClient();
            }
            catch (ClientNotFoundException e)
            {
                Logger.Warn(LOGGER_TAG, "Lync client not running: " + e.Message);
                return;
            }
            if (client == null)
            {
                Logger.Error(LOGGER_TAG, "No Lync client");
                return;
            }
            Logger.Info(LOGGER_TAG, "Connected to Lync client (" + client.State + ")");
            lyncClient = client;
            lyncClient.StateChanged += ClientStateChanged;
            lyncClient.ClientDisconnected += ClientDisconnected;
            SetRegistered(client.State == ClientState.SignedIn);
        }

        private void Unsubscribe()
        {
            if (lyncClient == null)
            {
                return;
            }
            lyncClient.StateChanged -= ClientStateChanged;
            lyncClient.ClientDisconnected -= ClientDisconnected;
            lyncClient = null;
        }

        private void SetRegistered(bool signedIn)
        {
            if (registered == signedIn)
            {
                return;
            }
            registered = signedIn;
            Logger.Info(LOGGER_TAG, signedIn ? "Signed in" : "Signed out");
            if (LyncRegistrationStateChanged != null)
                LyncRegistrationStateChanged(signedIn);
        }

        private void ClientStateChanged(object sender, ClientStateChangedEventArgs e)
        {
            Logger.Debug(LOGGER_TAG, "Client state: " + e.OldState + " -> " + e.NewState);
            SetRegistered(e.NewState == ClientState.SignedIn);
        }

        /// <summary>
        /// The client went away: a signed-in user counts as signed out, and the next call for the
        /// client connects again.
        /// </summary>
        private void ClientDisconnected(object sender, EventArgs e)
        {
            Logger.Error(LOGGER_TAG, "Lync client disconnected");
            Unsubscribe();
            SetRegistered(false);
            if (LyncFatalErrorOccurred != null)
                LyncFatalErrorOccurred();
        }

        public void Dispose()
        {
            Unsubscribe();
        }
    }
}
