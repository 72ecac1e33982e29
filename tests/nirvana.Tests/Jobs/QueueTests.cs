/*
 * Exercises queues on the in-process realm through both sessions that RealmTest opens: the facade
 * session's producers and consumers, and the client API's nQueue readers. Each test makes its own
 * uniquely named queue, so events from other tests never show up in its assertions. Every facade
 * message carries a tag, a "count" property and a payload built from one number, so tags,
 * selectors and purge filters all line up. Asynchronous deliveries are gathered in
 * BlockingCollections and waited on with timeouts or RealmFixture.Eventually, while synchronous
 * readers pop with millisecond timeouts.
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
    /// Queues are made and found; pushed events are popped or delivered once
    /// each, in order; transactional readers commit and roll back; peek, details, size and purge.
    /// </summary>
    [Collection("realm")]
    public class QueueTests : RealmTest
    {
        public QueueTests(RealmFixture realm) : base(realm)
        {
        }

        /// <summary>
        /// Creates the queue through the client API under a fresh unique name; tests pass its name
        /// to the facade session to reach the same queue there.
        /// </summary>
        private nQueue createQueue()
        {
            return client.createQueue(new nChannelAttributes(RealmFixture.Unique("queue")));
        }

        /// <summary>
        /// Puts one number into all three parts of the message. For example, count 2 gives tag
        /// "tag2", property count=2 and payload "data2", which lets a selector such as "count &gt;
        /// 5" be checked against tags.
        /// </summary>
        private static Message message(string tag, int count)
        {
            GarnoNia.Nirvana.Properties properties = new GarnoNia.Nirvana.Properties();
            properties.Set("count", count);
            return new Message(properties, Encoding.UTF8.GetBytes("data" + count), tag);
        }

        /// <summary>
        /// The range is half-open, so send(p, 3, 9) sends tag3 through tag8, six messages in order.
        /// </summary>
        private static void send(IProducer producer, int from, int to)
        {
            for (int i = from; i < to; i++)
            {
                producer.Send(message("tag" + i, i));
            }
        }

        private static IEnumerable<string> take(BlockingCollection<IMessage> received, int count)
        {
            IMessage got;
            // Each of the count takes waits up to five seconds, and a missing message becomes a
            // null in the list, so a short delivery fails the comparison instead of hanging.
            // ToList runs the takes here, at the call, rather than later when an assertion
            // enumerates the result.
            return Enumerable.Range(0, count).Select(i => received.TryTake(out got, 5000) ? got.Tag : null).ToList();
        }

        [Fact]
        public void PushedMessagesArePoppedOrDeliveredOnceEachInOrder()
        {
            string name = createQueue().getName();
            IProducer producer = session.Queues.CreateProducer(name);
            Assert.Equal(DestinationType.Queue, producer.Destination.Type);
            send(producer, 0, 3);

            // The 500 ms reader returns the three messages in push order; a fresh reader
            // afterwards finds nothing, which shows the pops removed them from the queue.
            List<IMessage> popped = session.Queues.CreateConsumer(name).GetSynchronousReader(TimeSpan.FromMilliseconds(500)).ToList();
            Assert.Equal(new[] { "tag0", "tag1", "tag2" }, popped.Select(m => m.Tag));
            Assert.Equal("data1", Encoding.UTF8.GetString(popped[1].Payload));
            Assert.Equal(2, popped[2].Properties.GetInt("count"));
            Assert.Empty(session.Queues.CreateConsumer(name).GetSynchronousReader(TimeSpan.FromMilliseconds(200)));

            // Two consumers on separate sessions compete for one queue; the six new messages must
            // be split between them, each one delivered exactly once.
            BlockingCollection<string> first = new BlockingCollection<string>(), second = new BlockingCollection<string>();
            session.Queues.CreateConsumer(name).MessageReceived += (s, e) => first.Add(e.Message.Tag);
            using Session other = new Session(realm.Url);
            other.Initialize();
            other.Queues.CreateConsumer(name).MessageReceived += (s, e) => second.Add(e.Message.Tag);
            send(producer, 3, 9);
            Assert.True(RealmFixture.Eventually(() => first.Count + second.Count == 6));
            Assert.NotEmpty(first);
            Assert.NotEmpty(second);
            // The tags are sorted by the number after "tag" (Substring(3)), so the combined
            // deliveries must be exactly tag3 through tag8, with none lost or duplicated.
            Assert.Equal(Enumerable.Range(3, 6).Select(i => "tag" + i), first.Concat(second).OrderBy(t => int.Parse(t.Substring(3))));
            // Each consumer must have received its own share in increasing order.
            Assert.Equal(first.OrderBy(t => int.Parse(t.Substring(3))), first);
            Assert.Equal(0, client.findQueue(new nChannelAttributes(name)).size());
        }

        [Fact]
        public void ATransactionalConsumerGetsItsWindowAndCommittedMessagesAreGone()
        {
            nQueue queue = createQueue();
            IProducer producer = session.Queues.CreateProducer(queue.getName());
            send(producer, 0, 3);

            BlockingCollection<IMessage> received = new BlockingCollection<IMessage>();
            // Creates a transactional consumer with no selector and a window of 2, so at most two
            // messages are handed out until the consumer commits or rolls back.
            ITransactionalConsumer consumer = session.Queues.CreateTransactionalConsumer(queue.getName(), null, 2);
            consumer.MessageReceived += (s, e) => received.Add(e.Message);
            Assert.Equal(new[] { "tag0", "tag1" }, take(received, 2));
            IMessage got;
            // A third message does not arrive while the window is full.
            Assert.False(received.TryTake(out got, 300));
            // The rollback hands the same two messages out again.
            consumer.Rollback();
            Assert.Equal(new[] { "tag0", "tag1" }, take(received, 2));

            // Committing removes tag0 and tag1 for good and frees the window for tag2.
            consumer.Commit();
            Assert.True(received.TryTake(out got, 5000));
            Assert.Equal("tag2", got.Tag);
            // Commits the single message just received; after that nothing more is waiting.
            consumer.Commit(got);
            Assert.False(received.TryTake(out got, 300));
            nQueueDetails details = queue.getDetails();
            Assert.Equal(0, details.getNoOfEvents());
            // The consumer is still registered as the queue's one reader.
            Assert.Equal(1, details.getNoOfReaders());

            // Sends tag3 through tag6: two fill the window, and the purge of "count > 5" removes
            // tag6, after which size reports 1.
            send(producer, 3, 7);
            Assert.True(RealmFixture.Eventually(() => received.Count == 2));
            producer.Purge("count > 5");
            Assert.Equal(1, queue.size());
        }

        [Fact]
        public void ARolledBackMessageIsDeliveredAgainACommittedOneNever()
        {
            nQueue queue = createQueue();
            for (int i = 0; i < 3; i++)
            {
                queue.push(new nConsumeEvent("tag" + i, Encoding.UTF8.GetBytes("data" + i)));
            }
            // The client API's transactional reader commits and rolls back by event id.
            nQueueSyncTransactionReader reader = queue.createTransactionalReader(new nQueueReaderContext());
            Assert.Equal("tag0", reader.pop(1000).getEventTag());
            nConsumeEvent second = reader.pop(1000);
            Assert.Equal("tag1", second.getEventTag());
            // Committing up to id 0 keeps tag0 consumed, which the final pop confirms.
            reader.commit(0);
            // Rolling back from tag1's id returns it to the queue ahead of tag2.
            reader.rollback(second.getEventID());

            // The array elements are evaluated left to right, so the pops happen in the order the
            // assertion expects.
            Assert.Equal(new[] { "tag1", "tag2" }, new[] { reader.pop(1000), reader.pop(1000) }.Select(e => e.getEventTag()));
            // A plain rollback returns both uncommitted events, leaving two on the queue.
            reader.rollback();
            Assert.Equal(2, queue.size());
            reader.close();
            // A fresh non-transactional reader starts at tag1, so the earlier commit of tag0 held.
            Assert.Equal("tag1", queue.createReader(new nQueueReaderContext()).pop(1000).getEventTag());
        }

        [Fact]
        public void AnUntimedPopTakesOnlyWhatItsSelectorLetsThrough()
        {
            string name = createQueue().getName();
            send(session.Queues.CreateProducer(name), 0, 5);

            // A zero timeout gives an untimed reader, so Take(2) is what ends the enumeration.
            // Only counts 1 and 3 pass the selector.
            List<IMessage> odd = session.Queues.CreateConsumer(name, "count = 1 OR count = 3").GetSynchronousReader(TimeSpan.Zero).Take(2).ToList();
            Assert.Equal(new[] { "tag1", "tag3" }, odd.Select(m => m.Tag));
            // The three events the selector skipped (counts 0, 2 and 4) stay on the queue.
            Assert.Equal(3, client.findQueue(new nChannelAttributes(name)).size());
        }

        [Fact]
        public void APeekShowsTheQueueAndLeavesItAsItWas()
        {
            nQueue queue = createQueue();
            for (int i = 0; i < 5; i++)
            {
                queue.push(new nConsumeEvent("tag" + i, Encoding.UTF8.GetBytes("data" + i)));
            }
            nQueueSyncReader reader = queue.createReader(new nQueueReaderContext());
            // A peek context that returns two events per peek, so five events come back in pages
            // of 2, 2 and 1.
            nQueuePeekContext context = nQueueReader.createContext(2);

            Assert.Equal(new[] { "tag0", "tag1" }, reader.peek(context).Select(e => e.getEventTag()));
            Assert.True(context.hasMore());
            Assert.Equal(new[] { "tag2", "tag3" }, reader.peek(context).Select(e => e.getEventTag()));
            Assert.Equal(new[] { "tag4" }, reader.peek(context).Select(e => e.getEventTag()));
            Assert.False(context.hasMore());
            // Peeking removed nothing: the size and details still count five, and a pop still
            // starts at tag0.
            Assert.Equal(5, queue.size());
            Assert.Equal(5, queue.getDetails().getNoOfEvents());
            Assert.Equal("tag0", reader.pop(1000).getEventTag());
        }

#pragma warning disable CS0618 // the fragment writer and readers are deprecated, yet still part of the queue API
        [Fact]
        public void AFragmentReaderGivesAFragmentedEventBackWhole()
        {
            nQueue queue = createQueue();
            // The writer splits the ten-byte payload with a limit of 4. The pop loops allow up to
            // three pops and keep going while a pop returns null.
            nConsumeEventFragmentWriter writer = new nConsumeEventFragmentWriter(new Pusher(queue), 4);
            writer.publish(new nConsumeEvent("big", Encoding.UTF8.GetBytes("0123456789")));

            nQueueSyncTransactionFragmentReader reader = queue.createTransactionalFragmentReader(new nQueueReaderContext());
            nConsumeEvent whole = null;
            for (int i = 0; i < 3 && whole == null; i++)
            {
                whole = reader.pop(1000);
            }
            Assert.Equal("big", whole.getEventTag());
            Assert.Equal("0123456789", Encoding.UTF8.GetString(whole.getEventData()));
            // Committing the reassembled event leaves the queue empty.
            reader.commit();
            Assert.Equal(0, queue.size());

            // A plain fragment reader's pops are taken for good: its session's end puts nothing back.
            writer.publish(new nConsumeEvent("again", Encoding.UTF8.GetBytes("0123456789")));
            // A separate client session whose close must not return the popped event to the queue.
            nSession other = nSessionFactory.create(new nSessionAttributes(realm.Url));
            other.init();
            nQueueSyncFragmentReader plain = other.findQueue(new nChannelAttributes(queue.getName())).createFragmentReader(new nQueueReaderContext());
            whole = null;
            for (int i = 0; i < 3 && whole == null; i++)
            {
                whole = plain.pop(1000);
            }
            Assert.Equal("again", whole.getEventTag());
            other.close();
            // Gives the server time to handle the close before the size is checked.
            System.Threading.Thread.Sleep(300);
            Assert.Equal(0, queue.size());
        }

#pragma warning restore CS0618

        /// <summary>
        /// Adapts the queue to the publisher interface the fragment writer needs, pushing each
        /// event the writer hands over onto the queue.
        /// </summary>
        private class Pusher : nEventPublisher
        {
            private readonly nQueue queue;

            public Pusher(nQueue queue)
            {
                this.queue = queue;
            }

            public void publish(nConsumeEvent evt)
            {
                queue.push(evt);
            }
        }
    }
}
