using System;

namespace com.lanritro.nirvana.nbase
{
    using System;
    using System.Collections;

    using com.lanritro.foundation.fbase;
    using com.lanritro.foundation.io;

    /// <summary>
    /// Exposes information about a groups of plugins
    /// </summary>
    public class nPluginDetails : fExternalable
    {
        /// <summary>
        /// Create a deault nPluginDetails
        /// </summary>
        public nPluginDetails()
        {
        }

        /// <summary>
        /// Create a nPluginDetials with settings
        /// </summary>
        /// <param name="name">
        ///            Name </param>
        /// <param name="desc">
        ///            Description </param>
        /// <param name="config">
        ///            Config Hashmap </param>
        public nPluginDetails(string name, string desc, Hashtable config)
        {
            myName = name;
            myDescription = desc;
            myConfig = config;
        }

        /// <returns> The plugin name </returns>
        public virtual string Name
        {
            get
            {
                return myName;
            }
        }

        /// <returns> The plugin description </returns>
        public virtual string Description
        {
            get
            {
                return myDescription;
            }
        }

        /// <returns> The Plugin Configuration as a hashtable </returns>
        public virtual Hashtable getConfig()
        {
            return myConfig;
        }

        /// <param name="ois"> fEventInputStream to read </param>
        public virtual void readExternal(fEventInputStream ois)
        {
            myName = ois.readString();
            myDescription = ois.readString();
            int count = ois.readInt();
            myConfig = new Hashtable();
            for (int i = 0; i < count; i++)
            {
                string key = ois.readString();
                string value = ois.readString();
                // Hashtable.Add throws if the stream carries a duplicate key.
                myConfig.Add(key, value);
            }
        }

        /// <param name="oos"> fEventOutputStream to write to </param>
        public virtual void writeExternal(fEventOutputStream oos)
        {
            oos.writeString(myName);
            oos.writeString(myDescription);
            // Values are written via ToString, so non-string config values read back as strings.
            oos.writeInt(myConfig.Count);
            IEnumerator i = myConfig.Keys.GetEnumerator();
            while (i.MoveNext())
            {
                string key = i.Current.ToString();
                string val = myConfig[key].ToString();
                oos.writeString(key);
                oos.writeString(val);
            }
        }

        private string myName;
        private string myDescription;
        private Hashtable myConfig;
    }
}
