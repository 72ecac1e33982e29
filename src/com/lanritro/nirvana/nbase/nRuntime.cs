using System;

namespace com.lanritro.nirvana.nbase
{
	/// <summary>
	/// Build constants, feature flags and the client/server version compatibility check.
	/// </summary>
	public sealed class nRuntime
	{
		/// <summary>
		///  Flag to enable Clustering implementation
		/// </summary>
		public   const  bool sEnableClustering = true;
		
		/// <summary> 
		///  Flag to enable cluster sites
		/// </summary>
		public   const  bool sEnableClusterSites = true;
		
		/// <summary>
		///  Flag to enable the Nirvana JMX MBeans 
		/// </summary>
		public   const  bool sEnableJMX = true;
		
		/// <summary>
		///  Flag to enable channel joins
		/// </summary>
		public   const  bool sSupportJoins = true;
		
		/// <summary>
		///  Flag to enable scheduled Joins
		/// </summary>
		public   const  bool sEnableScheduling = true;
		
		/// <summary>
		///  Flag to enable enhanced admin functions
		/// </summary>
        public   const  bool sEnhancedAdminFunction = true;
		
		/// <summary>
		///  Flag to enable compression of events stored in Nirvana Persistence
		/// </summary>
		public   const  bool sEnableCompression = true;
		
		/// <summary>
		///  Flag to enable multiple factories in one JVM with different Nirvana releases
		/// </summary>
		public   const  bool sEnableMultipleFactories = true;

        public static string sReleaseDetails = "10.7.0.3.140269";	
		/// <summary>
		///  Build number of this Nirvana install package
		/// </summary>
		public   const  string sBuildNumber = "Build 140269";
		
		/// <summary>
		///  Build date of this Nirvana install package
		/// </summary>
		public   const  string sBuildDate = "12-Feb-1964";

		/// <summary>
		///  Additional build information of this Nirvana install package
		/// </summary>
		public   const  string additionalBuildInfo = "10.7.0.x Fix None";

        /// <summary>
		///  Build Mode of this Nirvana install package [0 = development/1 = validation/2 = release]
		/// </summary>
		public   const long  sBuildMode = 0;

		/// <summary>
		///  Supports Persistent channels
		/// </summary>
		public   const  bool sSupportPersistantChannels = true;
		
		/// <summary>
		///  Supports Reliable channels
		/// </summary>
		public   const  bool sSupportReliableChannels = true;
		/// <summary>
		///  Supports Simple channels
		/// </summary>
		public   const  bool sSupportSimpleChannels = true;
		
		/// <summary>
		///  Supports Transient channels
		/// </summary>
		public   const  bool sSupportTransientChannels = true;
		/// <summary>
		///  Supports mixed channels
		/// </summary>
		public   const  bool sSupportMixedChannels = true;
		/// <summary>
		///  Supports publish keys
		/// </summary>
		public   const  bool sSupportPublishKeys = true;
		
		/// <summary>
		///  Supports realm federation via a RNAME
		/// </summary>
		public   const  bool sSupportFederatedNames = true;
		
		/// <summary>
		///  Supports plugins
		/// </summary>
		public   const  bool sSupportPlugins = true;
		
		/// <summary>
		///  Max number of channels for the evaluation version
		/// </summary>
		public   const  long sMaxNoOfChannels = -1;
		
		/// <summary>
		///  Max number of connections for the evaluation version
		/// </summary>
		public   const  long sMaxNoOfConnections = -1;

        /// <summary>
		///  Enables NIO drivers
		/// </summary>
		public  static bool sEnableNIODrivers = true; 
		
		/// <summary>
		///  Enables thread pooling
		/// </summary>
		public  static bool sEnableThreadPooling = true;
        /// <summary>
        /// Every entry is true; the explicit assignments below set values that are already true.
        /// </summary>
        public static bool[] FunctionMask = setupMask();

		public static bool[] getFunctionMask()
		{
		    return FunctionMask;
		}

	    private static bool[] setupMask()
		{
			// The mask always has 117 entries, indexed 0 to 116.
			bool[] result = new bool[117];
			
			for (int i=0; i < result.Length; i++)
			{
				result[i] = true;
			}

            result[25] = true;
            result[26] = true;
            result[27] = true;
            result[29] = true;
            result[30] = true;
            result[31] = true;
            result[83] = true;

            result[102] = true;
            result[103] = true;
			
			return result;
		}
		
		/// <summary> 
		/// This accepts the server version in string form, for example
		/// "9.8.9.484747", and returns true if the client release
		/// is acceptable for this server.   
		/// </summary>
		/// <returns>true if the client/server version mix is supported
		/// </returns>
        public static bool acceptClientVersion(string serverVersion, bool isAdmin)
        {
            // Empty strings on either side are rejected. A null serverVersion throws here.
            if (sReleaseDetails.Trim().Length > 0 && serverVersion.Trim().Length > 0)
            {
                if (sReleaseDetails.Equals(serverVersion))
                {
                    return true;
                }
                else
                {
                    float clientNI = convertToVersion(sReleaseDetails);
                    float serverNI = convertToVersion(serverVersion);

                    // Admin clients need an exact major.minor match; other clients accept any
                    // server at the same or a higher major.minor.
                    if (isAdmin)
                    {
                        return (clientNI == serverNI && clientNI != 0.00f && serverNI != 0.00f);
                    }
                    else
                    {
                        return (clientNI <= serverNI && clientNI != 0.00f && serverNI != 0.00f);
                    }
                }
            }
            return false;
        }
		#region converttoversion

        private static float convertToVersion(string buildId)
        {
            float result = 0.00f;
            string[] vers = buildId.Split(new[] { "." }, StringSplitOptions.None);

            if (vers.Length > 2)
            {
                // this is a <MAJOR>.<MINOR>.<RELEASE>.<version>.<build> version number - we need to strip off the <version> and <build>
                result = float.Parse(vers[0]) + float.Parse(vers[1])/100.0f;
            }
            return result;
        }

        #endregion converttoversion
    }
}
