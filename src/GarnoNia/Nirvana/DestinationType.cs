/*
 * The three kinds of destination an IDestination reports: data group, queue or topic.
 */
using System.Collections.Generic;

namespace GarnoNia.Nirvana
{
    public enum DestinationType { DataGroup, Queue, Topic }
}
