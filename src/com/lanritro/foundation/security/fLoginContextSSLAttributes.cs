/*
 * Internal source of X.509 certificate collections, either from a given path and password or with
 * no arguments.
 */
using System.Security.Cryptography.X509Certificates;

namespace com.lanritro.foundation.security
{
    internal interface fLoginContextSSLAttributes
    {
        X509Certificate2Collection getCerts(string path, string pword);
        X509Certificate2Collection getCerts();
    }
}
