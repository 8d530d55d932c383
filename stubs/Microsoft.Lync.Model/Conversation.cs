// Stand-in for the Lync client SDK (Microsoft.Lync.Model.Conversation): the user's conversations
// and their audio modality, kept in memory. No call is really placed.
using System;
using System.Collections.Generic;

namespace Microsoft.Lync.Model.Conversation
{
    [Flags]
    public enum ModalityTypes
    {
        Invalid = 0,
        InstantMessage = 1,
        AudioVideo = 2
    }

    public enum ModalityState
    {
        Invalid = -1,
        Disconnected = 0,
        Connecting = 1,
        Notified = 2,
        Joining = 3,
        ConnectingToCaller = 4,
        Connected = 5
    }

    public class ModalityStateChangedEventArgs : EventArgs
    {
        internal ModalityStateChangedEventArgs(ModalityState oldState, ModalityState newState)
        {
            OldState = oldState;
            NewState = newState;
        }

        public ModalityState OldState { get; private set; }
        public ModalityState NewState { get; private set; }
    }

    public class ConversationManagerEventArgs : EventArgs
    {
        internal ConversationManagerEventArgs(Conversation conversation)
        {
            Conversation = conversation;
        }

        public Conversation Conversation { get; private set; }
    }

    public class Participant
    {
        internal Participant(Contact contact, bool isSelf)
        {
            Contact = contact;
            IsSelf = isSelf;
        }

        public Contact Contact { get; private set; }
        public bool IsSelf { get; private set; }
    }

    public class Modality
    {
        internal Modality(Conversation conversation)
        {
            Conversation = conversation;
        }

        public Conversation Conversation { get; private set; }
        public ModalityState State { get; private set; }

        public event EventHandler<ModalityStateChangedEventArgs> ModalityStateChanged;

        /// <summary>
        /// The call goes out: Connecting, then Connected unless the conversation was ended
        /// meanwhile.
        /// </summary>
        public IAsyncResult BeginConnect(AsyncCallback modalityCallback, object state)
        {
            return CompletedResult.Run(() =>
            {
                ChangeState(ModalityState.Connecting);
                if (State == ModalityState.Connecting)
                {
                    // This stub goes straight on to Connected, whereas in the Lync client an
                    // outgoing call stays Connecting until the other end answers or declines.
                    ChangeState(ModalityState.Connected);
                }
                return null;
            }, modalityCallback, state);
        }

        public void EndConnect(IAsyncResult asyncResult)
        {
            CompletedResult.End<object>(asyncResult);
        }

        internal void ChangeState(ModalityState newState)
        {
            ModalityState oldState = State;
            if (oldState == newState)
            {
                return;
            }
            State = newState;
            ModalityStateChanged?.Invoke(this, new ModalityStateChangedEventArgs(oldState, newState));
        }
    }

    public class AVModality : Modality
    {
        internal AVModality(Conversation conversation) : base(conversation) { }
    }

    public class Conversation
    {
        private readonly ConversationManager manager;
        private readonly List<Participant> participants = new List<Participant>();

        internal Conversation(ConversationManager manager, Contact self)
        {
            this.manager = manager;
            participants.Add(new Participant(self, true));
            // Only the AudioVideo modality exists in this stub, so looking up InstantMessage in
            // Modalities fails; in the Lync client a conversation's Modalities also hold an
            // InstantMessage entry.
            Modalities = new Dictionary<ModalityTypes, Modality> { { ModalityTypes.AudioVideo, new AVModality(this) } };
        }

        public IList<Participant> Participants { get { return participants.AsReadOnly(); } }
        public IDictionary<ModalityTypes, Modality> Modalities { get; private set; }

        public Participant AddParticipant(Contact contact)
        {
            var participant = new Participant(contact, false);
            participants.Add(participant);
            return participant;
        }

        /// <summary>Ends the conversation: its modalities disconnect and the manager drops it.</summary>
        public void End()
        {
            foreach (var modality in Modalities.Values)
            {
                modality.ChangeState(ModalityState.Disconnected);
            }
            manager.Remove(this);
        }
    }

    public class ConversationManager
    {
        private readonly LyncClient client;
        private readonly List<Conversation> conversations = new List<Conversation>();

        internal ConversationManager(LyncClient client)
        {
            this.client = client;
        }

        public IList<Conversation> Conversations { get { return conversations.AsReadOnly(); } }

        public event EventHandler<ConversationManagerEventArgs> ConversationAdded;
        public event EventHandler<ConversationManagerEventArgs> ConversationRemoved;

        public Conversation AddConversation()
        {
            client.CheckSignedIn();
            var conversation = new Conversation(this, client.Self.Contact);
            conversations.Add(conversation);
            ConversationAdded?.Invoke(this, new ConversationManagerEventArgs(conversation));
            return conversation;
        }

        /// <summary>Stand-in call: someone calls the user, whose Lync rings.</summary>
        public Conversation ReceiveCall(Contact caller)
        {
            client.CheckSignedIn();
            var conversation = new Conversation(this, client.Self.Contact);
            conversation.AddParticipant(caller);
            conversations.Add(conversation);
            ConversationAdded?.Invoke(this, new ConversationManagerEventArgs(conversation));
            conversation.Modalities[ModalityTypes.AudioVideo].ChangeState(ModalityState.Notified);
            return conversation;
        }

        internal void Remove(Conversation conversation)
        {
            if (conversations.Remove(conversation))
            {
                ConversationRemoved?.Invoke(this, new ConversationManagerEventArgs(conversation));
            }
        }
    }
}
