// Stand-in for the realm server: a session asks for a realm by name (joins ask for their own).
using com.lanritro.nirvana.nbase;
using com.lanritro.nirvana.nbase.events;

namespace RealmServerStandIn
{
    public partial class ClientConnection
    {
        /// <summary>
        /// This realm, with the address the session reached it on; any other name is unknown.
        /// </summary>
        private void handle(nGetRealm request)
        {
            if (request.getAll() || request.getName() != myRealm.RealmName)
            {
                fail(request, nExceptionFactory.nRealmNotFound, request.getName() + " not found");
                return;
            }
            request.setRealm(new nRealm(myRealm.RealmName, new[] { "nsp://" + myClientHost + ":" + myRealm.Port }));
            send(request);
        }
    }
}
