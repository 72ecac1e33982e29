using System;
namespace com.lanritro.foundation.security.sasl
{
    /// <summary>
    /// A SASL login failed, or the mechanism asked for cannot be used.
    /// </summary>
    public class fSaslException : Exception
    {
        public fSaslException(string message) : base(message)
        {
        }
    }
}
