/*
 * Internal strategy that adds one item through put.
 */
namespace com.lanritro.foundation.collections
{
    internal interface fPutStrategy<T>
    {
        void put(T obj);
    }
}
