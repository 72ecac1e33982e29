/*
 * A named listener that receives a configuration object through configure.
 */
namespace com.lanritro.foundation.configuration
{
    public interface fConfigurationListener
    {
        string Name { get; }
        void configure(fConfigObject fco);
    }
}
