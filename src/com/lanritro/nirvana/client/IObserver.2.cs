/*
 * Observer callback that receives the Observable that changed and an argument.
 */
using System;

namespace com.lanritro.nirvana.client
{
    public interface IObserver
    {
        void update(Observable o, Object arg);
    }
}
