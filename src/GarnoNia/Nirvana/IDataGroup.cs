/*
 * A node in a tree of data groups. It can create child groups, optionally with a conflation mode
 * and interval, hold other groups as children and report its parents. It also keeps a set of
 * publisher subjects and member streams, and can send a message to the group.
 */
using System;
using System.Collections.Generic;
using com.lanritro.nirvana.client;

namespace GarnoNia.Nirvana
{
    public interface IDataGroup
    {
        IDataGroup CreateDataGroup(string name);
        IDataGroup CreateDataGroup(string name, ConflationBehaviour behaviour, TimeSpan interval);
        IRegisteredEvent CreateRegisteredEvent();

        IEnumerable<IDataGroup> Children { get; }
        void AddDataGroup(IDataGroup group);
        void RemoveDataGroup(IDataGroup group);

        IEnumerable<IDataGroup> Parents { get; }

        string Name { get; }

        IEnumerable<string> Publishers { get; }
        void AddPublisher(string subject);
        void RemovePublisher(string subject);
        
        void Send(IMessage message);

        IEnumerable<IDataStream> Streams { get; }
        void AddStream(IDataStream stream);
        /// <summary>
        /// Streams can be added by id as well as by object, and RemoveStream takes the same two
        /// forms.
        /// </summary>
        void AddStream(string streamId);
        void RemoveStream(IDataStream stream);
        void RemoveStream(string streamId);
    }
}
