using System;
using System.Text;
using System.Threading;
using GarnoNia.Nirvana;

namespace Example
{
    /// <summary>
    /// Connects a session to the realm at the URL given (default nsp://localhost:9000), prints
    /// its subject and closes it; then sends a message to a data group and prints it as the
    /// session's data stream receives it.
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
