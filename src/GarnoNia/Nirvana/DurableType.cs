/*
 * The durable kinds accepted by GetDurable and CreateDurableConsumer: Named, Shared or Serial.
 */
namespace GarnoNia.Nirvana
{
    public enum DurableType { Named, Shared, Serial }
}
