// Stand-in for the realm server: starts it on 127.0.0.1, nsp on the port given (default 9000).
using System;
using System.Threading;

namespace RealmServerStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 9000;
            RealmServer server = new RealmServer();
            server.Start(port);
            Console.WriteLine("Stand-in realm server listening on nsp://127.0.0.1:" + server.Port);
            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            server.Stop();
        }
    }
}
