/*
 * Checks the Module base class against LyncInstance: a module hears sign-in changes until it is
 * disposed, and the client exiting is reported as a fatal error, after which the instance picks up
 * a newly started client. RecordingModule logs each LyncRegistrationChanged argument and exposes
 * GetLyncClient, so a test can see what the base class passes down.
 */
using System.Collections.Generic;
using LyncPlugin.Core;
using Microsoft.Lync.Model;
using Xunit;

namespace LyncPlugin.Tests
{
    public class CoreTests : LyncClientFixture
    {
        private sealed class RecordingModule : Module
        {
            internal readonly List<bool> Changes = new List<bool>();

            internal RecordingModule(LyncInstance core) : base(core) { }

            protected override void LyncRegistrationChanged(bool registered)
            {
                Changes.Add(registered);
            }

            internal LyncClient Client
            {
                get { return GetLyncClient(); }
            }
        }

        [Fact]
        public void ARegistrationChangeReachesAModuleUntilItIsDisposed()
        {
            var module = new RecordingModule(Instance);

            Client.SignOut();
            Assert.False(Instance.LyncSignedIn);
            Client.SignIn();
            Assert.True(Instance.LyncSignedIn);
            Assert.Equal(new[] { false, true }, module.Changes);

            module.Dispose();
            Client.SignOut();
            Assert.Equal(2, module.Changes.Count);
        }

        [Fact]
        public void TheClientExitingIsFatalAndTheClientIsAskedForAgain()
        {
            var module = new RecordingModule(Instance);
            int fatal = 0;
            Instance.LyncFatalErrorOccurred += () => fatal++;

            // Modules see Exit as a sign-out, and the instance reports it as one fatal error.
            // GetLyncClient then returns null until Start brings a client back, which modules hear
            // as a registration change to true.
            LyncClient.Exit();

            Assert.Equal(1, fatal);
            Assert.Equal(new[] { false }, module.Changes);
            Assert.Null(module.Client);
            Assert.False(Instance.LyncSignedIn);

            LyncClient.Start();
            Assert.NotNull(module.Client);
            Assert.True(Instance.LyncSignedIn);
            Assert.Equal(new[] { false, true }, module.Changes);
        }
    }
}
