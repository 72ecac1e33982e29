namespace com.lanritro.nirvana.client
{
    using System;
    /// <summary>
    /// Thrown when a parser is unable to understand the selector
    /// </summary>
    public class nSelectorParserException : nBaseClientException
    {
        /// <summary>
        /// Create an instance of the nirvana exception
        /// </summary>
        public nSelectorParserException() : base("Selector string parser error")
        {
        }

        /// <summary>
        /// Create an instance of the nirvana exception
        /// </summary>
        /// <param name="message">Description of the exception</param>
        public nSelectorParserException(String message) : base("Selector string parser error:" + message)
        {
        }
    }
}
