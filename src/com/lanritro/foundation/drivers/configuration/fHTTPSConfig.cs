using System;
using com.lanritro.foundation.io;
namespace com.lanritro.foundation.drivers.configuration
{
	/// <summary>
	/// Holds the HTTPS driver settings on top of the HTTP ones: key and trust stores, passwords,
	/// cipher lists, random source, CRL and PKCS11 settings. The four store fields start from
	/// process environment variables, so they are null when those variables are unset.
	/// </summary>
	public class fHTTPSConfig : fHTTPConfig, fBaseSSLConfig
	{

			/// <summary>
			/// Field myPrivatePassword
			/// </summary>
			protected internal string myPrivatePassword;
			/// <summary>
			/// Field myEnabledCiphers
			/// </summary>
			protected internal string[] myEnabledCiphers;
			/// <summary>
			/// Field myConfiguredCiphers
			/// </summary>
			protected internal string[] myConfiguredCiphers;
			/// <summary>
			/// Field myRandomAlgoritm
			/// </summary>
			protected internal string myRandomAlgoritm;
			/// <summary>
			/// Field myRandomProvider
			/// </summary>
			protected internal string myRandomProvider;

			/// <summary>
			/// Field myClientCertRequired
			/// </summary>
			protected internal bool myClientCertRequired = true;
			/// <summary>
			/// Field myKeyStore
			/// </summary>
			protected internal string myKeyStore = Environment.GetEnvironmentVariable("CKeyStore");
			/// <summary>
			/// Field myKeyStorePassword
			/// </summary>
			protected internal string myKeyStorePassword = Environment.GetEnvironmentVariable("CKeyStorePasswd");
			/// <summary>
			/// Field myTruststore
			/// </summary>
			protected internal string myTruststore = Environment.GetEnvironmentVariable("CAKeyStore");
			/// <summary>
			/// Field myTruststorePassword
			/// </summary>
			protected internal string myTruststorePassword = Environment.GetEnvironmentVariable("CAKeyStorePasswd");

			/// <summary>
			/// Field myCRL
			/// </summary>
			protected internal string myCRL;

			protected internal string myCRLClassName;

			protected internal string myProvider;

			protected internal string myPKCS11Location;

			protected internal string myPKCS11NSSName;

			/// <summary>
			/// Constructs a new HTTPSConfig object
			/// </summary>
			public fHTTPSConfig()
			{
			}

			/// <summary>
			/// Constructs an HTTPS configuration object
			/// </summary>
			/// <param name="name">configuration name</param>
			/// <param name="adapter">the adapter the driver is listening on</param>
			/// <param name="port">the port the driver is listening on</param>
			public fHTTPSConfig(System.String name, System.String adapter, int port)
				: this(name, adapter, port, true)
			{

			}

			/// <summary>
			/// Constructs an HTTPS configuration object
			/// </summary>
			/// <param name="name">configuration name</param>
			/// <param name="adapter">the adapter the driver is listening on</param>
			/// <param name="port">the port the driver is listening on</param>
			/// <param name="autostart">whether to start automatically</param>
			public fHTTPSConfig(System.String name, System.String adapter, int port, bool autostart)
				: base(name, "nhps", adapter, port, autostart)
			{

			}

			/// <summary>
			/// Retrieves the private key password
			/// </summary>
			/// <returns>the private key password</returns>
			public virtual System.String getPrivateKeyPassword()
			{
				return this.myPrivatePassword;
			}

			///<summary>
			///Sets the private key password
			///</summary>
			///<param name="password">the key password</param>
			public virtual void setPrivateKeyPassword(System.String password)
			{
				this.myPrivatePassword = password;
			}

			/// <summary>
			///Retrieves the alias of the key that will be used
			/// </summary>
			/// <returns>the alias</returns>
			public virtual System.String getAlias()
			{
				return myAlias;
			}

			/// <summary>
			///Set the alias of the key that will be used
			/// </summary>
			/// <param name="alias">the alias</param>
			public virtual void setAlias(System.String alias)
			{
				myAlias = alias;
			}

			/// <summary>
			/// Retrieves the fully qualified security provider class name
			/// </summary>
			/// <returns>the provider name</returns>
			public virtual System.String getProvider()
			{
				return myProvider;
			}

			/// <summary>
			/// Sets the fully qualified security provider class name
			/// </summary>
			/// <param name="provider">provider class</param>
			public virtual void setProvider(System.String provider)
			{
				myProvider = provider;
			}

