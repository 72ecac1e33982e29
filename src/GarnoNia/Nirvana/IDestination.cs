/*
 * Identifies a destination by its name and its kind: data group, queue or topic.
 */
namespace GarnoNia.Nirvana
{
    public interface IDestination
    {
        DestinationType Type { get; }
        string Name { get; }
    }
}
