// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Net enums, event arguments, exceptions and session lists.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType
    {
        Local,
        SystemLink,
        PlayerMatch,
        Ranked,
    }

    public enum NetworkSessionState
    {
        Creating,
        Lobby,
        Playing,
        Ended,
    }

    public enum NetworkSessionEndReason
    {
        ClientSignedOut,
        HostEndedSession,
        RemovedByHost,
        Disconnected,
    }

    [Flags]
    public enum SendDataOptions
    {
        None = 0,
        Reliable = 1,
        InOrder = 2,
        ReliableInOrder = 3,
        Chat = 4,
    }

    public class NetworkException : Exception
    {
        public NetworkException()
        {
        }

        public NetworkException(string message) : base(message)
        {
        }

        public NetworkException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class NetworkNotAvailableException : NetworkException
    {
        public NetworkNotAvailableException()
        {
        }

        public NetworkNotAvailableException(string message) : base(message)
        {
        }
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        public GamerJoinedEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; private set; }
    }

    public class GamerLeftEventArgs : EventArgs
    {
        public GamerLeftEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; private set; }
    }

    public class GameStartedEventArgs : EventArgs
    {
    }

    public class GameEndedEventArgs : EventArgs
    {
    }

    public class NetworkSessionEndedEventArgs : EventArgs
    {
        public NetworkSessionEndedEventArgs(NetworkSessionEndReason endReason)
        {
            EndReason = endReason;
        }

        public NetworkSessionEndReason EndReason { get; private set; }
    }

    public class InviteAcceptedEventArgs : EventArgs
    {
        public InviteAcceptedEventArgs(SignedInGamer gamer, bool isCurrentSession)
        {
            Gamer = gamer;
            IsCurrentSession = isCurrentSession;
        }

        public SignedInGamer Gamer { get; private set; }
        public bool IsCurrentSession { get; private set; }
    }

    /// <summary>Eight optional integers describing a session; searches match the slots they set.</summary>
    public class NetworkSessionProperties : IEnumerable<int?>
    {
        private readonly int?[] mValues = new int?[8];

        public int Count
        {
            get { return mValues.Length; }
        }

        public int? this[int index]
        {
            get { return mValues[index]; }
            set { mValues[index] = value; }
        }

        public IEnumerator<int?> GetEnumerator()
        {
            return ((IEnumerable<int?>)mValues).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal NetworkSessionProperties Copy()
        {
            NetworkSessionProperties p = new NetworkSessionProperties();
            Array.Copy(mValues, p.mValues, mValues.Length);
            return p;
        }

        /// <summary>True when every slot set in this search has the same value in the session's properties.</summary>
        internal bool Matches(NetworkSessionProperties session)
        {
            for (int i = 0; i < mValues.Length; i++)
            {
                if (mValues[i].HasValue && mValues[i] != session.mValues[i])
                    return false;
            }
            return true;
        }
    }

    /// <summary>
    /// IsAvailable is always true here, and both round trips come from the single answer to the
    /// search. In XNA the measurement finishes later, and IsAvailable stays false until then.
    /// </summary>
    public sealed class QualityOfService
    {
        internal QualityOfService(TimeSpan roundtrip)
        {
            AverageRoundtripTime = roundtrip;
            MinimumRoundtripTime = roundtrip;
            IsAvailable = true;
        }

        public bool IsAvailable { get; private set; }
        public TimeSpan AverageRoundtripTime { get; private set; }
        public TimeSpan MinimumRoundtripTime { get; private set; }
    }

    /// <summary>A session found by NetworkSession.Find: what its host answered to the search.</summary>
    public sealed class AvailableNetworkSession
    {
        internal System.Net.IPEndPoint HostEndPoint;
        internal NetworkSessionType SessionType;
        internal List<SignedInGamer> LocalGamers;

        internal AvailableNetworkSession()
        {
        }

        public string HostGamertag { get; internal set; }
        public int CurrentGamerCount { get; internal set; }
        public int OpenPublicGamerSlots { get; internal set; }
        public int OpenPrivateGamerSlots { get; internal set; }
        public NetworkSessionProperties SessionProperties { get; internal set; }
        public QualityOfService QualityOfService { get; internal set; }
    }

    public sealed class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>, IDisposable
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> list) : base(list)
        {
        }

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }

    /// <summary>A read-only view of a session's gamers that the session keeps up to date.</summary>
    public sealed class GamerCollection<T> : ReadOnlyCollection<T> where T : Gamer
    {
        internal GamerCollection(List<T> list) : base(list)
        {
        }
    }
}
