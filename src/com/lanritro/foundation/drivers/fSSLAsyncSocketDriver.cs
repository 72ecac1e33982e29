/*
 * An fAsyncSocketDriver tagged "nsps" that either opens a new fSSLSocket to a host and port, or
 * adopts an existing fSocket and takes its remote endpoint without calling socketSetup. Flushes
 * are passed to the socket while holding this instance's lock.
 */
using System;
using System.Runtime.CompilerServices;
using com.lanritro.foundation.security;
namespace com.lanritro.foundation.drivers
{
    public class fSSLAsyncSocketDriver:fAsyncSocketDriver
    {

        public fSSLAsyncSocketDriver(String host, int port, fLoginContext context) : base(context)
        {
            myType = "nsps";
            createSocket(host, port);
            socketSetup();
        }

        public fSSLAsyncSocketDriver(fLoginContext context, fSocket proxy) : base(context)
        {
            myType = "nsps";
            mySocket = proxy;
            remoteEP = mySocket.remoteEP;
        }
        /// <summary>
        /// Creates no socket; one must be assigned before the driver is used.
        /// </summary>
        public fSSLAsyncSocketDriver(fLoginContext context)
            : base(context)
        {

        }
        protected override void createSocket(String host, int port)
        {

            mySocket = new fSSLSocket(host, port, false);

            hostName = host;
            remoteEP = mySocket.remoteEP;
        }
        
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void flushCalled()
        {
            mySocket.flushCalled();
        }


    }
}
