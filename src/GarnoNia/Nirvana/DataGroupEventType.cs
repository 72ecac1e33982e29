/*
 * The kinds of data group change: creation, deletion, membership and stream changes.
 */
namespace GarnoNia.Nirvana
{
    public enum DataGroupEventType { Created, Deleted, AddedToGroup, RemovedFromGroup, StreamAdded, StreamRemoved}
}
