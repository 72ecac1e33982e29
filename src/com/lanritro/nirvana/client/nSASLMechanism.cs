/*
 * SASL mechanism names for the client, matching MechNames member for member and in the same order.
 */
namespace com.lanritro.nirvana.client
{
    public enum nSASLMechanism
    {
        DIGEST_MD5,
        CRAM_MD5,
        PLAIN
    }
}
