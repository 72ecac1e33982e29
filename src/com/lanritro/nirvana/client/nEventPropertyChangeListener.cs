namespace com.lanritro.nirvana.client
{
    /// <summary>
    /// 	An internal listener for changes in an nEventProperties
    /// 	@version $Revision: 1.3 $
    /// </summary>
    internal interface nEventPropertyChangeListener
    {
        /// <summary>
        /// added receives both the new value and the original value.
        /// </summary>
        void added(string key, object val, object original);

        void deleted(string key);
    }
}
