// Stand-in for the Lync client SDK (Microsoft.Lync.Model): the contact list, its groups and the
// contact search, kept in memory and loaded from the file that LYNC_CONTACTS names.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Lync.Model.Group;

namespace Microsoft.Lync.Model
{
    [Flags]
    public enum SearchProviders
    {
        Default = 0,
        ExchangeService = 1,
        GlobalAddressList = 2,
        WindowsAddressBook = 4,
        PersonalContacts = 5,
        OtherContacts = 8,
        Expert = 65535
    }

    public enum SearchProviderStatusType
    {
        SyncNotStarted = 0,
        SyncInProgress = 1,
        SyncSucceeded = 2,
        SyncSucceededForInternalOnly = 3,
        SyncSucceededForExternalOnly = 4
    }

    [Flags]
    public enum SearchOptions
    {
        Default = 0,
        MatchWholeWord = 1,
        ContactsOnly = 2
    }

    [Flags]
    public enum SearchFields
    {
        FirstName = 0x01,
        LastName = 0x02,
        DisplayName = 0x04,
        Company = 0x08,
        PrimaryEmailAddress = 0x10,
        EmailAddresses = 0x20,
        Alias = 0x40,
        PhoneNumbers = 0x80,
        PhoneExtention = 0x100,
        AllFields = -1
    }

    public class SearchResults
    {
        internal SearchResults(IList<Contact> contacts)
        {
            Contacts = contacts;
        }

        public IList<Contact> Contacts { get; private set; }
    }

    public class ContactManager
    {
        private static readonly Dictionary<string, ContactEndpointType> EndpointTypes = new Dictionary<string, ContactEndpointType>
        {
            { "work", ContactEndpointType.WorkPhone },
            { "mobile", ContactEndpointType.MobilePhone },
            { "home", ContactEndpointType.HomePhone },
            { "other", ContactEndpointType.OtherPhone },
            { "lync", ContactEndpointType.Lync }
        };

        private readonly LyncClient client;
        // Every contact the client knows, those in no group (directory entries) included.
        private readonly Dictionary<string, Contact> contacts = new Dictionary<string, Contact>();
        private readonly GroupCollection groups = new GroupCollection();

        internal ContactManager(LyncClient client)
        {
            this.client = client;
        }

        public GroupCollection Groups { get { return groups; } }

        public event EventHandler<GroupCollectionChangedEventArgs> GroupAdded;
        public event EventHandler<GroupCollectionChangedEventArgs> GroupRemoved;

        /// <summary>
        /// Reads one contact a line: group|uri|display name|first name|last name|endpoints|photo
        /// file. An empty group makes a directory entry; "dl:Name" names a distribution group.
        /// Endpoints are "work=tel:...,mobile=...,home=...,other=...,lync=sip:..."; the photo file
        /// is relative to the contacts file.
        /// </summary>
        internal void Load(string path)
        {
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.Trim().Length == 0)
                {
                    continue;
                }
                string[] fields = line.Split('|');
                if (fields.Length != 7)
                {
                    throw new FormatException("A contact line has 7 fields: " + line);
                }
                Contact contact = GetContactByUri(fields[1]);
                contact.SetInformation(ContactInformationType.DisplayName, fields[2]);
                contact.SetInformation(ContactInformationType.FirstName, fields[3]);
                contact.SetInformation(ContactInformationType.LastName, fields[4]);
                foreach (string endpoint in fields[5].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] pair = endpoint.Split(new[] { '=' }, 2);
                    contact.AddEndpoint(EndpointTypes[pair[0].Trim()], pair[1].Trim());
                }
                if (fields[6].Length > 0)
                {
                    contact.Photo = File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), fields[6]));
                }
                if (fields[0].Length == 0)
                {
                    continue;
                }
                Group.Group group;
                if (fields[0].StartsWith("dl:"))
                {
                    group = groups.Find(fields[0].Substring(3), GroupType.DistributionGroup) ?? groups.Add(new DistributionGroup(client, fields[0].Substring(3)));
                }
                else
                {
                    group = groups.Find(fields[0], GroupType.CustomGroup) ?? groups.Add(new CustomGroup(client, fields[0]));
                }
                group.Members.Add(contact);
            }
        }

        /// <summary>Finds the contact with that URI, or makes a new one.</summary>
        public Contact GetContactByUri(string contactUri)
        {
            Contact contact;
            if (!contacts.TryGetValue(contactUri, out contact))
            {
                contact = new Contact(client, contactUri);
                contacts[contactUri] = contact;
            }
            return contact;
        }

        public SearchProviderStatusType GetSearchProviderStatus(SearchProviders provider)
        {
            // The provider argument is ignored and SyncSucceeded is always returned in this stub,
            // while the Lync client reports each provider's actual sync state.
            return SearchProviderStatusType.SyncSucceeded;
        }

        /// <summary>
        /// Every provider searches the same contacts: those whose names, URI or numbers hold the
        /// search string, at most maxResults of them.
        /// </summary>
        public IAsyncResult BeginSearch(string searchString, SearchProviders providers, SearchFields searchFields, SearchOptions searchOptions, uint maxResults, AsyncCallback contactsAndGroupsCallback, object state)
        {
            client.CheckSignedIn();
            // Providers, searchFields and searchOptions are all ignored in this stub: every
            // contact the manager holds, even one only created by GetContactByUri, is matched by
            // substring. The Lync client searches the chosen providers and fields and honours
            // options such as MatchWholeWord.
            return CompletedResult.Run(() =>
            {
                var found = new List<Contact>();
                foreach (Contact contact in contacts.Values)
                {
                    if (found.Count < maxResults && contact.Matches(searchString))
                    {
                        found.Add(contact);
                    }
                }
                return new SearchResults(found);
            }, contactsAndGroupsCallback, state);
        }

        public SearchResults EndSearch(IAsyncResult asyncResult)
        {
            return CompletedResult.End<SearchResults>(asyncResult);
        }

        public IAsyncResult BeginAddGroup(string groupName, AsyncCallback groupCallback, object state)
        {
            client.CheckSignedIn();
            return CompletedResult.Run(() =>
            {
                var group = groups.Add(new CustomGroup(client, groupName));
                GroupAdded?.Invoke(this, new GroupCollectionChangedEventArgs(group));
                return null;
            }, groupCallback, state);
        }

        public void EndAddGroup(IAsyncResult asyncResult)
        {
            CompletedResult.End<object>(asyncResult);
        }

        public IAsyncResult BeginRemoveGroup(Group.Group group, AsyncCallback groupCallback, object state)
        {
            client.CheckSignedIn();
            return CompletedResult.Run(() =>
            {
                if (groups.Remove(group))
                {
                    GroupRemoved?.Invoke(this, new GroupCollectionChangedEventArgs(group));
                }
                return null;
            }, groupCallback, state);
        }

        public void EndRemoveGroup(IAsyncResult asyncResult)
        {
            CompletedResult.End<object>(asyncResult);
        }
    }
}
