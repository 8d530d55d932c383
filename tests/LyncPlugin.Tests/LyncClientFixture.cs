/*
 * Sets up every test class here the same way: a temporary folder holding a contact list and a
 * photo, a freshly started client that reads them, and a LyncInstance on that client. Call acts
 * out an outgoing call as the user would place it. The client is reached through static members
 * and one environment variable, so the assembly attribute turns off parallel runs, which would
 * restart the client under another test.
 */
using System;
using System.IO;
using LyncPlugin.Core;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LyncPlugin.Tests
{
    /// <summary>
    /// Starts the Lync client stand-in afresh for each test with the contacts below (or the test's
    /// own), and connects a LyncInstance to it.
    /// </summary>
    public abstract class LyncClientFixture : IDisposable
    {
        /// <summary>
        /// One contact per line, with fields split by '|': group, contact URI, display, first and
        /// last name, endpoints as kind=URI pairs, and a photo file name. The tests treat a 'dl:'
        /// group as a distribution group and an empty group as a directory-only contact.
        /// </summary>
        internal const string Contacts =
            "Friends|sip:alice@example.com|Alice Smith|Alice|Smith|work=tel:+15551234,mobile=tel:+15559876,lync=sip:alice@example.com|alice.png\n" +
            "Friends|sip:bob@example.com|Bob Jones|Bob|Jones|home=tel:+442071234567,other=tel:1234|\n" +
            "Friends|sip:sipo@example.com|Sip Only|Sip|Only|lync=sip:sipo@example.com|\n" +
            "dl:Team|sip:carol@example.com|Carol White|Carol|White|mobile=tel:+4915112345678|\n" +
            "|sip:dave@example.com|Dave Directory|Dave|Directory|work=tel:+15550001|\n";

        internal static readonly byte[] Photo = { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };

        private readonly string folder;
        protected readonly LyncInstance Instance;

        protected LyncClientFixture(string contacts = Contacts)
        {
            folder = Path.Combine(Path.GetTempPath(), "lync-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "contacts.txt"), contacts);
            File.WriteAllBytes(Path.Combine(folder, "alice.png"), Photo);
            // Exit first drops any client left by an earlier test. The variable is set before
            // Start so the new client reads this test's file, and the LyncInstance is created last
            // so it connects to that client.
            LyncClient.Exit();
            Environment.SetEnvironmentVariable("LYNC_CONTACTS", Path.Combine(folder, "contacts.txt"));
            LyncClient.Start();
            Instance = new LyncInstance();
        }

        protected static LyncClient Client
        {
            get { return LyncClient.GetClient(); }
        }

        /// <summary>The user calls the URI from Lync.</summary>
        protected static Conversation Call(string uri)
        {
            var conversation = Client.ConversationManager.AddConversation();
            conversation.AddParticipant(Client.ContactManager.GetContactByUri(uri));
            var audio = conversation.Modalities[ModalityTypes.AudioVideo];
            audio.EndConnect(audio.BeginConnect(null, null));
            return conversation;
        }

        public virtual void Dispose()
        {
            Instance.Dispose();
            Directory.Delete(folder, true);
        }
    }
}
