/*
 * Checks that CallModule ends the user's outgoing calls to phone numbers and reports each number
 * through LyncCallStarted, while calls to SIP users and incoming calls stay with the client. Each
 * test gets a fresh client and LyncInstance from the fixture. The constructor collects the
 * reported numbers in started, and Dispose releases the module before the fixture tears the client
 * down.
 */
using System.Collections.Generic;
using LyncPlugin.Calls;
using Microsoft.Lync.Model.Conversation;
using Xunit;

namespace LyncPlugin.Tests
{
    public class CallModuleTests : LyncClientFixture
    {
        private readonly CallModule calls;
        private readonly List<string> started = new List<string>();

        public CallModuleTests()
        {
            calls = new CallModule(Instance);
            calls.LyncCallStarted += number => started.Add(number);
        }

        public override void Dispose()
        {
            calls.Dispose();
            base.Dispose();
        }

        [Fact]
        public void ACallToAPhoneNumberIsEndedAndReported()
        {
            var conversation = Call("tel:+15551234");

            Assert.Equal(new[] { "+15551234" }, started);
            Assert.DoesNotContain(conversation, Client.ConversationManager.Conversations);
            Assert.Equal(ModalityState.Disconnected, conversation.Modalities[ModalityTypes.AudioVideo].State);

            // A SIP URI marked user=phone counts as a number too; its escaped user part is decoded
            // before it is reported, so %2B becomes the leading plus.
            Call("sip:%2B4930123456@example.com;user=phone");
            Assert.Equal("+4930123456", started[1]);
        }

        [Fact]
        public void CallsToSipUsersAndIncomingCallsAreLeftToLync()
        {
            var toUser = Call("sip:alice@example.com");
            var incoming = Client.ConversationManager.ReceiveCall(Client.ContactManager.GetContactByUri("tel:+15551234"));

            Assert.Empty(started);
            Assert.Equal(new[] { toUser, incoming }, Client.ConversationManager.Conversations);
            Assert.Equal(ModalityState.Connected, toUser.Modalities[ModalityTypes.AudioVideo].State);
        }

        [Fact]
        public void ItWatchesAgainAfterSignInOnceAndNotAfterDispose()
        {
            // After signing out and in again the module must still be watching calls, so it has to
            // subscribe anew on sign-in. After Dispose a call is neither reported nor ended.
            Client.SignOut();
            Client.SignIn();
            Call("tel:+15551234");
            Assert.Equal(new[] { "+15551234" }, started);

            calls.Dispose();
            var conversation = Call("tel:+15551234");
            Assert.Single(started);
            Assert.Contains(conversation, Client.ConversationManager.Conversations);
        }
    }
}
