using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using com.lanritro.nirvana.client;
using GarnoNia.Nirvana;
using RealmServerStandIn;
using Xunit;

namespace nirvana.Tests.Jobs
{
    /// <summary>
    /// The stand-in realm server, run in-process on a free loopback port for the job tests.
    /// </summary>
    public sealed class RealmFixture : IDisposable
    {
        public RealmFixture()
        {
            Server = new RealmServer();
            Server.Start(0);
        }

        public RealmServer Server { get; }

        public string Url => "nsp://localhost:" + Server.Port;

        /// <summary>
        /// A URL on a loopback port with nothing listening.
        /// </summary>
        public static string DeadUrl()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "nsp://localhost:" + port;
        }

        /// <summary>
        /// A name that no other test uses.
        /// </summary>
        public static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Waits up to five seconds for a condition that another thread makes true.
        /// </summary>
        public static bool Eventually(Func<bool> condition)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(5);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
                Thread.Sleep(20);
            }
            return true;
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }

    /// <summary>
    /// A job test's two sessions on the in-process realm: one through the client API, which
    /// makes the channels and queues, and one through the facade.
    /// </summary>
    public abstract class RealmTest : IDisposable
    {
        protected readonly RealmFixture realm;
        protected readonly nSession client;
        protected readonly Session session;

        protected RealmTest(RealmFixture realm)
        {
            this.realm = realm;
            client = nSessionFactory.create(new nSessionAttributes(realm.Url));
            client.init();
            session = new Session(realm.Url);
            session.Initialize();
        }

        public void Dispose()
        {
            session.Dispose();
            client.close();
        }
    }

    [CollectionDefinition("realm")]
    public class RealmCollection : ICollectionFixture<RealmFixture>
    {
    }
}
