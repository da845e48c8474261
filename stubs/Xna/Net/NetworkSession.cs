// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Net.NetworkSession (sessions over UDP on 127.0.0.1 only).
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// A game session between this machine and others on the loopback address. The host owns the
    /// session: it binds the first free port from LACROSSE_NET_PORT (default 31000) on, answers
    /// searches, admits joiners, numbers gamers and sends everybody the gamer list and session
    /// state; clients talk only to the host, which passes their packets on. A background thread
    /// receives datagrams, acknowledges and resends reliable ones and answers searches; everything
    /// the game sees changes only in Update, on the game's thread, where the events are raised.
    /// </summary>
    public sealed class NetworkSession : IDisposable
    {
        #region Wire format

        private const int PortCount = 8;
        private const byte Everybody = 255;
        private const byte HostMachine = 0;

        // Datagram kinds.
        private const byte MsgDiscover = 1;
        private const byte MsgInfo = 2;
        private const byte MsgJoin = 3;
        private const byte MsgAccepted = 4;
        private const byte MsgRefused = 5;
        private const byte MsgReliable = 6;
        private const byte MsgAck = 7;
        private const byte MsgUnreliable = 8;
        private const byte MsgPing = 9;
        private const byte MsgPong = 10;
        private const byte MsgLeave = 11;
        private const byte MsgEnd = 12;

        // Payloads carried by MsgReliable and MsgUnreliable.
        private const byte PayRoster = 20;
        private const byte PayData = 21;
        private const byte PaySetReady = 22;
        private const byte PayAddGamers = 23;

        private static readonly TimeSpan ResendAfter = TimeSpan.FromMilliseconds(200);
        private static readonly TimeSpan PingEvery = TimeSpan.FromSeconds(1);
        private static readonly TimeSpan DropAfter = TimeSpan.FromSeconds(10);

        #endregion

        #region Inner types

        private sealed class Member
        {
            public byte Id;
            public byte Machine;
            public string Tag;
            public bool Ready;
        }

        private sealed class Outgoing
        {
            public int Seq;
            public byte[] Datagram;
            public DateTime Sent;
        }

        /// <summary>The other end of a link: for the host each client machine, for a client the host.</summary>
        private sealed class Peer
        {
            public IPEndPoint EndPoint;
            public byte Machine;
            public int NextSendSeq;
            public int NextRecvSeq;
            public int NextUnreliableSeq;
            public int LastInOrderSeq = -1;
            public readonly List<Outgoing> Unacked = new List<Outgoing>();
            public readonly Dictionary<int, byte[]> Early = new Dictionary<int, byte[]>();
            public DateTime LastHeard = DateTime.UtcNow;
            public DateTime LastPing = DateTime.UtcNow;
            public TimeSpan Roundtrip;
        }

        private sealed class Inbound
        {
            public byte Sender;
            public byte Recipient;
            public byte[] Data;
            public DateTime Due;
        }

        private sealed class NetAsyncResult : IAsyncResult
        {
            public object Result;
            public Exception Error;
            private readonly ManualResetEvent mDone = new ManualResetEvent(true);

            public NetAsyncResult(object state)
            {
                AsyncState = state;
            }

            public object AsyncState { get; private set; }
            public WaitHandle AsyncWaitHandle { get { return mDone; } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }

            public object End()
            {
                if (Error != null)
                    throw Error;
                return Result;
            }
        }

        #endregion

        #region Fields

        private readonly object mSync = new object();
        private readonly bool mIsHost;
        private readonly Random mRandom = new Random();
        private Socket mSocket;
        private Thread mThread;
        private volatile bool mClosed;

        // The session as the network knows it (guarded by mSync).
        private NetworkSessionType mType;
        private int mMaxGamers;
        private int mPrivateSlots;
        private NetworkSessionProperties mProperties;
        private NetworkSessionState mState = NetworkSessionState.Lobby;
        private List<Member> mMembers = new List<Member>();
        private byte mMachine;
        private readonly List<Inbound> mInbound = new List<Inbound>();
        private bool mEndPending;
        private NetworkSessionEndReason mEndReason;

        // Host side: client machines by end point.
        private readonly Dictionary<string, Peer> mPeers = new Dictionary<string, Peer>();
        private byte mNextId;
        private byte mNextMachine = 1;

        // Client side: the link to the host and the join handshake.
        private Peer mHostPeer;
        private bool mAccepted;
        private bool mHaveRoster;
        private bool mRefused;
        private DateTime mLastJoinSent;
        private string[] mJoinTags;

        // What the game sees (game thread only).
        private readonly List<NetworkGamer> mAll = new List<NetworkGamer>();
        private readonly List<LocalNetworkGamer> mLocal = new List<LocalNetworkGamer>();
        private readonly List<NetworkGamer> mRemote = new List<NetworkGamer>();
        private readonly Dictionary<byte, NetworkGamer> mKnown = new Dictionary<byte, NetworkGamer>();
        private readonly List<SignedInGamer> mSignedIn = new List<SignedInGamer>();
        private readonly List<NetworkGamer> mJoinedEvents = new List<NetworkGamer>();
        private readonly List<NetworkGamer> mLeftEvents = new List<NetworkGamer>();
        private NetworkSessionState mRaisedState = NetworkSessionState.Lobby;
        private bool mEndRaised;
        private NetworkGamer mHost;

        #endregion

        #region Construction

        private NetworkSession(bool isHost)
        {
            mIsHost = isHost;
            AllGamers = new GamerCollection<NetworkGamer>(mAll);
            LocalGamers = new GamerCollection<LocalNetworkGamer>(mLocal);
            RemoteGamers = new GamerCollection<NetworkGamer>(mRemote);
        }

        private static int BasePort
        {
            get
            {
                int port;
                string text = Environment.GetEnvironmentVariable("LACROSSE_NET_PORT");
                if (text != null && int.TryParse(text, out port) && port > 0 && port + PortCount <= IPEndPoint.MaxPort)
                    return port;
                return 31000;
            }
        }

        private static Socket OpenSocket(int port)
        {
            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try
            {
                s.Bind(new IPEndPoint(IPAddress.Loopback, port));
            }
            catch (SocketException)
            {
                s.Close();
                return null;
            }
            s.ReceiveTimeout = 50;
            return s;
        }

        private static void CheckGamers(IEnumerable<SignedInGamer> localGamers)
        {
            if (localGamers == null)
                throw new ArgumentNullException("localGamers");
            foreach (SignedInGamer g in localGamers)
            {
                if (g == null)
                    throw new ArgumentNullException("localGamers");
            }
        }

        public static NetworkSession Create(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers,
                                            int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties)
        {
            CheckGamers(localGamers);
            if (maxGamers < 2 || maxGamers > 31)
                throw new ArgumentOutOfRangeException("maxGamers");
            if (privateGamerSlots < 0 || privateGamerSlots > maxGamers)
                throw new ArgumentOutOfRangeException("privateGamerSlots");

            NetworkSession session = new NetworkSession(true);
            session.mType = sessionType;
            session.mMaxGamers = maxGamers;
            session.mPrivateSlots = privateGamerSlots;
            session.mProperties = sessionProperties != null ? sessionProperties.Copy() : new NetworkSessionProperties();
            session.mMachine = HostMachine;
            foreach (SignedInGamer g in localGamers)
            {
                session.mSignedIn.Add(g);
                session.AddMember(HostMachine, g.Gamertag);
            }
            if (session.mMembers.Count > maxGamers)
                throw new InvalidOperationException("More local gamers than the session holds.");

            if (sessionType != NetworkSessionType.Local)
            {
                for (int i = 0; i < PortCount && session.mSocket == null; i++)
                    session.mSocket = OpenSocket(BasePort + i);
                if (session.mSocket == null)
                    throw new NetworkNotAvailableException("No free UDP port on 127.0.0.1 from " + BasePort + ".");
                session.StartThread();
            }
            session.SyncGamers();
            return session;
        }

        private void StartThread()
        {
            mThread = new Thread(ReceiveLoop);
            mThread.IsBackground = true;
            mThread.Name = "NetworkSession";
            mThread.Start();
        }

        #endregion

        #region Find and join

        public static IAsyncResult BeginFind(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers,
                                             NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            // The search runs here, on the caller's thread, and the callback fires before
            // BeginFind returns, so the result is always already completed. In XNA the search runs
            // in the background and completes later.
            NetAsyncResult result = new NetAsyncResult(asyncState);
            try
            {
                result.Result = Find(sessionType, localGamers, searchProperties);
            }
            catch (Exception e)
            {
                result.Error = e;
            }
            if (callback != null)
                callback(result);
            return result;
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return (AvailableNetworkSessionCollection)((NetAsyncResult)result).End();
        }

        /// <summary>Asks every port of the range for its session and keeps the answers that match.</summary>
        public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers,
                                                             NetworkSessionProperties searchProperties)
        {
            CheckGamers(localGamers);
            List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
            if (sessionType == NetworkSessionType.Local)
                return new AvailableNetworkSessionCollection(found);

            Socket s = OpenSocket(0);
            if (s == null)
                throw new NetworkNotAvailableException("Cannot open a UDP socket on 127.0.0.1.");
            try
            {
                DateTime sent = DateTime.UtcNow;
                byte[] ask = new byte[] { MsgDiscover, (byte)sessionType };
                for (int i = 0; i < PortCount; i++)
                {
                    try
                    {
                        s.SendTo(ask, new IPEndPoint(IPAddress.Loopback, BasePort + i));
                    }
                    catch (SocketException)
                    {
                    }
                }
                byte[] buffer = new byte[65536];
                HashSet<string> seen = new HashSet<string>();
                while (DateTime.UtcNow - sent < TimeSpan.FromMilliseconds(300))
                {
                    EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    int n;
                    try
                    {
                        n = s.ReceiveFrom(buffer, ref from);
                    }
                    catch (SocketException)
                    {
                        continue;
                    }
                    if (n < 1 || buffer[0] != MsgInfo || !seen.Add(from.ToString()))
                        continue;
                    BinaryReader r = new BinaryReader(new MemoryStream(buffer, 1, n - 1));
                    AvailableNetworkSession a = new AvailableNetworkSession();
                    a.HostEndPoint = (IPEndPoint)from;
                    a.LocalGamers = new List<SignedInGamer>(localGamers);
                    a.SessionType = (NetworkSessionType)r.ReadByte();
                    a.HostGamertag = r.ReadString();
                    a.CurrentGamerCount = r.ReadByte();
                    a.OpenPublicGamerSlots = r.ReadByte();
                    a.OpenPrivateGamerSlots = r.ReadByte();
                    a.SessionProperties = ReadProperties(r);
                    a.QualityOfService = new QualityOfService(DateTime.UtcNow - sent);
                    if (a.SessionType != sessionType || a.OpenPublicGamerSlots == 0)
                        continue;
                    if (searchProperties != null && !searchProperties.Matches(a.SessionProperties))
                        continue;
                    found.Add(a);
                }
            }
            finally
            {
                s.Close();
            }
            return new AvailableNetworkSessionCollection(found);
        }

        public static IAsyncResult BeginJoin(AvailableNetworkSession availableSession, AsyncCallback callback, object asyncState)
        {
            if (availableSession == null)
                throw new ArgumentNullException("availableSession");
            NetAsyncResult result = new NetAsyncResult(asyncState);
            try
            {
                // The join, including the handshake wait of up to five seconds, runs here on the
                // caller's thread, and the callback fires before BeginJoin returns. In XNA the
                // join completes asynchronously.
                result.Result = Join(availableSession);
            }
            catch (Exception e)
            {
                result.Error = e;
            }
            if (callback != null)
                callback(result);
            return result;
        }

        public static NetworkSession EndJoin(IAsyncResult result)
        {
            return (NetworkSession)((NetAsyncResult)result).End();
        }

        /// <summary>
        /// Joins with the local gamers that searched for the session: sends the join request until
        /// the host admits or refuses, then waits for the gamer list.
        /// </summary>
        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            if (availableSession == null)
                throw new ArgumentNullException("availableSession");
            List<SignedInGamer> gamers = availableSession.LocalGamers;

            NetworkSession session = new NetworkSession(false);
            session.mType = availableSession.SessionType;
            session.mSignedIn.AddRange(gamers);
            session.mJoinTags = new string[gamers.Count];
            for (int i = 0; i < gamers.Count; i++)
                session.mJoinTags[i] = gamers[i].Gamertag;
            session.mSocket = OpenSocket(0);
            if (session.mSocket == null)
                throw new NetworkNotAvailableException("Cannot open a UDP socket on 127.0.0.1.");
            session.mHostPeer = new Peer { EndPoint = availableSession.HostEndPoint, Machine = HostMachine };
            session.StartThread();

            DateTime start = DateTime.UtcNow;
            while (true)
            {
                lock (session.mSync)
                {
                    if (session.mAccepted && session.mHaveRoster)
                        break;
                    if (session.mRefused || DateTime.UtcNow - start > TimeSpan.FromSeconds(5))
                    {
                        bool refused = session.mRefused;
                        session.Close();
                        throw new NetworkException(refused ? "The host refused the join (session full or in play)."
                                                           : "The host did not answer.");
                    }
                }
                Thread.Sleep(10);
            }
            session.SyncGamers();
            return session;
        }

        public static IAsyncResult BeginJoinInvited(IEnumerable<SignedInGamer> localGamers, AsyncCallback callback, object asyncState)
        {
            CheckGamers(localGamers);
            NetAsyncResult result = new NetAsyncResult(asyncState);
            // The result always carries this error, so EndJoinInvited always throws. XNA instead
            // joins the session named by the accepted invitation.
            result.Error = new NetworkException("No game invitation has been accepted.");
            if (callback != null)
                callback(result);
            return result;
        }

        public static NetworkSession EndJoinInvited(IAsyncResult result)
        {
            return (NetworkSession)((NetAsyncResult)result).End();
        }

        /// <summary>Raised when a gamer accepts a game invitation; nothing on this machine sends invitations.</summary>
        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;

        #endregion

        #region Properties

        public GamerCollection<NetworkGamer> AllGamers { get; private set; }
        public GamerCollection<LocalNetworkGamer> LocalGamers { get; private set; }
        public GamerCollection<NetworkGamer> RemoteGamers { get; private set; }

        public NetworkGamer Host
        {
            get { return mHost; }
        }

        public bool IsHost
        {
            get { return mIsHost; }
        }

        public bool IsDisposed { get; private set; }

        public bool IsEveryoneReady
        {
            get
            {
                if (mAll.Count == 0)
                    return false;
                foreach (NetworkGamer g in mAll)
                {
                    if (!g.IsReady)
                        return false;
                }
                return true;
            }
        }

        public NetworkSessionState SessionState
        {
            get
            {
                lock (mSync)
                {
                    return mState;
                }
            }
        }

        public NetworkSessionType SessionType
        {
            get { return mType; }
        }

        public NetworkSessionProperties SessionProperties
        {
            get
            {
                lock (mSync)
                {
                    return mProperties;
                }
            }
        }

        public int MaxGamers
        {
            get
            {
                lock (mSync)
                {
                    return mMaxGamers;
                }
            }
        }

        public int PrivateGamerSlots
        {
            get
            {
                lock (mSync)
                {
                    return mPrivateSlots;
                }
            }
        }

        /// <summary>Extra delay added to every packet that arrives from another machine.</summary>
        public TimeSpan SimulatedLatency { get; set; }

        /// <summary>Share (0 to 1) of unreliable packets to other machines that are dropped.</summary>
        public float SimulatedPacketLoss { get; set; }

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        public event EventHandler<GameStartedEventArgs> GameStarted;
        public event EventHandler<GameEndedEventArgs> GameEnded;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        #endregion

        #region Game-thread operations

        private void CheckUsable()
        {
            if (IsDisposed)
                throw new ObjectDisposedException("NetworkSession");
        }

        public void AddLocalGamer(SignedInGamer gamer)
        {
            CheckUsable();
            if (gamer == null)
                throw new ArgumentNullException("gamer");
            foreach (LocalNetworkGamer g in mLocal)
            {
                if (g.SignedInGamer == gamer)
                    throw new InvalidOperationException("That gamer is already in the session.");
            }
            lock (mSync)
            {
                if (mMembers.Count >= mMaxGamers)
                    throw new InvalidOperationException("The session is full.");
                if (mState == NetworkSessionState.Ended)
                    throw new InvalidOperationException("The session has ended.");
                mSignedIn.Add(gamer);
                if (mIsHost)
                {
                    AddMember(HostMachine, gamer.Gamertag);
                    SendRoster();
                }
                else
                {
                    MemoryStream ms = new MemoryStream();
                    BinaryWriter w = new BinaryWriter(ms);
                    w.Write(PayAddGamers);
                    w.Write((byte)1);
                    w.Write(gamer.Gamertag);
                    SendPayload(mHostPeer, ms.ToArray(), true, false);
                }
            }
            if (mIsHost)
                SyncGamers();
        }

        public void StartGame()
        {
            CheckUsable();
            if (!mIsHost)
                throw new InvalidOperationException("Only the host can start the game.");
            lock (mSync)
            {
                if (mState != NetworkSessionState.Lobby)
                    throw new InvalidOperationException("The session is not in the lobby.");
                mState = NetworkSessionState.Playing;
                SendRoster();
            }
        }

        public void EndGame()
        {
            CheckUsable();
            if (!mIsHost)
                throw new InvalidOperationException("Only the host can end the game.");
            lock (mSync)
            {
                if (mState == NetworkSessionState.Playing)
                {
                    mState = NetworkSessionState.Lobby;
                    SendRoster();
                }
            }
        }

        internal void SetReady(LocalNetworkGamer gamer, bool ready)
        {
            if (IsDisposed)
                return;
            lock (mSync)
            {
                Member m = FindMember(gamer.Id);
                if (m == null)
                    return;
                m.Ready = ready;
                if (mIsHost)
                {
                    SendRoster();
                }
                else
                {
                    SendPayload(mHostPeer, new byte[] { PaySetReady, gamer.Id, (byte)(ready ? 1 : 0) }, true, false);
                }
            }
        }

        /// <summary>Sends a packet from a local gamer to one gamer, or to every gamer (the sender too) when recipient is null.</summary>
        internal void Send(LocalNetworkGamer sender, NetworkGamer recipient, byte[] data, SendDataOptions options)
        {
            CheckUsable();
            if (recipient != null && recipient.mSession != this)
                throw new ArgumentException("The recipient is not in this session.", "recipient");
            byte to = recipient == null ? Everybody : recipient.Id;
            bool reliable = (options & SendDataOptions.Reliable) != 0;
            bool inOrder = (options & SendDataOptions.InOrder) != 0;
            lock (mSync)
            {
                if (recipient == null || recipient.IsLocal)
                    mInbound.Add(new Inbound { Sender = sender.Id, Recipient = to, Data = data, Due = DateTime.UtcNow });
                if (mSocket == null || (recipient != null && recipient.IsLocal))
                    return;
                if (!reliable && SimulatedPacketLoss > 0 && mRandom.NextDouble() < SimulatedPacketLoss)
                    return;
                byte[] payload = DataPayload(sender.Id, to, options, data);
                if (!mIsHost)
                {
                    SendPayload(mHostPeer, payload, reliable, inOrder);
                }
                else
                {
                    foreach (Peer p in mPeers.Values)
                    {
                        if (recipient == null || p.Machine == recipient.mMachine)
                            SendPayload(p, payload, reliable, inOrder);
                    }
                }
            }
        }

        internal TimeSpan RoundtripTo(byte machine)
        {
            lock (mSync)
            {
                if (!mIsHost)
                    return mHostPeer != null ? mHostPeer.Roundtrip : TimeSpan.Zero;
                foreach (Peer p in mPeers.Values)
                {
                    if (p.Machine == machine)
                        return p.Roundtrip;
                }
                return TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Brings the gamer lists and state up to date with the network, hands arrived packets to
        /// the local gamers and raises the events, in that order.
        /// </summary>
        public void Update()
        {
            CheckUsable();
            SyncGamers();
            NetworkSessionState state;
            bool endNow;
            List<Inbound> due = new List<Inbound>();
            lock (mSync)
            {
                state = mState;
                endNow = mEndPending && !mEndRaised;
                DateTime now = DateTime.UtcNow;
                for (int i = 0; i < mInbound.Count; i++)
                {
                    if (mInbound[i].Due <= now)
                    {
                        due.Add(mInbound[i]);
                        mInbound.RemoveAt(i);
                        i--;
                    }
                }
            }

            foreach (Inbound p in due)
            {
                NetworkGamer sender;
                if (!mKnown.TryGetValue(p.Sender, out sender))
                    continue;
                foreach (LocalNetworkGamer g in mLocal)
                {
                    if (p.Recipient == Everybody || p.Recipient == g.Id)
                        g.Deliver(p.Data, sender);
                }
            }

            while (mLeftEvents.Count > 0 || mJoinedEvents.Count > 0)
            {
                if (mLeftEvents.Count > 0)
                {
                    NetworkGamer g = mLeftEvents[0];
                    mLeftEvents.RemoveAt(0);
                    if (GamerLeft != null)
                        GamerLeft(this, new GamerLeftEventArgs(g));
                }
                else
                {
                    NetworkGamer g = mJoinedEvents[0];
                    mJoinedEvents.RemoveAt(0);
                    if (GamerJoined != null)
                        GamerJoined(this, new GamerJoinedEventArgs(g));
                }
                if (IsDisposed)
                    return;
            }

            if (state != mRaisedState && state != NetworkSessionState.Ended)
            {
                NetworkSessionState was = mRaisedState;
                mRaisedState = state;
                if (state == NetworkSessionState.Playing && GameStarted != null)
                    GameStarted(this, new GameStartedEventArgs());
                else if (state == NetworkSessionState.Lobby && was == NetworkSessionState.Playing && GameEnded != null)
                    GameEnded(this, new GameEndedEventArgs());
                if (IsDisposed)
                    return;
            }

            if (endNow)
            {
                mEndRaised = true;
                Close();
                if (SessionEnded != null)
                    SessionEnded(this, new NetworkSessionEndedEventArgs(mEndReason));
            }
        }

        /// <summary>Makes the visible gamer lists match the member list, queueing joined and left events.</summary>
        private void SyncGamers()
        {
            List<Member> members;
            lock (mSync)
            {
                members = new List<Member>();
                foreach (Member m in mMembers)
                    members.Add(new Member { Id = m.Id, Machine = m.Machine, Tag = m.Tag, Ready = m.Ready });
            }

            for (int i = 0; i < mAll.Count; i++)
            {
                NetworkGamer g = mAll[i];
                if (members.Find(m => m.Id == g.Id) == null)
                {
                    mAll.RemoveAt(i);
                    i--;
                    mLocal.Remove(g as LocalNetworkGamer);
                    mRemote.Remove(g);
                    // A gamer who came and went between two updates is not announced at all.
                    if (!mJoinedEvents.Remove(g))
                        mLeftEvents.Add(g);
                }
            }

            List<NetworkGamer> ordered = new List<NetworkGamer>();
            foreach (Member m in members)
            {
                NetworkGamer g = mAll.Find(x => x.Id == m.Id);
                if (g == null)
                {
                    if (m.Machine == mMachine)
                    {
                        // The host may have made the tag unique, so a renamed gamer is matched by its original tag.
                        SignedInGamer signedIn = mSignedIn.Find(s => s.Gamertag == m.Tag)
                                                 ?? mSignedIn.Find(s => m.Tag.StartsWith(s.Gamertag + " ("))
                                                 ?? (mSignedIn.Count > 0 ? mSignedIn[0] : null);
                        mSignedIn.Remove(signedIn);
                        LocalNetworkGamer lg = new LocalNetworkGamer(this, m.Id, m.Machine, signedIn, m.Tag);
                        mLocal.Add(lg);
                        g = lg;
                    }
                    else
                    {
                        g = new NetworkGamer(this, m.Id, m.Machine, m.Tag);
                        mRemote.Add(g);
                    }
                    mKnown[m.Id] = g;
                    mJoinedEvents.Add(g);
                }
                g.mReady = m.Ready;
                ordered.Add(g);
            }
            // As in XNA, the list changes only when gamers join, leave or move, so other threads may enumerate it meanwhile.
            if (!ordered.SequenceEqual(mAll))
            {
                mAll.Clear();
                mAll.AddRange(ordered);
            }

            // The host gamer is the first gamer of the host machine.
            mHost = mAll.Find(x => x.mMachine == HostMachine);
        }

        public void Dispose()
        {
            if (IsDisposed)
                return;
            Close();
            IsDisposed = true;
        }

        /// <summary>Tells the other side that this machine is going (three times, nothing is resent later) and closes the socket.</summary>
        private void Close()
        {
            lock (mSync)
            {
                if (mClosed)
                    return;
                mClosed = true;
                mState = NetworkSessionState.Ended;
                if (mSocket == null)
                    return;
                for (int i = 0; i < 3; i++)
                {
                    if (mIsHost)
                    {
                        foreach (Peer p in mPeers.Values)
                            SendRaw(new byte[] { MsgEnd, (byte)NetworkSessionEndReason.HostEndedSession }, p.EndPoint);
                    }
                    else if (mHostPeer != null)
                    {
                        SendRaw(new byte[] { MsgLeave }, mHostPeer.EndPoint);
                    }
                }
                mSocket.Close();
            }
        }

        #endregion

        #region Member list (caller holds mSync)

        /// <summary>Host: adds a gamer; a gamertag already in the session gets " (2)", " (3)"... so that tags stay unique.</summary>
        private Member AddMember(byte machine, string tag)
        {
            string unique = tag;
            for (int n = 2; mMembers.Exists(x => x.Tag == unique); n++)
                unique = tag + " (" + n + ")";
            Member m = new Member { Id = mNextId++, Machine = machine, Tag = unique };
            if (mNextId == Everybody)
                mNextId = 0;
            mMembers.Add(m);
            return m;
        }

        private Member FindMember(byte id)
        {
            return mMembers.Find(m => m.Id == id);
        }

        private int OpenPublicSlots
        {
            get { return Math.Max(0, mMaxGamers - mPrivateSlots - mMembers.Count); }
        }

        private void WriteRoster(BinaryWriter w)
        {
            w.Write((byte)mState);
            w.Write((byte)mMaxGamers);
            w.Write((byte)mPrivateSlots);
            WriteProperties(w, mProperties);
            w.Write((byte)mMembers.Count);
            foreach (Member m in mMembers)
            {
                w.Write(m.Id);
                w.Write(m.Machine);
                w.Write(m.Tag);
                w.Write(m.Ready);
            }
        }

        /// <summary>Host: sends the whole session (state, slots, properties, gamers) to every client.</summary>
        private void SendRoster()
        {
            if (mSocket == null || mPeers.Count == 0)
                return;
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write(PayRoster);
            WriteRoster(w);
            byte[] payload = ms.ToArray();
            foreach (Peer p in mPeers.Values)
                SendPayload(p, payload, true, false);
        }

        /// <summary>Client: takes the host's session description; ready flags of this machine's gamers stay as set here.</summary>
        private void ReadRoster(BinaryReader r)
        {
            mState = (NetworkSessionState)r.ReadByte();
            mMaxGamers = r.ReadByte();
            mPrivateSlots = r.ReadByte();
            mProperties = ReadProperties(r);
            int count = r.ReadByte();
            List<Member> members = new List<Member>();
            for (int i = 0; i < count; i++)
            {
                Member m = new Member { Id = r.ReadByte(), Machine = r.ReadByte(), Tag = r.ReadString(), Ready = r.ReadBoolean() };
                Member old = FindMember(m.Id);
                if (old != null && m.Machine == mMachine)
                    m.Ready = old.Ready;
                members.Add(m);
            }
            mMembers = members;
            mHaveRoster = true;
        }

        private static void WriteProperties(BinaryWriter w, NetworkSessionProperties p)
        {
            for (int i = 0; i < p.Count; i++)
            {
                w.Write(p[i].HasValue);
                w.Write(p[i].GetValueOrDefault());
            }
        }

        private static NetworkSessionProperties ReadProperties(BinaryReader r)
        {
            NetworkSessionProperties p = new NetworkSessionProperties();
            for (int i = 0; i < p.Count; i++)
            {
                bool has = r.ReadBoolean();
                int value = r.ReadInt32();
                if (has)
                    p[i] = value;
            }
            return p;
        }

        private static byte[] DataPayload(byte sender, byte recipient, SendDataOptions options, byte[] data)
        {
            byte[] payload = new byte[4 + data.Length];
            payload[0] = PayData;
            payload[1] = sender;
            payload[2] = recipient;
            payload[3] = (byte)options;
            Buffer.BlockCopy(data, 0, payload, 4, data.Length);
            return payload;
        }

        #endregion

        #region Transport (caller holds mSync)

        private void SendRaw(byte[] datagram, EndPoint to)
        {
            try
            {
                mSocket.SendTo(datagram, to);
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void SendPayload(Peer peer, byte[] payload, bool reliable, bool inOrder)
        {
            if (peer == null || mClosed)
                return;
            byte[] datagram = new byte[6 + payload.Length];
            int seq = reliable ? peer.NextSendSeq++ : peer.NextUnreliableSeq++;
            datagram[0] = reliable ? MsgReliable : MsgUnreliable;
            BitConverter.GetBytes(seq).CopyTo(datagram, 1);
            datagram[5] = (byte)(inOrder ? 1 : 0);
            Buffer.BlockCopy(payload, 0, datagram, 6, payload.Length);
            if (reliable)
                peer.Unacked.Add(new Outgoing { Seq = seq, Datagram = datagram, Sent = DateTime.UtcNow });
            SendRaw(datagram, peer.EndPoint);
        }

        private void ReceiveLoop()
        {
            byte[] buffer = new byte[65536];
            while (!mClosed)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int n = 0;
                try
                {
                    n = mSocket.ReceiveFrom(buffer, ref from);
                }
                catch (SocketException)
                {
                    n = 0;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                lock (mSync)
                {
                    if (mClosed)
                        return;
                    if (n > 0)
                    {
                        try
                        {
                            Handle(buffer, n, (IPEndPoint)from);
                        }
                        catch (EndOfStreamException)
                        {
                            // A short datagram is not ours; ignore it.
                        }
                    }
                    Tick();
                }
            }
        }

        private Peer PeerFor(IPEndPoint from)
        {
            if (!mIsHost)
                return mHostPeer != null && mHostPeer.EndPoint.Equals(from) ? mHostPeer : null;
            Peer p;
            mPeers.TryGetValue(from.ToString(), out p);
            return p;
        }

        private void Handle(byte[] buffer, int length, IPEndPoint from)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(buffer, 1, length - 1));
            Peer peer = PeerFor(from);
            if (peer != null)
                peer.LastHeard = DateTime.UtcNow;
            switch (buffer[0])
            {
                case MsgDiscover:
                    if (mIsHost && mState == NetworkSessionState.Lobby && r.ReadByte() == (byte)mType)
                        SendRaw(InfoDatagram(), from);
                    break;
                case MsgJoin:
                    if (mIsHost)
                        HandleJoin(r, from, peer);
                    break;
                case MsgAccepted:
                    if (!mIsHost && peer != null)
                    {
                        if (!mAccepted)
                        {
                            mMachine = r.ReadByte();
                            mAccepted = true;
                            peer.Roundtrip = DateTime.UtcNow - mLastJoinSent;
                        }
                    }
                    break;
                case MsgRefused:
                    if (!mIsHost && peer != null && !mAccepted)
                        mRefused = true;
                    break;
                case MsgReliable:
                    if (peer != null)
                        HandleReliable(peer, r.ReadInt32(), buffer, length);
                    break;
                case MsgAck:
                    if (peer != null)
                    {
                        int acked = r.ReadInt32();
                        peer.Unacked.RemoveAll(o => o.Seq <= acked);
                    }
                    break;
                case MsgUnreliable:
                    if (peer != null)
                    {
                        int seq = r.ReadInt32();
                        bool inOrder = r.ReadByte() != 0;
                        if (inOrder && seq <= peer.LastInOrderSeq)
                            break;
                        if (inOrder)
                            peer.LastInOrderSeq = seq;
                        HandlePayload(peer, Slice(buffer, 6, length - 6));
                    }
                    break;
                case MsgPing:
                    if (peer != null)
                    {
                        buffer[0] = MsgPong;
                        SendRaw(Slice(buffer, 0, length), from);
                    }
                    break;
                case MsgPong:
                    if (peer != null)
                        peer.Roundtrip = DateTime.UtcNow - new DateTime(r.ReadInt64(), DateTimeKind.Utc);
                    break;
                case MsgLeave:
                    if (mIsHost && peer != null)
                        DropPeer(peer);
                    break;
                case MsgEnd:
                    if (!mIsHost && peer != null)
                        EndSession((NetworkSessionEndReason)r.ReadByte());
                    break;
            }
        }

        private byte[] InfoDatagram()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write(MsgInfo);
            w.Write((byte)mType);
            Member first = mMembers.Find(m => m.Machine == HostMachine);
            w.Write(first != null ? first.Tag : "");
            w.Write((byte)mMembers.Count);
            w.Write((byte)OpenPublicSlots);
            w.Write((byte)Math.Max(0, Math.Min(mPrivateSlots, mMaxGamers - mMembers.Count)));
            WriteProperties(w, mProperties);
            return ms.ToArray();
        }

        private void HandleJoin(BinaryReader r, IPEndPoint from, Peer peer)
        {
            if (peer == null)
            {
                int count = r.ReadByte();
                if (mState != NetworkSessionState.Lobby || count == 0 || count > OpenPublicSlots)
                {
                    SendRaw(new byte[] { MsgRefused }, from);
                    return;
                }
                peer = new Peer { EndPoint = from, Machine = mNextMachine++ };
                mPeers[from.ToString()] = peer;
                for (int i = 0; i < count; i++)
                    AddMember(peer.Machine, r.ReadString());
                SendRaw(new byte[] { MsgAccepted, peer.Machine }, from);
                SendRoster();
            }
            else
            {
                // The acceptance was lost: say it again (the gamer list is resent by the reliable channel).
                SendRaw(new byte[] { MsgAccepted, peer.Machine }, from);
            }
        }

        private void HandleReliable(Peer peer, int seq, byte[] buffer, int length)
        {
            if (seq == peer.NextRecvSeq)
            {
                peer.NextRecvSeq++;
                HandlePayload(peer, Slice(buffer, 6, length - 6));
                byte[] next;
                while (peer.Early.TryGetValue(peer.NextRecvSeq, out next))
                {
                    peer.Early.Remove(peer.NextRecvSeq);
                    peer.NextRecvSeq++;
                    HandlePayload(peer, next);
                }
            }
            else if (seq > peer.NextRecvSeq)
            {
                peer.Early[seq] = Slice(buffer, 6, length - 6);
            }
            byte[] ack = new byte[5];
            ack[0] = MsgAck;
            BitConverter.GetBytes(peer.NextRecvSeq - 1).CopyTo(ack, 1);
            SendRaw(ack, peer.EndPoint);
        }

        private void HandlePayload(Peer peer, byte[] payload)
        {
            if (mClosed || payload.Length == 0)
                return;
            BinaryReader r = new BinaryReader(new MemoryStream(payload, 1, payload.Length - 1));
            switch (payload[0])
            {
                case PayRoster:
                    if (!mIsHost)
                        ReadRoster(r);
                    break;
                case PayData:
                    HandleData(peer, payload);
                    break;
                case PaySetReady:
                    if (mIsHost)
                    {
                        Member m = FindMember(r.ReadByte());
                        if (m != null && m.Machine == peer.Machine)
                        {
                            m.Ready = r.ReadByte() != 0;
                            SendRoster();
                        }
                    }
                    break;
                case PayAddGamers:
                    if (mIsHost)
                    {
                        int count = r.ReadByte();
                        for (int i = 0; i < count && mMembers.Count < mMaxGamers; i++)
                            AddMember(peer.Machine, r.ReadString());
                        SendRoster();
                    }
                    break;
            }
        }

        /// <summary>Queues a packet for this machine's gamers; the host also passes it on to the other clients it is for.</summary>
        private void HandleData(Peer peer, byte[] payload)
        {
            byte sender = payload[1];
            byte recipient = payload[2];
            SendDataOptions options = (SendDataOptions)payload[3];
            byte[] data = Slice(payload, 4, payload.Length - 4);
            Member to = recipient == Everybody ? null : FindMember(recipient);
            if (recipient == Everybody || (to != null && to.Machine == mMachine))
                mInbound.Add(new Inbound { Sender = sender, Recipient = recipient, Data = data, Due = DateTime.UtcNow + SimulatedLatency });
            if (!mIsHost)
                return;
            foreach (Peer p in mPeers.Values)
            {
                if (p != peer && (recipient == Everybody || (to != null && to.Machine == p.Machine)))
                    SendPayload(p, payload, (options & SendDataOptions.Reliable) != 0, (options & SendDataOptions.InOrder) != 0);
            }
        }

        /// <summary>Host: a client machine left or went silent; its gamers leave the session.</summary>
        private void DropPeer(Peer peer)
        {
            mPeers.Remove(peer.EndPoint.ToString());
            mMembers.RemoveAll(m => m.Machine == peer.Machine);
            SendRoster();
        }

        private void EndSession(NetworkSessionEndReason reason)
        {
            if (mEndPending)
                return;
            mEndPending = true;
            mEndReason = reason;
            mState = NetworkSessionState.Ended;
        }

        /// <summary>Resends unacknowledged packets, pings, repeats the join request and notices silent peers.</summary>
        private void Tick()
        {
            DateTime now = DateTime.UtcNow;
            if (!mIsHost && mHostPeer != null && !mAccepted && !mRefused && now - mLastJoinSent > TimeSpan.FromMilliseconds(250))
            {
                mLastJoinSent = now;
                MemoryStream ms = new MemoryStream();
                BinaryWriter w = new BinaryWriter(ms);
                w.Write(MsgJoin);
                w.Write((byte)mJoinTags.Length);
                foreach (string tag in mJoinTags)
                    w.Write(tag);
                SendRaw(ms.ToArray(), mHostPeer.EndPoint);
            }

            List<Peer> peers = new List<Peer>(mPeers.Values);
            if (mHostPeer != null && mAccepted)
                peers.Add(mHostPeer);
            foreach (Peer p in peers)
            {
                if (now - p.LastHeard > DropAfter)
                {
                    if (mIsHost)
                        DropPeer(p);
                    else
                        EndSession(NetworkSessionEndReason.Disconnected);
                    continue;
                }
                foreach (Outgoing o in p.Unacked)
                {
                    if (now - o.Sent > ResendAfter)
                    {
                        o.Sent = now;
                        SendRaw(o.Datagram, p.EndPoint);
                    }
                }
                if (now - p.LastPing > PingEvery)
                {
                    p.LastPing = now;
                    byte[] ping = new byte[9];
                    ping[0] = MsgPing;
                    BitConverter.GetBytes(now.Ticks).CopyTo(ping, 1);
                    SendRaw(ping, p.EndPoint);
                }
            }
        }

        private static byte[] Slice(byte[] buffer, int offset, int count)
        {
            byte[] result = new byte[count];
            Buffer.BlockCopy(buffer, offset, result, 0, count);
            return result;
        }

        #endregion
    }
}
