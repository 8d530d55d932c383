/*
 * Builds listener objects by hand in raw memory, each a method table plus an object pointing to
 * it, and reads strings and contacts back at fixed byte offsets; every block is freed in Dispose.
 * The listener methods are static because a function pointer cannot capture an instance, so what
 * they hear goes into static lists that the constructor empties for each test. The tests then
 * check what the wrapper returns for loads, lookups and presence, and what the listeners hear as
 * the client changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using LyncPlugin.Contacts.Model;
using Microsoft.Lync.Model;
using raltelin.lp;
using Xunit;

namespace LyncPlugin.Tests
{
    /// <summary>
    /// The wrapper through Module1's calls, as the native program makes them, with native listener
    /// objects whose methods record what they hear.
    /// </summary>
    public unsafe class WrapperTests : LyncClientFixture
    {
        /// <summary>
        /// A contact list of its own with no distribution group, so the client has a single group.
        /// One contact has a long display name and five numbers, some of the same kind.
        /// </summary>
        private const string WrapperContacts =
            "Friends|sip:alice@example.com|Alice Smith|Alice|Smith|work=tel:+15551234,mobile=tel:+15559876|alice.png\n" +
            "Friends|sip:max@example.com|Maximilian Alexander von Longname|Maximilian Alexander|von Longname|work=tel:+4930111,mobile=tel:+4917222,home=tel:+4930333,other=tel:555,work=tel:+4930444|\n" +
            "|sip:dave@example.com|Dave Directory|Dave|Directory|work=tel:+15550001|\n";

        private static readonly List<string> heard = new List<string>();
        private static readonly List<string> logged = new List<string>();

        private static void Log(LyncLogger* self, int level, char* tag, char* message) { logged.Add(level + " " + new string(tag) + ": " + new string(message)); }
        private static void RegistrationChange(LyncStateListener* self, bool registered) { heard.Add("registered " + registered); }
        private static void FatalError(LyncStateListener* self) { heard.Add("fatal"); }
        private static void ListReset(LyncContactListener* self) { heard.Add("reset"); }
        private static void Added(LyncContactListener* self, uint id) { heard.Add("added " + id); }
        private static void Updated(LyncContactListener* self, uint id) { heard.Add("updated " + id); }
        private static void Deleted(LyncContactListener* self, uint id) { heard.Add("deleted " + id); }
        private static void CallStart(LyncCallInterceptor* self, char* number) { heard.Add("call " + new string(number)); }

        private readonly List<IntPtr> blocks = new List<IntPtr>();
        private readonly LyncCallInterceptor* interceptor;
        private LyncWrapper* wrapper;

        public WrapperTests() : base(WrapperContacts)
        {
            heard.Clear();
            logged.Clear();
            // The method pointers go into each table in the order the wrapper calls them by; a
            // different order would run the wrong recorder.
            var logger = (LyncLogger*)NativeObject((IntPtr)(delegate*<LyncLogger*, int, char*, char*, void>)&Log);
            var stateListener = (LyncStateListener*)NativeObject(
                (IntPtr)(delegate*<LyncStateListener*, bool, void>)&RegistrationChange,
                (IntPtr)(delegate*<LyncStateListener*, void>)&FatalError);
            var contactListener = (LyncContactListener*)NativeObject(
                (IntPtr)(delegate*<LyncContactListener*, void>)&ListReset,
                (IntPtr)(delegate*<LyncContactListener*, uint, void>)&Added,
                (IntPtr)(delegate*<LyncContactListener*, uint, void>)&Updated,
                (IntPtr)(delegate*<LyncContactListener*, uint, void>)&Deleted);
            interceptor = (LyncCallInterceptor*)NativeObject((IntPtr)(delegate*<LyncCallInterceptor*, char*, void>)&CallStart);
            // Raw memory that ConstructLyncWrapper builds the wrapper in; the contact listener is
            // attached separately after construction.
            wrapper = (LyncWrapper*)Alloc(20);
            Module1.ConstructLyncWrapper(wrapper, stateListener, logger);
            Module1.SetContactListener(wrapper, contactListener);
        }

        public override void Dispose()
        {
            // The wrapper is null when a test has already destroyed it. It is destroyed before the
            // blocks are freed, because until then it may still call the listeners in them.
            if (wrapper != null)
            {
                Module1.DestroyLyncWrapper(wrapper);
            }
            blocks.ForEach(Marshal.FreeHGlobal);
            base.Dispose();
        }

        private void* Alloc(int size)
        {
            IntPtr block = Marshal.AllocHGlobal(size);
            blocks.Add(block);
            return (void*)block;
        }

        /// <summary>A native object: its first 4 bytes point to its table of methods.</summary>
        private void* NativeObject(params IntPtr[] methods)
        {
            // Table entries and the object's table pointer are stored as 4-byte values, so this
            // layout assumes a 32-bit process.
            var table = (int*)Alloc(4 * methods.Length);
            for (int i = 0; i < methods.Length; i++)
            {
                table[i] = methods[i].ToInt32();
            }
            var self = (int*)Alloc(4);
            *self = (int)table;
            return self;
        }

        private static string WideString(byte* text)
        {
            // Each string takes 24 bytes: a 16-byte area, the length at byte 16 and the capacity
            // at byte 20. With a capacity of 8 or more, the area starts with a pointer to the
            // characters; below that, the characters sit in the area itself. Text of 8 or more
            // characters, such as the long display name, is always read through the pointer. The
            // character after the text must be the null terminator.
            int size = *(int*)(text + 16);
            char* buffer = *(int*)(text + 20) >= 8 ? *(char**)text : (char*)text;
            Assert.Equal('\0', buffer[size]);
            return new string(buffer, 0, size);
        }

        private static string Describe(TranslatedContact* contact)
        {
            var data = (byte*)Module1.GetContactData(contact);
            var endpoints = new List<string>();
            // The contact data holds the id at byte 0, the display, first and last names as
            // 24-byte strings at 4, 28 and 52, and at 76 a pointer to the endpoints. Each endpoint
            // takes 28 bytes: the number as a string, then its type as an int at byte 24.
            var first = *(byte**)(data + 76);
            for (uint i = 0; i < Module1.GetEndpointCount(contact); i++)
            {
                byte* endpoint = first + i * 28;
                endpoints.Add((LyncContact.PhoneNumberType)(*(int*)(endpoint + 24)) + "=" + WideString(endpoint));
            }
            // The result reads id|display|first|last|Type=number,...|raw data length, where the
            // length is the photo's byte count or 0.
            return *(uint*)data + "|" + WideString(data + 4) + "|" + WideString(data + 28) + "|" + WideString(data + 52) + "|" +
                string.Join(",", endpoints) + "|" + Module1.GetRawDataLength(contact);
        }

        private delegate bool ListCall(TranslatedContact** list, int* length);

        /// <summary>Makes a Load, Match or Search call, reads the list back and frees it.</summary>
        private static List<string> List(ListCall call)
        {
            TranslatedContact* list;
            int length;
            Assert.True(call(&list, &length));
            // The four bytes before the first element must hold the element count, equal to the
            // returned length. The list is freed in one DeleteContactList call, not element by
            // element.
            Assert.Equal(length, *(int*)((byte*)list - 4));
            var contacts = new List<string>();
            for (int i = 0; i < length; i++)
            {
                contacts.Add(Describe(list + i));
            }
            Module1.DeleteContactList(list);
            return contacts;
        }

        private List<string> Load()
        {
            return List((list, length) => Module1.LoadContacts(wrapper, list, length));
        }

        private static uint Id(IEnumerable<string> contacts, string displayName)
        {
            // The id is the first field of the described line; the name is matched between bars so
            // that it cannot hit inside another field.
            return uint.Parse(contacts.Single(c => c.Contains("|" + displayName + "|")).Split('|')[0]);
        }

        [Fact]
        public void LoadMatchAndSearchReturnContactsThatReadBack()
        {
            Assert.True(Module1.IsSignedIn(wrapper));
            var loaded = Load();
            uint alice = Id(loaded, "Alice Smith"), max = Id(loaded, "Maximilian Alexander von Longname");
            // The long contact keeps all five numbers in their order, with home as Fixed and other
            // as Other.
            Assert.Equal(new[]
            {
                alice + "|Alice Smith|Alice|Smith|Fixed=+15551234,Mobile=+15559876|" + Photo.Length,
                max + "|Maximilian Alexander von Longname|Maximilian Alexander|von Longname|Fixed=+4930111,Mobile=+4917222,Fixed=+4930333,Other=555,Fixed=+4930444|0"
            }, loaded.OrderBy(c => c.Contains("Alice") ? 0 : 1));

            // fixed pins the string so its pointer stays valid. It is copied to a local because a
            // fixed variable cannot be used inside a lambda.
            fixed (char* number = "5559876")
            {
                char* n = number;
                Assert.Equal(new[] { alice + "|Alice Smith|Alice|Smith|Fixed=+15551234,Mobile=+15559876|" + Photo.Length },
                    List((list, length) => Module1.MatchContact(wrapper, n, list, length)));
            }
            fixed (char* query = "directory")
            {
                char* q = query;
                var found = List((list, length) => Module1.SearchContacts(wrapper, q, list, length)).Single();
                Assert.EndsWith("|Dave Directory|Dave|Directory|Fixed=+15550001|0", found);
            }
        }

        [Fact]
        public void GetContactGivesAKnownIdOnly()
        {
            uint alice = Id(Load(), "Alice Smith");

            // Every GetContact returns a new contact that the caller frees with
            // DeleteTranslatedContact, and freeing one leaves the next call's raw data intact. An
            // unknown id gives a null pointer.
            TranslatedContact* contact = Module1.GetContact(wrapper, alice);
            Assert.Equal(alice + "|Alice Smith|Alice|Smith|Fixed=+15551234,Mobile=+15559876|" + Photo.Length, Describe(contact));
            Module1.DeleteTranslatedContact(contact);
            contact = Module1.GetContact(wrapper, alice);
            Assert.Equal(Photo.Length, Module1.GetRawDataLength(contact));
            Module1.DeleteTranslatedContact(contact);

            Assert.True(Module1.GetContact(wrapper, 999) == null);
        }

        [Fact]
        public void EveryCallIsRefusedWhileSignedOut()
        {
            // While signed out, every call returns false or null, and SetBusy is dropped rather
            // than applied at the next sign-in.
            Client.SignOut();

            Assert.False(Module1.IsSignedIn(wrapper));
            TranslatedContact* list;
            int length;
            Assert.False(Module1.LoadContacts(wrapper, &list, &length));
            fixed (char* text = "alice")
            {
                Assert.False(Module1.MatchContact(wrapper, text, &list, &length));
                Assert.False(Module1.SearchContacts(wrapper, text, &list, &length));
            }
            Assert.True(Module1.GetContact(wrapper, 1) == null);
            Module1.SetBusy(wrapper, true);
            Client.SignIn();
            Assert.Equal(ContactAvailability.Free, Client.Self.Contact.GetContactInformation(ContactInformationType.Availability));
        }

        [Fact]
        public void SetBusyReachesThePresence()
        {
            Module1.SetBusy(wrapper, true);
            Assert.Equal(ContactAvailability.Busy, Client.Self.Contact.GetContactInformation(ContactInformationType.Availability));
            Module1.SetBusy(wrapper, false);
            Assert.Equal(ContactAvailability.Free, Client.Self.Contact.GetContactInformation(ContactInformationType.Availability));
        }

        [Fact]
        public void TheContactListenerHearsTheListChange()
        {
            uint alice = Id(Load(), "Alice Smith");
            var manager = Client.ContactManager;
            var friends = manager.Groups.Single();
            var dave = manager.GetContactByUri("sip:dave@example.com");

            friends.EndAddContact(friends.BeginAddContact(dave, null, null));
            manager.GetContactByUri("sip:alice@example.com").ChangeContactInformation(ContactInformationType.LastName, "Brown");
            friends.EndRemoveContact(friends.BeginRemoveContact(dave, null, null));
            Client.SignOut();

            // The directory contact was never loaded, so its id first appears in the added event.
            // On sign-out the state listener hears the change before the contact listener's reset.
            uint daveId = uint.Parse(heard[0].Split(' ')[1]);
            Assert.Equal(new[] { "added " + daveId, "updated " + alice, "deleted " + daveId, "registered False", "reset" }, heard);
        }

        [Fact]
        public void TheInterceptorHearsALyncCallUntilItIsCleared()
        {
            Module1.SetCallInterceptor(wrapper, interceptor);
            Call("tel:+15551234");
            // Setting a null interceptor clears it, so the second call goes unheard.
            Module1.SetCallInterceptor(wrapper, null);
            Call("tel:+15559876");

            Assert.Equal(new[] { "call +15551234" }, heard);
        }

        [Fact]
        public void TheLoggerAndTheStateListenerHearLyncPlugin()
        {
            Load();
            // Loading logs at level 3 under the Lync.Contacts tag.
            Assert.Contains("3 Lync.Contacts: Loading contact list", logged);

            Client.SignOut();
            Client.SignIn();
            LyncClient.Exit();
            // Sign-in brings no reset. Exit from the signed-in state is heard as a registration
            // change to false, followed by the fatal error.
            Assert.Equal(new[] { "registered False", "reset", "registered True", "registered False", "fatal" }, heard);
        }

        [Fact]
        public void NothingIsHeardAfterDestroyLyncWrapper()
        {
            Load();
            Module1.SetCallInterceptor(wrapper, interceptor);
            Module1.DestroyLyncWrapper(wrapper);
            // Set to null so Dispose does not destroy the wrapper twice. After this no group
            // change, call, sign-out or exit reaches the listeners or the logger, though their
            // memory is only freed in Dispose.
            wrapper = null;
            heard.Clear();
            logged.Clear();

            var friends = Client.ContactManager.Groups.Single();
            friends.EndAddContact(friends.BeginAddContact(Client.ContactManager.GetContactByUri("sip:dave@example.com"), null, null));
            Call("tel:+15551234");
            Client.SignOut();
            LyncClient.Exit();

            Assert.Empty(heard);
            Assert.Empty(logged);
        }
    }
}
