/*
 * Sets the signed-in user's availability to Busy and later clears it, but only if the user has not
 * changed their availability in between. SetBusy(true) first subscribes to the user's own
 * contact-information events and then publishes Busy. PresenceChanged watches those events and
 * moves the shared state field to CHANGED when the user picks another availability. SetBusy(false)
 * publishes None only if state is still BUSY, and then drops the subscription. ResetPresenceState
 * clears both state and subscriptionEnabled and detaches the handler. It also runs on sign-out and
 * on Dispose, so a later SetBusy(true) starts again from a fresh availability reading.
 */
using LyncPlugin.Core;
using Microsoft.Lync.Model;
using System;
using System.Collections.Generic;

namespace LyncPlugin.Presence
{
    public class PresenceModule : Module
    {
        private static string LOGGER_TAG = "Lync.Presence";

        /// <summary>
        /// Presence state
        /// </summary>
        private enum PresenceState
        {
            /// <summary>
            /// User available
            /// </summary>
            DEFAULT,

            /// <summary>
            /// User changed available state
            /// </summary>
            CHANGED,

            /// <summary>
            /// User is busy
            /// </summary>
            BUSY
        };

        /// <summary>
        /// Records who owns the current availability. DEFAULT means the user is available and this
        /// module has published nothing. BUSY means this module published Busy. CHANGED means the
        /// user's availability must not be overwritten. It starts as DEFAULT, the enum's zero
        /// value.
        /// </summary>
        PresenceState state;

        /// <summary>
        /// True while PresenceChanged is attached to the user's contact. It is set only from the
        /// result of Subscribe and cleared only by ResetPresenceState.
        /// </summary>
        private bool subscriptionEnabled;

        #region Constructors

        public PresenceModule(LyncInstance core) : base(core)
        {
            subscriptionEnabled = false;
        }

        #endregion

        #region IDisposable Support

        /// <summary>
        /// Guards Dispose so the reset runs at most once, even if Dispose is called repeatedly.
        /// </summary>
        private bool disposedValue = false;

        /// <summary>
        /// The subscription is dropped only on explicit disposal, because that path touches the
        /// client. The base Dispose is called on every call, including repeated ones.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (subscriptionEnabled)
                    {
                        ResetPresenceState();
                    }
                }

                disposedValue = true;
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// On sign-out the subscription and state are reset, so the next SetBusy(true) re-reads
        /// availability instead of acting on a state recorded in the previous session. Signing in
        /// does nothing here.
        /// </summary>
        protected override void LyncRegistrationChanged(bool registered)
        {
            if (registered == false && subscriptionEnabled)
            {
                ResetPresenceState();
            }
        }

