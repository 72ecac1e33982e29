/*
 * The data group side of a session. It exposes the root group, creates, finds and deletes groups
 * by name, and creates producers and batches over named groups or streams. It raises events for
 * received messages and for groups and streams being created, deleted, added or removed. Enable
 * and EnableAdmin are settable switches on the session.
 */
using System;
using com.lanritro.nirvana.client;

namespace GarnoNia.Nirvana
{
    public interface IDataGroupSession
    {
        IDataGroup Root { get; }

        event EventHandler<MessageEventArgs> MessageReceived;

        event EventHandler<DataGroupCreatedEventArgs> DataGroupCreated;
        event EventHandler<DataGroupDeletedEventArgs> DataGroupDeleted;

        event EventHandler<DataGroupAddedEventArgs> DataGroupAdded;
        event EventHandler<DataGroupRemovedEventArgs> DataGroupRemoved;

        event EventHandler<DataGroupStreamEventArgs> StreamAdded;
        event EventHandler<DataGroupStreamEventArgs> StreamRemoved;

        IDataGroupBatch CreateBatch(string[] groups);
        IBatch CreateStreamBatch(string[] streams);

        IDataGroup CreateDataGroup(string name);
        IDataGroup CreateDataGroup(string name, ConflationBehaviour behaviour, TimeSpan interval);
        IProducer CreateProducer(string name = null);
        void DeleteDataGroup(string name);
        
        IDataGroup GetDataGroup(string name);

        string StreamId { get;}
        bool Enable { set; get; }
        bool EnableAdmin { set; get; }
    }
}
