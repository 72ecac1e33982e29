/*
 * Holds a plugin's name, its mount string and a table of configuration entries, and can write them
 * to or read them from the framework's event streams. Both directions use the same order: name,
 * mount, entry count, then one key and value string per entry.
 */
using System;
using com.lanritro.foundation.io;
using com.lanritro.foundation.fbase;
using System.Collections;
namespace com.lanritro.foundation.drivers.configuration
{
    public class fPluginConfig : fExternalable
    {
        private string myName;
        private string myMount;
        private Hashtable myConfig;


        public fPluginConfig()
        {
            // The parameterless constructor creates an empty table so that readExternal has a
            // table to add entries to.
            myConfig = new Hashtable();
        }
        public fPluginConfig(String name, String mount, Hashtable config)
        {
            myName = name;
            myMount = mount;
            myConfig = config;
        }

        public virtual String Name {
            get
            {
                return myName;
            }
        }

        public virtual Hashtable getConfig()
        {
            return myConfig;
        }
        public virtual String getMount()
        {
            return myMount;
        }

        public virtual void writeExternal(fEventOutputStream eos)
        {
            eos.writeString(myName);
            eos.writeString(myMount);
            eos.writeInt(myConfig.Count);
            // Every key and value is cast to String, so a table holding any other type fails here
            // with an InvalidCastException.
            IEnumerator enumer = myConfig.Keys.GetEnumerator();
            while (enumer.MoveNext())
            {
                String key = (String)enumer.Current;
                String val = (String)myConfig[key];
                eos.writeString(key);
                eos.writeString(val);
            }
        }

        public virtual void readExternal(fEventInputStream eis)
        {
            myName = eis.readString();
            myMount = eis.readString();
            int max = eis.readInt();
            for (int i = 0; i < max; i++)
            {
                String key = eis.readString();
                String val = eis.readString();
                // Entries are added to whatever the table already holds, and Hashtable.Add throws
                // ArgumentException if a key is already present.
                myConfig.Add(key, val);
            }
        }
    }
}
