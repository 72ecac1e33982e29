// Stand-in for the realm server: the data group requests of one session (create, get, delete,
// members, publishers) and its publishes to data groups and data streams.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using com.lanritro.nirvana.nbase;
using com.lanritro.nirvana.nbase.events;
using BaseDataGroup = com.lanritro.nirvana.nbase.nDataGroup;

namespace RealmServerStandIn
{
    public partial class ClientConnection
    {
        /// <summary>
        /// This session's data stream id, if it enabled data streams.
        /// </summary>
        internal string DataStreamId { get; private set; }

        /// <summary>
        /// Whether the session asked to be told of data group changes (a group listener).
        /// </summary>
        internal bool WatchesDataGroups { get; private set; }

        /// <summary>
        /// The data groups whose name for their id this session has been told.
        /// </summary>
        internal readonly HashSet<long> MappedGroups = new HashSet<long>();

        internal string SubjectName
        {
            get { return mySubject.ToString(); }
        }

        /// <summary>
        /// Called once the handshake is answered: a session that enabled data streams gets its
        /// stream into the root group.
        /// </summary>
        private void dataStreamJoined(nServerHandshake handshake)
        {
            TakesMulticast = handshake.isMulticastSupport();
            if (handshake.isEnableDataStream())
            {
                DataStreamId = handshake.getDataStreamId();
                myRealm.StreamJoined(this, DataStreamId);
            }
        }

        /// <summary>
        /// One data group command: answered with the request (holding the group(s) asked for) or
        /// an error; the changes it made are then told to the sessions that watch data groups.
        /// </summary>
        private void handle(nDataGroupAdmin request)
        {
            lock (myRealm.Lock)
            {
                WatchesDataGroups |= request.hasRegisterListener() || request.hasGroupRegistration();
                List<nStreamStatusUpdate> notices = new List<nStreamStatusUpdate>();
                send(dataGroupAdmin(request, notices));
                myRealm.SyncMulticast();
                foreach (nStreamStatusUpdate notice in notices)
                {
                    myRealm.NotifyDataGroupWatchers(this, notice);
                }
            }
        }

        private nSynchronous dataGroupAdmin(nDataGroupAdmin request, List<nStreamStatusUpdate> notices)
        {
            DataGroup root = myRealm.RootGroup;
            DataGroup group = myRealm.FindDataGroup(request.getGroupName());
            if (group == null && (request.getGroupName() != null || request.getCommand() >= nDataGroupAdmin.sAddStream))
            {
                return groupError(request, nExceptionFactory.nNameDoesNotExist, "Data group " + request.getGroupName() + " not found");
            }
            switch (request.getCommand())
            {
                case nDataGroupAdmin.sAddGroup:
                    if (group == null && string.IsNullOrEmpty(request.Name))
                    {
                        return groupError(request, nExceptionFactory.nNameDoesNotExist, "No data group name given");
                    }
                    if (group == null)
                    {
                        request.setGroup(snapshot(createDataGroup(request.Name, request, notices)));
                        return request;
                    }
                    DataGroup child = myRealm.FindDataGroup(request.Name);
                    if (child == null || child == root)
                    {
                        return groupError(request, nExceptionFactory.nNameDoesNotExist, "Data group " + request.Name + " not found");
                    }
                    if (group == root || child.Holds(group))
                    {
                        return groupError(request, nExceptionFactory.nNameSpaceConfict, "Data group " + child.Name + " cannot be added to " + group.Name);
                    }
                    if (!group.Groups.Contains(child))
                    {
                        group.Groups.Add(child);
                        notices.Add(new nStreamStatusUpdate(nStreamStatusUpdate.sGroupInserted, group.Id, child.Name, null));
                    }
                    return request;
                case nDataGroupAdmin.sDelGroup:
                    if (group != null)
                    {
                        DataGroup member = group.Groups.FirstOrDefault(g => g.Name == request.Name);
                        if (member != null)
                        {
                            group.Groups.Remove(member);
                            notices.Add(new nStreamStatusUpdate(nStreamStatusUpdate.sGroupRemoved, group.Id, member.Name, null));
                        }
                        return request;
                    }
                    return deleteDataGroups(request, new[] { request.Name }, notices);
                case nDataGroupAdmin.sDelGroups:
                    return deleteDataGroups(request, request.getStreams(), notices);
                case nDataGroupAdmin.sGetDefault:
                    request.setGroup(snapshot(root));
                    return request;
                case nDataGroupAdmin.sAddGroups:
                    request.setGroups(new Collection<BaseDataGroup>(request.getStreams()
                        .Select(name => snapshot(createDataGroup(name, request, notices))).ToList()));
                    return request;
                case nDataGroupAdmin.sGetAll:
                case nDataGroupAdmin.sRecoverClient:
                    request.setGroup(snapshot(root));
                    request.setGroups(new Collection<BaseDataGroup>(myRealm.DataGroups
                        .Where(g => request.getCommand() == nDataGroupAdmin.sGetAll
                            ? request.Name == null || g.Name.StartsWith(request.Name)
                            : request.getStreams().Contains(g.Name))
                        .Select(snapshot).ToList()));
                    return request;
                case nDataGroupAdmin.sAddStream:
                case nDataGroupAdmin.sDelStream:
                    return changeStreams(request, group, notices);
                case nDataGroupAdmin.sAddPublishers:
                    if (!group.Publishers.Contains(request.Name))
                    {
                        group.Publishers.Add(request.Name);
                    }
                    return request;
                case nDataGroupAdmin.sDelPublishers:
                    group.Publishers.Remove(request.Name);
                    return request;
            }
            return groupError(request, -1, "Data group command " + request.getCommand() + " is not supported by the stand-in realm server");
        }

