/*
 * The queue contract: put adds an item, pop removes the next, top views it and size counts the
 * items.
 */
namespace com.lanritro.foundation.collections
{
    public interface fQueue<T>
    {
        void put(T obj);
        T pop();
        T top();
        int size();
    }
}
