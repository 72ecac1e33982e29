using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using com.lanritro.nirvana.client;
using GarnoNia.Nirvana;
using RealmServerStandIn;
using Xunit;

namespace nirvana.Tests.Jobs
{
    /// <summary>
    /// A stand-in realm with a user who has a password, and every transport started.
    /// </summary>
    public sealed class TransportFixture : IDisposable
    {
        public TransportFixture()
        {
            // Port 0 lets the realm choose; Url reads the chosen one back from Server.Port.
            Server = new RealmServer();
            Server.Users["alice"] = "secret";
            Server.Start(0);
            // A new Guid per fixture keeps each run's shared-memory directory apart; Dispose
            // deletes it recursively.
            ShmPath = Path.Combine(Path.GetTempPath(), "nirvana-shm-" + Guid.NewGuid().ToString("N"));
            Server.StartShm(ShmPath);
            int https = Server.StartHttps(0);
            // The order is relied on: SessionPublishesAndReceivesOverTransport picks index 0 to 4,
            // so 0 is nsps and 4 is nhps through the CONNECT option on the same HTTPS port.
            Urls = new[]
            {
                "nsps://localhost:" + Server.StartTls(0),
                "nhp://localhost:" + Server.StartHttp(0),
                "nhps://localhost:" + https,
                "shm://" + ShmPath,
                "nhpsc://localhost:" + https,
            };
            string thumbprint = Server.Certificate.Thumbprint;
            // The callback is static, so it holds for every session in the process. It accepts
            // only a present certificate whose hash string equals the realm certificate's
            // thumbprint.
            nConstants.RemoteCertificateValidation = (sender, cert, chain, errors) => cert != null && cert.GetCertHashString() == thumbprint;
        }

        public RealmServer Server { get; }
        public string ShmPath { get; }
        public string[] Urls { get; }
        public string Url => "nsp://localhost:" + Server.Port;

        public void Dispose()
        {
            // Clears the process-wide callback so it does not outlive this realm's certificate.
            nConstants.RemoteCertificateValidation = null;
            Server.Stop();
            Directory.Delete(ShmPath, true);
        }
    }

    /// <summary>
    /// Logins with a password (SASL PLAIN, CRAM-MD5, DIGEST-MD5) and sessions over
    /// nsps, nhp, nhps (also through the CONNECT option) and shm.
    /// </summary>
    public class LoginAndTransportTests : IClassFixture<TransportFixture>
    {
        private readonly TransportFixture realm;

        public LoginAndTransportTests(TransportFixture realm)
        {
            this.realm = realm;
        }

        private static System.Security.SecureString secure(string text)
        {
            // The empty user name is unused; NetworkCredential only turns the text into a
            // SecureString.
            return new NetworkCredential("", text).SecurePassword;
        }

        [Fact]
        public void FacadeLogsInWithUsernameAndPassword()
        {
            using (Session session = new Session(realm.Url))
            {
                // Username and Password are set one by one here, while other tests set Credentials
                // as a whole.
                session.Settings.Username = "alice";
                session.Settings.Password = secure("secret");
                session.Initialize();
                Assert.StartsWith("alice@", session.Subject);
            }
        }

        [Fact]
        public void InitializeCanBeRetriedWithTheSameCredentialsOnceTheRealmIsUp()
        {
            // Starting and stopping yields a port with nothing behind it, so the first Initialize
            // fails. The realm is then restarted on that same port and the same Session object is
            // initialized again.
            RealmServer server = new RealmServer();
            server.Users["alice"] = "secret";
            server.Start(0);
            int port = server.Port;
            server.Stop();
            using (Session session = new Session("nsp://localhost:" + port))
            {
                session.Settings.Credentials = new NetworkCredential("alice", "secret");
                Assert.Throws<nRealmUnreachableException>(() => session.Initialize());
                server.Start(port);
                try
                {
                    session.Initialize();
                    Assert.StartsWith("alice@", session.Subject);
                }
                finally
                {
                    server.Stop();
                }
            }
        }

        [Theory]
        [InlineData(nSASLMechanism.PLAIN)]
        [InlineData(nSASLMechanism.CRAM_MD5)]
        [InlineData(nSASLMechanism.DIGEST_MD5)]
        public void ClientLogsInWithEachMechanism(nSASLMechanism mechanism)
        {
            nSessionAttributes attributes = new nSessionAttributes(realm.Url);
            // A preference list with one entry makes that mechanism the one tried.
            attributes.setSASLMechPrefs(new[] { mechanism });
            nSession session = nSessionFactory.create(attributes, "alice", secure("secret"));
            session.init();
            Assert.StartsWith("alice@", session.getSubjectObject().ToString());
            session.close();
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            using (Session session = new Session(realm.Url))
            {
                session.Settings.Credentials = new NetworkCredential("alice", "wrong");
                nRealmUnreachableException e = Assert.Throws<nRealmUnreachableException>(() => session.Initialize());
                Assert.Contains("Authentication failed", e.Message);
            }
            // A session given a user name but no password is refused too.
            nSession plain = nSessionFactory.create(new nSessionAttributes(realm.Url), "alice");
            Assert.Throws<nRealmUnreachableException>(() => plain.init());
        }

        [Fact]
        public void ARealmOfAnOlderReleaseIsRefused()
        {
            Assert.False(com.lanritro.nirvana.nbase.nRuntime.acceptClientVersion("10.6.0.1.1", false));
            Assert.True(com.lanritro.nirvana.nbase.nRuntime.acceptClientVersion("10.8.0.1.1", false));
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        [InlineData(4)]
        public void SessionPublishesAndReceivesOverTransport(int transport)
        {
            string url = realm.Urls[transport];
            nSession session = nSessionFactory.create(new nSessionAttributes(url));
            session.init();
            // A channel name per transport keeps the cases from sharing a channel on the shared
            // realm.
            nChannel channel = session.createChannel(new nChannelAttributes("transport" + transport, 0, 0, nChannelAttributes.MIXED_TYPE));
            Listener listener = new Listener();
            channel.addSubscriber(listener);

            channel.publish(new nConsumeEvent("over " + url, new byte[] { 1, 2, 3 }));

            nConsumeEvent received;
            // Waits up to 5000 ms for the listener to receive the event.
            Assert.True(listener.Events.TryTake(out received, 5000));
            Assert.Equal("over " + url, received.getEventTag());
            Assert.Equal(new byte[] { 1, 2, 3 }, received.getEventData());
            session.close();
            // Closing must leave the realm with no sessions, checked through
            // RealmFixture.Eventually.
            Assert.True(RealmFixture.Eventually(() => realm.Server.SessionCount == 0));
        }

        private class Listener : nEventListener
        {
            /// <summary>
            /// A BlockingCollection lets the test thread wait, with a timeout, for the event that
            /// go adds.
            /// </summary>
            public readonly BlockingCollection<nConsumeEvent> Events = new BlockingCollection<nConsumeEvent>();

            public void go(nConsumeEvent evt)
            {
                Events.Add(evt);
            }
        }
    }
}
