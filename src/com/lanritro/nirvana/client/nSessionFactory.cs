using System;
using System.Security;
using System.Net;
using System.Collections.Generic;
using com.lanritro.foundation.io;
using com.lanritro.nirvana.nbase;

namespace com.lanritro.nirvana.client
{
    /// <summary>
    /// Creates and tracks sessions. Every session created here is kept in sessionList until close
    /// or shutdown removes it.
    /// </summary>
    public class nSessionFactory
    {
        protected internal static List<nSession> sessionList = new List<nSession>();
        
        /// <summary>
        /// The static initializer turns on output buffering before any session is created.
        /// </summary>
        private static bool setup = setupEnv();
        
        // Controls the connection flush delay on publish
        static long writeDelay = 1;
        
        static bool sEnableMultiplexedSessions = false;

        /********************************************************************************
        *  sets up Env variables required for Channels
        ********************************************************************************/
        private static bool setupEnv()
        {
            fEventOutputStream.sBufferingOutput = true;

            
            return true;
        }
        
        /**
        * Creates a new session based on the specified session parameters. If the session is obtained successfully it will be connected and ready to use.
        * <p>
        * The username specified will have no password and will therefore only be allowed to access public resources on the server.
        *
        * @param attr the session parameters used to configure the new client
        * @param username the user name to associate with this session
        *
        * @return a usable session object
        *
        * @throws nIllegalArgumentException if there is a problem with the supplied arguments (ie parameters are null)
        * @throws nSessionPausedException if the realm is paused and third-party connections are not allowed
        * @throws nSessionAuthenticationException if the username is not valid and/or the realm requests authentication
        * @throws nSessionDuplicateException if the username already has a connection to the realm that is since Nirvana v7.3.1 / v7.9.0 no longer permitted
        * @throws nSessionException there connection was otherwise unable to be established
        * @see nSession
        */
        public static nSession create(nSessionAttributes attr, nReconnectHandler handler, String username = null) {
            return (create(attr, handler, username != null ? new NetworkCredential(username, default(string)) : null));
        }

        /**
        * Creates a new session based on the specified session parameters. If the session is obtained successfully it will be connected and ready to use.
        * <p>
        * The username specified will have no password and will therefore only be allowed to access public resources on the server.
        *
        * @param attr the session parameters used to configure the new client
        * @param username the user name to associate with this session
        *
        * @return a usable session object
        *
        * @throws nIllegalArgumentException if there is a problem with the supplied arguments (ie parameters are null)
        * @throws nSessionPausedException if the realm is paused and third-party connections are not allowed
        * @throws nSessionAuthenticationException if the username is not valid and/or the realm requests authentication
        * @throws nSessionDuplicateException if the username already has a connection to the realm that is since Nirvana v7.3.1 / v7.9.0 no longer permitted
        * @throws nSessionException there connection was otherwise unable to be established
        * @see nSession
        */
        public static nSession create(nSessionAttributes attr, String username = null)
        {
            return (create(attr, null, username != null ? new NetworkCredential(username, default(string)) : null));
        }
        
        /**
        * Creates a new session based on the specified session parameters. If the session is obtained successfully it will be connected and ready to use.
        * Should the connection or authentication fail the passed nReconnectHandler will be called to determine if another connection attempt should be made
        *
        * @param attr the session parameters used to configure the new client
        * @param handler a handler class for handling reconnect attempts
        * @param username the user name to associate with this session
        * @param password the cleartext password to associate with this session
        *
        * @return a usable session object
        *
        * @throws nIllegalArgumentException if there is a problem with the supplied arguments (ie parameters are null)
        * @throws nSessionPausedException if the realm is paused and third-party connections are not allowed
        * @throws nSessionAuthenticationException if the username is not valid and/or the realm requests authentication
        * @throws nSessionDuplicateException if the username already has a connection to the realm that is since Nirvana v7.3.1 / v7.9.0 no longer permitted
        * @throws nSessionException there connection was otherwise unable to be established
        * @see nSession
        */
        public static nSession create(nSessionAttributes attr, nReconnectHandler handler, String username, SecureString password) {
            return (create(attr, handler, username != null ? new NetworkCredential(username, password) : null));
        }
        
        /**
        * Creates a new session based on the specified session parameters. If the session is obtained successfully it will be connected and ready to use.
        *
        * @param attr the session parameters used to configure the new client
        * @param username the user name to associate with this session
        * @param password the cleartext password to associate with this session
        *
        * @return a usable session object
        *
        * @throws nIllegalArgumentException if there is a problem with the supplied arguments (ie parameters are null)
        * @throws nSessionPausedException if the realm is paused and third-party connections are not allowed
        * @throws nSessionAuthenticationException if the username is not valid and/or the realm requests authentication
        * @throws nSessionDuplicateException if the username already has a connection to the realm that is since Nirvana v7.3.1 / v7.9.0 no longer permitted
        * @throws nSessionException there connection was otherwise unable to be established
        * @see nSession
        */
        public static nSession create(nSessionAttributes attr, String username, SecureString password)
        {
            return (create(attr, null, username != null ? new NetworkCredential(username, password) : null));
        }

