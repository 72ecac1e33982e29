/*
 * Drives data groups through the Session API against the shared realm from RealmFixture. Each test
 * opens its own sessions with open(), builds a tree of groups, adds streams and publishers, then
 * sends messages. It waits with RealmFixture.Eventually for the counts to arrive, because delivery
 * and notifications come back asynchronously. Messages are turned into sorted text with
 * Destination, Tag and properties, so the order in which they arrive or keys are stored does not
 * change the result. Group names carry a per-test prefix such as dg18 or dg20, so tests sharing
 * the realm do not see each other's groups.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using com.lanritro.nirvana.client;
using GarnoNia.Nirvana;
using Xunit;

namespace nirvana.Tests.Jobs
{
    /// <summary>
    /// Data groups, publishing to them and receiving on data streams, group and
    /// stream notifications, registered events.
    /// </summary>
    [Collection("realm")]
    public class DataGroupTests
    {
        private readonly RealmFixture realm;

        public DataGroupTests(RealmFixture realm)
        {
            this.realm = realm;
        }

        /// <summary>
        /// Both flags are set before Initialize. A session opened with stream gets a StreamId that
        /// other sessions add to groups, and the notification test opens its watcher with admin to
        /// receive group and stream events.
        /// </summary>
        private Session open(bool stream = false, bool admin = false)
        {
            Session session = new Session(realm.Url);
            session.DataGroups.Enable = stream;
            session.DataGroups.EnableAdmin = admin;
            session.Initialize();
            return session;
        }

        /// <summary>
        /// The messages the session's data stream receives.
        /// </summary>
        private static ConcurrentQueue<IMessage> received(Session session)
        {
            ConcurrentQueue<IMessage> messages = new ConcurrentQueue<IMessage>();
            // The handler is attached before any message is sent. A concurrent queue lets it
            // enqueue while the test thread polls Count through Eventually.
            session.DataGroups.MessageReceived += (s, e) => messages.Enqueue(e.Message);
            return messages;
        }

        /// <summary>
        /// A message as "tag key=value ..." (keys in order), with "delta " in front of a delta.
        /// </summary>
        private static string show(MessageEventArgs e)
        {
            // Keys are sorted so the text does not depend on dictionary order. For example, a
            // delta with tag quote and properties ask=3 gives "delta quote ask=3".
            return (e.Type == MessageEventArgsType.DeltaDelivery ? "delta " : "") + e.Message.Tag
                + string.Concat(e.Message.Properties.Keys.OrderBy(k => k).Select(k => " " + k + "=" + e.Message.Properties.Get(k)));
        }

        /// <summary>
        /// With no key the properties stay empty. The payload is always the UTF-8 bytes of "data",
        /// which the delivery test checks on the first message received.
        /// </summary>
        private static Message message(string tag, string key = null, int value = 0)
        {
            GarnoNia.Nirvana.Properties props = new GarnoNia.Nirvana.Properties();
            if (key != null)
            {
                props.Set(key, value);
            }
            return new Message(props, Encoding.UTF8.GetBytes("data"), tag);
        }

        [Fact]
        public void DataGroupsKeepTheirTreeMembersAndPublishers()
        {
            using Session member = open(stream: true);
            using Session admin = open();
            string stream = member.DataGroups.StreamId;

            IDataGroup parent = admin.DataGroups.CreateDataGroup("dg18-parent");
            IDataGroup child = parent.CreateDataGroup("dg18-child", ConflationBehaviour.Merge, TimeSpan.FromMilliseconds(50));
            parent.CreateDataGroup("dg18-leaf");
            child.AddStream(stream);
            child.AddPublisher("someone@somewhere");

            Assert.Equal(new[] { "someone@somewhere" }, child.Publishers);
            Assert.Contains(stream, admin.DataGroups.Root.Streams.Select(s => s.Name));
            using Session other = open();
            IDataGroup seen = other.DataGroups.GetDataGroup("dg18-parent");
            Assert.Equal(new[] { "dg18-child", "dg18-leaf" }, seen.Children.Select(g => g.Name).OrderBy(n => n));
            IDataGroup seenChild = seen.Children.Single(g => g.Name == "dg18-child");
            Assert.Equal(new[] { "dg18-parent" }, seenChild.Parents.Select(g => g.Name));
            Assert.Equal(new[] { stream }, seenChild.Streams.Select(s => s.Name));

            child.RemoveStream(stream);
            child.RemovePublisher("someone@somewhere");
            parent.RemoveDataGroup(child);
            admin.DataGroups.DeleteDataGroup("dg18-leaf");
            // The removals are polled with Eventually before the other checks, since the groups'
            // contents can lag behind the calls.
            Assert.True(RealmFixture.Eventually(() => !child.Streams.Any() && !parent.Children.Any()));
            Assert.Empty(parent.Streams);
            Assert.Empty(child.Publishers);
            Assert.Empty(other.DataGroups.GetDataGroup("dg18-parent").Children);
            Assert.Empty(other.DataGroups.GetDataGroup("dg18-child").Streams);
            // Once dg18-child is deleted, looking it up throws KeyNotFoundException, while its
            // former parent can still be found by name.
            admin.DataGroups.DeleteDataGroup("dg18-child");
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => admin.DataGroups.GetDataGroup("dg18-child"));
            Assert.Equal("dg18-parent", admin.DataGroups.GetDataGroup("dg18-parent").Name);
        }

        [Fact]
        public void GroupMessagesReachEachStreamBelowOnce()
        {
            using Session receiver = open(stream: true);
            using Session sender = open(stream: true);
            ConcurrentQueue<IMessage> got = received(receiver);
            ConcurrentQueue<IMessage> senderGot = received(sender);

            IDataGroup top = sender.DataGroups.CreateDataGroup("dg19-top");
            IDataGroup below = top.CreateDataGroup("dg19-below");
            // The sender is made a publisher of dg19-top before it sends to that group.
            top.AddPublisher(sender.Subject);
            top.AddStream(receiver.DataGroups.StreamId);
            below.AddStream(receiver.DataGroups.StreamId);
            below.AddStream(sender.DataGroups.StreamId);

            // The receiver's stream sits in both dg19-top and its child dg19-below, yet it gets
            // "one" only once. The sender's stream gets it too, through dg19-below.
            sender.DataGroups.CreateProducer("dg19-top").Send(message("one"));
            sender.DataGroups.CreateProducer().Send(message("all"));
            // The receiver finds the sender's stream among the root's streams and sends "direct"
            // to it alone, so only the sender receives it.
            receiver.DataGroups.Root.Streams.Single(s => s.Name == sender.DataGroups.StreamId).Send(message("direct"), true);
            // The stream batch names only the receiver's stream, so s1 and s2 reach the receiver
            // and not the sender.
            IBatch streams = sender.DataGroups.CreateStreamBatch(new[] { receiver.DataGroups.StreamId });
            streams.Send(message("s1"));
            streams.Send(message("s2"));
            streams.Execute();
            IDataGroupBatch groups = sender.DataGroups.CreateBatch(new[] { "dg19-below" });
            groups.Send(message("g1"));
            groups.Execute();

            // Trace of the counts. The receiver gets one, all, s1, s2 and g1, which makes 5. The
            // sender gets one, all, direct and g1, which makes 4. Destination is empty for
            // messages not sent to a group, so those sort first as ":all", ":direct" and so on.
            Assert.True(RealmFixture.Eventually(() => got.Count == 5 && senderGot.Count == 4));
            Assert.Equal(new[] { ":all", ":s1", ":s2", "dg19-below:g1", "dg19-top:one" }, got.Select(m => m.Destination + ":" + m.Tag).OrderBy(m => m));
            Assert.Equal(new[] { ":all", ":direct", "dg19-below:g1", "dg19-top:one" }, senderGot.Select(m => m.Destination + ":" + m.Tag).OrderBy(m => m));
            Assert.Equal("data", Encoding.UTF8.GetString(got.First().Payload));
        }
        [Fact]
        public void AdminSessionsAreToldOfGroupAndStreamChanges()
        {
            using Session changer = open();
            // dg20-a is created before the watcher opens, so its creation is not among the
            // expected notifications.
            IDataGroup a = changer.DataGroups.CreateDataGroup("dg20-a");
            using Session watcher = open(admin: true);
            ConcurrentQueue<string> seen = new ConcurrentQueue<string>();
            // The root group bears the realm's name; it is shown as "root" so the expected list
            // does not depend on that name.
            Func<IDataGroup, string> name = g => g.Name == realm.Server.RealmName ? "root" : g.Name;
            watcher.DataGroups.DataGroupCreated += (s, e) => seen.Enqueue("created " + name(e.Group));
            watcher.DataGroups.DataGroupDeleted += (s, e) => seen.Enqueue("deleted " + name(e.Group));
            watcher.DataGroups.DataGroupAdded += (s, e) => seen.Enqueue(name(e.Group) + " added to " + name(e.Parent));
            watcher.DataGroups.DataGroupRemoved += (s, e) => seen.Enqueue(name(e.Group) + " removed from " + name(e.Parent));
            watcher.DataGroups.StreamAdded += (s, e) => seen.Enqueue("stream added to " + name(e.Group));
            watcher.DataGroups.StreamRemoved += (s, e) => seen.Enqueue("stream removed from " + name(e.Group));
            // member is opened after the handlers are attached. Its stream joining the root is
            // therefore the first event seen, and its Dispose further down gives the last one.
            Session member = open(stream: true);

            IDataGroup b = a.CreateDataGroup("dg20-b");
            b.AddStream(member.DataGroups.StreamId);
            b.RemoveStream(member.DataGroups.StreamId);
            a.RemoveDataGroup(b);
            changer.DataGroups.DeleteDataGroup("dg20-b");
            member.Dispose();

            // The expected order follows the calls one by one: member opens, b is created and
            // added under a, the stream is added and removed, b is removed and deleted, and member
            // closes.
            string[] expected =
            {
                "stream added to root", "created dg20-b", "dg20-b added to dg20-a",
                "stream added to dg20-b", "stream removed from dg20-b", "dg20-b removed from dg20-a",
                "deleted dg20-b", "stream removed from root",
            };
            // Waiting for at least the expected count, then comparing the whole sequence, also
            // fails on any extra or reordered event. The joined list is the failure message.
            Assert.True(RealmFixture.Eventually(() => seen.Count >= expected.Length), string.Join(", ", seen));
            Assert.Equal(expected, seen);
        }

        [Fact]
        public void RegisteredEventsOnADataGroupSendChangesOrTheWholeEvent()
        {
            using Session receiver = open(stream: true);
            using Session sender = open();
            ConcurrentQueue<string> got = new ConcurrentQueue<string>();
            receiver.DataGroups.MessageReceived += (s, e) => got.Enqueue(show(e));
            IDataGroup group = sender.DataGroups.CreateDataGroup("dg21");
            group.AddStream(receiver.DataGroups.StreamId);

            // Trace of the expected messages. The first commit sends both set properties as a
            // delta (ask=2 bid=1). The second sends only the changed ask=3. CommitChanges(true)
            // sends the whole event (ask=3 bid=1) without the delta prefix. Sending through the
            // batch with false then gives the uncommitted bid=4 as a delta.
            IRegisteredEvent quote = group.CreateRegisteredEvent();
            quote.Tag = "quote";
            quote.Properties.Set("bid", 1);
            quote.Properties.Set("ask", 2);
            quote.CommitChanges();
            quote.Properties.Set("ask", 3);
            quote.CommitChanges();
            quote.CommitChanges(true);
            quote.Properties.Set("bid", 4);
            IDataGroupBatch batch = sender.DataGroups.CreateBatch(null);
            batch.Send(quote, false);
            batch.Execute();

            string[] expected = { "delta quote ask=2 bid=1", "delta quote ask=3", "quote ask=3 bid=1", "delta quote bid=4" };
            Assert.True(RealmFixture.Eventually(() => got.Count == expected.Length));
            Assert.Equal(expected, got);
        }

        [Fact]
        public void RegisteredEventsOnATopicSendChangesOrTheWholeEvent()
        {
            // The topic is made through the nSession API, because that is where the merge engine
            // and the publish key are set. That client is closed before the Session-based receiver
            // and sender open.
            nSession client = nSessionFactory.create(new nSessionAttributes(realm.Url));
            client.init();
            nChannelAttributes attributes = new nChannelAttributes("dg21-topic");
            attributes.useMergeEngine(true);
            // The key named id is why every message below carries id=k1, the key given when the
            // registered event is created.
            attributes.setPublishKeys(new[] { new nChannelPublishKeys("id", 1) });
            client.createChannel(attributes);
            client.close();
            using Session receiver = open();
            using Session sender = open();
            ConcurrentQueue<string> got = new ConcurrentQueue<string>();
            receiver.Topics.CreateConsumer("dg21-topic").MessageReceived += (s, e) => got.Enqueue(show(e));

            IRegisteredEvent price = sender.Topics.CreateRegisteredEvent("dg21-topic", "k1");
            price.Tag = "price";
            price.Properties.Set("price", 5);
            price.CommitChanges();
            price.Properties.Set("size", 7);
            price.CommitChanges();
            price.CommitChanges(true);

            // As on a data group, each plain commit sends only what changed since the last one,
            // and CommitChanges(true) sends price and size together as a full event.
            string[] expected = { "delta price id=k1 price=5", "delta price id=k1 size=7", "price id=k1 price=5 size=7" };
            Assert.True(RealmFixture.Eventually(() => got.Count == expected.Length), string.Join(", ", got));
            Assert.Equal(expected, got);
        }
    }
}
