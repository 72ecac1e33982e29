/*
 * The SASL mechanisms that fSasl.createSaslClient can be asked to try, in order.
 */
namespace com.lanritro.foundation.security.sasl
{
    public enum MechNames
    {
        DIGEST_MD5,
        CRAM_MD5,
        PLAIN
    }
}