        /**
        * Creates a new session based on the specified session parameters. If the session is obtained successfully it will be connected and ready to use.
        *
        * @param attr the session parameters used to configure the new client
        * @param creds the user credentials to associate with this session
        *
        * @return a usable session object
        *
        * @throws nIllegalArgumentException if there is a problem with the supplied arguments (ie parameters are null)
        * @throws nSessionPausedException if the realm is paused and third-party connections are not allowed
        * @throws nSessionAuthenticationException if the username is not valid and/or the realm requests authentication
        * @throws nSessionDuplicateException if the username already has a connection to the realm that is since Nirvana v7.3.1 / v7.9.0 no longer permitted
        * @throws nSessionException there connection was otherwise unable to be established
        * @see nSession
        */
        public static nSession create(nSessionAttributes attr, NetworkCredential creds) {
            return (create(attr, null, creds));
        }

        /**
        * Creates a new session based on the specified session parameters. If the session is obtained successfully it will be connected and ready to use.
        * Should the connection or authentication fail the passed nReconnectHandler will be called to determine if another connection attempt should be made
        *
        * @param attr the session parameters used to configure the new client
        * @param handler a handler class for handling reconnect attempts
        * @param creds the user credentials to associate with this session
        *
        * @return a usable session object
        *
        * @throws nIllegalArgumentException if there is a problem with the supplied arguments (ie parameters are null)
        * @throws nSessionPausedException if the realm is paused and third-party connections are not allowed
        * @throws nSessionAuthenticationException if the username is not valid and/or the realm requests authentication
        * @throws nSessionDuplicateException if the username already has a connection to the realm that is since Nirvana v7.3.1 / v7.9.0 no longer permitted
        * @throws nSessionException there connection was otherwise unable to be established
        * @see nSession
        */
        public static nSession create(nSessionAttributes attr, nReconnectHandler handler, NetworkCredential creds)
        {
            fConnectionSettings.writeQueueMaxDelay = writeDelay;
            if (attr == null)
            {
                throw new nIllegalArgumentException("Null nSessionAttributes supplied");
            }
            else
            {
                
                nSession mySession = new nSession(attr, handler, creds);
                lock(sessionList)
                {
                    // Registration happens only after the nSession constructor returns; if the
                    // constructor throws, nothing is tracked.
                    sessionList.Add(mySession);
                }

                return mySession;
            }
        }

        
        /**
        * @deprecated Since 10.7 creation of multiplexed sessions is intended to be removed. create() sessions should be used instead.
        *
        *
        * Creates a new session multiplexed onto the connection of the session provided.
        * If the session is obtained successfully it will be connected and ready to use.
        * <p>
        *
        * @param creds a new {@link NetworkCredential} to use for this session or null to use the credentials from the exiting session
        *
        * @return a usable session object
        *
        * @throws nIllegalArgumentException if there is a problem with the supplied arguments (ie parameters are null)
        * @throws nSessionPausedException if the realm is paused and third-party connections are not allowed
        * @throws nSessionAuthenticationException if the username is not valid and/or the realm requests authentication
        * @throws nSessionDuplicateException if the username already has a connection to the realm that is since Nirvana v7.3.1 / v7.9.0 no longer permitted
        * @throws nSessionException there connection was otherwise unable to be established
        * @see nSession
        */
        [Obsolete("Creation of multiplexed sessions is deprecated since 10.7 and will be removed in future releases. Standard sessions should be used instead")]
        public static nSession createMultiplexed(nSession session, NetworkCredential newCreds = null)
        {
            if (session == null)
                throw new nIllegalArgumentException("Null nSession supplied");
            // Multiplexing is turned off by default, so this creates an ordinary session from the
            // same attributes. In that case lock(session) is not taken.
            if (!sEnableMultiplexedSessions)
                return create(session.getAttributes(), newCreds);
                
            // Holding the source session's lock keeps two multiplexed sessions from being built on
            // it at the same time.
            lock(session)
            {
                nSession newSession = new nSession(session, newCreds);
                lock(sessionList)
                {
                    sessionList.Add(newSession);
                }
    
                return newSession;
            }
        }