        /// <summary>
        /// Publishes Busy or clears it, as state allows. Example: the user is Free, so
        /// SetBusy(true) subscribes with state DEFAULT, moves to BUSY and publishes Busy.
        /// SetBusy(false) then finds BUSY, moves to DEFAULT, publishes None and unsubscribes. If
        /// the user had switched to Away in between, PresenceChanged set CHANGED, so SetBusy(false)
        /// publishes nothing and only unsubscribes, leaving Away in place.
        /// </summary>
        public void SetBusy(bool busy)
        {
            Logger.Debug(LOGGER_TAG, "Updating");

            LyncClient lyncClient = GetLyncClient();
            if (lyncClient == null)
            {
                Logger.Debug(LOGGER_TAG, "Client not running");
                return;
            }
            // A running but signed-out client is logged as an error and leaves state and
            // subscription untouched.
            if (lyncClient.State != ClientState.SignedIn)
            {
                Logger.Error(LOGGER_TAG, "Client not registered");
                return;
            }

            // Subscribing runs before the switch because Subscribe re-reads availability. It may
            // set state to CHANGED, for example when the user is already Away, and then this call
            // publishes nothing.
            if (busy && (subscriptionEnabled == false))
            {
                // Subscribe for presence notifications
                subscriptionEnabled = Subscribe();
            }

            // Becomes false when the request would not change state: disabling from DEFAULT, any
            // request in CHANGED, or enabling again in BUSY. A repeated SetBusy(true) therefore
            // publishes only once.
            bool proceed = true;
            switch (state)
            {
                case PresenceState.DEFAULT:
                    if (busy)
                    {
                        state = PresenceState.BUSY;
                    }
                    else
                    {
                        // Ignore event
                        Logger.Debug(LOGGER_TAG, "Ignore busy disable");
                        proceed = false;
                    }
                    break;
                case PresenceState.CHANGED:
                    // Ignore event
                    Logger.Debug(LOGGER_TAG, "Ignore busy change");
                    proceed = false;
                    break;
                case PresenceState.BUSY:
                    if (busy == false)
                    {
                        state = PresenceState.DEFAULT;
                    }
                    else
                    {
                        // Ignore event
                        Logger.Debug(LOGGER_TAG, "Ignore busy enable");
                        proceed = false;
                    }
                    break;
            }
            // When busy is true and the request is ignored, the subscription is kept, so
            // PresenceChanged keeps tracking the user until SetBusy(false).
            if (proceed == false)
            {
                // The call has ended all the same, so the subscription is dropped as below.
                if ((busy == false) && (subscriptionEnabled))
                {
                    ResetPresenceState();
                }
                return;
            }

            try
            {
                // Only Availability is published, and clearing sends None rather than Free.
                Dictionary<PublishableContactInformationType, object> presence = new Dictionary<PublishableContactInformationType, object>();

                if (busy)
                {
                    presence.Add(PublishableContactInformationType.Availability, ContactAvailability.Busy);
                }
                else
                {
                    presence.Add(PublishableContactInformationType.Availability, ContactAvailability.None);
                }

                // The publish is asynchronous. State is already updated, and this method may
                // return and unsubscribe before the publish completes. A failure is only logged
                // and does not roll state back.
                lyncClient.Self.BeginPublishContactInformation(presence,
                    ar =>
                    {
                        // Runs on an SDK callback thread, out of reach of the surrounding try, so
                        // a failed publish is caught here.
                        try
                        {
                            lyncClient.Self.EndPublishContactInformation(ar);
                        }
                        catch (Exception e)
                        {
                            Logger.Error(LOGGER_TAG, "Exception: " + e.Message);
                        }
                    }, null);
            }
            catch (Exception e)
            {
                Logger.Error(LOGGER_TAG, "Exception: " + e.Message);
            }

            // Clearing always ends the subscription here. ResetPresenceState also sets state to
            // DEFAULT, which it already is on this path.
            if ((busy == false) && (subscriptionEnabled))
            {
                // Unsubscribe
                ResetPresenceState();
            }
        }

        /// <summary>
        /// The flag and state are cleared before detaching, so the module is reset even when
        /// Unsubscribe returns early because the client or contact is gone.
        /// </summary>
        private void ResetPresenceState()
        {
            // Unsubscribe
            subscriptionEnabled = false;
            state = PresenceState.DEFAULT;
            Unsubscribe();
        }

        /// <summary>
        /// Seeds state from the current availability, then attaches PresenceChanged. It returns
        /// false without attaching when the client, Self or its contact is missing. Free and None
        /// count as available and give DEFAULT; any other value, such as Away, gives CHANGED. A
        /// null value leaves DEFAULT.
        /// </summary>
        private bool Subscribe()
        {
            Logger.Debug(LOGGER_TAG, "Subscribing");

            LyncClient lyncClient = GetLyncClient();
            if (lyncClient == null)
            {
                Logger.Debug(LOGGER_TAG, "Client not running");
                return false;
            }
            Self self = lyncClient.Self;
            if (self == null)
            {
                Logger.Debug(LOGGER_TAG, "Should self be null?");
                return false;
            }
            Contact me = self.Contact;
            if (me == null)
            {
                Logger.Debug(LOGGER_TAG, "Should self contact be null?");
                return false;
            }

            // Check available before subscription
            state = PresenceState.DEFAULT;
            object value = me.GetContactInformation(ContactInformationType.Availability);
            if (value != null)
            {
                ContactAvailability availability = (ContactAvailability)value;
                Logger.Debug(LOGGER_TAG, "User: " + availability);
                if ((availability != ContactAvailability.Free) &&
                    (availability != ContactAvailability.None))
                {
                    state = PresenceState.CHANGED;
                }
            }

            // Attached only after state is seeded, so incoming events update a state that already
            // reflects the starting availability.
            me.ContactInformationChanged += PresenceChanged;
            return true;
        }

