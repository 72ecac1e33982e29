namespace GarnoNia.Nirvana
{
    /// <summary>
    /// A batch of messages and registered events written to data groups.
    /// </summary>
    public interface IDataGroupBatch : IBatch, IRegisteredEventBatch
    {
    }
}
