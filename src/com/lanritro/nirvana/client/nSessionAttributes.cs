/*
 * Holds the list of server connection details a session will try, with per-session options:
 * priority and unthrottled requests, an initial connection retry count, and SASL mechanism
 * preferences. Each address is parsed by fConnectionDetails. A null URL or any parse failure
 * surfaces as nIllegalArgumentException carrying the underlying message. In a single URL string,
 * commas separate entries and semicolons group alternatives, and the order within each group is
 * shuffled. setConnectionDetails later replaces the whole list with server-supplied details.
 */
using System;
using System.Collections.Generic;

using com.lanritro.foundation.drivers;
using com.lanritro.foundation.io;
using com.lanritro.foundation.security.sasl;

using MechNames = com.lanritro.foundation.security.sasl.MechNames;

namespace com.lanritro.nirvana.client
{


    public sealed class nSessionAttributes
    {
        /// <summary>
        /// Stays 0 unless a constructor taking initialConnectionRetry is used; being readonly, it
        /// can only be assigned inside a constructor.
        /// </summary>
        private readonly long INITIAL_COXN_RETRY_COUNT;
        /// <summary>
        /// Holds fConnectionDetails objects typed as object; getConnection casts them back when
        /// reading.
        /// </summary>
        private List<object > myDetails = new List<object >();
        private bool requestPriorityConnection = false;
        const int sNSP = 0;
        const int sNHPS = 3;
        const int sNHP = 1;
        const int sNSPS = 2;
        private MechNames[] SASLMechPrefs;
        private bool requestUnthrottledConnection = false;

        public nSessionAttributes(String url)
        {
            if (url == null)
            {
                throw new nIllegalArgumentException("Invalid url supplied : <null>");
            }
            else
            {
                try
                {
                    // Any failure during parsing, including a rejected address, is rethrown as
                    // nIllegalArgumentException with only the original message.
                    processRNAMES(url);
                }
                catch (Exception everything)
                {
                    throw new nIllegalArgumentException(everything.Message);
                }
            }
        }
        public nSessionAttributes(String url, long initialConnectionRetry)
        {
            if (url == null)
            {
                throw new nIllegalArgumentException("Invalid url supplied : <null>");
            }
            else
            {
                try
                {
                    this.INITIAL_COXN_RETRY_COUNT = initialConnectionRetry;
                    processRNAMES(url);
                }
                catch (Exception everything)
                {
                    throw new nIllegalArgumentException(everything.Message);
                }
            }
        }
        private void processRNAMES(String url)
        {
            // A URL with no comma or semicolon is parsed directly as one address. Otherwise commas
            // split it into groups and semicolons split each group into alternatives. Example:
            // "a,b;c" gives groups "a" and "b;c"; only the second group is shuffled, so the final
            // order is a,b,c or a,c,b.
            if (url.Contains(",") || url.Contains(";"))
            {
                String[] servers = url.Split(",".ToCharArray());
                IList<String> processedServers = new List<String>();

                foreach (String server in servers)
                {
                    String[] split = server.Split(";".ToCharArray());
                    if (split.Length > 1)
                    {
                        Random rng = new Random();
                        // Fisher-Yates shuffle: j walks down from the group size to 2, and element
                        // j-1 is swapped with a random index in [0, j). Every ordering within the
                        // group can occur, while the comma order between groups is kept.
                        for (int j = split.Length; j > 1; j--)
                        {
                            int k = rng.Next(j);
                            String tmp = split[j - 1];
                            split[j - 1] = split[k];
                            split[k] = tmp;
                        }
                    }

                    foreach (String s in split)
                    {
                            processedServers.Add(s);
                    }
                }
                if (processedServers.Count == 0)
                {
                    throw new nIllegalArgumentException("Invalid url supplied : " + url);
                }
                // The first address that fConnectionDetails rejects aborts construction with that
                // address's error message.
                foreach (String server in processedServers)
                {
                    try
                    {
                        fConnectionDetails deets = new fConnectionDetails(server);
                        myDetails.Add(deets);
                    }
                    catch (Exception everything)
                    {
                        throw new nIllegalArgumentException(everything.Message);
                    }
                }
            }
            else
            {
                fConnectionDetails deets = new fConnectionDetails(url);
                myDetails.Add(deets);
            }
        }

