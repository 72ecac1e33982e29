/*
 * Exercises topic channels on the shared realm through two client layers: the channel API reached
 * through `client` and a second `nSession`, and the `session.Topics` producers and consumers built
 * on it. Each test makes its own channel under a unique name, so tests sharing the realm
 * collection never see each other's events and event ids start afresh. Messages carry a count
 * property plus a colour and price derived from it, which the selector test filters on. Consumers
 * push what they receive into a BlockingCollection that the test thread drains with timeouts, so a
 * missing delivery fails after a wait instead of hanging the run.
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
    /// Channels are made, found, listed and deleted; messages published to a topic
    /// reach its asynchronous consumers and its synchronous readers.
    /// </summary>
    [Collection("realm")]
    public class TopicTests : RealmTest
    {
        public TopicTests(RealmFixture realm) : base(realm)
        {
        }

        /// <summary>
        /// Returns only the name, so each caller reaches the new channel through whichever API it
        /// is testing.
        /// </summary>
        private string createTopic()
        {
            string name = RealmFixture.Unique("topic");
            client.createChannel(new nChannelAttributes(name));
            return name;
        }

        /// <summary>
        /// Colour follows the parity of count (0, 2, 4, 6 are red; odd counts are blue) and price
        /// is count times 1.5, so count 3 gives 4.5.
        /// </summary>
        private static Message message(string tag, string data, int count)
        {
            GarnoNia.Nirvana.Properties properties = new GarnoNia.Nirvana.Properties();
            properties.Set("count", count);
            properties.Set("colour", count % 2 == 0 ? "red" : "blue");
            properties.Set("price", count * 1.5);
            return new Message(properties, Encoding.UTF8.GetBytes(data), tag);
        }

        [Fact]
        public void ChannelsAreCreatedFoundListedAndDeleted()
        {
            string a = RealmFixture.Unique("a"), b = RealmFixture.Unique("b"), missing = RealmFixture.Unique("missing");
            // The duplicate a inside one batch is reported in its own result slot instead of
            // failing the whole call, while a single createChannel for an existing name throws.
            nCreateResult[] made = client.create(new[] { new nChannelAttributes(a), new nChannelAttributes(b), new nChannelAttributes(a) });
            Assert.True(made[0].wasSuccessful() && made[1].wasSuccessful());
            Assert.IsType<nChannelAlreadyExistsException>(made[2].getException());
            Assert.Throws<nChannelAlreadyExistsException>(() => client.createChannel(new nChannelAttributes(a)));

            // A separate session shows that channels created through `client` are visible to any
            // other connection to the realm.
            nSession other = nSessionFactory.create(new nSessionAttributes(realm.Url));
            other.init();
            Assert.Equal(a, other.findChannel(new nChannelAttributes(a)).getName());
            Assert.Throws<nChannelNotFoundException>(() => other.findChannel(new nChannelAttributes(missing)));
            // Results are keyed by channel name, so the checks below hold whatever order find
            // returns them in.
            Dictionary<string, nFindResult> found = other.find(new[] { new nChannelAttributes(missing), new nChannelAttributes(b) })
                .ToDictionary(r => r.getAttributes().getName());
            Assert.True(found[b].wasSuccessful());
            Assert.Equal(b, found[b].getChannel().getName());
            Assert.IsType<nChannelNotFoundException>(found[missing].getException());
            Assert.Contains(other.getChannels(), c => c.getName() == a);
            // Producers come back in request order, b then a; a single unknown name makes the
            // whole call throw CreateProducersException.
            Assert.Equal(new[] { b, a }, session.Topics.CreateProducers(new[] { b, a }).Select(p => p.Destination.Name));
            Assert.Throws<CreateProducersException>(() => session.Topics.CreateProducers(new[] { a, missing }));

            // Delete results are positional, and the unknown name yields an unsuccessful result
            // instead of an exception.
            nDeleteResult[] deleted = other.delete(new[] { new nChannelAttributes(a), new nChannelAttributes(missing) });
            Assert.True(deleted[0].wasSuccessful());
            Assert.False(deleted[1].wasSuccessful());
            Assert.DoesNotContain(other.getChannels(), c => c.getName() == a);
            // This session belongs to the test rather than the fixture, so the test must close it.
            other.close();
        }

        [Fact]
        public void PublishedMessagesReachAConsumerWithTagDataAndProperties()
        {
            string topic = createTopic();
            // The collection hands messages from the consumer's event callback over to the test
            // thread.
            BlockingCollection<IMessage> received = new BlockingCollection<IMessage>();
            IConsumer consumer = session.Topics.CreateConsumer(topic);
            consumer.MessageReceived += (s, e) => received.Add(e.Message);

            IProducer producer = session.Topics.CreateProducer(topic);
            for (int i = 0; i < 3; i++)
            {
                producer.Send(message("tag" + i, "data" + i, i));
            }

            for (int i = 0; i < 3; i++)
            {
                IMessage got;
                Assert.True(received.TryTake(out got, 5000));
                Assert.Equal("tag" + i, got.Tag);
                Assert.Equal("data" + i, Encoding.UTF8.GetString(got.Payload));
                Assert.Equal(i, got.Properties.GetInt("count"));
                Assert.Equal(i * 1.5, got.Properties.GetDouble("price"));
                // The ids are 0, 1 and 2 because this topic is new and each send takes the next
                // event id.
                Assert.Equal(i, got.Id);
            }
        }

        [Fact]
        public void ASelectorAndAStartEventIdChooseWhatAConsumerGets()
        {
            string topic = createTopic();
            IProducer producer = session.Topics.CreateProducer(topic);
            for (int i = 0; i < 6; i++)
            {
                producer.Send(message("t", "d" + i, i));
            }
            BlockingCollection<long> ids = new BlockingCollection<long>();
            // Worked case: events 0 to 5 already exist, starting at event id 3 leaves 3, 4 and 5,
            // and the selector keeps only red with count at least 2, which is 4; of the live sends
            // 6 and 7, only 6 is red, so the expected ids are 4 then 6.
            IConsumer consumer = session.Topics.CreateConsumer(topic, "colour = 'red' AND count >= 2", 3);
            consumer.MessageReceived += (s, e) => ids.Add(e.Message.Id);
            producer.Send(message("t", "d6", 6));
            producer.Send(message("t", "d7", 7));

            long id;
            Assert.True(ids.TryTake(out id, 5000));
            Assert.Equal(4, id);
            Assert.True(ids.TryTake(out id, 5000));
            Assert.Equal(6, id);
            // The short wait shows that 7, being blue, was filtered out and nothing else arrives.
            Assert.False(ids.TryTake(out id, 300));
        }

        [Fact]
        public void ABadSelectorIsRefused()
        {
            nChannel channel = client.findChannel(new nChannelAttributes(createTopic()));
            // A malformed selector is refused when subscribing, and again when resubscribing after
            // a valid subscription has been made.
            Assert.Throws<nSelectorParserException>(() => channel.addSubscriber(new Listener(), "count = = 2", -1));
            channel.addSubscriber(new Listener(), "count = 1", -1);
            Assert.Throws<nSelectorParserException>(() => channel.reSubscribe("count = = 2"));
        }

        [Fact]
        public void ADeletedChannelReachesItsConsumer()
        {
            string topic = createTopic();
            BlockingCollection<MessageEventArgs> received = new BlockingCollection<MessageEventArgs>();
            session.Topics.CreateConsumer(topic).MessageReceived += (s, e) => received.Add(e);

            // The deletion notice arrives through the same MessageReceived event as messages, so
            // handlers must check the type of the args.
            client.delete(new[] { new nChannelAttributes(topic) });

            MessageEventArgs args;
            Assert.True(received.TryTake(out args, 5000));
            Assert.IsType<DestinationDeletedEventArgs>(args);
        }

        [Fact]
        public void ASynchronousReaderReadsInOrderThenTimesOutAndCanBeOpenedAgain()
        {
            string topic = createTopic();
            IProducer producer = session.Topics.CreateProducer(topic);
            for (int i = 0; i < 3; i++)
            {
                producer.Send(message("tag" + i, "data" + i, i));
            }
            // The selector excludes tag0, which has count 0.
            IConsumer consumer = session.Topics.CreateConsumer(topic, "count > 0");

            DateTime start = DateTime.UtcNow;
            // Enumeration ends only after a full second passes with no matching message, which is
            // why the elapsed time is at least one second.
            List<string> tags = consumer.GetSynchronousReader(TimeSpan.FromSeconds(1)).Select(m => m.Tag).ToList();
            Assert.Equal(new[] { "tag1", "tag2" }, tags);
            Assert.True(DateTime.UtcNow - start >= TimeSpan.FromSeconds(1));

            // A fresh reader begins again at the first matching event instead of continuing after
            // the last one read.
            Assert.Equal("tag1", consumer.GetSynchronousReader(TimeSpan.FromSeconds(1)).First().Tag);
        }

        [Fact]
        public void AChannelIteratorMovesFirstLastNextAndPrevious()
        {
            nChannel channel = client.findChannel(new nChannelAttributes(createTopic()));
            for (int i = 0; i < 4; i++)
            {
                channel.publish(new nConsumeEvent("tag" + i, Encoding.UTF8.GetBytes("data" + i)));
            }
            // A null selector iterates over every event on the channel.
            nChannelIterator iterator = channel.createIterator((string)null);

            Assert.Equal("tag0", iterator.getFirst().getEventTag());
            Assert.Equal("tag1", iterator.getNext().getEventTag());
            // Five are asked for, but only the two events after tag1 exist, so just two come back.
            Assert.Equal(new[] { "tag2", "tag3" }, iterator.getNextEvents(5).Select(e => e.getEventTag()));
            // After the batch the position is tag3, so stepping back gives tag2.
            Assert.Equal("tag2", iterator.getPrev().getEventTag());
            Assert.Equal("tag3", iterator.getLast().getEventTag());
            // Past the last event, getNext waits 1000 milliseconds and then returns null instead
            // of blocking indefinitely.
            Assert.Null(iterator.getNext(1000));
            iterator.close();
        }

        /// <summary>
        /// It ignores every event; the selector test needs a listener only to subscribe.
        /// </summary>
        private class Listener : nEventListener
        {
            public void go(nConsumeEvent evt)
            {
            }
        }
    }
}
