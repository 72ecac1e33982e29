/*
 * A minimal observer hub. Observers register once, setChanged raises a flag, and notifyObservers
 * delivers to a snapshot of observers only while that flag is set, clearing it. All state changes
 * lock on the instance, but update calls run outside the lock.
 */
using System.Collections.Generic;

namespace com.lanritro.nirvana.client
{
    public class Observable
    {
        private readonly List<IObserver> obs;
        private bool changed;
        public Observable()
        {
            obs = new List<IObserver>();
        }

        public void addObserver(IObserver o)
        {
            lock (this)
            {
                if (o == null)
                {
                    throw new System.Exception("Object is null");
                }
                // Duplicates are judged with Equals, so observers that compare equal register only
                // once.
                if (!obs.Contains(o))
                {
                    obs.Add(o);
                }
            }
        }

        public void deleteObserver(IObserver o)
        {
            lock (this)
            {
                obs.Remove(o);
            }
        }

        public void notifyObservers()
        {
            notifyObservers(null);
        }

        public void notifyObservers(object arg)
        {
            object[] arrLocal;
            lock (this)
            {
                // Nothing is sent without a prior setChanged. The flag is cleared here so one
                // setChanged yields one round of notifications.
                if (!changed)
                    return;
                arrLocal = obs.ToArray();
                clearChanged();
            }
            // Delivery runs from the last registered observer to the first, outside the lock, so
            // observers added or removed during the call do not affect this round.
            for (int i = arrLocal.Length - 1; i >= 0; i--)
                ((IObserver)arrLocal[i]).update(this, arg);
        }

        public void deleteObservers()
        {
            lock (this)
            {
                obs.Clear();
            }
        }

        protected void setChanged()
        {
            lock (this)
            {
                changed = true;
            }
        }

        protected void clearChanged()
        {
            lock (this)
            {
                changed = false;
            }
        }

        public bool hasChanged()
        {
            lock (this)
            {
                return changed;
            }
        }

        public int countObservers()
        {
            lock (this)
            {
                return obs.Count;
            }
        }
    }
}