        /// <summary>
        /// The group with this name, made (and announced) if there is none yet, with the
        /// conflation, priority and multicast flag the request asks for.
        /// </summary>
        private DataGroup createDataGroup(string name, nDataGroupAdmin request, List<nStreamStatusUpdate> notices)
        {
            DataGroup group = myRealm.FindDataGroup(name);
            if (group != null)
            {
                return group;
            }
            group = myRealm.CreateDataGroup(name);
            group.Interval = request.getConflationInterval();
            group.Merge = request.getConflationMerge();
            group.Priority = request.getPriority();
            group.Multicast = request.isEnableMulticast();
            notices.Add(new nStreamStatusUpdate(nStreamStatusUpdate.sGroupAdded, snapshot(group), null));
            return group;
        }

        private nSynchronous deleteDataGroups(nDataGroupAdmin request, string[] names, List<nStreamStatusUpdate> notices)
        {
            DataGroup[] groups = names.Select(myRealm.FindDataGroup).ToArray();
            int missing = System.Array.FindIndex(groups, g => g == null || g == myRealm.RootGroup);
            if (missing >= 0)
            {
                return groupError(request, nExceptionFactory.nNameDoesNotExist, "Data group " + names[missing] + " cannot be deleted");
            }
            foreach (DataGroup group in groups)
            {
                notices.Add(new nStreamStatusUpdate(nStreamStatusUpdate.sGroupDeleted, snapshot(group), null));
                myRealm.DeleteDataGroup(group);
            }
            return request;
        }

        /// <summary>
        /// Adds streams to a group (every one must be a connected data stream) or removes one.
        /// The root group holds every stream by itself and is not changed.
        /// </summary>
        private nSynchronous changeStreams(nDataGroupAdmin request, DataGroup group, List<nStreamStatusUpdate> notices)
        {
            if (group == myRealm.RootGroup)
            {
                return groupError(request, nExceptionFactory.nNameSpaceConfict, "The default data group holds every data stream");
            }
            if (request.getCommand() == nDataGroupAdmin.sDelStream)
            {
                if (group.Streams.Remove(request.Name))
                {
                    notices.Add(new nStreamStatusUpdate(nStreamStatusUpdate.sStreamDeleted, group.Id, request.Name, subjectOf(request.Name)));
                }
                return request;
            }
            string unknown = request.getStreams().FirstOrDefault(s => !myRealm.DataStreams.ContainsKey(s));
            if (unknown != null)
            {
                return groupError(request, nExceptionFactory.nNameDoesNotExist, "Data stream " + unknown + " not found");
            }
            foreach (string stream in request.getStreams().Where(s => !group.Streams.Contains(s)).Distinct())
            {
                group.Streams.Add(stream);
                notices.Add(new nStreamStatusUpdate(nStreamStatusUpdate.sStreamAdded, group.Id, stream, subjectOf(stream)));
            }
            return request;
        }

        private string subjectOf(string stream)
        {
            ClientConnection session;
            return myRealm.DataStreams.TryGetValue(stream, out session) ? session.SubjectName : null;
        }

        private BaseDataGroup snapshot(DataGroup group)
        {
            return group.Snapshot(myRealm.DataStreams);
        }

        private static nSynchronous groupError(nDataGroupAdmin request, int exceptionId, string message)
        {
            return new nExceptionEvent(exceptionId, message, request.getRequestId());
        }

        /// <summary>
        /// A publish to data streams or data groups: delivered, then echoed if the sender waits.
        /// </summary>
        private void handle(nDataStreamPublish request)
        {
            lock (myRealm.Lock)
            {
                myRealm.PublishToDataStreams(this, request);
            }
            if (request.isSynchronous())
            {
                send(request);
            }
        }
    }
}
