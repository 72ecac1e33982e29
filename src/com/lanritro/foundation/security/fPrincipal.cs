/*
 * Carries a principal name, lower-cased unless it holds a forwarded marker, with its UTF-8 bytes
 * and a cached hash code. writeExternal sends the bytes, then the hash. readExternal reads them
 * back in that order and unwraps forwarded names.
 */
using System;
using System.Text;
using System.Globalization;
using com.lanritro.foundation.io;
using com.lanritro.foundation.fbase;

namespace com.lanritro.foundation.security
{
    public class fPrincipal : fBaseTransportObject
    {
        /// <summary>
        /// When null, lower-casing falls back to the current culture's rules.
        /// </summary>
        public static CultureInfo DefaultCulture = CultureInfo.InvariantCulture;

		private String m_Name;
		private byte[] m_NameBytes;
        private int myHashCode;

		public fPrincipal(String name) 
		{
            try
            {
                // Forwarded names keep their case because their Base64 part is case-sensitive.
                if (name.IndexOf("forwarded:") == -1)
                {
                    if (DefaultCulture == null)
                    {
                        m_Name = name.ToLower();
                    }
                    else
                    {
                        m_Name = name.ToLower(DefaultCulture);
                    }
                }
                else
                {
                    m_Name = name;
                }
                // The hash comes from the stored, lower-cased name, so "Bob" and "bob" hash alike.
                myHashCode = m_Name.GetHashCode();
                UTF8Encoding encoding = new UTF8Encoding();
                m_NameBytes = encoding.GetBytes(m_Name);
            }
            catch (Exception e)
            {
                fLogger.println(fLogger.sFailure, e.Message);
            }
		}


        public fPrincipal()
        {
            m_Name = "anonymous";
            myHashCode = m_Name.GetHashCode();
        }

		public String getName()
		{
		    return m_Name;
		}

        public int hashCode()
        {
            return myHashCode;
        }

	    /// <summary>
	    /// Reset the hashcode to another value, this will effectively
	    /// change the store identifier.. used for cluster failover
	    /// where the name of the datastream is reverted to the
	    /// source node
	    /// </summary>
	    /// <param name="code"></param>
	    public void setHashCode(int code)
	    {
	        myHashCode = code;
	    }


        public override String ToString()
        {
            return m_Name;
        }

        public bool equals(Object another)
        {
            if (another is fPrincipal)
            {
                fPrincipal p = (fPrincipal)another;
                // Compares names only, so two principals stay equal even after setHashCode gives
                // them different hashes.
                return m_Name.Equals(p.m_Name);
            }
            return false;
        }


        public override void readExternal(fEventInputStream ois)
        {
            m_NameBytes = ois.readByteArray();
            UTF8Encoding encoding = new UTF8Encoding();
            m_Name = encoding.GetString(m_NameBytes,0,m_NameBytes.Length);
            if (m_Name.IndexOf("forwarded:") != -1)
            {
                // For "forwarded:X@node" the token is X, which is Base64-decoded into the name,
                // while m_NameBytes keep the undecoded text.
                string token = m_Name.Substring("forwarded:".Length);
                token = token.Substring(0, token.IndexOf("@"));
                byte[] buffer = com.lanritro.foundation.fbase.Base64.decode(token);
                m_Name = encoding.GetString(buffer,0,buffer.Length);
            }
            // Read from the stream rather than recomputed, so a value set by setHashCode survives
            // transport.
            myHashCode = ois.readInt();
        }


        public override void writeExternal(fEventOutputStream oos)
        {
            oos.writeByteArray(m_NameBytes);
            oos.writeInt(myHashCode);
        }

        public int getSize()
        {
            // The name bytes plus two four-byte fields, one of them the hash int written after the
            // bytes.
            return 4 + m_NameBytes.Length + 4;
        }
    }
}
