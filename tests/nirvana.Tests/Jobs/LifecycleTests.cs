/*
 * Tests session lifetime against realms. A private RealmServer is stopped and restarted to show
 * that a consumer and producer outlive the outage. Other tests cover the tick timer against a
 * stopwatch, a failing publish reported through AsynchronousExceptionRaised, pause ending a
 * blocked pop, server time, and realms added and deleted between the shared realm and a second
 * server. Tests that start their own server stop it in finally.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using com.lanritro.foundation.fbase;
using com.lanritro.nirvana.client;
using GarnoNia.Nirvana;
using RealmServerStandIn;
using Xunit;

namespace nirvana.Tests.Jobs
{
    /// <summary>
    /// A session reconnects after the realm drops it and its consumers go on;
    /// asynchronous errors reach the session; server time and the realm list.
    /// </summary>
    [Collection("realm")]
    public class LifecycleTests
    {
        private readonly RealmFixture realm;

        public LifecycleTests(RealmFixture realm)
        {
            this.realm = realm;
        }

        [Fact]
        public void AConsumerGoesOnReceivingAfterTheRealmComesBack()
        {
            // A private server on port 0 lets the test stop it without touching the shared realm.
            // Its assigned port is reused when it restarts.
            RealmServer server = new RealmServer();
            server.Start(0);
            string url = "nsp://localhost:" + server.Port, topic = RealmFixture.Unique("topic");
            nSession client = nSessionFactory.create(new nSessionAttributes(url));
            client.init();
            client.createChannel(new nChannelAttributes(topic));
            client.close();
            BlockingCollection<ConnectionStatusEventArgs> statuses = new BlockingCollection<ConnectionStatusEventArgs>();
            BlockingCollection<string> received = new BlockingCollection<string>();
            Session session = new Session(url);
            session.ConnectionStatusChanged += (s, e) => statuses.Add(e);
            session.Initialize();
            try
            {
                session.Topics.CreateConsumer(topic).MessageReceived += (s, e) => received.Add(e.Message.Tag);
                IProducer producer = session.Topics.CreateProducer(topic);
                producer.Send(new Message("before", Encoding.UTF8.GetBytes("before")));
                string tag;
                Assert.True(received.TryTake(out tag, 5000));
                ConnectionStatusEventArgs status;
                // The first status raised after Initialize should be a connected one.
                Assert.True(statuses.TryTake(out status, 1000) && status.IsConnected);

                server.Stop();
                Assert.True(statuses.TryTake(out status, 10000));
                Assert.False(status.IsConnected);
                // Several statuses may arrive while the client retries, so the loop drains them
                // until a connected one appears, allowing 15 seconds for each.
                server.Start(server.Port);
                do
                {
                    Assert.True(statuses.TryTake(out status, 15000));
                }
                while (!status.IsConnected);

                // The producer and consumer made before the outage are reused without being
                // created again.
                producer.Send(new Message("after", Encoding.UTF8.GetBytes("after")));
                Assert.True(received.TryTake(out tag, 5000));
                Assert.Equal("after", tag);
            }
            finally
            {
                session.Dispose();
                server.Stop();
            }
        }

        [Fact]
        public void TheTicksThatTimeReconnectsAndKeepAlivesKeepPaceWithTheClock()
        {
            long start = fTimer.getTicks();
            System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
            System.Threading.Thread.Sleep(1000);
            long ticks = fTimer.getTicks() - start;
            // Ticks are expected to count milliseconds to within half either way. After about 1000
            // ms of sleep, the ticks must fall between 500 and 1500.
            Assert.InRange(ticks, clock.ElapsedMilliseconds / 2, clock.ElapsedMilliseconds * 3 / 2);
        }

        [Fact]
        public void APublishToADeletedChannelRaisesAnAsynchronousException()
        {
            string topic = RealmFixture.Unique("topic");
            nSession client = nSessionFactory.create(new nSessionAttributes(realm.Url));
            client.init();
            client.createChannel(new nChannelAttributes(topic));
            BlockingCollection<Exception> errors = new BlockingCollection<Exception>();
            using (Session session = new Session(realm.Url))
            {
                session.AsynchronousExceptionRaised += (s, e) => errors.Add(e.Error);
                session.Initialize();
                IProducer producer = session.Topics.CreateProducer(topic);
                // The channel is deleted after the producer exists. So the send itself returns,
                // and the failure is expected through the event as nChannelNotFoundException.
                client.delete(new[] { new nChannelAttributes(topic) });
                client.close();

                producer.Send(new Message("tag", Encoding.UTF8.GetBytes("data")));

                Exception error;
                Assert.True(errors.TryTake(out error, 5000));
                Assert.IsType<nChannelNotFoundException>(error);
            }
        }

        [Fact]
        public void APauseEndsWhatWaitsAndServerTimeIsTheRealmsClock()
        {
            nSession client = nSessionFactory.create(new nSessionAttributes(realm.Url));
            client.init();
            nQueueSyncReader reader = client.createQueue(new nChannelAttributes(RealmFixture.Unique("queue"))).createReader(new nQueueReaderContext());
            // pop would wait up to 30 seconds. The 300 ms sleep lets it start waiting before the
            // pause, which must end it within 3 seconds with a null event.
            System.Threading.Tasks.Task<nConsumeEvent> waiting = System.Threading.Tasks.Task.Run(() => reader.pop(30000));
            System.Threading.Thread.Sleep(300);
            client.pause(true);
            Assert.True(waiting.Wait(3000));
            Assert.Null(waiting.Result);
            // A paused session refuses getServerTime until resume.
            Assert.Throws<nSessionPausedException>(() => client.getServerTime());
            client.resume();
            long before = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            long serverTime = client.getServerTime();
            long after = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            client.close();
            // The realm runs on the same machine's clock, so its time must fall between the two
            // local readings.
            Assert.InRange(serverTime, before, after);
        }

        [Fact]
        public void RealmsAreAddedListedAndDeletedOnBothRealms()
        {
            RealmServer other = new RealmServer("other");
            other.Start(0);
            nSession client = nSessionFactory.create(new nSessionAttributes(realm.Url));
            client.init();
            nSession otherClient = nSessionFactory.create(new nSessionAttributes("nsp://localhost:" + other.Port));
            otherClient.init();
            try
            {
                // Adding the realm on one side lists it on both: otherClient sees the fixture
                // realm's name.
                client.addRealm(new nRealm("other", new[] { "nsp://localhost:" + other.Port }));

                Assert.Equal(new[] { "other" }, client.getRealms().Select(r => r.getName()));
                Assert.Equal(new[] { realm.Server.RealmName }, otherClient.getRealms().Select(r => r.getName()));
                // The stored connection string comes back with a trailing slash added.
                Assert.Equal("nsp://localhost:" + other.Port + "/", client.getRealm("other").getConnections().Single());
                Assert.Throws<nRealmAlreadyBoundException>(() => client.addRealm(new nRealm("other", new[] { "nsp://localhost:" + other.Port })));

                client.deleteRealm(client.getRealm("other"));
                // After deletion, getRealms returns null on both sides, not an empty list.
                Assert.Null(client.getRealms());
                Assert.Null(otherClient.getRealms());
                Assert.Throws<nRealmNotFoundException>(() => client.getRealm("other"));

                client.close();
                // Once client is closed, addRealm is refused with nSessionNotConnectedException,
                // and otherClient, passed in as an argument, stays connected.
                Assert.Throws<nSessionNotConnectedException>(() => client.addRealm(new nRealm("other", new[] { "nsp://localhost:" + other.Port }), otherClient));
                Assert.True(otherClient.isConnected());
            }
            finally
            {
                client.close();
                otherClient.close();
                other.Stop();
            }
        }
    }
}
