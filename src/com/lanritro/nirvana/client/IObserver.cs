/*
 * Callback that Observable invokes on each registered observer.
 */
namespace com.lanritro.nirvana.client
{

    public interface IObserver
    {
        void update(Observable observable, object o);
    }
}