			/// <summary>
			/// Sets the file to load the PKCS11 config information from
			/// </summary>
			/// <param name="location">the file to load from</param>
			public virtual void setPKCS11ConfigFile(System.String location)
			{
				this.myPKCS11Location = location;
			}

			/// <summary>
			/// Retrieves the file used to loaded the PKCS11 config information
			/// </summary>
			/// <returns>the file</returns>
			public virtual System.String getPKCS11ConfigFile()
			{
				return this.myPKCS11Location;
			}

			/// <summary>
			///Sets the pkcs11 nss name
			/// </summary>
			/// <param name="name">the name</param>
			public virtual void setPKCS11NSSName(System.String name)
			{
				this.myPKCS11NSSName = name;
			}

			/// <summary>
			/// Retrieves the pkcs11 nss name
			/// </summary>
			/// <returns>the name</returns>
			public virtual System.String getPKCS11NSSName()
			{
				return this.myPKCS11NSSName;
			}

			/// <summary>
			/// Determine whether a valid certificate is required from the client
			/// </summary>
			/// <returns>true if required</returns>
			public virtual bool getCertRequired()
			{
				return myClientCertRequired;
			}

			/// <summary>
			/// Sets whether a valid certificate is required from the client
			/// </summary>
			/// <param name="required">true if required</param>
			public virtual void setCertRequired(bool required)
			{
				this.myClientCertRequired = required;
			}

			/// <summary>
			/// Retrieves the key store location
			/// </summary>
			/// <returns>the key store location</returns>
			public virtual System.String getKeyStore()
			{
				return myKeyStore;
			}

			/// <summary>
			/// Sets the key store location
			/// </summary>
			/// <param name="keyStore">key store location</param>
			public virtual void setKeyStore(System.String keyStore)
			{
				myKeyStore = keyStore;
			}

			/// <summary>
			/// Retrieve the key store password
			/// </summary>
			/// <returns>the password</returns>
			public virtual System.String getKeyStorePassword()
			{
				return myKeyStorePassword;
			}

			/// <summary>
			/// Sets the key store password
			/// </summary>
			/// <param name="keyStorePassword">the password</param>
			public virtual void setKeyStorePassword(System.String keyStorePassword)
			{
				myKeyStorePassword = keyStorePassword;
			}

			/// <summary>
			/// Retrieves the trust store location
			/// </summary>
			/// <returns>the trust  store location</returns>
			public virtual System.String getTrustStore()
			{
				return myTruststore;
			}

			/// <summary>
			/// Sets the trust  store location
			/// </summary>
			/// <param name="trustStore">the store location</param>
			public virtual void setTrustStore(System.String trustStore)
			{
				myTruststore = trustStore;
			}

			/// <summary>
			/// Retrieves the trust store password
			/// </summary>
			/// <returns>the password</returns>
			public virtual System.String getTrustStorePassword()
			{
				return myTruststorePassword;
			}

			/// <summary>
			/// Sets the trust store password
			/// </summary>
			/// <param name="trustStorePassword">the password</param>
			public virtual void setTrustStorePassword(System.String trustStorePassword)
			{
				myTruststorePassword = trustStorePassword;
			}

			/// <summary>
			/// Sets the ciphers to enable on the SSL connections.
			/// </summary>
			/// <param name="ciphers">an array of cipher suite names</param>
			public virtual void setEnabledCiphers(System.String[] ciphers)
			{
				myEnabledCiphers = ciphers;
			}

			/// <summary>
			/// Retrieves the list of ciphers that are enabled
			/// </summary>
			/// <returns>the list</returns>
			public virtual string[] getEnabledCiphers()
			{
				return myEnabledCiphers;
			}

			///<summary>
			///Sets the ciphers configured on the server
			///</summary>
			///<param name="ciphers">the list</param>
			public virtual void setConfigredCiphers(System.String[] ciphers)
			{
				myConfiguredCiphers = ciphers;
			}

			/// <summary>
			/// Retrieves the ciphers configured on the server
			/// </summary>
			/// <returns>the list</returns>
			public virtual string[] getConfiguredCiphers()
			{
				return myConfiguredCiphers;
			}

			/// <summary>
			/// Returns the preferred random algorithm, otherwise returns null.
			/// </summary>
			/// <returns> the preferred random algorithm. </returns>
			public virtual string getRandomAlgorithm()
			{
				return myRandomAlgoritm;
			}

