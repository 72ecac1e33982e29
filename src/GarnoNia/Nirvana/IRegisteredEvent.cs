/*
 * An event identified by a primary key. Its payload, tag and properties can be edited and then
 * committed, with an optional replace flag.
 */
using System;

namespace GarnoNia.Nirvana
{
    public interface IRegisteredEvent 
    {
        IDestination Destination { get; }
        int ChangeCount { get; }

        byte[] Payload { get; set; }
        object PrimaryKeyValue { get;}
        string PrimaryKeyName { get;}
        IProperties Properties { get; }
        string Tag { get; set; }
        TimeSpan TimeSinceLastCommit { get; }

        void CommitChanges();
        void CommitChanges(bool replace);
    }
}
