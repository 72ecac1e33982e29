/*
 * Holds the settings for a secure socket connection on top of fSocketConfig: key store, trust
 * store, their passwords, key alias, private key password, enabled and configured cipher lists,
 * random algorithm and provider, CRL settings, provider name and PKCS11 settings. writeExternal
 * writes the base fields, then a flag byte, a fixed run of strings, two counted cipher lists, and
 * finally the optional strings the flag byte marks. Three readers match three stream layouts.
 * readExternal reads the full layout, readOldExternal reads one without the provider and PKCS11
 * strings, and readOrigExternal reads one with a boolean in place of the flag byte and no optional
 * strings. Each reader first calls the matching base reader, so the base fields always come first
 * in the stream.
 */
using System;
using com.lanritro.foundation.io;
namespace com.lanritro.foundation.drivers.configuration
{
	public class fSSLConfig:fSocketConfig, fBaseSSLConfig
	{
		virtual public string getAlias()
		{
			return myAlias;
		}
		virtual public string getPrivateKeyPassword()
		{
			return myPrivatePassword;
		}
		virtual public bool getCertRequired()
		{
			return myClientCertRequired;
		}
		virtual public void setCertRequired(bool required)
		{
			myClientCertRequired = required;
		}
		virtual public string getProvider()
		{
			return myProvider;
		}
		virtual public void setProvider(string provider)
		{
			myProvider = provider;
		}
		virtual public void setPKCS11ConfigFile(string location)
		{
			myPKCS11Location = location;
		}
		virtual public string getPKCS11ConfigFile()
		{
			return myPKCS11Location;
		}
		virtual public void setPKCS11NSSName(string name)
		{
			myPKCS11NSSName = name;
		}
		virtual public string getPKCS11NSSName()
		{
			return myPKCS11NSSName;
		}
		virtual public string getKeyStore()
		{
			return myKeyStore;
		}
		virtual public string getKeyStorePassword()
		{
			return myKeyStorePassword;
		}
		virtual public string getTrustStore()
		{
			return myTruststore;
		}
		virtual public string getTrustStorePassword()
		{
			return myTruststorePassword;
		}
		virtual public void setEnabledCiphers(string[] ciphers)
		{
			myCiphers = ciphers;
		}
		virtual public string[] getEnabledCiphers()
		{
			return myCiphers;
		}
		virtual public void setConfigredCiphers(string[] ciphers)
		{
			myConfiguredCiphers = ciphers;
		}
		virtual public string[] getConfiguredCiphers()
		{
			return myConfiguredCiphers;
		}
		virtual public string getRandomAlgorithm()
		{
			return myRandomAlgoritm;
		}
		virtual public string getRandomProvider()
		{
			return myRandomProvider;
		}
		virtual public string getCRL()
		{
			return myCRL;
		}
		virtual public void setCRL(string myCRL)
		{
			this.myCRL = myCRL;
		}
		virtual public string getCRLClassName()
		{
			return myCRLClassName;
		}
		virtual public void setCRLClassName(string myCRLClassName)
		{
			this.myCRLClassName = myCRLClassName;
		}
		protected internal string myPrivatePassword;
		/// <summary>
		/// Starts as an empty string rather than null, so writeExternal has a value to write even
		/// when no alias is set.
		/// </summary>
		protected internal string myAlias = "";
		/// <summary>
		/// Client certificates are required unless setCertRequired or a reader turns this off.
		/// </summary>
		protected internal bool myClientCertRequired = true;
		/// <summary>
		/// The store paths and passwords default to the environment variables CKeyStore,
		/// CKeyStorePasswd, CAKeyStore and CAKeyStorePasswd, read when the object is built; a
		/// variable that is not set leaves null.
		/// </summary>
		protected internal string myKeyStore = System.Environment.GetEnvironmentVariable("CKeyStore");
		protected internal string myKeyStorePassword = System.Environment.GetEnvironmentVariable("CKeyStorePasswd");
		protected internal string myTruststore = System.Environment.GetEnvironmentVariable("CAKeyStore");
		protected internal string myTruststorePassword = System.Environment.GetEnvironmentVariable("CAKeyStorePasswd");
		/// <summary>
		/// A null array is written as a count of 0, the same as an empty array.
		/// </summary>
		protected internal string[] myCiphers;
		protected internal string[] myConfiguredCiphers;
		protected internal string myRandomAlgoritm;
		protected internal string myRandomProvider;
		protected internal string myCRL;
		protected internal string myCRLClassName;
		protected internal string myProvider;
		protected internal string myPKCS11Location;
		protected internal string myPKCS11NSSName;
		
