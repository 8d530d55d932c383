/*
 * Follows every Lync conversation's audio modality while the client is signed in, and takes over
 * outgoing calls. A call to exactly one remote contact reaches Connecting, and that contact's URI
 * must give a valid phone number; the conversation is then ended and LyncCallStarted is raised
 * with the number. The constructor and LyncRegistrationChanged decide when Subscribe or
 * Unsubscribe runs. Subscribe stores the ConversationManager and hooks conversations already open
 * as well as those added later, all through Watch, and Unsubscribe undoes the same steps. The
 * conversationManager field is the only shared state and also serves as the subscribed flag, so
 * repeated Subscribe or Unsubscribe calls do nothing.
 */
using System;
using System.Collections.Generic;
using LyncPlugin.Core;
using LyncPlugin.Sip;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;

namespace LyncPlugin.Calls
{
    /// <summary>
    /// Takes over the audio calls that the user starts in Lync to a phone number: the Lync
    /// conversation is ended and the number is handed on, so that the native program places the
    /// call instead. Calls to SIP users and incoming calls are left to Lync.
    /// </summary>
    public class CallModule : Module
    {
        private static readonly string LOGGER_TAG = "Lync.Calls";

        public delegate void LyncCallStart(string number);

        /// <summary>
        /// Raised only after the Lync conversation has been ended. The number is the string
        /// PhoneNumber.GetPhoneNumber made from the contact URI, and IsValidPhoneNumber has already
        /// accepted it.
        /// </summary>
        public event LyncCallStart LyncCallStarted;

        /// <summary>
        /// The manager whose conversations are watched, or null while not subscribed.
        /// </summary>
        private ConversationManager conversationManager;

        public CallModule(LyncInstance core)
            : base(core)
        {
            SipUriParser.RegisterSipUri();
            LyncClient lyncClient = GetLyncClient();
            // If Lync is not running or not yet signed in, nothing is subscribed here; subscribing
            // is then left to LyncRegistrationChanged(true).
            if (lyncClient != null && lyncClient.State == ClientState.SignedIn)
            {
                Subscribe(lyncClient);
            }
        }

        private bool disposedValue = false;

