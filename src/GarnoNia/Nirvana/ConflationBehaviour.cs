/*
 * The two conflation modes a data group can be created with.
 */
namespace GarnoNia.Nirvana
{
    public enum ConflationBehaviour { Drop, Merge}
}
