/*
 * Receives data group changes: streams added or deleted, groups created or deleted, and groups
 * added to or removed from another group, with counts and a serverRemoved flag.
 */
namespace com.lanritro.nirvana.client
{
    public interface nDataGroupListener
    {
        void addedStream(nDataGroup group, nDataStream stream, int count);
        void deletedStream(nDataGroup group, nDataStream stream, int count, bool serverRemoved);
        void createdGroup(nDataGroup group);
        void deletedGroup(nDataGroup group);
        void addedGroup(nDataGroup to, nDataGroup group, int count);
        void removedGroup(nDataGroup from, nDataGroup group, int count);
    }
}
