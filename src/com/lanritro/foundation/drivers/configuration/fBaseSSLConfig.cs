/*
 * Getter and setter pairs for SSL settings. They cover the key alias and private key password,
 * whether a certificate is required, the key and trust stores with their passwords, and the random
 * number algorithm and provider. They also cover a certificate revocation list and its class name,
 * a provider, and a PKCS#11 configuration file and name.
 */
namespace com.lanritro.foundation.drivers.configuration
{
    public interface fBaseSSLConfig
    {
        string getAlias();
        string getPrivateKeyPassword();
        void setPrivateKeyPassword(string password);
        void setAlias(string alias);

        bool getCertRequired();
        void setCertRequired(bool required);

        string getKeyStore();
        void setKeyStore(string keyStore);

        string getKeyStorePassword();
        void setKeyStorePassword(string keyStorePassword);

        string getTrustStore();
        void setTrustStore(string trustStore);

        string getTrustStorePassword();
        void setTrustStorePassword(string trustStorePassword);

        /// <summary>
        /// The enabled and configured cipher lists are kept separately, and each has its own setter
        /// and getter.
        /// </summary>
        void setEnabledCiphers(string[] ciphers);

        string[] getEnabledCiphers();

        void setConfigredCiphers(string[] ciphers);

        string[] getConfiguredCiphers();

        string getRandomAlgorithm();
        string getRandomProvider();
        void setRandomAlgorithm(string alg);
        void setRandomProvider(string prov);

        string getCRL();
        void setCRL(string myCRL);
        string getCRLClassName();
        void setCRLClassName(string myCRLClassName);

        void setProvider(string myProvider);
        string getProvider();

        void setPKCS11ConfigFile(string location);
        string getPKCS11ConfigFile();

        void setPKCS11NSSName(string name);
        string getPKCS11NSSName();

    }
}
