/*
 * Exercises durable, shared and transactional topic consumers and the durable manager against the
 * realm. createTopic publishes events whose ids start at 0 and whose tags are tag0, tag1 and so
 * on, and the tests assert on those ids. take collects ids and then checks that nothing more
 * arrives, so each assertion pins the exact set delivered after a commit, a rollback or a
 * reconnect. client and session come from the RealmTest base.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using com.lanritro.nirvana.client;
using GarnoNia.Nirvana;
using Xunit;

namespace nirvana.Tests.Jobs
{
    /// <summary>
    /// Durable and transactional topic consumers commit and roll back what they
    /// read; the durable manager adds, gets, unbinds and deletes; indexed durables show and drop
    /// the events they hold.
    /// </summary>
    [Collection("realm")]
    public class DurableTests : RealmTest
    {
        public DurableTests(RealmFixture realm) : base(realm)
        {
        }

        /// <summary>
        /// Publishes count events tagged "tag"+i with payload "data"+i. The tests expect the first
        /// one to get id 0.
        /// </summary>
        private string createTopic(int events)
        {
            string name = RealmFixture.Unique("topic");
            nChannel channel = client.createChannel(new nChannelAttributes(name));
            publish(channel, 0, events);
            return name;
        }

        private static void publish(nChannel channel, int from, int count)
        {
            for (int i = from; i < from + count; i++)
            {
                channel.publish(new nConsumeEvent("tag" + i, Encoding.UTF8.GetBytes("data" + i)));
            }
        }

        private nChannel channel(string topic)
        {
            return client.findChannel(new nChannelAttributes(topic));
        }

        /// <summary>
        /// Each wait allows up to 5 seconds. After count ids, a further 300 ms wait must find
        /// nothing, so take(received, 3) fails if a fourth event is pending as well as if one is
        /// missing.
        /// </summary>
        private static List<long> take(BlockingCollection<IMessage> received, int count)
        {
            List<long> ids = new List<long>();
            IMessage got;
            while (ids.Count < count && received.TryTake(out got, 5000))
            {
                ids.Add(got.Id);
            }
            Assert.False(received.TryTake(out got, 300));
            return ids;
        }

        /// <summary>
        /// The collection is filled by the consumer's handler, so attach it before the events are
        /// expected.
        /// </summary>
        private static BlockingCollection<IMessage> listen(ITransactionalConsumer consumer)
        {
            BlockingCollection<IMessage> received = new BlockingCollection<IMessage>();
            consumer.MessageReceived += (s, e) => received.Add(e.Message);
            return received;
        }

        [Fact]
        public void ADurableConsumerCommitsWhatItReadsAndItsReaderGoesOnFromThere()
        {
            string topic = createTopic(3);
            ITransactionalConsumer consumer = session.Topics.CreateDurableConsumer(topic, "d", DurableType.Named, null);
            BlockingCollection<IMessage> received = new BlockingCollection<IMessage>();
            EventHandler<MessageEventArgs> handler = (s, e) => received.Add(e.Message);
            consumer.MessageReceived += handler;
            // All three events are committed, then the handler is detached. The synchronous reader
            // below should then get only the two published afterwards.
            Assert.Equal(new long[] { 0, 1, 2 }, take(received, 3));
            consumer.Commit();
            consumer.MessageReceived -= handler;

            publish(channel(topic), 3, 2);
            List<string> tags = new List<string>();
            // The test expects this loop to end after tag3 and tag4, with none of the committed
            // tag0 to tag2 coming again. Each event is committed as it is read.
            foreach (IMessage message in consumer.GetSynchronousReader(TimeSpan.FromSeconds(1)))
            {
                tags.Add(message.Tag);
                consumer.Commit(message);
            }
            Assert.Equal(new[] { "tag3", "tag4" }, tags);
        }

        [Fact]
        public void TheDurableManagerAddsGetsUnbindsAndDeletes()
        {
            nDurableManager manager = channel(createTopic(0)).getDurableManager();
            nDurable named = manager.add(nDurableAttributes.create(nDurableAttributes.nDurableType.Named, "n"));
            manager.add(nDurableAttributes.create(nDurableAttributes.nDurableType.Shared, "s"));
            // Adding a second durable named "n" is refused with nNameAlreadyBoundException.
            Assert.Throws<nNameAlreadyBoundException>(() => manager.add(nDurableAttributes.create(nDurableAttributes.nDurableType.Named, "n")));

            Assert.Equal(named.getId(), manager.get("n").getId());
            Assert.IsType<nSharedDurable>(manager.get("s"));
            // getAll lists both durables, named before shared. After n is unbound and deleted,
            // only s is left and looking n up throws.
            Assert.Equal(new[] { "n", "s" }, manager.getAll().Select(d => d.getName()));
            manager.unbind(named);
            manager.delete(named);
            Assert.Throws<nNameDoesNotExistException>(() => manager.get("n"));
            Assert.Equal(new[] { "s" }, manager.getAll().Select(d => d.getName()));
        }

        [Fact]
        public void RolledBackEventsComeAgain()
        {
            string topic = createTopic(3);
            ITransactionalConsumer consumer = session.Topics.CreateDurableConsumer(topic, "d", DurableType.Named, null);
            BlockingCollection<IMessage> received = listen(consumer);
            Assert.Equal(new long[] { 0, 1, 2 }, take(received, 3));
            // After a rollback, all three uncommitted events are delivered again. After a commit,
            // a rollback has nothing left to redeliver.
            consumer.Rollback();
            Assert.Equal(new long[] { 0, 1, 2 }, take(received, 3));
            consumer.Commit();
            consumer.Rollback();
            IMessage none;
            Assert.False(received.TryTake(out none, 300));
        }

        [Fact]
        public void AConsumerThatComesBackGetsWhatItHadNotCommittedAndWhatCameMeanwhile()
        {
            string topic = createTopic(3);
            Session first = new Session(realm.Url);
            first.Initialize();
            ITransactionalConsumer consumer = first.Topics.CreateDurableConsumer(topic, "d", DurableType.Named, null);
            BlockingCollection<IMessage> received = listen(consumer);
            // Take(3) blocks until three events have arrived.
            IMessage[] messages = received.GetConsumingEnumerable().Take(3).ToArray();
            // Committing the event with id 1 covers ids 0 and 1. A new consumer on the same
            // durable then gets 2, which was never committed, and 3, which was published while no
            // consumer was attached.
            consumer.Commit(messages[1]);
            first.Dispose();

            publish(channel(topic), 3, 1);
            consumer = session.Topics.CreateDurableConsumer(topic, "d", DurableType.Named, null);
            Assert.Equal(new long[] { 2, 3 }, take(listen(consumer), 2));
        }

        [Fact]
        public void ASharedDurableHandsEachEventToOneOfItsConsumers()
        {
            string topic = createTopic(0);
            Session other = new Session(realm.Url);
            other.Initialize();
            // Both sessions attach to the same shared durable, named "shared".
            ITransactionalConsumer[] consumers = new[] { session, other }
                .Select(s => s.Topics.CreateDurableConsumer(topic, "shared", DurableType.Shared, null)).ToArray();
            List<long>[] ids = consumers.Select(c => new List<long>()).ToArray();
            for (int i = 0; i < 2; i++)
            {
                List<long> mine = ids[i];
                ITransactionalConsumer consumer = consumers[i];
                // Each handler commits the event it was given. The lock guards the list against
                // the test thread, which sums the counts while events arrive.
                consumer.MessageReceived += (s, e) => { lock (mine) { mine.Add(e.Message.Id); } consumer.Commit(e.Message); };
            }
            publish(channel(topic), 0, 6);
            Assert.True(RealmFixture.Eventually(() => ids.Sum(l => l.Count) == 6));
            other.Dispose();
            // Together the two consumers got ids 0 to 5, each exactly once, and each consumer got
            // at least one of them.
            Assert.Equal(Enumerable.Range(0, 6).Select(i => (long)i), ids.SelectMany(l => l).OrderBy(i => i));
            Assert.All(ids, l => Assert.NotEmpty(l));
        }

        [Fact]
        public void ATransactionalConsumerCommitsAndRollsBack()
        {
            string topic = createTopic(2);
            // The transactional consumer is expected to behave like the durable one: a rollback
            // redelivers both events, and after a commit a rollback gives nothing.
            ITransactionalConsumer consumer = session.Topics.CreateTransactionalConsumer(topic, "tx");
            BlockingCollection<IMessage> received = listen(consumer);
            Assert.Equal(new long[] { 0, 1 }, take(received, 2));
            consumer.Rollback();
            Assert.Equal(new long[] { 0, 1 }, take(received, 2));
            consumer.Commit();
            consumer.Rollback();
            IMessage none;
            Assert.False(received.TryTake(out none, 300));
        }

        [Fact]
        public void AnIndexedDurableShowsAndDropsTheEventsItHolds()
        {
            nChannel topic = channel(createTopic(6));
            nDurable durable = topic.getDurableManager().add(nDurableAttributes.create(nDurableAttributes.nDurableType.Shared, "i"));
            // Of six events, removing 1 and then 2 and 3 leaves 0, 4 and 5. removeAll leaves none.
            durable.remove(1);
            durable.remove(2, 3);
            Assert.Equal(new long[] { 0, 4, 5 }, view(durable));
            durable.removeAll();
            Assert.Empty(view(durable));
        }

        private static List<long> view(nDurable durable)
        {
            nDurableViewer viewer = durable.createViewer();
            List<long> ids = new List<long>();
            // next returns null once the viewer has no more events, which ends the loop.
            for (nConsumeEvent evt = viewer.next(); evt != null; evt = viewer.next())
            {
                ids.Add(evt.getEventID());
            }
            viewer.close();
            return ids;
        }
    }
}
