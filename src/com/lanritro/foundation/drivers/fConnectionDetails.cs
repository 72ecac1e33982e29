/*
 * Holds one connection endpoint: a protocol type, host, port, file path, a weight and the connect,
 * multiplex and inter-realm flags. An instance is built from parts, from a URL string through
 * parseUrl, or from a stream through readExternal. writeExternal and readExternal use the same
 * field order and flag bits. The weight comes from sConnectionWeights, indexed by the protocol
 * type, and the comparison methods compare instances by weight alone.
 */
using System.Text.RegularExpressions;
using System;
using com.lanritro.foundation.fbase;
using com.lanritro.foundation.io;

namespace com.lanritro.foundation.drivers
{
public class fConnectionDetails : fBaseObject, fExternalable {
    /** The size of IO buffers to use */
    public static int sBufferSize = 100;

    /// <summary>
    /// These constants are indexes into both sProtocolStrings and sConnectionWeights, so all three
    /// must keep the same order; s_ProtocolEnd equals the number of protocols.
    /// </summary>
    public const int s_nsp = 0;
    public const int s_nhp = 1;
    public const int s_nsps = 2;
    public const int s_nhps = 3;
    public const int s_nrsp = 4;
    public const int s_nrsps = 5;
    public const int s_loop = 6;
    public const int s_amqp = 7;
    public const int s_raw = 8;
    public const int s_commet = 9;
    public const int s_lp = 10;
    public const int s_mqtt = 11;
    public const int s_shm = 12;
    public const int s_ProtocolEnd = 13;

    /// <summary>
    /// getProtocolType returns a position in this array, so an entry's position is its protocol
    /// constant; all entries are lowercase.
    /// </summary>
    internal static String[] sProtocolStrings =
        new String[] {
            "nsp",
            "nhp",
            "nsps",
            "nhps",
            "nrsp",
            "nrsps",
            "loop",
            "amqp",
            "raw",
            "commet",
            "lp",
            "mqtt",
            "shm"};

    /// <summary>
    /// One weight per protocol constant, 13 entries. Through compare, an instance with a lower
    /// weight tests as lessThan one with a higher weight.
    /// </summary>
    protected static int[] sConnectionWeights =
        new int[] { 100, 200, 20, 80, 10, 12, 1000, 1010, 1020, 1040, 1042, 10000, 10000 };

    public static bool sEnableConnectionDebug = false;
    public static bool sEnableReverseDNSLookups = true;

    /// <summary>
    /// Set by a trailing "c" on the URL scheme in parseUrl, or by bit 2 of the flags byte in
    /// readExternal.
    /// </summary>
    private bool connect = false;
    private bool interRealmComms = false;
    private bool multiplex = false;
    private String myFile;
    private String myHost;
    private int myPort;

    private int myType;
    private int myWeight;
    private String myVirtualName;

    public fConnectionDetails() {
    }

    /// <summary>
    /// parseUrl must run first, because it sets myType before the weight lookup; an unknown scheme
    /// throws before the weight is read.
    /// </summary>
    public fConnectionDetails(String url) {
        parseUrl(url);
        myWeight = sConnectionWeights[myType];
    }

    /// <summary>
    /// type must be from 0 to 12, or the weight lookup throws IndexOutOfRangeException. A null file
    /// is stored as an empty string.
    /// </summary>
    public fConnectionDetails(int type, String host, int port, String file) {
        myType = type;
        myHost = host;
        myPort = port;
        if (file != null)
        {
            myFile = file;
        }
        else
        {
            myFile = "";
        }
        myWeight = sConnectionWeights[type];
        connect = false;
    }

    /// <summary>
    /// The order type, port, weight, host, file, flags must match readExternal. The flag bits are
    /// multiplex 1, connect 2 and inter-realm 4; for example, connect with inter-realm writes 6.
    /// </summary>
    public void writeExternal(fEventOutputStream eos) {
        eos.writeInt(myType);
        eos.writeInt(myPort);
        eos.writeInt(myWeight);
        eos.writeString(myHost);
        eos.writeString(myFile);
        byte flags = 0;
        
        if(multiplex) {
            flags = 1;
        }
        if(connect) {
            flags += 2;
        }
        if(interRealmComms) {
            flags += 4;
        }
        eos.writeByte(flags);
    }

    /// <summary>
    /// A null file read from the stream is normalised to an empty string, as in the part-wise
    /// constructor.
    /// </summary>
    public void readExternal(fEventInputStream eis) {

        myType = eis.readInt();
        myPort = eis.readInt();
        myWeight = eis.readInt();
        myHost = eis.readString();
        myFile = eis.readString();

        if(myFile == null)
        {
            myFile = "";
        }

        byte flags = eis.readByte();
        multiplex = ((flags & 1) == 0) ? false : true;
        connect = ((flags & 2) ==0) ? false : true;
        interRealmComms  = ((flags & 4) ==0) ? false : true;
    }

