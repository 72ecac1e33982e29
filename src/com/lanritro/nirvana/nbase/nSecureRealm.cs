/*
 * Represents a realm as a secure object: a name, an optional mount point and remote cluster name,
 * and the connection details used to reach it. Realm-level permission bits and their ACL labels
 * are layered on fDefaultSecureObject. Connections can be set from strings, which drops unparsable
 * entries, or from ready-made details. readExternal and writeExternal share one wire layout in
 * which a flag byte marks which optional strings follow, so the two must change together. Equality
 * and ordering compare realm names only.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using com.lanritro.foundation.drivers;
using com.lanritro.foundation.io;
using com.lanritro.foundation.security;
using com.lanritro.nirvana.nbase;
using com.lanritro.nirvana.client;
using com.lanritro.foundation.fbase;

namespace com.lanritro.nirvana.nbase
{
    public class nSecureRealm : fDefaultSecureObject, fExternalable
    {
        /// <summary>
        /// Equals the highest permission bit defined in this class.
        /// </summary>
        public static long MAX_LEVEL = 2048;
        /// <summary>
        /// Each realm permission is a distinct bit, so permissions combine with bitwise OR and are
        /// tested with AND.
        /// </summary>
        public const long REALM_ADMIN = 16;
        public const long REALM_MANAGE_REALMS = 32;
        public const long REALM_MANAGE_JOINS = 64;
        public const long REALM_MANAGE_CHANNELS = 128;
        public const long REALM_ALLOW_ACCESS = 256;
        public const long REALM_OVERRIDE_CONNECTION_COUNT = 512;
        public const long REALM_CONFIGURATION = 1024;
        public const long REALM_MANAGE_P2P_SERVICES = 2048;
        /// <summary>
        /// The sum of every power of two from 1 to 2048, that is 4095, so it also sets the four low
        /// bits not named in this class.
        /// </summary>
        public const long REALM_ALL = 1 + 2 + 4 + 8 + 16 + 32 + 64 + 128 + 256 + 512 + 1024 + 2048;

        protected internal String name;
        protected internal String myMountPoint;
        protected internal String myClusterName;
        /// <summary>
        /// Starts empty so the parameterless constructor and readExternal can add to it directly.
        /// </summary>
        protected internal List<fConnectionDetails> myConnections = new List<fConnectionDetails>();

        public nSecureRealm()
            : base(true)
        {
        }

        public nSecureRealm(String pName, String[] connections)
            : base(true)
        {
            this.Name = pName;
            this.setConnections(connections);
        }

        public nSecureRealm(String pName, fConnectionDetails[] connections)
            : base(true)
        {
            this.Name = pName;
            this.setConnectionsDetails (connections);
        }

        /// <summary>
        /// Clears the list first, then keeps only entries that fConnectionDetails accepts. Null
        /// strings and strings whose parse throws are skipped silently, so the result can be
        /// shorter than the input, or empty.
        /// </summary>
        public virtual void setConnections(String[] connections)
        {
            this.myConnections.Clear();

            for (int i = 0; i < connections.Length; i++)
            {
                String connectSt = connections[i];
                if (connectSt != null)
                {
                    try
                    {
                        fConnectionDetails myDetails = new fConnectionDetails(connectSt);
                        this.myConnections.Add(myDetails);
                    }
                    catch (System.Exception e)
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Replaces the list with the array's elements in array order; null elements are added as
        /// they are.
        /// </summary>
        public virtual void setConnectionsDetails(fConnectionDetails[]  connections)
        {
            this.myConnections.Clear();

            for (int i = 0; i < connections.Length; i++)
            {
                this.myConnections.Add(connections[i]);
            }
        }

        public nSecureRealm(String pName, List<fConnectionDetails> connections)
            : base(true)
        {
            // Keeps the caller's list object itself, so later changes made through either
            // reference are visible to both.
            this.myConnections = connections;
            this.Name = pName;
        }
        public virtual void init()
        {

        }
        public virtual String getHostVal()
        {
            // Uses only the first connection; with an empty list the List indexer throws
            // ArgumentOutOfRangeException.
            fConnectionDetails myDetails = myConnections[0];
            return myDetails.getHost();
        }
        public virtual int getHTTPPortVal()
        {
            // The first matching entry in list order wins; getPortVal scans the same way for
            // socket types.
            for (int i = 0; i < myConnections.Count; i++)
            {
                fConnectionDetails myDetails = myConnections[i];
                // nhp and nhps are treated as the HTTP connection types; returns 0 if none
                // exists.
                if (myDetails.getType() == fConnectionDetails.s_nhp || myDetails.getType() == fConnectionDetails.s_nhps)
                {
                    return myDetails.getPort();
                }
            }


            return 0;
        }
        public virtual int getPortVal()
        { 
            for (int i = 0; i < myConnections.Count; i++)
            {
                fConnectionDetails myDetails = myConnections[i];
                // nsp and nsps are treated as the socket connection types; returns 0 if none
                // exists.
                if (myDetails.getType() == fConnectionDetails.s_nsp || myDetails.getType() == fConnectionDetails.s_nsps)
                {
                    return myDetails.getPort();
                }
            }


            return 0;
        }

        public virtual List<fConnectionDetails> getConnections()
        {
            return this.myConnections;
        }

        virtual public String Name
        {
            get { return name; }
            set { name = value; }
        }

        public String RemoteClusterName
        {
            get { return this.myClusterName; }
            set { this.myClusterName = value; }
        }

        public virtual String getMountPoint()
        {
            return this.myMountPoint;
        }
        /// <summary>
        /// A null argument leaves the mount point unchanged. Otherwise a slash is prepended before
        /// validation, so "sales" is checked as "/sales"; if validation throws, the previous value
        /// is kept.
        /// </summary>
        public virtual void setMountPoint(String mountPoint)
        {
            if (mountPoint == null)
            {
                return;
            }
            try
            {
                this.myMountPoint = nConstants.validateMountPoint("/" + mountPoint);
            }
            catch (Exception e)
            {
                //don't care if invalid
            }
        }

        #region Externalizable Members


        /// <summary>
        /// Reads fields in the order writeExternal writes them: base state, name, a flag byte, the
        /// mount point if bit 0x01 is set, a connection count and that many connections, then the
        /// cluster name if bit 0x02 is set. Connections are appended to whatever the list already
        /// holds.
        /// </summary>
        public virtual void readExternal(fEventInputStream ois)
        {
            base.readExternal(ois);
            this.name = ois.readString();
            byte flags = ois.readByte();
            if ((flags & 0x01) != 0)
            {
                this.myMountPoint = ois.readString();
            }
            int noConnect = ois.readInt();

            for (int i = 0; i < noConnect; i++)
            {
                fConnectionDetails deets = new fConnectionDetails();
                deets.readExternal(ois);

                this.myConnections.Add(deets);
            }

            if ((flags & 0x02) != 0)
            {
                this.myClusterName = ois.readString();
            }
        }

        public virtual void writeExternal(fEventOutputStream oos)
        {
            base.writeExternal(oos);
            oos.writeString(this.name);
            // flags starts at 0, so the increment sets bit 0x01 for the mount point and adding 2
            // sets bit 0x02 for the cluster name; with both present the byte is 3.
            byte flags = 0;
            if (myMountPoint != null)
            {
                flags++;
            }
            if (this.myClusterName != null)
            {
                flags += 2;
            }
            oos.writeByte(flags);
            if (myMountPoint != null)
            {
                oos.writeString(myMountPoint);
            }
            oos.writeInt(this.myConnections.Count);

            for (int i = 0; i < this.myConnections.Count; i++)
            {
                fConnectionDetails item = this.myConnections[i];
                item.writeExternal(oos);
            }
            // Written after the connections to match the order in which readExternal reads it.
            if (this.myClusterName != null)
            {
                oos.writeString(this.myClusterName);
            }
        }

        #endregion
        /// <summary>
        /// Index order matters. The first four labels come from fDefaultSecureObject, and the next
        /// eight name the constants from REALM_ADMIN (16) to REALM_MANAGE_P2P_SERVICES (2048) in
        /// ascending bit order.
        /// </summary>
        protected internal static String[] ACL_NAMES = { fDefaultSecureObject.ACL_NAMES[0], fDefaultSecureObject.ACL_NAMES[1], fDefaultSecureObject.ACL_NAMES[2], fDefaultSecureObject.ACL_NAMES[3], "Use AdminAPI", "Manage Realms", "Manage Joins", "Manage Channels", "Allowed Access to Realm", "Override Connection count", "Manage Server Configuration", "Manage P2P Services" };

        /// <summary>
        /// Parallel to ACL_NAMES: the description at each index belongs to the name at the same
        /// index.
        /// </summary>
        protected internal static String[] ACL_DESCRIPTIONS = { fDefaultSecureObject.ACL_DESCRIPTIONS[0], fDefaultSecureObject.ACL_DESCRIPTIONS[1], fDefaultSecureObject.ACL_DESCRIPTIONS[2], fDefaultSecureObject.ACL_DESCRIPTIONS[3], "Allowed to use the Admin API functions", "Allowed to add or remove remote realms", "Allowed to add or remove joins to this realm", "Allowed to add or remove channels from this realm", "Allowed to access this realm", "Allowed to override connection count", "Allowed to change the server configuration", "Allowed to add or remove P2P services on this realm" };

        public virtual String[] getACLNames()
        {
            return ACL_NAMES;
        }

        public virtual String[] getACLDescriptions()
        {
            return ACL_DESCRIPTIONS;
        }
        /// <summary>
        /// Builds the client realm from this realm's name and the same connection list object.
        /// </summary>
        public nRealm getClientRealm()
        {
            return new nRealm(this.name, this.getConnections());
        }

        public virtual bool check(fSubject subject, long permission)
        {
            return check(subject, permission, true);
        }
        
        /// <summary>
        /// MethodImplOptions.Synchronized locks on this instance, so concurrent permission checks
        /// on one realm run one at a time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual bool check(fSubject asubject,long Permission, bool warn)
        {
            return base.check(asubject, Permission, warn);
        }

        /// <summary>
        /// True when the argument's name sorts before this realm's name, following compare's
        /// argument-first order.
        /// </summary>
        public virtual bool lessThan(Object item)
        {
            return (compare(item) < 0);
        }

        /// <summary>
        /// True for another realm with the same name, or for a plain string equal to the name.
        /// </summary>
        public override bool Equals(Object item)
        {
            return (compare(item) == 0);
        }

        /// <summary>
        /// Compares the argument's name against this one, so a negative result means the argument
        /// sorts first. Any type other than nSecureRealm or String returns 1 and is never equal.
        /// </summary>
        private int compare(Object item)
        {
            if (item is nSecureRealm)
            {
                nSecureRealm lv = (nSecureRealm)item;
                return lv.name.CompareTo(this.name);
            }
            else
            {
                if (item is String)
                {
                    String lv = (String)item;
                    return lv.CompareTo(this.name);
                }
                return 1;
            }
        }

        /// <summary>
        /// A realm is never equal to a number, and lessThan(long) below is likewise always false.
        /// </summary>
        public bool Equals(long aLong)
        {
            return false;
        }

        public virtual bool lessThan(long aLong)
        {
            return false;
        }
    }
}
