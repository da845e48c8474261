// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.GamerServices gamers (one local profile, signed in on pad one).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum GamerPrivilegeSetting
    {
        Blocked = 0,
        Everyone = 1,
        FriendsOnly = 2
    }

    public class GamerPrivileges
    {
        internal GamerPrivileges()
        {
            // Every privilege is granted here whatever the profile, while XNA takes these from the
            // signed-in account's settings.
            AllowOnlineSessions = true;
            AllowPurchaseContent = true;
            AllowCommunication = GamerPrivilegeSetting.Everyone;
        }

        public bool AllowOnlineSessions { get; private set; }
        public bool AllowPurchaseContent { get; private set; }
        public GamerPrivilegeSetting AllowCommunication { get; private set; }
    }

    public enum GamerPresenceMode
    {
        None = 0,
        AtMenu,
        ChoosingTeam,
        LookingForGames
    }

    public class GamerPresence
    {
        internal GamerPresence()
        {
        }

        public GamerPresenceMode PresenceMode { get; set; }
    }

    public class GamerProfile
    {
        internal GamerProfile()
        {
            GamerPicture = new Texture2D(null, 64, 64);
        }

        public Texture2D GamerPicture { get; private set; }
    }

    /// <summary>
    /// A gamer: the local profile (SignedInGamer) or a gamer of a network session (NetworkGamer).
    /// </summary>
    public abstract class Gamer
    {
        private static SignedInGamerCollection sSignedInGamers;

        protected Gamer()
        {
        }

        public string Gamertag { get; internal set; }
        public string DisplayName { get; internal set; }
        public object Tag { get; set; }
        public bool IsDisposed { get; internal set; }

        /// <summary>
        /// The one profile of this machine, on pad one, named by the login name.
        /// </summary>
        public static SignedInGamerCollection SignedInGamers
        {
            get
            {
                lock (typeof(Gamer))
                {
                    if (sSignedInGamers == null)
                    {
                        // The list always holds one gamer, named after the login user, while XNA
                        // lists only the profiles actually signed in and may be empty.
                        string name = Environment.UserName;
                        if (string.IsNullOrEmpty(name))
                        {
                            name = "Player";
                        }
                        sSignedInGamers = new SignedInGamerCollection(new List<SignedInGamer> { new SignedInGamer(name, PlayerIndex.One) });
                    }
                    return sSignedInGamers;
                }
            }
        }
    }

    public class SignedInGamer : Gamer
    {
        private GamerProfile mProfile;

        internal SignedInGamer(string gamertag, PlayerIndex playerIndex)
        {
            Gamertag = gamertag;
            DisplayName = gamertag;
            PlayerIndex = playerIndex;
            Privileges = new GamerPrivileges();
            Presence = new GamerPresence();
        }

        public PlayerIndex PlayerIndex { get; private set; }
        /// <summary>
        /// These are fixed answers, while XNA reports the profile's real LIVE and guest status.
        /// </summary>
        public bool IsSignedInToLive { get { return true; } }
        public bool IsGuest { get { return false; } }
        public GamerPrivileges Privileges { get; private set; }
        public GamerPresence Presence { get; private set; }

        public GamerProfile GetProfile()
        {
            lock (this)
            {
                if (mProfile == null)
                {
                    mProfile = new GamerProfile();
                }
                return mProfile;
            }
        }
    }

    public class SignedInGamerCollection : ReadOnlyCollection<SignedInGamer>
    {
        internal SignedInGamerCollection(IList<SignedInGamer> gamers)
            : base(gamers)
        {
        }

        /// <summary>
        /// The gamer signed in on that pad, or null when nobody is.
        /// </summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get
            {
                foreach (SignedInGamer gamer in this)
                {
                    if (gamer.PlayerIndex == index)
                    {
                        return gamer;
                    }
                }
                return null;
            }
        }
    }

    public class GamerServicesComponent : GameComponent
    {
        /// <summary>
        /// This component does nothing, unlike XNA's, which starts gamer services and updates them
        /// every frame.
        /// </summary>
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }
}
