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
    /// Jobs 18 to 21: data groups, publishing to them and receiving on data streams, group and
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

        private Session open(bool stream = false, bool admin = false)
        {
            Session session = new Session(realm.Url);
            session.DataGroups.Enable = stream;
            session.DataGroups.EnableAdmin = admin;
            session.Initialize();
            return session;
        }

        /// <summary>
        /// The data stream's messages as "destination:tag" (with "+" for a delta).
        /// </summary>
        private static ConcurrentQueue<IMessage> received(Session session)
        {
            ConcurrentQueue<IMessage> messages = new ConcurrentQueue<IMessage>();
            session.DataGroups.MessageReceived += (s, e) => messages.Enqueue(e.Message);
            return messages;
        }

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
            child.AddStream(stream);
            child.AddPublisher("someone@somewhere");

            Assert.Equal(new[] { "someone@somewhere" }, child.Publishers);
            Assert.Contains(stream, admin.DataGroups.Root.Streams.Select(s => s.Name));
            using (Session other = open())
            {
                IDataGroup seen = other.DataGroups.GetDataGroup("dg18-parent");
                IDataGroup seenChild = Assert.Single(seen.Children);
                Assert.Equal("dg18-child", seenChild.Name);
                Assert.Equal(new[] { "dg18-parent" }, seenChild.Parents.Select(g => g.Name));
                Assert.Equal(new[] { stream }, seenChild.Streams.Select(s => s.Name));
            }

            child.RemoveStream(stream);
            child.RemovePublisher("someone@somewhere");
            parent.RemoveDataGroup(child);
            Assert.True(RealmFixture.Eventually(() => !child.Streams.Any() && !parent.Children.Any()));
            Assert.Empty(child.Publishers);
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
            top.AddStream(receiver.DataGroups.StreamId);
            below.AddStream(receiver.DataGroups.StreamId);
            below.AddStream(sender.DataGroups.StreamId);

            sender.DataGroups.CreateProducer("dg19-top").Send(message("one"));
            sender.DataGroups.CreateProducer().Send(message("all"));
            receiver.DataGroups.Root.Streams.Single(s => s.Name == sender.DataGroups.StreamId).Send(message("direct"), true);
            IBatch streams = sender.DataGroups.CreateStreamBatch(new[] { receiver.DataGroups.StreamId });
            streams.Send(message("s1"));
            streams.Send(message("s2"));
            streams.Execute();
            IDataGroupBatch groups = sender.DataGroups.CreateBatch(new[] { "dg19-below" });
            groups.Send(message("g1"));
            groups.Execute();

            Assert.True(RealmFixture.Eventually(() => got.Count == 5 && senderGot.Count == 4));
            Assert.Equal(new[] { "dg19-top:one", ":all", ":s1", ":s2", "dg19-below:g1" }, got.Select(m => m.Destination + ":" + m.Tag));
            Assert.Equal(new[] { "dg19-top:one", ":all", ":direct", "dg19-below:g1" }, senderGot.Select(m => m.Destination + ":" + m.Tag));
            Assert.Equal("data", Encoding.UTF8.GetString(got.First().Payload));
        }
    }
}
