/*
 * Checks that PresenceModule.SetBusy marks the user Busy and then Free again, but never overrides
 * an availability the user chose. UserSets publishes an availability through Self as the user
 * would, and Availability reads back what the client now shows.
 */
using System.Collections.Generic;
using LyncPlugin.Presence;
using Microsoft.Lync.Model;
using Xunit;

namespace LyncPlugin.Tests
{
    public class PresenceModuleTests : LyncClientFixture
    {
        private readonly PresenceModule presence;

        public PresenceModuleTests()
        {
            presence = new PresenceModule(Instance);
        }

        public override void Dispose()
        {
            presence.Dispose();
            base.Dispose();
        }

        private static object Availability
        {
            get { return Client.Self.Contact.GetContactInformation(ContactInformationType.Availability); }
        }

        private static void UserSets(ContactAvailability availability)
        {
            var self = Client.Self;
            self.EndPublishContactInformation(self.BeginPublishContactInformation(
                new Dictionary<PublishableContactInformationType, object> { { PublishableContactInformationType.Availability, availability } }, null, null));
        }

        [Fact]
        public void SetBusyPublishesBusyAndClearsItAgain()
        {
            presence.SetBusy(true);
            Assert.Equal(ContactAvailability.Busy, Availability);

            presence.SetBusy(false);
            Assert.Equal(ContactAvailability.Free, Availability);
        }

        [Fact]
        public void AManualAvailabilityIsKept()
        {
            // An availability the user set before SetBusy(true), or changed while busy, is left
            // alone by both calls.
            UserSets(ContactAvailability.Away);
            presence.SetBusy(true);
            Assert.Equal(ContactAvailability.Away, Availability);
            presence.SetBusy(false);
            Assert.Equal(ContactAvailability.Away, Availability);

            UserSets(ContactAvailability.Free);
            presence.SetBusy(true);
            UserSets(ContactAvailability.DoNotDisturb);
            presence.SetBusy(false);
            Assert.Equal(ContactAvailability.DoNotDisturb, Availability);
        }

        [Fact]
        public void SetBusyNeedsASignedInClient()
        {
            // While the user is signed out, SetBusy is dropped; it is not kept for the next
            // sign-in.
            Client.SignOut();
            presence.SetBusy(true);
            Client.SignIn();
            Assert.Equal(ContactAvailability.Free, Availability);
        }
    }
}
