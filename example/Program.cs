using System;
using System.Text;
using System.Threading;
using com.lanritro.nirvana.client;
using GarnoNia.Nirvana;

namespace Example
{
    /// <summary>
    /// Connects a session to the realm at the URL given (default nsp://localhost:9000), prints
    /// its subject, publishes a message to a topic and prints it as a consumer receives it, pushes
    /// a message to a queue and pops it, and closes; then sends a message to a data group and
    /// prints it as the session's data stream receives it.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string url = args.Length > 0 ? args[0] : "nsp://localhost:9000";
            using (Session session = new Session(url))
            {
                session.Initialize();
                Console.WriteLine("Connected to " + url + " as " + session.Subject);

                // The facade finds topics; the client API makes one.
                string topic = "example-topic-" + Guid.NewGuid().ToString("N");
                nSession client = nSessionFactory.create(new nSessionAttributes(url));
                client.init();
                client.createChannel(new nChannelAttributes(topic));
                client.close();

                ManualResetEventSlim received = new ManualResetEventSlim();
                IConsumer consumer = session.Topics.CreateConsumer(topic);
                consumer.MessageReceived += (sender, e) =>
                {
                    Console.WriteLine("Received from " + topic + ": " + e.Message.Tag + " "
                        + Encoding.UTF8.GetString(e.Message.Payload) + " (greeting="
                        + e.Message.Properties.GetString("greeting") + ")");
                    received.Set();
                };
                Properties properties = new Properties();
                properties.Set("greeting", "hello");
                session.Topics.CreateProducer(topic).Send(new Message(properties, Encoding.UTF8.GetBytes("Hello, topic"), "example"));
                received.Wait(TimeSpan.FromSeconds(10));

                // A queue, made through the client API: a message pushed to it is popped once.
                string queue = "example-queue-" + Guid.NewGuid().ToString("N");
                nSession queues = nSessionFactory.create(new nSessionAttributes(url));
                queues.init();
                queues.createQueue(new nChannelAttributes(queue));
                queues.close();
                session.Queues.CreateProducer(queue).Send(new Message(properties, Encoding.UTF8.GetBytes("Hello, queue"), "example"));
                foreach (IMessage popped in session.Queues.CreateConsumer(queue).GetSynchronousReader(TimeSpan.FromSeconds(1)))
                {
                    Console.WriteLine("Popped from " + queue + ": " + popped.Tag + " " + Encoding.UTF8.GetString(popped.Payload));
                }
            }

            // Data groups: a message sent to a group that holds this session's data stream.
            using (Session streams = new Session(url))
            {
                streams.DataGroups.Enable = true;
                ManualResetEventSlim arrived = new ManualResetEventSlim();
                streams.DataGroups.MessageReceived += (s, e) =>
                {
                    Console.WriteLine("Data stream received '" + Encoding.UTF8.GetString(e.Message.Payload) + "' from data group " + e.Message.Destination);
                    arrived.Set();
                };
                streams.Initialize();
                IDataGroup group = streams.DataGroups.CreateDataGroup("example-group");
                group.AddStream(streams.DataGroups.StreamId);
                group.Send(new Message("greeting", Encoding.UTF8.GetBytes("hello, data group")));
                arrived.Wait(TimeSpan.FromSeconds(5));
            }
        }
    }
}
