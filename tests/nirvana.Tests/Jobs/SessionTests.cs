/*
 * Checks how sessions connect and close against the shared realm fixture, for both the facade
 * Session and the client API's nSession. It also covers connection and dispose events, the
 * reported subject, double-initialise exceptions, a URL list that starts with a dead realm, and a
 * URL with no realm behind it. The class does not derive from RealmTest and opens its own
 * sessions, so each test can watch the server's session count fall back to zero after closing.
 */
using System;
using com.lanritro.nirvana.client;
using GarnoNia.Nirvana;
using Xunit;

namespace nirvana.Tests.Jobs
{
    /// <summary>
    /// A session is created from a URL, a URL list or attributes, initialised, gives its
    /// subject and closes.
    /// </summary>
    [Collection("realm")]
    public class SessionTests
    {
        private readonly RealmFixture realm;

        public SessionTests(RealmFixture realm)
        {
            this.realm = realm;
        }

        [Fact]
        public void FacadeSessionConnectsGivesSubjectAndCloses()
        {
            // The handlers are attached before Initialize so that the connect notice is recorded.
            bool connected = false, disposed = false;
            Session session = new Session(realm.Url);
            session.ConnectionStatusChanged += (s, e) => connected = e.IsConnected;
            session.Disposed += (s, e) => disposed = true;

            session.Initialize();

            Assert.True(connected);
            // The subject takes the form user@host; the user part is compared in lower case on
            // both sides.
            Assert.EndsWith("@127.0.0.1", session.Subject);
            Assert.StartsWith(Environment.UserName.ToLower() + "@", session.Subject.ToLower());
            Assert.Throws<NirvanaSessionAlreadyInitializedException>(() => session.Initialize());
            session.Dispose();
            Assert.True(disposed);
            // The server sees the close asynchronously, so the session count is polled rather than
            // read once.
            Assert.True(RealmFixture.Eventually(() => realm.Server.SessionCount == 0));
        }

        [Fact]
        public void ClientSessionFromAUrlListSkipsADeadRealm()
        {
            // The dead URL comes first in the list, so init has to move past it to reach the live
            // realm.
            nSession session = nSessionFactory.create(new nSessionAttributes(new[] { RealmFixture.DeadUrl(), realm.Url }));
            Assert.False(session.isConnected());

            session.init();

            Assert.True(session.isConnected());
            Assert.Equal(realm.Server.RealmName, session.getServerRealmName());
            Assert.Throws<nSessionAlreadyInitialisedException>(() => session.init());
            session.close();
            Assert.False(session.isConnected());
            Assert.True(RealmFixture.Eventually(() => realm.Server.SessionCount == 0));
        }

        [Fact]
        public void UrlWithNoRealmIsUnreachable()
        {
            nSession session = nSessionFactory.create(new nSessionAttributes(RealmFixture.DeadUrl()));
            Assert.Throws<nRealmUnreachableException>(() => session.init());
            Assert.False(session.isConnected());
            session.close();
        }
    }
}
