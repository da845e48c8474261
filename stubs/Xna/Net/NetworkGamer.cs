// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Net.NetworkGamer and LocalNetworkGamer.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>A gamer in a network session, on this machine or another.</summary>
    public class NetworkGamer : Gamer
    {
        internal readonly NetworkSession mSession;
        internal bool mReady;
        internal byte mMachine;

        internal NetworkGamer(NetworkSession session, byte id, byte machine, string gamertag)
        {
            mSession = session;
            Id = id;
            mMachine = machine;
            Gamertag = gamertag;
            DisplayName = gamertag;
        }

        public byte Id { get; private set; }

        public bool IsLocal
        {
            get { return this is LocalNetworkGamer; }
        }

        public bool IsHost
        {
            get { return mSession.Host == this; }
        }

        public bool IsReady
        {
            get { return mReady; }
        }

        /// <summary>No voice is carried, so nobody talks.</summary>
        public bool IsTalking
        {
            get { return false; }
        }

        /// <summary>
        /// Always false in this stub. In XNA it tells whether the gamer has a headset connected.
        /// </summary>
        public bool HasVoice
        {
            get { return false; }
        }

        /// <summary>Round trip to this gamer's machine as last measured; zero for local gamers.</summary>
        public TimeSpan RoundtripTime
        {
            get { return IsLocal ? TimeSpan.Zero : mSession.RoundtripTo(mMachine); }
        }
    }

    /// <summary>A gamer of this machine: sends packets and keeps the packets sent to it.</summary>
    public sealed class LocalNetworkGamer : NetworkGamer
    {
        private struct Packet
        {
            public byte[] Data;
            public NetworkGamer Sender;
        }

        private readonly Queue<Packet> mInbox = new Queue<Packet>();

        internal LocalNetworkGamer(NetworkSession session, byte id, byte machine, SignedInGamer signedInGamer, string gamertag)
            : base(session, id, machine, gamertag)
        {
            SignedInGamer = signedInGamer;
        }

        public SignedInGamer SignedInGamer { get; private set; }

        public new bool IsReady
        {
            get { return mReady; }
            set
            {
                if (mReady != value)
                {
                    mReady = value;
                    mSession.SetReady(this, value);
                }
            }
        }

        public bool IsDataAvailable
        {
            get { return mInbox.Count > 0; }
        }

        public void SendData(byte[] data, int offset, int count, SendDataOptions options)
        {
            SendData(data, offset, count, options, null);
        }

        public void SendData(byte[] data, int offset, int count, SendDataOptions options, NetworkGamer recipient)
        {
            byte[] copy = new byte[count];
            Buffer.BlockCopy(data, offset, copy, 0, count);
            mSession.Send(this, recipient, copy, options);
        }

        public void SendData(PacketWriter data, SendDataOptions options)
        {
            SendData(data, options, null);
        }

        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            mSession.Send(this, recipient, data.TakeData(), options);
        }

        /// <summary>Copies the oldest packet into data and returns its length.</summary>
        public int ReceiveData(byte[] data, out NetworkGamer sender)
        {
            Packet p = Take();
            if (p.Data.Length > data.Length)
                throw new ArgumentException("The buffer is too small for the packet.", "data");
            Buffer.BlockCopy(p.Data, 0, data, 0, p.Data.Length);
            sender = p.Sender;
            return p.Data.Length;
        }

        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            Packet p = Take();
            data.SetData(p.Data);
            sender = p.Sender;
            return p.Data.Length;
        }

        private Packet Take()
        {
            if (mInbox.Count == 0)
                throw new InvalidOperationException("No packet is waiting for this gamer.");
            return mInbox.Dequeue();
        }

        internal void Deliver(byte[] data, NetworkGamer sender)
        {
            mInbox.Enqueue(new Packet { Data = data, Sender = sender });
        }
    }
}
