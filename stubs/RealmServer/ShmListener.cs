// Stand-in for the realm server: the shared-memory transport (shm://PATH), served through the
// same memory maps that fSHMDriver uses, from the other side.
using System;
using System.IO;
using System.Text;
using System.Threading;
using com.lanritro.foundation.drivers.shm;

namespace RealmServerStandIn
{
    /// <summary>
    /// Answers connect requests posted in PATH/connectRequest: a client claims the command slot
    /// (idle 0, active 1), the listener names a new pair of rings and confirms (2), the client
    /// reads the name and frees the slot. The client writes PATH+name+"_srv_out" and reads
    /// PATH+name+"_srv_in".
    /// </summary>
    internal class ShmListener
    {
        private const int CommandPos = 0;
        private const int NameLenPos = 17;
        private const int NamePos = 25;
        private const long Idle = 0;
        private const long Active = 1;
        private const long Confirm = 2;
        private const int BufSize = 64 * 1024;

        private readonly RealmServer myRealm;
        private readonly string myPath;
        private readonly fMemoryMap myMap;
        private readonly Thread myThread;
        private volatile bool isStopped;

        public ShmListener(RealmServer realm, string path)
        {
            myRealm = realm;
            myPath = path;
            myMap = new fMemoryMap(path + "/connectRequest", 8192, true);
            myMap.Write(CommandPos, Idle);
            myThread = new Thread(run) { IsBackground = true, Name = "RealmServer shm " + path };
            myThread.Start();
        }

        public void Stop()
        {
            isStopped = true;
            myThread.Join();
            myMap.Dispose();
        }

        private void run()
        {
            while (!isStopped)
            {
                if (myMap.ReadInt64(CommandPos) != Active)
                {
                    Thread.Sleep(1);
                    continue;
                }
                string name = "/" + Guid.NewGuid().ToString("N");
                byte[] bytes = Encoding.UTF8.GetBytes(name);
                myMap.Write(NameLenPos, ((long)BufSize << 32) | (uint)bytes.Length);
                myMap.WriteArray(NamePos, bytes, 0, bytes.Length);
                fMemoryMappedOutputStream output = new fMemoryMappedOutputStream(myPath + name + "_srv_in", BufSize);
                myMap.Write(CommandPos, Confirm);
                DateTime end = DateTime.UtcNow.AddSeconds(20);
                while (myMap.ReadInt64(CommandPos) == Confirm && DateTime.UtcNow < end && !isStopped)
                {
                    Thread.Sleep(1);
                }
                if (myMap.ReadInt64(CommandPos) == Confirm)
                {
                    // The client never took the answer.
                    myMap.Write(CommandPos, Idle);
                }
                new Thread(() => serve(name, output)) { IsBackground = true, Name = "RealmServer session" }.Start();
            }
        }

        private void serve(string name, fMemoryMappedOutputStream output)
        {
            Action remove = () =>
            {
                try
                {
                    File.Delete(myPath + name + "_srv_in");
                    File.Delete(myPath + name + "_srv_out");
                }
                catch (IOException)
                {
                    // The folder has gone with the realm.
                }
            };
            fMemoryMappedInputStream input;
            try
            {
                input = new fMemoryMappedInputStream(myPath + name + "_srv_out", BufSize, 10000);
            }
            catch (IOException)
            {
                // The client did not come (or lost the slot to another client).
                output.Close();
                remove();
                return;
            }
            new ClientConnection(myRealm, new DuplexStream(input, output, remove), "localhost", "shm").Run();
        }
    }
}