        /**
        * Creates a new session multiplexed onto the connection of the session provided.
        * If the session is obtained successfully it will be connected and ready to use.
        * <p>
        *
        * @param username the user name to use for this session
        *
        * @return a usable session object
        *
        * @throws nIllegalArgumentException if there is a problem with the supplied arguments (ie parameters are null)
        * @throws nSessionPausedException if the realm is paused and third-party connections are not allowed
        * @throws nSessionAuthenticationException if the username is not valid and/or the realm requests authentication
        * @throws nSessionDuplicateException if the username already has a connection to the realm that is since Nirvana v7.3.1 / v7.9.0 no longer permitted
        * @throws nSessionException there connection was otherwise unable to be established
        * @see nSession
        */
        [Obsolete("Creation of multiplexed sessions is deprecated since 10.7 and will be removed in future releases. Standard sessions should be used instead")]
        public static nSession createMultiplexed(nSession session, String newUsername)
        {
            return(createMultiplexed(session, new NetworkCredential(newUsername,default(string)) ));
        }
    
        /**
        * Creates a new session multiplexed onto the connection of the session provided.
        * If the session is obtained successfully it will be connected and ready to use.
        * <p>
        *
        * @param username the user name to use for this session
        * @param password the password to use for this session
        *
        * @return a usable session object
        *
        * @throws nIllegalArgumentException if there is a problem with the supplied arguments (ie parameters are null)
        * @throws nSessionPausedException if the realm is paused and third-party connections are not allowed
        * @throws nSessionAuthenticationException if the username is not valid and/or the realm requests authentication
        * @throws nSessionDuplicateException if the username already has a connection to the realm that is since Nirvana v7.3.1 / v7.9.0 no longer permitted
        * @throws nSessionException there connection was otherwise unable to be established
        * @see nSession
        */
        [Obsolete("Creation of multiplexed sessions is deprecated since 10.7 and will be removed in future releases. Standard sessions should be used instead")]
        public static nSession createMultiplexed(nSession session, String newUsername, SecureString newPassword)
        {
            return createMultiplexed(session, new NetworkCredential(newUsername, newPassword));
        }

        /**
        * @deprecated Since 10.7 creation of multiplexed sessions is intended to be removed.
        *
        * Creates a new session multiplexed onto an existing tcp connection for the sessionAttributes if possible otherwise
        * a new connection will be created.
        * If the session is obtained successfully it will be connected and ready to use.
        * <p>
        *
        * @param sessionAttributes the session parameters used to configure the new client
        * @param userName the name of the user to associate with this session
        *
        * @return a usable session object
        *
        * @throws nIllegalArgumentException if there is a problem with the supplied arguments (ie parameters are null)
        * @throws nSessionPausedException if the realm is paused and third-party connections are not allowed
        * @throws nSessionAuthenticationException if the username is not valid and/or the realm requests authentication
        * @throws nSessionDuplicateException if the username already has a connection to the realm that is since Nirvana v7.3.1 / v7.9.0 no longer permitted
        * @throws nSessionException there connection was otherwise unable to be established
        * @see nSession
        */
        [Obsolete("Creation of multiplexed sessions is deprecated since 10.7 and will be removed in future releases. Standard sessions should be used instead")]
        public static nSession createMultiplexed(nSessionAttributes sessionAttributes, String userName)
        {
            return createMultiplexed(sessionAttributes, new NetworkCredential(userName,default(string)));
        }
    
    
        /**
        * Creates a new session multiplexed onto an existing tcp connection for the sessionAttributes if possible otherwise
        * a new connection will be created.
        * If the session is obtained successfully it will be connected and ready to use.
        * <p>
        *
        * @param sessionAttributes the session parameters used to configure the new client
        * @param userName the name of the user to associate with this session
        * @param password the password of the user to associate with this session
        *
        * @return a usable session object
        *
        * @throws nIllegalArgumentException if there is a problem with the supplied arguments (ie parameters are null)
        * @throws nSessionPausedException if the realm is paused and third-party connections are not allowed
        * @throws nSessionAuthenticationException if the username is not valid and/or the realm requests authentication
        * @throws nSessionDuplicateException if the username already has a connection to the realm that is since Nirvana v7.3.1 / v7.9.0 no longer permitted
        * @throws nSessionException there connection was otherwise unable to be established
        * @see nSession
        */
        [Obsolete("Creation of multiplexed sessions is deprecated since 10.7 and will be removed in future releases. Standard sessions should be used instead")]
        public static nSession createMultiplexed(nSessionAttributes sessionAttributes, String userName, SecureString password)
        {
            return createMultiplexed(sessionAttributes, new NetworkCredential(userName , password));
        }
    