        /// <summary>
        /// Each array element is treated as a single address, with no comma or semicolon handling
        /// and no shuffling. A null array or null element aborts construction.
        /// </summary>
        public nSessionAttributes(String[] urls)
        {
            if (urls == null)
            {
                throw new nIllegalArgumentException("Invalid url supplied : <null>");
            }
            else
            {
                for (int i = 0; i < urls.Length; i++)
                {
                    if (urls[i] == null)
                    {
                        throw new nIllegalArgumentException("Invalid url supplied : <null>");
                    }
                    else
                    {
                        String url = urls[i];
                        try
                        {
                            fConnectionDetails deets = new fConnectionDetails(url);
                            myDetails.Add(deets);
                        }
                        catch (Exception everything)
                        {
                            throw new nIllegalArgumentException(everything.Message);
                        }
                    }
                }
            }
        }
        public nSessionAttributes(String[] urls, long initialConnectionRetry)
        {
            if (urls == null)
            {
                throw new nIllegalArgumentException("Invalid url supplied : <null>");
            }
            else
            {
                for (int i = 0; i < urls.Length; i++)
                {
                    if (urls[i] == null)
                    {
                        throw new nIllegalArgumentException("Invalid url supplied : <null>");
                    }
                    else
                    {
                        String url = urls[i];
                        try
                        {
                            fConnectionDetails deets = new fConnectionDetails(url);
                            myDetails.Add(deets);
                        }
                        catch (Exception everything)
                        {
                            throw new nIllegalArgumentException(everything.Message);
                        }
                    }
                }
                // Reached only after every URL in the array has parsed; a failure earlier leaves
                // the constructor by throwing.
                this.INITIAL_COXN_RETRY_COUNT = initialConnectionRetry;
            }
        }
        public long getInitialConnectionRetryCount()
        {
            return this.INITIAL_COXN_RETRY_COUNT;
        }
        public bool RequestPriorityConnection
        {
            get { return requestPriorityConnection; }
            set { requestPriorityConnection = value; }
        }
        public bool RequestUnthrottledConnection
        {
            get { return requestUnthrottledConnection; }
            set { requestUnthrottledConnection = value; }
        }
        public int getNumberOfConnections()
        {
            return myDetails.Count;
        }
        /// <summary>
        /// Returns the string form of the connection at idx, so the range check in getConnection
        /// applies here too.
        /// </summary>
        public String getConnectionDetail(int idx)
        {
            fConnectionDetails myDetail = getConnection(idx);
            return myDetail.ToString();
        }

        public void setSASLMechPrefs(nSASLMechanism[] mechPrefs)
        {
            // Converts the public mechanism values to the internal MechNames form when they are
            // set; getSASLMechPrefs returns null until this has been called.
            this.SASLMechPrefs = nSaslMechanismProcessor.toMechNames(mechPrefs);
        }
        internal MechNames[] getSASLMechPrefs()
        {
            return this.SASLMechPrefs;
        }
        internal fConnectionDetails getConnection(int idx)
        {
            // Valid indexes run from 0 to getNumberOfConnections()-1; any other index throws a
            // plain Exception rather than an index exception.
            if (idx < 0 || idx >= myDetails.Count)
                throw new Exception("Array index out of bounds");

            return (fConnectionDetails)myDetails[idx];

        }
        private string[] parseRealmProperties(String realmdetails)
        {
            return this.parseRealmProperties(realmdetails, ",");
        }
        /// <summary>
        /// Splits on each character in delim, not on delim as a whole string, and keeps empty
        /// tokens. Example: "a,,b" with "," gives "a", "", "b".
        /// </summary>
        private string[] parseRealmProperties(String realmdetails, String delim)
        {
            IList<String> myList = new List<String>();
            String[] tokens = realmdetails.Split(delim.ToCharArray());

            foreach (String token in tokens)
            {
                myList.Add(token);
            }
            String[] results = new String[myList.Count];
            for (int i = 0; i < myList.Count; i++)
            {
                results[i] = myList[i];
            }
            return results;
        }
        /// <summary>
        /// Clears the current list, then copies the new entries in order, so connection indexes
        /// refer to the new list afterwards. An empty argument leaves no connections.
        /// </summary>
        internal void setConnectionDetails(List<fConnectionDetails> newDetailsFromServer)
        {
            myDetails.Clear();

            for (int i = 0; i < newDetailsFromServer.Count; i++)
            {
                myDetails.Add(newDetailsFromServer[i]);
            }
        }
    }
}
