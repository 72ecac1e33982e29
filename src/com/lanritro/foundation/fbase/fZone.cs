/*
 * Identifies a zone by a name and a unique identifier string, and equality compares only the
 * identifier, so zones sharing a name but not an identifier are unequal.
 */
using System;

namespace com.lanritro.foundation.fbase
{
    public class fZone
    {

        protected string zoneName;
        protected string uniqueIdentifier;

        public fZone( string zoneName )
        {
            this.zoneName = zoneName;
            var g = Guid.NewGuid();

            // Repeats NewGuid until it returns a value other than Guid.Empty.
            while ( g == Guid.Empty )
            {
                g = Guid.NewGuid();
            }

            uniqueIdentifier = g.ToString();
        }

        /// <summary>
        /// Lets subclasses rebuild a zone with an identifier they already hold, instead of
        /// generating a new one.
        /// </summary>
        protected fZone( string zoneName, string uniqueIdentifier )
        {
            this.zoneName = zoneName;
            this.uniqueIdentifier = uniqueIdentifier;
        }

        public string getName()
        {
            return zoneName;
        }

        public string getUniqueIdentifier()
        {
            return uniqueIdentifier;
        }

        public override bool Equals( object o )
        {
            // Any fZone, including a subclass instance, with the same identifier is equal,
            // whatever its name.
            return o is fZone && getUniqueIdentifier().Equals( ( (fZone)o ).getUniqueIdentifier() );
        }
    }
}
