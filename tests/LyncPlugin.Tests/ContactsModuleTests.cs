/*
 * Checks ContactsModule against the fixture's contact list: loading, lookup by id, directory
 * search, number matching, and the events raised as the client's groups, contacts and sign-in
 * state change. The constructor records every event as short text in events, so a test can compare
 * their order. Dispose releases the module before the fixture removes the client. Describe
 * flattens a contact into its names and typed endpoints, so one string comparison covers a whole
 * contact.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LyncPlugin.Contacts;
using LyncPlugin.Contacts.Model;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Group;
using Xunit;

namespace LyncPlugin.Tests
{
    public class ContactsModuleTests : LyncClientFixture
    {
        private readonly ContactsModule contacts;
        private readonly List<string> events = new List<string>();

        public ContactsModuleTests()
        {
            contacts = new ContactsModule(Instance);
            contacts.ContactListReseted += () => events.Add("reset");
            contacts.ContactAdded += id => events.Add("added " + id);
            contacts.ContactUpdated += id => events.Add("updated " + id);
            contacts.ContactDeleted += id => events.Add("deleted " + id);
        }

        public override void Dispose()
        {
            contacts.Dispose();
            base.Dispose();
        }

        private static string Describe(LyncContact contact)
        {
            return contact.DisplayName + "|" + contact.FirstName + "|" + contact.LastName + "|" +
                string.Join(",", contact.Endpoints.Select(e => e.Type + "=" + e.Number));
        }

        private static LyncContact Named(IEnumerable<LyncContact> list, string displayName)
        {
            return list.Single(c => c.DisplayName == displayName);
        }

        [Fact]
        public void LoadContactsReadsCustomAndDistributionGroupsWithPhoneEndpoints()
        {
            // Only contacts in a group and with a phone endpoint are listed, so the SIP-only entry
            // and the group-less directory entry are left out. SIP endpoints are dropped from the
            // rest. Work and home numbers both come out as Fixed, and endpoints keep the order of
            // the client's data.
            var list = contacts.LoadContacts();

            Assert.Equal(new[] { "Alice Smith", "Bob Jones", "Carol White" }, list.Select(c => c.DisplayName).OrderBy(n => n));
            Assert.Equal("Alice Smith|Alice|Smith|Fixed=+15551234,Mobile=+15559876", Describe(Named(list, "Alice Smith")));
            Assert.Equal("Bob Jones|Bob|Jones|Fixed=+442071234567,Other=1234", Describe(Named(list, "Bob Jones")));
            Assert.Equal("Carol White|Carol|White|Mobile=+4915112345678", Describe(Named(list, "Carol White")));
            // The photo is read from the file the fixture wrote next to the contact list; a
            // contact without one has a null stream.
            var photo = new MemoryStream();
            Named(list, "Alice Smith").PhotoStream.CopyTo(photo);
            Assert.Equal(Photo, photo.ToArray());
            Assert.Null(Named(list, "Bob Jones").PhotoStream);
            Assert.Equal(3, list.Select(c => c.Id).Distinct().Count());
            Assert.DoesNotContain(LyncContact.INVALID_ID, list.Select(c => c.Id));

            // A second load must give every contact the id it had before, because events and
            // GetContact refer to contacts by these ids.
            var again = contacts.LoadContacts();
            Assert.Equal(list.ToDictionary(c => c.DisplayName, c => c.Id), again.ToDictionary(c => c.DisplayName, c => c.Id));
        }

        [Fact]
        public void GetContactFindsLoadedIdsOnly()
        {
            var alice = Named(contacts.LoadContacts(), "Alice Smith");

            Assert.Equal("Alice Smith", contacts.GetContact(alice.Id).DisplayName);
            Assert.Null(contacts.GetContact(999));
        }

        [Fact]
        public void SearchContactsFindsDirectoryEntriesWithTheListIds()
        {
            var alice = Named(contacts.LoadContacts(), "Alice Smith");

            // A contact already in the list keeps its list id in search results, and a directory
            // hit outside the list gets an id of its own. A match without a phone number is not
            // returned.
            var found = contacts.SearchContacts("alice");
            Assert.Equal(alice.Id, found.Single().Id);
            Assert.Equal("Dave Directory|Dave|Directory|Fixed=+15550001", Describe(contacts.SearchContacts("directory").Single()));
            Assert.Empty(contacts.SearchContacts("sip only"));
        }

        [Fact]
        public void MatchContactNeedsAShortTermToEqualANumberAndALongOneToEndIt()
        {
            // The four-digit term also ends the first contact's work number, yet only the exact
            // match on an Other endpoint is found. The seven- and eight-digit terms find the
            // contacts whose numbers end with them, and three digits match nothing.
            Assert.Equal("Bob Jones", contacts.MatchContact("1234").Single().DisplayName);
            Assert.Equal("Alice Smith", contacts.MatchContact("5551234").Single().DisplayName);
            Assert.Equal("Carol White", contacts.MatchContact("12345678").Single().DisplayName);
            Assert.Empty(contacts.MatchContact("555"));
        }

        [Fact]
        public void GroupChangesAndContactDetailsRaiseEvents()
        {
            var list = contacts.LoadContacts();
            var manager = Client.ContactManager;
            var friends = manager.Groups.OfType<CustomGroup>().Single();
            var dave = manager.GetContactByUri("sip:dave@example.com");

            // The directory contact has no id before it joins the group, so its id is read from a
            // search afterwards; the added event must carry that same id.
            friends.EndAddContact(friends.BeginAddContact(dave, null, null));
            uint daveId = Named(contacts.SearchContacts("dave"), "Dave Directory").Id;
            Assert.Equal(new[] { "added " + daveId }, events);
            Assert.Equal("Dave Directory", contacts.GetContact(daveId).DisplayName);

            manager.GetContactByUri("sip:alice@example.com").ChangeContactInformation(ContactInformationType.DisplayName, "Alice Brown");
            uint aliceId = Named(list, "Alice Smith").Id;
            Assert.Equal("updated " + aliceId, events.Last());
            Assert.Equal("Alice Brown", contacts.GetContact(aliceId).DisplayName);

            friends.EndRemoveContact(friends.BeginRemoveContact(dave, null, null));
            Assert.Equal("deleted " + daveId, events.Last());
            Assert.Null(contacts.GetContact(daveId));

            // Removing a whole group gives one reset, not a delete for each member.
            manager.EndRemoveGroup(manager.BeginRemoveGroup(friends, null, null));
            Assert.Equal("reset", events.Last());
        }

        [Fact]
        public void SignOutResetsTheListAndLoadingNeedsASignedInClient()
        {
            // Signed in, but the contact manager is not there yet.
            var property = typeof(LyncClient).GetProperty("ContactManager");
            // The stub's ContactManager is cleared through reflection to reach that state.
            // LoadContacts must then return an empty list rather than fail, and the manager is put
            // back before the next load.
            var manager = Client.ContactManager;
            property.SetValue(Client, null);
            Assert.Empty(contacts.LoadContacts());
            property.SetValue(Client, manager);

            uint id = contacts.LoadContacts().First().Id;

            // Sign-out raises a single reset and forgets every id, and loading and searching
            // return nothing. After Exit, with no client at all, loading is still empty.
            Client.SignOut();

            Assert.Equal(new[] { "reset" }, events);
            Assert.Null(contacts.GetContact(id));
            Assert.Empty(contacts.LoadContacts());
            Assert.Empty(contacts.SearchContacts("alice"));

            LyncClient.Exit();
            Assert.Empty(contacts.LoadContacts());
        }
    }
}
