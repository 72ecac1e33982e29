/*
 * Callback for collection changes: an object was added or deleted, or an original was merged with
 * a new one.
 */
namespace com.lanritro.foundation.collections
{
    public interface MergeManager
    {
        void deleted(object obj);
        void added(object obj);

        void merge(object original, object newObj);
    }
}
