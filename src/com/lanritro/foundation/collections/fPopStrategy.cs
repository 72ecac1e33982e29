/*
 * Internal strategy that either removes the next item with pop or views it with top.
 */
namespace com.lanritro.foundation.collections
{
    internal interface fPopStrategy<T>
    {
        T pop();
        T top();
    }
}
