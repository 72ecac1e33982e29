/*
 * Immutable IDestination that pairs a name with a destination type.
 */
namespace GarnoNia.Nirvana
{
    class Destination : IDestination
    {
        private readonly string name;
        private readonly DestinationType type;

        #region IDestination Members

        public string Name => name;

        public DestinationType Type => type;

        #endregion

        public Destination(string name, DestinationType type)
        {
            this.name = name;
            this.type = type;
        }

        public override string ToString()
        {
            // Doubled braces print as literal braces, e.g. a queue named orders gives { Type =
            // Queue, Name = orders }.
            return string.Format("{{ Type = {0}, Name = {1} }}", type, name);
        }
    }
}
