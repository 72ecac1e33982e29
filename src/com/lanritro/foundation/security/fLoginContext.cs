using com.lanritro.foundation.drivers;
using com.lanritro.foundation.io;
namespace com.lanritro.foundation.security
{
    /// <summary>
    /// Base of the login contexts: a login runs over a driver's streams and leaves the
    /// authenticated subject here.
    /// </summary>
    public abstract class fLoginContext
    {
        private fSubject mySubject;

        protected fLoginContext()
        {
        }

        protected fLoginContext(fSubject subject)
        {
            mySubject = subject;
        }

        /// <summary>
        /// Logs in over the driver's own streams.
        /// </summary>
        public abstract fLoginResponse login(fDriver adriver);

        /// <summary>
        /// Logs in over the given streams of the driver.
        /// </summary>
        public abstract fLoginResponse login(fDriver adriver, fEventInputStream istream, fEventOutputStream ostream);

        public abstract void logout(fDriver adriver);

        protected abstract void init();

        public fSubject getSubject()
        {
            return mySubject;
        }

        public void setSubject(fSubject subject)
        {
            mySubject = subject;
        }
    }
}
