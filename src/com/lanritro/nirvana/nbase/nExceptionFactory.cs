/*
 * Turns a numeric exception id and a message into a typed client exception, returning the base
 * nBaseClientException for any id without a case.
 */
using System;
using com.lanritro.nirvana.client;
namespace com.lanritro.nirvana.nbase
{
	/// <summary> Used to create exceptions - takes an exception id and creates the correct exception with the correct message 
	/// returns an nBaseClientException if the exception can not be mapped 
	/// 
	/// 
	/// </summary>
    public class nExceptionFactory
    {

        /// <summary>
        /// Ids are not contiguous: 19 to 33 and 36 to 38 have no constant, and any such value
        /// reaches the default branch.
        /// </summary>
        public const int nChannelNotFound = 0;
        public const int nUnknownRealm = 1;
        public const int nChannelAlreadyExists = 2;
        public const int nRealmAlreadyBound = 3;
        public const int nRealmNotReachable = 4;
        public const int nRealmNotFound = 5;
        public const int nUserAlreadySubscribed = 6;
        public const int nSelectorParser = 7;
        public const int nUserNotSubscribed = 8;
        public const int nExceededLimit = 9;
        public const int nTransactionNoSuchTXID = 10;
        public const int nNameSpaceConfict = 11;
        public const int nDuplicateJoin = 12;
        public const int nNamedBound = 13;
        public const int nNameDoesNotExist = 14;
        /// <summary>
        /// nSchedulerGrammer has no case in getException, so id 15 yields a plain
        /// nBaseClientException; the same holds for 34 and 35 below.
        /// </summary>
        public const int nSchedulerGrammer = 15;
        public const int nRealmInUse = 16;
        public const int nClusterNotReady = 17;
        public const int nIllegalChanMode = 18;
        public const int nZoneAlreadyExistsException = 34;
        public const int nZoneDoesNotExistException = 35;
        public const int nPublishPaused = 39;
        public const int nMasterRedirect = 40;


        /// <summary>
        /// The return type requires every case's exception to derive from nBaseClientException, so
        /// callers can catch that one type and test for subclasses. msg is passed through
        /// unchanged. Example: getException(6, "m") gives nChannelAlreadySubscribedException("m"),
        /// and getException(99, "m") gives nBaseClientException("m").
        /// </summary>
        public static nBaseClientException getException(int id, String msg)
        {
            switch (id)
            {
                case nChannelNotFound:
                    return new nChannelNotFoundException(msg);
                case nUnknownRealm:
                    return new nUnknownRemoteRealmException(msg);
                case nChannelAlreadyExists:
                    return new nChannelAlreadyExistsException(msg);
                case nRealmAlreadyBound:
                    return new nRealmAlreadyBoundException(msg);
                case nRealmNotReachable:
                    return new nRealmUnreachableException(msg);
                case nRealmNotFound:
                    return new nRealmNotFoundException(msg);
                case nUserAlreadySubscribed:
                    return new nChannelAlreadySubscribedException(msg);
                case nSelectorParser:
                    return new nSelectorParserException(msg);
                case nUserNotSubscribed:
                    return new nUserNotSubscribedException(msg);
                case nExceededLimit:
                    return new nExceededLimitException(msg);
                case nTransactionNoSuchTXID:
                    return new nTransactionNoSuchTXIDException(msg);
                case nNameSpaceConfict:
                    return new nNameSpaceConflictException(msg);
                case nDuplicateJoin:
                    return new nDuplicateJoinException(msg);
                case nNamedBound:
                    return new nNameAlreadyBoundException(msg);
                case nNameDoesNotExist:
                    return new nNameDoesNotExistException(msg);
                case nRealmInUse:
                    return new nRealmInUseException(msg);
                case nIllegalChanMode:
                    return new nIllegalChannelMode(msg);
                case nPublishPaused:
                    return new nPublishedPausedException(msg);
                case nMasterRedirect:
                    return new nMasterRedirectException(msg);
                // Id 17 (nClusterNotReady) produces nSecurityException, so a handler for that type
                // also receives this case.
                case nClusterNotReady:
                    return new nSecurityException(msg);
                // Also reached by negative ids and by any id above 40.
                default:
                    return new nBaseClientException(msg);
            }
        }
    }
}
