// Stand-in for the Lync client SDK (Microsoft.Lync.Model.Group): the groups of the user's contact
// list, kept in memory.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Lync.Model.Group
{
    public enum GroupType
    {
        CustomGroup = 1,
        DistributionGroup = 3,
        FrequentContacts = 4,
        FavoriteContacts = 5
    }

    public class GroupCollectionChangedEventArgs : EventArgs
    {
        internal GroupCollectionChangedEventArgs(Group group)
        {
            Group = group;
        }

        public Group Group { get; private set; }
    }

    public class GroupMemberChangedEventArgs : EventArgs
    {
        internal GroupMemberChangedEventArgs(Contact contact)
        {
            Contact = contact;
        }

        public Contact Contact { get; private set; }
    }

    public class ContactCollection : IEnumerable<Contact>
    {
        internal readonly List<Contact> Members = new List<Contact>();

        internal ContactCollection() { }

        internal ContactCollection(IEnumerable<Contact> contacts)
        {
            Members.AddRange(contacts);
        }

        public int Count { get { return Members.Count; } }

        public Contact this[int index] { get { return Members[index]; } }

        public IEnumerator<Contact> GetEnumerator()
        {
            return Members.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public abstract class Group : ContactCollection
    {
        private readonly LyncClient client;

        internal Group(LyncClient client, string name, GroupType type)
        {
            this.client = client;
            Name = name;
            Type = type;
        }

        public string Name { get; private set; }
        public GroupType Type { get; private set; }

        public event EventHandler<GroupMemberChangedEventArgs> ContactAdded;
        public event EventHandler<GroupMemberChangedEventArgs> ContactRemoved;

        public IAsyncResult BeginAddContact(Contact contact, AsyncCallback contactCallback, object state)
        {
            client.CheckSignedIn();
            // The work runs at once on the caller's thread, and the callback fires before
            // BeginAddContact returns, unlike the Lync SDK, whose operations finish later in the
            // client process.
            return CompletedResult.Run(() =>
            {
                if (!Members.Contains(contact))
                {
                    Members.Add(contact);
                    ContactAdded?.Invoke(this, new GroupMemberChangedEventArgs(contact));
                }
                return null;
            }, contactCallback, state);
        }

        public void EndAddContact(IAsyncResult asyncResult)
        {
            CompletedResult.End<object>(asyncResult);
        }

        public IAsyncResult BeginRemoveContact(Contact contact, AsyncCallback contactCallback, object state)
        {
            client.CheckSignedIn();
            return CompletedResult.Run(() =>
            {
                if (Members.Remove(contact))
                {
                    ContactRemoved?.Invoke(this, new GroupMemberChangedEventArgs(contact));
                }
                return null;
            }, contactCallback, state);
        }

        public void EndRemoveContact(IAsyncResult asyncResult)
        {
            CompletedResult.End<object>(asyncResult);
        }
    }

    public class CustomGroup : Group
    {
        internal CustomGroup(LyncClient client, string name) : base(client, name, GroupType.CustomGroup) { }
    }

    public class DistributionGroup : Group
    {
        internal DistributionGroup(LyncClient client, string name) : base(client, name, GroupType.DistributionGroup) { }

        public IAsyncResult BeginGetAllMembers(AsyncCallback groupCallback, object state)
        {
            return CompletedResult.Run(() => new ContactCollection(Members), groupCallback, state);
        }

        public ContactCollection EndGetAllMembers(IAsyncResult asyncResult)
        {
            return CompletedResult.End<ContactCollection>(asyncResult);
        }
    }

    public class GroupCollection : IEnumerable<Group>
    {
        private readonly List<Group> groups = new List<Group>();

        internal GroupCollection() { }

        public int Count { get { return groups.Count; } }

        public IEnumerator<Group> GetEnumerator()
        {
            return groups.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal Group Add(Group group)
        {
            groups.Add(group);
            return group;
        }

        internal bool Remove(Group group)
        {
            return groups.Remove(group);
        }

        internal Group Find(string name, GroupType type)
        {
            return groups.Find(group => group.Name == name && group.Type == type);
        }
    }
}