			/// <summary>
			/// Returns the preferred secure random number provider, otherwise returns null.
			/// </summary>
			/// <returns> the preferred secure random number provider. </returns>
			public virtual string getRandomProvider()
			{
				return myRandomProvider;
			}

			/// <summary>
			/// Sets the preferred random algorithm used on the connection
			/// </summary>
			/// <param name="alg">the preferred random algorithm</param>
			public virtual void setRandomAlgorithm(System.String alg)
			{
				myRandomAlgoritm = alg;
			}

			/// <summary>
			/// Sets the preferred secure random number provider on the connection
			/// </summary>
			/// <param name="prov">the preferred random number provider</param>
			public virtual void setRandomProvider(System.String prov)
			{
				myRandomProvider = prov;
			}

			/// <summary>
			///Returns the long form of the CRL to use
			/// </summary>
			/// <returns>the CRL</returns>
			public virtual System.String getCRL()
			{
				return myCRL;
			}

			/// <summary>
			///Sets the long form of the CRL to use
			/// </summary> 
			public virtual void setCRL(System.String myCRL)
			{
				this.myCRL = myCRL;
			}

			/// <summary>
			/// Retrieves the CRL class in use
			/// </summary>
			/// <returns>the class name</returns>
			public virtual string getCRLClassName()
			{
				return myCRLClassName;
			}

			/// <summary>
			/// Sets the CRL class name to use
			/// </summary>
			/// <param name="newCRLClassName">the CRL class name</param>
			public virtual void setCRLClassName(string newCRLClassName)
			{
				myCRLClassName = newCRLClassName;
			}

