// Stand-in for the realm server: a session's own requests (cancel, server time) and the realm
// list (get, add, delete).
using System;
using System.Threading;
using com.lanritro.nirvana.nbase;
using com.lanritro.nirvana.nbase.events;

namespace RealmServerStandIn
{
    public partial class ClientConnection
    {
        /// <summary>
        /// Counts the session's cancels; a request waiting when it changes ends as if timed out.
        /// </summary>
        private int myCancels;

        /// <summary>
        /// A pause: the requests of this session that wait (pops, iterator reads) are answered
        /// now as timed out, then the cancel is echoed.
        /// </summary>
        private void handle(nCancelRequests request)
        {
            lock (myRealm.Lock)
            {
                myCancels++;
                Monitor.PulseAll(myRealm.Lock);
            }
            send(request);
        }

        /// <summary>
        /// The realm's clock, in milliseconds since 1970 (UTC); nothing waits to be written.
        /// </summary>
        private void handle(nClientHeartBeat request)
        {
            request.setServerTime(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            request.setServerQueueSize(0);
            send(request);
        }

        /// <summary>
        /// One realm by name (this one or one it was told of), or all it was told of.
        /// </summary>
        private void handle(nGetRealm request)
        {
            lock (myRealm.Lock)
            {
                if (request.getAll())
                {
                    request.setRealms(myRealm.Realms);
                }
                else
                {
                    nRealm realm = myRealm.FindRealm(request.getName());
                    if (realm == null)
                    {
                        fail(request, nExceptionFactory.nRealmNotFound, "Realm " + request.getName() + " not found");
                        return;
                    }
                    request.setRealm(realm);
                }
            }
            send(request);
        }

        private void handle(nAddRealm request)
        {
            lock (myRealm.Lock)
            {
                if (!myRealm.AddRealm(request.getRealm()))
                {
                    fail(request, nExceptionFactory.nRealmAlreadyBound, "Realm " + request.getRealm().getName() + " is already bound");
                    return;
                }
                send(request);
                myRealm.Tell(new nAddRealm(request.getRealm()));
            }
        }

        private void handle(nDelRealm request)
        {
            lock (myRealm.Lock)
            {
                if (!myRealm.DeleteRealm(request.getName()))
                {
                    fail(request, nExceptionFactory.nRealmNotFound, "Realm " + request.getName() + " not found");
                    return;
                }
                send(request);
                myRealm.Tell(new nDelRealm(request.getName()));
            }
        }
    }
}
