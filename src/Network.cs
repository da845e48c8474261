/*
 * Runs both ends of a networked lacrosse match over an XNA NetworkSession. The host creates a
 * session tagged with the game version, and clients search for it and join. The host then
 * broadcasts game state while each client sends its controller input back to the host. Every
 * message is one command byte followed by a fixed field order. Messages are written into the
 * single shared buffer ClientMsgToSend, and received ones are read through msgNetRec, which wraps
 * the static LastGamePacket array that ReceiveData fills. UpdateNetworkServer and
 * UpdateNetworkGame are the per-frame entry points: they pump the session, send on millisecond
 * timers, then drain each local gamer's queue and dispatch on the command byte. Controller slots
 * in Game.GameMan.Controllers are looked up by a gamer's position in NetSession.AllGamers, and
 * messages that carry per-slot data use that same position.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using JelloPhysics;
namespace Lacrosse
{
    public class Network
    {
        #region Structures

        /// <summary>
        /// Wraps a MemoryStream with either a writer or a reader, never both. The writer form sits
        /// on a fixed byte array of the given size, so a write past that size makes the stream
        /// throw rather than grow.
        /// </summary>
        private class Data
        {
            /// <summary>
            /// Backing array for the writer forms. It stays null in the byte[] constructor, so
            /// RawData returns null for a reader built that way.
            /// </summary>
            private byte[] bytebuf;
            private MemoryStream MemStream;
            public BinaryReader Reader;
            public BinaryWriter Writer;

            /// <summary>
            /// Write-only buffer of Size bytes. Reader stays null, so only the writer side may be
            /// used.
            /// </summary>
            public Data(int Size)
            {
                bytebuf = new byte[Size];
                MemStream = new MemoryStream(bytebuf);
                Writer = new BinaryWriter(MemStream);
                Reader = null;
            }
            /// <summary>
            /// Read-only view over the caller's array, which is wrapped rather than copied.
            /// Whatever later lands in that array is what the next read sees, and msgNetRec relies
            /// on this to read the packets ReceiveData writes into LastGamePacket.
            /// </summary>
            public Data(byte[] data)
            {
                Writer = null;
                bytebuf = null;
                MemStream = new MemoryStream(data);
                Reader = new BinaryReader(MemStream);
            }
            /// <summary>
            /// Allocates the same fixed-size array in both cases. ForReading decides whether Reader
            /// or Writer is created, and the other is left null.
            /// </summary>
            public Data(int Size, bool ForReading)
            {
                bytebuf = new byte[Size];
                MemStream = new MemoryStream(bytebuf);
                if (ForReading == true)
                {
                    Writer = null;
                    Reader = new BinaryReader(MemStream);
                }
                else
                {
                    Writer = new BinaryWriter(MemStream);
                    Reader = null;
                }
            }
            /// <summary>
            /// Closes whichever streams exist when the object is finalized. The null checks cover
            /// the member that each constructor leaves unset.
            /// </summary>
            ~Data()
            {
                if (MemStream != null) { MemStream.Close(); }
                if (Reader != null) { Reader.Close(); }
                if (Writer != null) { Writer.Close(); }
            }
            /// <summary>
            /// Returns the whole backing array, not just the part written so far. Callers pair it
            /// with DataLength so that only the written bytes are sent.
            /// </summary>
            public byte[] RawData()
            {
                return bytebuf;
            }
            /// <summary>
            /// The writer's current position is the number of bytes written since the last Seek to
            /// the start. For example, a command byte plus a float gives 5. Reader-only objects
            /// report 0.
            /// </summary>
            public int DataLength()
            {
                if (Writer != null)
                    return (int)Writer.Seek(0, SeekOrigin.Current);
                else
                    return 0;
            }
        };

        #endregion

        #region Enumerators

        /// <summary>
        /// Wire values of the message types. Each value is written as one byte and read back with a
        /// cast, so the order of the members fixes the protocol, both ends must share it, and there
        /// can be at most 256 members. Inserting a member in the middle renumbers every command
        /// after it.
        /// </summary>
        private enum Command : int
        {
            /// <summary>
            /// Client -> Server
            /// Login: 
            ///     Description: Command sent requesting a login.
            ///     Parameters: string-ClientName (unique reference).
            ///     Return packet: LoginResponse
            /// </summary>
            Login,

            /// <summary>
            /// Client -> Server
            /// Logout: 
            ///     Description: Command sent indicating a client is exiting the game
            ///     Parameters: string-clientName (unique reference).
            ///     Return packet: none.
            /// </summary>
            Logout,

            /// <summary>
            /// Client -> Server
            /// Message: 
            ///     Description: Command to send a given message from the client to the server for broadcast distribution.
            ///     Parameters: string-messageText, string-ClientName (unique reference).
            ///     Return packet: none.
            /// </summary>
            Message,
            /// <summary>
            /// Server -> Client
            /// FullGameState:
            ///     Description: Command sent by the server containing the positions and orientations of all active game objects.
            ///     Parameters: variable
            ///     Return packet: none
            /// </summary>        
            FullGameState,
            /// <summary>
            /// Server -> Client
            /// PartGameState:
            ///     Description: Command sent by the server containing the positions and orientations of all active game objects.
            ///     Parameters: variable
            ///     Return packet: none
            /// </summary>        
            PartGameState,
            /// <summary>
            /// Client -> Server:
            ///     variable
            /// Server -> Client
            /// TeamChoiceUpdate:
            ///     Description: Command sent by the server containing the home and away team information.
            ///     Parameters: variable
            ///     Return packet: none
            /// Client -> Server
            /// TeamChoiceUpdate:
            ///     Description: Command sent by the client containing the controller's status
            ///     Parameters: variable
            ///     Return packet: none
            /// </summary>        
            TeamChoiceUpdate,

            SetPieceInfo,
            SetPieceUpdate,
            PartTeamInfo,
            /// <summary>
            /// Server -> Client
            /// FullTeamInfo:
            ///     Description: Command sent by the server containing the home and away team information.
            ///     Parameters: variable
            ///     Return packet: none
            /// </summary>        
            FullTeamInfo,
            /// <summary>
            /// Server -> Client
            /// GoalScored: 
            ///     Description: Command sent by the server indicating that a goal was scored.
            ///     Parameters: byte - assisting player index, byte - scoring player index.
            ///     Return packet: none.
            /// </summary>
            GoalScored,
            /// <summary>
            /// Client -> Server
            /// ClientState:
            ///     Description: Command sent by the client containing the positions and orientations of controlled player/s.
            ///     Parameters: variable         /// 
            ///     Return packet: none
            /// </summary>        
            ClientState,
            /// <summary>
            /// Server -> Client
            /// ServerPing:
            ///     Description: Command sent by the server as a response to a client ping request.
            ///     Parameters: long - the current time
            ///     Return packet: none
            /// </summary> 
            ServerPing,
            /// <summary>
            /// Client -> Server
            /// PingRequest:
            ///     Description: Command sent by the client to request a ping from the server.
            ///     Parameters: long - the current time
            ///     Return packet: none
            /// </summary> 
            PingRequest,
            /// <summary>
            /// Client -> Server
            /// PingReturn:
            ///     Description: Command sent by the client indicating to the server that it has received a ping response.
            ///     Parameters: long - the original timestamp, long - the current time
            ///     Return packet: none
            /// </summary> 
            PingReturn,
            FaceOffTiming,
            FaceOffResults,
            GameSetup,
            RestartGame,
            EndOfQuarter,
            StatUpdate,
            FinalGameStatsUpdate,
            Substitution,
            SkipReplay,
            TooMuchLag,
            Null,
        };

        /// <summary>
        /// Written into session property slot 4 on both the hosting side and the searching side,
        /// next to the four version numbers.
        /// </summary>
        private enum OurNetworkSessionType : int
        {
            Game,
        };

        #endregion

        #region Constants

        /// <summary>
        /// Size in bytes of both the send buffer and the shared receive array. A message longer
        /// than this cannot be written into ClientMsgToSend.
        /// </summary>
        public static int PACKET_SIZE = 32768;
        /// <summary>
        /// Milliseconds of ServerTimer between full state broadcasts. UpdateNetworkServer sends one
        /// as soon as more than this has passed since the last full send.
        /// </summary>
        public static int FULL_STATE_SEND_DELAY = 180;
        /// <summary>
        /// Milliseconds between the smaller part state broadcasts that fill the gaps between full
        /// ones during active play.
        /// </summary>
        public static int PART_STATE_SEND_DELAY = 30;
        /// <summary>
        /// Milliseconds of total game time between input packets from a client.
        /// </summary>
        public static int CLIENT_SEND_DELAY = 30;

        #endregion

        #region Variables
        /// <summary>
        /// The one static receive array. ReceiveData writes each packet here and msgNetRec reads it
        /// in place, so every Network instance shares it and a packet must be fully read before the
        /// next ReceiveData call.
        /// </summary>
        private static byte[] LastGamePacket = new byte[PACKET_SIZE];
        /// <summary>
        /// The one send buffer reused by every Send method. Each method writes from position 0,
        /// passes RawData and DataLength to SendData, then seeks back to 0, so two sends must never
        /// be under way at the same time.
        /// </summary>
        private Data ClientMsgToSend = new Data(PACKET_SIZE);        
        /// <summary>
        /// Count of consecutive failed NetSession.Update calls. It is static, so all instances
        /// share it, and UpdateNetSession resets it on any success.
        /// </summary>
        private static int ExceptionCount = 0;

        /// <summary>
        /// Send options for the frequent state and stats packets, as opposed to the Reliable option
        /// used by one-off messages.
        /// </summary>
        private SendDataOptions GeneralSendOptions;
        /// <summary>
        /// Copied onto NetSession when the host creates the session in InitializeServerConnection.
        /// </summary>
        public float SimulatedPacketLoss;
        /// <summary>
        /// Zero by default. Receivers add NetSession.SimulatedLatency into every latency estimate,
        /// so a simulated delay also shifts the prediction.
        /// </summary>
        public TimeSpan SimulatedLatency = new TimeSpan(0, 0, 0, 0, 0);
        public bool ApplyPlayerSmoothing = true;

        /// <summary>
        /// Holds the last 100 values of local game time minus server timestamp. Its average is the
        /// usual offset, so each packet's deviation from that average can be added to the latency
        /// estimate.
        /// </summary>
        RollingAverage clockDelta = new RollingAverage(100);

        /// <summary>
        /// Estimated one-way delay. It is set whenever a state or face-off timing packet is
        /// accepted and is used as the prediction time in DecodeMinFromBuff and DecodeFromBuff.
        /// </summary>
        TimeSpan latency;
        public float HelpRequestTimer;

        /// <summary>
        /// Scales the acceleration term of the prediction when UseAccelSmoothing is on. A value of
        /// 1 uses the full 0.5·a·dt², and 0 drops the term.
        /// </summary>
        public float AccelFac = 1f; //used for prediction

        /// <summary>
        /// Selects the host behaviour: the state broadcasts, the final stats send and the
        /// gamer-joined resend of team data all check this flag.
        /// </summary>
        public bool IAmServer;
        /// <summary>
        /// Chooses SystemLink sessions over PlayerMatch when hosting and searching. It also decides
        /// which multiplayer menu a failed session returns to.
        /// </summary>
        public bool IsSystemLink;
        /// <summary>
        /// When hosting a PlayerMatch, makes the session reserve MaxPlayers - 1 private slots
        /// instead of none.
        /// </summary>
        public bool IsPrivateServer;
        public bool ServerSelected;
        /// <summary>
        /// Requests an immediate full state carrying flag 32, which makes clients push every
        /// player's position. It is cleared once that packet has been sent.
        /// </summary>
        public bool SendFullPositionChangeMessage;

        /// <summary>
        /// Session capacity passed to NetworkSession.Create. It also sets the private slot count
        /// for a private PlayerMatch.
        /// </summary>
        public int MaxPlayers = 4;
        public int MaxLocalPlayers = 4;

        /// <summary>
        /// Team definitions chosen for the match. PartTeamInfo handlers replace them with entries
        /// from Game.GameMan.TeamDefinitions, and the host sends them when a gamer joins or a match
        /// is about to start.
        /// </summary>
        public TeamDef NetHomeTeamDef = new TeamDef();
        public TeamDef NetAwayTeamDef = new TeamDef();

        /// <summary>
        /// Timestamps in server milliseconds. The receive pair lets through only packets newer than
        /// the last accepted ones, and the send pair throttles broadcasts. On a client,
        /// lastfullstatesendtimestamp instead holds the game time of the last input packet.
        /// </summary>
        public uint lastpartstatereceivetimestamp;
        public uint lastfullstatereceivetimestamp;
        public uint lastfullstatesendtimestamp;
        public uint lastpartstatesendtimestamp;
        /// <summary>
        /// Reader over LastGamePacket, created once so that receiving allocates nothing per packet.
        /// UpdateNetworkGame rewinds it to 0 before each ReceiveData call.
        /// </summary>
        private Data msgNetRec = new Data(Network.LastGamePacket); //locally allocated for speed

        public List<AvailableNetworkSession> ServerList = new List<AvailableNetworkSession>();
        /// <summary>
        /// Snapshot of the gamertags taken when the game starts, in AllGamers order. A slot is set
        /// to null when its gamer leaves, so the gamers after it keep their controller index.
        /// </summary>
        public List<string> NetworkGamerTags = new List<string>();

        /// <summary>
        /// Text for the info dialog shown when the session ends, chosen from the end reason.
        /// </summary>
        private string sessionEndMessage;
        /// <summary>
        /// Turns on the acceleration term in the position prediction of DecodeMinFromBuff and
        /// DecodeFromBuff.
        /// </summary>
        public bool UseAccelSmoothing;

        #region networking objects

        PacketWriter PW = new PacketWriter();
        PacketReader PR = new PacketReader();

        #endregion

        public Network()
        {
        }

        #endregion
        
 
          
    
        /// <summary>
        /// Host clock in milliseconds. UpdateNetworkServer sums it from each frame's elapsed time,
        /// and it is cast to uint for packet timestamps.
        /// </summary>
        public double ServerTimer;
        public bool ValidForSaveHomeTeam;
        public bool ValidForSaveAwayTeam;
        /// <summary>
        /// Seconds left before the face-off whistle, as received from the host and reduced by the
        /// estimated delay.
        /// </summary>
        public float NetworkFaceOffTimer;
        /// <summary>
        /// The four lines of the dialog shown when a found session reports a higher version than
        /// Game.GameVersion.
        /// </summary>
        private string NewerVersionAvailable1 = "One or more of the available servers";
        private string NewerVersionAvailable2 = "has a newer version of the game.";
        private string NewerVersionAvailable3 = "Updating before playing online is";
        private string NewerVersionAvailable4 = "recommended.";

        #region Networking



        /// <summary>
        /// Action for menu items that do nothing when picked, such as the searching and no-servers
        /// entries. The server list also uses it to recognise those placeholder entries.
        /// </summary>
        private void DummyFunc()
        {

        }


        #region Create

        #region Session

        // Create an empty list to hold the list 
        // of NetworkSessions.            

        // Get the available NetworkSessions.            
        public NetworkSession NetSession;
        /// <summary>
        /// Result of the last session search. It is null until a search finishes, and is disposed
        /// when a new search or a hosted session starts.
        /// </summary>
        public AvailableNetworkSessionCollection AvailableSessions;
        /// <summary>
        /// True while a BeginFind is outstanding. It blocks starting another search or a hosted
        /// session until EndServerFindCallback clears it.
        /// </summary>
        public bool SearchingForServers;

        /// <summary>
        /// Refreshes the server list menu from AvailableSessions. An empty result shows a single
        /// placeholder once the search has finished. A changed count, or a placeholder as the first
        /// item, rebuilds the whole list. Otherwise only the descriptions of the existing items are
        /// rewritten and the items stay in place.
        /// </summary>
        public void UpdateServerSelectMenuItems()
        {   
            // There is nothing to show before a search finishes or after the list has been
            // disposed.
            if ((AvailableSessions == null) || (AvailableSessions.IsDisposed))
                return;
            try
            {
                // Set when any found session reports a higher version. The dialog opens after the
                // list has been built.
                bool DoNewVersionMessage = false;

                // An empty collection is disposed here, so the guard above skips later calls until
                // a new search returns.
                if (AvailableSessions.Count == 0)
                {
                    if (!Game.GameMan.GameNet.SearchingForServers)
                    {
                        AvailableSessions.Dispose();
                        Game.MenuMan.ServerSelectMenu.Items.Clear();
                        Game.MenuMan.ServerSelectMenu.Items.Add(new MenuItem("No Servers Found", new UpdateMenuFunc(DummyFunc)));
                    }
                    // There are no Sessions available to join.
                    // The client would display a message indicating 
                    // than no Sessions are available.
                }
                else
                {
                    // Compares the first item's action with a fresh DummyFunc delegate, which
                    // marks the placeholder entries added while searching or when nothing was
                    // found.
                    if (Game.MenuMan.ServerSelectMenu.Items.Count != AvailableSessions.Count
                     || Game.MenuMan.ServerSelectMenu.Items[0].SelectedFunction == new UpdateMenuFunc(DummyFunc))
                    {
                        Game.MenuMan.ServerSelectMenu.Items.Clear();
                        // Display the available NetworkSessions to the local player.
                        foreach (AvailableNetworkSession availableSession in AvailableSessions)
                        {
                            string addtext;
                            string text;
                            // Sessions that publish at least four properties carry the host's
                            // version in slots 0 to 3. Any other session is listed with an unknown
                            // version.
                            if (availableSession.SessionProperties.Count >= 4)
                            {
                                System.Version v = new System.Version((int)availableSession.SessionProperties[0], (int)availableSession.SessionProperties[1],
                                (int)availableSession.SessionProperties[2], (int)availableSession.SessionProperties[3]);
                                addtext = " Version:" + v.ToString();
                                if (v > Game.GameVersion)
                                    DoNewVersionMessage = true;
                            }
                            else
                                addtext = " Unknown Version";

                            // The line shows the host tag, then the current count over current
                            // plus open public slots, then the version. Two gamers with two free
                            // public slots read 2/4.
                            text = availableSession.HostGamertag.ToString() + " " +
                                    availableSession.CurrentGamerCount + "/" +
                                    (availableSession.CurrentGamerCount + availableSession.OpenPublicGamerSlots).ToString() +
                                    addtext;

                            // The ping is appended only when quality-of-service data is available.
                            // It is the milliseconds component of the average round-trip TimeSpan.
                            // Both branches attach the same join action.
                            if (availableSession.QualityOfService.IsAvailable)
                            {
                                text += " Ping " + availableSession.QualityOfService.AverageRoundtripTime.Milliseconds.ToString();
                                Game.MenuMan.ServerSelectMenu.Items.Add(new MenuItem(text, new UpdateMenuFunc(Game.MenuMan.JoinThisServer)));
                            }
                            else
                                Game.MenuMan.ServerSelectMenu.Items.Add(new MenuItem(text, new UpdateMenuFunc(Game.MenuMan.JoinThisServer)));
                        }
                    }
                    else
                    {
                        // Uses the same text as above, but the item at position i receives the
                        // text of the i-th session, so the selection stays where it was.
                        int i = 0;
                        foreach (AvailableNetworkSession availableSession in AvailableSessions)
                        {
                            string addtext;
                            string text;
                            if (availableSession.SessionProperties.Count >= 4)
                            {
                                System.Version v = new System.Version((int)availableSession.SessionProperties[0], (int)availableSession.SessionProperties[1],
                                (int)availableSession.SessionProperties[2], (int)availableSession.SessionProperties[3]);
                                addtext = " Version:" + v.ToString();
                            }
                            else
                                addtext = " Unknown Version";

                            text = availableSession.HostGamertag.ToString() + " " +
                                    availableSession.CurrentGamerCount + "/" +
                                    (availableSession.CurrentGamerCount + availableSession.OpenPublicGamerSlots).ToString() +
                                    addtext;
                            if (availableSession.QualityOfService.IsAvailable)
                            {
                                text += " Ping " + availableSession.QualityOfService.AverageRoundtripTime.Milliseconds.ToString();
                                Game.MenuMan.ServerSelectMenu.Items[i].Description = text;
                            }
                            else
                                Game.MenuMan.ServerSelectMenu.Items[i].Description = text;
                            i++;
                        }
                    }
                }
                // Shows the four NewerVersionAvailable lines in the menu dialog with a Continue
                // prompt.
                if (DoNewVersionMessage)
                {
                    Game.MenuMan.mDialogActive = MenuManager.Dialog.eActive;
                    Game.MenuMan.mHideDialog = false;
                    Game.MenuMan.mDialogText.Clear();
                    Game.MenuMan.mDialogContinueString = " Continue";
                    Game.MenuMan.mDialogText.Add(this.NewerVersionAvailable1);
                    Game.MenuMan.mDialogText.Add(this.NewerVersionAvailable2);
                    Game.MenuMan.mDialogText.Add(this.NewerVersionAvailable3);
                    Game.MenuMan.mDialogText.Add(this.NewerVersionAvailable4);
                    Game.MenuMan.ScreenToProgressTo = null;
                }




            }
            catch (NetworkException ex)
            {
                // Failures are only logged, so the menu keeps whatever it showed before.
                Console.WriteLine("net 3" + ex.ToString());
                //with the join on invite, we can sometimes call this when the session has
                //been disposed by the host
            }
            catch (GamerPrivilegeException ex)
            {
                //sometimes people don't have the right privileges to access the net stuff
                Console.WriteLine("net 4 " + ex.ToString());
            }

        }


        /// <summary>
        /// Completion callback of BeginFind. It stores the sessions found and refreshes the menu.
        /// On any exception it refreshes with whatever AvailableSessions held before.
        /// SearchingForServers is cleared on both paths so that a new search can start.
        /// </summary>
        void EndServerFindCallback(IAsyncResult ar)
        {
            try
            {
                // End the session find, and handle any 
                // errors that occurred.
        
                AvailableSessions = NetworkSession.EndFind(ar);
                
                UpdateServerSelectMenuItems();
                this.SearchingForServers = false;
            }
            catch (Exception)
            {
                // There are no Sessions available to join.
                // The client would display a message indicating 
                // than no Sessions are available.
                UpdateServerSelectMenuItems();
                this.SearchingForServers = false;

            }
        }

        /// <summary>
        /// Starts an asynchronous session search as a client. It returns false when a search is
        /// already running or no profile is signed in on the menu controller. Otherwise it returns
        /// true, including when BeginFind threw and the search was abandoned.
        /// </summary>
        public bool InitializeClientConnection()
        {
            if (this.SearchingForServers)
                return false;
            this.IAmServer = false;

            // Any existing session or earlier search result is disposed first, so a client search
            // always starts without a session.
            if (NetSession != null && (!NetSession.IsDisposed))
            {
                NetSession.Dispose();
            }
            if (AvailableSessions != null && (!AvailableSessions.IsDisposed))
            {
                AvailableSessions.Dispose();
            }
            Game.MenuMan.ServerSelectMenu.Items.Clear();
            Game.MenuMan.ServerSelectMenu.Items.Add(new MenuItem("Searching for Servers, Please wait.", new UpdateMenuFunc(DummyFunc)));
            
            try
            {
                // Set before BeginFind because the completion callback is what clears it.
                this.SearchingForServers = true;
                SignedInGamer myLocalGamer = CurrentSignedInGamerForMenuController();
                if (myLocalGamer == null)
                {
                    this.SearchingForServers = false;
                    return false;
                }
                // The search runs with only the gamer on the controller that last drove the menu.
                SignedInGamer[] LocalGamers = { myLocalGamer };
                
                // These are the same five property values the host publishes in
                // InitializeServerConnection: the version fields in slots 0 to 3 and the session
                // type in slot 4.
                NetworkSessionProperties searchProperties = new NetworkSessionProperties();
                searchProperties[0] = Game.GameVersion.Major;
                searchProperties[1] = Game.GameVersion.Minor;
                searchProperties[2] = Game.GameVersion.Build;
                searchProperties[3] = Game.GameVersion.Revision;
                searchProperties[4] = (int)OurNetworkSessionType.Game;

                // SystemLink searches the local network. Otherwise the search looks for
                // PlayerMatch sessions.
                if (this.IsSystemLink)
                {
                    // Search for all current system link Sessions.
                    NetworkSession.BeginFind(NetworkSessionType.SystemLink, LocalGamers, searchProperties, new AsyncCallback(EndServerFindCallback), null);
                }
                else
                {
                    // Search for all current live Sessions.
                    NetworkSession.BeginFind(NetworkSessionType.PlayerMatch, LocalGamers, searchProperties, new AsyncCallback(EndServerFindCallback), null);
                }
            }
            catch (NetworkException ex)
            {
                Console.WriteLine("icc " + ex.ToString());
                this.SearchingForServers = false;
            }
            catch (GamerPrivilegeException ex)
            {
                Console.WriteLine("icc2 " + ex.ToString());
                this.SearchingForServers = false;
            }

            return true;

        }

        //this also serves to check that the disconnected gamers are in as local
        public void UpdateLocalControllers()
        {
            // Copies each local gamer's physical pad into the controller slot at that gamer's
            // AllGamers position. Slot i therefore reads the pad whose PlayerIndex belongs to the
            // i-th gamer. Slots of remote gamers are left alone here, and on the host ClientState
            // packets fill them.
            if (NetSession == null)
                return;
            for (int i = 0; i < NetSession.AllGamers.Count; i++)
            {
                if (NetSession.AllGamers[i].IsLocal)
                {
                    foreach (LocalNetworkGamer LocalGamer in NetSession.LocalGamers)
                    {
                        // Matches by gamertag because AllGamers holds NetworkGamer entries, while
                        // the pad index lives on LocalNetworkGamer.SignedInGamer.
                        if (LocalGamer.Gamertag == NetSession.AllGamers[i].Gamertag)
                        {
                            int plid = (int)LocalGamer.SignedInGamer.PlayerIndex;
                            Game.GameMan.Controllers[i].PadState.UpdateStateFromPad(Game.CurrentPadState[plid]);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Frees every player on the leaving controller's team that this controller was driving,
        /// lowering that team's human count once for each. It then unassigns the controller and
        /// resets its lifetime stats. A controller with Team -1 only gets the unassign and reset.
        /// </summary>
        void RemoveNetworkPlayer(int plindex)
        {
            GameManager.ControllerInfo C = Game.GameMan.Controllers[plindex];
            if (C.Team == 0)
            {
                foreach (Player P in Game.GameMan.HomeTeam.mPlayers)
                {
                    if (P.mPlayerControlled == plindex)
                    {
                        P.mPlayerControlled = -1;
                        Game.GameMan.HomeTeam.NumHumanPlayers--;
                    }
                }
            }
            else if (C.Team == 1)
            {
                foreach (Player P in Game.GameMan.AwayTeam.mPlayers)
                {
                    if (P.mPlayerControlled == plindex)
                    {
                        P.mPlayerControlled = -1;
                        Game.GameMan.AwayTeam.NumHumanPlayers--;
                    }
                }
            }
            C.Team = -1;
            C.LifeStats.Reset();
        }
        /// <summary>
        /// Finds the leaver in the tag snapshot taken at game start and frees the controller slot
        /// at that position. The slot is nulled, so a second event for the same gamer finds
        /// nothing.
        /// </summary>
        void RemoveNetworkPlayer(NetworkGamer Leaver)
        {
            for (int i = 0; i < NetworkGamerTags.Count; i++)
            {
                if (NetworkGamerTags[i] == Leaver.Gamertag)
                {
                    NetworkGamerTags[i] = null;
                    RemoveNetworkPlayer(i);
                }
            }
        }


        /// <summary>
        /// GamerLeft handler, registered in SetCallbacks.
        /// </summary>
        public void NetworkSessionPlayerLeft(object sender, GamerLeftEventArgs e)
        {
            RemoveNetworkPlayer(e.Gamer);            
        }

        /// <summary>
        /// SessionEnded handler. It picks the dialog text from the end reason, ends the game, and
        /// returns to the main menu. Any reason other than the three listed shows the generic
        /// connection error text.
        /// </summary>
        public void NetworkSessionEnded(Object sender, NetworkSessionEndedEventArgs e)
        {
            switch (e.EndReason)
            {
                case NetworkSessionEndReason.ClientSignedOut:
                    sessionEndMessage = "Client has signed out";
                                   
                    break;
                case NetworkSessionEndReason.HostEndedSession:
                    sessionEndMessage = "Host ended session";
                    break;
                case NetworkSessionEndReason.RemovedByHost:
                    sessionEndMessage = "Host removed you";
                    break;
                default:
                    sessionEndMessage = "Connection Error";
                    break;

            }
            Game.GameMan.EndGame();

            Game.MenuMan.CurrentScreen.IsHidden = false;
            Game.MenuMan.ChangeToScreen(Game.MenuMan.MainMenu);
            Game.MenuMan.PopInfoDialog(sessionEndMessage);
            
        }
        /// <summary>
        /// GameEnded handler. Clients go back to the lobby, passing false only when the match
        /// reached full time. Both sides clear their local ready flags, so EverybodyReady is false
        /// again until every gamer readies up.
        /// </summary>
        void NetworkSessionGameEnded(object sender, GameEndedEventArgs e)
        {
            if (!IAmServer)
            {
                if (Game.GameMan.GameState == GameManager.eGameState.FullTime)
                    Game.MenuMan.ReturnToLobby(false);
                else
                    Game.MenuMan.ReturnToLobby(true);
            }
            Game.GameMan.GameNet.ClearLocalReadyFlags();
        }
      

        /// <summary>
        /// Handles accepting an invite. It ends any running game and resets team selection for a
        /// friendly network game. It then either adds the gamer to the current session, or leaves
        /// the old session and joins the inviting one asynchronously. Without a valid profile on
        /// the accepting pad, it shows the sign-in failure and stops.
        /// </summary>
        public void InviteAccepted(object sender, InviteAcceptedEventArgs e)
        {

            if (Game.GameMan.GameActive)
                Game.GameMan.EndGame();

            // Joining another session makes this machine a client. An invite into the current
            // session keeps whatever role it already had.
            if (!e.IsCurrentSession)
                IAmServer = false;
            if (Game.GameMan.GameNet.NetSession != null && !e.IsCurrentSession)
            {
                NetSession.Dispose();
                NetSession = null;
            }
            Game.MenuMan.TeamSelectAllowHomeTeamChoice = true;
            Game.MenuMan.TeamSelectAllowAwayTeamChoice = true;
            Game.MenuMan.TeamSelectForceAChoice = false;
            Game.MenuMan.TeamSelectAllowTeamChange = true;
            Game.GameMan.GameType = GameManager.eGameTypes.Friendly;
            Game.GameMan.NetworkGame = true;
            
            if (!(Game.MenuMan.ThisPadValidProfileSignedIn(Game.GameMan.GameNet.IsSystemLink, e.Gamer.PlayerIndex)))
            {
                Game.MenuMan.ShowInviteFailedSignIn();
                return;
            }

            else
            {
                // An invite into the session already joined only adds the local gamer; no rejoin
                // happens.
                if (e.IsCurrentSession)
                {
                    if (Game.GameMan.GameNet.NetSession != null)
                        Game.GameMan.GameNet.NetSession.AddLocalGamer(e.Gamer);
                }
                else
                {
                    SignedInGamer[] invitedGamers = { e.Gamer };
                    Game.MenuMan.ChangeToScreen(Game.MenuMan.JoiningServerScreen);
                    // If the join cannot start, the player is put back into a fresh client search
                    // on the server list screen.
                    try
                    {
                        NetworkSession.BeginJoinInvited(invitedGamers, new AsyncCallback(Game.MenuMan.JoinInvitedCallback), null);
                    }
                    catch (Exception ex)
                    {
                        Game.MenuMan.PopInfoDialog("Error joining game");
                        Game.GameMan.GameNet.InitializeClientConnection();
                        Game.MenuMan.ChangeToScreen(Game.MenuMan.ServerSelectMenu);


                    }
                }
            }
        }

        /// <summary>
        /// GamerJoined handler. The host first resends its team choices and both team picks so the
        /// newcomer gets the current setup. Then every machine relabels its controller slots from
        /// AllGamers, with slot i taking the i-th gamertag and its picture, and reinitialises the
        /// controllers.
        /// </summary>
        void NetworkSessionGamerJoined(object sender, GamerJoinedEventArgs e)
        {
            
            if (IAmServer)
            {
                SendTeamChoiceUpdate();
                SendPartTeamInfo(true, Game.GameMan.GameNet.NetHomeTeamDef);
                SendPartTeamInfo(false, Game.GameMan.GameNet.NetAwayTeamDef);
            }
            for (int i = 0; i < NetSession.AllGamers.Count; i++)
            {
                Game.GameMan.Controllers[i].PlayerTag =
                Game.GameMan.Controllers[i].SignedInName = NetSession.AllGamers[i].Gamertag;
                Game.GameMan.Controllers[i].GamerPicTex = Game.MenuMan.CurrentScreen.GetGamerPic(Game.GameMan.Controllers[i].SignedInName);
            }

            Game.GameMan.InitControllers();
        }
        #endregion

        /// <summary>
        /// Subscribes the four session handlers. Each call adds another subscription to every
        /// event, so it should run once per session object.
        /// </summary>
        public void SetCallbacks()
        {
            NetSession.SessionEnded += new EventHandler<NetworkSessionEndedEventArgs>(NetworkSessionEnded);
            NetSession.GamerLeft += new EventHandler<GamerLeftEventArgs>(NetworkSessionPlayerLeft);
            NetSession.GamerJoined += new EventHandler<GamerJoinedEventArgs>(NetworkSessionGamerJoined);
            NetSession.GameEnded += new EventHandler<GameEndedEventArgs>(NetworkSessionGameEnded);
        }

        /// <summary>
        /// Returns the signed-in profile on the pad that last drove the menu, or null when that pad
        /// has no profile.
        /// </summary>
        SignedInGamer CurrentSignedInGamerForMenuController()
        {
            foreach (SignedInGamer myLocalGamer in SignedInGamer.SignedInGamers)
            {
                if (myLocalGamer.PlayerIndex == Game.MenuMan.mLastMenuController)
                    return myLocalGamer;
            }
            return null;
        }

        /// <summary>
        /// Creates and hosts a session. It returns false while a search is running or when the menu
        /// pad has no profile. Otherwise the session is created and given the simulated latency and
        /// packet loss, the handlers are attached, the controllers are reinitialised, and it
        /// returns true.
        /// </summary>
        public bool InitializeServerConnection()
        {
            if (SearchingForServers)
                return false;
            //close an existing session
            if (NetSession != null && (!NetSession.IsDisposed))
            {
                NetSession.Dispose();
            }
            if (AvailableSessions != null && (!AvailableSessions.IsDisposed))
            {
                AvailableSessions.Dispose();
            }
            

            // The session publishes the version and type in the same property slots that the
            // client search fills.
            IAmServer = true;
            NetworkSessionProperties sessionProperties = new NetworkSessionProperties();
            sessionProperties[0] = Game.GameVersion.Major;
            sessionProperties[1] = Game.GameVersion.Minor;
            sessionProperties[2] = Game.GameVersion.Build;
            sessionProperties[3] = Game.GameVersion.Revision;
            sessionProperties[4] = (int)OurNetworkSessionType.Game;
            SignedInGamer myLocalGamer = CurrentSignedInGamerForMenuController();
            if (myLocalGamer == null)
                return false;
            SignedInGamer[] LocalGamers = { myLocalGamer };
            // SystemLink and a public PlayerMatch reserve no private slots. A private PlayerMatch
            // reserves MaxPlayers - 1, which is 3 when MaxPlayers is 4.
            if ((this.IsSystemLink))
            {
                NetSession = NetworkSession.Create(NetworkSessionType.SystemLink, LocalGamers, MaxPlayers, 0, sessionProperties);
            }
            else if (this.IsPrivateServer)
            {
                NetSession = NetworkSession.Create(NetworkSessionType.PlayerMatch, LocalGamers, MaxPlayers, MaxPlayers - 1, sessionProperties);
            }
            else
            {
                NetSession = NetworkSession.Create(NetworkSessionType.PlayerMatch, LocalGamers, MaxPlayers, 0, sessionProperties);
            }
            NetSession.SimulatedLatency = this.SimulatedLatency;
            NetSession.SimulatedPacketLoss = this.SimulatedPacketLoss;
            SetCallbacks();
            Game.GameMan.InitControllers();
            return true;
        }
        #endregion

        #region client side updates

        /// <summary>
        /// Returns false, so UpdateNetworkGame sends client input only on its timer and with
        /// GeneralSendOptions.
        /// </summary>
        bool LocalClientAction()
        {
            return false;
        }

        /// <summary>
        /// Leaves a game as a client. It disposes the session first, then ends the game and shows
        /// the main menu.
        /// </summary>
        public void ClientAbandonGame()
        {
            NetSession.Dispose();
            NetSession = null;
            Game.GameMan.NetworkGame = false;
            Game.GameMan.EndGame();
            Game.MenuMan.ChangeToScreen(Game.MenuMan.MainMenu);

        }

        /// <summary>
        /// Counts local gamers whose controller slot is on the home team (Team 0). Gamers not found
        /// in AllGamers are skipped.
        /// </summary>
        public int NumLocalHomePlayers()
        {
            int num = 0;
            foreach (NetworkGamer gamer in NetSession.AllGamers)
            {
                if (gamer.IsLocal)
                {
                    int index = GetIndexFromNetworkGamer(gamer);
                    if (index == -1)
                        continue;
                    if (Game.GameMan.Controllers[index].Team == 0)
                    {
                        num++;
                    }
                }
            }
            return num;
        }
        /// <summary>
        /// Same count for the away team (Team 1).
        /// </summary>
        public int NumLocalAwayPlayers()
        {
            int num = 0;
            foreach (NetworkGamer gamer in NetSession.AllGamers)
            {
                if (gamer.IsLocal)
                {
                    int index = GetIndexFromNetworkGamer(gamer);
                    if (index == -1)
                        continue;
                    if (Game.GameMan.Controllers[index].Team == 1)
                    {
                        num++;
                    }
                }
            }
            return num;
        }

        /// <summary>
        /// Finds the local gamer object with the same gamertag. It returns null when the gamer is
        /// remote.
        /// </summary>
        LocalNetworkGamer GetLocalGamerFromAllGamer(NetworkGamer Gamer)
        {
            foreach (LocalNetworkGamer lg in NetSession.LocalGamers)
            {
                if (lg.Gamertag == Gamer.Gamertag)
                    return lg;

            }
            return null;
        }
        /// <summary>
        /// Sends one ClientState message per local gamer to the host. Each message holds the
        /// command byte, the throw vector and move vector each packed into a 32-bit HalfVector2,
        /// and then the button state, which the host reads as 16 bits. The buffer is rewound after
        /// each send so every gamer's message starts at byte 0.
        /// </summary>
        private void SendClientStatePacket(bool SendReliable)
        {
            if (NetSession.AllGamers.Count == 0)
                return;
            for (int i = 0; i < NetSession.AllGamers.Count; i++)
            {
                if (NetSession.AllGamers[i].IsLocal)
                {
                    {
                        ClientMsgToSend.Writer.Write((byte)Command.ClientState);
                       
                        HalfVector2 hv;
                        hv = new HalfVector2();
                        int index = i;
                        if (index != -1)
                        {
                            // HalfVector2 keeps about three significant digits per component, so a
                            // stick value of 0.7071 arrives as roughly 0.707.
                            hv = new HalfVector2(Game.GameMan.Controllers[index].PadState.ThrowVec.X, Game.GameMan.Controllers[index].PadState.ThrowVec.Y);
                            ClientMsgToSend.Writer.Write(hv.PackedValue);

                            hv = new HalfVector2(Game.GameMan.Controllers[index].PadState.MoveVec.X, Game.GameMan.Controllers[index].PadState.MoveVec.Y);
                            ClientMsgToSend.Writer.Write(hv.PackedValue);

                            ClientMsgToSend.Writer.Write(Game.GameMan.Controllers[index].PadState.ButState);
                        }
                        // Sent from that particular local gamer to NetSession.Host only, not to
                        // every gamer.
                        LocalNetworkGamer TheGamer = GetLocalGamerFromAllGamer(NetSession.AllGamers[i]);
                        if (TheGamer != null)
                        {
                            if (SendReliable)
                                TheGamer.SendData(ClientMsgToSend.RawData(), 0, ClientMsgToSend.DataLength(), SendDataOptions.Reliable, NetSession.Host);
                            else
                                TheGamer.SendData(ClientMsgToSend.RawData(), 0, ClientMsgToSend.DataLength(), GeneralSendOptions, NetSession.Host);
                            ClientMsgToSend.Writer.Seek(0, System.IO.SeekOrigin.Begin);
                        }
                    }
                }
            }
        }

        #endregion


        #region Reading and writing data

        /// <summary>
        /// Packs a pitch position into 32 bits, with X in the high 16 bits and Y in the low 16.
        /// Each axis maps the span from -5 to WorldDims + 5 onto 0..65535 and is clamped at both
        /// ends. With WorldDims.X of 100, X = 45 gives 65535 × 50 / 110 ≈ 29788, anything at or
        /// below -5 gives 0, and anything beyond 105 gives 65535. Z is not sent.
        /// </summary>
        private uint GetPosAsInt(Vector3 Pos)
        {
            ushort x = 0, y = 0;
            if (Pos.X > -5)
            {
                if (Pos.X > Game.PitchRend.WorldDims.X + 5)
                    x = 65535;
                else
                    x = (ushort)((65535f * (Pos.X + 5) / (Game.PitchRend.WorldDims.X + 10f)));
            }
            if (Pos.Y > -5)
            {
                if (Pos.Y > Game.PitchRend.WorldDims.Y + 5)
                    y = 65535;
                else
                    y = (ushort)((65535f * (Pos.Y + 5) / (Game.PitchRend.WorldDims.Y + 10f)));
            }
            return (((uint)x << 16) | y);
        }

        /// <summary>
        /// Inverse of GetPosAsInt over the same span from -5 to WorldDims + 5, leaving Z as the
        /// caller set it. With WorldDims.X of 100, 29788 gives -5 + 29788/65535 × 110 ≈ 45.0, and
        /// one step is about 0.0017 units.
        /// </summary>
        private void GetPosFromInt(uint PosValue, ref Vector3 Pos)
        {
            uint x, y;
            x = (PosValue & 0xFFFF0000) >> 16;
            y = (PosValue & 0x0000FFFF);
            float xp = (float)x / 65535f;
            float yp = (float)y / 65535f;

            Pos.X = -5f + xp * (Game.PitchRend.WorldDims.X + 10f);
            Pos.Y = -5f + yp * (Game.PitchRend.WorldDims.Y + 10f);
        }

        /// <summary>
        /// Writes the 5-byte per-player record used by part state: the packed position, then the
        /// heading as one byte. The heading is the angle of the Up vector less a quarter turn,
        /// taken as a fraction of a full turn, wrapped into 0..1 and multiplied by 255. Up (0,1)
        /// gives 0, and Up (-1,0) gives 0.25, which is byte 63.
        /// </summary>
        private void WriteMinToBuff(Player P, Data msgToSend, uint time)
        {
  
            //position 4 bytes
            uint asint = GetPosAsInt(P.GetPos());
            msgToSend.Writer.Write(asint);
            float y;
            byte b;
            y = (float)Math.Atan2(P.GetLocation().Up.Y, P.GetLocation().Up.X) - (float)Math.PI / 2.0f;
            y = y / ((float)Math.PI * 2.0f);
            while (y < 0)
                y++;
            while (y > 1)
                y--;
            // A fraction of exactly 1 becomes 255, which decodes to a full turn and so the same
            // heading as 0.
            b = (byte)(255 * y);
            msgToSend.Writer.Write(b);
        }

        /// <summary>
        /// Writes the 9-byte full per-player record in the order DecodeFromBuff reads it. The
        /// fields are the position, the controlling slot as an sbyte (-1 for none), the heading
        /// byte, the overlay byte, the current clip byte and the sprint byte.
        /// </summary>
        private void WriteToBuff(Player P, Data msgToSend, uint time)
        {
            //position 4 bytes
            uint asint = GetPosAsInt(P.GetPos());
            msgToSend.Writer.Write(asint);
            msgToSend.Writer.Write((sbyte)P.mPlayerControlled);
            float y;
            //heading 
            y = (float)Math.Atan2(P.GetLocation().Up.Y, P.GetLocation().Up.X) - (float)Math.PI / 2.0f;
            y = y / ((float)Math.PI * 2.0f);
            while (y < 0)
                y++;
            while (y > 1)
                y--;
            byte heading = (byte)(255 * y);
            msgToSend.Writer.Write(heading);
            // eNumAnims marks "none" for both animation bytes. A clip that is not in
            // Game.PlayerRend.Anims is therefore sent as none.
            byte b1 = (int)PlayerRenderer.PlayerAnimations.eNumAnims, b2 = (int)PlayerRenderer.PlayerAnimations.eNumAnims, b;

            //overlay 2 bytes
            if (P.mAnimationPlayer.CurrentOverlay != null)
            {
                // Overlay byte layout: the animation index sits in the low six bits, 64 is set
                // when the overlay may proceed past its hold, and 128 when it is mirrored. This
                // layout needs fewer than 64 animations. For example, index 5 mirrored and
                // proceeding gives 5 | 64 | 128 = 197.
                for (b = 0; b < (int)PlayerRenderer.PlayerAnimations.eNumAnims; b++)
                {
                    if (P.mAnimationPlayer.CurrentOverlay == Game.PlayerRend.Anims[b])
                    {
                        b1 = b;
                        if (P.mAnimationPlayer.Overlay.ProceedPastHold)
                            b1 |= 64;
                        if (P.mAnimationPlayer.Overlay.Mirrored)
                        {
                            b1 |= 128;
                        }
                        break;
                    }
                }
            }
            for (b = 0; b < (int)PlayerRenderer.PlayerAnimations.eNumAnims; b++)
            {
                if (P.mAnimationPlayer.CurrentClip == Game.PlayerRend.Anims[b])
                {
                    b2 = b;
                    break;
                }
            }

            msgToSend.Writer.Write(b1);
            msgToSend.Writer.Write(b2);

            // SprintTimer is sent as a byte fraction, so 0.5 becomes 127. The receiver restores
            // the value as state / 255.
            byte state = (byte)(P.SprintTimer * 255f);
            if (P.SprintTimer < 0)//invulnerable
                state = 0;
            msgToSend.Writer.Write(state);
        }

        #endregion

        #region To clients

  
        /// <summary>
        /// Host only. Sends both team picks and the game setup before the match starts, so clients
        /// load the same teams and settings.
        /// </summary>
        public void PreStartNetworkGame()
        {
            if (IAmServer)
            {
                SendPartTeamInfo(true, NetHomeTeamDef);
                SendPartTeamInfo(false, NetAwayTeamDef);
                SendGameSetup();
            }
        }
        /// <summary>
        /// Prepares this machine for play. It snapshots the gamertags in AllGamers order for leave
        /// handling and clears the ready flags. It resets the receive stamps to 0 so the first
        /// state packet passes the newer-than check. The send stamps start at the current
        /// ServerTimer, so the first broadcast waits a full delay.
        /// </summary>
        public void StartNetworkGame()
        {
            NetworkGamerTags.Clear();
            foreach (NetworkGamer gamer in NetSession.AllGamers)
            {
                NetworkGamerTags.Add(gamer.Gamertag);
            }
            Game.GameMan.GameNet.ClearLocalReadyFlags();
            lastfullstatereceivetimestamp = 0;
            lastpartstatereceivetimestamp = 0;
            lastfullstatesendtimestamp = (uint)ServerTimer;
            lastpartstatesendtimestamp = (uint)ServerTimer;
        }
        /// <summary>
        /// Clears IsReady for each local gamer, so EverybodyReady stays false until the flags are
        /// set again.
        /// </summary>
        public void ClearLocalReadyFlags()
        {
            foreach (LocalNetworkGamer LG in NetSession.LocalGamers)
            {
                LG.IsReady = false;
            }

        }
        /// <summary>
        /// Marks this machine's gamers ready. Once every machine has done so, EverybodyReady
        /// returns true.
        /// </summary>
        public void SetLocalReadyFlags()
        {
            foreach (LocalNetworkGamer LG in NetSession.LocalGamers)
            {
                LG.IsReady = true;
            }

        }
        /// <summary>
        /// True when every gamer in the session is ready, or when there is no session. As a side
        /// effect, the host starts the session's game the first time this holds while the session
        /// is still in the lobby. UpdateNetworkServer only broadcasts state while this returns
        /// true.
        /// </summary>
        public bool EverybodyReady()
        {
            //this is a  problem in the middle of the game...
            if (NetSession == null)
            {
                return true;
            }
            foreach (NetworkGamer gamer in NetSession.AllGamers)
            {
                if (!gamer.IsReady)
                    return false;
            }
            // The update and draw threads both get here; the lock lets only one of them start the game.
            lock (NetSession)
            {
                if (NetSession.SessionState == NetworkSessionState.Lobby && IAmServer)
                {
                    NetSession.StartGame();
                }
            }
            return true;
        }


        #region Send

        /// <summary>
        /// Reads one player description in exactly the field order WritePlayerInfoToMsg writes it.
        /// Changing either side alone misaligns every field that follows.
        /// </summary>
        private void DecodePlayerInfoFromMsg(Data msg, sPlayerInfo S)
        {
            S.mHeading = msg.Reader.ReadSingle();
            S.mSkinToneIndex = msg.Reader.ReadInt32();
            S.mHeight = msg.Reader.ReadSingle();
            S.mName = msg.Reader.ReadString();
            S.mPassAccuracy = msg.Reader.ReadSingle();
            S.mPower = msg.Reader.ReadSingle();
            S.mShotAccuracy = msg.Reader.ReadSingle();
            S.mSpeed = msg.Reader.ReadSingle();
            S.mSquadNo = msg.Reader.ReadInt32();
            S.mStarRating = msg.Reader.ReadSingle();
            S.mWeight = msg.Reader.ReadSingle();
        }
        /// <summary>
        /// Reads the stand fields in the order WriteStandInfoToMsg writes them.
        /// </summary>
        private void DecodeStandInfoFromMsg(Data msg, ref PitchRenderer.StandDefinition S)
        {
            S.adheight = msg.Reader.ReadSingle();
            S._adoffset = msg.Reader.ReadSingle();
            S.adpitch = msg.Reader.ReadSingle();
            S.NumAdSections = msg.Reader.ReadInt32();
            S.NumStandSection = msg.Reader.ReadInt32();
        }
        /// <summary>
        /// Reads eleven 32-bit values in the order WriteKitToMsg writes them: nine packed colours,
        /// then the two style values.
        /// </summary>
        private void DecodeKitFromMsg(Data msg, ref Strip Kit)
        {
            Kit.BaseShirtColor.PackedValue = msg.Reader.ReadUInt32();
            Kit.BaseShortColor.PackedValue = msg.Reader.ReadUInt32();
            Kit.NumberColor.PackedValue = msg.Reader.ReadUInt32();
            Kit.SecondShortColor.PackedValue = msg.Reader.ReadUInt32();
            Kit.ShirtColor.PackedValue = msg.Reader.ReadUInt32();
            Kit.HeadColor.PackedValue = msg.Reader.ReadUInt32();
            Kit.ShaftColor.PackedValue = msg.Reader.ReadUInt32();
            Kit.HelmetColor.PackedValue = msg.Reader.ReadUInt32();
            Kit.HelmetSecondColor.PackedValue = msg.Reader.ReadUInt32();
            Kit.ShirtStyle = (TeamDef.eHelmetStyle)(int)msg.Reader.ReadUInt32();
            Kit.ShortStyle = (TeamDef.eShortStyle)(int)msg.Reader.ReadUInt32();
        }
        /// <summary>
        /// Writes a kit as 44 bytes: nine packed colours and the two styles, each as a uint.
        /// </summary>
        private void WriteKitToMsg(Data msgToSend, ref Strip Kit)
        {
            msgToSend.Writer.Write(Kit.BaseShirtColor.PackedValue);
            msgToSend.Writer.Write(Kit.BaseShortColor.PackedValue);
            msgToSend.Writer.Write(Kit.NumberColor.PackedValue);
            msgToSend.Writer.Write(Kit.SecondShortColor.PackedValue);
            msgToSend.Writer.Write(Kit.ShirtColor.PackedValue);
            msgToSend.Writer.Write(Kit.HeadColor.PackedValue);
            msgToSend.Writer.Write(Kit.ShaftColor.PackedValue);
            msgToSend.Writer.Write(Kit.HelmetColor.PackedValue);
            msgToSend.Writer.Write(Kit.HelmetSecondColor.PackedValue);
            msgToSend.Writer.Write((uint)Kit.ShirtStyle);
            msgToSend.Writer.Write((uint)Kit.ShortStyle);
        }
        /// <summary>
        /// Writes one player description. The name is a length-prefixed string, so the size of the
        /// record varies with the name.
        /// </summary>
        private void WritePlayerInfoToMsg(Data msgToSend, sPlayerInfo I)
        {
            msgToSend.Writer.Write(I.mHeading);
            msgToSend.Writer.Write(I.mSkinToneIndex);
            msgToSend.Writer.Write(I.mHeight);
            msgToSend.Writer.Write(I.mName);
            msgToSend.Writer.Write(I.mPassAccuracy);
            msgToSend.Writer.Write(I.mPower);
            msgToSend.Writer.Write(I.mShotAccuracy);
            msgToSend.Writer.Write(I.mSpeed);
            msgToSend.Writer.Write(I.mSquadNo);
            msgToSend.Writer.Write(I.mStarRating);
            msgToSend.Writer.Write(I.mWeight);
        }
        private void WriteStandInfoToMsg(Data msgToSend, PitchRenderer.StandDefinition S)
        {
            msgToSend.Writer.Write(S.adheight);
            msgToSend.Writer.Write(S._adoffset);
            msgToSend.Writer.Write(S.adpitch);
            msgToSend.Writer.Write(S.NumAdSections);
            msgToSend.Writer.Write(S.NumStandSection);
        }

        /// <summary>
        /// Reliable notice that a quarter has ended, carrying the sender's total game time in
        /// milliseconds. Clients act on it once per machine.
        /// </summary>
        public void SendEndOfQuarter()
        {
            if (NetSession.AllGamers.Count == 0)
                return;
            {
                ClientMsgToSend.Writer.Write((byte)Command.EndOfQuarter);
                ClientMsgToSend.Writer.Write((uint)Game.CurrentGameTime.TotalGameTime.TotalMilliseconds);
                NetSession.LocalGamers[0].SendData(ClientMsgToSend.RawData(), 0, ClientMsgToSend.DataLength(), SendDataOptions.Reliable);
                ClientMsgToSend.Writer.Seek(0, System.IO.SeekOrigin.Begin);
            }
        }

    

        /// <summary>
        /// Reliable reset message. Receivers reset the match once ReadyForGameUpdate holds, and
        /// only for their first local gamer.
        /// </summary>
        public void SendRestartGame()
        {
            if (NetSession.AllGamers.Count == 0)
                return;
            {
                ClientMsgToSend.Writer.Write((byte)Command.RestartGame);
                NetSession.LocalGamers[0].SendData(ClientMsgToSend.RawData(), 0, ClientMsgToSend.DataLength(), SendDataOptions.Reliable);
                ClientMsgToSend.Writer.Seek(0, System.IO.SeekOrigin.Begin);
            }
        }  
        /// <summary>
        /// Does the client substitution.
        /// </summary>
        /// <param name="GoingOffIndex">Index of the player going off.</param>
        /// <param name="ComingOnIndex">Index of the player coming on.</param>
        private void DoClientSub(byte GoingOffIndex, byte ComingOnIndex)
        {
            // The indices use the home-then-away squad numbering of GetPlayerFromIndex. The team
            // is taken from the player going off, and both players' positions are propagated after
            // the swap.
            Player GoingOff = GetPlayerFromIndex(GoingOffIndex);
            Player ComingOn = GetPlayerFromIndex(ComingOnIndex);
            Team CurrentTeam = Game.GameMan.HomeTeam;
            if (!GoingOff.mHome)
                CurrentTeam = Game.GameMan.AwayTeam;

            CurrentTeam.MakeSafeSubstitute(ComingOn, GoingOff);
            ComingOn.PropagatePosition();
            GoingOff.PropagatePosition();
        }

        

        /// <summary>
        /// Reliable message telling every receiver, the host's own copy included, to skip the
        /// replay.
        /// </summary>
        public void SendSkipReplay()
        {
            if (NetSession.AllGamers.Count == 0)
                return;
            {
                ClientMsgToSend.Writer.Write((byte)Command.SkipReplay);
                NetSession.LocalGamers[0].SendData(ClientMsgToSend.RawData(), 0, ClientMsgToSend.DataLength(), SendDataOptions.Reliable);
                ClientMsgToSend.Writer.Seek(0, System.IO.SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// Reliable substitution message carrying two combined squad indices from
        /// GetIndexFromPlayer, with 255 standing for a null player.
        /// </summary>
        public void SendSubMessage(Player GoingOff, Player ComingOn)
        {
            if (NetSession.AllGamers.Count == 0)
                return;
            {
                ClientMsgToSend.Writer.Write((byte)Command.Substitution);
                ClientMsgToSend.Writer.Write(GetIndexFromPlayer(GoingOff));
                ClientMsgToSend.Writer.Write(GetIndexFromPlayer(ComingOn));                
                NetSession.LocalGamers[0].SendData(ClientMsgToSend.RawData(), 0, ClientMsgToSend.DataLength(), SendDataOptions.Reliable);
                ClientMsgToSend.Writer.Seek(0, System.IO.SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// Reliable setup message: the difficulty as a byte, the indoor and pro flags, and the
        /// quarter length as a float. Receivers apply it and recompute their difficulty variables.
        /// </summary>
        public void SendGameSetup()
        {
            if (NetSession.AllGamers.Count == 0)
                return;
            {
                ClientMsgToSend.Writer.Write((byte)Command.GameSetup);
                ClientMsgToSend.Writer.Write((byte)Game.GameSettings.DifficultyLevel);
                ClientMsgToSend.Writer.Write(Game.GameMan.IndoorGame);
                ClientMsgToSend.Writer.Write(Game.GameMan.ProGame);
                ClientMsgToSend.Writer.Write((float)Game.GameSettings.QuarterLength);
                
                NetSession.LocalGamers[0].SendData(ClientMsgToSend.RawData(), 0, ClientMsgToSend.DataLength(), SendDataOptions.Reliable);
                ClientMsgToSend.Writer.Seek(0, System.IO.SeekOrigin.Begin);
            }
        }
            

        /// <summary>
        /// Reliable full team description. It holds the home flag, kit byte, team name, rating and
        /// league, the three kits, the file name, the Eastern flag and the pitch size. These are
        /// followed by a count and that many player records. The whole message must fit within
        /// PACKET_SIZE bytes.
        /// </summary>
        public void SendFullTeamInfo(bool Home, TeamDef Def)
        {
            if (NetSession.AllGamers.Count == 0)
                return;
            {
                ClientMsgToSend.Writer.Write((byte)Command.FullTeamInfo);
                ClientMsgToSend.Writer.Write(Home);

                if (Home)
                    ClientMsgToSend.Writer.Write((byte)Game.GameMan.HomeTeamKit);
                else
                    ClientMsgToSend.Writer.Write((byte)Game.GameMan.AwayTeamKit);

                ClientMsgToSend.Writer.Write(Def.TeamName);
                ClientMsgToSend.Writer.Write(Def.StarRating);
                ClientMsgToSend.Writer.Write(Def.LeagueName);
                WriteKitToMsg(ClientMsgToSend, ref Def.Kits[0]);
                WriteKitToMsg(ClientMsgToSend, ref Def.Kits[1]);
                WriteKitToMsg(ClientMsgToSend, ref Def.Kits[2]);
                ClientMsgToSend.Writer.Write(Def.FileName);
                ClientMsgToSend.Writer.Write(Def.Eastern);
                ClientMsgToSend.Writer.Write(Def.PitchSize.X);
                ClientMsgToSend.Writer.Write(Def.PitchSize.Y);

                ClientMsgToSend.Writer.Write(Def.PlayerInfo.Count);
                foreach (sPlayerInfo info in Def.PlayerInfo)
                {
                    WritePlayerInfoToMsg(ClientMsgToSend, info);
                }

                NetSession.LocalGamers[0].SendData(ClientMsgToSend.RawData(), 0, ClientMsgToSend.DataLength(), SendDataOptions.Reliable);
                ClientMsgToSend.Writer.Seek(0, System.IO.SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// Returns the position of Def in TeamDefinitions, matched by reference. When Def is absent
        /// it returns the list's count, which receivers reject as out of range; with 12
        /// definitions, a missing Def gives 12.
        /// </summary>
        private int IndexFromDef(TeamDef Def)
        {
            int i = 0;
            foreach (TeamDef td in Game.GameMan.TeamDefinitions)
            {
                if (td == Def)
                    return i;
                i++;
            }
            return i;
        }
        /// <summary>
        /// Reliable short team pick: the home flag, the kit byte and the definition's index.
        /// Receivers take the team from their own TeamDefinitions list, so that list must match on
        /// every machine.
        /// </summary>
        public void SendPartTeamInfo(bool Home, TeamDef Def)
        {
            if (NetSession.AllGamers.Count == 0)
                return;
            {
                ClientMsgToSend.Writer.Write((byte)Command.PartTeamInfo);
                ClientMsgToSend.Writer.Write(Home);
                if (Home)
                    ClientMsgToSend.Writer.Write((byte)Game.GameMan.HomeTeamKit);
                else
                    ClientMsgToSend.Writer.Write((byte)Game.GameMan.AwayTeamKit);

                ClientMsgToSend.Writer.Write(IndexFromDef(Def));

                NetSession.LocalGamers[0].SendData(ClientMsgToSend.RawData(), 0, ClientMsgToSend.DataLength(), SendDataOptions.Reliable);
                ClientMsgToSend.Writer.Seek(0, System.IO.SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// Reliable face-off outcome, sent only in network games. It holds three timing values and
        /// four flags, which clients read back as three doubles and four booleans.
        /// </summary>
        public void SendFaceOffResults()
        {
            if ((!Game.GameMan.NetworkGame))
                return;

            if (NetSession.AllGamers.Count == 0)
                return;
            {

                ClientMsgToSend.Writer.Write((byte)Command.FaceOffResults);                
                ClientMsgToSend.Writer.Write(Game.GameMan.mOfficials.FaceOffMS);
                ClientMsgToSend.Writer.Write(Game.GameMan.mOfficials.AwayFaceOffMS);
                ClientMsgToSend.Writer.Write(Game.GameMan.mOfficials.HomeFaceOffMS);
                ClientMsgToSend.Writer.Write(Game.GameMan.mOfficials.FaceOffJumped);
                ClientMsgToSend.Writer.Write(Game.GameMan.mOfficials.AwayTeamStoppedFOClock);
                ClientMsgToSend.Writer.Write(Game.GameMan.mOfficials.HomeTeamStoppedFOClock);
                ClientMsgToSend.Writer.Write(Game.GameMan.mOfficials.HomeTeamWonFaceOff);


                NetSession.LocalGamers[0].SendData(ClientMsgToSend.RawData(), 0, ClientMsgToSend.DataLength(), SendDataOptions.Reliable);
                ClientMsgToSend.Writer.Seek(0, System.IO.SeekOrigin.Begin);

            }
        }

        /// <summary>
        /// Reliable whistle delay in seconds. Clients subtract an allowance for delay before
        /// counting it down.
        /// </summary>
        public void SendFaceOffTiming(float TimeForWhistle)
        {
            if (NetSession.AllGamers.Count == 0)
                return;
            {
                ClientMsgToSend.Writer.Write((byte)Command.FaceOffTiming);
                ClientMsgToSend.Writer.Write(TimeForWhistle);
               
                NetSession.LocalGamers[0].SendData(ClientMsgToSend.RawData(), 0, ClientMsgToSend.DataLength(), SendDataOptions.Reliable);
                ClientMsgToSend.Writer.Seek(0, System.IO.SeekOrigin.Begin);
            }
        }

        public void SendSetPieceInfo(bool Reliable)
        {
        }
       

        /// <summary>
        /// Maps one combined index to a player. Indices from 0 to the home squad count - 1 are the
        /// home squad, the next block is the away squad, and 255 or anything beyond gives null.
        /// With a home squad of 18, index 20 gives away squad entry 2.
        /// </summary>
        private Player GetPlayerFromIndex(byte index)
        {
            if (index == 255)
                return null;
            byte i = index;
            if (i < Game.GameMan.HomeTeam.mSquad.Count)
                return Game.GameMan.HomeTeam.mSquad[i];
            i -= (byte)(Game.GameMan.HomeTeam.mSquad.Count);
            if (i < Game.GameMan.AwayTeam.mSquad.Count)
                return Game.GameMan.AwayTeam.mSquad[i];
            return null;
        }
        /// <summary>
        /// Inverse of GetPlayerFromIndex. It counts through the home squad and then the away squad,
        /// returning 255 for null or not found. The counter is a byte, so the two squads together
        /// must hold fewer than 255 players, and fewer than 63 when the index is used as a ball
        /// holder.
        /// </summary>
        private byte GetIndexFromPlayer(Player P)
        {
            if (P == null)
                return 255;
            byte i = 0;
            bool found = false;
            foreach (Player j in Game.GameMan.HomeTeam.mSquad)
            {
                if (j == P)
                {
                    found = true;
                    break;
                }
                i++;
            }
            if (!found)
            {
                foreach (Player j in Game.GameMan.AwayTeam.mSquad)
                {
                    if (j == P)
                    {
                        found = true;
                        break;
                    }
                    i++;
                }
            }
            if (found)
                return i;
            return 255;
        }
        /// <summary>
        /// Plays the full-time whistle and score overlay on entering FullTime. It plays a whistle
        /// on entering a celebration or throw state, and hides the face-off prompts on StartOfGame.
        /// Nothing happens when the state is unchanged. Clients call it after applying a received
        /// state.
        /// </summary>
        public void CheckForGameStateChangeActions(GameManager.eGameState OldState,GameManager.eGameState NewState)
        {
            if (NewState != OldState)
            {
                if (NewState == GameManager.eGameState.FullTime)
                {
                    Game.OSDRend.DisplayScoreOverlay();
                    if (Game.AudioEnabled)
                    {
                        Game.GameMan.WhistleCue = Game.GameSoundBank.GetCue("FullTimeWhistle");
                        Game.GameMan.WhistleCue.Apply3D(Game.mAudioListener, Game.GameMan.mOfficials.mOfficials[0].mAudioEmitter);
                        Game.GameMan.WhistleCue.Play();
                    }
                }
                if (NewState == GameManager.eGameState.AwayCelebration ||
                     NewState == GameManager.eGameState.HomeCelebration ||
                     NewState == GameManager.eGameState.AwayThrow ||
                     NewState == GameManager.eGameState.HomeThrow)
                {
                    if (Game.AudioEnabled)
                    {
                        Game.GameMan.WhistleCue = Game.GameSoundBank.GetCue("Whistle");
                        Game.GameMan.WhistleCue.Apply3D(Game.mAudioListener, Game.GameMan.mOfficials.mOfficials[0].mAudioEmitter);
                        Game.GameMan.WhistleCue.Play();
                    }
                }
                if (NewState == GameManager.eGameState.StartOfGame)
                {
                    Game.OSDRend.mDisplayFaceOffTimers = false;
                    Game.OSDRend.mDisplayFaceOffPrompt = false;
                }
            }            
        }

        #endregion

        /// <summary>
        /// Host-only final stats, sent with GeneralSendOptions. The message holds the number of
        /// gamers as a byte, then 17 team fields for home and 17 for away. Next come three counts
        /// per squad player, home squad first. Finally there is one block of controller stats and
        /// equipment flags per gamer slot. The receiver reads the same order, with possession time
        /// as the only double.
        /// </summary>
        public void SendFinalStats()
        {
            if (!IAmServer)
                return;
            if (NetSession.AllGamers.Count == 0)
                return;
            ClientMsgToSend.Writer.Write((byte)Command.FinalGameStatsUpdate);
            ClientMsgToSend.Writer.Write((byte)NetSession.AllGamers.Count);
            ClientMsgToSend.Writer.Write(Game.GameMan.HomeTeam.TeamStats.NumPassesAttempted);
            ClientMsgToSend.Writer.Write(Game.GameMan.HomeTeam.TeamStats.NumPassesCompleted);
            ClientMsgToSend.Writer.Write(Game.GameMan.HomeTeam.TeamStats.NumShots);
            ClientMsgToSend.Writer.Write(Game.GameMan.HomeTeam.TeamStats.NumShotsOnTarget);
            ClientMsgToSend.Writer.Write(Game.GameMan.HomeTeam.TeamStats.NumGroundBallsPickedUp);
            ClientMsgToSend.Writer.Write(Game.GameMan.HomeTeam.TeamStats.NumForcedTurnovers);
            ClientMsgToSend.Writer.Write(Game.GameMan.HomeTeam.TeamStats.NumFaceOffsWon);
            ClientMsgToSend.Writer.Write(Game.GameMan.HomeTeam.TeamStats.NumFaceOffsLost);
            ClientMsgToSend.Writer.Write(Game.GameMan.HomeTeam.TeamStats.TimeOfPossesion);
            ClientMsgToSend.Writer.Write(Game.GameMan.HomeTeam.TeamStats.NumGoalsScored);
            ClientMsgToSend.Writer.Write(Game.GameMan.HomeTeam.TeamStats.Assists);
            ClientMsgToSend.Writer.Write(Game.GameMan.HomeTeam.TeamStats.NumSaves);
            ClientMsgToSend.Writer.Write(Game.GameMan.HomeTeam.TeamStats.NumWins);
            ClientMsgToSend.Writer.Write(Game.GameMan.HomeTeam.TeamStats.NumLosses);
            ClientMsgToSend.Writer.Write(Game.GameMan.HomeTeam.TeamStats.NumTies);
            ClientMsgToSend.Writer.Write(Game.GameMan.HomeTeam.TeamStats.Money);
            ClientMsgToSend.Writer.Write(Game.GameMan.HomeTeam.TeamStats.CareerEarnings);

            ClientMsgToSend.Writer.Write(Game.GameMan.AwayTeam.TeamStats.NumPassesAttempted);
            ClientMsgToSend.Writer.Write(Game.GameMan.AwayTeam.TeamStats.NumPassesCompleted);
            ClientMsgToSend.Writer.Write(Game.GameMan.AwayTeam.TeamStats.NumShots);
            ClientMsgToSend.Writer.Write(Game.GameMan.AwayTeam.TeamStats.NumShotsOnTarget);
            ClientMsgToSend.Writer.Write(Game.GameMan.AwayTeam.TeamStats.NumGroundBallsPickedUp);
            ClientMsgToSend.Writer.Write(Game.GameMan.AwayTeam.TeamStats.NumForcedTurnovers);
            ClientMsgToSend.Writer.Write(Game.GameMan.AwayTeam.TeamStats.NumFaceOffsWon);
            ClientMsgToSend.Writer.Write(Game.GameMan.AwayTeam.TeamStats.NumFaceOffsLost);
            ClientMsgToSend.Writer.Write(Game.GameMan.AwayTeam.TeamStats.TimeOfPossesion);
            ClientMsgToSend.Writer.Write(Game.GameMan.AwayTeam.TeamStats.NumGoalsScored);
            ClientMsgToSend.Writer.Write(Game.GameMan.AwayTeam.TeamStats.Assists);
            ClientMsgToSend.Writer.Write(Game.GameMan.AwayTeam.TeamStats.NumSaves);
            ClientMsgToSend.Writer.Write(Game.GameMan.AwayTeam.TeamStats.NumWins);
            ClientMsgToSend.Writer.Write(Game.GameMan.AwayTeam.TeamStats.NumLosses);
            ClientMsgToSend.Writer.Write(Game.GameMan.AwayTeam.TeamStats.NumTies);
            ClientMsgToSend.Writer.Write(Game.GameMan.AwayTeam.TeamStats.Money);
            ClientMsgToSend.Writer.Write(Game.GameMan.AwayTeam.TeamStats.CareerEarnings);

            foreach (Player P in Game.GameMan.HomeTeam.mSquad)
            {                
                ClientMsgToSend.Writer.Write(P.Stats.NumAssists);
                ClientMsgToSend.Writer.Write(P.Stats.NumGoals);
                ClientMsgToSend.Writer.Write(P.Stats.NumSaves);
            }
            foreach (Player P in Game.GameMan.AwayTeam.mSquad)
            { 
                ClientMsgToSend.Writer.Write(P.Stats.NumAssists);
                ClientMsgToSend.Writer.Write(P.Stats.NumGoals);
                ClientMsgToSend.Writer.Write(P.Stats.NumSaves);
            }
            // Controller slots are sent by AllGamers position, one block per gamer, matching the
            // count byte written at the start.
            for (int i = 0; i < NetSession.AllGamers.Count; i++)
            {
                {
                    ClientMsgToSend.Writer.Write(Game.GameMan.Controllers[i].ContStats.NumPassesAttempted);
                    ClientMsgToSend.Writer.Write(Game.GameMan.Controllers[i].ContStats.NumPassesCompleted);
                    ClientMsgToSend.Writer.Write(Game.GameMan.Controllers[i].ContStats.NumShots);
                    ClientMsgToSend.Writer.Write(Game.GameMan.Controllers[i].ContStats.NumShotsOnTarget);
                    ClientMsgToSend.Writer.Write(Game.GameMan.Controllers[i].ContStats.NumGroundBallsPickedUp);
                    ClientMsgToSend.Writer.Write(Game.GameMan.Controllers[i].ContStats.NumForcedTurnovers);
                    ClientMsgToSend.Writer.Write(Game.GameMan.Controllers[i].ContStats.NumFaceOffsWon);
                    ClientMsgToSend.Writer.Write(Game.GameMan.Controllers[i].ContStats.NumFaceOffsLost);
                    ClientMsgToSend.Writer.Write(Game.GameMan.Controllers[i].ContStats.TimeOfPossesion);
                    ClientMsgToSend.Writer.Write(Game.GameMan.Controllers[i].ContStats.NumGoalsScored);
                    ClientMsgToSend.Writer.Write(Game.GameMan.Controllers[i].ContStats.Assists);
                    ClientMsgToSend.Writer.Write(Game.GameMan.Controllers[i].ContStats.NumSaves);
                    ClientMsgToSend.Writer.Write(Game.GameMan.Controllers[i].ContStats.NumWins);
                    ClientMsgToSend.Writer.Write(Game.GameMan.Controllers[i].ContStats.NumLosses);
                    ClientMsgToSend.Writer.Write(Game.GameMan.Controllers[i].ContStats.NumTies);
                    ClientMsgToSend.Writer.Write(Game.GameMan.Controllers[i].ContStats.Money);
                    ClientMsgToSend.Writer.Write(Game.GameMan.Controllers[i].ContStats.CareerEarnings);
         
                    for (int j = 0; j < Team.Stats.MaxNumEquipmentBits; j++) 
                    {
                        ClientMsgToSend.Writer.Write(Game.GameMan.Controllers[i].ContStats.EquipmentOwned[j]);
                    
                    }
                }
            }
            {
                NetSession.LocalGamers[0].SendData(ClientMsgToSend.RawData(), 0, ClientMsgToSend.DataLength(), GeneralSendOptions);
                ClientMsgToSend.Writer.Seek(0, System.IO.SeekOrigin.Begin);
            }
            
        }

        /// <summary>
        /// True only for an index inside AllGamers whose gamer is local. A missing or disposed
        /// session gives false.
        /// </summary>
        public bool IsLocalGamer(int Index)
        {
            if (NetSession == null || NetSession.IsDisposed)
                return false;
            if (Index < 0 || Index >= NetSession.AllGamers.Count)
                return false;
            if (NetSession.AllGamers[Index].IsLocal)
                return true;
            return false;
            
        }
        /// <summary>
        /// Sends each local gamer's lifetime stats and equipment flags reliably from that gamer,
        /// skipping slots that are not on a team. The receiver maps the message to a controller
        /// slot by the sender's AllGamers position.
        /// </summary>
        public void SendStatUpdate()
        {
            if (NetSession.AllGamers.Count == 0)
                return;
            for (int i = 0; i < NetSession.AllGamers.Count; i++)
            {
                if (NetSession.AllGamers[i].IsLocal)
                {                   
                    int index = -1;
                    foreach (LocalNetworkGamer LocalGamer in NetSession.LocalGamers)
                    {
                        if (LocalGamer.Gamertag == NetSession.AllGamers[i].Gamertag)
                        {
                            index = i;
                        }
                    }
                    if (index != -1)
                    {
                        if (Game.GameMan.Controllers[index].Team == -1)
                            continue;
                        ClientMsgToSend.Writer.Write((byte)Command.StatUpdate);

                        ClientMsgToSend.Writer.Write(Game.GameMan.Controllers[index].LifeStats.NumPassesAttempted);
                        ClientMsgToSend.Writer.Write(Game.GameMan.Controllers[index].LifeStats.NumPassesCompleted);
                        ClientMsgToSend.Writer.Write(Game.GameMan.Controllers[index].LifeStats.NumShots);
                        ClientMsgToSend.Writer.Write(Game.GameMan.Controllers[index].LifeStats.NumShotsOnTarget);
                        ClientMsgToSend.Writer.Write(Game.GameMan.Controllers[index].LifeStats.NumGroundBallsPickedUp);
                        ClientMsgToSend.Writer.Write(Game.GameMan.Controllers[index].LifeStats.NumForcedTurnovers);
                        ClientMsgToSend.Writer.Write(Game.GameMan.Controllers[index].LifeStats.NumFaceOffsWon);
                        ClientMsgToSend.Writer.Write(Game.GameMan.Controllers[index].LifeStats.NumFaceOffsLost);
                        ClientMsgToSend.Writer.Write(Game.GameMan.Controllers[index].LifeStats.TimeOfPossesion);
                        ClientMsgToSend.Writer.Write(Game.GameMan.Controllers[index].LifeStats.NumGoalsScored);
                        ClientMsgToSend.Writer.Write(Game.GameMan.Controllers[index].LifeStats.Assists);
                        ClientMsgToSend.Writer.Write(Game.GameMan.Controllers[index].LifeStats.NumSaves);
                        ClientMsgToSend.Writer.Write(Game.GameMan.Controllers[index].LifeStats.NumWins);
                        ClientMsgToSend.Writer.Write(Game.GameMan.Controllers[index].LifeStats.NumLosses);
                        ClientMsgToSend.Writer.Write(Game.GameMan.Controllers[index].LifeStats.NumTies);
                        ClientMsgToSend.Writer.Write(Game.GameMan.Controllers[index].LifeStats.Money);
                        ClientMsgToSend.Writer.Write(Game.GameMan.Controllers[index].LifeStats.CareerEarnings);
                        
                        for (int j = 0; j < Team.Stats.MaxNumEquipmentBits; j++)
                        {
                            ClientMsgToSend.Writer.Write(Game.GameMan.Controllers[index].LifeStats.EquipmentOwned[j]);

                        }
                        {
                            LocalNetworkGamer TheGamer;
                            TheGamer = GetLocalGamerFromAllGamer(NetSession.AllGamers[i]);
                            TheGamer.SendData(ClientMsgToSend.RawData(), 0, ClientMsgToSend.DataLength(), SendDataOptions.Reliable);
                            ClientMsgToSend.Writer.Seek(0, System.IO.SeekOrigin.Begin);
                        }
                    }
                }
            }

        }

        #region ChooseTeamScreenActions
        /// <summary>
        /// Sends each local gamer's team choice as an sbyte (-1 none, 0 home, 1 away, matching the
        /// Team values tested elsewhere here), followed by the equipment flags. Receivers store
        /// them in the slot at the sender's AllGamers position.
        /// </summary>
        public void SendTeamChoiceUpdate()
        {
            if (NetSession.AllGamers.Count == 0)
                return;
            for (int i = 0; i < NetSession.AllGamers.Count; i++)
            {
                if (NetSession.AllGamers[i].IsLocal)
                {
                    ClientMsgToSend.Writer.Write((byte)Command.TeamChoiceUpdate);
                    ClientMsgToSend.Writer.Write((sbyte)Game.GameMan.Controllers[i].Team);
                    for (int equipindex = 0; equipindex < Team.Stats.MaxNumEquipmentBits; equipindex++)
                    {
                        ClientMsgToSend.Writer.Write(Game.GameMan.Controllers[i].LifeStats.EquipmentOwned[equipindex]);
                    }
                    LocalNetworkGamer TheGamer;
                    TheGamer = GetLocalGamerFromAllGamer(NetSession.AllGamers[i]);
                    TheGamer.SendData(ClientMsgToSend.RawData(), 0, ClientMsgToSend.DataLength(), SendDataOptions.Reliable);
                    ClientMsgToSend.Writer.Seek(0, System.IO.SeekOrigin.Begin);
                }
            }
        }
        #endregion
        #endregion

        #region Messages

        /// <summary>
        /// Reliable goal message: the assisting player's index, which is 255 when there is none,
        /// then the scorer's index.
        /// </summary>
        public void SendGoalMessage(Player P)
        {
            if (NetSession.AllGamers.Count == 0)
                return;
            {
                ClientMsgToSend.Writer.Write((byte)Command.GoalScored);
                ClientMsgToSend.Writer.Write(GetIndexFromPlayer(Game.GameMan.MatchBall.AssistPlayer));
                ClientMsgToSend.Writer.Write(GetIndexFromPlayer(P));
                NetSession.LocalGamers[0].SendData(ClientMsgToSend.RawData(), 0, ClientMsgToSend.DataLength(), SendDataOptions.Reliable);
                ClientMsgToSend.Writer.Seek(0, System.IO.SeekOrigin.Begin);
            }
        }

        #endregion


        #region server side updates

        /// <summary>
        /// Frequent lightweight broadcast. It holds a timestamp, the game state byte, the ball
        /// holder byte, the ball's position and velocity only when the ball is loose, then a count
        /// byte and that many index-plus-5-byte records. The ball holder byte keeps the squad index
        /// in its low six bits, with 63 meaning nobody, adds 64 for a pass in progress and 128 for
        /// a held ball. Held by index 5 while passing gives 5 + 64 + 128 = 197.
        /// </summary>
        private void SendPartGameStatePacket(uint time)
        {

            ClientMsgToSend.Writer.Write((byte)Command.PartGameState);
            ClientMsgToSend.Writer.Write(time);
            ClientMsgToSend.Writer.Write((byte)Game.GameMan.GameState);
            byte ballHolderByte = 63;
            if (Game.GameMan.MatchBall.mHeldBy != null)
            {
                ballHolderByte =GetIndexFromPlayer(Game.GameMan.MatchBall.mHeldBy);
                if ((Game.GameMan.MatchBall.mHeldBy.Actions & (int)Player.ActionBits.eMakePass) > 0)
                {
                    ballHolderByte += 64;
                }
            }
            if (Game.GameMan.MatchBall.mState == Ball.BallStates.BallStateHeld)
            {
                ballHolderByte += 128;
            }
            ClientMsgToSend.Writer.Write(ballHolderByte);


            // For a loose ball, three HalfVector2s carry position X and Y, then Z with velocity X,
            // then velocity Y and Z, 12 bytes in all.
            if (Game.GameMan.MatchBall.mState != Ball.BallStates.BallStateHeld)
            {
                HalfVector2 hf = new HalfVector2(Game.GameMan.MatchBall.mPos.X, Game.GameMan.MatchBall.mPos.Y);
                ClientMsgToSend.Writer.Write(hf.PackedValue);
                hf = new HalfVector2(Game.GameMan.MatchBall.mPos.Z, Game.GameMan.MatchBall.mVel.X);
                ClientMsgToSend.Writer.Write(hf.PackedValue);
                hf = new HalfVector2(Game.GameMan.MatchBall.mVel.Y, Game.GameMan.MatchBall.mVel.Z);
                ClientMsgToSend.Writer.Write(hf.PackedValue);
            }
            // Each team contributes at least one record. The count must match what the branches
            // below write, so NumHumanPlayers has to equal the number of players whose
            // mPlayerControlled is set. Two humans at home and none away give a count of 3.
            int homesquad = Math.Max(Game.GameMan.HomeTeam.NumHumanPlayers, 1);
            int awaysquad = Math.Max(Game.GameMan.AwayTeam.NumHumanPlayers, 1);
            ClientMsgToSend.Writer.Write((byte)(homesquad + awaysquad));
            // For each team the records are every human-controlled player; failing that, the ball
            // holder if that team holds the ball; then the nearest player; then the first player.
            if (Game.GameMan.HomeTeam.NumHumanPlayers > 0)
            {
                //we need to make sure that all of the human players from the home team are included

                foreach (Player P in Game.GameMan.HomeTeam.mPlayers)
                {
                    if (P.mPlayerControlled != -1)
                    {
                        ClientMsgToSend.Writer.Write(GetIndexFromPlayer(P));
                        WriteMinToBuff(P, ClientMsgToSend, time);
                    }
                }
            }
            else if (Game.GameMan.MatchBall.mHeldBy != null && Game.GameMan.MatchBall.mState == Ball.BallStates.BallStateHeld && Game.GameMan.MatchBall.mHeldBy.mHome)//if they have the ball include them
            {
                ClientMsgToSend.Writer.Write(GetIndexFromPlayer(Game.GameMan.MatchBall.mHeldBy));
                WriteMinToBuff(Game.GameMan.MatchBall.mHeldBy, ClientMsgToSend, time);
            }
            else if (Game.GameMan.HomeTeam.NearestPlayer != null)
            {
                //no humans, no possessing players.
                ClientMsgToSend.Writer.Write(GetIndexFromPlayer(Game.GameMan.HomeTeam.NearestPlayer));
                WriteMinToBuff(Game.GameMan.HomeTeam.NearestPlayer, ClientMsgToSend, time);
            }
            else
            {
                //no nearest player found.
                ClientMsgToSend.Writer.Write(GetIndexFromPlayer(Game.GameMan.HomeTeam.mPlayers[0]));
                WriteMinToBuff(Game.GameMan.HomeTeam.mPlayers[0], ClientMsgToSend, time);
            }

            if (Game.GameMan.AwayTeam.NumHumanPlayers > 0)
            {
                foreach (Player P in Game.GameMan.AwayTeam.mPlayers)
                {
                    if (P.mPlayerControlled != -1)
                    {
                        ClientMsgToSend.Writer.Write(GetIndexFromPlayer(P));
                        WriteMinToBuff(P, ClientMsgToSend, time);
                    }
                }
            }
            else if (Game.GameMan.MatchBall.mHeldBy != null && Game.GameMan.MatchBall.mState == Ball.BallStates.BallStateHeld && !Game.GameMan.MatchBall.mHeldBy.mHome)
            {
                ClientMsgToSend.Writer.Write(GetIndexFromPlayer(Game.GameMan.MatchBall.mHeldBy));
                WriteMinToBuff(Game.GameMan.MatchBall.mHeldBy, ClientMsgToSend, time);
            }
            else if (Game.GameMan.AwayTeam.NearestPlayer != null)
            {
                //no humans, no possessing players.
                ClientMsgToSend.Writer.Write(GetIndexFromPlayer(Game.GameMan.AwayTeam.NearestPlayer));
                WriteMinToBuff(Game.GameMan.AwayTeam.NearestPlayer, ClientMsgToSend, time);
            }
            else
            {
                //no nearest player found.
                ClientMsgToSend.Writer.Write(GetIndexFromPlayer(Game.GameMan.AwayTeam.mPlayers[0]));
                WriteMinToBuff(Game.GameMan.AwayTeam.mPlayers[0], ClientMsgToSend, time);
            }

            //send this packet to all gamers
            NetSession.LocalGamers[0].SendData(ClientMsgToSend.RawData(), 0, ClientMsgToSend.DataLength(), GeneralSendOptions);
            if (!PartSizeReported)
            {
                PartSizeReported = true;
            }
            ClientMsgToSend.Writer.Seek(0, System.IO.SeekOrigin.Begin);
        }
        /// <summary>
        /// Periodic complete broadcast. It holds a timestamp, the shot and game clocks, the offence
        /// and defence radii and the save timers as HalfVector2 pairs, and a flags byte. Then come
        /// the ball, a squad-size byte, and a 9-byte record for every player on the pitch, home
        /// team first.
        /// </summary>
        private void SendFullGameStatePacket(uint time)
        {
            ClientMsgToSend.Writer.Write((byte)Command.FullGameState);
            ClientMsgToSend.Writer.Write(time);
            ClientMsgToSend.Writer.Write((float)Game.GameMan.ShotClock);
            ClientMsgToSend.Writer.Write((float)Game.GameMan.GameClockMS);
            //radii
            HalfVector2 hf = new HalfVector2(Game.GameMan.HomeTeam.mOffRad, Game.GameMan.AwayTeam.mOffRad);
            ClientMsgToSend.Writer.Write(hf.PackedValue);
            hf = new HalfVector2(Game.GameMan.HomeTeam.mDefRad, Game.GameMan.AwayTeam.mDefRad);
            ClientMsgToSend.Writer.Write(hf.PackedValue);
            //save timers
            hf = new HalfVector2((float)Game.GameMan.HomeTeam.mPlayers[0].mSaveTimer, (float)Game.GameMan.AwayTeam.mPlayers[0].mSaveTimer);
            ClientMsgToSend.Writer.Write(hf.PackedValue);

            // Flags byte layout: the game state in the low four bits, 32 when clients should push
            // all positions, 64 for an away double team and 128 for a home double team. The
            // receiver masks the state with 15, so the state value must stay below 16.
            byte stateFlags = (byte)Game.GameMan.GameState;

            if (Game.GameMan.HomeTeam.DoubleTeamCalled)
                stateFlags |= 128;
            if (Game.GameMan.AwayTeam.DoubleTeamCalled)
                stateFlags |= 64;
            if (SendFullPositionChangeMessage)
            {
                stateFlags |= 32;
            }
            ClientMsgToSend.Writer.Write(stateFlags);
            
            byte ballHolderByte = 63;
            if (Game.GameMan.MatchBall.mHeldBy != null)
            {
                ballHolderByte = GetIndexFromPlayer(Game.GameMan.MatchBall.mHeldBy);
                if ((Game.GameMan.MatchBall.mHeldBy.Actions & (int)Player.ActionBits.eMakePass) > 0)
                {
                    ballHolderByte+=64;
                }
            }
            if (Game.GameMan.MatchBall.mState == Ball.BallStates.BallStateHeld)
            {
                ballHolderByte += 128;
            }
            ClientMsgToSend.Writer.Write(ballHolderByte);

            if (Game.GameMan.MatchBall.mState != Ball.BallStates.BallStateHeld)
            {
                hf = new HalfVector2(Game.GameMan.MatchBall.mPos.X, Game.GameMan.MatchBall.mPos.Y);
                ClientMsgToSend.Writer.Write(hf.PackedValue);
                hf = new HalfVector2(Game.GameMan.MatchBall.mPos.Z, Game.GameMan.MatchBall.mVel.X);
                ClientMsgToSend.Writer.Write(hf.PackedValue);
                hf = new HalfVector2(Game.GameMan.MatchBall.mVel.Y, Game.GameMan.MatchBall.mVel.Z);
                ClientMsgToSend.Writer.Write(hf.PackedValue);
            }
            // The home player count goes in the low nibble and the away count in the high nibble,
            // so each team may list at most 15. Ten and ten give 0xAA.
            ClientMsgToSend.Writer.Write((byte)(Game.GameMan.HomeTeam.mPlayers.Count | (Game.GameMan.AwayTeam.mPlayers.Count << 4)));
            foreach (Player P in Game.GameMan.HomeTeam.mPlayers)
            {
                WriteToBuff(P, ClientMsgToSend, time);
            }
            foreach (Player P in Game.GameMan.AwayTeam.mPlayers)
            {
                WriteToBuff(P, ClientMsgToSend, time);
            }

            //send this packet to all gamers
            NetSession.LocalGamers[0].SendData(ClientMsgToSend.RawData(), 0, ClientMsgToSend.DataLength(), GeneralSendOptions);
            if (!FullSizeReported)
            {
                FullSizeReported = true;
            }
            ClientMsgToSend.Writer.Seek(0, System.IO.SeekOrigin.Begin);
        }

        private bool ClientSizeReported;
        private bool PartSizeReported;
        private bool FullSizeReported;
        /// <summary>
        /// Returns the first away player, then the first home player, controlled by the given slot.
        /// If no player is controlled by it, returns the first home player.
        /// </summary>
        private Player NetGetControlledPlayer(int index)
        {
            foreach (Player P in Game.GameMan.AwayTeam.mPlayers)
            {
                 if( P.mPlayerControlled == index)
                 return P;
            }
            foreach (Player P in Game.GameMan.HomeTeam.mPlayers)
            {
                if (P.mPlayerControlled == index)
                    return P;
            }
            return Game.GameMan.HomeTeam.mPlayers[0];
        }

        /// <summary>
        /// Applies a 5-byte part record to one player. The old simulation state moves into
        /// PreviousState. The velocity comes from the distance since the last packet position
        /// divided by the time between stamps. The new position is then projected forward by the
        /// estimated latency before being set, and the heading byte is turned back into an angle in
        /// radians.
        /// </summary>
        private void DecodeMinFromBuff(Player P, Data msgRec, uint timer)
        {
            P.PreviousState.Pos = P.SimState.Pos;
            P.PreviousState.Vel = P.SimState.Vel;
            P.PreviousState.TimeStamp = P.SimState.TimeStamp;
            P.PreviousState.PacketPos = P.SimState.PacketPos;
            P.PreviousState.Rot = P.SimState.Rot;
            P.CurrentSmoothing = 1.0f;


            Vector3 v = new Vector3();
            v.Z = 0;
            GetPosFromInt(msgRec.Reader.ReadUInt32(), ref v);
            // Stamps are in milliseconds, so the distance is scaled by 1000 to give units per
            // second; 1 unit in 180 ms gives about 5.56.
            uint diff = timer - P.SimState.TimeStamp;
            //the total velocity we think we need
            if (diff > 0)
            {
                Vector3 APV = P.mPlayerVel;
                Vector3 diffpos = (v - P.SimState.PacketPos);
                P.mPlayerVel = diffpos * 1000f / diff;
                Vector3 diffacc = P.mPlayerVel - APV;
                P.mPlayerAccel = diffacc * 1000f / diff;
            }
            else
            {
                // Equal stamps give no interval, so the previous velocity is kept and the
                // acceleration is dropped.
                P.mPlayerVel = P.PreviousState.Vel;
                P.mPlayerAccel = Vector3.Zero;
            }

            P.SimState.TimeStamp = timer;
            P.SimState.PacketPos = v;
            P.SimState.Pos = v;
            P.SimState.Vel = P.mPlayerVel;
            // Projects the position over dt seconds as pos += v·dt, plus 0.5·AccelFac·a·dt² when
            // acceleration smoothing is on. At 5.56 units per second and 0.05 s of latency, this
            // adds about 0.28 units.
            float dt = (float)latency.TotalSeconds;
            if (dt > 0 && UseAccelSmoothing)
            {
                float plusterm = dt * dt * 0.5f * AccelFac;
                P.SimState.Pos += (P.SimState.Vel * dt + plusterm * P.mPlayerAccel);
                P.SimState.Vel += (dt * P.mPlayerAccel);
            }
            else
            {
                P.SimState.Pos += P.SimState.Vel * dt;
            }
            P.SetPos(P.SimState.Pos.X, P.SimState.Pos.Y);
            float angle;
            angle = msgRec.Reader.ReadByte();
            // A byte value of 255 maps to a full turn, so byte 63 gives about 1.55 rad.
            angle = angle * (float)Math.PI * 2 / 255f;
            //rotation matrix, rotation about z axis
            P.SimState.Rot = angle;
            // A jump of more than 2 rad, such as 6.2 to 0.1 across the wrap, sets the previous
            // heading equal to the new one instead of keeping the distant old value.
            if (Math.Abs(P.PreviousState.Rot - angle) > 2.0)
                P.PreviousState.Rot = angle;
            Matrix m = Matrix.CreateRotationZ(angle);
            m.Translation = P.GetPos();
            P.SetLocation(m);
            // Players that have not yet had a position update are propagated straight away.
            if (!P.HasHadPositionUpdate)
                P.PropagatePosition();    //node updates
        }
        /// <summary>
        /// Applies a 9-byte full record. A stamp older than the player's current one still consumes
        /// the position bytes but ignores them, which keeps the stream aligned for the fields and
        /// players that follow. The remaining fields are always applied.
        /// </summary>
        private void DecodeFromBuff(Player P, Data msgRec, uint timer)
        {
            
            Vector3 v;
            // The cast to int makes a stamp behind the current one negative, so 1000 - 1180 gives
            // -180, where the unsigned difference would be huge.
            if ((int)(timer - P.SimState.TimeStamp) < 0)
            {
                P.PreviousState.Rot = P.DisplayState.Rot;// other prev data kept for the sake of lerp
                v = new Vector3();
                v.Z = 0;
                GetPosFromInt(msgRec.Reader.ReadUInt32(), ref v);
            }
            else
            {
                P.PreviousState.Pos = P.SimState.Pos;
                P.PreviousState.Vel = P.SimState.Vel;
                P.PreviousState.Rot = P.SimState.Rot;
                P.PreviousState.TimeStamp = P.SimState.TimeStamp;
                P.PreviousState.PacketPos = P.SimState.PacketPos;
                
                P.CurrentSmoothing = 1.0f;

                v = new Vector3();
                v.Z = 0;
                GetPosFromInt(msgRec.Reader.ReadUInt32(), ref v);
                uint diff = timer - P.SimState.TimeStamp;
                //the total velocity we think we need
                if (diff > 0)
                {
                    Vector3 APV = P.mPlayerVel;
                    Vector3 diffpos = (v - P.SimState.PacketPos);
                    P.mPlayerVel = diffpos * 1000f / diff;
                    Vector3 diffacc = P.mPlayerVel - APV;
                    P.mPlayerAccel = diffacc * 1000f / diff;
                }
                else
                {
                    P.mPlayerVel = P.PreviousState.Vel;
                    P.mPlayerAccel = Vector3.Zero;
                }

                P.SimState.TimeStamp = timer;
                P.SimState.PacketPos = v;
                P.SimState.Pos = v;
                P.SimState.Vel = P.mPlayerVel;
                float dt = (float)latency.TotalSeconds;
                if (dt > 0 && UseAccelSmoothing)
                {
                    float plusterm = dt * dt * 0.5f * AccelFac;
                    P.SimState.Pos += (P.SimState.Vel * dt + plusterm * P.mPlayerAccel);
                    P.SimState.Vel += (dt * P.mPlayerAccel);
                }
                else
                {
                    P.SimState.Pos += P.SimState.Vel * dt;
                }
                P.SetPos(P.SimState.Pos.X, P.SimState.Pos.Y);
            }
            

            // A controller index of -1 means no controlling slot, and any lower value is treated
            // as -1.
            P.mPlayerControlled = msgRec.Reader.ReadSByte();
            if (P.mPlayerControlled < -1)
            {
                P.mPlayerControlled = -1;
            }
            
            float angle;
            angle = msgRec.Reader.ReadByte();
            angle = angle * (float)Math.PI * 2 / 255f;
            //rotation matrix, rotation about z axis
            P.SimState.Rot = angle;
            if (Math.Abs(P.PreviousState.Rot - angle) > 2.0)
                P.PreviousState.Rot = angle;
            Matrix m = Matrix.CreateRotationZ(angle);
            m.Translation = P.GetPos();
            P.SetLocation(m);


            // Overlay byte as packed by WriteToBuff. The value eNumAnims stops the overlay.
            // Otherwise the 64 and 128 bits are stripped off as the proceed and mirror flags and
            // the remainder is the animation index, so 197 gives index 5, mirrored and proceeding.
            byte overlay = msgRec.Reader.ReadByte();
            if (overlay == (int)PlayerRenderer.PlayerAnimations.eNumAnims)
            {
                P.mAnimationPlayer.StopOverlay();
            }
            else
            {
                //first bit is no effect, second is mirrored
                bool NoEffect = false;
                if ((overlay & 64) > 0)
                {
                    NoEffect = true;
                    overlay -= 64;
                }
                bool Mirrored = false;
                if ((overlay & 128) > 0)
                {
                    Mirrored = true;
                    overlay -= 128;
                }
                //only change once so we don't hold anything up
                if (overlay >= (int)PlayerRenderer.PlayerAnimations.eNumAnims)
                {
                    P.mAnimationPlayer.StopOverlay();
                }
                else if (P.mAnimationPlayer.CurrentOverlay == null)
                {
                    P.mAnimationPlayer.StartOverlay(Game.PlayerRend.Anims[overlay], Mirrored);

                }
                else
                {
                    // An overlay that is already playing is restarted only when the received index
                    // differs, so repeated packets do not restart the same overlay.
                    int currentoverlay = -1;
                    for (sbyte j = 0; j < (int)PlayerRenderer.PlayerAnimations.eNumAnims; j++)
                    {
                        if (P.mAnimationPlayer.CurrentOverlay == Game.PlayerRend.Anims[j])
                        {
                            currentoverlay = j;
                        }

                    }
                    if (currentoverlay != overlay)
                    {
                        P.mAnimationPlayer.StartOverlay(Game.PlayerRend.Anims[overlay], Mirrored);
                    }
                }
                // ProceedPastHold is set from the flag on every packet, even when the overlay was
                // not restarted.
                if (P.mAnimationPlayer.Overlay != null)
                {
                    P.mAnimationPlayer.Overlay.ProceedPastHold = NoEffect;
                }
                if (!P.HasHadPositionUpdate)
                    P.PropagatePosition();
            }

            // Clip byte: eNumAnims or above is ignored. Otherwise, when the current clip differs
            // it is replaced, looping if the new clip's flags include Loops.
            byte action = msgRec.Reader.ReadByte();
            if (action < (int)PlayerRenderer.PlayerAnimations.eNumAnims)
            {
                int CurrentClip = -1;
                for (sbyte j = 0; j < (int)PlayerRenderer.PlayerAnimations.eNumAnims; j++)
                {
                    if (P.mAnimationPlayer.CurrentClip == Game.PlayerRend.Anims[j])
                    {
                        CurrentClip = j;
                    }

                }
                if (CurrentClip != action)
                {
                    //make sure an action is started if something weird is going on
                    if (((Game.PlayerRend.Anims[action].Flags & SkinnedModel.AnimationClip.AnimClipFlags.Loops) > 0))
                    {
                        P.mAnimationPlayer.StartClip(Game.PlayerRend.Anims[action], true, true);
                    }
                    else
                    {
                        P.mAnimationPlayer.StartClip(Game.PlayerRend.Anims[action], true,false);
                    }
                }
            }
            // Reverses the sprint encoding, so 127 gives about 0.498 and 0 gives 0.
            byte state = msgRec.Reader.ReadByte();
            P.SprintTimer = (float)state / 255.0f;
        }

        #endregion

        #region Index Helpers

        /// <summary>
        /// Returns the position of this gamer object in AllGamers, which doubles as the controller
        /// slot index, or -1 when the gamer is not in the session.
        /// </summary>
        public int GetIndexFromNetworkGamer(NetworkGamer N)
        {
            for (int i = 0; i < NetSession.AllGamers.Count; i++)
            {
                if (N == NetSession.AllGamers[i])
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the position of P on the chosen team's bench, or -1.
        /// </summary>
        public int GetBenchIndex(Player P, bool home)
        {
            Team CurrentTeam = Game.GameMan.HomeTeam;
            if (!home)
                CurrentTeam = Game.GameMan.AwayTeam;

            int i = 0;
            foreach (Player pl in CurrentTeam.mBench)
            {
                if (pl == P)
                    return i;
                i++;
            }
            return -1;
        }
        /// <summary>
        /// Returns the position of P among the chosen team's players on the pitch, or -1.
        /// </summary>
        public int GetTeamIndex(Player P, bool home)
        {
            Team CurrentTeam = Game.GameMan.HomeTeam;
            if (!home)
                CurrentTeam = Game.GameMan.AwayTeam;

            int i = 0;
            foreach (Player pl in CurrentTeam.mPlayers)
            {
                if (pl == P)
                    return i;
                i++;
            }
            return -1;
        }
        /// <summary>
        /// Clears the controlling slot of every player on the pitch for both teams.
        /// </summary>
        private void ClearAllPlayerControlledValues()
        {
            foreach (Player P in Game.GameMan.HomeTeam.mPlayers)
            {
                P.mPlayerControlled = -1;
            }
            foreach (Player P in Game.GameMan.AwayTeam.mPlayers)
            {
                P.mPlayerControlled = -1;
            }
        }

        #endregion

        #region update loop

        /// <summary>
        /// Pumps the session under a lock on it, the same object EverybodyReady locks. Exceptions
        /// are counted, and any success resets the count. The sixth failure in a row disposes the
        /// session and returns to MPMenu2 for Live or MPMenu3 for system link.
        /// </summary>
        public void UpdateNetSession()
        {
            if (NetSession == null || NetSession.IsDisposed)
                return;
            bool DoErr=false;
            try
            {
               lock (Game.GameMan.GameNet.NetSession)
                {
                    Game.GameMan.GameNet.NetSession.Update();
                }
            }
            catch (Exception)
            {
                ExceptionCount++;
                DoErr = true;
            }
            if (!DoErr)
                ExceptionCount = 0;
            else
            {
                if (ExceptionCount > 5)
                {
                    //end the session
                    Game.MenuMan.PopInfoDialog("Networking Error, session ending");
                    Game.GameMan.GameNet.NetSession.Dispose();
                    Game.GameMan.GameNet.NetSession = null;
                    if (!Game.GameMan.GameNet.IsSystemLink)
                        Game.MenuMan.ChangeToScreen(Game.MenuMan.MPMenu2);
                    else
                        Game.MenuMan.ChangeToScreen(Game.MenuMan.MPMenu3);

                }
            }
        }

        /// <summary>
        /// Per-frame work for the host. It pumps the session and advances ServerTimer. Once all
        /// gamers are ready, it sends either a full state, when more than FULL_STATE_SEND_DELAY ms
        /// have passed or a position change was requested, or else a part state every
        /// PART_STATE_SEND_DELAY ms during play.
        /// </summary>
        public void UpdateNetworkServer()
        {            
            if (NetSession == null || NetSession.IsDisposed)
                return;
            UpdateNetSession();

            ServerTimer += Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds;
            //send messages to all clients
            if (IAmServer)//server update fns
            {
                if (EverybodyReady())
                {
                    double time = ServerTimer;

                    // A full send also resets the part timer. At 60 frames per second, part
                    // packets therefore go out at about 33 ms intervals and a full one after about
                    // 183 ms.
                    if ((time - lastfullstatesendtimestamp > Network.FULL_STATE_SEND_DELAY)
                         || SendFullPositionChangeMessage)
                    {
                        lastpartstatesendtimestamp = lastfullstatesendtimestamp = (uint)time;
                        SendFullGameStatePacket((uint)time);
                        SendFullPositionChangeMessage = false;
                    }
                    else if ((time - lastpartstatesendtimestamp > Network.PART_STATE_SEND_DELAY) && Game.GameMan.GameActive)
                    {
                        lastpartstatesendtimestamp = (uint)time;
                        SendPartGameStatePacket((uint)time);
                    }
                }
            }



            // The first pump may have disposed the session, so it is checked again. The second
            // pump pushes out any packet just queued.
            if (NetSession == null || NetSession.IsDisposed)
                return;
            UpdateNetSession();
        }

        /// <summary>
        /// Sends a TooMuchLag notice to every gamer with the general send options.
        /// </summary>
        private void SendHelpMessage()
        {
            if (NetSession.AllGamers.Count == 0)
                return;
            {
                ClientMsgToSend.Writer.Write((byte)Command.TooMuchLag);
                NetSession.LocalGamers[0].SendData(ClientMsgToSend.RawData(), 0, ClientMsgToSend.DataLength(), GeneralSendOptions);
                ClientMsgToSend.Writer.Seek(0, System.IO.SeekOrigin.Begin);
            }
        }
        /// <summary>
        /// State packets are applied only while a game is active and both teams have a first player
        /// on the pitch.
        /// </summary>
        private bool ReadyForGameUpdate()
        {
            if (!Game.GameMan.GameActive)
                return false;
            if (Game.GameMan.HomeTeam.mPlayers == null || Game.GameMan.AwayTeam.mPlayers==null)
                return false;
            if (Game.GameMan.HomeTeam.mPlayers[0] == null || Game.GameMan.AwayTeam.mPlayers[0] == null)
                return false;
            return true;
        }

        /// <summary>
        /// Per-frame work on every machine. A client sends its input on a 30 ms timer, then every
        /// local gamer's queued packets are read and dispatched by command byte. Each handler reads
        /// only the fields of its own message. Since every packet is read from offset 0 of the
        /// shared array, a handler that skips its payload leaves nothing behind for the next
        /// packet.
        /// </summary>
        public void UpdateNetworkGame()
        {
            HalfVector2 hf;
            hf = new HalfVector2();
            if (NetSession == null || NetSession.IsDisposed)
                return;
            UpdateNetSession();

      
            //send data to the server
            {
                // Runs on clients only, during play and not while a network error delay is on. The
                // timer uses total game time, not ServerTimer.
                if (!IAmServer && Game.GameMan.GameActive && !Game.GameMan.NetworkErrorDelay)
                {
                    bool ShouldSendReliably = LocalClientAction();
                    //don't flood the network...
                    if ((Game.CurrentGameTime.TotalGameTime.TotalMilliseconds - lastfullstatesendtimestamp) > CLIENT_SEND_DELAY || ShouldSendReliably)
                    {
                        lastfullstatesendtimestamp = (uint)Game.CurrentGameTime.TotalGameTime.TotalMilliseconds;
                        SendClientStatePacket(ShouldSendReliably);
                    }
                }
            }
            if (NetSession == null || NetSession.IsDisposed)
                return;
            UpdateNetSession();
            if (NetSession == null || NetSession.IsDisposed)
                return;

            // UpdateBall is set when a state packet says the ball is held, so the ball is advanced
            // once after all packets are read. FirstLocalGamer stays true only while the first
            // local gamer's queue is drained. With several local gamers, each receives its own
            // copy of a broadcast, and one-shot commands act only on the first copy.
            bool UpdateBall = false;
            bool FirstLocalGamer = true;
            foreach (LocalNetworkGamer LocalGamer in NetSession.LocalGamers) 
            {
                //handle all available packets
                while (LocalGamer.IsDataAvailable)
                {                    
                    NetworkGamer networkGamer;
                    // Rewinds before receiving so that the command byte is read from offset 0 of
                    // the new packet.
                    msgNetRec.Reader.BaseStream.Seek(0, SeekOrigin.Begin);

                    // Read a single network packet.
                    LocalGamer.ReceiveData(Network.LastGamePacket, out networkGamer);                    
                    Command command = (Command)msgNetRec.Reader.ReadByte();

                    if (command == Command.FullGameState)
            {
                if (!NetSession.IsHost)//many messages should still compute for the host
                        {
                            if (ReadyForGameUpdate())
                            {
                                // Only a stamp newer than the last full state is applied, so late
                                // packets and the extra copies seen by further local gamers are
                                // skipped.
                                uint timeStamp = msgNetRec.Reader.ReadUInt32();
                                if (timeStamp > lastfullstatereceivetimestamp)
                                {
                                    // delta is local game time minus the server stamp. Its
                                    // deviation from the rolling average is how much later than
                                    // usual this packet arrived. With an average of 500 and a
                                    // delta of 520, 20 ms is added.
                                    float delta = (float)Game.CurrentGameTime.TotalGameTime.TotalMilliseconds - (float)timeStamp;
                                    clockDelta.AddValue(delta);
                                    float between = delta - clockDelta.AverageValue;

                                    lastfullstatereceivetimestamp = timeStamp;
                                    // A full state also counts as the latest part state, so older
                                    // part packets are dropped after it.
                                    if (timeStamp > lastpartstatereceivetimestamp)
                                    {
                                        lastpartstatereceivetimestamp = timeStamp;
                                    }

                                    // The estimated delay is the simulated latency plus half the
                                    // round trip plus that deviation, clamped at 0. With no
                                    // simulated latency, a 40 ms round trip and a 20 ms deviation,
                                    // it is 40 ms.
                                    latency = NetSession.SimulatedLatency +
                                                      TimeSpan.FromTicks(networkGamer.RoundtripTime.Ticks / 2);
                                    latency += TimeSpan.FromMilliseconds(between);
                                    if (latency.TotalSeconds < 0)
                                        latency = TimeSpan.FromMilliseconds(0);

                                    // Clocks are applied as sent. The radii and save timers arrive
                                    // at half precision, and save timers go only to teams that
                                    // have a first player.
                                    Game.GameMan.ShotClock = msgNetRec.Reader.ReadSingle();
                                    Game.GameMan.GameClockMS = msgNetRec.Reader.ReadSingle();
                                    //radii

                                    hf.PackedValue = msgNetRec.Reader.ReadUInt32();
                                    Game.GameMan.HomeTeam.mOffRad = hf.ToVector2().X;
                                    Game.GameMan.AwayTeam.mOffRad = hf.ToVector2().Y;
                                    hf.PackedValue = msgNetRec.Reader.ReadUInt32();
                                    Game.GameMan.HomeTeam.mDefRad = hf.ToVector2().X;
                                    Game.GameMan.AwayTeam.mDefRad = hf.ToVector2().Y;

                                    //save timers
                                    hf.PackedValue = msgNetRec.Reader.ReadUInt32();
                                    if (Game.GameMan.HomeTeam.mPlayers.Count > 0)
                                        Game.GameMan.HomeTeam.mPlayers[0].mSaveTimer = hf.ToVector2().X;
                                    if (Game.GameMan.AwayTeam.mPlayers.Count > 0)
                                        Game.GameMan.AwayTeam.mPlayers[0].mSaveTimer = hf.ToVector2().Y;

                                    //game state
                                    GameManager.eGameState OldState = Game.GameMan.GameState;

                                    // Unpacks the flags byte built by SendFullGameStatePacket.
                                    // Only the low four bits are the game state.
                                    byte stateFlags = msgNetRec.Reader.ReadByte();
                                    bool DoAllPlayerOverlays = false;
                                    if ((stateFlags & 64) > 0)
                                    {
                                        Game.GameMan.AwayTeam.DoubleTeamCalled = true;
                                    }
                                    else
                                        Game.GameMan.AwayTeam.DoubleTeamCalled = false;
                                    if ((stateFlags & 128) > 0)
                                    {
                                        Game.GameMan.HomeTeam.DoubleTeamCalled = true;
                                    }
                                    else
                                        Game.GameMan.HomeTeam.DoubleTeamCalled = false;
                                    if ((stateFlags & 32) > 0)
                                    {
                                        DoAllPlayerOverlays = true;
                                    
                                    
                                    }
                                    
                                    
                                    Game.GameMan.GameState = (GameManager.eGameState)(stateFlags & 15);
                

                                    //ball
                                    Ball.BallStates OldBallState = Game.GameMan.MatchBall.mState;

                                    // Ball holder byte: a value above 127 means the ball is held.
                                    // The low six bits are the squad index, with 63 meaning
                                    // nobody. Bit 64 sets the holder's pass action; when it is
                                    // clear, all of the holder's action bits are cleared.
                                    byte ballHolder = msgNetRec.Reader.ReadByte();
                                    byte rawBallHolder = ballHolder;
                                    if (ballHolder > 127)
                                    {
                                        Game.GameMan.MatchBall.mState = Ball.BallStates.BallStateHeld;
                                    }
                                    else
                                        Game.GameMan.MatchBall.mState = Ball.BallStates.BallStateNormal;
                                    Game.GameMan.MatchBall.mHeldBy = null;
                                    ballHolder &= 63;
                                    if (ballHolder != 63)
                                    {
                                        Player P = GetPlayerFromIndex(ballHolder);
                                        if (P != null)
                                        {
                                            Game.GameMan.MatchBall.mHeldBy = P;
                                            
                                            if ((rawBallHolder & 64) > 0)
                                            {
                                                P.Actions |= (int)Player.ActionBits.eMakePass;        
                                            }
                                            else
                                            {
                                                P.Actions = 0;
                                            }
                                        }
                                    }
                                    
                                    if (Game.GameMan.MatchBall.mState != Ball.BallStates.BallStateHeld)
                                    {

                                        hf.PackedValue = msgNetRec.Reader.ReadUInt32();
                                        // Vector3.Lerp(sim, prev, t) is sim + (prev - sim)·t. With
                                        // CurrentSmoothing at 0.25, the previous state becomes 75%
                                        // of the old simulated position and 25% of the old
                                        // previous one, and CurrentSmoothing is then reset to 1.
                                        Game.GameMan.MatchBall.PreviousState.Pos = Vector3.Lerp(Game.GameMan.MatchBall.SimState.Pos, Game.GameMan.MatchBall.PreviousState.Pos, Game.GameMan.MatchBall.CurrentSmoothing);
                                        Game.GameMan.MatchBall.PreviousState.Vel = Vector3.Lerp(Game.GameMan.MatchBall.SimState.Vel, Game.GameMan.MatchBall.PreviousState.Vel, Game.GameMan.MatchBall.CurrentSmoothing);                                        
                                        Game.GameMan.MatchBall.CurrentSmoothing = 1.0f;
                                        Game.GameMan.MatchBall.mPos.X = hf.ToVector2().X;
                                        Game.GameMan.MatchBall.mPos.Y = hf.ToVector2().Y;
                                        hf.PackedValue = msgNetRec.Reader.ReadUInt32();
                                        Game.GameMan.MatchBall.mPos.Z = hf.ToVector2().X;
                                        Game.GameMan.MatchBall.mVel.X = hf.ToVector2().Y;
                                        hf.PackedValue = msgNetRec.Reader.ReadUInt32();
                                        Game.GameMan.MatchBall.mVel.Y = hf.ToVector2().X;
                                        Game.GameMan.MatchBall.mVel.Z = hf.ToVector2().Y;
                                        Game.GameMan.MatchBall.SimState.Pos = Game.GameMan.MatchBall.mPos;
                                        Game.GameMan.MatchBall.SimState.Vel = Game.GameMan.MatchBall.mVel;
                                        if (OldBallState != Ball.BallStates.BallStateHeld)
                                            Game.GameMan.MatchBall.CutPos();
                                    }
                                    else
                                        UpdateBall = true;
                                    CheckForGameStateChangeActions(OldState, Game.GameMan.GameState);
                                    
                                    //do delta updates to all of the players in the game
                                    byte squadsizes = msgNetRec.Reader.ReadByte();

                                    // Decodes home players and then away players, each bounded by
                                    // both the count in the squad byte and the length of the local
                                    // list.
                                    for (int i = 0; i < (squadsizes & 0x0F) && i < Game.GameMan.HomeTeam.mPlayers.Count; i++)
                                    {
                                        Player P = Game.GameMan.HomeTeam.mPlayers[i];
                                        DecodeFromBuff(P, msgNetRec, timeStamp);
                                        if (DoAllPlayerOverlays)
                                            P.PropagatePosition();
                                    }

                                    for (int i = 0; i < ((squadsizes & 0xF0) >> 4) && i < Game.GameMan.AwayTeam.mPlayers.Count; i++)
                                    {
                                        Player P = Game.GameMan.AwayTeam.mPlayers[i];
                                        DecodeFromBuff(P, msgNetRec, timeStamp);
                                        if (DoAllPlayerOverlays)
                                            P.PropagatePosition();
                                    }
                                }
                            }
                        }
                    }
            else if (command == Command.PartGameState)
            {
                // Part states are applied only on clients, during play, and only when they came
                // from another machine.
                if (Game.GameMan.GameActive && !NetSession.IsHost && !networkGamer.IsLocal)
                        {
                            if (ReadyForGameUpdate())
                            {
                                uint timeStamp = msgNetRec.Reader.ReadUInt32();
                                // Compared with the last part stamp, which a full state also
                                // advances, so a part state older than the latest full one is
                                // ignored.
                                if (timeStamp > lastpartstatereceivetimestamp)
                                {
                                    float delta = (float)Game.CurrentGameTime.TotalGameTime.TotalMilliseconds - (float)timeStamp;
                                    clockDelta.AddValue(delta);
                                    float between = delta - clockDelta.AverageValue;
                                    latency = NetSession.SimulatedLatency +
                                                      TimeSpan.FromTicks(networkGamer.RoundtripTime.Ticks / 2);
                                    latency += TimeSpan.FromMilliseconds(between);
                                    if (latency.TotalSeconds < 0)
                                        latency = TimeSpan.FromMilliseconds(0);
                                    GameManager.eGameState OldState = Game.GameMan.GameState;
                                    Game.GameMan.GameState = (GameManager.eGameState)msgNetRec.Reader.ReadByte();
                                    byte ballHolder = msgNetRec.Reader.ReadByte();
                                    byte rawBallHolder = ballHolder;
                                    if (ballHolder > 127)
                                    {
                                        Game.GameMan.MatchBall.mState = Ball.BallStates.BallStateHeld;
                                    }
                                    else
                                        Game.GameMan.MatchBall.mState = Ball.BallStates.BallStateNormal;
                                    Game.GameMan.MatchBall.mHeldBy = null;
                                    ballHolder &= 63;
                                    if (ballHolder != 63)
                                    {
                                        Player P = GetPlayerFromIndex(ballHolder);
                                        if (P != null)
                                        {
                                            Game.GameMan.MatchBall.mHeldBy = P;
                                            if ((rawBallHolder & 64) > 0)
                                            {
                                                P.Actions |= (int)Player.ActionBits.eMakePass;
                                            }
                                            else
                                            {
                                                P.Actions = 0;
                                            }
                                        }
                                    }
                                    lastpartstatereceivetimestamp = timeStamp;
                                    Game.GameMan.MatchBall.PreviousState.Pos = Vector3.Lerp(Game.GameMan.MatchBall.SimState.Pos, Game.GameMan.MatchBall.PreviousState.Pos, Game.GameMan.MatchBall.CurrentSmoothing);
                                    Game.GameMan.MatchBall.PreviousState.Vel = Vector3.Lerp(Game.GameMan.MatchBall.SimState.Vel, Game.GameMan.MatchBall.PreviousState.Vel, Game.GameMan.MatchBall.CurrentSmoothing);                                        
                                    
                                    Game.GameMan.MatchBall.CurrentSmoothing = 1.0f;
                                    if (Game.GameMan.MatchBall.mState != Ball.BallStates.BallStateHeld)
                                    {

                                        hf.PackedValue = msgNetRec.Reader.ReadUInt32();
                                        Game.GameMan.MatchBall.mPos.X = hf.ToVector2().X;
                                        Game.GameMan.MatchBall.mPos.Y = hf.ToVector2().Y;
                                        hf.PackedValue = msgNetRec.Reader.ReadUInt32();
                                        Game.GameMan.MatchBall.mPos.Z = hf.ToVector2().X;
                                        Game.GameMan.MatchBall.mVel.X = hf.ToVector2().Y;
                                        hf.PackedValue = msgNetRec.Reader.ReadUInt32();
                                        Game.GameMan.MatchBall.mVel.Y = hf.ToVector2().X;
                                        Game.GameMan.MatchBall.mVel.Z = hf.ToVector2().Y;

                                        Game.GameMan.MatchBall.SimState.Pos = Game.GameMan.MatchBall.mPos;
                                        Game.GameMan.MatchBall.SimState.Vel = Game.GameMan.MatchBall.mVel;
                                    }
                                    else
                                        UpdateBall = true;
                                    CheckForGameStateChangeActions(OldState, Game.GameMan.GameState);
                                    // Each record starts with the combined squad index of the
                                    // player it updates, as produced by GetIndexFromPlayer.
                                    byte squadsize = msgNetRec.Reader.ReadByte();

                                    for (int i = 0; i < squadsize; i++)
                                    {
                                        byte idx = msgNetRec.Reader.ReadByte();
                                        Player P = GetPlayerFromIndex(idx);
                                        if (P != null)
                                        {
                                            DecodeMinFromBuff(P, msgNetRec, timeStamp);
                                        }
                                    }

                                }
                            }
                        }

                    }
            else if (command == Command.FaceOffTiming)
            {
                // Clients only. The whistle delay is cut by 1.7 times the one-way delay estimate,
                // and a result below 0 becomes 0.1 s. For example, 3.0 s with a 0.1 s delay gives
                // 2.83 s.
                if(!IAmServer)
                {
                    NetworkFaceOffTimer = msgNetRec.Reader.ReadSingle();
                    latency = NetSession.SimulatedLatency +
                                      TimeSpan.FromTicks(networkGamer.RoundtripTime.Ticks/2);
                    NetworkFaceOffTimer -= (float)(latency.TotalSeconds)*1.7f;
                    if (NetworkFaceOffTimer < 0)
                        NetworkFaceOffTimer = 0.1f;
                    Game.OSDRend.mDisplayFaceOffTimers = true;
                    Game.OSDRend.mDisplayFaceOffPrompt = false;
                    Game.GameMan.mOfficials.WhistledForFaceOff = false;
                }
            }
                    else if (command == Command.FaceOffResults)
                    {
                        // Clients only; the field order mirrors SendFaceOffResults.
                        if (!IAmServer)
                        {
                            Game.GameMan.mOfficials.FaceOffMS = msgNetRec.Reader.ReadDouble();
                            Game.GameMan.mOfficials.AwayFaceOffMS = msgNetRec.Reader.ReadDouble();
                            Game.GameMan.mOfficials.HomeFaceOffMS = msgNetRec.Reader.ReadDouble();
                            Game.GameMan.mOfficials.FaceOffJumped = msgNetRec.Reader.ReadBoolean();
                            Game.GameMan.mOfficials.AwayTeamStoppedFOClock = msgNetRec.Reader.ReadBoolean();
                            Game.GameMan.mOfficials.HomeTeamStoppedFOClock = msgNetRec.Reader.ReadBoolean();
                            Game.GameMan.mOfficials.HomeTeamWonFaceOff = msgNetRec.Reader.ReadBoolean();                                                                                   
                        }
                    }
                    else if (command == Command.GoalScored)
            {
                        // Applied once per client machine. An assist index of 255 gives no assist
                        // player, and an unknown scorer skips the goal.
                        if (Game.GameMan.GameActive && !NetSession.IsHost)
                        {
                            if (FirstLocalGamer)
                            {
                                Game.OSDRend.ClearFaceOffAlphaLevel();
                                byte assistIndex = msgNetRec.Reader.ReadByte();
                                Game.GameMan.MatchBall.AssistPlayer = GetPlayerFromIndex(assistIndex);
                                byte scorerIndex = msgNetRec.Reader.ReadByte();
                                Player scorer = GetPlayerFromIndex(scorerIndex);
                                if (scorer!=null)
                                   Game.GameMan.GoalScored(scorer);
                            }
                        }
                    }
                    else if (command == Command.SkipReplay)
                    {
                        Game.ReplayMan.SkipReplay(false);
                    }
                    else if (command == Command.Substitution)
            {
                        // Runs once per client machine, using the two combined squad indices from
                        // SendSubMessage.
                        if (ReadyForGameUpdate())
                        {
                            if (!NetSession.IsHost && FirstLocalGamer)
                            {
                                byte GoingOffIndex = msgNetRec.Reader.ReadByte();
                                byte ComingOnIndex = msgNetRec.Reader.ReadByte();
                                DoClientSub(GoingOffIndex, ComingOnIndex);
                            }
                        }
                    }
                    else if (command == Command.GameSetup)
                    {
                        // Applied on every machine, including the host's own copy, and then the
                        // difficulty variables are recomputed.
                        Game.GameMan.DifficultyLevel = (Settings.Difficulty)msgNetRec.Reader.ReadByte();
                        Game.GameMan.IndoorGame = msgNetRec.Reader.ReadBoolean();
                        Game.GameMan.ProGame = msgNetRec.Reader.ReadBoolean();
                        Game.GameMan.mQuarterLength = msgNetRec.Reader.ReadSingle();
                        Game.GameMan.SetDifficultyVars();                        
                    }
                    else if (command == Command.EndOfQuarter)
                    {
                        // The quarter ends once per client machine; the host ends its own quarter
                        // without this message.
                        if (FirstLocalGamer && !IAmServer)
                        {
                            Game.OSDRend.ClearFaceOffAlphaLevel();
                            Game.GameMan.EndQuarter();
                        }
                    }
                    else if (command == Command.RestartGame)
                    {
                        if (ReadyForGameUpdate() && FirstLocalGamer)
                            Game.GameMan.ReSet();
                    }
            else if (command == Command.PartTeamInfo)
            {
                        // Ignored while the match start count-up is running. The index must fall
                        // inside TeamDefinitions, so a sender's "not found" value, equal to the
                        // count, is dropped.
                        if (FirstLocalGamer && Game.MenuMan.GameStartCountUpCounter <=0)
                        {
                            bool Home = msgNetRec.Reader.ReadBoolean();
                            if (Home)
                                Game.GameMan.HomeTeamKit = msgNetRec.Reader.ReadByte();
                            else
                                Game.GameMan.AwayTeamKit = msgNetRec.Reader.ReadByte();

                            int ind = msgNetRec.Reader.ReadInt32();
                            if (ind < Game.GameMan.TeamDefinitions.Count && ind >= 0)//should be valid range but...
                            {
                                if (Home)
                                {
                                    Game.GameMan.HomeTeam.TeamDefinition = NetHomeTeamDef = Game.GameMan.TeamDefinitions[ind];
                                }
                                else
                                {
                                    Game.GameMan.AwayTeam.TeamDefinition = NetAwayTeamDef = Game.GameMan.TeamDefinitions[ind];
                                }
                            }
                        }
                    }
                    else if (command == Command.TeamChoiceUpdate)
            {
                        // Takes team choices from other machines only, once per machine. The
                        // sender's AllGamers position picks the controller slot to update.
                        if (!networkGamer.IsLocal && FirstLocalGamer)
                        {
                            int index = GetIndexFromNetworkGamer(networkGamer);
                            if (index != -1)
                            {

                                sbyte team = msgNetRec.Reader.ReadSByte();

                                Game.GameMan.Controllers[index].Team = team;
                                for (int equipindex = 0; equipindex < Team.Stats.MaxNumEquipmentBits; equipindex++)
                                {
                                    Game.GameMan.Controllers[index].LifeStats.EquipmentOwned[equipindex] = msgNetRec.Reader.ReadBoolean();
                                }
                            }
                        }
                    }
                    else if (command == Command.FinalGameStatsUpdate)
                        {
                            // Clients take the host's final stats once per machine, reading them
                            // in the exact order SendFinalStats writes them, and then save.
                            if (!networkGamer.IsLocal)
                            {
                                if (FirstLocalGamer && !IAmServer)
                                {
                                    // Number of controller blocks that follow, one per gamer in
                                    // the host's session when it sent the message.
                                    byte max = msgNetRec.Reader.ReadByte();

                                    Game.GameMan.HomeTeam.TeamStats.NumPassesAttempted = msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.HomeTeam.TeamStats.NumPassesCompleted = msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.HomeTeam.TeamStats.NumShots = msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.HomeTeam.TeamStats.NumShotsOnTarget = msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.HomeTeam.TeamStats.NumGroundBallsPickedUp = msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.HomeTeam.TeamStats.NumForcedTurnovers = msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.HomeTeam.TeamStats.NumFaceOffsWon =  msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.HomeTeam.TeamStats.NumFaceOffsLost =  msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.HomeTeam.TeamStats.TimeOfPossesion = msgNetRec.Reader.ReadDouble();
                                    Game.GameMan.HomeTeam.TeamStats.NumGoalsScored =  msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.HomeTeam.TeamStats.Assists = msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.HomeTeam.TeamStats.NumSaves =  msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.HomeTeam.TeamStats.NumWins =  msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.HomeTeam.TeamStats.NumLosses =  msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.HomeTeam.TeamStats.NumTies =  msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.HomeTeam.TeamStats.Money =  msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.HomeTeam.TeamStats.CareerEarnings =  msgNetRec.Reader.ReadInt32();
                   
                                    Game.GameMan.AwayTeam.TeamStats.NumPassesAttempted = msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.AwayTeam.TeamStats.NumPassesCompleted = msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.AwayTeam.TeamStats.NumShots = msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.AwayTeam.TeamStats.NumShotsOnTarget =  msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.AwayTeam.TeamStats.NumGroundBallsPickedUp =  msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.AwayTeam.TeamStats.NumForcedTurnovers = msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.AwayTeam.TeamStats.NumFaceOffsWon =  msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.AwayTeam.TeamStats.NumFaceOffsLost =  msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.AwayTeam.TeamStats.TimeOfPossesion =  msgNetRec.Reader.ReadDouble();
                                    Game.GameMan.AwayTeam.TeamStats.NumGoalsScored =  msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.AwayTeam.TeamStats.Assists =  msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.AwayTeam.TeamStats.NumSaves =  msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.AwayTeam.TeamStats.NumWins =  msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.AwayTeam.TeamStats.NumLosses =  msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.AwayTeam.TeamStats.NumTies = msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.AwayTeam.TeamStats.Money =  msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.AwayTeam.TeamStats.CareerEarnings =  msgNetRec.Reader.ReadInt32();

                                    foreach (Player P in Game.GameMan.HomeTeam.mSquad)
                                    {
                                          P.Stats.NumAssists =  msgNetRec.Reader.ReadInt32();
                                          P.Stats.NumGoals =  msgNetRec.Reader.ReadInt32();
                                          P.Stats.NumSaves =  msgNetRec.Reader.ReadInt32();
                                    }
                                    foreach (Player P in Game.GameMan.AwayTeam.mSquad)
                                    {
                                          P.Stats.NumAssists =  msgNetRec.Reader.ReadInt32();
                                          P.Stats.NumGoals =  msgNetRec.Reader.ReadInt32();
                                          P.Stats.NumSaves = msgNetRec.Reader.ReadInt32();
                                    }
                                    for (int equipindex = 0; equipindex < max; equipindex++)
                                    {
                                        int controllerindex = equipindex;
                                        Game.GameMan.Controllers[controllerindex].ContStats.NumPassesAttempted = msgNetRec.Reader.ReadInt32();
                                        Game.GameMan.Controllers[controllerindex].ContStats.NumPassesCompleted = msgNetRec.Reader.ReadInt32();
                                        Game.GameMan.Controllers[controllerindex].ContStats.NumShots = msgNetRec.Reader.ReadInt32();
                                        Game.GameMan.Controllers[controllerindex].ContStats.NumShotsOnTarget = msgNetRec.Reader.ReadInt32();
                                        Game.GameMan.Controllers[controllerindex].ContStats.NumGroundBallsPickedUp = msgNetRec.Reader.ReadInt32();
                                        Game.GameMan.Controllers[controllerindex].ContStats.NumForcedTurnovers =  msgNetRec.Reader.ReadInt32();
                                        Game.GameMan.Controllers[controllerindex].ContStats.NumFaceOffsWon =  msgNetRec.Reader.ReadInt32();
                                        Game.GameMan.Controllers[controllerindex].ContStats.NumFaceOffsLost =  msgNetRec.Reader.ReadInt32();
                                        Game.GameMan.Controllers[controllerindex].ContStats.TimeOfPossesion =  msgNetRec.Reader.ReadDouble();
                                        Game.GameMan.Controllers[controllerindex].ContStats.NumGoalsScored =  msgNetRec.Reader.ReadInt32();
                                        Game.GameMan.Controllers[controllerindex].ContStats.Assists =  msgNetRec.Reader.ReadInt32();
                                        Game.GameMan.Controllers[controllerindex].ContStats.NumSaves =  msgNetRec.Reader.ReadInt32();
                                        Game.GameMan.Controllers[controllerindex].ContStats.NumWins =  msgNetRec.Reader.ReadInt32();
                                        Game.GameMan.Controllers[controllerindex].ContStats.NumLosses =  msgNetRec.Reader.ReadInt32();
                                        Game.GameMan.Controllers[controllerindex].ContStats.NumTies =  msgNetRec.Reader.ReadInt32();
                                        Game.GameMan.Controllers[controllerindex].ContStats.Money =  msgNetRec.Reader.ReadInt32();
                                        Game.GameMan.Controllers[controllerindex].ContStats.CareerEarnings =  msgNetRec.Reader.ReadInt32();

                                        for (int j = 0; j < Team.Stats.MaxNumEquipmentBits; j++)
                                        {
                                            Game.GameMan.Controllers[controllerindex].ContStats.EquipmentOwned[j]=msgNetRec.Reader.ReadBoolean();
                                        }
                                    }
                                    Game.GameMan.SaveStats();
                                }
                            }
                        }
                    else if (command == Command.StatUpdate)
                        {
                            // Stores another machine's lifetime stats in the slot for that
                            // machine's AllGamers position. It then applies the equipment upgrades
                            // to the team that slot is on.
                            if (!networkGamer.IsLocal && FirstLocalGamer)
                            {
                                int controllerindex = GetIndexFromNetworkGamer(networkGamer);
                                if (controllerindex != -1)
                                {
                                    Game.GameMan.Controllers[controllerindex].LifeStats.NumPassesAttempted = msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.Controllers[controllerindex].LifeStats.NumPassesCompleted = msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.Controllers[controllerindex].LifeStats.NumShots = msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.Controllers[controllerindex].LifeStats.NumShotsOnTarget = msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.Controllers[controllerindex].LifeStats.NumGroundBallsPickedUp = msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.Controllers[controllerindex].LifeStats.NumForcedTurnovers = msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.Controllers[controllerindex].LifeStats.NumFaceOffsWon = msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.Controllers[controllerindex].LifeStats.NumFaceOffsLost = msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.Controllers[controllerindex].LifeStats.TimeOfPossesion = msgNetRec.Reader.ReadDouble();
                                    Game.GameMan.Controllers[controllerindex].LifeStats.NumGoalsScored = msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.Controllers[controllerindex].LifeStats.Assists = msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.Controllers[controllerindex].LifeStats.NumSaves = msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.Controllers[controllerindex].LifeStats.NumWins = msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.Controllers[controllerindex].LifeStats.NumLosses = msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.Controllers[controllerindex].LifeStats.NumTies = msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.Controllers[controllerindex].LifeStats.Money = msgNetRec.Reader.ReadInt32();
                                    Game.GameMan.Controllers[controllerindex].LifeStats.CareerEarnings = msgNetRec.Reader.ReadInt32();

                                    for (int j = 0; j < Team.Stats.MaxNumEquipmentBits; j++)
                                    {
                                       Game.GameMan.Controllers[controllerindex].LifeStats.EquipmentOwned[j] = msgNetRec.Reader.ReadBoolean();
                                    }
                                    if (Game.GameMan.Controllers[controllerindex].Team == 0)
                                        Game.GameMan.HomeTeam.OurUpgrades.Upgrade(Game.GameMan.Controllers[controllerindex].LifeStats);
                                    else if (Game.GameMan.Controllers[controllerindex].Team == 1)
                                        Game.GameMan.AwayTeam.OurUpgrades.Upgrade(Game.GameMan.Controllers[controllerindex].LifeStats);

                                }
                            }
                        }
                    else if (command == Command.ClientState && Game.GameMan.GameActive && NetSession.IsHost && ReadyForGameUpdate())
                    {
                        //we should only be recieving status from networkplayers, not from ai players
                        int ID = 0;
                        // The sender's slot is found by gamertag in AllGamers and defaults to slot
                        // 0.
                        int i2 = 0;
                        foreach (NetworkGamer ng in NetSession.AllGamers)
                        {
                            if (ng.Gamertag == networkGamer.Gamertag)
                                ID=i2;
                            i2++;
                        }                    
                        NetGetControlledPlayer(ID);
                            // The throw and move vectors come as packed HalfVector2s and the
                            // buttons as 16 bits, in the order SendClientStatePacket writes them.
                            hf.PackedValue = msgNetRec.Reader.ReadUInt32();
                            Game.GameMan.Controllers[ID].PadState.ThrowVec.X = hf.ToVector2().X;
                            Game.GameMan.Controllers[ID].PadState.ThrowVec.Y = hf.ToVector2().Y;                        
                            hf.PackedValue = msgNetRec.Reader.ReadUInt32();
                            Game.GameMan.Controllers[ID].PadState.MoveVec.X = hf.ToVector2().X;
                            Game.GameMan.Controllers[ID].PadState.MoveVec.Y = hf.ToVector2().Y;

                            
                            Game.GameMan.Controllers[ID].PadState.ButState = msgNetRec.Reader.ReadUInt16();                        
                       
                    }                    
                }
                // After the first local gamer's queue has been drained, repeat copies of one-shot
                // commands are ignored.
                FirstLocalGamer = false;
                //re update the network session in case any packets are stuck

                UpdateNetSession();
            }
            // Leaves the shared reader at the start for the next frame.
            msgNetRec.Reader.BaseStream.Seek(0, SeekOrigin.Begin);
            // A held ball is updated once after all packets, and its simulated state is synced to
            // the result.
            if (UpdateBall)
            {
                Game.GameMan.MatchBall.Update();
                Game.GameMan.MatchBall.SimState.Pos = Game.GameMan.MatchBall.mPos;
                Game.GameMan.MatchBall.SimState.Vel = Game.GameMan.MatchBall.mVel;
            }
        }
     
        #endregion
        #region Local Variables

        /// <summary>
        /// Average over a fixed window of the last N values, where N is given to the constructor.
        /// The sum is kept incrementally and rebuilt from the stored samples at each wrap, which
        /// clears accumulated rounding. Until the window fills, the average divides by the number
        /// of values added so far.
        /// </summary>
        class RollingAverage
        {

            float[] sampleValues;
            /// <summary>
            /// Number of values added so far, capped at the window size.
            /// </summary>
            int sampleCount;
            float valueSum;
            int currentPosition;
            public RollingAverage(int sampleCount)
            {
                sampleValues = new float[sampleCount];
            }

            /// <summary>
            /// Replaces the value at the current position. In a 3-slot window holding 1, 2 and 3
            /// with the position at 0, adding 7 gives a sum of 6 - 1 + 7 = 12 and an average of 4.
            /// </summary>
            public void AddValue(float newValue)
            {
                // Keep a running total of the values in all samples.
                valueSum -= sampleValues[currentPosition];
                valueSum += newValue;

                // Add this new value into the current sample.
                sampleValues[currentPosition] = newValue;

                // Move to the next sample, wrapping around at the end.
                currentPosition++;

                if (currentPosition > sampleCount)
                {
                    sampleCount = currentPosition;
                }

                if (currentPosition >= sampleValues.Length)
                {
                    currentPosition = 0;
                    valueSum = 0;
                    foreach (float f in sampleValues)
                    {
                        valueSum += f;
                    }
                }
            }

            /// <summary>
            /// Returns 0 when empty. After the first AddValue the average equals that value, so the
            /// first accepted state packet adds no deviation to latency.
            /// </summary>
            public float AverageValue
            {
                get
                {
                    if (sampleCount == 0)
                        return 0;

                    return valueSum / sampleCount;
                }
            }
        }
        #endregion
        #endregion
    }
}