			/// <summary>
			/// Saves state to output stream
			/// </summary>
			/// <param name="eos">the stream to write to</param>
			public override void writeExternal(fEventOutputStream eos)
			{	
				base.writeExternal(eos);
				// Each bit records that an optional trailing field follows: 1 is client cert
				// required, 2 CRL, 4 CRL class, 8 provider, 16 PKCS11 file, 32 PKCS11 name. For
				// example, cert required plus a provider gives 1 + 8 = 9.
				byte flags = 0;
				if (this.myClientCertRequired)
				{
					flags += 1;
				}
				if (myCRL != null)
				{
					flags += 2;
				}
				if (myCRLClassName != null)
				{
					flags += 4;
				}
				if (myProvider != null)
				{
					flags += 8;
				}
				// The PKCS11 fields count as absent when empty as well as when null, so an empty
				// string is never written and reads back as null. The CRL, CRL class and provider
				// test null only.
				if (myPKCS11Location != null && myPKCS11Location.Length > 0)
				{
					flags += 16;
				}
				if (myPKCS11NSSName != null && myPKCS11NSSName.Length > 0)
				{
					flags += 32;
				}
				eos.writeByte(flags);

				// readExternal reads these eight strings back in exactly this order, so both sides
				// must change together.
				eos.writeString(myKeyStore);
				eos.writeString(myKeyStorePassword);
				eos.writeString(myAlias);
				eos.writeString(myTruststore);
				eos.writeString(myTruststorePassword);
				eos.writeString(myPrivatePassword);
				eos.writeString(myRandomAlgoritm);
				eos.writeString(myRandomProvider);

				// A null cipher array is written as a count of 0, so null and empty look the same
				// on the stream.
				if (myEnabledCiphers != null)
				{
					eos.writeInt(myEnabledCiphers.Length);
					for (int i = 0; i < myEnabledCiphers.Length; i++)
					{
						eos.writeString(myEnabledCiphers[i]);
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

				// The optional strings must come after the cipher lists and in the same order as
				// their flag bits, because the reader takes them in that order.
				if (myCRL != null)
				{
					eos.writeString(myCRL);
				}
				if (myCRLClassName != null)
				{
					eos.writeString(myCRLClassName);
				}
				if (myProvider != null)
				{
					eos.writeString(myProvider);
				}
				if (myPKCS11Location != null && myPKCS11Location.Length > 0)
				{
					eos.writeString(myPKCS11Location);
				}
				if (myPKCS11NSSName != null && myPKCS11NSSName.Length > 0)
				{
					eos.writeString(myPKCS11NSSName);
				}
			}

			/// <summary>
			/// Loads state from input stream
			/// </summary>
			/// <param name="eis">the stream to read from</param>
			public override void readExternal(fEventInputStream eis)
			{	
				base.readExternal(eis);
				// The flag byte must be read straight after the base fields and before the
				// strings, matching the order writeExternal uses.
				byte flags = eis.readByte();
				if ((flags & 1) != 0)
				{
					this.myClientCertRequired = true;
				}
				else
				{
					this.myClientCertRequired = false;
				}

				myKeyStore = eis.readString();
				myKeyStorePassword = eis.readString();
				myAlias = eis.readString();
				myTruststore = eis.readString();
				myTruststorePassword = eis.readString();
				myPrivatePassword = eis.readString();
				myRandomAlgoritm = eis.readString();
				myRandomProvider = eis.readString();

				// An empty password on the stream becomes null here. These lines dereference the
				// strings read above, so they assume readString never returns null.
				if ((myKeyStorePassword.Length == 0))
				{
					myKeyStorePassword = null;
				}
				if ((myTruststorePassword.Length == 0))
				{
					myTruststorePassword = null;
				}
				if ((myPrivatePassword.Length == 0))
				{
					myPrivatePassword = null;
				}

				// When the count is 0 the existing array is kept rather than cleared, so a value
				// set before the read survives it.
				int count = eis.readInt();
				if (count != 0)
				{
					myEnabledCiphers = new string[count];
				}
				for (int i = 0; i < count; i++)
				{
					myEnabledCiphers[i] = eis.readString();
				}

				count = eis.readInt();
				if (count != 0)
				{
					myConfiguredCiphers = new string[count];
				}
				for (int i = 0; i < count; i++)
				{
					myConfiguredCiphers[i] = eis.readString();
				}

				if ((flags & 2) != 0)
				{
					this.myCRL = eis.readString();
				}
				if ((flags & 4) != 0)
				{
					this.myCRLClassName = eis.readString();
				}
				if ((flags & 8) != 0)
				{
					this.myProvider = eis.readString();
				}
				if ((flags & 16) != 0)
				{
					myPKCS11Location = eis.readString();
				}
				if ((flags & 32) != 0)
				{
					myPKCS11NSSName = eis.readString();
				}
			}
			/// <summary>
			/// Reads the older layout. It has the same flag byte and string block, but only the CRL
			/// and CRL class can follow, so bits 8 and up are ignored.
			/// </summary>
			public override void readOldExternal(fEventInputStream eis)
			{
				base.readOldExternal(eis);
				byte flags = eis.readByte();
				if ((flags & 1) != 0) {
					this.myClientCertRequired = true;
				}else{
					this.myClientCertRequired = false;
				}

				myKeyStore = eis.readString();
				myKeyStorePassword = eis.readString();
				myAlias = eis.readString();
				myTruststore = eis.readString();
				myTruststorePassword = eis.readString();
				myPrivatePassword = eis.readString();
				myRandomAlgoritm = eis.readString();
				myRandomProvider = eis.readString();

				if (myKeyStorePassword.Length==0){
					myKeyStorePassword = null;
				}
				if (myTruststorePassword.Length==0){
					myTruststorePassword = null;
				}
				if (myPrivatePassword.Length==0){
					myPrivatePassword = null;
				}

				int count = eis.readInt();
				if (count != 0) {
					myEnabledCiphers = new string[count];
				}
				for (int i = 0; i < count; i++) {
					myEnabledCiphers[i] = eis.readString();
				}

				count = eis.readInt();
				if (count != 0) {
					myConfiguredCiphers = new string[count];
				}
				for (int i = 0; i < count; i++) {
					myConfiguredCiphers[i] = eis.readString();
				}

				if ((flags & 2) != 0)
				{
					this.myCRL = eis.readString();
				}
				if ((flags & 4) != 0)
				{
					this.myCRLClassName = eis.readString();
				}
			}
			/// <summary>
			/// Reads the oldest layout. Here the cert requirement is a plain boolean rather than a
			/// flag byte, and no CRL or provider fields follow the cipher lists.
			/// </summary>
			public override void readOrigExternal(fEventInputStream eis)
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
		
				if (myKeyStorePassword.Length==0){
					myKeyStorePassword = null;
				}
				if (myTruststorePassword.Length==0){
					myTruststorePassword = null;
				}
				if (myPrivatePassword.Length==0){
					myPrivatePassword = null;
				}

				int count = eis.readInt();
				if (count != 0) {
					myEnabledCiphers = new string[count];
				}
				for (int i = 0; i < count; i++) {
					myEnabledCiphers[i] = eis.readString();
				}

				count = eis.readInt();
				if (count != 0) {
					myConfiguredCiphers = new string[count];
				}
				for (int i = 0; i < count; i++) {
					myConfiguredCiphers[i] = eis.readString();
				}
			}
}

}
