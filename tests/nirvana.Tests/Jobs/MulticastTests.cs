using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using com.lanritro.foundation.drivers.multicast.crypto;
using com.lanritro.nirvana.client;
using GarnoNia.Nirvana;
using RealmServerStandIn;
using Xunit;

namespace nirvana.Tests.Jobs
{
    /// <summary>
    /// A test that sends multicast: it runs only where NIRVANA_MULTICAST_GROUP names the group
    /// (address:port), which .ci/run sets inside a network namespace of the run's own.
    /// </summary>
    public sealed class MulticastFactAttribute : FactAttribute
    {
        public const string Variable = "NIRVANA_MULTICAST_GROUP";

        public MulticastFactAttribute()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(Variable)))
            {
                Skip = "runs only in the network namespace that .ci/run makes, with " + Variable + " set";
            }
        }
    }

    /// <summary>
    /// A data group made with multicast enabled delivers its events to the member
    /// sessions by multicast.
    /// </summary>
    public class MulticastTests
    {
        [Fact]
        public void TheSessionCookieSetsTheDecodersStartingVector()
        {
            byte[] key = RandomNumberGenerator.GetBytes(16);
            using Aes aes = Aes.Create();
            aes.Key = key;
            byte[] sent = aes.EncryptCbc(new byte[32], new byte[16], PaddingMode.PKCS7);
            byte[] first = new fAESDecoder(key, RandomNumberGenerator.GetBytes(32)).decode(1, sent, sent.Length);
            byte[] second = new fAESDecoder(key, RandomNumberGenerator.GetBytes(32)).decode(1, sent, sent.Length);
            Assert.NotEqual(first.Take(16), second.Take(16));
        }

        [MulticastFact]
        public void MulticastGroupEventsArriveOnceEachInOrder()
        {
            RealmServer server = new RealmServer { MulticastGroup = IPEndPoint.Parse(Environment.GetEnvironmentVariable(MulticastFactAttribute.Variable)) };
            server.Start(0);
            string url = "nsp://localhost:" + server.Port;
            nSession admin = nSessionFactory.create(new nSessionAttributes(url));
            try
            {
                using Session receiver = new Session(url);
                receiver.DataGroups.Enable = true;
                receiver.Initialize();
                ConcurrentQueue<string> got = new ConcurrentQueue<string>();
                receiver.DataGroups.MessageReceived += (s, e) => got.Enqueue(e.Message.Destination + " " + e.Message.Tag + " " + e.Message.Payload.Length);
                admin.init();
                nDataGroup group = admin.createDataGroup("mc22", true);
                group.add(admin.getDefaultDataGroup().getStream(receiver.DataGroups.StreamId));

                // Once the first has come, the stream is set up: the others go by multicast.
                string[] sent = Enumerable.Range(1, 6).Select(i => "mc22 e" + i + " " + (i == 3 ? 4000 : i)).ToArray();
                foreach (string evt in sent)
                {
                    string[] parts = evt.Split(' ');
                    admin.writeDataGroup(new nConsumeEvent(parts[1], new byte[int.Parse(parts[2])]), group);
                    Assert.True(RealmFixture.Eventually(() => got.Count > 0), "nothing came");
                }

                Assert.True(RealmFixture.Eventually(() => got.Count >= sent.Length), string.Join(", ", got));
                Thread.Sleep(300);
                Assert.Equal(sent, got);
            }
            finally
            {
                admin.close();
                server.Stop();
            }
        }
    }
}
