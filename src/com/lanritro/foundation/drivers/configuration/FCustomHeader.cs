/*
 * Holds one custom header entry (a key, its value and a user-agents string) and moves it to and
 * from event streams as three strings. readExternal must read the fields in the same order
 * writeExternal writes them: key, then value, then user agents.
 */
using System;
using com.lanritro.foundation.io;

namespace com.lanritro.foundation.drivers.configuration
{
    public class fCustomHeader
    {

        /// <summary>
        /// The key has no setter, so only the three-argument constructor or readExternal can set
        /// it.
        /// </summary>
        private String myKey;
        private String myValue;
        private String myUserAgents;

        public fCustomHeader()
        {
        }

        public fCustomHeader(String key, String value, String userAgents)
        {
            this.myKey = key;
            this.myValue = value;
            this.myUserAgents = userAgents;
        }

        public String getMyKey()
        {
            return myKey;
        }

        public String getMyValue()
        {
            return myValue;
        }

        public String getMyUserAgents()
        {
            return myUserAgents;
        }

        public void setMyValue(String myValue)
        {
            this.myValue = myValue;
        }

        public void setMyUserAgents(String myUserAgents)
        {
            this.myUserAgents = myUserAgents;
        }

        public void writeExternal(fEventOutputStream eos)
        {
            eos.writeString(myKey);
            eos.writeString(myValue);
            eos.writeString(myUserAgents);
        }

        public void readExternal(fEventInputStream eis)
        {
            myKey = eis.readString();
            myValue = eis.readString();
            myUserAgents = eis.readString();
        }
    }
}
