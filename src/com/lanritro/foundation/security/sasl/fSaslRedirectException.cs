namespace com.lanritro.foundation.security.sasl
{
    /// <summary>
    /// The server redirected the login to one without authentication, which an HTTP driver
    /// cannot follow.
    /// </summary>
    public class fSaslRedirectException : fSaslException
    {
        public fSaslRedirectException() : base("SASL login redirected to a login without authentication")
        {
        }
    }
}