        /**
        * @deprecated Since 10.7 creation of multiplexed sessions is intended to be removed.
        *
        * Creates a new session multiplexed onto an existing tcp connection for the sessionAttributes if possible otherwise
        * a new connection will be created.
        * If the session is obtained successfully it will be connected and ready to use.
        * <p>
        *
        * @param sessionAttributes the session parameters used to configure the new client
        * @param username the name of the user to associate with this session
        * @param password the password of the user to associate with this session
        *
        * @return a usable session object
        *
        * @throws nIllegalArgumentException if there is a problem with the supplied arguments (ie parameters are null)
        * @throws nSessionPausedException if the realm is paused and third-party connections are not allowed
        * @throws nSessionAuthenticationException if the username is not valid and/or the realm requests authentication
        * @throws nSessionDuplicateException if the username already has a connection to the realm that is since Nirvana v7.3.1 / v7.9.0 no longer permitted
        * @throws nSessionException there connection was otherwise unable to be established
        * @see nSession
        */
        [Obsolete("Creation of multiplexed sessions is deprecated since 10.7 and will be removed in future releases. Standard sessions should be used instead")]
        public static nSession createMultiplexed(nSessionAttributes sessionAttributes, NetworkCredential creds = null)
        {
            if (sessionAttributes == null)
            {
                throw new nIllegalArgumentException("Null nSessionAttributes supplied");
            }
            else
            {
                // Looks for a tracked session with the same set of connection strings in any
                // order, matched by count and containment, in a copy taken under the sessionList
                // lock.
                List<nSession> sessions;
                lock (sessionList)
                {
                    sessions = new List<nSession>(sessionList);
                }
                for (int jj = 0; jj < sessions.Count; jj++)
                {
                    nSession session = sessions[jj];
                    if (sessionAttributes.getNumberOfConnections() == session.getAttributes().getNumberOfConnections())
                    {
                        bool allEntriesFound = true;
                        for (int ii = 0; ii < sessionAttributes.getNumberOfConnections(); ii++)
                        {
                            bool entryFound = false;
                            for (int kk = 0; kk < session.getAttributes().getNumberOfConnections(); kk++)
                            {
                                try
                                {
                                    if (session.getAttributes().getConnectionDetail(kk).Equals(sessionAttributes.getConnectionDetail(ii)))
                                    {
                                        entryFound = true;
                                        break;
                                    }
                                }
                                catch(Exception)
                                {
                                   // do nothing as not an exception we are bothered about
                                }
                            }

                            if (!entryFound)
                            {
                                allEntriesFound = false;
                                break;
                            }
                        }

                        if (allEntriesFound)
                        {
                            if (session.isConnected())
                            {
                                if(creds == null)
                                    return createMultiplexed(session, (NetworkCredential)null);
                                return createMultiplexed(session, creds);
                            }
                            else
                            {
                                // A matching session that is not connected is an error; this does
                                // not fall back to opening a new connection.
                                throw new nSessionNotConnectedException("session not connected");
                            }
                        }
                    }
                }
                
                // No matching session found, so a fresh non-multiplexed session is created.
                if(creds != null)
                    return create(sessionAttributes, creds);
                    
                return  create(sessionAttributes);
            }
        }

        /**
         * Closes a session - if there are no other clients referring to this session idinintely connect sessions will remain in the foreground retrying.
         * Initial Connection Factories will reduce the retry delay and then exit. Any eventlisteners or eventlistener observables referring to the session should first remove the event listener
         * @param session the session to close
         * @throws nIllegalArgumentException if there is a problem with the supplied arguments (ie parameters are null)
         */
        public static void close(nSession session)
        {
            if (session != null)
            {
                lock (sessionList)
                {
                    // mainClose runs even for a session this factory does not track, and then the
                    // call throws.
                    if (sessionList.Contains(session))
                    {
                        session.mainClose();
                        sessionList.Remove(session);
                    }
                    else
                    {
                        session.mainClose();
                        throw new nIllegalArgumentException("Unknown session");
                    }
                }
            }
            else
            {
                throw new nIllegalArgumentException("Null session supplied");
            }
        }

        /**
        * Ensure the shutdown of the vended sessions, any eventlisteners or eventlistener observables referring to the session should first remove the event listener
        */
        public static void shutdown()
        {
            // Each session is removed from the list before it is closed, so a close that throws
            // can't stall the loop. Each removal is made under the sessionList lock.
            while (true)
            {
                nSession session;
                lock (sessionList)
                {
                    if (sessionList.Count == 0)
                        break;
                    session = sessionList[0];
                    sessionList.RemoveAt(0);
                }
                try
                {
                    session.close();
                }
                catch (Exception)
                {
                    //dontcare
                }
            }
        }
        
        /**
         * Retrieves the number of open sessions
         * @return the number of active sessions open at the time of the call
         */
        public static int getNoVended()
        {
            return sessionList.Count;
        }
    }
}
