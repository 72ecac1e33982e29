namespace com.lanritro.nirvana.client
{
    /// <summary>
    /// A listener for registered events that takes each update as it arrives, without merging
    /// it into the whole registered event.
    /// </summary>
    public interface nRegisteredEventUpdateListener : nEventListener
    {
    }
}
