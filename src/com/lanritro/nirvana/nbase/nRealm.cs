/*
 * Holds a realm's name, an optional mount point, a list of connection details and an optional
 * public key, and serialises them in that order. On the wire, the mount point and key are each
 * preceded by a boolean presence flag. The connection list is preceded by an int count followed by
 * each fConnectionDetails entry. readExternal must consume exactly what writeExternal produces, so
 * any change to one needs the same change to the other.
 */
using System;

namespace com.lanritro.nirvana.nbase
{
    using System;
    using System.Collections.Generic;

    using com.lanritro.foundation.drivers;
    using com.lanritro.foundation.fbase;
    using com.lanritro.foundation.io;

    /// <summary>
    /// A Nirvana realm consists of a name and  a list of urls.
    /// </summary>
    public class nRealm : fExternalable
    {
        /// <summary>
        /// Create a default nRealm
        /// </summary>
        public nRealm()
        {
        }

        public nRealm(string pName, string[] connections)
        {
            try
            {
                setName(pName);
                myMountPoint = null;
                setConnections(connections);
            }
            catch (Exception t)
            {
                // Any failure from name validation or connection setup is rethrown as a plain
                // Exception carrying only the message, so callers lose the original exception
                // type.
                throw new Exception(t.Message);
            }
        }

        protected internal nRealm(string pName, List<fConnectionDetails> connections)
        {
            // The caller's list is stored by reference, so later changes to that list are seen by
            // this realm.
            myConnections = connections;
            try
            {
                setName(pName);
                myMountPoint = null;
            }
            catch (Exception t)
            {
                throw new Exception(t.Message);
            }
        }

        public void readExternal(fEventInputStream ois)
        {
            name = ois.readString();
            if (ois.readBoolean())
            {
                myMountPoint = ois.readString();
            }
            int num = ois.readInt();
            for (int cnt = 0; cnt < num; cnt++)
            {
                fConnectionDetails det = new fConnectionDetails();
                det.readExternal(ois);
                // Entries are appended to the existing list, so connections already held before
                // the read are kept in front of the ones read.
                myConnections.Add(det);
            }
            if (ois.readBoolean())
            {
                myPublicKey = ois.readByteArray();
            }
            else
            {
                myPublicKey = null;
            }
        }

        public void writeExternal(fEventOutputStream oos)
        {
            oos.writeString(name);
            if (myMountPoint == null)
            {
                oos.writeBoolean(false);
            }
            else
            {
                oos.writeBoolean(true);
                oos.writeString(myMountPoint);
            }
            oos.writeInt(myConnections.Count);
            for (int cnt = 0; cnt < myConnections.Count; cnt++)
            {
                // The shared field is used as a loop variable and is left referring to the last
                // connection written.
                myConnectionDetails = myConnections[cnt];
                myConnectionDetails.writeExternal(oos);
            }
            if (myPublicKey != null)
            {
                oos.writeBoolean(true);
                oos.writeByteArray(myPublicKey);
            }
            else
            {
                oos.writeBoolean(false);
            }
        }

        public void setConnections(string[] connections)
        {
            // Clearing first makes this a replacement rather than an addition. Null strings are
            // skipped, and strings that fail to parse are dropped without error. For example,
            // three strings with one null and one unparsable leave a single connection.
            myConnections.Clear();
            for (int cnt = 0; cnt < connections.Length; cnt++)
            {
                string str = connections[cnt];
                if (str != null)
                {
                    try
                    {
                        fConnectionDetails det = new fConnectionDetails(str);
                        myConnections.Add(det);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        public List<fConnectionDetails> getConnections()
        {
            return myConnections;
        }

        public string getName()
        {
            return name;
        }

        public void setName(string aName)
        {
            name = nConstants.validate(aName);
        }

        public string getMountPoint()
        {
            return myMountPoint;
        }

        public byte[] getPublicKey()
        {
            return myPublicKey;
        }

        public void setPublicKey(byte[] key)
        {
            myPublicKey = key;
        }

        public void setMountPoint(string mountPoint)
        {
            try
            {
                // A leading slash is added before validation, so passing "sales" validates
                // "/sales". Validation failures surface as client.nIllegalArgumentException.
                myMountPoint = nConstants.validateMountPoint("/" + mountPoint);
            }
            catch (Exception t)
            {
                throw new client.nIllegalArgumentException(t.Message);
            }
        }

        protected fConnectionDetails myConnectionDetails;

        protected string myMountPoint;

        protected byte[] myPublicKey;

        protected string name;

        protected List<fConnectionDetails> myConnections = new List<fConnectionDetails>();
    }
}
