using System;
using com.lanritro.foundation.drivers;

using System.Collections.Generic;
using com.lanritro.nirvana.nbase;
using fConnectionDetails = com.lanritro.foundation.drivers.fConnectionDetails;
namespace com.lanritro.nirvana.client
{
    /// <summary>
    /// Class representing information about a realm<br></br>
    /// The connections array and mount point are optional<br></br>
    /// The connections array needs to contain an array of connection details in the following format [1].<br></br>
    /// DRIVERTYPE:PROTOCOL:PARAMETERS<br></br>
    /// For example if you want to connect using the default protocol over SSL on port 7000:<br></br>
    /// nhp:dssl:ip=127.0.0.1,port=7000
    /// </summary>
    public sealed class nRealm
    {
        /// <summary>
        /// Wrapped realm that holds the name, mount point and connections.
        /// </summary>
        protected internal nbase.nRealm myRealm;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public nRealm()
        {
            myRealm = new nbase.nRealm();
        }
	
        /// <summary>
        /// Create a realm represented by pName <br></br>
        /// Can throw nIllegalArgumentException<br></br>
        /// if realm name is null or <br></br>
        /// empty string<br></br>
        /// </summary>
        /// <param name="pName">The name of this realm</param>
        /// <param name="connections"> an array containing information about how to connect to this realm</param>
        public nRealm(String pName, String[] connections)
        {
            // Any failure from the wrapped constructor, such as a null or empty name, is rethrown
            // as nIllegalArgumentException with the same message.
            try
            {
                myRealm = new nbase.nRealm(pName, connections);
            }
            catch (Exception iea)
            {
                throw new nIllegalArgumentException(iea.Message);
            }
        }

        protected internal nRealm(String pName, List<fConnectionDetails> connections)
        {
            try
            {
                myRealm = new nbase.nRealm(pName, connections);
            }
            catch (Exception iea)
            {
                throw new nIllegalArgumentException(iea.Message);
            }
        }
    
        /// <summary>
        /// Wraps an existing realm without copying it, so changes are shared.
        /// </summary>
        protected internal nRealm(nbase.nRealm realm)
        {
            myRealm = realm;
        }

        /// <summary>
        /// Return array containing details of how to connect to the realm<br></br>
        /// Return null if non set<br></br>
        /// [1] The connections array needs to contain an array of connection details in the following format.<br></br>
        /// DRIVERTYPE:PROTOCOL:PARAMETERS<br></br>
        /// For example if you want to connect using the default protocol over SSL on port 7000:<br></br>
        /// nhp:dssl:ip=127.0.0.1,port=7000
        /// </summary>
        /// <returns>all known connection details</returns>
        public List<String> getConnections()
        {
            // Returns an empty list, not null, when there are no connections.
            List<String> retString = new List<string>();
            List<fConnectionDetails> conns =myRealm.getConnections();
            for (int i = 0; i < conns.Count; i++)
            {
                // Each entry uses the connection details' string form, in the
                // DRIVERTYPE:PROTOCOL:PARAMETERS format.
                retString.Add(conns[i].ToString());
            }
            return retString;
        }
    
        /// <summary>
        /// Returns the name of this realm<br></br>
        /// This method can return null if no name was set.<br></br>
        /// </summary>
        /// <returns>the name of this realm</returns>
        public String getName()
        {
            return myRealm.getName();
        }
    
        /// <summary>
        /// Sets the name of this realm <br></br>
        /// nIllegalArgumentException<br></br>
        /// </summary>
        /// <param name="pData">the name of this realm, cannot be null or an empty string</param>
        public void setName(String pData)
        {
            // Validation errors from the wrapped realm surface as nIllegalArgumentException.
            try
            {
                myRealm.setName(pData);
            }
            catch (Exception iea)
            {
                throw new nIllegalArgumentException(iea.Message);
            }
        }
    
        /// <summary>
        /// Returns the mount point in this realm or null if no mount point is set<br></br>
        /// This method can return null if no mount point was set.<br></br>
        /// </summary>
        /// <returns>the mount point for this realm</returns>
        public String getMountPoint()
        {
            return myRealm.getMountPoint();
        }
    
        /// <summary>
        /// Sets the mount point in this realm
        /// </summary>
        /// <param name="mountPoint">the mount point for this realm, cannot be set to null</param>
        public void setMountPoint(String mountPoint)
        {
            // A null mount point is ignored silently and the previous value is kept.
            if (mountPoint == null) return;
            myRealm.setMountPoint(mountPoint);
        }
    
        /// <summary>
        /// Returns all the known protocols used for communicating with this relm<br></br>
        /// If no protocols have been set then this method will return null.
        /// </summary>
        /// <returns></returns>
        public String[] getProtocols()
        {
            List<fConnectionDetails> protocols = myRealm.getConnections();
            // Unlike getConnections, an empty set yields null here.
            if (protocols.Count > 0)
            {
                String[] retVal = new String[protocols.Count];
                for (int i = 0; i < protocols.Count; i++)
                {
                    retVal[i] = protocols[i].ToString();
                }
                return retVal;
            }
            return null;
        }

        internal nbase.nRealm getRealm()
        {
            return myRealm;
        }
    } 
}
