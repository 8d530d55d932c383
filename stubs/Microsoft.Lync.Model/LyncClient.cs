// Stand-in for the Lync client SDK (Microsoft.Lync.Model): the Lync client is a host program that
// can't run here. It keeps the client's state in memory, with the members that LyncPlugin calls.
using System;
using System.Threading;
using Microsoft.Lync.Model.Conversation;

namespace Microsoft.Lync.Model
{
    public enum ClientState
    {
        Uninitialized = 0,
        SignedOut = 1,
        SigningIn = 2,
        SignedIn = 3,
        SigningOut = 4,
        ShuttingDown = 5,
        Initializing = 6,
        Invalid = -1
    }

    public class ClientStateChangedEventArgs : EventArgs
    {
        internal ClientStateChangedEventArgs(ClientState oldState, ClientState newState)
        {
            OldState = oldState;
            NewState = newState;
        }

        public ClientState OldState { get; private set; }
        public ClientState NewState { get; private set; }
    }

    public class ClientNotFoundException : Exception
    {
        internal ClientNotFoundException(string message) : base(message) { }
    }

    public class NotSignedInException : Exception
    {
        internal NotSignedInException(string message) : base(message) { }
    }

    public class SignInConfiguration
    {
        public bool SignedInFromIntranet { get; internal set; }
    }

    public sealed class LyncClient
    {
        private static readonly object sync = new object();
        private static LyncClient current;
        private static bool running = true;

        /// <summary>
        /// The running client. The first call after a start reads its contacts from the file that
        /// LYNC_CONTACTS names (none when unset); the client then runs signed in.
        /// </summary>
        public static LyncClient GetClient()
        {
            lock (sync)
            {
                if (!running)
                {
                    throw new ClientNotFoundException("The Lync client is not running");
                }
                if (current == null)
                {
                    current = new LyncClient(Environment.GetEnvironmentVariable("LYNC_CONTACTS"));
                }
                return current;
            }
        }

        /// <summary>Stand-in call: the user starts the Lync client.</summary>
        public static void Start()
        {
            lock (sync)
            {
                running = true;
            }
        }

        /// <summary>Stand-in call: the Lync client exits; its connected callers see ClientDisconnected.</summary>
        public static void Exit()
        {
            LyncClient client;
            lock (sync)
            {
                client = current;
                current = null;
                running = false;
            }
            if (client != null)
            {
                client.ClientDisconnected?.Invoke(client, EventArgs.Empty);
            }
        }

        private LyncClient(string contactsFile)
        {
            ContactManager = new ContactManager(this);
            ConversationManager = new ConversationManager(this);
            Self = new Self(this, new Contact(this, "sip:self@lync.invalid"));
            SignInConfiguration = new SignInConfiguration { SignedInFromIntranet = true };
            if (!string.IsNullOrEmpty(contactsFile))
            {
                ContactManager.Load(contactsFile);
            }
            State = ClientState.SignedIn;
        }

        public ClientState State { get; private set; }
        public ContactManager ContactManager { get; private set; }
        public ConversationManager ConversationManager { get; private set; }
        public Self Self { get; private set; }
        public SignInConfiguration SignInConfiguration { get; private set; }

        public event EventHandler<ClientStateChangedEventArgs> StateChanged;
        public event EventHandler ClientDisconnected;

        /// <summary>Stand-in call: the user signs in to Lync.</summary>
        public void SignIn()
        {
            ChangeState(ClientState.SignedIn);
        }

        /// <summary>Stand-in call: the user signs out of Lync.</summary>
        public void SignOut()
        {
            ChangeState(ClientState.SignedOut);
        }

        private void ChangeState(ClientState newState)
        {
            ClientState oldState = State;
            if (oldState == newState)
            {
                return;
            }
            State = newState;
            StateChanged?.Invoke(this, new ClientStateChangedEventArgs(oldState, newState));
        }

        internal void CheckSignedIn()
        {
            if (State != ClientState.SignedIn)
            {
                throw new NotSignedInException("The user is not signed in");
            }
        }
    }

    /// <summary>
    /// The result of a Begin call: the stand-in does the work at once, calls the callback and
    /// keeps the value or the error for the End call.
    /// </summary>
    internal sealed class CompletedResult : IAsyncResult
    {
        private readonly object value;
        private readonly Exception error;

        private CompletedResult(object value, Exception error, object state)
        {
            this.value = value;
            this.error = error;
            AsyncState = state;
        }

        internal static IAsyncResult Run(Func<object> work, AsyncCallback callback, object state)
        {
            object value = null;
            Exception error = null;
            try
            {
                value = work();
            }
            catch (Exception e)
            {
                error = e;
            }
            var result = new CompletedResult(value, error, state);
            callback?.Invoke(result);
            return result;
        }

        internal static T End<T>(IAsyncResult asyncResult)
        {
            var result = (CompletedResult)asyncResult;
            if (result.error != null)
            {
                throw result.error;
            }
            return (T)result.value;
        }

        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
        public bool CompletedSynchronously { get { return true; } }
        public bool IsCompleted { get { return true; } }
    }
}
