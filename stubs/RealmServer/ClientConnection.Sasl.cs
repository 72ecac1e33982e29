// Stand-in for the realm server: the sign-in stand-in's side of the SASL logins (PLAIN, CRAM-MD5,
// DIGEST-MD5), checked against the realm's users.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using com.lanritro.foundation.io;
using com.lanritro.foundation.security;

namespace RealmServerStandIn
{
    public partial class ClientConnection
    {
        private const byte SaslStatusMore = 1;
        private const byte SaslStatusPass = 2;
        private const byte SaslStatusFail = 3;

        /// <summary>
        /// Runs the server side of the mechanism the client names: each message is a presence
        /// flag and a byte array, each answer a status byte (1 more, 2 pass, 3 fail) and, unless
        /// failed, a message. A passed login makes the session's subject the user at the client's
        /// host.
        /// </summary>
        private bool saslLogin(fEventInputStream eis, fEventOutputStream eos)
        {
            string mechanism = eis.readString();
            byte[] first = readSaslMessage(eis);
            string user = null;
            switch (mechanism)
            {
                case "PLAIN":
                    user = checkPlain(first);
                    break;
                case "CRAM-MD5":
                    user = checkCramMd5(eis, eos);
                    break;
                case "DIGEST-MD5":
                    user = checkDigestMd5(eis, eos);
                    break;
            }
            if (user == null)
            {
                eos.writeByte(SaslStatusFail);
                eos.flush();
                return false;
            }
            sendSasl(eos, SaslStatusPass, null);
            mySubject = new fSubject(user, myClientHost);
            return true;
        }

        /// <summary>
        /// PLAIN: authzid NUL user NUL password.
        /// </summary>
        private string checkPlain(byte[] response)
        {
            string[] parts = response == null ? new string[0] : Encoding.UTF8.GetString(response).Split('\0');
            return parts.Length == 3 && parts[2] == password(parts[1]) ? parts[1] : null;
        }

        /// <summary>
        /// CRAM-MD5: the client answers the challenge with its user name, a space and the hex
        /// HMAC-MD5 of the challenge keyed with the password.
        /// </summary>
        private string checkCramMd5(fEventInputStream eis, fEventOutputStream eos)
        {
            byte[] challenge = Encoding.ASCII.GetBytes("<" + RandomNumberGenerator.GetInt32(int.MaxValue) + "." + DateTime.UtcNow.Ticks + "@" + myRealm.RealmName + ">");
            sendSasl(eos, SaslStatusMore, challenge);
            string response = Encoding.UTF8.GetString(readSaslMessage(eis) ?? new byte[0]);
            int space = response.LastIndexOf(' ');
            if (space < 0)
            {
                return null;
            }
            string user = response.Substring(0, space);
            string pw = password(user);
            return pw != null && hex(HMACMD5.HashData(Encoding.UTF8.GetBytes(pw), challenge)) == response.Substring(space + 1).ToLowerInvariant() ? user : null;
        }

        /// <summary>
        /// DIGEST-MD5 (RFC 2831, qop auth): a challenge with a nonce; the client's digest-response
        /// is checked, then answered with rspauth, which the client acknowledges with one more
        /// (empty) message.
        /// </summary>
        private string checkDigestMd5(fEventInputStream eis, fEventOutputStream eos)
        {
            string nonce = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
            string challenge = "realm=\"" + myRealm.RealmName + "\",nonce=\"" + nonce + "\",qop=\"auth\",charset=utf-8,algorithm=md5-sess";
            sendSasl(eos, SaslStatusMore, Encoding.UTF8.GetBytes(challenge));
            Dictionary<string, string> f = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(Encoding.UTF8.GetString(readSaslMessage(eis) ?? new byte[0]), "([\\w-]+)\\s*=\\s*(?:\"((?:[^\"\\\\]|\\\\.)*)\"|([^,]*))"))
            {
                f[m.Groups[1].Value] = m.Groups[2].Success ? Regex.Unescape(m.Groups[2].Value) : m.Groups[3].Value;
            }
            string user, realm, cnonce, nc, uri, response, authzid;
            f.TryGetValue("username", out user);
            f.TryGetValue("realm", out realm);
            f.TryGetValue("authzid", out authzid);
            string pw = user == null ? null : password(user);
            if (pw == null || !f.TryGetValue("nonce", out string sent) || sent != nonce || !f.TryGetValue("cnonce", out cnonce)
                || !f.TryGetValue("nc", out nc) || !f.TryGetValue("digest-uri", out uri) || !f.TryGetValue("response", out response))
            {
                return null;
            }
            List<byte> a1 = new List<byte>(MD5.HashData(Encoding.UTF8.GetBytes(user + ":" + realm + ":" + pw)));
            a1.AddRange(Encoding.UTF8.GetBytes(":" + nonce + ":" + cnonce + (authzid == null ? "" : ":" + authzid)));
            string ha1 = hex(MD5.HashData(a1.ToArray()));
            Func<string, string> digest = a2 => hex(MD5.HashData(Encoding.UTF8.GetBytes(ha1 + ":" + nonce + ":" + nc + ":" + cnonce + ":auth:" + hex(MD5.HashData(Encoding.UTF8.GetBytes(a2))))));
            if (digest("AUTHENTICATE:" + uri) != response.ToLowerInvariant())
            {
                return null;
            }
            sendSasl(eos, SaslStatusMore, Encoding.UTF8.GetBytes("rspauth=" + digest(":" + uri)));
            readSaslMessage(eis);
            return user;
        }

        /// <summary>
        /// The password of a realm user, or null for one the realm does not hold.
        /// </summary>
        private string password(string user)
        {
            string pw;
            return myRealm.Users.TryGetValue(user, out pw) ? pw : null;
        }

        private static byte[] readSaslMessage(fEventInputStream eis)
        {
            return eis.readBoolean() ? eis.readByteArray() : null;
        }

        private static void sendSasl(fEventOutputStream eos, byte status, byte[] message)
        {
            eos.writeByte(status);
            eos.writeBoolean(message != null);
            if (message != null)
            {
                eos.writeByteArray(message);
            }
            eos.flush();
        }

        private static string hex(byte[] bytes)
        {
            return Convert.ToHexString(bytes).ToLowerInvariant();
        }
    }
}
