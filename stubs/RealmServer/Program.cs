// Stand-in for the realm server: starts it on 127.0.0.1, nsp on the port given (default 9000);
// options name the realm and add users with passwords and the other transports.
using System;
using System.Net;
using System.Threading;

namespace RealmServerStandIn
{
    public static class Program
    {
        /// <summary>
        /// Arguments: [port] [--name realm] [--user name:password]... [--nsps port] [--nhp port]
        /// [--nhps port] [--shm folder] [--multicast address:port].
        /// </summary>
        public static void Main(string[] args)
        {
            int first = args.Length > 0 && !args[0].StartsWith("--") ? 1 : 0;
            int name = Array.IndexOf(args, "--name") + 1;
            RealmServer server = name > 0 && name < args.Length ? new RealmServer(args[name]) : new RealmServer();
            server.Start(first == 1 ? int.Parse(args[0]) : 9000);
            Console.WriteLine("Stand-in realm server " + server.RealmName + " listening on nsp://127.0.0.1:" + server.Port);
            for (int i = first; i + 1 < args.Length; i += 2)
            {
                string value = args[i + 1];
                switch (args[i])
                {
                    case "--name":
                        break;
                    case "--user":
                        int colon = value.IndexOf(':');
                        if (colon < 1)
                        {
                            throw new ArgumentException("--user takes name:password");
                        }
                        server.Users[value.Substring(0, colon)] = value.Substring(colon + 1);
                        Console.WriteLine("User " + value.Substring(0, colon));
                        break;
                    case "--nsps":
                        Console.WriteLine("nsps://127.0.0.1:" + server.StartTls(int.Parse(value)) + ", certificate " + server.Certificate.Thumbprint);
                        break;
                    case "--nhp":
                        Console.WriteLine("nhp://127.0.0.1:" + server.StartHttp(int.Parse(value)));
                        break;
                    case "--nhps":
                        Console.WriteLine("nhps://127.0.0.1:" + server.StartHttps(int.Parse(value)) + ", certificate " + server.Certificate.Thumbprint);
                        break;
                    case "--multicast":
                        server.MulticastGroup = IPEndPoint.Parse(value);
                        Console.WriteLine("Multicast data groups on " + value + " (one port each from there)");
                        break;
                    case "--shm":
                        server.StartShm(value);
                        Console.WriteLine("shm://" + value);
                        break;
                    default:
                        throw new ArgumentException("Unknown option " + args[i]);
                }
            }
            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            server.Stop();
        }
    }
}
