using System;
using GarnoNia.Nirvana;

namespace Example
{
    /// <summary>
    /// Connects a session to the realm at the URL given (default nsp://localhost:9000), prints
    /// its subject and closes it.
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
        }
    }
}
