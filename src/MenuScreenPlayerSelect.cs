/*
 * Per-frame update and render handlers for the network lobby, main menu, team edit, formation,
 * player select and substitution screens of the menu. Each update compares Game.CurrentPadState
 * and Game.CurrentKeyboardState with last frame's state, so an action fires only on the frame a
 * button or key goes down. Most handlers call DefaultUpdate for common menu navigation. Selection
 * and countdown state live on Game.MenuMan (PlayerSelectIndex, TeamLineIndex,
 * GameStartCountUpCounter), which is how the update methods and PlayerSelectRender share it across
 * frames. Work on the network session is done while holding a lock on the session object.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Content;


namespace Lacrosse
{
    public partial class MenuScreen
    {
        /// <summary>
        /// def for lobby screen update
        /// </summary>  

        public void LobbyUpdate()
        {
            // With no session the lobby behaves like a plain menu through DefaultUpdate. With a
            // session, every step runs inside one lock on the session object. Monitor locks are
            // reentrant on the same thread, so the nested lock in SanityCheckTeamControllers does
            // not block.
            if (Game.GameMan.GameNet.NetSession != null)
            {
                lock (Game.GameMan.GameNet.NetSession)
                {

                    // Runs before the ready checks and gamer counts below, which read session
                    // state.
                    Game.GameMan.GameNet.UpdateNetworkGame();
                    if (Game.GameMan.NetworkGame)
                    {
                        // Only in a network game are controller slots beyond the session's gamer
                        // count cleared.
                        SanityCheckTeamControllers();
                    }
                    foreach (LocalNetworkGamer local in Game.GameMan.GameNet.NetSession.LocalGamers)
                    {
                        // The gamer's PlayerIndex selects its entry in the per-pad state arrays,
                        // so each local gamer is driven only by their own pad.
                        int i = (int)local.SignedInGamer.PlayerIndex;
                        if (Game.CurrentPadState[i].Buttons.A == ButtonState.Pressed)
                        {
                            // Ready is set only on the frame A goes down and only if the gamer is
                            // not already ready, so holding A does nothing more.
                            if ((Game.LastPadState[i].Buttons.A != ButtonState.Pressed) && (!local.IsReady))
                            {
                                local.IsReady = true;

                            }
                        }
                        if (Game.CurrentPadState[i].Buttons.B == ButtonState.Pressed)
                        {

                            // B only un-readies a gamer who is ready. A B press from a gamer who
                            // is not ready falls through to the checks below.
                            if ((Game.LastPadState[i].Buttons.B != ButtonState.Pressed) && (local.IsReady))
                            {

                                local.IsReady = false;
                                // Returning here skips the remaining local gamers, the countdown
                                // and TeamSelectUpdate for this frame.
                                return;

                            }
                        }
                    }

                    bool AllReady = Game.GameMan.GameNet.NetSession.IsEveryoneReady;

                    // The countdown needs every gamer ready and at least two gamers in the
                    // session, local and remote together, so a lone ready gamer can never start a
                    // game.
                    if (AllReady && Game.GameMan.GameNet.NetSession.AllGamers.Count > 1)
                    {
                        // The counter is zero only on the first frame of a countdown, so
                        // PreStartNetworkGame runs once per countdown.
                        if (Game.MenuMan.GameStartCountUpCounter == 0)
                        {
                            Game.GameMan.GameNet.PreStartNetworkGame();
                        }
                        // Adds this frame's elapsed milliseconds. The start fires on the first
                        // frame the total goes past MenuManager.GameStartCountLength. At about
                        // 16.7 ms per frame, a length of 3000 would take about 180 frames.
                        Game.MenuMan.GameStartCountUpCounter += (float)(Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds);
                        if (Game.MenuMan.GameStartCountUpCounter > MenuManager.GameStartCountLength)
                        {
                            Game.MenuMan.SGFunc();
                            Game.GameMan.GameNet.StartNetworkGame();
                            // Resetting the counter after the start means a later lobby countdown
                            // begins from zero and calls PreStartNetworkGame again.
                            Game.MenuMan.GameStartCountUpCounter = 0;
                        }

                    }
                    else
                    {

                        // If anyone un-readies or the session drops to one gamer, the countdown
                        // restarts from zero. Team selection input is handled only while the
                        // countdown is not running.
                        Game.MenuMan.GameStartCountUpCounter = 0;
                        TeamSelectUpdate();
                    }

                }
            }
            else
            {



                DefaultUpdate();
            }
        }
        /// <summary>
        /// Async callback for the storage device selector. It completes the Guide operation and
        /// stores the chosen device in Game.SaveDevice.
        /// </summary>
        void GetDevice(IAsyncResult result)
        {
            Game.SaveDevice = Guide.EndShowStorageDeviceSelector(result);
        }

        public void MainMenuUpdate()
        {
            // Starts the second loading thread once, only after the first load is done. The
            // started flag is set before Start, so later frames skip this block; a Thread cannot
            // be started twice.
            if (Game.GameMan.LoadingCompleted && !Game.GameMan.SecondLoadingCompleted && !Game.GameMan.SecondLoadingStarted)
            {
                Game.GameMan.SecondLoadingStarted = true;
                Game.GameMan.SecondLoadingThread.Start();
            }

            // Once the game is no longer in trial mode, the menu item that opens the marketplace
            // is removed and the flag is cleared. The break is required because removing from the
            // list would break the running foreach.
            if (Game.MenuMan.UpgradeOfferOnMainMenu && !Guide.IsTrialMode)
            {
                foreach (MenuItem item in Game.MenuMan.MainMenu.Items)
                {
                    if (item.SelectedFunction == Game.MenuMan.ShowMarket)
                    {
                        Game.MenuMan.UpgradeOfferOnMainMenu = false;
                        Game.MenuMan.MainMenu.Items.Remove(item);
                        break;

                    }
                }
            }
            // The update dialog is shown at most once. If the server version is invalid or not
            // newer, the check stays incomplete and is repeated every frame.
            if (!Game.MenuMan.mUpdateCheckCompleted)
            {
                if (Game.ServerVersionValid)
                {
                    if (Game.ServerVersion > Game.GameVersion)
                    {
                        Game.MenuMan.PopUpdateDialog();
                        Game.MenuMan.mUpdateCheckCompleted = true;
                    }
                }
            }

            // Opens the marketplace only for the signed-in gamer on the pad that last drove the
            // menu, and only if that gamer may purchase content. The flag is cleared even when no
            // gamer matched, so this is a single attempt.
            if ((Game.MenuMan.ShowBuyDialogIfPadValid) && (!Guide.IsVisible) && (Guide.IsTrialMode))
            {
                foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                {
                    if ((gamer.PlayerIndex == Game.MenuMan.mLastMenuController) && (gamer.Privileges.AllowPurchaseContent))
                    {
                        Guide.ShowMarketplace(gamer.PlayerIndex);
                    }
                }
                Game.MenuMan.ShowBuyDialogIfPadValid = false;
            }

            // Every frame on the main menu turns pitch rendering off and clears the network-game
            // flag.
            Game.PitchRend.mActive = false;
            Game.GameMan.NetworkGame = false;

            DefaultUpdate();
        }
        public void EditMenuUpdate()
        {
            // Presence is set every frame for every signed-in gamer.
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                gamer.Presence.PresenceMode = GamerPresenceMode.ChoosingTeam;
            }
            // Every pad is checked. A shoulder press steps team 0's definition back (left) or
            // forward (right). Two pads pressing in the same frame each apply a step.
            for (int i = 0; i < Game.CurrentPadState.Length; i++)
            {
                if (Game.CurrentPadState[i].Buttons.LeftShoulder == ButtonState.Pressed)
                {
                    if (Game.LastPadState[i].Buttons.LeftShoulder != ButtonState.Pressed)
                    {
                        Game.GameMan.ChangeTeamDef(0, -1);
                    }
                }

                if (Game.CurrentPadState[i].Buttons.RightShoulder == ButtonState.Pressed)
                {
                    if (Game.LastPadState[i].Buttons.RightShoulder != ButtonState.Pressed)
                    {
                        Game.GameMan.ChangeTeamDef(0, 1);
                    }
                }
            }


            // The title is read after the changes above, so a new team name shows on the same
            // frame.
            Title = Game.GameMan.HomeTeam.TeamDefinition.TeamName;
            DefaultUpdate();
        }

        /// <summary>
        /// Wraps TeamLineIndex within 0..2 for steps of one. For example, 2 + 1 gives 0 and 0 - 1
        /// gives 2.
        /// </summary>
        void NextLine(int delta)
        {
            Game.MenuMan.TeamLineIndex += delta;
            if (Game.MenuMan.TeamLineIndex >= 3)
            {
                Game.MenuMan.TeamLineIndex = 0;
            }
            if (Game.MenuMan.TeamLineIndex < 0)
            {
                Game.MenuMan.TeamLineIndex = 2;
            }
        }
        /// <summary>
        /// The list spans on-field players followed by bench players. With 10 players and 4 on the
        /// bench, l is 14: index 13 + 1 wraps to 0 and 0 - 1 wraps to 13.
        /// </summary>
        void NextPlayer(int delta, Team OurTeam)
        {
            int l = OurTeam.mPlayers.Count + OurTeam.mBench.Count;
            Game.MenuMan.PlayerSelectIndex += delta;
            if (Game.MenuMan.PlayerSelectIndex >= l)
            {
                Game.MenuMan.PlayerSelectIndex = 0;
            }
            if (Game.MenuMan.PlayerSelectIndex < 0)
            {
                Game.MenuMan.PlayerSelectIndex = l - 1;
            }
        }
        /// <summary>
        /// Same wrapping as the Team overload, bounded by the definition's PlayerInfo count. If
        /// that count is zero, stepping down leaves the index at -1.
        /// </summary>
        void NextPlayer(int delta, TeamDef OurTeam)
        {
            int l = OurTeam.PlayerInfo.Count;
            Game.MenuMan.PlayerSelectIndex += delta;
            if (Game.MenuMan.PlayerSelectIndex >= l)
            {
                Game.MenuMan.PlayerSelectIndex = 0;
            }
            if (Game.MenuMan.PlayerSelectIndex < 0)
            {
                Game.MenuMan.PlayerSelectIndex = l - 1;
            }
        }
        /// <summary>
        /// DefaultUpdate runs first. Then an A press on any pad, or Enter on the keyboard, returns
        /// to the screen stored in the current screen's mScreenToReturnTo.
        /// </summary>
        public void FormationUpdate()
        {
            DefaultUpdate();

            for (int i = 0; i < Game.CurrentPadState.Length; i++)
            {
                if (Game.CurrentPadState[i].Buttons.A == ButtonState.Pressed)
                {
                    if (Game.LastPadState[i].Buttons.A != ButtonState.Pressed)
                    {
                        Game.MenuMan.ChangeToScreen(Game.MenuMan.CurrentScreen.mScreenToReturnTo);
                    }
                }
            }
            if (Game.CurrentKeyboardState.IsKeyDown(Keys.Enter) && !Game.LastKeyboardState.IsKeyDown(Keys.Enter))
            {
                Game.MenuMan.ChangeToScreen(Game.MenuMan.CurrentScreen.mScreenToReturnTo);

            }
        }
        /// <summary>
        /// Maps a roster index to a position label with a trailing space, so it can be prefixed to
        /// the player name. Indices past 10 get three blank spaces.
        /// </summary>
        string PositionString(int i)
        {
            switch (i)
            {
                case 0:
                    return "GK ";
                case 1:
                    return "D1 ";
                case 2:
                    return "D2 ";
                case 3:
                    return "D3 ";
                case 4:
                    return "M1 ";
                case 5:
                    return "M2 ";
                case 6:
                    return "M3 ";
                case 7:
                    return "A1 ";
                case 8:
                    return "A2 ";
                case 9:
                    return "A3 ";
                case 10:
                    return "LSM ";
                default:
                    return "   ";
            }
        }
        /// <summary>
        /// Draws the home team roster as a scrolling list of at most 16 rows, each with a name and
        /// five stars. The parameter is not read.
        /// </summary>
        public void PlayerSelectRender(bool ignored)
        {
            DefaultRender(false);

            Color OtherSelCol = Game.MenuMan.HeadColour;
            Color MaxCol = Color.White;
            Color ScrollBarC = new Color(181, 178, 150, 150);
            Color ThisCol;


            // Names start 500 px left of screen centre at y 220. The star column starts 50 px left
            // of centre, and each star is 20 px square.
            Vector2 StatsLoc = new Vector2((GetRenderWidth() * 0.5f) - 500, 220);
            Vector2 StatsLocTwo = new Vector2(0, 0);
            Game.MenuMan.FontSpriteBatch.Begin();
            float StarSize = 20;
            float StarWidth = GetRenderWidth() * 0.5f - 50;

            int LinesToShow = Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo.Count;
            int selLineIndex = Game.MenuMan.PlayerSelectIndex;
            int displayOffsetIndex = 0;
            int linesToDisplay = 16;
            int linesHandled = 0;
            // Keeps the selection on the bottom visible row once it passes the window. For
            // example, selection 20 gives offset 5, so rows 5 to 20 are shown.
            if (selLineIndex >= linesToDisplay)
            {
                displayOffsetIndex = selLineIndex - linesToDisplay + 1;
            }
            // The scroll bar appears only when the roster has more than 16 entries. The track is
            // one line wide, 16 lines tall, and sits 16 px right of the fifth star.
            if (LinesToShow > linesToDisplay)
            {
                Rectangle ScrollBar = new Rectangle();
                ScrollBar.Width = Game.MenuMan.DirtyEgo.LineSpacing;
                ScrollBar.Height = Game.MenuMan.DirtyEgo.LineSpacing * linesToDisplay;
                ScrollBar.X = (int)(StarWidth + StarSize * 5 + 16);
                ScrollBar.Y = (int)StatsLoc.Y;
                Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.ScrollBar, ScrollBar, ScrollBarC);
                // The thumb is 80% of the track width, shifted right by a tenth of the track width
                // to centre it. Its height is 16/count of the track, and its top is offset/count
                // down the track. With 32 players and offset 16, the thumb is half the track and
                // fills the lower half.
                ScrollBar.Width = (int)(ScrollBar.Width * 0.8f);
                ScrollBar.Height = (int)(ScrollBar.Height * (float)linesToDisplay / LinesToShow);
                ScrollBar.X = ScrollBar.X + (int)(ScrollBar.Width / 8);
                float fractionOfBar = (float)displayOffsetIndex / (float)LinesToShow;
                ScrollBar.Y = ScrollBar.Y + (int)(fractionOfBar * Game.MenuMan.DirtyEgo.LineSpacing * linesToDisplay);
                Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.ScrollBar, ScrollBar, MaxCol);

            }

            // Rows before the offset are skipped by counting down the local copy of the offset.
            // After 16 drawn rows the remaining iterations do nothing.
            for (int i = 0; i < Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo.Count; i++)
            {
                if (displayOffsetIndex > 0)
                {
                    displayOffsetIndex--;
                    continue;
                }
                if (linesHandled >= linesToDisplay)
                {
                    continue;
                }
                linesHandled++;
                // The selected row uses HeadColour and the others use DeSelColour. ThisCol also
                // tints that row's stars.
                if (i == Game.MenuMan.PlayerSelectIndex)
                {

                    ThisCol = OtherSelCol;
                    Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, PositionString(i) + Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[i].mName), StatsLoc, ThisCol, 0f, StatsLocTwo, 1f, SpriteEffects.None, 0);
                }
                else
                {
                    ThisCol = Game.MenuMan.DeSelColour;
                    Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, PositionString(i) + Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[i].mName), StatsLoc, Game.MenuMan.DeSelColour, 0f, StatsLocTwo, 1f, SpriteEffects.None, 0);
                }

                Rectangle BarRect = new Rectangle();
                // Stars sit 13 px below the top of the text row.
                BarRect.Y = (int)StatsLoc.Y + 13;
                BarRect.Width = BarRect.Height = (int)StarSize;
                for (int j = 0; j < 5; j++)
                {

                    BarRect.X = (int)(StarWidth + (j * StarSize));
                    // Stars below the integer part of the rating are drawn filled. For rating 3.4,
                    // stars 0 to 2 are filled, star 3 is drawn as an empty star overlaid by a
                    // filled star at alpha about 102 (0.4 × 255), and star 4 is empty because its
                    // fraction is -0.6.
                    if ((int)Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[i].mStarRating > j)
                    {
                        
                        Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mFilledStarTex, BarRect, ThisCol);
                    }
                    else
                    {
                        
                        float fractionRemaining = Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[i].mStarRating - j;
                        if (fractionRemaining > 0)
                        {
                            Color thisColWithAlpha = new Color(ThisCol.R, ThisCol.G, ThisCol.B, (byte)(fractionRemaining * 255));
                            Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mEmptyStarTex, BarRect, ThisCol);
                            Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mFilledStarTex, BarRect, thisColWithAlpha);
                        }
                        else
                        {
                             Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mEmptyStarTex, BarRect, ThisCol);
                        }
                    }
                }

                // Only drawn rows advance the position, by the font's line spacing.
                StatsLoc.Y += Game.MenuMan.DirtyEgo.LineSpacing;
            }
            Game.MenuMan.FontSpriteBatch.End();

        }
        /// <summary>
        /// Input is ignored while the Guide overlay is up, so presses meant for it do not move the
        /// selection or delete players.
        /// </summary>
        public void PlayerSelectUpdate()
        {
            if (Guide.IsVisible)
            {
                return;
            }

            DefaultUpdate();
            for (int i = 0; i < Game.CurrentPadState.Length; i++)
            {
                // A down step is a D-pad press or the left stick crossing below -0.5 from strictly
                // above it. Each pad is checked separately, so two pads can each move the
                // selection in the same frame.
                if ((Game.CurrentPadState[i].DPad.Down == ButtonState.Pressed && Game.LastPadState[i].DPad.Down != ButtonState.Pressed) ||
                    (Game.CurrentPadState[i].ThumbSticks.Left.Y < -0.5f && Game.LastPadState[i].ThumbSticks.Left.Y > -0.5f))
                {
                    Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                    Game.MenuMan.MenuSoundCue.Play();

                    // Moving past the last player wraps to 0. Moving up from 0 wraps to the last
                    // player, which is -1 if the roster is empty.
                    Game.MenuMan.PlayerSelectIndex++;
                    if (Game.MenuMan.PlayerSelectIndex >= Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo.Count)
                    {
                        Game.MenuMan.PlayerSelectIndex = 0;
                    }
                }

                if ((Game.CurrentPadState[i].DPad.Up == ButtonState.Pressed && Game.LastPadState[i].DPad.Up != ButtonState.Pressed) ||
                    (Game.CurrentPadState[i].ThumbSticks.Left.Y > 0.5f && Game.LastPadState[i].ThumbSticks.Left.Y < 0.5f))
                {
                    Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                    Game.MenuMan.MenuSoundCue.Play();
                    Game.MenuMan.PlayerSelectIndex -= 1;
                    if (Game.MenuMan.PlayerSelectIndex < 0)
                    {
                        Game.MenuMan.PlayerSelectIndex = Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo.Count - 1;
                    }
                }
            }

            // The arrow keys repeat the pad navigation for the keyboard.
            if (Game.CurrentKeyboardState.IsKeyDown(Keys.Down) && !Game.LastKeyboardState.IsKeyDown(Keys.Down))
            {
                Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                Game.MenuMan.MenuSoundCue.Play();

                Game.MenuMan.PlayerSelectIndex++;
                if (Game.MenuMan.PlayerSelectIndex >= Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo.Count)
                {
                    Game.MenuMan.PlayerSelectIndex = 0;
                }
            }
            if (Game.CurrentKeyboardState.IsKeyDown(Keys.Up) && !Game.LastKeyboardState.IsKeyDown(Keys.Up))
            {
                Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                Game.MenuMan.MenuSoundCue.Play();
                Game.MenuMan.PlayerSelectIndex -= 1;
                if (Game.MenuMan.PlayerSelectIndex < 0)
                {
                    Game.MenuMan.PlayerSelectIndex = Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo.Count - 1;
                }
            }

            // P removes the selected player from the home team definition. The selection then
            // moves to the previous entry, clamped at 0. For example, removing index 0 leaves the
            // selection at 0, which now holds the former index 1.
            if (Game.CurrentKeyboardState.IsKeyDown(Keys.P) && !Game.LastKeyboardState.IsKeyDown(Keys.P)
                && Game.MenuMan.PlayerSelectIndex < Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo.Count)
            {
                Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo.Remove(Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex]);
                Game.MenuMan.PlayerSelectIndex--;
                if (Game.MenuMan.PlayerSelectIndex < 0)
                {
                    Game.MenuMan.PlayerSelectIndex = 0;
                }
            }
        }
        /// <summary>
        /// Draws the same five stars as PlayerSelectRender at Loc, using StarWidth-sized squares.
        /// Partial stars fade in by the fractional part of the rating. It draws with
        /// FontSpriteBatch, so it must be called between that batch's Begin and End.
        /// </summary>
        void RenderStars(Vector2 Loc, float starrating, float StarWidth, Color ColToRender)
        {
            Rectangle BarRect = new Rectangle();
            BarRect.Y = (int)Loc.Y;
            int X = (int)Loc.X;
            BarRect.Width = BarRect.Height = (int)StarWidth;
            for (int j = 0; j < 5; j++)
            {

                BarRect.X = (int)(X + (j * StarWidth));
                if ((int)starrating > j)
                {


                    Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mFilledStarTex, BarRect, ColToRender);
                }
                else
                {

                    float fractionRemaining = starrating - j;
                    if (fractionRemaining > 0)
                    {
                        Color thisColWithAlpha = new Color(ColToRender.R, ColToRender.G, ColToRender.B, (byte)(fractionRemaining * 255));
                        Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mEmptyStarTex, BarRect, ColToRender);
                        Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mFilledStarTex, BarRect, thisColWithAlpha);
                    }
                    else
                    {
                        Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mEmptyStarTex, BarRect, ColToRender);
                    }
                }
            }

        }
        /// <summary>
        /// Returns true when a local gamer in the session is signed in on the given pad. Returns
        /// false when there is no session or no gamer matches.
        /// </summary>
        bool PadIsInNetSession(int padindex)
        {

            if (Game.GameMan.GameNet.NetSession != null)
            {
                lock (Game.GameMan.GameNet.NetSession)
                {
                    foreach (LocalNetworkGamer gamer in Game.GameMan.GameNet.NetSession.LocalGamers)
                    {
                        if ((int)gamer.SignedInGamer.PlayerIndex == padindex)
                        {
                            return true;
                            
                        }
                    }
                }
            }
            return false; 
        }
        /// <summary>
        /// Searches the signed-in gamers by pad index and returns the first match. Returns null if
        /// no one is signed in on that pad.
        /// </summary>
        SignedInGamer GetSignedInGamerForPadIndex(int index)
        {
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if ((int)gamer.PlayerIndex == index)
                {
                    return gamer;
                }
            }
            return null;
        }
        /// <summary>
        /// Sets Team to -1 for controller slots at or beyond the session's total gamer count,
        /// remote gamers included. With 2 gamers and 4 controllers, slots 2 and 3 are cleared. If
        /// there are at least as many gamers as controllers, nothing changes.
        /// </summary>
        void SanityCheckTeamControllers()
        {
            if (Game.GameMan.GameNet.NetSession != null)
            {
                lock (Game.GameMan.GameNet.NetSession)
                {

                    for (int i = Game.GameMan.GameNet.NetSession.AllGamers.Count; i < Game.GameMan.Controllers.Length; i++)
                    {
                        Game.GameMan.Controllers[i].Team = -1;
                    }
                }
            }
        }
        /// <summary>
        /// Input is ignored while the Guide is visible. Otherwise the home team is edited unless
        /// HomeController is false, in which case the away team is edited.
        /// </summary>
        public void SubstituteUpdate()
        {
            if (Guide.IsVisible)
            {
                return;
            }
            DefaultUpdate();

            Team OurTeam = Game.GameMan.HomeTeam;
            if (!Game.MenuMan.HomeController)
            {
                OurTeam = Game.GameMan.AwayTeam;
            }

            for (int i = 0; i < Game.CurrentPadState.Length; i++)
            {
                if ((Game.CurrentPadState[i].DPad.Down == ButtonState.Pressed && Game.LastPadState[i].DPad.Down != ButtonState.Pressed) ||
                    (Game.CurrentPadState[i].ThumbSticks.Left.Y < -0.5f && Game.LastPadState[i].ThumbSticks.Left.Y > -0.5f))
                {
                    // Up and down move the line cursor through 0, 1 and 2. The switches below map
                    // these to SwapOLines, SwapDLines and SwapGLines.
                    NextLine(1);
                    Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                    Game.MenuMan.MenuSoundCue.Play();
                }

                if ((Game.CurrentPadState[i].DPad.Up == ButtonState.Pressed && Game.LastPadState[i].DPad.Up != ButtonState.Pressed) ||
                    (Game.CurrentPadState[i].ThumbSticks.Left.Y > 0.5f && Game.LastPadState[i].ThumbSticks.Left.Y < 0.5f))
                {
                    NextLine(-1);

                    Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                    Game.MenuMan.MenuSoundCue.Play();
                }

                if ((Game.CurrentPadState[i].DPad.Left == ButtonState.Pressed && Game.LastPadState[i].DPad.Left != ButtonState.Pressed) ||
                    (Game.CurrentPadState[i].ThumbSticks.Left.X < -0.5f && Game.LastPadState[i].ThumbSticks.Left.X > -0.5f))
                {
                    // Left swaps the selected line with delta -1 and right with delta +1. Any
                    // other TeamLineIndex value swaps nothing, but the sound still plays.
                    switch (Game.MenuMan.TeamLineIndex)
                    {
                        case 0:
                            OurTeam.SwapOLines(-1);
                            break;
                        case 1:
                            OurTeam.SwapDLines(-1);
                            break;
                        case 2:
                            OurTeam.SwapGLines(-1);
                            break;
                    }

                    Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                    Game.MenuMan.MenuSoundCue.Play();
                }

                if ((Game.CurrentPadState[i].DPad.Right == ButtonState.Pressed && Game.LastPadState[i].DPad.Right != ButtonState.Pressed) ||
                    (Game.CurrentPadState[i].ThumbSticks.Left.X > 0.5f && Game.LastPadState[i].ThumbSticks.Left.X < 0.5f))
                {
                    switch (Game.MenuMan.TeamLineIndex)
                    {
                        case 0:
                            OurTeam.SwapOLines(1);
                            break;
                        case 1:
                            OurTeam.SwapDLines(1);
                            break;
                        case 2:
                            OurTeam.SwapGLines(1);
                            break;
                    }

                    Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                    Game.MenuMan.MenuSoundCue.Play();
                }

            }
        }
    }
}
