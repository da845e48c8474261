/*
 * Runs one side of a lacrosse match. ReSet builds the squad, the field list and the bench from a
 * TeamDef, places every player and splits players into rotating offensive, defensive and goalie
 * lines. Update then drives the side each frame: substitutions, possession-timing penalties,
 * choosing the player nearest the ball, moving human controllers between players, and several
 * target-setting passes run in a fixed order, where later passes overwrite earlier targets.
 * Geometry is mostly worked out as if the team shoots up the pitch, then mirrored through
 * WorldDims when it does not. Match state comes from Game.GameMan and the opponent from
 * mOpposition, which ReSet sets.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using JelloPhysics;

#endregion

namespace Lacrosse
{
    /// <summary>
    /// Home and away instances differ only through mHome. Controller Team values 0 and 1 map to
    /// them, and mShootingUp, chosen in ReSet, decides which end each side attacks.
    /// </summary>
    public class Team
    {
        /// <summary>
        /// The field initialisers allocate the three line arrays with null slots, so each slot gets
        /// its list here. CreateLines later only clears and refills these lists, so they must
        /// already exist when it runs.
        /// </summary>
        public Team()
        {
            for (int i = 0; i < NumLines; i++)
            {
                mOLines[i] = new List<Player>();
                mDLines[i] = new List<Player>();
            }

            for (int i = 0; i < NumGLines; i++)
            {
                mGLines[i] = new List<Player>();
            }
        }

        /// <summary>
        /// Per-team equipment state indexed by equipment type. UpgradeLevel is the highest star
        /// count allowed for each type, and UsedEquipment is the item chosen for that type, or null
        /// when none has been picked.
        /// </summary>
        public class Upgrades
        {
            public int[] UpgradeLevel = new int[(int)Equipment.EquipmentType.eNumEquipmentTypes];
            public Equipment.EquipmentInfo[] UsedEquipment = new Equipment.EquipmentInfo[(int)Equipment.EquipmentType.eNumEquipmentTypes];

            /// <summary>
            /// Empties the chosen item for every type but keeps UpgradeLevel.
            /// SetUpgradesFromControllers follows it with SetAllTo and a refill, so levels and
            /// items agree again.
            /// </summary>
            public void ClearUsed()
            {
                for (int i = 0; i < (int)Equipment.EquipmentType.eNumEquipmentTypes; i++)
                {
                    UsedEquipment[i] = null;
                }
            }

            /// <summary>
            /// Sets the same level for every type. It does not touch UsedEquipment, so the items
            /// chosen before stay until something replaces them.
            /// </summary>
            public void SetAllTo(int Level)
            {
                for (int i = 0; i < (int)Equipment.EquipmentType.eNumEquipmentTypes; i++)
                {
                    UpgradeLevel[i] = Level;
                }
            }

            /// <summary>
            /// Raises each type to the best item the given Stats owns, scanning every equipment
            /// index in order. An owned item replaces the current choice only when its stars exceed
            /// the type's current level, so of two equal-star items the earlier one stays. Example:
            /// level 1, owned items of 3 and then 2 stars give level 3 with the 3-star item, and
            /// the 2-star item is then skipped.
            /// </summary>
            public void Upgrade(Stats Stats)
            {
                for (int i = 0; i < Game.GameMan.mEquipment.NumUpgrades(); i++)
                {
                    if (Stats.EquipmentOwned[i])
                    {
                        Equipment.EquipmentInfo ei = Game.GameMan.mEquipment.GetEquip(i);
                        if (UpgradeLevel[(int)ei.Type] < ei.Stars)
                        {
                            UsedEquipment[(int)ei.Type] = ei;
                            UpgradeLevel[(int)ei.Type] = ei.Stars;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The other team, assigned in ReSet from GameMan's home or away team. Its goal, players
        /// and possession checks feed the positioning and marking code.
        /// </summary>
        public Team mOpposition;
        /// <summary>
        /// Index of the line currently chosen for each group. The Swap methods keep it in
        /// 0..NumLines-1, or 0..NumGLines-1 for goalies.
        /// </summary>
        public int CurOLine;
        public int CurDLine;
        public int CurGLine;
        /// <summary>
        /// Each array slot is one line. CreateLines puts three players in every offensive line, two
        /// in every defensive line and one in each goalie line.
        /// </summary>
        public List<Player>[] mOLines = new List<Player>[NumLines];
        public List<Player>[] mDLines = new List<Player>[NumLines];
        public List<Player>[] mGLines = new List<Player>[NumGLines];

        /// <summary>
        /// Reseeded by SetNumAIPasses on pickups, goals and interceptions, and decremented by
        /// DoTopLevelAI each time this side completes a pass.
        /// </summary>
        public int NumAIPassesRequiredBeforeGoal = 6;

        public int TeamScore = 0;
        public string TeamScoreString;
        public List<GameManager.GoalInfo> Scorers = new List<GameManager.GoalInfo>(15);
        public int NumPassesInARowCompleted = 0;
        /// <summary>
        /// Reset to -1 in ReSet, the same value used for "no controller" elsewhere in this class.
        /// </summary>
        public int mSaveControllerIndex = -1;

        /// <summary>
        /// Seconds since the ball was last in the BallNearX zone while we had it. Update adds the
        /// frame time each in-play frame, zeroes it inside that zone and sets it back to 100 when
        /// we lose the ball.
        /// </summary>
        public float TimeSinceAtX = 100.0f;

        public bool mHasLongStickManOn;

        /// <summary>
        /// BallInAreaTimer counts seconds our holder spends within 3 units of our own goal.
        /// BallOutOfHalfTimer counts seconds our possession stays in our own half. Update calls
        /// TimingPenalty once they pass 4 and 20 seconds.
        /// </summary>
        double BallInAreaTimer;
        double BallOutOfHalfTimer;


        //internal data for updating.
        public bool NeedsShirtRenderUpdate;
        /// <summary>
        /// Set by UpdateFromDef when a redraw of shirts is asked for, instead of rendering straight
        /// away.
        /// </summary>
        public bool NeedsFullShirtRenderUpdate;

        //AI Mods
        public bool DoubleTeamCalled;

        /// <summary>
        /// Becomes true once the ball reaches the opponent's half during our possession; only then
        /// does the ten-second out-of-attack-area rule in Update apply. It is cleared when we lose
        /// the ball or play stops.
        /// </summary>
        public bool HasBeenInOppositionsHalfDuringThisPossesion;

        /// <summary>
        /// Seconds the ball has spent outside BallInAttackArea since we reached the opponent's
        /// half; zeroed on re-entry, on losing the ball and outside play.
        /// </summary>
        public double BallOutOfAttackBoxTime;

        /// <summary>
        /// Controller index that drives the next set piece, or -1 when this side has no human
        /// players.
        /// </summary>
        public int SetPieceController = -1;
        /// <summary>
        /// DoTopLevelAI clamps mDefRad into [mMinDefRad, mMaxDefRad] after every event.
        /// UpdateMan2ManDefending uses it as the distance from our goal beyond which a marked
        /// attacker is met rather than followed.
        /// </summary>
        public float mMaxDefRad = 35.0f;
        public float mMinDefRad = 15.0f;

        /// <summary>
        /// DoTopLevelAI clamps mOffRad into [mMinOffRad, mMaxOffRad]. OffOffSetFrac maps it to
        /// 0..1, and DefaultUpdatePos uses that to push attackers away from or toward the opponent
        /// goal.
        /// </summary>
        public float mMaxOffRad = 1.0f;
        public float mMinOffRad = 0.1f;

        /// <summary>
        /// Starting values, restored by ReSet.
        /// </summary>
        public float mDefRad = 20.0f;
        public float mOffRad = 0.5f;

        /// <summary>
        /// Counts of this side's players in its back and forward halves, recounted each frame by
        /// UpdateTargetPosns. DefaultUpdatePos has locals with the same names that shadow these
        /// fields.
        /// </summary>
        public int NumBack;
        public int NumUp;

        /// <summary>
        /// Centre of our own goal, at the low-Y end when shooting up and the high-Y end otherwise.
        /// mJustOutsideOurBoxPos lies 18.288 units from it toward midfield. Both are set in ReSet.
        /// </summary>
        public Vector3 mOurGoal = new Vector3();
        public Vector3 mJustOutsideOurBoxPos = new Vector3();

        public Upgrades OurUpgrades = new Upgrades();

        public Stats TeamStats = new Stats();

        private static int NumLines = 5;

        /// <summary>
        /// Two goalie lines, one keeper each.
        /// </summary>
        private static int NumGLines = 2;

        public Formation mFormation;

        public Vector3 ShotTargetPos = new Vector3();

        public Vector3 PassTargetPos = new Vector3();

        /// <summary>
        /// The home side pairs with controller Team 0 and the away side with Team 1 in every
        /// controller lookup here.
        /// </summary>
        public bool mHome;
        /// <summary>
        /// True when this side attacks toward high Y. Line-up spots are stored for that direction
        /// and mirrored when it is false.
        /// </summary>
        public bool mShootingUp;
        /// <summary>
        /// Number of controllers on this side, recounted by SetNumHumanPlayers. Zero means an
        /// all-AI side, which enables the top-level AI and equipment presets.
        /// </summary>
        public int NumHumanPlayers;
        public TeamDef TeamDefinition;
        /// <summary>
        /// Every Player object ReSet creates for this team. mPlayers (on the field) and mBench hold
        /// members of this list; the capacities given are only initial sizes.
        /// </summary>
        public List<Player> mSquad = new List<Player>(22);

        /// <summary>
        /// Dimensions of the textures UpdateShirtTex creates and of its pixel staging arrays.
        /// </summary>
        public static int ShirtTexDim = 256;
        public static int NameTexWidth = 512;
        public static int NameTexHeight = 64;

        public List<Player> mPlayers = new List<Player>(11);
        public List<Player> mBench = new List<Player>(15);
        public List<Player> mSinners = new List<Player>(3);
        /// <summary>
        /// Player chosen by CalcPlayerDists to go for the ball. UpdateAIBallReaction steers it, and
        /// the runner and middie helpers skip it.
        /// </summary>
        public Player NearestPlayer;
        /// <summary>
        /// Taker of the current set piece, picked by ChooseSetPieceTaker or, at face-offs, by
        /// UpdateTargetPosns.
        /// </summary>
        public Player SetPieceTaker;

        /// <summary>
        /// Zeroed in ReSet.
        /// </summary>
        public int UsingMouse;
        public int UsingKeyboard;

        /// <summary>
        /// Update clears CurrPassTarget whenever this side does not hold the ball. DefaultUpdatePos
        /// draws the pass target toward the holder, and CheckForPlayerChange may hand it a
        /// controller.
        /// </summary>
        public Player LastPassTarget;
        public Player CurrPassTarget;

        /// <summary>
        /// Pending substitutions as parallel lists: entry i of mPlayersToComeOn replaces entry i of
        /// mPlayersToTakeOff, so both lists must be added to and removed from together.
        /// </summary>
        public List<Player> mPlayersToTakeOff = new List<Player>();
        public List<Player> mPlayersToComeOn = new List<Player>();

        /// <summary>
        /// Scratch lists refilled by the offensive and man-to-man passes each frame instead of
        /// allocating new ones. Their contents only hold during one call.
        /// </summary>
        private List<Player> ToMark = new List<Player>();
        private List<Player> Markers = new List<Player>();
        private List<Player> Attackers = new List<Player>();
        private List<Vector3> PositionList = new List<Vector3>();

        /// <summary>
        /// Static, so the count is shared by every Team instance and survives ReSet.
        /// </summary>
        private static int LineChangeCount = 0;


        /// <summary>
        /// Keeps the parallel substitution lists consistent before MakeAnySubstitutes uses them.
        /// The first pass drops any pair where a player is both coming on and going off. The later
        /// passes remove entries when a player appears twice on the same list. After a removal the
        /// outer index steps back and the inner loop ends, so the scan resumes at the same position
        /// against the shortened lists.
        /// </summary>
        public void SanityCheckSubs()
        {
            for (int C = 0; C < mPlayersToComeOn.Count; C++)
            {
                for (int T = 0; T < mPlayersToTakeOff.Count; T++)
                {
                    // List.Remove deletes the first matching element, so both lists lose one entry
                    // for this player.
                    if (mPlayersToComeOn[C] == mPlayersToTakeOff[T])
                    {
                        mPlayersToComeOn.Remove(mPlayersToComeOn[C]);
                        mPlayersToTakeOff.Remove(mPlayersToTakeOff[T]);
                        C--;
                        T = mPlayersToTakeOff.Count;
                    }
                }
            }

            for (int C = 0; C < mPlayersToComeOn.Count; C++)
            {
                for (int S = 0; S < mPlayersToComeOn.Count; S++)
                {
                    if (C != S)
                    {
                        if (mPlayersToComeOn[C] == mPlayersToComeOn[S])
                        {
                            mPlayersToComeOn.Remove(mPlayersToComeOn[S]);
                            mPlayersToTakeOff.Remove(mPlayersToTakeOff[S]);
                            C--;
                            S = mPlayersToComeOn.Count;
                        }
                    }
                }
            }


            for (int T = 0; T < mPlayersToTakeOff.Count; T++)
            {
                for (int S = 0; S < mPlayersToTakeOff.Count; S++)
                {
                    if (T != S)
                    {
                        if (mPlayersToTakeOff[T] == mPlayersToTakeOff[S])
                        {
                            mPlayersToComeOn.Remove(mPlayersToComeOn[S]);
                            mPlayersToTakeOff.Remove(mPlayersToTakeOff[S]);
                            T--;
                            S = mPlayersToComeOn.Count;
                        }
                    }
                }
            }
        }





        /// <summary>
        /// Picks this side's equipment. An all-AI side gets a flat level set by difficulty and the
        /// best item at or below that level for each type. A human side starts every type at level
        /// 1, then each controller on the side raises types through its LifeStats. That gives the
        /// side the best item any of its players owns.
        /// </summary>
        public void SetUpgradesFromControllers()
        {
            SetNumHumanPlayers(false);

            if (NumHumanPlayers == 0)
            {
                OurUpgrades.ClearUsed();

                if (Game.GameMan.DifficultyLevel == Settings.Difficulty.eEasy)
                {
                    OurUpgrades.SetAllTo(2);
                    OurUpgrades.UpgradeLevel[(int)Equipment.EquipmentType.eShoes] = 3;
                }
                else
                {
                    OurUpgrades.SetAllTo(5);
                }

                // ClearUsed left every type empty, so items are filled in from the levels just
                // set.
                SetEquipmentOwnedFromUpgrades();
            }
            else
            {
                int team = 0;

                OurUpgrades.ClearUsed();

                OurUpgrades.SetAllTo(1);

                // The base items at level 1 are filled in first; Upgrade then only swaps in owned
                // items with more stars.
                SetEquipmentOwnedFromUpgrades();

                // Controllers carry Team 0 for home and 1 for away.
                if (!mHome)
                {
                    team = 1;
                }

                for (int i = 0; i < Game.GameMan.Controllers.Length; i++)
                {
                    if (Game.GameMan.Controllers[i].Team == team)
                    {
                        OurUpgrades.Upgrade(Game.GameMan.Controllers[i].LifeStats);
                    }
                }
            }
        }

        /// <summary>
        /// For every item whose stars fit within its type's level, keeps the highest-star item for
        /// that type. Example: level 3 with items of 1, 3 and 4 stars leaves the 3-star item,
        /// because the 4-star one exceeds the level. Only UsedEquipment is written.
        /// </summary>
        private void SetEquipmentOwnedFromUpgrades()
        {
            for (int i = 0; i < Game.GameMan.mEquipment.NumUpgrades(); i++)
            {
                Equipment.EquipmentInfo ei = Game.GameMan.mEquipment.GetEquip(i);
                if (OurUpgrades.UpgradeLevel[(int)ei.Type] >= ei.Stars)
                {
                    if (OurUpgrades.UsedEquipment[(int)ei.Type] == null || OurUpgrades.UsedEquipment[(int)ei.Type].Stars < ei.Stars)
                    {
                        OurUpgrades.UsedEquipment[(int)ei.Type] = ei;
                    }
                }
            }
        }

        /// <summary>
        /// Empties mSinners and zeroes the timer of each on-field player; bench players keep
        /// theirs. ReSet calls it before rebuilding the lists, so there it acts on the previous
        /// field players.
        /// </summary>
        private void ClearSinBin()
        {
            mSinners.Clear();
            foreach (Player P in mPlayers)
            {
                P.mSinBinTimer = 0.0;
            }
        }

        /// <summary>
        /// TeamScoreString only changes here, so it lags TeamScore until this runs.
        /// </summary>
        public void UpdateScoreStrings()
        {
            TeamScoreString = TeamScore.ToString();
        }

        /// <summary>
        /// Picks the player whose line-up spot, mirrored into world orientation, is closest to the
        /// set-piece position, skipping players waiting to be subbed on. If no one comes within the
        /// 100000 squared-unit start value, the previous taker is kept. HasEstablished is cleared
        /// so that SetSetPieceTakersTargetPosn first walks the taker to a point behind the ball.
        /// </summary>
        private void ChooseSetPieceTaker()
        {
            Vector3 Posn3;
            Posn3 = new Vector3();

            float BestLength = 100000.0f;
            Player BestPlyr = SetPieceTaker;

            foreach (Player P in mPlayers)
            {
                if (P.mState != Player.PlayerState.eSubWaitingForPlayer)
                {
                    Posn3.Z = 0.0f;
                    Posn3.X = P.mLineUpPos.X;
                    Posn3.Y = P.mLineUpPos.Y;

                    // Line-up spots are stored for a team shooting up; subtracting from WorldDims
                    // moves them to the other end.
                    if (!mShootingUp)
                    {
                        Posn3.Y = Game.PitchRend.WorldDims.Y - Posn3.Y;
                        Posn3.X = Game.PitchRend.WorldDims.X - Posn3.X;
                    }   

                    Vector3 tmpPos = Posn3 - Game.GameMan.mSetPiecePosn;

                    // Scaling the offset by 4 multiplies its squared length by 16, so the keeper
                    // is picked only when every other player is at least four times farther away.
                    if (P.mRole == Formation.ePlayerRoles.GoalKeeper)
                    {
                        tmpPos *= 4.0f;
                    }

                    if (tmpPos.LengthSquared() < BestLength)
                    {
                        BestLength = tmpPos.LengthSquared();
                        BestPlyr = P;
                    }
                }
            }
            SetPieceTaker = BestPlyr;
            SetPieceTaker.HasEstablished = false;
        }

        /// <summary>
        /// Chooses the taker, then decides which human controller drives him. If the taker already
        /// has a controller, that controller keeps him. Otherwise rnd picks the rnd-th controller
        /// of this side in Controllers order, frees that controller from its player and hands it
        /// the taker. An all-AI side sets SetPieceController to -1.
        /// </summary>
        public void ChooseNewSetPieceController()
        {
            ChooseSetPieceTaker();

            if (NumHumanPlayers > 0)
            {
                // rnd falls in 0..NumHumanPlayers-1. Example: two humans and a draw of 0.7 give
                // (int)1.4 = 1, the second controller on this side.
                int rnd = (int)((float)Game.GameMan.SetPieceRand.NextDouble() * NumHumanPlayers);

                if (SetPieceTaker.mPlayerControlled != -1)
                {
                    SetPieceController = SetPieceTaker.mPlayerControlled;
                    return;
                }

                int Team = 0;
                if (!mHome)
                {
                    Team = 1;
                }

                // Shortcut for controller 0; when it belongs to this side, the loop below would
                // also pick it for rnd 0, since it is counted first.
                if (rnd == 0 && Game.GameMan.Controllers[0].Team == Team)
                {
                    // A controller drives one player at a time, so its previous player is released
                    // before the taker is assigned to it.
                    foreach (Player P in mPlayers)
                    {
                        if (P.mPlayerControlled == 0)
                        {
                            P.mPlayerControlled = -1;
                        }
                    }
                    
                    SetPieceTaker.mPlayerControlled = 0;
                    SetPieceController = 0;
                    return;
                }


                // Counts down rnd over this side's controllers only; the one reached at zero gets
                // the set piece.
                for (int i = 0; i < Game.GameMan.Controllers.Length; i++)
                {
                    if (Game.GameMan.Controllers[i].Team == Team)
                    {
                        if (rnd == 0)
                        {
                            SetPieceController = i;
                            foreach (Player P in mPlayers)
                            {
                                if (P.mPlayerControlled == i)
                                {
                                    P.mPlayerControlled = -1;
                                }
                            }
                            
                            SetPieceTaker.mPlayerControlled = i;

                            return;
                        }
                        else
                        {
                            rnd--;
                        }
                    }
                }

                // Reached only when this side has fewer entries in Controllers than
                // NumHumanPlayers counts.
                throw new InvalidOperationException("Failed to find controller for set piece");
            }
            else
            {
                SetPieceController = -1;
            }


        }

        /// <summary>
        /// Draws the player's name in capitals and his squad number onto the shared shirt render
        /// target, then copies the result into a new texture kept on the player. It then draws the
        /// plain name centred on the 512x64 name target and copies it the same way. Setting the
        /// render target back to null before GetTexture resolves the target, so the copy holds what
        /// was just drawn.
        /// </summary>
        public void UpdateShirtTex(Player P)
        {
            //Set up the render Targets to be drawn on
            SpriteBatch sb = Game.OSDRend.FontSpriteBatch;

            Color NumberCol = Color.White;

            // While the strip editor is open, the number colour comes from the strip being edited
            // rather than from the player's own strip.
            if (PlayerRenderer.IsInEditing())
            {
                NumberCol = Game.MenuMan.EditStrip.NumberColor;
            }
            else
            {
                NumberCol = P.S.NumberColor;
            }

            // Staging arrays for the pixel copies; GetData fills them from the render targets and
            // SetData writes them into the new textures.
            Color[] ShirtTex = new Color[ShirtTexDim*ShirtTexDim];
            Color[] NameTex = new Color[NameTexWidth*NameTexHeight];
            int Num = P.Info.mSquadNo;

            Game.graphics.GraphicsDevice.SetRenderTarget(0, Game.PlayerRend.mShirtRend);
            Game.graphics.GraphicsDevice.Clear(new Color(0, 0, 0, 0));
            
            
            //Render the name to the shirt texture
            Vector2 Pos;
            Pos = new Vector2();
            Vector2 NumPos;
            NumPos = new Vector2();
            sb.Begin();

            float NameScale = 0.8f;
            float NumScale = 0.5f;

            // Measured at base size; GetSafeString is passed the same font, and the same string is
            // drawn below.
            Pos = Game.PlayerRend.StreetCredSml.MeasureString( Game.MenuMan.GetSafeString( Game.PlayerRend.StreetCredSml, P.Info.mName.ToUpper() ) );


            // Names wider than 80 at base size are scaled so the drawn width is 80 x 0.8 = 64.
            // Example: a width of 160 gives NameScale 0.8 x 80 / 160 = 0.4.
            if (Pos.X > 80.0f)
            {
                NameScale = NameScale * 80.0f / Pos.X;
            }


            // Centres the name on x = 126 by subtracting half its scaled width; with width 160 and
            // scale 0.4 it starts at 126 - 32 = 94. Both strings are drawn flipped on both axes,
            // which turns them half round in the texture.
            Pos.X = 126.0f - Pos.X * 0.5f * NameScale;
            Pos.Y = 83.0f;

            sb.DrawString(Game.PlayerRend.StreetCredSml, Game.MenuMan.GetSafeString( Game.PlayerRend.StreetCredSml, P.Info.mName.ToUpper() ), Pos, NumberCol,
            0.0f, Vector2.Zero, NameScale, SpriteEffects.FlipHorizontally|SpriteEffects.FlipVertically, 0.0f);

            // The number uses a different font and a fixed half scale, centred on the same x = 126
            // and placed higher, at y 26.
            NumPos = Game.PlayerRend.StreetCred.MeasureString(P.Info.mSquadNo.ToString());
            Pos.X = 126.0f - NumPos.X * 0.5f * NumScale;
            Pos.Y = 26.0f;
            sb.DrawString(Game.PlayerRend.StreetCred, P.Info.mSquadNo.ToString(), Pos, NumberCol, 0.0f, Vector2.Zero,
                NumScale, SpriteEffects.FlipHorizontally|SpriteEffects.FlipVertically, 0.0f);

            sb.End();
            
            //pull the rendered texture back from the GPU
            Game.graphics.GraphicsDevice.SetRenderTarget(0, null);


            // A separate texture per player is needed because the shirt render target is shared
            // and gets redrawn for the next player.
            P.mShirtNumTex = new Texture2D(Game.graphics.GraphicsDevice, ShirtTexDim, ShirtTexDim, 1,
            TextureUsage.None, Game.graphics.GraphicsDevice.PresentationParameters.BackBufferFormat );
            
            Game.PlayerRend.mShirtRend.GetTexture().GetData<Color>(ShirtTex);
            P.mShirtNumTex.SetData<Color>(ShirtTex);

            
            //Now do the Names
            
            Game.graphics.GraphicsDevice.SetRenderTarget(0, Game.PlayerRend.mNameRend);
            Game.graphics.GraphicsDevice.Clear(new Color(0, 0, 0, 0));

            float ScaleToFitHorizontally = 1.0f;

            sb.Begin();

            // Names wider than the texture are scaled to fit exactly, e.g. a width of 1024 gives
            // scale 0.5. Pos.X is then set to the fitted width so the centring below uses it.
            Pos = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, P.Info.mName));
            if ( Pos.X > NameTexWidth )
            {
                ScaleToFitHorizontally = NameTexWidth / Pos.X;
                Pos.X = NameTexWidth;
            }
            // Centres within the 512x64 texture; a 300x40 name starts at (106, 12).
            Vector2 NameDrawPos = new Vector2(0.0f, 0.0f);
            NameDrawPos.X = (NameTexWidth - Pos.X) * 0.5f;
            NameDrawPos.Y = (NameTexHeight - Pos.Y) * 0.5f;


            sb.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, P.Info.mName), NameDrawPos, Color.White, 
            0.0f, Vector2.Zero, ScaleToFitHorizontally, SpriteEffects.None, 0.0f);

            sb.End();

            //pull the rendered texture back from the GPU
            Game.graphics.GraphicsDevice.SetRenderTarget(0, null);


            P.mNameTex = new Texture2D(Game.graphics.GraphicsDevice, NameTexWidth, NameTexHeight, 1,
            TextureUsage.None, Game.graphics.GraphicsDevice.PresentationParameters.BackBufferFormat);

            Game.PlayerRend.mNameRend.GetTexture().GetData<Color>(NameTex);
            P.mNameTex.SetData<Color>(NameTex);

            Game.graphics.GraphicsDevice.SetRenderTarget(0, null);
        
        }

        /// <summary>
        /// Returns everyone in both pending lists to eNormal and empties the lists, undoing every
        /// CallForSubstitute not yet carried out.
        /// </summary>
        public void CancelPendingSubs()
        {
            foreach (Player P in mPlayersToTakeOff)
            {
                P.mState = Player.PlayerState.eNormal;
            }
            foreach (Player P in mPlayersToComeOn)
            {
                P.mState = Player.PlayerState.eNormal;
            }
            mPlayersToTakeOff.Clear();
            mPlayersToComeOn.Clear();
        }

        /// <summary>
        /// Queues one swap; adding to both lists in one place keeps them parallel. The swap only
        /// happens later, in MakeAnySubstitutes, once ReadyForSubbing holds. The new states mark
        /// both players as busy, so the Swap methods will not pick them again.
        /// </summary>
        public void CallForSubstitute(Player ComingOn, Player GoingOff)
        {
            mPlayersToTakeOff.Add(GoingOff);
            mPlayersToComeOn.Add(ComingOn);
            GoingOff.mState = Player.PlayerState.eSubGoingOff;
            ComingOn.mState = Player.PlayerState.eSubComingOn;
        }

        /// <summary>
        /// Redraws shirt and name textures for the whole squad, bench included, one player at a
        /// time through the shared render targets.
        /// </summary>
        public void RenderShirtTexs()
        {
            //Set up the render Targets to be drawn on
 
            foreach (Player P in mSquad)
            {
                UpdateShirtTex(P);
            }
            
           Game.graphics.GraphicsDevice.SetRenderTarget(0, null);
        }

        /// <summary>
        /// Stores the definition and looks up its formation by name. When RenderShirts is set, it
        /// only flags a full shirt redraw.
        /// </summary>
        public void UpdateFromDef(TeamDef td, bool RenderShirts)
        {
            TeamDefinition = td;
            if (Game.GameMan.IndoorGame)
            {
                mFormation = Game.GameMan.TacticsMan.GetSixASideFormation(td.FormationName);
            }
            else
            {
                mFormation = Game.GameMan.TacticsMan.GetSixASideFormation(td.FormationName);
            }
            if (RenderShirts)
            {
                NeedsFullShirtRenderUpdate = true;
            }
        }

        /// <summary>
        /// Writes the current formation's name back into the definition, so the two stay in step,
        /// and reapplies roles and base positions to the field players.
        /// </summary>
        public void FormationChanged()
        {
            TeamDefinition.FormationName = mFormation.mName;
            SetFromFormation();
        }

        /// <summary>
        /// Only records the side and the definition; home also sets up the pitch's stand
        /// definitions. Players are created later, by ReSet.
        /// </summary>
        public void Init(bool home, TeamDef td)
        {
            mHome = home;
            TeamDefinition = td;
            if (home)
            {
                Game.PitchRend.InitializeStandDefinitions();
            }

        }

        /// <summary>
        /// Each frame with humans, re-decides which player each of this side's controllers drives.
        /// It does nothing on network clients, in shooting training or DodgeFromX, or during
        /// throws. Unless auto switching on defence is on or it is a face-off, it also returns
        /// unless an AI-driven teammate holds the ball.
        /// </summary>
        public void SanityCheckPlayerChange()
        {
            if (Game.GameMan.NetworkGame && !Game.GameMan.GameNet.IAmServer)
            {
                return;
            }
            if (Game.GameMan.GameType == GameManager.eGameTypes.ShootingTraining || Game.GameMan.GameType == GameManager.eGameTypes.DodgeFromX)
            {
                return;
            }

            // Up to five controller indices of this side in Controllers order; -1 marks an unused
            // slot.
            int[] PlayersWanted = new int[5] { -1, -1, -1, -1, -1 };
            int wantit = 0;

            int Team = 0;
            if (!mHome)
            {
                Team = 1;
            }

            if (Game.GameMan.GameState == GameManager.eGameState.AwayThrow || Game.GameMan.GameState == GameManager.eGameState.HomeThrow)
            {
                return;
            }

            // Without auto switching, and outside a face-off, a change is allowed only while we
            // hold the ball and its holder is AI-driven, so a human carrying the ball is never
            // moved off it. The short-circuit means mHeldBy is only read once WeHaveTheBall has
            // confirmed a holder.
            if ((!WeHaveTheBall() || Game.GameMan.MatchBall.mHeldBy.mPlayerControlled != -1) && !Game.GameSettings.AutoPlayerSwitchOnDefence && Game.GameMan.GameState != GameManager.eGameState.FaceOff)
            {
                return;
            }

            for (int i = 0; i < Game.GameMan.Controllers.Length; i++)
            {
                if (Game.GameMan.Controllers[i].Team == Team)
                {
                    PlayersWanted[wantit++] = i;
                }
            }
            // Priority is time to ball, lower wins. The controller's current player is discounted
            // by x0.7 and then -0.6, so it stays unless another player is clearly quicker; e.g.
            // 2.0 becomes 0.8.
            float team_adv = 0.6f;
            float betterness = 0.7f; // adds a disadvange to already controlled player
            int Count = 0;

            for (int i = 0; i < NumHumanPlayers; i++)
            {
                Count = 0;
                Player Want = null;
                Player Bestie = null;
                // The cap is 150 squared. Setting NewPri to BestPri + 1 puts a player above the
                // best found so far, which excludes him.
                float BestPri = 150.0f * 150.0f;
                float NewPri;
                foreach (Player P in mPlayers)
                {
                    NewPri = P.mTimeToBall;
                    if (P.IHaveTheBall() && P.mPlayerControlled == -1)
                    {
                        // An AI teammate holding the ball scores -20, so a controller takes over
                        // the ball carrier.
                        NewPri = -20.0f;
                    }
                    else if (P.mPlayerControlled >= 0)
                    {
                        if (PlayersWanted[i] == P.mPlayerControlled)
                        {
                            NewPri *= betterness;
                            NewPri -= team_adv;
                            // The controller's current player is released here and may be chosen
                            // again below if he still scores best.
                            P.mPlayerControlled = -1;
                            Want = P;
                        }
                        else
                        {
                            NewPri = BestPri+1.0f; // this player is not on my team and i dont want him
                        }
                        Count++;
                    }
                    // Goalkeepers without the ball and sin-binned players are excluded, even if
                    // they were the controller's current player.
                    if ( P.mRole == Formation.ePlayerRoles.GoalKeeper && !P.IHaveTheBall() )
                    {
                        NewPri = BestPri + 1.0f;
                    }
                    if ( P.mSinBinTimer > 0.0 )
                    {
                        NewPri = BestPri + 1.0f;
                    }
                    if (NewPri < BestPri)
                    {
                        Bestie = P;
                        BestPri = NewPri;
                    }
                }
                // Only a controller that drove a player on this side before the loop gets a new
                // one.
                if (Bestie != null && Want != null)
                {
                    Bestie.mPlayerControlled = PlayersWanted[i];
                    if (Bestie.IHaveTheBall())
                    {
                        // Records which controller now throws the ball, since the new player is
                        // holding it.
                        Game.GameMan.MatchBall.LastThrownByControllerIndex = Bestie.mPlayerControlled;
                    }
                }
            }
        }

        /// <summary>
        /// A swap may happen only when the outgoing player does not hold the ball, the incoming
        /// player is past x = 0.1 and the outgoing one is within x &lt; 1 of the touchline. The
        /// outgoing player must also stand in this side's band along Y: home between 9.5 and 2
        /// units below halfway, away the mirror above it. Example with WorldDims.Y 100: home needs
        /// 40.5 &lt; y &lt; 48.
        /// </summary>
        private bool ReadyForSubbing(Player ComingOn, Player PlayerGoingOff)
        {
            if (PlayerGoingOff.IHaveTheBall())
            {
                return false;
            }
            if (ComingOn.GetPos().X > 0.1f && PlayerGoingOff.GetPos().X < 1.0f )
            {
                if (mHome)
                {
                    if (PlayerGoingOff.GetPos().Y < Game.PitchRend.WorldDims.Y * 0.5f - 2.0f
                        && PlayerGoingOff.GetPos().Y > Game.PitchRend.WorldDims.Y * 0.5f - 3.0f - 6.5f)
                    {
                        return true;
                    }
                }
                else
                {
                    if (PlayerGoingOff.GetPos().Y > Game.PitchRend.WorldDims.Y * 0.5f + 2.0f
                        && PlayerGoingOff.GetPos().Y < Game.PitchRend.WorldDims.Y * 0.5f + 3.0f + 6.5f)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        
        /// <summary>
        /// Incoming players still off the pitch (x &lt; 0) play the wall-climb clip, started only
        /// if it is not already the current clip. After SanityCheckSubs, each pair that is in
        /// position and swaps successfully is removed from both lists. The index steps back so the
        /// pair that moves into slot i is not skipped.
        /// </summary>
        public void MakeAnySubstitutes()
        {
            foreach (Player ComingOn in mPlayersToComeOn)
            {
                if (ComingOn.GetPos().X < 0.0f && ComingOn.mAnimationPlayer.CurrentClip != Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eClimbWall])
                    ComingOn.mAnimationPlayer.StartClip(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eClimbWall],true,false);
            }
            SanityCheckSubs();
            for (int i = 0; i < mPlayersToComeOn.Count; i++)
            {
                // The && short-circuits, so the swap is only tried once ReadyForSubbing passes. A
                // failed MakeSafeSubstitute leaves the pair queued for a later frame.
                if (ReadyForSubbing(mPlayersToComeOn[i], mPlayersToTakeOff[i]) &&
                    MakeSafeSubstitute(mPlayersToComeOn[i], mPlayersToTakeOff[i]))
                {
                    mPlayersToComeOn.Remove(mPlayersToComeOn[i]);
                    mPlayersToTakeOff.Remove(mPlayersToTakeOff[i]);
                    i--;
                }
            }
        }

        /// <summary>
        /// Puts a bench player in the outgoing player's field slot. Nothing changes when either
        /// player has no network index (-1). The incoming player takes over role, base, line-up and
        /// target spots, controller and pass-game flag. The outgoing player gets the incoming one's
        /// old bench line-up spot. Physics bodies are swapped only offline or on the server, and
        /// the server reports the swap to clients.
        /// </summary>
        public bool MakeSafeSubstitute(Player ComingOn, Player GoingOff)
        {
            int Index = Game.GameMan.GameNet.GetTeamIndex(GoingOff, GoingOff.mHome);
            int BenchIndex = Game.GameMan.GameNet.GetBenchIndex(ComingOn, GoingOff.mHome);

            if (BenchIndex == -1 || Index == -1)
            {
                return false;
            }

            ComingOn.mRole = GoingOff.mRole;

            if (!Game.GameMan.NetworkGame || Game.GameMan.GameNet.IAmServer)
            {
                ComingOn.CreatePhysicsRep();
                GoingOff.DestroyPhysicsRep();
            }
            if (GoingOff.mNextPassGamePassTarget)
            {
                ComingOn.mNextPassGamePassTarget = true;
                GoingOff.mNextPassGamePassTarget = false;
            }

            // Re-applies the incoming player's current position after his physics body has just
            // been created.
            ComingOn.SetPos(ComingOn.GetPos().X, ComingOn.GetPos().Y);
            // T keeps the bench line-up spot before it is overwritten, so it can be given to the
            // outgoing player.
            Vector3 T = ComingOn.mLineUpPos;
            ComingOn.mBasePos = GoingOff.mBasePos;
            ComingOn.mLineUpPos = GoingOff.mLineUpPos;
            ComingOn.mTargetPos = GoingOff.mTargetPos;
            ComingOn.mPlayerControlled = GoingOff.mPlayerControlled;
            GoingOff.mLineUpPos = GoingOff.mTargetPos = T;

            // Inserting at Index before removing keeps the newcomer at Index. If Index is
            // GoingOff's position, GoingOff shifts one place up and Remove still finds him, so the
            // other players keep their order.
            mPlayers.Insert(Index, ComingOn);
            mPlayers.Remove(GoingOff);

            mBench.Remove(ComingOn);
            mBench.Add(GoingOff);


            // GoingOff's line-up spot is now the bench spot, so the newcomer aims for x = 1 level
            // with the bench seat he left.
            ComingOn.mTargetPos.X = 1;
            ComingOn.mTargetPos.Y = GoingOff.mLineUpPos.Y;
            ComingOn.mState = Player.PlayerState.eNormal;
            GoingOff.mState = Player.PlayerState.eSubGoingToSeat;
            ComingOn.mComingOnFor = GoingOff;
            ComingOn.mPlayerControlled = GoingOff.mPlayerControlled;
            GoingOff.mPlayerControlled = -1;

            if (Game.GameMan.NetworkGame && Game.GameMan.GameNet.IAmServer)
            {
                Game.GameMan.GameNet.SendSubMessage(GoingOff, ComingOn);
            }
            return true;
        }

        /// <summary>
        /// Reassigns controllers to players. With ForceChange only ControllerIndex is moved, and
        /// its current player is ruled out, so it always goes to someone else. Without it, every
        /// controller on this side is reconsidered and its current player is favoured. Unless
        /// forced or auto switching on defence is on, most situations return early; the exception
        /// is in play with a free pass target, where a given Checker's controller passes to that
        /// target.
        /// </summary>
        public void CheckForPlayerChange(bool ForceChange, int ControllerIndex, Player Checker)
        {
            if (Game.GameMan.NetworkGame && !Game.GameMan.GameNet.IAmServer)
            {
                return;
            }
            // Refreshes mTimeToBall for every player before the priorities below read it.
            CalcPlayerDists();

            if (Game.GameMan.GameType == GameManager.eGameTypes.ShootingTraining)
            {
                return;
            }

            int[] PlayersWanted = new int[5] { -1, -1, -1, -1, -1 };
            int wantit = 0;

            int Team = 0;
            if (!mHome)
            {
                Team = 1;
            }

            // The early returns cover: the opponent touched the ball last, the pass target already
            // has a controller, or in play while we do not hold the ball or a human already holds
            // it.
            if (!Game.GameSettings.AutoPlayerSwitchOnDefence && !ForceChange)
            {
                if (Game.GameMan.MatchBall.LastHeldBy != null && Game.GameMan.MatchBall.LastHeldBy.mHome != mHome)
                {
                    return;
                }
                if ( CurrPassTarget != null )
                {
                    if ( CurrPassTarget.mPlayerControlled != -1 )
                    {
                        return;
                    }
                }
                if (Game.GameMan.GameState == GameManager.eGameState.InPlay)
                {
                    if ( !WeHaveTheBall() || Game.GameMan.MatchBall.mHeldBy.mPlayerControlled != -1 )
                    {
                        if (Game.GameMan.MatchBall.mState == Ball.BallStates.BallStateNormal && CurrPassTarget != null)
                        {
                            if (CurrPassTarget.mPlayerControlled == -1 )
                            {
                                //I want the pass target
                                if (Checker != null)
                                {
                                    CurrPassTarget.mPlayerControlled = Checker.mPlayerControlled;
                                    Checker.mPlayerControlled = -1;
                                }
                            }
                        }
                        return;
                    }
                }
            }
            for (int i = 0; i < Game.GameMan.Controllers.Length; i++)
            {
                if (Game.GameMan.Controllers[i].Team == Team)
                {
                    PlayersWanted[wantit++] = i;
                }
            }

            // When the set-piece controller asks during our throw, the held ball is returned to
            // normal state.
            if (Game.GameMan.MatchBall.mState == Ball.BallStates.BallStateHeld && ControllerIndex == SetPieceController)
            {
                if (mPlayers[0].IsOurSetPiece())
                {
                    if (Game.GameMan.GameState == GameManager.eGameState.HomeThrow || Game.GameMan.GameState == GameManager.eGameState.AwayThrow )
                    {
                        Game.GameMan.MatchBall.mState = Ball.BallStates.BallStateNormal;
                    }
                }
            }

            // A forced switch needs at least NumHumanPlayers + 2 field players; with fewer it is
            // refused.
            if (ForceChange && mPlayers.Count <= NumHumanPlayers + 1)
            {
                return;
            }

            float BestDist = 10000.0f;
            Vector3 Dist;
            Dist = new Vector3();

            // BestDist becomes the squared distance from the ball to our goal when they hold it,
            // otherwise to their goal. Players farther than that from the same goal are penalised
            // below.
            if (ForceChange)
            {
                if (TheyHaveTheBall())
                {
                    Dist = mOurGoal - Game.GameMan.MatchBall.mPos;
                    BestDist = Dist.LengthSquared();
                }
                else
                {
                    Dist = mOpposition.mOurGoal - Game.GameMan.MatchBall.mPos;
                    BestDist = Dist.LengthSquared();
                }
            }

            for (int i = 0; i < NumHumanPlayers; i++)
            {
                if (ForceChange == false || PlayersWanted[i] == ControllerIndex)
                {
                    Player Want = null;
                    Player Bestie = null;
                    float BestPri = 150.0f * 150.0f;
                    float NewPri;
                    float PlayerDist = 0.0f;
                    foreach (Player P in mPlayers)
                    {
                        NewPri = P.mTimeToBall;
                        // Defending, a player farther from our goal than the ball has his time
                        // doubled plus 25, e.g. 1.0 becomes 27. Attacking, a player farther from
                        // their goal than the ball has it x1.5, so 1.0 becomes 1.5.
                        if (ForceChange && TheyHaveTheBall())
                        {
                            PlayerDist = (mOurGoal - P.GetPos()).LengthSquared();
                            if (PlayerDist > BestDist)
                            {
                                NewPri = NewPri * 2.0f + 25.0f;
                            }
                        }
                        else if (ForceChange && WeHaveTheBall())
                        {
                            PlayerDist = (mOpposition.mOurGoal - P.GetPos()).LengthSquared();
                            if (PlayerDist > BestDist)
                            {
                                NewPri = NewPri * 1.5f;
                            }
                        }

                        if (P.mPlayerControlled >= 0)
                        {
                            if (PlayersWanted[i] == P.mPlayerControlled)
                            {
                                // Forced: the current player is put above the best so far, so the
                                // controller always moves.
                                if (ForceChange)
                                {
                                    NewPri = BestPri + 1.0f;
                                    P.mPlayerControlled = -1;
                                    Want = P;
                                }
                                else
                                {
                                    // Unforced: the current player is favoured, e.g. 2.0 becomes
                                    // 0.7.
                                    NewPri *= 0.5f;
                                    NewPri -= 0.3f;
                                    P.mPlayerControlled = -1;
                                    Want = P;
                                }
                            }
                            else
                            {
                                NewPri = BestPri + 1.0f; // this player is not on my team and i dont want him
                            }


                        }
                        // Goalkeepers and sin-binned players can never be given a controller here,
                        // whether or not they hold the ball.
                        if (P.mRole == Formation.ePlayerRoles.GoalKeeper || P.mSinBinTimer > 0.0)
                        {
                            NewPri = BestPri + 1.0f;
                        }
                        if (NewPri < BestPri)
                        {
                            Bestie = P;
                            BestPri = NewPri;
                        }
                    }
                    // Unlike SanityCheckPlayerChange, the best candidate is taken even when the
                    // controller had no player before.
                    if (Bestie != null)
                    {
                        Bestie.mPlayerControlled = PlayersWanted[i];
                    }
                }





            }
        }

        /// <summary>
        /// Gives each field player, in list order, the role, base box and line-up spot of the
        /// matching formation slot, scaled from pitch fractions to world units. In one-on-one
        /// training, shooting training and the ten-shot game every player after the first uses slot
        /// 5; in DodgeFromX they use slot 2. Those modes therefore read only slot 0 and one other
        /// slot.
        /// </summary>
        void SetFromFormation()
        {
            int PosIndex = 0;
            int RealPosIndex;

            foreach (Player P in mPlayers)
            {
                RealPosIndex = PosIndex;
                if (Game.GameMan.GameType == GameManager.eGameTypes.OneOnOneTraining		      || 
                    Game.GameMan.GameType == GameManager.eGameTypes.ShootingTraining              || 
                    Game.GameMan.GameType == GameManager.eGameTypes.TenShotGame )
                {
                    if (PosIndex > 0)
                    {
                        RealPosIndex = 5;
                    }
                }
                else if ( Game.GameMan.GameType == GameManager.eGameTypes.DodgeFromX )
                {
                    if (PosIndex > 0)
                    {
                        RealPosIndex = 2;
                    }
                }
                P.mRole = mFormation.mPlayerRoles[RealPosIndex];
                // mBasePos holds two points, (X,Y) and (Z,W), both scaled to world units;
                // DefaultUpdatePos blends between them as the ball moves.
                P.mBasePos = mFormation.mPlayerPos[RealPosIndex];
                P.mBasePos.X = P.mBasePos.X * Game.PitchRend.WorldDims.X;
                P.mBasePos.Y = P.mBasePos.Y * Game.PitchRend.WorldDims.Y;
                P.mBasePos.Z = P.mBasePos.Z * Game.PitchRend.WorldDims.X;
                P.mBasePos.W = P.mBasePos.W * Game.PitchRend.WorldDims.Y;
                // Line-up spots are scaled the same way and stay in shooting-up orientation;
                // callers mirror them when needed.
                P.mLineUpPos = mFormation.mPlayerLineUpPos[RealPosIndex];
                P.mLineUpPos.X = P.mLineUpPos.X * Game.PitchRend.WorldDims.X;
                P.mLineUpPos.Y = P.mLineUpPos.Y * Game.PitchRend.WorldDims.Y;
                PosIndex++;
            }
        }

        /// <summary>
        /// Position of mDefRad within its range: 0 at the minimum, 1 at the maximum. The default 20
        /// gives (20 - 15) / (35 - 15) = 0.25.
        /// </summary>
        public float DefOffSetFrac()
        {
            return (mDefRad - mMinDefRad) / (mMaxDefRad - mMinDefRad);
        }

        /// <summary>
        /// The default 0.5 gives (0.5 - 0.1) / (1.0 - 0.1), about 0.444, slightly below the
        /// midpoint used by DefaultUpdatePos.
        /// </summary>
        public float OffOffSetFrac()
        {
            return (mOffRad - mMinOffRad) / (mMaxOffRad - mMinOffRad);
        }

        /// <summary>
        /// Advances each squad member's animation by the frame time and builds its world matrix.
        /// Row-vector order means the model is first turned half round about Z, then scaled by 8,
        /// then placed at the player's location.
        /// </summary>
        public void UpdateAnimPlayers()
        {

            TimeSpan t = new TimeSpan( Game.CurrentGameTime.ElapsedGameTime.Ticks );


            foreach (Player P in mSquad)
            {
                P.mAnimationPlayer.UpdateTimers(t, Game.CurrentGameTime.ElapsedGameTime.TotalSeconds);

                Matrix LocMatrix = new Matrix();

                Matrix res = Matrix.CreateScale(8.0f, 8.0f, 8.0f);
                Matrix m = P.GetLocation();

                // Only clients add the network smoothing offset. Matrix is a value type, so the
                // player's own location is not changed.
                if (Game.GameMan.NetworkGame && !Game.GameMan.GameNet.IAmServer)
                {
                    m.Translation += P.mNetworkSmoothVector;
                }

                Matrix.Multiply( ref res, ref m, out LocMatrix ); 

                Matrix rot = Matrix.CreateRotationZ( (float)Math.PI);
                Matrix.Multiply( ref rot, ref LocMatrix, out LocMatrix );

                P.mAnimationPlayer.Update( ref LocMatrix );
            }
        }

        /// <summary>
        /// Loads each field and bench player's head-shot texture by id at most once.
        /// HeadShotRequested is set before the attempt, and a failed load is caught silently, so a
        /// missing asset is not retried. The audio engine is updated after each player, between
        /// loads.
        /// </summary>
        void LoadHeadShots()
        {
            foreach (Player P in mPlayers)
            {
                if ( P.Info.HeadShot == null && !P.Info.HeadShotRequested )
                {
                    P.Info.HeadShotRequested = true;
                    try
                    {
                        P.Info.HeadShot = Game.content.Load<Texture2D>("Gfx/HeadShots/" + P.Info.mTexId.ToString() );
                    }
                    catch
                    {
                    }
                }
                Game.audioEngine.Update();
            }

            foreach (Player P in mBench)
            {
                if (P.Info.HeadShot == null && !P.Info.HeadShotRequested )
                {
                    P.Info.HeadShotRequested = true;
                    try
                    {
                        P.Info.HeadShot = Game.content.Load<Texture2D>("Gfx/HeadShots/" + P.Info.mTexId.ToString());
                    }
                    catch
                    {
                    }
                }
                Game.audioEngine.Update();
            }
        }

        /// <summary>
        /// Counts controllers whose Team is 0 (home) or 1 (away). With SetPlayerControl, each one
        /// is also handed the next field player starting at index 1, so index 0 never gets a
        /// controller here. That needs at least NumHumanPlayers + 1 field players, or the list
        /// index throws.
        /// </summary>
        public void SetNumHumanPlayers(bool SetPlayerControl)
        {
            if (mHome)
            {
                NumHumanPlayers = 0;
                for (int i = 0; i < Game.GameMan.Controllers.Length; i++)
                {
                    if (Game.GameMan.Controllers[i].Team == 0)
                    {
                        if (SetPlayerControl)
                        {
                            mPlayers[1 + NumHumanPlayers++].mPlayerControlled = i;
                        }
                        else
                        {
                            NumHumanPlayers++;
                        }
                    }
                }
            }
            else
            {
                NumHumanPlayers = 0;
                for (int i = 0; i < Game.GameMan.Controllers.Length; i++)
                {
                    if (Game.GameMan.Controllers[i].Team == 1)
                    {
                        if (SetPlayerControl)
                        {
                            mPlayers[1 + NumHumanPlayers++].mPlayerControlled = i;
                        }
                        else
                        {
                            NumHumanPlayers++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the non-goalkeeper with the most goals x 2 + assists, e.g. 3 goals and 1 assist
        /// give 7. Ties keep the earlier squad member because the comparison is strict. Starting at
        /// -1 means any outfield player qualifies, so the result is null only with no outfield
        /// players.
        /// </summary>
        public Player GetTopScorer()
        {
            Player TopPlayer = null;
            int TopPoints = -1;
            foreach (Player P in mSquad)
            {
                if ( P.mRole != Formation.ePlayerRoles.GoalKeeper && P.Stats.NumGoals * 2 + P.Stats.NumAssists > TopPoints)
                {
                    TopPlayer = P;
                    TopPoints = P.Stats.NumGoals * 2 + P.Stats.NumAssists;
                }
            }
            return TopPlayer;
        }

        /// <summary>
        /// Tracks the top two in one pass; a new leader pushes the old one down to second. Example
        /// points 4, 7, 5 in that order: 4 leads, then 7 leads with 4 second, then 5 replaces 4, so
        /// the 5-point player is returned. A tie with the leader also counts for second.
        /// </summary>
        public Player GetNextTopScorer()
        {
            Player TopPlayer = null;
            Player NextPlayer = null;
            int TopPoints = -1;
            int NextPoints = -1;
            foreach (Player P in mSquad)
            {
                if (P.mRole != Formation.ePlayerRoles.GoalKeeper)
                {
                    if (P.Stats.NumGoals * 2 + P.Stats.NumAssists > TopPoints)
                    {
                        NextPlayer = TopPlayer;
                        NextPoints = TopPoints;
                        TopPlayer = P;
                        TopPoints = P.Stats.NumGoals * 2 + P.Stats.NumAssists;
                    }
                    else if (P.Stats.NumGoals * 2 + P.Stats.NumAssists > NextPoints)
                    {
                        NextPlayer = P;
                        NextPoints = P.Stats.NumGoals * 2 + P.Stats.NumAssists;
                    }
                }
            }
            return NextPlayer;
        }

        /// <summary>
        /// Rebuilds the team for a new match: field size by mode, direction of play, goals and
        /// opponent, then every Player from TeamDefinition. It places field players at line-up
        /// spots and the bench beside the pitch, then builds lines, controllers, set-piece
        /// controller and equipment, and resets tactics and stats. The order matters:
        /// SetFromFormation needs mPlayers and mFormation, CreateLines needs both lists filled, and
        /// SetNumHumanPlayers(true) precedes ChooseNewSetPieceController.
        /// </summary>
        public void ReSet()
        {
            NumPassesInARowCompleted = 0;
            mSaveControllerIndex = -1;
            // Ten start outdoors and six indoors; the training and passing modes below cut this to
            // one or two.
            int NumPlayers = 10;
            if (Game.GameMan.IndoorGame)
            {
                NumPlayers = 6;
            }

            mPlayersToComeOn.Clear();
            mPlayersToTakeOff.Clear();



            if (Game.GameMan.GameType == GameManager.eGameTypes.PassingGame && mHome)
            {
                NumPlayers = 1;
            }
            else if (Game.GameMan.GameType == GameManager.eGameTypes.OneOnOneTraining || Game.GameMan.GameType == GameManager.eGameTypes.DodgeFromX)
            {
                NumPlayers = 2;
            }
            else if (Game.GameMan.GameType == GameManager.eGameTypes.ShootingTraining || Game.GameMan.GameType == GameManager.eGameTypes.TenShotGame )
            {
                if (!mHome)
                {
                    NumPlayers = 2;
                }
                else
                {
                    NumPlayers = 1;
                }
                
            }

            ClearSinBin();



            // In shooting training and the passing game the directions are swapped, so the away
            // side shoots up.
            if (Game.GameMan.GameType == GameManager.eGameTypes.ShootingTraining || Game.GameMan.GameType == GameManager.eGameTypes.PassingGame)
            {
                if (!mHome)
                {
                    mShootingUp = true;
                }
                else
                {
                    mShootingUp = false;
                }
            }
            else
            {
                if (mHome)
                {
                    mShootingUp = true;
                }
                else
                {
                    mShootingUp = false;
                }
            }


            // mOpposition.mOurGoal is only valid once the other team has also been through ReSet.
            if (mHome)
            {
                mOpposition = Game.GameMan.AwayTeam;
            }
            else
            {
                mOpposition = Game.GameMan.HomeTeam;
            }

            // Shooting up means our goal sits GoalOffset from the low-Y end and the box point is
            // 18.288 units toward midfield; otherwise both are mirrored at the high-Y end.
            if (mShootingUp)
            {
                mOurGoal.X = Game.PitchRend.WorldDims.X * 0.5f;
                mOurGoal.Y = Game.PitchRend.GoalOffset;
                mOurGoal.Z = 0.0f;
                mJustOutsideOurBoxPos = mOurGoal;
                mJustOutsideOurBoxPos.Y += 18.288f;
            }
            else
            {
                mOurGoal.X = Game.PitchRend.WorldDims.X * 0.5f;
                mOurGoal.Y = Game.PitchRend.WorldDims.Y - Game.PitchRend.GoalOffset;
                mJustOutsideOurBoxPos = mOurGoal;
                mJustOutsideOurBoxPos.Y -= 18.288f;
                mOurGoal.Z = 0.0f;
            }

            mPlayers.Clear();
            mBench.Clear();
            mSquad.Clear();

            // Creates max(NumPlayers, definitions) players, so a mode needing more field players
            // than the definition lists still gets enough; players beyond the list get no Info.
            for (int i = 0; i < Math.Max(NumPlayers, TeamDefinition.PlayerInfo.Count); i++)
            {
                Player p = new Player(mHome);
                mSquad.Add(p);
                if (i < TeamDefinition.PlayerInfo.Count)
                {
                    p.Info = TeamDefinition.PlayerInfo[i];
                }
            }
            // Sets mFormation before SetFromFormation reads it, and flags the shirt redraw.
            UpdateFromDef(TeamDefinition, true);

            // The first NumPlayers squad members start. The rest, up to squad index 17, sit on the
            // bench; e.g. 10 on the field leaves at most 8 on the bench.
            for (int i = 0; i < NumPlayers; i++)
            {
                mPlayers.Add(mSquad[i]);
            }
            for (int i = NumPlayers; i < Math.Min(18, TeamDefinition.PlayerInfo.Count); i++)
            {
                mBench.Add(mSquad[i]);
            }

            LoadHeadShots();

            // Placeholders until CalcPlayerDists and the set-piece choosers replace them.
            NearestPlayer = mPlayers[NumPlayers - 1];
            SetPieceTaker = mPlayers[NumPlayers - 1];

            SetFromFormation();
            int index = 0;
            foreach (Player P in mPlayers)
            {
                P.mPlayerControlled = -1;
                P.CreatePhysicsRep();
                // Line-up spots are stored for shooting up, so the other side is mirrored through
                // WorldDims.
                if (mShootingUp)
                {
                    P.SetPos(P.mLineUpPos.X, P.mLineUpPos.Y);
                }
                else
                {
                    P.SetPos(Game.PitchRend.WorldDims.X - P.mLineUpPos.X, Game.PitchRend.WorldDims.Y - P.mLineUpPos.Y);
                }
                // Both stored states start at the spawn point at rest.
                P.PreviousState.Pos = P.GetPos();
                P.SimState.Pos = P.GetPos();
                P.PreviousState.Vel = Vector3.Zero;
                P.SimState.Vel = Vector3.Zero;

                // Builds the same half-turn, scale-8, location matrix as UpdateAnimPlayers, so the
                // pose is valid before the first frame.
                Matrix LocMatrix = new Matrix();
                Matrix res = Matrix.CreateScale(8.0f, 8.0f, 8.0f);
                Matrix m = P.GetLocation();
                Matrix.Multiply(ref res, ref m, out LocMatrix);

                Matrix rot = Matrix.CreateRotationZ((float)Math.PI);
                Matrix.Multiply(ref rot, ref LocMatrix, out LocMatrix);

                P.mAnimationPlayer.Update(ref LocMatrix);
                
                index++;

                P.PI.PopulateFromPlayer( P, false );
            }
            index = 0;
            {
                // The bench side follows the sign of GetBenchPos().X: negative puts the bench at x
                // = -1, otherwise just past the far touchline, each facing the pitch at a quarter
                // turn. Seats start 2.5 units off halfway and are 0.65 apart, home below halfway
                // and away above. Example with WorldDims.Y 100: home seats at 47.5, 46.85, 46.2.
                Vector3 v = Game.PitchRend.GetBenchPos();
                foreach (Player P in mBench)
                {
                    P.mPlayerControlled = -1;
                    Matrix BenchPlyr;

                    if (v.X < 0.0f)
                    {
                        P.mLineUpPos.X = -1.0f;
                        BenchPlyr = Matrix.CreateRotationZ((float)-Math.PI * 0.5f);
                    }
                    else
                    {
                        P.mLineUpPos.X = Game.PitchRend.WorldDims.X + 1.0f;
                        BenchPlyr = Matrix.CreateRotationZ((float)Math.PI * 0.5f);
                    }

                    if (mHome)
                    {
                        P.mLineUpPos.Y = Game.PitchRend.WorldDims.Y * 0.5f - 2.5f - index * 0.65f;
                    }
                    else
                    {
                        P.mLineUpPos.Y = Game.PitchRend.WorldDims.Y * 0.5f + 2.5f + index * 0.65f;
                    }

                    // Info role 4 is the value CreateLines puts in the goalie group; bench keepers
                    // get the GoalKeeper role here, since SetFromFormation only covers the field.
                    if (P.Info.mRole == 4)
                    {
                        P.mRole = Formation.ePlayerRoles.GoalKeeper;
                    }

                    // M41 and M42 are the X and Y translation of the rotation matrix.
                    BenchPlyr.M41 = P.mLineUpPos.X;
                    BenchPlyr.M42 = P.mLineUpPos.Y;
                    P.SetLocation(BenchPlyr);
                    P.PreviousState.Pos = P.GetPos();
                    P.SimState.Pos = P.GetPos();
                    P.PreviousState.Vel = Vector3.Zero;
                    P.SimState.Vel = Vector3.Zero;


                    Matrix LocMatrix = new Matrix();
                    Matrix res = Matrix.CreateScale(8.0f, 8.0f, 8.0f);
                    Matrix m = P.GetLocation();
                    Matrix.Multiply(ref res, ref m, out LocMatrix);

                    Matrix rot = Matrix.CreateRotationZ((float)Math.PI);
                    Matrix.Multiply(ref rot, ref LocMatrix, out LocMatrix);

                    // Each sit clip is advanced by a random time, up to 500 times the current
                    // frame time, so the bench players do not move in step.
                    float BeenAroundFor = 500.0f * (float)Game.GameMan.SetPieceRand.NextDouble();
                    TimeSpan Ts = new TimeSpan((long)(Game.CurrentGameTime.ElapsedGameTime.Ticks * (double)BeenAroundFor));
                    P.mAnimationPlayer.StartClip(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eSitIdle], false, false);
                    P.mAnimationPlayer.UpdateTimers(Ts, Ts.TotalSeconds);


                    P.mAnimationPlayer.Update(ref LocMatrix);
                    index++;

                    P.PI.PopulateFromPlayer( P, true );
                }
            }
            // Needs the field and bench lists filled and Info roles set.
            CreateLines();

            SetNumHumanPlayers(true);
            ChooseNewSetPieceController();

            SetUpgradesFromControllers();

            mDefRad = 20.0f;
            mOffRad = 0.5f;
            TeamStats.Reset();

      
            UsingKeyboard = 0;
            UsingMouse = 0;
        }

        private void CreateLines()
        {
            CurOLine = 0;
            CurDLine = 0;
            CurGLine = 0;
            List<Player> G = new List<Player>();
            List<Player> D = new List<Player>();
            List<Player> M = new List<Player>();
            foreach (Player P in mPlayers)
            {
                switch (P.Info.mRole)
                {
                    case 1:
                        M.Add(P);
                        break;
                    case 2:
                        M.Add(P);
                        break;
                    case 3:
                        D.Add(P);
                        break;
                    case 4:
                        G.Add(P);
                        break;
                }
            }
            foreach (Player P in mBench)
            {
                switch (P.Info.mRole)
                {
                    case 1:
                        M.Add(P);
                        break;
                    case 2:
                        M.Add(P);
                        break;
                    case 3:
                        D.Add(P);
                        break;
                    case 4:
                        G.Add(P);
                        break;
                }
            }

            // Cleared rather than recreated because the lists were allocated once in the
            // constructor.
            for (int i = 0; i < NumLines; i++)
            {
                mOLines[i].Clear();
                mDLines[i].Clear();
            }
            for (int i = 0; i < NumGLines; i++)
            {
                mGLines[i].Clear();
            }

            mOLines[0].Add(M[0]);
            mOLines[0].Add(M[1]);
            mOLines[0].Add(M[2]);

            mDLines[0].Add(D[0]);
            mDLines[0].Add(D[1]);
            mGLines[0].Add( G[0] );
            mGLines[1].Add(G[1]);


            int First;
            int Second;
            int Third;
            for (int i = 1; i < NumLines; i++)
            {
                do
                {
                    First = Game.GameMan.SetPieceRand.Next(M.Count);
                } while (false);
                mOLines[i].Add(M[First]);
                do
                {
                    Second = Game.GameMan.SetPieceRand.Next(M.Count);
                } while (Second == First);
                mOLines[i].Add(M[Second]);
                do
                {
                    Third = Game.GameMan.SetPieceRand.Next(M.Count);
                } while (Third == First || Third == Second);
                mOLines[i].Add(M[Third]);
            }
            for (int i = 1; i < NumLines; i++)
            {
                do
                {
                    First = Game.GameMan.SetPieceRand.Next(D.Count);
                } while (false);
                mDLines[i].Add(D[First]);
                do
                {
                    Second = Game.GameMan.SetPieceRand.Next(D.Count);
                } while (Second == First);
                mDLines[i].Add(D[Second]);
            }


            G.Clear();
            D.Clear();
            M.Clear();
        }

        /// <summary>
        /// True when P is on the field, compared by reference.
        /// </summary>
        private bool IsInTeam(Player P)
        {
            foreach (Player T in mPlayers)
            {
                if (T == P)
                {
                    return true;
                }
            }
            return false;
        }

        private bool OnList(Player Q, List<Player> L)
        {
            foreach (Player P in L)
            {
                if (Q == P)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Moves CurOLine by dirn. Any value below 0 becomes 4 and any value of 5 or more becomes
        /// 0, so dirn acts as an offset only for steps of one; DoLineChanges passes target minus
        /// current to land exactly. Each normal-state player of the new line who is off the field
        /// is then queued to replace a normal-state forward or transition player who is on the
        /// field but not in that line.
        /// </summary>
        public void SwapOLines(int dirn)
        {
            CurOLine += dirn;
            if (CurOLine < 0)
            {
                CurOLine = NumLines - 1;
            }
            if (CurOLine >= NumLines)
            {
                CurOLine = 0;
            }
            LineChangeCount++;
            
            foreach (Player P in mOLines[CurOLine])
            {
                if (P.mState == Player.PlayerState.eNormal)
                {
                    if (!IsInTeam(P))
                    {
                        foreach (Player S in mPlayers)
                        {
                            if (S.mRole == Formation.ePlayerRoles.Forward || S.mRole == Formation.ePlayerRoles.Transition)
                            {
                                if (S.mState == Player.PlayerState.eNormal)
                                {
                                    if (!OnList(S, mOLines[CurOLine]))
                                    {

                                        // Queueing sets S to eSubGoingOff, so the state check
                                        // stops the same field player being picked again for the
                                        // next incoming player.
                                        CallForSubstitute(P, S);
                                        break;
                                    }
                                }



                            }
                        }
                    }
                }
            }




        }

        /// <summary>
        /// Same as SwapOLines for the defensive lines; only field defenders are replaced.
        /// </summary>
        public void SwapDLines(int dirn)
        {
            CurDLine += dirn;
            if (CurDLine < 0)
            {
                CurDLine = NumLines - 1;
            }
            if (CurDLine >= NumLines)
            {
                CurDLine = 0;
            }
            LineChangeCount++;

            foreach (Player P in mDLines[CurDLine])
            {
                if (P.mState == Player.PlayerState.eNormal)
                {
                    if (!IsInTeam(P))
                    {
                        foreach (Player S in mPlayers)
                        {
                            if (S.mRole == Formation.ePlayerRoles.Defender)
                            {
                                if (S.mState == Player.PlayerState.eNormal)
                                {
                                    if (!OnList(S, mDLines[CurDLine]))
                                    {
                                        CallForSubstitute(P, S);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }




        }

        /// <summary>
        /// Same as SwapOLines for the two goalie lines; only a field goalkeeper is replaced.
        /// </summary>
        public void SwapGLines(int dirn)
        {
            CurGLine += dirn;
            if (CurGLine < 0)
            {
                CurGLine = NumGLines - 1;
            }
            if (CurGLine >= NumGLines)
            {
                CurGLine = 0;
            }
            LineChangeCount++;

            foreach (Player P in mGLines[CurGLine])
            {
                if (P.mState == Player.PlayerState.eNormal)
                {
                    if (!IsInTeam(P))
                    {
                        foreach (Player S in mPlayers)
                        {
                            if (S.mRole == Formation.ePlayerRoles.GoalKeeper)
                            {
                                if (S.mState == Player.PlayerState.eNormal)
                                {
                                    if (!OnList(S, mGLines[CurGLine]))
                                    {
                                        CallForSubstitute(P, S);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }




        }

        /// <summary>
        /// Among outfield players other than NearestPlayer and Q who may go for the ball, returns
        /// the one with the lowest time to ball. When boxes cannot be left, attackers and defenders
        /// are excluded. Returns null when nobody is under 10000.
        /// </summary>
        private Player GetNextNearestExcept(Player Q)
        {
            float BT = 10000.0f;
            Player Bp = null;
            foreach (Player P in mPlayers)
            {
                if (Game.GameMan.CanLeaveBoxes() || (!P.IsAttacker() && !P.IsDefender()))
                {
                    if (P.mRole != Formation.ePlayerRoles.GoalKeeper && P != NearestPlayer && P != Q)
                    {
                        if (P.mTimeToBall < BT && P.CanIGoForBall())
                        {
                            Bp = P;
                            BT = P.mTimeToBall;
                        }
                    }
                }
            }
            return Bp;
        }

        /// <summary>
        /// Prefers the quickest eligible player who is closer to our goal than the ball is. If
        /// nobody is, falls back to the quickest eligible player anywhere; BT is still 10000 then,
        /// so the fallback is a fresh search.
        /// </summary>
        private Player GetSupportingDef()
        {
            float BT = 10000.0f;
            Player Bp = null;

            Vector3 BP = Game.GameMan.MatchBall.mPos - mOurGoal;
            float L = BP.Length();
            foreach (Player P in mPlayers)
            {
                if (Game.GameMan.CanLeaveBoxes() || (!P.IsAttacker() && !P.IsDefender()))
                {
                    if (P.mRole != Formation.ePlayerRoles.GoalKeeper && P != NearestPlayer)
                    {
                        if (P.mTimeToBall < BT && P.CanIGoForBall())
                        {
                            Vector3 diff = P.GetPos() - mOurGoal;
                            if (diff.Length() < L)
                            {
                                Bp = P;
                                BT = P.mTimeToBall;
                            }
                        }
                    }
                }
            }

            if (Bp == null)
            {
                foreach (Player P in mPlayers)
                {
                    if (Game.GameMan.CanLeaveBoxes() || (!P.IsAttacker() && !P.IsDefender()))
                    {
                        if (P.mRole != Formation.ePlayerRoles.GoalKeeper && P != NearestPlayer)
                        {
                            if (P.mTimeToBall < BT && P.CanIGoForBall())
                            {
                                Vector3 diff = P.GetPos() - mOurGoal;
                                Bp = P;
                                BT = P.mTimeToBall;
                            }
                        }
                    }
                }
            }

            return Bp;
        }

        /// <summary>
        /// Sends extra runners once NearestPlayer has its job. With a loose ball in play, the next
        /// two quickest go to their intercept points, and the second is flagged on a mission. When
        /// the opponent holds, a supporting defender is sent to a defensive position if a double
        /// team was called or NearestPlayer is farther from our goal than the ball. An all-AI side
        /// calls a double team when the carrier is within 7 units of our goal.
        /// </summary>
        private void UpdateAuxiliaryReactions()
        {
            if (Game.GameMan.GameState == GameManager.eGameState.InPlay)
            {
                if (Game.GameMan.MatchBall.mHeldBy == null)
                {
                    Player Runner1 = GetNextNearestExcept(null);
                    if (Runner1 != null)
                    {
                        Runner1.mTargetPos = Runner1.mIntersectPos;
                        Player Runner2 = GetNextNearestExcept(Runner1);
                        if (Runner2 != null)
                        {
                            Runner2.mOnAMission = true;
                            Runner2.mTargetPos = Runner2.mIntersectPos;
                        }
                    }
                }
                else
                {
                    if (Game.GameMan.MatchBall.mHeldBy.mHome != mHome)
                    {
                        Vector3 distToGoalCarry = Game.GameMan.MatchBall.mPos - mOurGoal;

                        float GoalDistCarry = distToGoalCarry.LengthSquared();

                        if (NumHumanPlayers == 0 && GoalDistCarry < 7.0f * 7.0f)
                        {
                            DoubleTeamCalled = true;
                        }

                        Vector3 distToGoalPlayer = NearestPlayer.GetPos() - mOurGoal;
                        float GoalDistPlayer = distToGoalPlayer.LengthSquared();

                        if (DoubleTeamCalled || GoalDistPlayer > GoalDistCarry)
                        {
                            Player Runner = GetSupportingDef();
                            if (Runner != null)
                            {
                                Runner.mOnAMission = true;
                                Runner.FindDefensivePosition(true);
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Takes the long stick off every midfielder who has one and clears any 999 timer that
        /// SwapMiddie set.
        /// </summary>
        public void AutoSwapMiddie()
        {
            foreach (Player P in mPlayers)
            {
                if (P.LongStick && P.IsMiddie())
                {
                    P.LongStick = false;
                    mHasLongStickManOn = false;
                    P.PhysUpdateStick();
                }
                if (P.mSinBinTimer == 999.0)
                {
                    P.mSinBinTimer = 0.0;
                }
            }
        }

        /// <summary>
        /// Outdoors only: gives one middie a timer of 999. LongOn false picks the first long-stick
        /// middie who is not NearestPlayer, not human-driven and not holding the ball. LongOn true
        /// picks the short-stick middie with the lowest X among those, also excluding players on a
        /// mission. While the timer is positive, the controller and formation passes in this class
        /// skip that player.
        /// </summary>
        void SwapMiddie(bool LongOn)
        {
            if ( Game.GameMan.IndoorGame )
            {
                return;
            }
            if (LongOn == false)
            {
                foreach (Player P in mPlayers)
                {
                    if (P.LongStick && P.IsMiddie() && P != NearestPlayer && P.mPlayerControlled == -1 && !P.IHaveTheBall())
                    {
                        P.mSinBinTimer = 999;
                        break;
                    }
                }
            }
            else
            {
                Player MiddieToSwap = null;
                float BestDist = 10000.0f;
                foreach (Player P in mPlayers)
                {
                    if (!P.LongStick && P.IsMiddie() && P != NearestPlayer && !P.mOnAMission && P.mPlayerControlled == -1 && P.GetPos().X < BestDist && !P.IHaveTheBall())
                    {
                        MiddieToSwap = P;
                        BestDist = P.GetPos().X;
                    }
                }
                if (MiddieToSwap != null)
                {
                    MiddieToSwap.mSinBinTimer = 999;
                }
            }
        }

        /// <summary>
        /// Undoes SwapMiddie by zeroing any timer at exactly 999, leaving other sin-bin timers
        /// alone.
        /// </summary>
        void CancelRunningOff()
        {
            foreach (Player P in mPlayers)
            {
                if (P.mSinBinTimer == 999)
                {
                    P.mSinBinTimer = 0;
                }
            }

        }

        /// <summary>
        /// Events passed to DoTopLevelAI with the side they belong to.
        /// </summary>
        public enum GameEvent
        {
            GroundBallPickup,
            PassCompleted,
            GoalScored,
            SinBinning,
            SinBinEnded,
            Interception
        }

        /// <summary>
        /// Sets the count to 3 + r x (ScoreDelta + 8), truncated. Level score with r = 0.5 gives 7;
        /// leading by 4 gives 9; trailing by 8 always gives 3. Larger deficits make the factor
        /// negative, so the count can drop below 3.
        /// </summary>
        private void SetNumAIPasses(int ScoreDelta)
        {
            float r3 = (float)Game.GameMan.SetPieceRand.NextDouble();
            NumAIPassesRequiredBeforeGoal = (int)(3.0f + r3 * (ScoreDelta + 8.0f));
        }

        /// <summary>
        /// After a goal, a 40% chance moves the defensive line to a random one. Then, while we hold
        /// or held the ball, a 30% chance does the same for offence. Passing Dir minus the current
        /// line lands exactly on Dir, which may be the current line.
        /// </summary>
        private void DoLineChanges(GameEvent Event)
        {
            float ChangeChance = 0.3f;

            if (Event == GameEvent.GoalScored)
            {
                float ChangeChance2 = 0.4f;

                if (Game.GameMan.SetPieceRand.NextDouble() < ChangeChance2)
                {
                    int Dir = Game.GameMan.SetPieceRand.Next(NumLines + 0);
                    SwapDLines(Dir - CurDLine);
                }
            }

            if (WeHaveOrHadTheBall())
            {
                if (Game.GameMan.SetPieceRand.NextDouble() < ChangeChance)
                {
                    int Dir = Game.GameMan.SetPieceRand.Next(NumLines);
                    SwapOLines(Dir - CurOLine);
                }
            }
        }

        /// <summary>
        /// Reacts to a match event; Home names the side it belongs to and is compared with mHome.
        /// Line changes run for goals and interceptions even with humans; everything after that
        /// runs only for an all-AI side. It resets DoubleTeamCalled, adjusts the needed pass count
        /// and both radii by random chances weighted by the score, then clamps the radii.
        /// </summary>
        public void DoTopLevelAI(GameEvent Event, bool Home)
        {
            switch (Event)
            {
                case GameEvent.GoalScored:
                    {
                        DoLineChanges(Event);
                        break;
                    }
                case GameEvent.Interception:
                    {
                        DoLineChanges(Event);
                        break;
                    }
            }

            if (NumHumanPlayers > 0)
            {
                return;
            }

            // Positive when we lead, e.g. 5 - 3 gives 2.
            int Delta = TeamScore - mOpposition.TeamScore;

            DoubleTeamCalled = false;


            switch (Event)
            {
                case GameEvent.GroundBallPickup:
                    {
                        // Reseeds the pass count unless this side now holds the ball.
                        if ( Game.GameMan.MatchBall.mHeldBy == null || Game.GameMan.MatchBall.mHeldBy.mHome != mHome)
                        {
                            SetNumAIPasses(Delta);
                        }
                        // A 5% chance redraws mOffRad as r x 0.7 plus 0.1 per goal of lead on our
                        // pickup, or minus on theirs. Example: r 0.5 while leading by 2 on our
                        // pickup gives 0.55 before clamping.
                        if (mHome == Home)
                        {
                            if (Game.GameMan.SetPieceRand.NextDouble() < 0.05)
                            {
                                mOffRad = (float)Game.GameMan.SetPieceRand.NextDouble() * 0.7f + 0.1f * (float)Delta;
                            }
                        }
                        else
                        {
                            if (Game.GameMan.SetPieceRand.NextDouble() < 0.05)
                            {
                                mOffRad = (float)Game.GameMan.SetPieceRand.NextDouble() * 0.7f + -0.1f * (float)Delta;
                            }
                        }
                        break;
                    }
                case GameEvent.GoalScored:
                    {
                        SetNumAIPasses(Delta);
                        break;
                    }
                case GameEvent.PassCompleted:
                    {
                        // Our completed pass counts down toward the needed total.
                        if (Home == mHome)
                        {
                            NumAIPassesRequiredBeforeGoal--;
                        }
                        else
                        {
                            // On an opponent pass, a double team is called when the ball is within
                            // 30 units of our goal and either a 30% roll passes or the ball is
                            // within 8 units.
                            Vector3 v = Game.GameMan.MatchBall.mPos - mOurGoal;
                            if (Game.GameMan.SetPieceRand.NextDouble() < 0.3 || v.LengthSquared() < 8.0f * 8.0f )
                            {
                                if (v.LengthSquared() < 30.0f * 30.0f)
                                {
                                    DoubleTeamCalled = true;
                                }
                            }
                        }
                        break;
                    }
                case GameEvent.SinBinEnded:
                    {
                        // When the opponent's penalty ends, each with 80% chance mDefRad drops by
                        // 3-6 and mOffRad rises by 0.1-0.4; when ours ends, both move the other
                        // way. SinBinning below mirrors this by side.
                        if (Home != mHome)
                        {
                            if (Game.GameMan.SetPieceRand.NextDouble() < 0.8)
                            {
                                mDefRad -= (float)Game.GameMan.SetPieceRand.NextDouble() * 3.0f + 3.0f;
                            }
                            if (Game.GameMan.SetPieceRand.NextDouble() < 0.8)
                            {
                                mOffRad += (float)Game.GameMan.SetPieceRand.NextDouble() * 0.3f + 0.1f;
                            }
                        }
                        else
                        {
                            if (Game.GameMan.SetPieceRand.NextDouble() < 0.8)
                            {
                                mDefRad += (float)Game.GameMan.SetPieceRand.NextDouble() * 3.0f + 3.0f;
                            }
                            if (Game.GameMan.SetPieceRand.NextDouble() < 0.8)
                            {
                                mOffRad -= (float)Game.GameMan.SetPieceRand.NextDouble() * 0.3f + 0.1f;
                            }
                        }
                        break;
                    }
                case GameEvent.SinBinning:
                    {
                        if (Home == mHome)
                        {
                            if (Game.GameMan.SetPieceRand.NextDouble() < 0.8)
                            {
                                mDefRad -= (float)Game.GameMan.SetPieceRand.NextDouble() * 3.0f + 3.0f;
                            }
                            if (Game.GameMan.SetPieceRand.NextDouble() < 0.8)
                            {
                                mOffRad += (float)Game.GameMan.SetPieceRand.NextDouble() * 0.3f + 0.1f;
                            }
                        }
                        else
                        {
                            if (Game.GameMan.SetPieceRand.NextDouble() < 0.8)
                            {
                                mDefRad += (float)Game.GameMan.SetPieceRand.NextDouble() * 3.0f + 3.0f;
                            }
                            if (Game.GameMan.SetPieceRand.NextDouble() < 0.8)
                            {
                                mOffRad -= (float)Game.GameMan.SetPieceRand.NextDouble() * 0.3f + 0.1f;
                            }
                        }
                        break;
                    }
                case GameEvent.Interception:
                    {
                        SetNumAIPasses(Delta);
                        if (mHome == Home)
                        {
                            if (Game.GameMan.SetPieceRand.NextDouble() < 0.1)
                            {
                                mOffRad = (float)Game.GameMan.SetPieceRand.NextDouble() * 0.5f + 0.1f * (float)Delta;
                            }




                        }
                        else
                        {
                            if (Game.GameMan.SetPieceRand.NextDouble() < 0.1)
                            {
                                // Subtracts r x 3.3 + 1.1 - 3 x Delta: with r 0.5, leading by 1
                                // raises mDefRad by 0.25, while trailing by 1 lowers it by 5.75.
                                mDefRad -= (float)Game.GameMan.SetPieceRand.NextDouble() * 3.3f + 1.1f - 3.0f * (float)Delta;
                            }
                        }

                        break;
                    }
            }





            // Clamping last means any event can push the radii out of range without effect, e.g.
            // mDefRad 14 becomes 15.
            if (mOffRad < mMinOffRad)
            {
                mOffRad = mMinOffRad;
            }
            if (mOffRad > mMaxOffRad)
            {
                mOffRad = mMaxOffRad;
            }
            
            
            if (mDefRad < mMinDefRad)
            {
                mDefRad = mMinDefRad;
            }
            if (mDefRad > mMaxDefRad)
            {
                mDefRad = mMaxDefRad;
            }

        }

        /// <summary>
        /// True while one of our players holds the ball within 3 units of our own goal; Update
        /// counts this toward the 4-second penalty.
        /// </summary>
        private bool HeldInArea()
        {
            if (Game.GameMan.MatchBall.mHeldBy != null && Game.GameMan.MatchBall.mHeldBy.mHome == mHome)
            {
                if ((Game.GameMan.MatchBall.mHeldBy.GetPos() - Game.GameMan.MatchBall.mHeldBy.mOurTeam.mOurGoal).LengthSquared() < 3.0f * 3.0f)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when any side's goalkeeper holds the ball within 3 units of his own goal.
        /// </summary>
        private bool HeldByGoalieInArea()
        {
            if (Game.GameMan.MatchBall.mHeldBy != null && Game.GameMan.MatchBall.mHeldBy.mRole == Formation.ePlayerRoles.GoalKeeper)
            {
                if ((Game.GameMan.MatchBall.mHeldBy.GetPos() - Game.GameMan.MatchBall.mHeldBy.mOurTeam.mOurGoal).LengthSquared() < 3.0f * 3.0f)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Steers NearestPlayer when it is not a goalkeeper, outside half and full time, and flags
        /// it on a mission. In play it runs with the ball if it holds it; otherwise it heads to its
        /// intercept point, or a defensive position when the opponent holds, unless a goalie holds
        /// in his area. A pursuit timer at zero restarts at 3 with chance 0.1%, or 1% once within 1
        /// unit of its target. Its target is finally pushed off the crease.
        /// </summary>
        private void UpdateAIBallReaction()
        {
            if (Game.GameMan.GameState == GameManager.eGameState.HalfTime)
            {
                return;
            }
            if (Game.GameMan.GameState == GameManager.eGameState.FullTime)
            {
                return;
            }

            if (NearestPlayer.mRole == Formation.ePlayerRoles.GoalKeeper)
            {
                return;
            }
            NearestPlayer.mOnAMission = true;
            if (Game.GameMan.GameState == GameManager.eGameState.InPlay)
            {
                if (Game.GameMan.MatchBall.mHeldBy == NearestPlayer && Game.GameMan.MatchBall.mState == Ball.BallStates.BallStateHeld )
                {
                    NearestPlayer.AIRunWithBall();
                }
                else
                {
                    if ( !HeldByGoalieInArea() )
                    {                    
                        NearestPlayer.mTargetPos = NearestPlayer.mIntersectPos;
                        if (mOpposition.WeHaveTheBall())
                        {
                            NearestPlayer.FindDefensivePosition(false);
                        }
                    }
                    if (NearestPlayer.mPursuitTimer <= 0)
                    {
                        if (Game.GameMan.SetPieceRand.NextDouble() < 0.001)
                        {
                            NearestPlayer.mPursuitTimer = 3;
                        }
                        else
                        {
                            if ((NearestPlayer.GetPos() - NearestPlayer.mTargetPos).LengthSquared() < 1.0f && Game.GameMan.SetPieceRand.NextDouble() < 0.01)
                            {
                                NearestPlayer.mPursuitTimer = 3;
                            }
                        }
                    }
                }
            }
            NearestPlayer.ModifyTargetPosToAvoidCrease();
        }

        /// <summary>
        /// For our set piece, the taker first stands 1.5 units behind the spot, on the side away
        /// from the opponent goal, until HasEstablished is set, then on the spot itself. Example:
        /// spot (20, 50) with the opponent goal at (20, 90) gives (20, 48.5).
        /// </summary>
        public void SetSetPieceTakersTargetPosn()
        {
            if (SetPieceTaker.IsOurSetPiece())
            {
                if (!SetPieceTaker.HasEstablished)
                {
                    Vector3 OppDir = mOpposition.mOurGoal - Game.GameMan.mSetPiecePosn;
                    GameManager.SafeNormalize(ref OppDir);
                    SetPieceTaker.mTargetPos = Game.GameMan.mSetPiecePosn - OppDir * 1.5f;
                }
                else
                {
                    SetPieceTaker.mTargetPos = Game.GameMan.mSetPiecePosn;
                }
                SetPieceTaker.mTargetPos.Z = 0.0f;
                SetPieceTaker.ModifyTargetPosToAvoidCrease();
            }
        }

        /// <summary>
        /// First target pass each frame. It clears mission and pick flags, recounts NumBack and
        /// NumUp from positions, then acts on the game state. During DelayBeforeSetPiece it uses
        /// the pending set piece, so players take those positions during the delay.
        /// </summary>
        public void UpdateTargetPosns()
        {
            Vector3 Posn3;
            Posn3 = new Vector3();


            NumBack = 0;
            NumUp = 0;
            foreach ( Player P in mPlayers )
            {
                P.mBeingAPick = false;
                P.mOnAMission = false;
                // Which half is back depends on direction: below halfway is back when shooting up
                // and forward otherwise.
                if (P.GetPos().Y < Game.PitchRend.WorldDims.Y * 0.5f)
                {
                    if (mShootingUp)
                    {
                        NumBack++;
                    }
                    else
                    {
                        NumUp++;
                    }
                }
                else
                {
                    if (mShootingUp)
                    {
                        NumUp++;
                    }
                    else
                    {
                        NumBack++;
                    }
                }
            }

            GameManager.eGameState PossibleSetPiece = Game.GameMan.GameState;
            if (PossibleSetPiece == GameManager.eGameState.DelayBeforeSetPiece)
            {
                PossibleSetPiece = Game.GameMan.mSetPiece;
            }

            switch (PossibleSetPiece)
            {
                default:
                    {
                        DefaultUpdatePos(Game.GameMan.MatchBall.mPos);
                        break;
                    }

                case GameManager.eGameState.HomeThrow:
                case GameManager.eGameState.AwayThrow:
                    {
                        DefaultUpdatePos(Game.GameMan.MatchBall.mPos);
                        SetSetPieceTakersTargetPosn();
                        break;
                    }
                case GameManager.eGameState.HalfTime:
                case GameManager.eGameState.FullTime:
                    {
                        Vector3 TunnelPos;
                        foreach (Player P in mPlayers)
                        {
                            // At half and full time every field player heads for the tunnel.
                            TunnelPos = Game.PitchRend.GetTunnelPos();
                            P.mTargetPos = TunnelPos;
                        }
                        break;
                    }

                case GameManager.eGameState.FaceOff:
                case GameManager.eGameState.HomeCelebration:
                case GameManager.eGameState.AwayCelebration:
                    {
                        DefaultUpdatePos(Game.GameMan.MatchBall.mPos);

                            // Face-offs and celebrations first run the default pass, then send
                            // every outfield player not waiting to come on to his mirrored line-up
                            // spot.
                            foreach (Player P in mPlayers)
                            {
                                if (P.mState != Player.PlayerState.eSubWaitingForPlayer && P.mRole != Formation.ePlayerRoles.GoalKeeper)
                                {
                                    Posn3.Z = 0.0f;
                                    Posn3.X = P.mLineUpPos.X;
                                    Posn3.Y = P.mLineUpPos.Y;
                                    if (!mShootingUp)
                                    {
                                        Posn3.Y = Game.PitchRend.WorldDims.Y - Posn3.Y;
                                        Posn3.X = Game.PitchRend.WorldDims.X - Posn3.X;
                                    }

                                    P.mTargetPos = Posn3;
                                    // When the face-off can be taken, each outfield player moves
                                    // onto the ray from the centre spot through his line-up spot:
                                    // 5 units out for defenders, 4 for others. Example: a line-up
                                    // spot 10 units straight below the centre becomes 5 or 4 below
                                    // it.
                                    if (PossibleSetPiece == GameManager.eGameState.FaceOff && Game.GameMan.mOfficials.CanITakeSetPiece(false) && P.mRole != Formation.ePlayerRoles.GoalKeeper)
                                    {
                                        Vector3 Centre = Posn3 - Game.PitchRend.CentreSpot;
                                        GameManager.SafeNormalize(ref Centre);
                                        if (P.IsDefender())
                                        {
                                            P.mTargetPos = Game.PitchRend.CentreSpot + Centre * 5.0f;
                                        }
                                        else
                                        {
                                            P.mTargetPos = Game.PitchRend.CentreSpot + Centre * 4.0f;
                                        }
                                    }
                                }

                            }
                            // Face-off taker: the first available transition player; an
                            // unavailable one is skipped. Failing that, the player whose target is
                            // nearest the centre spot, with goalkeepers not excluded. Squared
                            // distance x4 must be under 10000, so only players within 50 units
                            // qualify.
                            SetPieceTaker = null;
                            float BestLen = 10000.0f;
                            foreach( Player P in mPlayers )
                            {
                                float NewLen = 0.0f;
                                if (P.mRole == Formation.ePlayerRoles.Transition)
                                {
                                    if (P.mSinBinTimer > 0.0 || (P.mState != Player.PlayerState.eNormal && P.mState != Player.PlayerState.eFacingOff))
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        SetPieceTaker = P;
                                        break;
                                    }
                                }
                                else
                                {
                                    NewLen = (P.mTargetPos - Game.PitchRend.CentreSpot).LengthSquared() * 4;
                                    if (NewLen < BestLen)
                                    {
                                        SetPieceTaker = P;
                                        BestLen = NewLen;
                                    }
                                }
                            }
                            if (SetPieceTaker != null)
                            {
                                // The taker stands just off the centre spot, 1.15 units toward our
                                // goal and 0.35 to the side, mirrored for the other direction.
                                if (mShootingUp)
                                {
                                    SetPieceTaker.mTargetPos = Game.PitchRend.CentreSpot;
                                    SetPieceTaker.mTargetPos.Y -= 1.15f;
                                    SetPieceTaker.mTargetPos.X -= 0.35f;
                                }
                                else
                                {
                                    SetPieceTaker.mTargetPos = Game.PitchRend.CentreSpot;
                                    SetPieceTaker.mTargetPos.Y += 1.15f;
                                    SetPieceTaker.mTargetPos.X += 0.35f;
                                }
                            }
                            break;
                    }
            }
        }

        /// <summary>
        /// Sets each player's formation target from the ball. The ball is turned into pitch
        /// fractions and mirrored so the maths runs as if shooting up. Each player then slides
        /// between the two corners of mBasePos by those fractions, and role rules, box limits, the
        /// attacking offset, spacing from the carrier and pitch margins follow. It ends by moving
        /// AI players across halfway so at least 4 are back and 3 up outdoors.
        /// </summary>
        private void DefaultUpdatePos(Vector3 BallPosToUse)
        {
            Vector3 TargetPos;
            TargetPos = new Vector3();


            Vector3 AdjustedBallPos = BallPosToUse;
            float BallX = BallPosToUse.X / Game.PitchRend.WorldDims.X;
            float BallY = BallPosToUse.Y / Game.PitchRend.WorldDims.Y;

            if (BallX < 0.0f)
            {
                BallX = 0.0f;
            }
            if (BallX > 1.0f)
            {
                BallX = 1.0f;
            }

            if (!mShootingUp)
            {
                AdjustedBallPos.X = Game.PitchRend.WorldDims.X - AdjustedBallPos.X;
                AdjustedBallPos.Y = Game.PitchRend.WorldDims.Y - AdjustedBallPos.Y;
                BallY = 1.0f - BallY;
                BallX = 1.0f - BallX;
            }

            // Lean is +1 when we hold the ball or restart with it, -1 when they do, and 0 for a
            // loose ball or other states.
            float Lean = 0.0f;

            switch (Game.GameMan.GameState)
            {
                case GameManager.eGameState.InPlay:
                    {
                        if (Game.GameMan.MatchBall.mHeldBy != null)
                        {
                            if (Game.GameMan.MatchBall.mHeldBy.mHome == mHome)
                            {
                                Lean = 1.0f;
                            }
                            else
                            {
                                Lean = -1.0f;
                            }
                        }
                        break;
                    }
                case GameManager.eGameState.HomeThrow:
                case GameManager.eGameState.FaceOff:
                    {
                        if (mHome)
                        {
                            Lean = 1.0f;
                        }
                        else
                        {
                            Lean = -1.0f;
                        }
                        break;
                    }
                case GameManager.eGameState.AwayThrow:
                    {
                        if (!mHome)
                        {
                            Lean = 1.0f;
                        }
                        else
                        {
                            Lean = -1.0f;
                        }
                        break;
                    }
            }

            // Bends BallY by Lean: b squared plus (1 - Lean)(b - b squared). Lean 1 gives b
            // squared, Lean 0 gives b, and Lean -1 gives 2b - b squared; with b = 0.5 that is
            // 0.25, 0.5 and 0.75.
            BallY = BallY * BallY + (1.0f - Lean) * (BallY - BallY * BallY);

            // These locals shadow the fields, which keep the counts from UpdateTargetPosns.
            int NumBack = 0;
            int NumUp = 0;


            foreach (Player P in mPlayers)
            {
                if (P.mState != Player.PlayerState.eSubWaitingForPlayer)
                {
                    TargetPos.X = P.mBasePos.X;
                    TargetPos.Y = P.mBasePos.Y;
                    TargetPos.Z = 0.0f;
                    // Linear blend: a fraction of 0 gives the (X,Y) corner and 1 gives the (Z,W)
                    // corner. Example: X 10, Z 30 and BallX 0.25 give 15.
                    TargetPos.X = BallX * P.mBasePos.Z + (1.0f - BallX) * TargetPos.X;
                    TargetPos.Y = BallY * P.mBasePos.W + (1.0f - BallY) * TargetPos.Y;

                    switch (P.mRole)
                    {
                        case Formation.ePlayerRoles.GoalKeeper:
                            {
                                // The keeper stays half a unit in front of our goal in shooting-up
                                // coordinates, mirrored later. In DodgeFromX the side in
                                // possession keeps its keeper at halfway.
                                TargetPos.X = Game.PitchRend.WorldDims.X * 0.5f;
                                TargetPos.Y = Game.PitchRend.GoalOffset + 0.5f;
                                if (Game.GameMan.GameType == GameManager.eGameTypes.DodgeFromX && mHome == Game.GameMan.HomeTeamPossesion)
                                {
                                    TargetPos.Y = Game.PitchRend.WorldDims.Y * 0.5f;
                                }
                                break;
                            }
                        case Formation.ePlayerRoles.Defender:
                            {
                                // With Lean set, defenders go fully to the forward or back base Y.
                                // Unless the opponent holds the ball, a ball in our half pulls
                                // them halfway between the ball and midfield; e.g. WorldDims.Y 100
                                // and ball Y 20 give 35.
                                if (Lean == 1.0f)
                                {
                                    TargetPos.Y = P.mBasePos.W;
                                }
                                else if (Lean == -1.0f)
                                {
                                    TargetPos.Y = P.mBasePos.Y;
                                }
                                if (Lean != -1.0f)
                                {
                                    if (AdjustedBallPos.Y < Game.PitchRend.WorldDims.Y * 0.5f)
                                    {
                                        TargetPos.Y = (Game.PitchRend.WorldDims.Y * 0.5f + AdjustedBallPos.Y) * 0.5f;
                                    }
                                }
                                break;
                            }
                        default:
                            {
                                if (Lean == 1.0f)
                                {
                                    TargetPos.Y = P.mBasePos.W;
                                }
                                else if (Lean == -1.0f)
                                {
                                    TargetPos.Y = P.mBasePos.Y;
                                }
                                break;
                            }
                    }

                    // Outdoors, when players may not leave their boxes, defenders stay at or below
                    // their line-up Y and attackers at or above it, in shooting-up coordinates.
                    if (!Game.GameMan.CanLeaveBoxes() && !Game.GameMan.IndoorGame)
                    {
                        if (P.IsDefender())
                        {
                            if (TargetPos.Y > P.mLineUpPos.Y)
                            {
                                TargetPos.Y = P.mLineUpPos.Y;
                            }
                        }
                        else if (P.IsAttacker())
                        {
                            if (TargetPos.Y < P.mLineUpPos.Y)
                            {
                                TargetPos.Y = P.mLineUpPos.Y;
                            }
                        }
                    }

                    // Back to world orientation before the offsets that use real goal positions.
                    if (!mShootingUp)
                    {
                        TargetPos.Y = Game.PitchRend.WorldDims.Y - TargetPos.Y;
                        TargetPos.X = Game.PitchRend.WorldDims.X - TargetPos.X;
                    }

                    // With the ball, non-defenders move along the line from the opponent goal
                    // through their target by (OffOffSetFrac - 0.5) of that distance. At fraction
                    // 1, a target 10 from goal moves to 15; at 0 it moves to 5.
                    if (WeHaveTheBall() && !P.IsDefenderOrGoalKeeper())
                    {
                        Vector3 GoldenDir = TargetPos - mOpposition.mOurGoal;
                        float DistPitch = GoldenDir.Length();
                        TargetPos += GoldenDir * (OffOffSetFrac() - 0.5f);
                    }

                    // Keeps targets at least 0.5 inside every edge of the pitch.
                    if (TargetPos.X < 0.5f)
                    {
                        TargetPos.X = 0.5f;
                    }
                    else if (TargetPos.X > Game.PitchRend.WorldDims.X - 0.5f)
                    {
                        TargetPos.X = Game.PitchRend.WorldDims.X - 0.5f;
                    }

                    if (TargetPos.Y < 0.5f)
                    {
                        TargetPos.Y = 0.5f;
                    }
                    else if (TargetPos.Y > Game.PitchRend.WorldDims.Y - 0.5f)
                    {
                        TargetPos.Y = Game.PitchRend.WorldDims.Y - 0.5f;
                    }

                    // While we hold the ball, other outfield players keep at least 7 units from
                    // the carrier; one 4 away is pushed 3 farther out. A cutter adds 3 units
                    // toward the opponent goal until within 3 of it, which ends the cut. A player
                    // setting a pick holds where he stands.
                    if (Lean == 1.0f && P.mRole != Formation.ePlayerRoles.GoalKeeper && Game.GameMan.MatchBall.mState == Ball.BallStates.BallStateHeld && P != Game.GameMan.MatchBall.mHeldBy)
                    {
                        Vector3 awayDir = TargetPos - Game.GameMan.MatchBall.mHeldBy.GetPos();
                        float Len = awayDir.Length();
                        GameManager.SafeNormalize(ref awayDir);
                        if (Len < 7.0f)
                        {
                            TargetPos += (7.0f - Len) * awayDir;
                        }
                        if (P.mCuttingToCrease)
                        {
                            Vector3 creaseDir = P.mOurTeam.mOpposition.mOurGoal - P.GetPos();
                            if (creaseDir.LengthSquared() < 3.0f * 3.0f )
                            {
                                P.mCuttingToCrease = false;
                            }
                            else
                            {
                                GameManager.SafeNormalize(ref creaseDir);
                                TargetPos += creaseDir * 3.0f;
                            }

                        }

                        if (P.mBeingAPick)
                        {
                            TargetPos = P.GetPos();
                        }
                    }

                    // The pass target, when more than 7 units from the holder, aims 30% of the way
                    // from where he stands toward the holder.
                    if ( CurrPassTarget == P )
                    {
                        if (!P.mBeingAPick && Game.GameMan.MatchBall.mHeldBy != null)
                        {
                            Vector3 AddDir = Game.GameMan.MatchBall.mHeldBy.GetPos() - P.GetPos();
                            if (AddDir.LengthSquared() > 7.0f * 7.0f)
                            {
                                TargetPos = P.GetPos() + AddDir * 0.3f;
                            }
                        }
                    }

                    P.mTargetPos = TargetPos;
                    P.ClampTargetPosToPitch();
                    // Only AI-driven, unpenalised, normal-state players are counted: the holder by
                    // where he stands, the others by where they are heading.
                    if (P.mPlayerControlled == -1 && P.mSinBinTimer <= 0 && P.mState == Player.PlayerState.eNormal)
                    {
                        if (P.IHaveTheBall())
                        {
                            if (P.GetPos().Y < Game.PitchRend.WorldDims.Y * 0.5f)
                            {
                                if (mShootingUp)
                                {
                                    NumBack++;
                                }
                                else
                                {
                                    NumUp++;
                                }
                            }
                            else
                            {
                                if (mShootingUp)
                                {
                                    NumUp++;
                                }
                                else
                                {
                                    NumBack++;
                                }
                            }
                        }
                        else
                        {
                            if (P.mTargetPos.Y < Game.PitchRend.WorldDims.Y * 0.5f)
                            {
                                if (mShootingUp)
                                {
                                    NumBack++;
                                }
                                else
                                {
                                    NumUp++;
                                }
                            }
                            else
                            {
                                if (mShootingUp)
                                {
                                    NumUp++;
                                }
                                else
                                {
                                    NumBack++;
                                }
                            }
                        }
                    }
                }
            }


            // Outdoors, fewer than 4 back moves that many players back. Otherwise, fewer than 3 up
            // moves players forward. Each call moves one player.
            if (!Game.GameMan.IndoorGame)
            {
                if (NumBack < 4)
                {
                    for (int i = 0; i < 4 - NumBack; i++)
                    {
                        AdjustNearestAITargPosToBeInHalf(mShootingUp);
                    }
                }
                else
                {
                    if (NumUp < 3)
                    {
                        for (int i = 0; i < 3 - NumUp; i++)
                        {
                            AdjustNearestAITargPosToBeInHalf(!mShootingUp);
                        }
                    }
                }
            }

            // In DodgeFromX, during the other side's throw, the player at index 1 is placed
            // mid-width 7 units from this side's own end.
            if (Game.GameMan.GameType == GameManager.eGameTypes.DodgeFromX)
            {
                if (Game.GameMan.GameState == GameManager.eGameState.HomeThrow || Game.GameMan.GameState == GameManager.eGameState.AwayThrow)
                {
                    if (!mPlayers[0].IsOurSetPiece())
                    {
                        mPlayers[1].mTargetPos.X = Game.PitchRend.WorldDims.X * 0.5f;
                        if (mShootingUp)
                        {
                            mPlayers[1].mTargetPos.Y = 7.0f;
                        }
                        else
                        {
                            mPlayers[1].mTargetPos.Y = Game.PitchRend.WorldDims.Y - 7.0f;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves one AI player whose target lies in the half to be left into the other half, 3
        /// units past halfway. TopHalf true takes a target at or above halfway and sends it to
        /// halfway - 3; false does the reverse. The candidate standing deepest toward the
        /// destination, measured by current position, is chosen. His new target fails the test next
        /// time, so repeated calls move different players.
        /// </summary>
        private void AdjustNearestAITargPosToBeInHalf(bool TopHalf)
        {
            float BestDist = Game.PitchRend.WorldDims.Y * 0.5f;

            Player Choice = null;
            float SideBestDist = Game.PitchRend.WorldDims.Y;

            foreach (Player P in mPlayers)
            {
                if (P.mPlayerControlled == -1)
                {
                    if (TopHalf)
                    {
                        float PTOff = P.mTargetPos.Y - BestDist;
                        float POff = P.GetPos().Y - BestDist;

                        if (PTOff >= 0 && POff < SideBestDist)
                        {
                            Choice = P;
                            SideBestDist = POff;
                        }
                    }
                    else
                    {
                        float PTOff = BestDist - P.mTargetPos.Y;
                        float POff = BestDist - P.GetPos().Y;

                        if (PTOff >= 0 && POff < SideBestDist)
                        {
                            Choice = P;
                            SideBestDist = POff;
                        }
                    }
                }
            }

            if (Choice != null)
            {
                Choice.mOnAMission = true;
                if (TopHalf)
                {
                    Choice.mTargetPos.Y = BestDist - 3.0f;
                }
                else
                {
                    Choice.mTargetPos.Y = BestDist + 3.0f;
                }

            }
        }

        /// <summary>
        /// Reads mHeldBy without a null test, so it relies on a holder being set whenever the ball
        /// is in the held state.
        /// </summary>
        public bool TheyHaveTheBall()
        {
            if (Game.GameMan.MatchBall.mState == Ball.BallStates.BallStateHeld && Game.GameMan.MatchBall.mHeldBy.mHome != mHome)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Needs both the held state and a holder from this side.
        /// </summary>
        public bool WeHaveTheBall()
        {
            if (Game.GameMan.MatchBall.mHeldBy == null)
            {
                return false;
            }
            if (Game.GameMan.MatchBall.mState == Ball.BallStates.BallStateHeld && Game.GameMan.MatchBall.mHeldBy.mHome == mHome)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Checks only mHeldBy, not the held state, unlike WeHaveTheBall.
        /// </summary>
        public bool WeHaveOrHadTheBall()
        {
            if (Game.GameMan.MatchBall.mHeldBy != null && Game.GameMan.MatchBall.mHeldBy.mHome == mHome)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Like WeHaveOrHadTheBall, it checks only mHeldBy and not the ball state.
        /// </summary>
        public bool TheyHaveOrHadTheBall()
        {
            if (Game.GameMan.MatchBall.mHeldBy != null && Game.GameMan.MatchBall.mHeldBy.mHome != mHome)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Refreshes every player's time to ball and picks NearestPlayer. With one player he is
        /// chosen and aims at the ball; while we hold it, the holder is chosen. Otherwise the
        /// fastest normal-state outfield player who may go for the ball wins, with negative times
        /// rejected. Times are x1.5 for players farther from our goal than the ball while they hold
        /// it, and 100 for attackers and defenders when boxes cannot be left. Network clients leave
        /// NearestPlayer unchanged.
        /// </summary>
        public void CalcPlayerDists()
        {
            if (mPlayers.Count == 1)
            {
                NearestPlayer = mPlayers[0];
                NearestPlayer.mIntersectPos = Game.GameMan.MatchBall.mPos;
                return;
            }
            if (WeHaveTheBall())
            {
                foreach (Player P in mPlayers)
                {
                    P.CalcTimeToBall();
                }
                NearestPlayer = Game.GameMan.MatchBall.mHeldBy;
                NearestPlayer.mIntersectPos = Game.GameMan.MatchBall.mPos;
                return;
            }
            // Default when nobody qualifies; needs at least two field players.
            Player P1 = mPlayers[1];
            float BestTime = 100000.0f;


            Vector3 Relative = Game.GameMan.MatchBall.mPos - mOurGoal;
            float RelativeLengthSquared = Relative.LengthSquared();

            int Reject = 0;
            foreach (Player P in mPlayers)
            {
                P.CalcTimeToBall();
                if (P.mRole == Formation.ePlayerRoles.GoalKeeper)
                {

                }
                else
                {
                    float Time = P.mTimeToBall;
                    if (TheyHaveTheBall())
                    {
                        Vector3 Dist = P.GetPos() - mOurGoal;
                        if (Dist.LengthSquared() > RelativeLengthSquared)
                        {
                            Time *= 1.5f;
                        }
                    }
                    if (!Game.GameMan.CanLeaveBoxes())
                    {
                        if (P.IsAttacker() || P.IsDefender())
                        {
                            Time = 100.0f;
                        }
                    }
                    if (Time < BestTime && Time >= 0.0f && P.mState == Player.PlayerState.eNormal)
                    {
                        if (P.CanIGoForBall())
                        {
                            P1 = P;
                            BestTime = Time;
                        }
                        else
                        {
                            Reject++;
                        }
                    }
                }
            }
            if (Game.GameMan.NetworkGame)
            {
                if (Game.GameMan.GameNet.IAmServer)
                {
                    NearestPlayer = P1;
                }
            }
            else
            {
                NearestPlayer = P1;
            }
        }

        /// <summary>
        /// Tries every permutation of positions over players, from GameMan's precomputed tables,
        /// and keeps the one with the lowest total squared distance. For n players, permutation p
        /// occupies table entries n x p to n x p + n - 1, and entry i names player i's position.
        /// Example with two players and fits [[1,9],[4,1]]: keeping order scores 2 and swapping
        /// scores 13, so order is kept.
        /// </summary>
        void SetPlayersTargetsToClosestPositions(ref List<Player> PlayerList, ref List<Vector3> PositionList)
        {
            if (PlayerList.Count != PositionList.Count)
            {
                return;
            }
            // Factorials[n] gives the permutation count, so n must index that table; larger groups
            // are left unassigned.
            if (PlayerList.Count >= GameManager.Factorials.Length)
            {
                return;
            }
            // Squared distances make one long move cost more than several short ones.
            float[,] Fits = new float[PlayerList.Count, PositionList.Count];
            for (int i = 0; i < PlayerList.Count; i++)
            {
                for (int j = 0; j < PositionList.Count; j++)
                {
                    Fits[i, j] = (PositionList[j] - PlayerList[i].GetPos()).LengthSquared();
                }
            }

            int BestIndex = 0;
            float BestScore = float.PositiveInfinity;
            for (int p = 0; p < GameManager.Factorials[PlayerList.Count]; p++)
            {
                float Score = 0.0f;
                for (int i = 0; i < PlayerList.Count; i++)
                {
                    Score += Fits[i, Game.GameMan.PermutationTables[PlayerList.Count][PlayerList.Count * p + i]];
                }
                if (Score < BestScore)
                {
                    BestScore = Score;
                    BestIndex = p;
                }
            }
            for (int i = 0; i < PlayerList.Count; i++)
            {
                PlayerList[i].mTargetPos = PositionList[Game.GameMan.PermutationTables[PlayerList.Count][PlayerList.Count * BestIndex + i]];
            }
        }

        /// <summary>
        /// Reshuffles attackers among their own current targets. A carrier without a long stick is
        /// added so his target joins the pool, then he and the spot nearest him are taken out
        /// again. He keeps the ball, and the others share the remaining spots by least total
        /// movement.
        /// </summary>
        void SetOffensiveFormation()
        {
            // Attackers is filled by UpdateOffensiveFormations just before this call.
            if (Attackers.Count <= 0)
            {
                return;
            }

            PositionList.Clear();


            if (WeHaveTheBall())
            {
                if (!Game.GameMan.MatchBall.mHeldBy.LongStick)
                {
                    Attackers.Add(Game.GameMan.MatchBall.mHeldBy);
                }
            }
            foreach (Player P in Attackers)
            {
                PositionList.Add(P.mTargetPos);
            }

            if (WeHaveTheBall())
            {
                if (!Game.GameMan.MatchBall.mHeldBy.LongStick)
                {
                    Vector3 HeldPos = Game.GameMan.MatchBall.mHeldBy.GetPos();
                    float DistSquared;
                    float BestDistSquared = 1000000.0f;
                    int Best = -1;
                    int Cnt = 0;
                    foreach (Vector3 P in PositionList)
                    {
                        DistSquared = (P - HeldPos).LengthSquared();
                        if (DistSquared < BestDistSquared)
                        {
                            Best = Cnt;
                            BestDistSquared = DistSquared;
                        }
                        Cnt++;
                    }
                    if (Attackers.Remove(Game.GameMan.MatchBall.mHeldBy))
                    {
                        PositionList.RemoveAt(Best);
                    }
                }
            }

            SetPlayersTargetsToClosestPositions(ref Attackers, ref PositionList);
        }

        /// <summary>
        /// Gives one to four attackers fixed spots around the opponent goal. SideToLookOut mirrors
        /// Y, so negative offsets face midfield; with four, the +6 spot lies behind the goal.
        /// WhichSide puts the deep wide spot on the side opposite the ball in X.
        /// </summary>
        void SetOffensiveTransition()
        {
            Vector3 OppGoal = mOpposition.mOurGoal;
            float WhichSide = -1f;
            if (Game.GameMan.MatchBall.mPos.X < Game.PitchRend.WorldDims.X * 0.5f)
            {
                WhichSide = 1f;
            }

            float SideToLookOut = 1.0f;
            if (!mShootingUp)
            {
                SideToLookOut = -1f;
            }

            PositionList.Clear();

            switch (Attackers.Count)
            {
                case 1:
                    {
                        PositionList.Add(new Vector3(OppGoal.X, OppGoal.Y - 8.0f * SideToLookOut, 0.0f));
                        break;
                    }
                case 2:
                    {
                        PositionList.Add(new Vector3(OppGoal.X + 5.0f, OppGoal.Y - 5.0f * SideToLookOut, 0.0f));
                        PositionList.Add(new Vector3(OppGoal.X - 5.0f, OppGoal.Y - 5.0f * SideToLookOut, 0.0f));
                        break;
                    }
                case 3:
                    {
                        PositionList.Add(new Vector3(OppGoal.X + 7.0f * WhichSide, OppGoal.Y - 10.0f * SideToLookOut, 0.0f));
                        PositionList.Add(new Vector3(OppGoal.X + 7.0f, OppGoal.Y - 3.0f * SideToLookOut, 0.0f));
                        PositionList.Add(new Vector3(OppGoal.X - 7.0f, OppGoal.Y - 3.0f * SideToLookOut, 0.0f));
                        break;
                    }
                case 4:
                    {
                        PositionList.Add(new Vector3(OppGoal.X, OppGoal.Y + 6.0f * SideToLookOut, 0.0f));
                        PositionList.Add(new Vector3(OppGoal.X + 7.0f * WhichSide, OppGoal.Y - 10.0f * SideToLookOut, 0.0f));
                        PositionList.Add(new Vector3(OppGoal.X + 7.0f, OppGoal.Y - 3.0f * SideToLookOut, 0.0f));
                        PositionList.Add(new Vector3(OppGoal.X - 7.0f, OppGoal.Y - 3.0f * SideToLookOut, 0.0f));
                        break;
                    }
            }
            SetPlayersTargetsToClosestPositions(ref Attackers, ref PositionList);
        }

        /// <summary>
        /// Places up to four markers, in list order, at fixed spots in front of our goal 5 and 10
        /// units out, spread 5 units in X. The X offsets are also scaled by SideToLookOut, which
        /// only swaps which marker goes left. Other counts leave targets unchanged.
        /// </summary>
        void SetDefensiveTransition()
        {
            float SideToLookOut = 1.0f;
            if (!mShootingUp)
            {
                SideToLookOut = -1f;
            }

            switch (Markers.Count)
            {
                case 1:
                    {
                        Markers[0].mTargetPos = mOurGoal;
                        Markers[0].mTargetPos.Y += 5.0f * SideToLookOut;
                        break;
                    }
                case 2:
                    {
                        Markers[0].mTargetPos = mOurGoal;
                        Markers[0].mTargetPos.Y += 5.0f * SideToLookOut;
                        Markers[1].mTargetPos = mOurGoal;
                        Markers[1].mTargetPos.Y += 10.0f * SideToLookOut;
                        break;
                    }
                case 3:
                    {
                        Markers[0].mTargetPos = mOurGoal;
                        Markers[0].mTargetPos.Y += 5.0f * SideToLookOut;
                        Markers[1].mTargetPos = mOurGoal;
                        Markers[1].mTargetPos.Y += 10.0f * SideToLookOut;
                        Markers[1].mTargetPos.X += 5.0f * SideToLookOut;
                        Markers[2].mTargetPos = mOurGoal;
                        Markers[2].mTargetPos.Y += 10.0f * SideToLookOut;
                        Markers[2].mTargetPos.X -= 5.0f * SideToLookOut;
                        break;
                    }
                case 4:
                    {
                        Markers[0].mTargetPos = mOurGoal;
                        Markers[0].mTargetPos.Y += 5.0f * SideToLookOut;
                        Markers[0].mTargetPos.X -= 5.0f * SideToLookOut;
                        Markers[1].mTargetPos = mOurGoal;
                        Markers[1].mTargetPos.Y += 5.0f * SideToLookOut;
                        Markers[1].mTargetPos.X += 5.0f * SideToLookOut;
                        Markers[2].mTargetPos = mOurGoal;
                        Markers[2].mTargetPos.Y += 10.0f * SideToLookOut;
                        Markers[2].mTargetPos.X -= 5.0f * SideToLookOut;
                        Markers[3].mTargetPos = mOurGoal;
                        Markers[3].mTargetPos.Y += 10.0f * SideToLookOut;
                        Markers[3].mTargetPos.X += 5.0f * SideToLookOut;
                        break;
                    }
            }
        }

        /// <summary>
        /// While we hold or held the ball, collects players who are normal, unpenalised, not
        /// holding, not on a mission and not keepers, and who are within 30 units of the opponent
        /// end. Fewer than four get fixed transition spots; four or more reshuffle among their
        /// current targets.
        /// </summary>
        void UpdateOffensiveFormations()
        {
            if (WeHaveOrHadTheBall())
            {
                Attackers.Clear();
                foreach (Player P in mPlayers)
                {
                    if (P.mState == Player.PlayerState.eNormal && P.mSinBinTimer <= 0 && !P.IHaveTheBall() && !P.mOnAMission && !P.IsGoalkeeper() )
                    {
                        if (mShootingUp && P.GetPos().Y > Game.PitchRend.WorldDims.Y - 30.0f)
                        {
                            Attackers.Add(P);
                        }
                        else if (!mShootingUp && P.GetPos().Y < 30.0f)
                        {
                            Attackers.Add(P);
                        }
                    }
                }

                if (Attackers.Count < 4)
                {
                    SetOffensiveTransition();
                }
                else
                {
                    SetOffensiveFormation();
                }
            }
        }

        /// <summary>
        /// While they hold or held the ball, counts our eligible non-attacking outfield players
        /// within 30 units of our end, with indoor attackers included and players on a mission
        /// counted separately. Four or fewer take fixed transition spots. Otherwise opponents in
        /// our half other than the holder are sorted by distance to the midpoint between our goal
        /// and the ball, and each gets the nearest free marker.
        /// </summary>
        void UpdateMan2ManDefending()
        {
            if (TheyHaveOrHadTheBall())
            {
                ToMark.Clear();
                Markers.Clear();

                int NumOOP = 0; // num out of position players

                foreach (Player P in mPlayers)
                {
                    if (P.mSinBinTimer <= 0 && P.mState == Player.PlayerState.eNormal)
                    {
                        if (!P.IsAttacker() || Game.GameMan.IndoorGame)
                        {
                            if (P.mRole != Formation.ePlayerRoles.GoalKeeper)
                            {
                                if (mShootingUp)
                                {
                                    if (P.GetPos().Y < 30.0f)
                                    {
                                        if (P.mOnAMission)
                                        {
                                            NumOOP++;
                                        }
                                        else
                                        {
                                            Markers.Add(P);
                                        }
                                    }
                                }
                                else if (P.GetPos().Y > Game.PitchRend.WorldDims.Y - 30.0f)
                                {
                                    if (P.mOnAMission)
                                    {
                                        NumOOP++;
                                    }
                                    else
                                    {
                                        Markers.Add(P);
                                    }
                                }
                            }
                        }
                    }
                }
                if (Markers.Count + NumOOP <= 4)
                {
                    SetDefensiveTransition();
                }
                else
                {
                    Markers.Clear();
                    Vector3 relativePos = mOurGoal + (Game.GameMan.MatchBall.mPos - mOurGoal) * 0.5f;
                    foreach (Player P in mOpposition.mPlayers)
                    {
                        if (P.mState == Player.PlayerState.eNormal && !(P.mSinBinTimer > 0))
                        {
                            Vector3 Relative = relativePos - P.GetPos();
                            // mTempValue on the opponent holds his squared distance; insertion
                            // keeps ToMark ascending, with equal values placed after existing
                            // ones.
                            P.mTempValue = Relative.LengthSquared();
                            if (mShootingUp)
                            {
                                if (P.GetPos().Y < Game.PitchRend.WorldDims.Y * 0.5f && P != Game.GameMan.MatchBall.mHeldBy)
                                {
                                    int At = 0;
                                    foreach (Player PT in ToMark)
                                    {
                                        if (PT.mTempValue > P.mTempValue)
                                        {
                                            break;
                                        }
                                        At++;
                                    }
                                    ToMark.Insert(At, P);
                                }
                            }
                            else
                            {
                                if (P.GetPos().Y > Game.PitchRend.WorldDims.Y * 0.5f && P != Game.GameMan.MatchBall.mHeldBy)
                                {
                                    int At = 0;
                                    foreach (Player PT in ToMark)
                                    {
                                        if (PT.mTempValue > P.mTempValue)
                                        {
                                            break;
                                        }
                                        At++;
                                    }
                                    ToMark.Insert(At, P);
                                }
                            }
                        }
                    }

                    // Markers are rebuilt from every eligible player wherever he stands, not just
                    // those in our end.
                    foreach (Player P in mPlayers)
                    {
                        if (!P.mOnAMission && P.mSinBinTimer <= 0 && P.mState == Player.PlayerState.eNormal)
                        {
                            if (!P.IsAttacker() || Game.GameMan.IndoorGame)
                            {
                                if (P.mRole != Formation.ePlayerRoles.GoalKeeper)
                                {
                                    Markers.Add(P);
                                }
                            }
                        }
                    }

                    foreach (Player P in ToMark)
                    {
                        Player Who = null;
                        float Delta = 10000.0f;
                        // Marking spot: if the attacker is farther than mDefRad from our goal, the
                        // base is the point mDefRad from goal on the line to him; otherwise his
                        // own position. The marker stands 3 units from that base toward goal, bent
                        // a quarter toward the ball. Example: attacker 30 from goal with mDefRad
                        // 20 gives a base 20 out and a spot about 17 out.
                        Vector3 GoldenDir = mOurGoal - P.GetPos();
                        float DistPitch = GoldenDir.Length();
                        GoldenDir /= DistPitch;
                        Vector3 GotPos = P.GetPos();
                        if (DistPitch > mDefRad)
                        {
                            GotPos += (DistPitch - mDefRad) * GoldenDir;
                        }
                        Vector3 Out = Game.GameMan.MatchBall.mPos - P.GetPos();
                        Out.Z = 0.0f;
                        GameManager.SafeNormalize(ref Out);


                        GoldenDir += Out * 0.25f;
                        GameManager.SafeNormalize(ref GoldenDir);
                        GoldenDir *= 3.0f;

                        GoldenDir += GotPos;


                        // The nearest free marker takes the spot and leaves the pool, so once
                        // markers run out the remaining opponents go unmarked.
                        foreach (Player Q in Markers)
                        {
                            Vector3 CheckThis = GoldenDir - Q.GetPos();
                            float Gap = CheckThis.Length();

                            if (Gap < Delta)
                            {
                                Who = Q;
                                Delta = Gap;
                            }
                        }
                        if (Who != null)
                        {
                            Markers.Remove(Who);
                            Who.mTargetPos = GoldenDir;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when the ball is more than 5 units past the opponent goal's Y toward that end line
        /// and within 10 units of the pitch's centre in X.
        /// </summary>
        bool BallNearX()
        {
            if (mShootingUp)
            {
                if (Game.GameMan.MatchBall.mPos.Y > Game.PitchRend.WorldDims.Y - Game.PitchRend.GoalOffset + 5.0f)
                {
                    if ( Math.Abs( Game.PitchRend.WorldDims.X * 0.5f - Game.GameMan.MatchBall.mPos.X ) < 10.0f )
                    {
                        return true;
                    }
                }
            }
            else
            {
                if (Game.GameMan.MatchBall.mPos.Y < Game.PitchRend.GoalOffset - 5.0f)
                {
                    if ( Math.Abs(Game.PitchRend.WorldDims.X * 0.5f - Game.GameMan.MatchBall.mPos.X) < 10.0f )
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Strict comparison, so a ball exactly on halfway counts as the other half.
        /// </summary>
        public bool BallIsInOurHalf()
        {
            if (mShootingUp)
            {
                if (Game.GameMan.MatchBall.mPos.Y < Game.PitchRend.WorldDims.Y * 0.5f)
                {
                    return true;
                }
            }
            else
            {
                if (Game.GameMan.MatchBall.mPos.Y > Game.PitchRend.WorldDims.Y * 0.5f)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when the ball is at least 18.288 units past halfway toward the opponent goal and at
        /// least 9.144 from each side line. Example with WorldDims (60, 100) while shooting up: y
        /// at least 68.288 and x between 9.144 and 50.856.
        /// </summary>
        public bool BallInAttackArea()
        {
            if (mShootingUp)
            {
                if (Game.GameMan.MatchBall.mPos.Y < Game.PitchRend.WorldDims.Y * 0.5f + 18.288f)
                {
                    return false;
                }
                if (Game.GameMan.MatchBall.mPos.X > Game.PitchRend.WorldDims.X - 9.144f)
                {
                    return false;
                }
                if (Game.GameMan.MatchBall.mPos.X < 9.144f )
                {
                    return false;
                }
                return true;
            }
            else
            {
                if (Game.GameMan.MatchBall.mPos.Y > Game.PitchRend.WorldDims.Y * 0.5f - 18.288f)
                {
                    return false;
                }
                if (Game.GameMan.MatchBall.mPos.X > Game.PitchRend.WorldDims.X - 9.144f)
                {
                    return false;
                }
                if (Game.GameMan.MatchBall.mPos.X < 9.144f)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Gives the opponent a throw after a 500 delay, except in indoor, pro and training games.
        /// The spot is the ball position, moved outside the box when the ball lies in the
        /// opponent's attack area, which is our own end. The holder drops the ball and the whistle
        /// is played at the first official.
        /// </summary>
        private void TimingPenalty()
        {
            if (Game.GameMan.IndoorGame || Game.GameMan.ProGame || Game.GameMan.IsTrainingMatch())
            {
                return;
            }
            Game.GameMan.GameState = GameManager.eGameState.DelayBeforeSetPiece;
            Game.GameMan.GameStateChangeTimer = 500;
            if (mOpposition.BallInAttackArea())
            {
                Game.GameMan.mSetPiecePosn = Game.GameMan.GetPosOutsideBox(mOpposition.mShootingUp, ref Game.GameMan.MatchBall.mPos);
            }
            else
            {
                Game.GameMan.mSetPiecePosn = Game.GameMan.MatchBall.mPos;
            }
            Game.GameMan.mSetPiecePosn.Z = 0f;
            if (mHome)
            {
                Game.GameMan.mSetPiece = GameManager.eGameState.AwayThrow;
            }
            else
            {
                Game.GameMan.mSetPiece = GameManager.eGameState.HomeThrow;
            }
            if (Game.GameMan.MatchBall.mHeldBy != null)
            {
                Game.GameMan.MatchBall.mHeldBy.DropBall();
            }
            Game.GameMan.MatchBall.mState = Ball.BallStates.BallStateNormal;
            if (Game.AudioEnabled)
            {
                Game.GameMan.WhistleCue = Game.GameSoundBank.GetCue("Whistle");
                Game.GameMan.WhistleCue.Apply3D(Game.mAudioListener, Game.GameMan.mOfficials.mOfficials[0].mAudioEmitter);
                Game.GameMan.WhistleCue.Play();
            }
        }

        /// <summary>
        /// Outdoors, with at least 10 on the field and in play, tops up to 3 forward and 4 back
        /// among unpenalised players. Each shortfall picks the unforced player nearest halfway on
        /// the wrong side and overrides the Y of his move vector before normalising. His X is kept,
        /// so some sideways motion remains. The forced flags are cleared each call.
        /// </summary>
        private void ForceLegalPositions()
        {
            foreach (Player P in mPlayers)
            {
                P.mBeingForcedToOtherHalf = false;
            }


            if (Game.GameMan.IndoorGame)
            {
                return;
            }

            if (mPlayers.Count < 10)
            {
                return;
            }
            if (Game.GameMan.GameState != GameManager.eGameState.InPlay)
            {
                return;
            }

            

            int NumUp = 0;
            int NumBack = 0;

            foreach (Player P in mPlayers)
            {
                if (P.mSinBinTimer <= 0)
                {
                    if (P.GetPos().Y > Game.PitchRend.WorldDims.Y * 0.5f)
                    {
                        if (mShootingUp)
                        {
                            NumUp++;
                        }
                        else
                        {
                            NumBack++;
                        }
                    }
                    else
                    {
                        if (mShootingUp)
                        {
                            NumBack++;
                        }
                        else
                        {
                            NumUp++;
                        }
                    }
                }
            }

            if (NumUp < 3)
            {
                for (int i = 0; i < 3 - NumUp; i++)
                {
                    float BestOffBy = 10000.0f;
                    Player Who = null;
                    foreach (Player P in mPlayers)
                    {
                        if (!P.mBeingForcedToOtherHalf)
                        {
                            float Away = P.GetPos().Y - Game.PitchRend.WorldDims.Y * 0.5f;
                            if (mShootingUp)
                            {
                                if (Away < 0.0f)
                                {
                                    if (-Away < BestOffBy)
                                    {
                                        BestOffBy = -Away;
                                        Who = P;
                                    }
                                }
                            }
                            else
                            {
                                if (Away > 0.0f)
                                {
                                    if (Away < BestOffBy)
                                    {
                                        BestOffBy = Away;
                                        Who = P;
                                    }
                                }
                            }
                        }
                    }
                    Who.mBeingForcedToOtherHalf = true;
                    if (mShootingUp)
                    {
                        Who.mMoveVec.Y = 1.2f;
                    }
                    else
                    {
                        Who.mMoveVec.Y = -1.2f;
                    }
                    GameManager.SafeNormalize(ref Who.mMoveVec);
                }
            }
            if (NumBack < 4)
            {
                for (int i = 0; i < 4 - NumBack; i++)
                {
                    float BestOffBy = 10000.0f;
                    Player Who = null;
                    foreach (Player P in mPlayers)
                    {
                        if (!P.mBeingForcedToOtherHalf)
                        {
                            float Away = P.GetPos().Y - Game.PitchRend.WorldDims.Y * 0.5f;
                            if (mShootingUp)
                            {
                                if (Away > 0.0f)
                                {
                                    if (Away < BestOffBy)
                                    {
                                        BestOffBy = Away;
                                        Who = P;
                                    }
                                }
                            }
                            else
                            {
                                if (Away < 0.0f)
                                {
                                    if (-Away < BestOffBy)
                                    {
                                        BestOffBy = -Away;
                                        Who = P;
                                    }
                                }
                            }
                        }
                    }
                    Who.mBeingForcedToOtherHalf = true;
                    if (mShootingUp)
                    {
                        Who.mMoveVec.Y = -1.2f;
                    }
                    else
                    {
                        Who.mMoveVec.Y = 1.2f;
                    }
                    GameManager.SafeNormalize(ref Who.mMoveVec);
                }
            }
        }

        /// <summary>
        /// Each squad member, bench included, has a 60% chance to overlay the celebration clip,
        /// mirrored to match its current pose.
        /// </summary>
        public void PlayCelebAnims()
        {
            foreach (Player P in mSquad)
            {
                if (Game.GameMan.SetPieceRand.NextDouble() < 0.6)
                {
                    P.mAnimationPlayer.StartOverlay(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eCeleb], P.CurrentlyMirrored());
                }
            }
        }

        public void UpdateBench()
        {
            foreach (Player p in mBench)
            {
                p.BenchUpdate();
            }
        }

        /// <summary>
        /// Per-frame driver. It resets the pass streak and double team when play stops or the
        /// opponent has the ball, runs substitutions, then the possession timers (in play, outside
        /// training). Next come the nearest player, controller checks, and the target passes in
        /// order: formation, offence, ball reaction, runners, marking. It then updates the field
        /// and bench, forces legal halves and handles change-player requests.
        /// </summary>
        public void Update()
        {
            if ( mOpposition.WeHaveOrHadTheBall() || Game.GameMan.GameState != GameManager.eGameState.InPlay )
            {
                NumPassesInARowCompleted = 0;
            }
            if (Game.GameMan.GameState != GameManager.eGameState.InPlay)
            {
                DoubleTeamCalled = false;
            }
            MakeAnySubstitutes();
            if (Game.GameMan.GameState == GameManager.eGameState.InPlay && !Game.GameMan.IsTrainingMatch())
            {
                // TimeSinceAtX grows by the frame time every in-play frame and is reset below.
                TimeSinceAtX = TimeSinceAtX + (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                if (WeHaveOrHadTheBall())
                {
                    if (BallNearX())
                    {
                        TimeSinceAtX = 0.0f;
                    }
                    if (BallIsInOurHalf())
                    {
                        BallOutOfHalfTimer += Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                    }
                    else
                    {
                        HasBeenInOppositionsHalfDuringThisPossesion = true;
                        BallOutOfHalfTimer = 0.0;
                    }
                    // Over 20 seconds in our own half with the ball gives a penalty. TimingPenalty
                    // moves the game out of InPlay, which stops this block running on later
                    // frames.
                    if (BallOutOfHalfTimer > 20.0)
                    {
                        TimingPenalty();
                    }
                    if (HasBeenInOppositionsHalfDuringThisPossesion)
                    {
                        // Once in their half, over 10 seconds outside the attack area brings the
                        // penalty and, when allowed, a commentary line; indoor, pro and training
                        // games are exempt.
                        if (!BallInAttackArea())
                        {
                            BallOutOfAttackBoxTime += Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                            if (BallOutOfAttackBoxTime > 10.0 && !Game.GameMan.IndoorGame && !Game.GameMan.ProGame && !Game.GameMan.IsTrainingMatch())
                            {
                                if (Game.GameMan.CanIPlayCommentary(1.0f))
                                {
                                    Game.GameMan.CommentaryCue = Game.CommentarySoundBank.GetCue("10SecsOutOfBoxPenalty");
                                    Game.GameMan.CommentaryCue.Play();
                                }
                                TimingPenalty();
                            }
                        }
                        else
                        {
                            BallOutOfAttackBoxTime = 0.0;
                        }
                    }
                }
                else
                {
                    TimeSinceAtX = 100.0f;
                    BallOutOfAttackBoxTime = 0.0;
                    BallOutOfHalfTimer = 0.0;
                    HasBeenInOppositionsHalfDuringThisPossesion = false;
                }
                // Holding within 3 units of our own goal for over 4 seconds also brings the
                // penalty.
                if (HeldInArea())
                {
                    BallInAreaTimer += Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                    if (BallInAreaTimer > 4.0)
                    {
                        TimingPenalty();
                    }
                }
                else
                {
                    BallInAreaTimer = 0.0;
                }
            }
            else
            {
                BallOutOfAttackBoxTime = 0.0;
                BallInAreaTimer = 0.0;
                HasBeenInOppositionsHalfDuringThisPossesion = false;
            }
            // Cleared every frame for each field player.
            foreach (Player P in mPlayers)
            {
                P.DontSlowToTarget = false;
            }

            CalcPlayerDists();
            if (NumHumanPlayers > 0)
            {
                SanityCheckPlayerChange();
            }
            // Later passes overwrite targets from earlier ones, so this order decides which rule
            // wins for a player touched by several.
            UpdateTargetPosns();
            UpdateOffensiveFormations();
            // The AI reaction runs only when NearestPlayer has no controller, and with humans only
            // while we do not hold the ball.
            if (NearestPlayer.mPlayerControlled == -1)
            {
                if (!WeHaveTheBall() || NumHumanPlayers == 0)
                {
                    UpdateAIBallReaction();
                }
            }
            UpdateAuxiliaryReactions();
            UpdateMan2ManDefending();
            if (!WeHaveTheBall())
            {
                CurrPassTarget = null;
            }

            foreach (Player P in mPlayers)
            {
                P.Update();
            }
            foreach (Player p in mBench)
            {
                p.BenchUpdate();
            }

            // Runs after the player updates and writes their move vectors directly.
            ForceLegalPositions();

            if ( NumHumanPlayers > 0 )
            {
                foreach (Player P in mPlayers)
                {
                    // A player who asks for a change without the ball hands their controller to
                    // another player.
                    if ((P.Actions & (int)Player.ActionBits.eChangePlayer) > 0)
                    {
                        if ( ( Game.GameMan.MatchBall.mHeldBy != P || Game.GameMan.MatchBall.mState != Ball.BallStates.BallStateHeld ))
                        {
                            CheckForPlayerChange(true, P.mPlayerControlled, null);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Prefers the last player of ours to touch the ball, when play is on or the pending set
        /// piece is not ours. Failing that, with exactly one human it returns that human's player,
        /// otherwise NearestPlayer.
        /// </summary>
        public Player GetLastControlledPlayer()
        {
            if ( mPlayers.Count > 0 )
            {
                if (Game.GameMan.GameState == GameManager.eGameState.InPlay || !mPlayers[0].IsOurSetPiece())
                {
                    if (Game.GameMan.MatchBall.LastTouchedBy != null && Game.GameMan.MatchBall.LastTouchedBy.mHome == mHome)
                    {
                        return Game.GameMan.MatchBall.LastTouchedBy;
                    }
                }
            }

            if (NumHumanPlayers == 1)
            {
                foreach (Player P in mPlayers)
                {
                    if (P.mPlayerControlled != -1)
                    {
                        return P;
                    }
                }
            }
            return NearestPlayer;
        }

        /// <summary>
        /// Draws field players first, then the bench.
        /// </summary>
        public void Render()
        {
            for (int i = 0; i < mPlayers.Count; i++)
            {
                Player p = mPlayers[i];
                p.Render();
            }

            for (int i = 0; i < mBench.Count; i++)
            {
                Player p = mBench[i];
                p.Render();
            }
        }

        /// <summary>
        /// Serializable counters for matches and careers, with one ownership flag per equipment
        /// index, up to 64.
        /// </summary>
        [Serializable]
        public class Stats
        {
            public const int MaxNumEquipmentBits = 64;
            public bool[] EquipmentOwned = new bool[MaxNumEquipmentBits];
            public int NumPassesAttempted;
            public int NumPassesCompleted;
            public int NumShots;
            public int NumShotsOnTarget;
            public int NumGroundBallsPickedUp;
            public int NumForcedTurnovers;
            public int NumFaceOffsWon;
            public int NumFaceOffsLost;
            public double TimeOfPossesion;
            public int NumGoalsScored;
            public int Assists;
            public int NumSaves;
            public int NumWins;
            public int NumLosses;
            public int NumTies;
            public int Money;
            public int CareerEarnings;

            /// <summary>
            /// Earnings rates: 150 per win, 75 per tie, 3 per face-off won, shot, ground ball or
            /// forced turnover, 5 per goal, assist or save, 1 per pass attempted, and -2 per
            /// incomplete pass.
            /// </summary>
            public int WinMoney()
            {
                return (150 * NumWins);
            }
            public int TieMoney()
            {
                return (75 * NumTies);
            }
            public int FaceOffMoney()
            {
                return (3 * NumFaceOffsWon);
            }
            public int PassMoney()
            {
                return (NumPassesAttempted);
            }
            /// <summary>
            /// Completions above attempts are clamped to no turnovers, so the term never pays a
            /// bonus.
            /// </summary>
            public int TurnoverMoney()
            {
                int Turnovers = NumPassesAttempted - NumPassesCompleted;
                if (Turnovers < 0)
                {
                    Turnovers = 0;
                }
                return (Turnovers * -2);
            }
            public int ShotMoney()
            {
                return (3 * NumShots);
            }
            public int GoalMoney()
            {
                return (5 * NumGoalsScored);
            }
            public int GroundBallMoney()
            {
                return (3 * NumGroundBallsPickedUp);
            }
            public int ForcedTurnoverMoney()
            {
                return (3 * NumForcedTurnovers);
            }
            public int AssistMoney()
            {
                return (5 * Assists);
            }
            public int SaveMoney()
            {
                return (5 * NumSaves);
            }

            /// <summary>
            /// Adds to Money rather than replacing it, so a second call counts the same stats
            /// again; CareerEarnings is untouched. Example: 1 win, 10 passes with 8 completed and 2
            /// goals give 150 + 10 + 10 - 4 = 166.
            /// </summary>
            public void CalcMoneyFromStats()
            {
                Money += WinMoney();
                Money += TieMoney();
                Money += FaceOffMoney();
                Money += PassMoney();
                Money += ShotMoney();
                Money += GoalMoney();
                Money += GroundBallMoney();
                Money += ForcedTurnoverMoney();
                Money += AssistMoney();
                Money += SaveMoney();
                Money += TurnoverMoney();
            }

            /// <summary>
            /// Marks as owned the Rookie-ranked item of each equipment type, found by
            /// GetIndexOfType.
            /// </summary>
            public void GiveBaseEquipment()
            {
                for (int i = 0; i < (int)Equipment.EquipmentType.eNumEquipmentTypes; i++)
                {
                    int Item = Game.GameMan.mEquipment.GetIndexOfType((int)Equipment.GameRanking.Rookie,(Equipment.EquipmentType)i );
                    EquipmentOwned[Item] = true;
                }
            }

            /// <summary>
            /// Clears every flag and counter, money and career earnings included. GiveBaseEquipment
            /// runs after the clear so the base items stay owned.
            /// </summary>
            public void Reset()
            {
                for (int i = 0; i < MaxNumEquipmentBits; i++)
                {
                    EquipmentOwned[i] = false;
                }
                GiveBaseEquipment();
                NumPassesAttempted = 0;
                NumPassesCompleted = 0;
                NumShots = 0;
                NumShotsOnTarget = 0;
                NumGroundBallsPickedUp = 0;
                NumForcedTurnovers = 0;
                NumFaceOffsWon = 0;
                NumFaceOffsLost = 0;
                TimeOfPossesion = 0.0;
                NumGoalsScored = 0;
                Assists = 0;
                NumSaves = 0;
                NumWins = 0;
                NumLosses = 0;
                NumTies = 0;
                Money = 0;
                CareerEarnings = 0;
            }

            /// <summary>
            /// Adds another Stats into this one, money and career earnings included; equipment
            /// ownership becomes the union of both.
            /// </summary>
            public void Add(Stats StatsToAdd)
            {
                NumPassesAttempted += StatsToAdd.NumPassesAttempted;
                NumPassesCompleted += StatsToAdd.NumPassesCompleted;
                NumShots += StatsToAdd.NumShots;
                NumShotsOnTarget += StatsToAdd.NumShotsOnTarget;
                NumGroundBallsPickedUp += StatsToAdd.NumGroundBallsPickedUp;
                NumForcedTurnovers += StatsToAdd.NumForcedTurnovers;
                NumFaceOffsWon += StatsToAdd.NumFaceOffsWon;
                NumFaceOffsLost += StatsToAdd.NumFaceOffsLost;
                TimeOfPossesion += StatsToAdd.TimeOfPossesion;
                NumGoalsScored += StatsToAdd.NumGoalsScored;
                Assists += StatsToAdd.Assists;
                NumSaves += StatsToAdd.NumSaves;
                NumWins += StatsToAdd.NumWins;
                NumLosses += StatsToAdd.NumLosses;
                NumTies += StatsToAdd.NumTies;
                Money += StatsToAdd.Money;
                for (int i = 0; i < MaxNumEquipmentBits; i++)
                {
                    if (EquipmentOwned[i] || StatsToAdd.EquipmentOwned[i])
                    {
                        EquipmentOwned[i] = true;
                    }
                    else
                    {
                        EquipmentOwned[i] = false;
                    }
                }
                CareerEarnings += StatsToAdd.CareerEarnings;
            }
        }
    }
}