		/// <summary>
		/// Used by fStreamHelper.read, which then fills the fields through one of the read methods.
		/// </summary>
		public fSSLConfig()
		{
		}
		
		/// <summary>
		/// Same as the four-argument constructor with autostart set to true.
		/// </summary>
		public fSSLConfig(string name, string adapter, int port):this(name, adapter, port, true)
		{
		}
		
		/// <summary>
		/// Passes the protocol name "nsps" to the base config in place of a caller-chosen type.
		/// </summary>
		public fSSLConfig(string name, string adapter, int port, bool autostart):base(name, "nsps", adapter, port, autostart)
		{
		}
		
		public virtual void  setPrivateKeyPassword(string password)
		{
			myPrivatePassword = password;
		}
		
		public virtual void  setAlias(string alias)
		{
			myAlias = alias;
		}

		public virtual void  setKeyStore(string keyStore)
		{
			myKeyStore = keyStore;
		}
		
		public virtual void  setKeyStorePassword(string keyStorePassword)
		{
			myKeyStorePassword = keyStorePassword;
		}
		
		public virtual void  setTrustStore(string trustStore)
		{
			myTruststore = trustStore;
		}
		
		public virtual void  setTrustStorePassword(string trustStorePassword)
		{
			myTruststorePassword = trustStorePassword;
		}
		
		
		public virtual void  setRandomAlgorithm(string alg)
		{
			myRandomAlgoritm = alg;
		}
		
		
		public virtual void  setRandomProvider(string prov)
		{
			myRandomProvider = prov;
		}
		
		public override void  writeExternal(fEventOutputStream eos)
		{
			base.writeExternal(eos);
			
			// Each optional setting has its own bit, and the readers test the same bits. Example:
			// client cert required and a provider set, nothing else, gives 1 + 8 = 9.
			byte b = 0;
			if (myClientCertRequired)
				b += 1;
			
			if (myCRL != null)
				b += 2;
			
			if (myCRLClassName != null)
				b += 4;
			
			if (myProvider != null)
				b += 8;
			
			// The PKCS11 bits are set only for non-empty strings, so an empty location or name
			// reads back as null.
			if (myPKCS11Location != null && myPKCS11Location.Length > 0)
				b += 16;
			
			if (myPKCS11NSSName != null && myPKCS11NSSName.Length > 0)
				b += 32;
			
			eos.writeByte(b);
			// Readers take these eight strings back in exactly this order, so a new field must go
			// at the same place in writer and readers.
			eos.writeString(myKeyStore);
			eos.writeString(myKeyStorePassword);
			eos.writeString(myAlias);
			eos.writeString(myTruststore);
			eos.writeString(myTruststorePassword);
			eos.writeString(myPrivatePassword);
			eos.writeString(myRandomAlgoritm);
			eos.writeString(myRandomProvider);
			
			// Each cipher list is an int count followed by that many strings.
			if (myCiphers != null)
			{
				eos.writeInt(myCiphers.Length);
				for (int i = 0; i < myCiphers.Length; i++)
				{
					eos.writeString(myCiphers[i]);
				}
			}
			else
			{
				eos.writeInt(0);
			}

            if (myConfiguredCiphers != null)
			{
				eos.writeInt(myConfiguredCiphers.Length);
				for (int i = 0; i < myConfiguredCiphers.Length; i++)
				{
                    eos.writeString(myConfiguredCiphers[i]);
				}
			}
			else
			{
				eos.writeInt(0);
			}
			
			// The optional strings follow in the same order as their flag bits, and only where the
			// bit is set, so the reader knows which ones are present.
			if (myCRL != null)
				eos.writeString(myCRL);
			
			if (myCRLClassName != null)
				eos.writeString(myCRLClassName);
			
			if (myProvider != null)
				eos.writeString(myProvider);
			
			if (myPKCS11Location != null && myPKCS11Location.Length > 0)
				eos.writeString(myPKCS11Location);
			
			if (myPKCS11NSSName != null && myPKCS11NSSName.Length > 0)
				eos.writeString(myPKCS11NSSName);
		}
		