        /// <summary>
        /// Detaches PresenceChanged from the current contact. A missing client, Self or contact
        /// ends the method with only a debug log.
        /// </summary>
        private void Unsubscribe()
        {
            Logger.Debug(LOGGER_TAG, "Unsubscribing");

            LyncClient lyncClient = GetLyncClient();
            if (lyncClient == null)
            {
                Logger.Debug(LOGGER_TAG, "Client not running");
                return;
            }
            Self self = lyncClient.Self;
            if (self == null)
            {
                Logger.Debug(LOGGER_TAG, "Self not available");
                return;
            }
            if (self.Contact == null)
            {
                Logger.Debug(LOGGER_TAG, "Self contact not available");
                return;
            }

            lyncClient.Self.Contact.ContactInformationChanged -= PresenceChanged;
        }

        /// <summary>
        /// Handles the user's own contact changes and only moves state; it never publishes. This
        /// module's own Busy publish also arrives here and keeps BUSY, because busy is then true.
        /// </summary>
        private void PresenceChanged(object sender, ContactInformationChangedEventArgs ev)
        {
            if (ev.ChangedContactInformation.Contains(ContactInformationType.Availability) == false)
            {
                // Doesn't contain availability, wait for next event
                return;
            }

            Contact me = (Contact)sender;
            if (me == null)
            {
                Logger.Debug(LOGGER_TAG, "Should self contact be null?");
                return;
            }

            // Defaults used when availability reads as null: free and not busy. With these,
            // CHANGED returns to DEFAULT and BUSY becomes CHANGED.
            bool free = true;
            bool busy = false;

            try
            {
                object value = me.GetContactInformation(ContactInformationType.Availability);
                if (value != null)
                {
                    ContactAvailability avail = (ContactAvailability)value;
                    Logger.Debug(LOGGER_TAG, "Self[" + state + "]: " + avail);

                    free = (avail == ContactAvailability.Free) || (avail == ContactAvailability.None);
                    busy = (avail == ContactAvailability.Busy);
                }
            }
            catch (NotSignedInException e)
            {
                Logger.Debug(LOGGER_TAG, "Ignore event because user is not signed in: " + e.Message);
                if (subscriptionEnabled)
                {
                    ResetPresenceState();
                }
                return;
            }

            // DEFAULT moves to CHANGED when the user becomes anything but Free or None. CHANGED
            // returns to DEFAULT when Free or None again. BUSY moves to CHANGED on any value but
            // Busy, including Free, so a user who clears Busy by hand is not overwritten by
            // SetBusy(false).
            switch (state)
            {
                case PresenceState.DEFAULT:
                    // Currently available
                    if (free == false)
                    {
                        // User no longer available
                        Logger.Debug(LOGGER_TAG, "User no longer available");
                        state = PresenceState.CHANGED;
                    }
                    break;
                case PresenceState.CHANGED:
                    // Currently that user is in DND
                    if (free)
                    {
                        // User is available now
                        state = PresenceState.DEFAULT;
                    }
                    break;
                case PresenceState.BUSY:
                    // Busy now
                    if (busy == false)
                    {
                        Logger.Debug(LOGGER_TAG, "User changed state");
                        // User changed availability
                        state = PresenceState.CHANGED;
                    }
                    break;
            }
        }

        #endregion
    }
}
