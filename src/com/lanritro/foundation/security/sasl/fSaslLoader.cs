namespace com.lanritro.foundation.security.sasl
{
    /// <summary>
    /// Gives the SASL implementation that the login contexts use.
    /// </summary>
    public static class fSaslLoader
    {
        private static readonly fSasl sImpl = new fMailKitSasl();

        public static fSasl getSASLImpl()
        {
            return sImpl;
        }
    }
}
