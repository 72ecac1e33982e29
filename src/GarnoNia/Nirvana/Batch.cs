/*
 * Collects messages and writes them to the session in one call when Execute runs. A batch works in
 * one of two modes, fixed by its constructor. In single-resource mode each message carries its own
 * destination name, and names are resolved through session find calls that are cached per name. In
 * multi mode every message goes to every resource resolved once in the constructor. Send adds to a
 * shared pending list, and Execute writes that list and clears it after the write returns.
 * DataStreamBatch reuses the list and the mode flag but targets data streams of the session's
 * default data group.
 */
using com.lanritro.nirvana.client;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarnoNia.Nirvana
{
    class Batch : IBatch
    {
        protected nSession _session;
        protected readonly nAbstractChannel[] _resources;
        /// <summary>
        /// Pending messages in Send order. The key is the destination name in single-resource mode,
        /// and an empty string in multi mode, where it is never read.
        /// </summary>
        protected readonly List<KeyValuePair<String, IMessage>> _messages = new List<KeyValuePair<string, IMessage>>();
        /// <summary>
        /// Find results by resource name, kept across Execute calls so repeated destinations skip a
        /// server lookup. Entries are only ever replaced, never dropped.
        /// </summary>
        protected readonly Dictionary<String, nFindResult> _cache = new Dictionary<string, nFindResult>();
        /// <summary>
        /// Set by the constructors. Send and Execute read it to reject the overload that does not
        /// fit the mode and to pick the write path.
        /// </summary>
        protected bool isMultiBatch;

        /// <summary>
        /// Leaves session, resources and mode at their defaults. DataStreamBatch's multi
        /// constructor goes through it and sets session and mode itself.
        /// </summary>
        public Batch() { }

        public Batch(nSession session)
        {
            this._session = session;
            this.isMultiBatch = false;
        }

        /// <summary>
        /// Resolves all resources up front, so a missing name fails construction rather than
        /// Execute. Each failed lookup becomes one SendException, and all of them go into a single
        /// BatchException.
        /// </summary>
        public Batch(nSession session, String[] resources)
        {
            this._session = session;
            this.isMultiBatch = true;
            nChannelAttributes[] channels = resources.Select(x => new nChannelAttributes(x)).ToArray();
            var results = _session.find(channels);
            var failedresources = results.Where(c => !c.wasSuccessful()).Select(c => new SendException(c.getAttributes().getName(), c.getException())).ToArray();
            if (failedresources.Any())
            {
                throw new BatchException(failedresources);
            }
            _resources = new nAbstractChannel[results.Count()];
            var i = 0;
            foreach (var c in results)
            {
                // Each result becomes its queue unless it reports being a channel. Results are
                // stored in the order the find results are enumerated.
                _resources[i] = (!c.isChannel()) ? c.getQueue() : c.getChannel();
                i++;
            }
        }

        public virtual void Send(IMessage message)
        {
            if (!isMultiBatch)
            {
                throw new NotSupportedException("This method is only valid under Multibatch");
            }
            this._messages.Add(new KeyValuePair<String, IMessage>("", message));
        }

        public void Send(String resource, IMessage message)
        {
            if (isMultiBatch)
            {
                throw new NotSupportedException("This method is not valid under Multibatch");
            }
            this._messages.Add(new KeyValuePair<String, IMessage>(resource, message));
        }

        /// <summary>
        /// Pending messages are cleared only after the session write returns, so a write that
        /// throws leaves them queued.
        /// </summary>
        public virtual void Execute(bool waitForResponse)
        {
            if (!isMultiBatch)
            {
                var destinations = _messages.Select(x => x.Key).Distinct().Select(x => new nChannelAttributes(x)).ToArray();
                var fr = new nFindResult[destinations.Length];
                var i = 0;
                var usecache = true;
                // The cache is used only if every distinct name hits. A single miss forces a fresh
                // find for all names. For example, with a and b cached and messages for a and c,
                // both a and c are looked up again.
                if (_cache.Count > 0)
                {
                    foreach (var c in destinations)
                    {
                        nFindResult cached;
                        _cache.TryGetValue(c.getName(), out cached);
                        fr[i] = cached;
                        if (fr[i] == null)
                            usecache = false;
                        i++;
                    }
                }
                else
                {
                    usecache = false;
                }
                if (!usecache)
                {
                    i = 0;
                    var results = this._session.find(destinations);
                    var failedresources = results.Where(c => !c.wasSuccessful()).Select(c => new SendException(c.getAttributes().getName(), c.getException())).ToArray();
                    if (failedresources.Any())
                    {
                        throw new BatchException(failedresources);
                    }
                    foreach (var c in results)
                    {
                        // Remove comes before Add so that an existing entry is replaced, since
                        // Dictionary.Add throws on a duplicate key.
                        this._cache.Remove(c.getAttributes().getName());
                        this._cache.Add(c.getAttributes().getName(), c);
                        fr[i] = c;
                        i++;
                    }
                }
                // Keyed by the resolved name, under which each message's destination is looked up.
                var dest = fr.Select(fr1 => (!fr1.isChannel()) ? (nAbstractChannel)fr1.getQueue() : fr1.getChannel())
                                                          .ToDictionary(x => x.getBaseAttributes().getName());
                // Name resolution above runs even when nothing is pending; only the write is
                // skipped.
                if (this._messages.Count > 0)
                {
                    // Each message's name goes through nChannelAttributes again so it matches the
                    // resolved names used as keys in dest.
                    this._session.write(this._messages.Select(kvp => new { kvp, channel = dest[new nChannelAttributes(kvp.Key).getName()] })
                                                     .Select(b => new { b, evt = b.kvp.Value.ToConsumeEvent() })
                                                     .Select(b => new { evt = b.evt, channel = b.b.channel })
                                                     .ToDictionary(x => x.evt, x => x.channel),

                                        waitForResponse, false);
                    this._messages.Clear();
                }
            }
            else
            {
                if (this._messages.Count > 0)
                {
                    // Every event goes to every resource in one call, so three messages and two
                    // resources deliver six copies.
                    this._session.write(this._messages.Select(kvp => kvp.Value.ToConsumeEvent()).ToArray(),
                                        this._resources, waitForResponse);
                    this._messages.Clear();
                }
            }
        }
    }

    class DataStreamBatch : Batch
    {
        /// <summary>
        /// Left null by the single-resource constructor, whose Execute path looks streams up by
        /// name instead.
        /// </summary>
        protected readonly nDataStream[] dataStreams;

        public DataStreamBatch(nSession session) : base(session) { }

        /// <summary>
        /// Names not found in the default data group are dropped without error. Asking for x and y
        /// when only x exists sends to x alone.
        /// </summary>
        public DataStreamBatch(nSession session, String[] streams)
        {
            this._session = session;
            this.isMultiBatch = true;
            var allstreams = this._session.getDefaultDataGroup().getStreams();
            this.dataStreams = streams
                                .Select(streamID => new { streamID, stream = allstreams.FirstOrDefault(s => s.Name.Equals(streamID)) })
                                .Where(b => !(b.stream == null))
                                .Select(b => b.stream)
                                .ToArray();
        }

        public override void Send(IMessage message)
        {
            if (!isMultiBatch)
            {
                throw new NotSupportedException("This method is only valid under Multibatch");
            }
            this._messages.Add(new KeyValuePair<String, IMessage>("", message));
        }

        public override void Execute(bool waitForResponse)
        {
            if (isMultiBatch)
            {
                if (this._messages.Count > 0)
                {
                    this._session.writeDataStream(_messages.Select(kvp => kvp.Value.ToConsumeEvent()).ToArray(),
                                    this.dataStreams, waitForResponse);
                    this._messages.Clear();
                }
            }
            else
            {
                // Rebuilt from the default data group on every Execute. A pending name that is not
                // there makes the indexer below throw KeyNotFoundException before anything is
                // written.
                var allStreams = _session.getDefaultDataGroup().getStreams().ToDictionary(x => x.Name);
                if (this._messages.Count > 0)
                {
                    var dest = this._messages.Select(kvp => new { kvp, datastream = allStreams[kvp.Key] })
                                            .Select(b => new { b, evt = b.kvp.Value.ToConsumeEvent() })
                                            .Select(b => new { evt = b.evt, datastream = b.b.datastream })
                                            .ToDictionary(x => x.evt, x => x.datastream);
                    this._session.writeDataStream(dest, waitForResponse, false);
                    this._messages.Clear();
                }
            }
        }
    }
}