        protected override void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Only an explicit Dispose detaches the Lync handlers, and disposedValue keeps a
                // repeated Dispose from doing it again; base.Dispose still runs on every call.
                if (disposing)
                {
                    Unsubscribe();
                }
                disposedValue = true;
            }
            base.Dispose(disposing);
        }

        protected override void LyncRegistrationChanged(bool registered)
        {
            if (registered)
            {
                LyncClient lyncClient = GetLyncClient();
                // With no running client the module stays unsubscribed until the next registration
                // change reports signed in again.
                if (lyncClient == null)
                {
                    Logger.Debug(LOGGER_TAG, "Client not running");
                    return;
                }
                Subscribe(lyncClient);
            }
            else
            {
                // Losing registration drops every handler, so no call is taken over while signed
                // out.
                Unsubscribe();
            }
        }

        private void Subscribe(LyncClient lyncClient)
        {
            // Already subscribed: returning here keeps ConversationAdded and ConversationRemoved
            // from being attached a second time on a repeated registration event.
            if (conversationManager != null)
            {
                return;
            }
            Logger.Debug(LOGGER_TAG, "Subscribing");
            if (lyncClient.ConversationManager == null)
            {
                Logger.Error(LOGGER_TAG, "Conversation manager not available");
                return;
            }
            // The field is set only once a manager is known to exist, so a failed attempt leaves
            // the module unsubscribed and a later Subscribe can try again.
            conversationManager = lyncClient.ConversationManager;
            conversationManager.ConversationAdded += ConversationAdded;
            conversationManager.ConversationRemoved += ConversationRemoved;
            // Handlers are attached before this loop, so a conversation that arrives meanwhile may
            // be watched both here and in ConversationAdded; Watch's remove-then-add still leaves
            // it with one handler.
            foreach (var conversation in conversationManager.Conversations)
            {
                Watch(conversation, true);
            }
        }

        private void Unsubscribe()
        {
            if (conversationManager == null)
            {
                return;
            }
            Logger.Debug(LOGGER_TAG, "Unsubscribing");
            conversationManager.ConversationAdded -= ConversationAdded;
            conversationManager.ConversationRemoved -= ConversationRemoved;
            // Conversations already removed were unwatched by ConversationRemoved, so only the
            // open ones need detaching here.
            foreach (var conversation in conversationManager.Conversations)
            {
                Watch(conversation, false);
            }
            // Cleared last, after every handler is gone, so that Subscribe can run again after a
            // later sign-in.
            conversationManager = null;
        }

        /// <summary>
        /// Starts or stops watching the audio modality of a conversation.
        /// </summary>
        private void Watch(Conversation conversation, bool watch)
        {
            Modality audio;
            // A conversation with no AudioVideo entry, or a null one, is silently skipped, so
            // chat-only conversations are never watched.
            if (conversation == null || !conversation.Modalities.TryGetValue(ModalityTypes.AudioVideo, out audio) || audio == null)
            {
                return;
            }
            // Removing first makes Watch idempotent: in .NET, removing a handler that was never
            // added does nothing, and two calls with true still leave a single handler.
            audio.ModalityStateChanged -= AudioStateChanged;
            if (watch)
            {
                audio.ModalityStateChanged += AudioStateChanged;
            }
        }

        private void ConversationAdded(object sender, ConversationManagerEventArgs e)
        {
            Watch(e.Conversation, true);
        }

        private void ConversationRemoved(object sender, ConversationManagerEventArgs e)
        {
            Watch(e.Conversation, false);
        }

        /// <summary>
        /// An outgoing call is Connecting while the invitation is delivered; an incoming one is
        /// Notified instead, so only the first is taken over.
        /// </summary>
        private void AudioStateChanged(object sender, ModalityStateChangedEventArgs e)
        {
            // Every other transition, including Notified for an incoming call, Connected and the
            // Disconnected caused by End below, is ignored.
            if (e.NewState != ModalityState.Connecting)
            {
                return;
            }
            Conversation conversation = ((Modality)sender).Conversation;
            // Self and participants without a Contact are not counted; a conference with two other
            // contacts gives a count of 2 and is left to Lync.
            var remote = new List<Participant>();
            foreach (var participant in conversation.Participants)
            {
                if (!participant.IsSelf && participant.Contact != null)
                {
                    remote.Add(participant);
                }
            }
            if (remote.Count != 1)
            {
                Logger.Debug(LOGGER_TAG, "Call with " + remote.Count + " remote participants left to Lync");
                return;
            }
            string uri = remote[0].Contact.Uri;
            string number;
            try
            {
                // A URI that GetPhoneNumber rejects with UriFormatException is logged and the call
                // stays in Lync; other exceptions are not caught here.
                number = PhoneNumber.GetPhoneNumber(uri);
            }
            catch (UriFormatException ex)
            {
                Logger.Warn(LOGGER_TAG, "Call to <" + uri + "> left to Lync: " + ex.Message);
                return;
            }
            // Only a number that IsValidPhoneNumber accepts is taken over; any other result leaves
            // the Lync call running untouched.
            if (!PhoneNumber.IsValidPhoneNumber(number))
            {
                Logger.Debug(LOGGER_TAG, "Call to <" + uri + "> left to Lync (not a phone number)");
                return;
            }
            Logger.Info(LOGGER_TAG, "Taking over call to " + number);
            // The conversation is ended before the event is raised, so the Lync call never gets
            // past Connecting, and listeners receive the number only once Lync has dropped it.
            conversation.End();
            // With no subscriber the Lync call is still ended, and the number goes no further than
            // the log line above.
            if (LyncCallStarted != null)
                LyncCallStarted(number);
        }
    }
}
