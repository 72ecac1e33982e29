/*
 * Covers topic features on the in-process realm through the two sessions RealmTest provides:
 * purges with their notices and event ids, publish batches, subscription batches, fragmented
 * events, protobuf events and descriptors, joins, and connection listeners. Each test creates its
 * own uniquely named topics. Messages carry a "count" and a "colour" (red when even, blue when
 * odd), so selectors and purge filters have values to match. The tags helper reads back what a
 * topic stores through an iterator. The nested classes adapt the client API's listener, publisher
 * and connection-listener interfaces to lambdas or to channel publishes.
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
    /// Purges and event ids, batches, fragmented and protobuf events, channel
    /// joins and channel connection listeners.
    /// </summary>
    [Collection("realm")]
    public class TopicExtrasTests : RealmTest
    {
        public TopicExtrasTests(RealmFixture realm) : base(realm)
        {
        }

        private nChannel createTopic()
        {
            return client.createChannel(new nChannelAttributes(RealmFixture.Unique("topic")));
        }

        /// <summary>
        /// The colour follows the parity of count: count 4 is "red" and count 3 is "blue".
        /// </summary>
        private static Message message(string tag, int count)
        {
            GarnoNia.Nirvana.Properties properties = new GarnoNia.Nirvana.Properties();
            properties.Set("count", count);
            properties.Set("colour", count % 2 == 0 ? "red" : "blue");
            return new Message(properties, Encoding.UTF8.GetBytes("data" + count), tag);
        }

        /// <summary>
        /// The tags of the events the topic holds, in event id order.
        /// </summary>
        private List<string> tags(nChannel channel)
        {
            // The iterator has no selector. It reads getFirst, then getNext with a 200 ms wait
            // until it returns null, and is closed before the list is returned.
            nChannelIterator iterator = channel.createIterator((string)null);
            List<string> tags = new List<string>();
            for (nConsumeEvent evt = iterator.getFirst(); evt != null; evt = iterator.getNext(200))
            {
                tags.Add(evt.getEventTag());
            }
            iterator.close();
            return tags;
        }

        [Fact]
        public void PurgedEventsAreGoneAndAConsumerThatAskedIsTold()
        {
            nChannel channel = createTopic();
            BlockingCollection<PurgeEventArgs> purges = new BlockingCollection<PurgeEventArgs>();
            // The final true argument asks this consumer to receive purge notices, which arrive as
            // PurgeEventArgs through MessageReceived.
            IConsumer consumer = session.Topics.CreateConsumer(channel.getName(), null, 0, true);
            consumer.MessageReceived += (s, e) => { if (e is PurgeEventArgs) purges.Add((PurgeEventArgs)e); };
            IProducer producer = session.Topics.CreateProducer(channel.getName());
            for (int i = 0; i < 6; i++)
            {
                producer.Send(message("t" + i, i));
            }
            // The purges act on stored events, so the test first waits until all six are on the
            // topic.
            Assert.True(RealmFixture.Eventually(() => channel.getEventCount() == 6));

            // Purging ids 1 to 2 removes t1 and t2; the filter then removes the red events t0, t2
            // and t4, which leaves t3 and t5.
            producer.Purge(1, 2);
            producer.Purge("colour = 'red'");
            PurgeEventArgs purge;
            Assert.True(purges.TryTake(out purge, 5000));
            // A purge by range reports an empty filter; the purge by filter reports the range 0 to
            // 5 together with its filter.
            Assert.Equal((1L, 2L, ""), (purge.StartId, purge.EndId, purge.Filter));
            Assert.True(purges.TryTake(out purge, 5000));
            Assert.Equal((0L, 5L, "colour = 'red'"), (purge.StartId, purge.EndId, purge.Filter));
            Assert.Equal(new[] { "t3", "t5" }, tags(channel));

            // Purging id 5 removes t5. The last event id stays at 5, while the last stored id
            // falls back to t3's 3 and one event remains.
            channel.purgeEvent(5);
            Assert.Equal(5, channel.getLastEID());
            Assert.Equal(3, channel.getLastStoredEID());
            Assert.Equal(1, channel.getEventCount());
        }

        [Fact]
        public void BatchesLandOnTheTopicsTheyName()
        {
            nChannel a = createTopic(), b = createTopic();
            // A batch created with a list of topics sends each message to every topic on the list.
            IBatch both = session.Topics.CreateBatch(new[] { a.getName(), b.getName() });
            both.Send(message("t0", 0));
            both.Send(message("t1", 1));
            both.Execute(true);
            // A batch created without topics takes the topic from each Send, including a topic
            // inside a folder.
            IBatch each = session.Topics.CreateBatch(null);
            each.Send(a.getName(), message("t2", 2));
            each.Send(b.getName(), message("t3", 3));
            each.Send(b.getName(), message("t4", 4));
            string inFolder = RealmFixture.Unique("folder") + "/b11f";
            nChannel c = client.createChannel(new nChannelAttributes(inFolder));
            each.Send(inFolder, message("t5", 5));
            each.Execute(false);

            // Waits on b and c, the topics that receive the last sends, and then checks each
            // topic's exact contents.
            Assert.True(RealmFixture.Eventually(() => b.getEventCount() == 4 && c.getEventCount() == 1));
            Assert.Equal(new[] { "t0", "t1", "t2" }, tags(a));
            Assert.Equal(new[] { "t0", "t1", "t3", "t4" }, tags(b));
            Assert.Equal(new[] { "t5" }, tags(c));
        }

        [Fact]
        public void ASubscriptionBatchGivesEachConsumerItsTopicsEvents()
        {
            nChannel a = createTopic(), b = createTopic();
            BlockingCollection<string> got = new BlockingCollection<string>();
            // A consumer of the same session on a, which the batch's subscription replaces.
            session.Topics.CreateConsumer(a.getName()).MessageReceived += (s, e) => got.Add("plain:" + e.Message.Tag);
            session.Topics.CreateProducer(a.getName()).Send(message("a0", 0));
            string tag;
            Assert.True(got.TryTake(out tag, 5000));
            Assert.Equal("plain:a0", tag);
            using (IBatchedSubscription batch = session.Topics.CreateSubscriptionBatch())
            {
                batch.CreateConsumer(a.getName()).MessageReceived += (s, e) => got.Add("a:" + e.Message.Tag);
                // The selector "count > 1" drops b1. The final true argument asks for purge
                // notices, which are recorded as "b:purge".
                batch.CreateConsumer(b.getName(), "count > 1", -1, true).MessageReceived += (s, e) => got.Add("b:" + (e is PurgeEventArgs ? "purge" : e.Message.Tag));
                batch.Execute();
                IProducer producer = session.Topics.CreateProducer(b.getName());
                producer.Send(message("b1", 1));
                producer.Send(message("b2", 2));

                string other = null;
                Assert.True(got.TryTake(out tag, 5000) && got.TryTake(out other, 5000));
                // Deliveries from the two topics have no fixed order between them, so they are
                // sorted before being compared. The batch consumer on a receives a0, which was
                // already stored.
                Assert.Equal(new[] { "a:a0", "b:b2" }, new[] { tag, other }.OrderBy(t => t));
                producer.Purge(1, 2);
                Assert.True(got.TryTake(out tag, 5000));
                Assert.Equal("b:purge", tag);
                // After the purge notice nothing more arrives, including nothing for the earlier
                // plain consumer on a.
                Assert.False(got.TryTake(out tag, 300));
            }
            // Executing a batch that names a topic which was never created throws
            // nChannelNotFoundException.
            IBatchedSubscription missing = session.Topics.CreateSubscriptionBatch();
            missing.CreateConsumer(RealmFixture.Unique("missing"));
            Assert.Throws<nChannelNotFoundException>(() => missing.Execute());
        }

        [Fact]
        public void FragmentsOfALargeEventAreReadAsTheWholeEvent()
        {
            nChannel channel = createTopic();
            BlockingCollection<nConsumeEvent> whole = new BlockingCollection<nConsumeEvent>();
#pragma warning disable CS0618 // the fragment classes are marked obsolete, and they are the job
            // The fragment reader puts the fragments back together and gives each whole event to
            // the listener; the writer splits events at a limit of 10.
            channel.addSubscriber(new nConsumeEventFragmentReader(new Listener(whole.Add)));
            nConsumeEventFragmentWriter writer = new nConsumeEventFragmentWriter(new Publisher(channel), 10);
#pragma warning restore CS0618
            byte[] first = Encoding.UTF8.GetBytes("a large event in four parts");
            byte[] second = Encoding.UTF8.GetBytes("another one, in three");
            nEventProperties properties = new nEventProperties();
            properties.put("colour", "red");
            writer.publish(new nConsumeEvent("big", first));
            writer.publish(new nConsumeEvent(properties, second));

            nConsumeEvent evt;
            Assert.True(whole.TryTake(out evt, 5000));
            Assert.Equal("big", evt.getEventTag());
            Assert.Equal(first, evt.getEventData());
            Assert.True(whole.TryTake(out evt, 5000));
            Assert.Equal(second, evt.getEventData());
            Assert.Equal("red", evt.getProperties().getString("colour"));
            // The topic stores six events for the two published, so the fragments are stored
            // separately and joined back together only by the reader.
            Assert.Equal(6, channel.getEventCount());
        }

        [Fact]
        public void ProtobufEventsKeepTheirTypeAndChannelsTheirDescriptors()
        {
            nChannelAttributes attributes = new nChannelAttributes(RealmFixture.Unique("proto"));
            attributes.setProtobufDescriptors(new[] { new byte[] { 1, 2, 3 } });
            nChannel channel = client.createChannel(attributes);
            BlockingCollection<nConsumeEvent> received = new BlockingCollection<nConsumeEvent>();
            channel.addSubscriber(new Listener(received.Add));
            // Publishes two protobuf events with different type names; the listener must receive
            // them in publish order, still typed as nProtobufEvent.
            channel.publish(nProtobufEventFactory.create("person", new byte[] { 8, 1 }, "Person.proto", 0, false));
            channel.publish(nProtobufEventFactory.create("order", new byte[] { 8, 2 }, "Order.proto", 0, false));

            foreach (string type in new[] { "Person.proto", "Order.proto" })
            {
                nConsumeEvent evt;
                Assert.True(received.TryTake(out evt, 5000));
                Assert.Equal(type, Assert.IsType<nProtobufEvent>(evt).getTypeName());
            }
            // A separate session must see the descriptors set when the channel was created.
            nSession other = nSessionFactory.create(new nSessionAttributes(realm.Url));
            other.init();
            Assert.Equal(new byte[] { 1, 2, 3 }, other.findChannel(attributes).getChannelAttributes().getProtobufDescriptors().Single());
            channel.updateProtobufDefinitions(new[] { new byte[] { 4 }, new byte[] { 5, 6 } });
            other.close();
            // A fresh session is opened to read the descriptors as they stand after the update.
            other = nSessionFactory.create(new nSessionAttributes(realm.Url));
            other.init();
            Assert.Equal(new[] { new byte[] { 4 }, new byte[] { 5, 6 } }, other.findChannel(attributes).getChannelAttributes().getProtobufDescriptors());
            other.close();
        }

        [Fact]
        public void AJoinCopiesEventsToItsDestinationWhileItStands()
        {
            nChannel source = createTopic(), destination = createTopic();
            // The join copies only events with count above 0, so t0 stays on the source alone.
            source.joinChannel(destination, "count > 0");
            Assert.Equal(destination.getName(), source.getJoinInformation().Single().getDestination());
            Assert.Equal(source.getName(), destination.getJoinInformation().Single().getSource());
            // A second join between the same two topics throws nDuplicateJoinException.
            Assert.Throws<nDuplicateJoinException>(() => source.joinChannel(destination));

            IProducer producer = session.Topics.CreateProducer(source.getName());
            for (int i = 0; i < 3; i++)
            {
                producer.Send(message("t" + i, i));
            }
            Assert.True(RealmFixture.Eventually(() => destination.getEventCount() == 2));
            // Once the join is deleted, t3 lands only on the source: the source holds four events
            // while the destination keeps t1 and t2.
            source.deleteJoin(destination);
            producer.Send(message("t3", 3));

            Assert.True(RealmFixture.Eventually(() => source.getEventCount() == 4));
            Assert.Equal(new[] { "t1", "t2" }, tags(destination));
            Assert.Empty(source.getJoinInformation());
        }

        [Fact]
        public void AConnectionListenerIsToldOfSubscribesAndLeaves()
        {
            nChannel channel = createTopic();
            BlockingCollection<string> seen = new BlockingCollection<string>();
            channel.addConnectionListener(new Watcher(seen), true);

            // Attaching the first handler subscribes, and the listener records "new <id>
            // <filter>".
            IConsumer first = session.Topics.CreateConsumer(channel.getName(), "count > 1");
            EventHandler<MessageEventArgs> handler = (s, e) => { };
            first.MessageReceived += handler;
            string added;
            Assert.True(seen.TryTake(out added, 5000));
            Assert.StartsWith("new ", added);
            // The filter "count > 1" contains spaces, so it is matched as a suffix. Split(' ')[1]
            // still picks out the connection id.
            Assert.EndsWith(" count > 1", added);
            // Removing the only handler unsubscribes, which must bring a "del" notice for the same
            // connection id.
            first.MessageReceived -= handler;

            string removed;
            Assert.True(seen.TryTake(out removed, 5000));
            Assert.Equal("del " + added.Split(' ')[1], removed);
        }

        /// <summary>
        /// Passes each event the channel delivers to the callback it was given.
        /// </summary>
        private class Listener : nEventListener
        {
            private readonly Action<nConsumeEvent> received;

            public Listener(Action<nConsumeEvent> received)
            {
                this.received = received;
            }

            public void go(nConsumeEvent evt)
            {
                received(evt);
            }
        }

        /// <summary>
        /// Lets the fragment writer publish each fragment straight onto the channel.
        /// </summary>
        private class Publisher : nEventPublisher
        {
            private readonly nChannel channel;

            public Publisher(nChannel channel)
            {
                this.channel = channel;
            }

            public void publish(nConsumeEvent evt)
            {
                channel.publish(evt);
            }
        }

        /// <summary>
        /// Records connection notices as "new &lt;id&gt; &lt;filter&gt;" and "del &lt;id&gt;"
        /// strings that the test can take from a collection.
        /// </summary>
        private class Watcher : nChannelConnectionListener
        {
            private readonly BlockingCollection<string> seen;

            public Watcher(BlockingCollection<string> seen)
            {
                this.seen = seen;
            }

            /// <summary>
            /// Throws after it notes the subscribe: a listener that fails must not stop the notices
            /// after it.
            /// </summary>
            public void newConnection(string connectionId, string[] subject, string filter, string protocol, string subscriberName)
            {
                seen.Add("new " + connectionId + " " + filter);
                // This throw comes after the notice has been recorded, and the test still expects
                // the later "del" notice.
                throw new InvalidOperationException("the listener fails");
            }

            public void delConnection(string connectionId)
            {
                seen.Add("del " + connectionId);
            }
        }
    }
}
