/*
 * Connection settings for a session: server URLs, the initial connection retry, whether to
 * disconnect if the cluster fails, and credentials as a username, a secure password or a
 * NetworkCredential.
 */
using System.Collections.Generic;
using System.Net;
using System.Security;

namespace GarnoNia.Nirvana
{
    public interface ISessionAttributes
    {
        long InitialConnectionRetry { get; set; }
        bool DisconnectIfClusterFails { get; set; }
        IEnumerable<string> Urls { get; set; }
        string Username { get; set; }
        SecureString Password { get; set; }
        NetworkCredential Credentials { get; set; }

    }
}