    public int getType() {
        return myType;
    }

    public String getHost() {
        return myHost;
    }

    public int getPort() {
        return myPort;
    }

    public String getFile() {
        return myFile;
    }

    public int getWeight() {
        return myWeight;
    }

    public bool useConnect() {
        return connect;
    }

    public bool getAllowForInterRealm() {
        return interRealmComms;
    }

    public void setAllowForInterRealm(bool flag)
    {
        interRealmComms = flag;
    }

    public override String ToString() {
        String s = getProtocolString(myType);
        if(connect) s = s+"c";
        String portString = ":"+myPort+"/";
        if(myType==s_shm) portString="";

        if (myFile != null) {
            return s	+ "://" + myHost + portString + myFile;
        } else {
            return s	+ "://" + myHost + portString;
        }
    }

    public static String getProtocolString(int type) {
        return sProtocolStrings[type];
    }

    private void setMultiplex(bool doMultiplex) {
        multiplex = doMultiplex;
    }

    /// <summary>
    /// The comparison is case-sensitive against lowercase entries, so callers must lowercase the
    /// protocol first, as parseUrl does. Throws when nothing matches.
    /// </summary>
    public static int getProtocolType(String protocol) {
        for (int i = 0; i < sProtocolStrings.Length; i++)
        {
            if (sProtocolStrings[i].ToLower().Equals(protocol))
            {
                return i;
            }
        }
        throw new System.Exception("Unknown protocol");
    }

    public String getVirtualName() {
        return myVirtualName;
    }

    public void setVirtualName(String virtualName) {
        myVirtualName = virtualName;
    }

    /** Parse URL method */
    private void parseUrl(String aURL) {
        int pos = aURL.IndexOf("://");
        if (pos == -1) {
            throw new System.Exception("No protocol supplied");
        }
        String proto = aURL.Substring(0, pos).ToLower();

        // Any protocol other than shm that contains an m or a c passes this check, but only a
        // trailing c is stripped off and sets connect. The multiplex flag is never set here. Because tmp is
        // always less than Length, everything from the last c onwards is cut.
        if (!proto.Equals("shm") && (proto.LastIndexOf("m") != -1 || proto.LastIndexOf("c") != -1)) {
            if (proto.EndsWith("c")) {
                connect = true;
                int tmp = proto.LastIndexOf("c");
                if (tmp == proto.Length) {
                    proto = proto.Substring(0, tmp) + proto.Substring(tmp + 1);
                } else {
                    proto = proto.Substring(0, tmp);
                }
            }
        } else {
            connect = false;
        }
        myType = getProtocolType(proto);
        String remainder = aURL.Substring(pos + 3);
        if (myType == s_shm) {
            try
            {
                myHost = parseSHMPath(remainder);
            } catch (System.Exception)
            {
                throw;
            }
        } else {
            // The last colon separates host from port, so any earlier colons stay in the host.
            pos = remainder.LastIndexOf(":");
            if (pos != -1) {
                myHost = remainder.Substring(0, pos);
                remainder = remainder.Substring(pos + 1);
                // The slash after the port is dropped, so "h:9000/a" gives the file "a" with no
                // leading slash.
                pos = remainder.IndexOf("/");
                String thePort = "";
                if (pos == -1) {
                    thePort = remainder;
                    remainder = "";
                } else {
                    thePort = remainder.Substring(0, pos);
                    if (pos == remainder.Length) {
                        remainder = "";
                    } else {
                        remainder = remainder.Substring(pos + 1);
                    }
                }

                // "h:/x" throws here; a port that is not numeric throws from Int32.Parse.
                if (thePort.Equals("")) {
                    throw new System.Exception("Invalid port");
                }

                myPort = System.Int32.Parse(thePort);

                if (remainder.Length > 0) {
                    myFile = remainder;
                }


            } else {
                // Only these four protocols get a default port; the others keep myPort at 0.
                switch (myType) {
                    case s_nsp:
                        myPort = 9000;
                        break;
                    case s_nhp:
                        myPort = 80;
                        break;
                    case s_nsps:
                        myPort = 9443;
                        break;
                    case s_nhps:
                        myPort = 443;
                        break;
                }
                pos = remainder.IndexOf("/");
                if (pos == -1) {
                    myHost = remainder;
                } else {
                    myHost = remainder.Substring(0, pos);
                    if (pos < remainder.Length) {
                        myFile = remainder.Substring(pos);
                    }
                }

            }
        }

        if (myFile != null) {
            // A bare "/" counts as no file.
            if (myFile.ToLower().Equals("/")) {
                myFile = "";
            }
            if (myFile.Length > 0) {
                // Options after "?" are split on "&" and then on "=". Keys are trimmed and matched
                // case-insensitively: "inter=true" sets inter-realm, "virtualrealm=name" sets the
                // virtual name, and any other key is ignored. The query is cut off the stored
                // file.
                int vPos = myFile.IndexOf("?");
                if (vPos != -1) {
                    String subList = myFile.Substring(vPos + 1);
                    myFile = myFile.Substring(0, vPos);
                    String[] fields = subList.Split("&".ToCharArray());
                    for (int i = 0; i < fields.Length; i++) {
                        String[] vField = fields[i].Split("=".ToCharArray());
                        if (vField[0].Trim().ToLower().Equals("inter")) {
                            if (vField[1].Trim().ToLower().Equals("true")) {
                                interRealmComms = true;
                            }
                        } else if (vField[0].Trim().ToLower().Equals("virtualrealm")) {
                            myVirtualName = vField[1].Trim();
                        }
                    }
                }
            }
        }

        // Only shm may have an empty host.
        if (myType != s_shm && myHost.Length == 0) {
            throw new System.Exception("Invalid host name");
        }
        // nsp, nsps and nhp reject the connect suffix. For shm, myFile is still null at this
        // point, so the parsed path moves from the host to the file and the host becomes empty.
        switch (myType)
        {
            case s_nsp:
                if (multiplex) {
                    throw new System.Exception("Multiplex option not valid on nsp");
                }
                if (connect) {
                    throw new System.Exception("Connect option not valid on nsp");
                }
                break;
            case s_nhp:
                if (connect) {
                    throw new System.Exception("Multiplex option not valid on nhp");
                }
                break;
            case s_nsps:
                if (multiplex) {
                    throw new System.Exception("Multiplex option not valid on nsps");
                }
                if (connect) {
                    throw new System.Exception("Connect option not valid on nsps");
                }
                break;
            case s_shm:
                if (myFile == null) {
                    myFile = myHost;
                    myHost = "";
                }
                break;
            case s_nhps: break;
                
        }
    }