		public override void  readExternal(fEventInputStream eis)
		{
			base.readExternal(eis);

			// Only bit 1 is applied here; the other bits are tested after the cipher lists, where
			// their strings sit in the stream.
			byte b = eis.readByte();
			if ((b & 1) > 0)
				myClientCertRequired = true;
			else
				myClientCertRequired = false;
			
			myKeyStore = eis.readString();
			myKeyStorePassword = eis.readString();
			myAlias = eis.readString();
			myTruststore = eis.readString();
			myTruststorePassword = eis.readString();
			myPrivatePassword = eis.readString();
			myRandomAlgoritm = eis.readString();
			myRandomProvider = eis.readString();
			
			// make sure empty passwords are treated like null passwords
			if (myKeyStorePassword.Length == 0) myKeyStorePassword = null;
			if (myTruststorePassword.Length == 0) myTruststorePassword = null;
			if (myPrivatePassword.Length == 0) myPrivatePassword = null;
			
			// A count of 0 creates no array, so the field keeps whatever value it already had.
			int iLen = eis.readInt();
			
			if (iLen != 0)
				myCiphers = new string[iLen];
			
			for (int i = 0; i < iLen; i++)
			{
				myCiphers[i] = eis.readString();
			}

			iLen = eis.readInt();
			
			if (iLen != 0)
				myConfiguredCiphers = new string[iLen];
			
			for (int i = 0; i < iLen; i++)
			{
				myConfiguredCiphers[i] = eis.readString();
			}
			
			// Bits 2 to 32 say which trailing strings were written, in the same order
			// writeExternal used.
			if ((b & 2) > 0)
				myCRL = eis.readString();
			
			if ((b & 4) > 0)
				myCRLClassName = eis.readString();
			
			if ((b & 8) > 0)
				myProvider = eis.readString();
			
			if ((b & 16) > 0)
				myPKCS11Location = eis.readString();
			
			if ((b & 32) > 0)
				myPKCS11NSSName = eis.readString();
		}
		
		/// <summary>
		/// Reads the same layout as readExternal up to the CRL strings, and only bits 1, 2 and 4
		/// are acted on. No provider or PKCS11 strings are read.
		/// </summary>
		public override void  readOldExternal(fEventInputStream eis)
		{
			base.readOldExternal(eis);

			byte b = eis.readByte();
			if ((b & 1) > 0)
				myClientCertRequired = true;
			else
				myClientCertRequired = false;
			
			myKeyStore = eis.readString();
			myKeyStorePassword = eis.readString();
			myAlias = eis.readString();
			myTruststore = eis.readString();
			myTruststorePassword = eis.readString();
			myPrivatePassword = eis.readString();
			myRandomAlgoritm = eis.readString();
			myRandomProvider = eis.readString();
			
			// make sure empty passwords are treated like null passwords
			if (myKeyStorePassword.Length == 0) myKeyStorePassword = null;
			if (myTruststorePassword.Length == 0) myTruststorePassword = null;
			if (myPrivatePassword.Length == 0) myPrivatePassword = null;
			
			int iLen = eis.readInt();
			
			if (iLen != 0)
				myCiphers = new string[iLen];
			
			for (int i = 0; i < iLen; i++)
			{
				myCiphers[i] = eis.readString();
			}

			iLen = eis.readInt();
			
			if (iLen != 0)
				myConfiguredCiphers = new string[iLen];
			
			for (int i = 0; i < iLen; i++)
			{
				myConfiguredCiphers[i] = eis.readString();
			}
			
			if ((b & 2) > 0)
				myCRL = eis.readString();
			
			if ((b & 4) > 0)
				myCRLClassName = eis.readString();			
		}
		
		/// <summary>
		/// Reads the earliest layout: client-cert-required is a plain boolean rather than a flag
		/// byte, and nothing follows the two cipher lists.
		/// </summary>
		public override void  readOrigExternal(fEventInputStream eis)
		{
			base.readOrigExternal(eis);
			myClientCertRequired = eis.readBoolean();
			myKeyStore = eis.readString();
			myKeyStorePassword = eis.readString();
			myAlias = eis.readString();
			myTruststore = eis.readString();
			myTruststorePassword = eis.readString();
			myPrivatePassword = eis.readString();
			myRandomAlgoritm = eis.readString();
			myRandomProvider = eis.readString();
			
			// make sure empty passwords are treated like null passwords
			if (myKeyStorePassword.Length == 0) myKeyStorePassword = null;
			if (myTruststorePassword.Length == 0) myTruststorePassword = null;
			if (myPrivatePassword.Length == 0) myPrivatePassword = null;
			
			int iLen = eis.readInt();
			
			if (iLen != 0)
				myCiphers = new string[iLen];
			
			for (int i = 0; i < iLen; i++)
			{
				myCiphers[i] = eis.readString();
			}

			iLen = eis.readInt();
			
			if (iLen != 0)
				myConfiguredCiphers = new string[iLen];
			
			for (int i = 0; i < iLen; i++)
			{
				myConfiguredCiphers[i] = eis.readString();
			}
		}
		
	} //end of class
}
