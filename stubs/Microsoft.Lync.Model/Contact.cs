// Stand-in for the Lync client SDK (Microsoft.Lync.Model): contacts, their information and the
// signed-in user's own presence, kept in memory.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Lync.Model
{
    public enum ContactInformationType
    {
        Availability = 0,
        DisplayName = 10,
        Photo = 19,
        ContactEndpoints = 27,
        FirstName = 37,
        LastName = 38
    }

    public enum ContactEndpointType
    {
        WorkPhone = 0,
        MobilePhone = 1,
        HomePhone = 2,
        OtherPhone = 3,
        Lync = 4,
        VoiceMail = 5,
        Invalid = -1
    }

    public enum ContactAvailability
    {
        Invalid = -1,
        None = 0,
        Free = 3500,
        FreeIdle = 5000,
        Busy = 6500,
        BusyIdle = 7500,
        DoNotDisturb = 9500,
        TemporarilyAway = 12500,
        Away = 15500,
        Offline = 18500
    }

    public enum PublishableContactInformationType
    {
        Availability = 0
    }

    public class ContactEndpoint
    {
        internal ContactEndpoint(ContactEndpointType type, string uri)
        {
            Type = type;
            Uri = uri;
        }

        public ContactEndpointType Type { get; private set; }
        public string Uri { get; private set; }
    }

    public class ContactInformationChangedEventArgs : EventArgs
    {
        internal ContactInformationChangedEventArgs(IList<ContactInformationType> changed)
        {
            ChangedContactInformation = changed;
        }

        public IList<ContactInformationType> ChangedContactInformation { get; private set; }
    }

    public class Contact
    {
        private readonly LyncClient client;
        private readonly Dictionary<ContactInformationType, object> information = new Dictionary<ContactInformationType, object>();

        internal Contact(LyncClient client, string uri)
        {
            this.client = client;
            Uri = uri;
            information[ContactInformationType.ContactEndpoints] = new List<object>();
        }

        public string Uri { get; private set; }

        /// <summary>Photo bytes; GetContactInformation hands out a new stream over them.</summary>
        internal byte[] Photo { get; set; }

        public event EventHandler<ContactInformationChangedEventArgs> ContactInformationChanged;

        public object GetContactInformation(ContactInformationType contactInformationType)
        {
            client.CheckSignedIn();
            if (contactInformationType == ContactInformationType.Photo)
            {
                return Photo == null ? null : new MemoryStream(Photo, false);
            }
            if (contactInformationType == ContactInformationType.ContactEndpoints)
            {
                return new List<object>((List<object>)information[contactInformationType]);
            }
            object value;
            information.TryGetValue(contactInformationType, out value);
            return value;
        }

        public IDictionary<ContactInformationType, object> GetContactInformation(IEnumerable<ContactInformationType> contactInformationTypes)
        {
            var result = new Dictionary<ContactInformationType, object>();
            foreach (var type in contactInformationTypes)
            {
                result[type] = GetContactInformation(type);
            }
            return result;
        }

        /// <summary>
        /// Stand-in call: a contact's detail changes in Lync (or the user's own availability);
        /// ContactInformationChanged tells of it.
        /// </summary>
        public void ChangeContactInformation(ContactInformationType contactInformationType, object value)
        {
            SetInformation(contactInformationType, value);
            ContactInformationChanged?.Invoke(this, new ContactInformationChangedEventArgs(new List<ContactInformationType> { contactInformationType }));
        }

        internal void SetInformation(ContactInformationType contactInformationType, object value)
        {
            information[contactInformationType] = value;
        }

        internal void AddEndpoint(ContactEndpointType type, string uri)
        {
            ((List<object>)information[ContactInformationType.ContactEndpoints]).Add(new ContactEndpoint(type, uri));
        }

        /// <summary>True when the text is in a name, the URI or a number, ignoring case.</summary>
        internal bool Matches(string text)
        {
            var fields = new List<string> { Uri };
            foreach (var type in new[] { ContactInformationType.DisplayName, ContactInformationType.FirstName, ContactInformationType.LastName })
            {
                fields.Add(information.ContainsKey(type) ? information[type] as string : null);
            }
            foreach (ContactEndpoint endpoint in (List<object>)information[ContactInformationType.ContactEndpoints])
            {
                fields.Add(endpoint.Uri);
            }
            return fields.Exists(field => field != null && field.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }

    /// <summary>
    /// The signed-in user. A published availability other than None overrides the user's own one;
    /// publishing None gives the user's own availability back.
    /// </summary>
    public class Self
    {
        private readonly LyncClient client;
        private object ownAvailability;

        internal Self(LyncClient client, Contact contact)
        {
            this.client = client;
            Contact = contact;
            // In this stub every user starts as Free, whereas in the Lync client the availability
            // is the user's actual presence at sign-in.
            contact.SetInformation(ContactInformationType.Availability, ContactAvailability.Free);
        }

        public Contact Contact { get; private set; }

        public IAsyncResult BeginPublishContactInformation(IDictionary<PublishableContactInformationType, object> contactInformation, AsyncCallback contactInformationCallback, object state)
        {
            client.CheckSignedIn();
            return CompletedResult.Run(() =>
            {
                object value;
                if (contactInformation.TryGetValue(PublishableContactInformationType.Availability, out value))
                {
                    object current = Contact.GetContactInformation(ContactInformationType.Availability);
                    if ((ContactAvailability)value == ContactAvailability.None)
                    {
                        value = ownAvailability ?? current;
                        ownAvailability = null;
                    }
                    else if (ownAvailability == null)
                    {
                        ownAvailability = current;
                    }
                    Contact.ChangeContactInformation(ContactInformationType.Availability, value);
                }
                return null;
            }, contactInformationCallback, state);
        }

        public void EndPublishContactInformation(IAsyncResult asyncResult)
        {
            CompletedResult.End<object>(asyncResult);
        }
    }
}
