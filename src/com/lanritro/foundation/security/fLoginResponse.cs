/*
 * Reports whether a login was authenticated.
 */
namespace com.lanritro.foundation.security
{
    public interface fLoginResponse
    {
        bool authenticated();
    }
}
