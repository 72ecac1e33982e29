/*
 * The kinds of message event, from normal messages to deltas, deletions and purges.
 */
namespace GarnoNia.Nirvana
{
    public enum MessageEventArgsType { Message, DeltaDelivery, DestinationDeleted, GivenPriority, Purge }
}
