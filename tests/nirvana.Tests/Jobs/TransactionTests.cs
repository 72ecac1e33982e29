/*
 * Tests transactions at two levels: the ITransaction given by IProducer.CreateTransaction, and the
 * nTransaction made by nTransactionFactory directly on a channel. Delivery is observed through
 * consume, which forwards MessageReceived into a BlockingCollection; a short 300 ms take that
 * fails shows that nothing more was delivered. Raw transactions are checked by asking the realm
 * for their state and by the exceptions thrown on a repeated commit or an unknown id. One test
 * runs its own RealmServer on a free port so that it can stop and restart it without disturbing
 * the shared realm.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using com.lanritro.nirvana.client;
using GarnoNia.Nirvana;
using RealmServerStandIn;
using Xunit;

namespace nirvana.Tests.Jobs
{
    /// <summary>
    /// A producer transaction's events reach consumers only when it commits, all of them
    /// and in order; an aborted transaction's never do.
    /// </summary>
    [Collection("realm")]
    public class TransactionTests : RealmTest
    {
        public TransactionTests(RealmFixture realm) : base(realm)
        {
        }

        /// <summary>
        /// Returns the channel itself because the raw transaction tests build
        /// nTransactionAttributes from it.
        /// </summary>
        private nChannel createTopic()
        {
            return client.createChannel(new nChannelAttributes(RealmFixture.Unique("tx")));
        }

        /// <summary>
        /// The handler is attached before anything is sent, so no early message is missed.
        /// </summary>
        private BlockingCollection<IMessage> consume(IConsumer consumer)
        {
            BlockingCollection<IMessage> received = new BlockingCollection<IMessage>();
            consumer.MessageReceived += (s, e) => received.Add(e.Message);
            return received;
        }

        /// <summary>
        /// The tag doubles as the payload, and the properties are left empty.
        /// </summary>
        private static Message message(string tag)
        {
            return new Message(new GarnoNia.Nirvana.Properties(), Encoding.UTF8.GetBytes(tag), tag);
        }

        private static List<nConsumeEvent> events(params string[] tags)
        {
            List<nConsumeEvent> list = new List<nConsumeEvent>();
            foreach (string tag in tags)
            {
                list.Add(new nConsumeEvent(tag, Encoding.UTF8.GetBytes(tag)));
            }
            return list;
        }

        [Fact]
        public void ACommitDeliversAllOfATransactionsEventsInOrderAndOnlyThen()
        {
            string topic = createTopic().getName();
            BlockingCollection<IMessage> received = consume(session.Topics.CreateConsumer(topic));
            IProducer producer = session.Topics.CreateProducer(topic);
            // Sent outside the transaction, this takes id 0, so the committed events must take ids
            // 1 to 3.
            producer.Send(message("before"));

            using (ITransaction tx = producer.CreateTransaction())
            {
                foreach (string tag in new[] { "a", "b", "c" })
                {
                    tx.Send(message(tag));
                }
                IMessage got;
                Assert.True(received.TryTake(out got, 5000));
                Assert.Equal("before", got.Tag);
                // While the transaction is open, nothing it sent has been delivered.
                Assert.False(received.TryTake(out got, 300));
                // Commit happens inside the using block, so the later disposal must leave the
                // delivered events in place.
                tx.Commit();
            }

            for (int i = 0; i < 3; i++)
            {
                IMessage got;
                Assert.True(received.TryTake(out got, 5000));
                // Substring maps i = 0, 1, 2 to a, b, c, with ids 1, 2, 3.
                Assert.Equal("abc".Substring(i, 1), got.Tag);
                Assert.Equal(i + 1, got.Id);
            }
        }

        [Fact]
        public void ARolledBackOrDisposedTransactionDeliversNothing()
        {
            string topic = createTopic().getName();
            BlockingCollection<IMessage> received = consume(session.Topics.CreateConsumer(topic));
            IProducer producer = session.Topics.CreateProducer(topic);

            ITransaction rolledBack = producer.CreateTransaction();
            rolledBack.Send(message("x"));
            rolledBack.Send(message("y"));
            // One transaction is rolled back explicitly; the next is only disposed without a
            // commit, and both must discard their sends.
            rolledBack.Rollback();
            using (ITransaction disposed = producer.CreateTransaction())
            {
                disposed.Send(message("z"));
                disposed.Send(message("w"));
            }
            producer.Send(message("after"));

            IMessage got;
            Assert.True(received.TryTake(out got, 5000));
            Assert.Equal("after", got.Tag);
            // Id 0 shows that the four discarded sends used up no event ids on the channel.
            Assert.Equal(0, got.Id);
            Assert.False(received.TryTake(out got, 300));
        }

        [Fact]
        public void TheRealmAnswersIsCommittedForACommittedAndAnAbortedTransaction()
        {
            nChannel channel = createTopic();
            nTransaction committed = nTransactionFactory.create(new nTransactionAttributes(channel));
            committed.publish(events("a", "b"));
            committed.commit();
            nTransaction aborted = nTransactionFactory.create(new nTransactionAttributes(channel));
            aborted.publish(events("c"));
            aborted.publish(events("d"));
            aborted.abort();

            // The two committed events on a new channel occupy ids 0 through 1.
            Assert.Equal(new[] { 0L, 1L }, new[] { committed.getStartEID(), committed.getEndEID() });
            Assert.True(committed.isCommitted(true));
            Assert.False(committed.isAborted(true));
            Assert.True(aborted.isAborted(true));
            Assert.False(aborted.isCommitted(true));
            // An id 1000 past the committed one is one the realm has never issued, so asking for
            // its state throws.
            Assert.Throws<nUnknownTransactionIdException>(() => nTransactionFactory.create(new nTransactionAttributes(channel), committed.getTXID() + 1000).isCommitted());
        }

        [Fact]
        public void ASecondCommitIsRefused()
        {
            nChannel channel = createTopic();
            nTransaction tx = nTransactionFactory.create(new nTransactionAttributes(channel));
            tx.publish(events("a"));
            tx.publish(events("b"));
            tx.commit();

            // Committing the same object again is refused, and a new handle built with the spent
            // TXID can neither commit nor abort.
            Assert.Throws<nTransactionAlreadyCommittedException>(() => tx.commit());
            nTransaction again = nTransactionFactory.create(new nTransactionAttributes(channel), tx.getTXID());
            Assert.Throws<nTransactionNoSuchTXIDException>(() => again.commit());
            Assert.Throws<nTransactionNoSuchTXIDException>(() => again.abort());
        }

        [Fact]
        public void ACommitWithNoDeadlineWaitsForTheRealmToComeBack()
        {
            RealmServer server = new RealmServer();
            server.Start(0);
            nSession own = nSessionFactory.create(new nSessionAttributes("nsp://localhost:" + server.Port));
            own.init();
            try
            {
                nChannel channel = own.createChannel(new nChannelAttributes(RealmFixture.Unique("tx")));
                nTransaction tx = nTransactionFactory.create(new nTransactionAttributes(channel, -2, -1));
                tx.publish(events("a"));
                server.Stop();
                // Waits until the session has noticed the loss of connection, so the commit below
                // starts while the realm is down.
                Assert.True(RealmFixture.Eventually(() => !own.isConnected()));

                // The commit runs on another thread because it blocks until the realm returns, and
                // the sleep lets it begin waiting before the restart.
                Task commit = Task.Run(() => tx.commit());
                Thread.Sleep(500);
                // Restarting on the same port lets the session reconnect to the URL it was given.
                server.Start(server.Port);
                Assert.True(commit.Wait(20000));
                Assert.True(tx.isCommitted(true));
            }
            finally
            {
                own.close();
                // Both the session and the server are stopped even when an assertion fails, so no
                // server is left running.
                server.Stop();
            }
        }

        [Fact]
        public void AQueueProducersCommittedTransactionReachesTheQueue()
        {
            string queue = RealmFixture.Unique("txq");
            client.createQueue(new nChannelAttributes(queue));
            BlockingCollection<IMessage> received = consume(session.Queues.CreateConsumer(queue));

            // The queue transaction is given a five-second timeout, and its two sends must reach
            // the queue consumer in order.
            using (ITransaction tx = session.Queues.CreateProducer(queue).CreateTransaction(TimeSpan.FromSeconds(5)))
            {
                tx.Send(message("a"));
                tx.Send(message("b"));
                tx.Commit();
            }

            IMessage got;
            Assert.True(received.TryTake(out got, 5000));
            Assert.Equal("a", got.Tag);
            Assert.True(received.TryTake(out got, 5000));
            Assert.Equal("b", got.Tag);
        }
    }
}