    public String parseSHMPath(String path) {
        // Absolute paths and drive-letter paths are returned unchanged. Other paths without a
        // colon have their first segment dropped, and the rest are joined with slashes. For
        // example, "a/b/c" becomes "/b/c".
        if (path.StartsWith("/")) {
            return path;
        }
        if (!path.Contains(":")) {
            String[] bits = path.Split(new char[] { '/' });
            String Path = "/";
            for (int i = 1; i < bits.Length; i++) {
                if (i > 1) Path += "/";
                Path += bits[i];
            }
            return Path;
        } else {
            // \G anchors the match at index 0, so the path must start with a drive letter and a
            // colon, as in "C:/data". Any other path that contains a colon ends at the
            // ArgumentException.
            Regex winPath = new Regex(@"\G[a-zA-Z]:.*");
            if (winPath.IsMatch(path, 0)) {
                return path;
            }
        }
        throw new System.ArgumentException("Invalid path : "+path);
    }

    /// <summary>
    /// Compares only the weight, not host, port or type.
    /// </summary>
    public bool equals(long aLong) {
        return myWeight == aLong;
    }

    public bool lessThan(long aLong) {
        return myWeight < aLong;
    }

    public bool lessThan(Object item) {
        return compare(item) > 0;
    }

    public bool equals(Object item) {
        return compare(item) == 0;
    }

    /// <summary>
    /// Returns the other weight minus this weight. For example, this 100 and other 200 give 100, so
    /// lessThan(other) is true. A boxed int is compared the same way, and any other object returns
    /// 1, so lessThan is true and equals is false.
    /// </summary>
    private int compare(Object item) {
        if (item is fConnectionDetails) {
            fConnectionDetails fconItem = (fConnectionDetails) item;
            return (fconItem.myWeight - myWeight);
        }

        if (item is int) {
            int myint = (int) item;
            return (myint - myWeight);
        }

        return 1;
    }

    /// <summary>
    /// Counts 4 bytes each for type, port and weight, plus a 4-byte length prefix and the character
    /// count for host and for file. For example, host "h" and an empty file give 4+4+4+5+4 = 21.
    /// </summary>
    public int getSize() {
        int retVal = 4; // int type;
        retVal += 4; // int myPort
        retVal += 4;
        retVal += 4 + myHost.Length; // string myHost
        retVal += 4; // String file length
        if(myFile != null) {
            retVal += myFile.Length;
        }
        return retVal;
    }

    public bool useMultplex() {
        return multiplex;
    }
}

}
