/*
 * Handles one frame of menu input for the screen and draws the league standings table.
 * DefaultUpdate reads the current and previous gamepad and keyboard states, so a press counts only
 * on the frame a button goes down. While the menu is hidden, it only listens for the keys that
 * bring it back, and at full time for the key that leaves the match. While the Guide overlay is up
 * it does no menu navigation. Otherwise it moves the selection, runs item callbacks or goes back a
 * screen. LeagueTableRender draws the default screen and then lists the East and West standings
 * below it.
 */
using System.Collections.Generic;
using System.IO.IsolatedStorage;

#region Using Statements


using SkinnedModel;


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Audio;

#endregion

#pragma warning disable 0168, 0169

namespace Lacrosse
{
    public partial class MenuScreen
    {
        public void DefaultUpdate()
        {
            // Adds the frame's elapsed time in milliseconds every update, before any early return,
            // so the timer runs even while the screen is hidden or the Guide is open.
            Game.MenuMan.mScreenTimer += (float)Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds;

            // A D-pad left or right press on any pad does the same thing: it stops the crowd music
            // cue in its authored way. Nothing in this method starts another cue.
            if (Game.MenuMan.CurrentScreen.AllowMusicShuffle)
            {
                for (int i = 0; i < Game.CurrentPadState.Length; i++)
                {
                    if (Game.CurrentPadState[i].DPad.Left == ButtonState.Pressed)
                    {
                        if (Game.LastPadState[i].DPad.Left != ButtonState.Pressed)
                        {
                            Game.GameMan.mCrowd.MusicCue.Stop(AudioStopOptions.AsAuthored);
                        }
                    }
                    if (Game.CurrentPadState[i].DPad.Right == ButtonState.Pressed)
                    {
                        if (Game.LastPadState[i].DPad.Right != ButtonState.Pressed)
                        {
                            Game.GameMan.mCrowd.MusicCue.Stop(AudioStopOptions.AsAuthored);
                        }
                    }
                }
            }

            // While hidden, the screen reacts only to Start or Escape (reveal) and, at full time,
            // to A or Enter. Revealing also sets HomeController from the team of the controller
            // that pressed.
            if (Game.MenuMan.CurrentScreen.IsHidden)
            {
                for (int i = 0; i < Game.CurrentPadState.Length; i++)
                {
                    if (Game.CurrentPadState[i].Buttons.Start == ButtonState.Pressed)
                    {
                        if (Game.LastPadState[i].Buttons.Start != ButtonState.Pressed)
                        {
                            // Records which pad opened the menu so later code can tell who is
                            // driving it.
                            Game.MenuMan.mLastMenuController = (PlayerIndex)i;
                            // In a network game, the pad number does not index Controllers
                            // directly. The code finds the local gamer signed in on pad i, then
                            // takes that gamer's position j in AllGamers as the Controllers index.
                            // For example, if pad 1's gamer is third in AllGamers, j is 2 and
                            // Controllers[2].Team decides.
                            if (Game.GameMan.NetworkGame && Game.GameMan.GameNet.NetSession != null)
                            {
                                // Locks the session object so this walk over the gamer lists runs
                                // one at a time with any other code that locks the same session.
                                lock (Game.GameMan.GameNet.NetSession)
                                {
                                    foreach (LocalNetworkGamer lg in Game.GameMan.GameNet.NetSession.LocalGamers)
                                    {
                                        if (((int)lg.SignedInGamer.PlayerIndex) == i)
                                        {
                                            int j = 0;
                                            foreach (NetworkGamer ng in Game.GameMan.GameNet.NetSession.AllGamers)
                                            {
                                                if (ng.Gamertag == lg.Gamertag)
                                                {
                                                    if (Game.GameMan.Controllers[j].Team == (int)GameManager.eTeam.TEAM_HOME)
                                                    {
                                                        Game.MenuMan.HomeController = true;
                                                    }
                                                    else
                                                    {
                                                        Game.MenuMan.HomeController = false;
                                                    }
                                                }
                                                // j counts every gamer in AllGamers, not just
                                                // matches, so it stays the position in that list.
                                                j++;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Offline, pad index i maps straight to Controllers[i].
                                if (Game.GameMan.Controllers[i].Team == (int)GameManager.eTeam.TEAM_HOME)
                                {
                                    Game.MenuMan.HomeController = true;
                                }
                                else
                                {
                                    Game.MenuMan.HomeController = false;
                                }
                            }
                            Game.MenuMan.CurrentScreen.IsHidden = false;
                            Game.GameMan.StopRumble();
                        }
                    }
                }

                // Escape reveals the menu using controller 0's team, because the keyboard has no
                // pad index. The return stops the same Escape press from also counting as a back
                // action further down this frame.
                if (Game.CurrentKeyboardState.IsKeyDown(Keys.Escape) && !Game.LastKeyboardState.IsKeyDown(Keys.Escape))
                {
                            if (Game.GameMan.Controllers[0].Team == (int)GameManager.eTeam.TEAM_HOME)
                            {
                                Game.MenuMan.HomeController = true;
                            }
                            else
                            {
                                Game.MenuMan.HomeController = false;
                            }
                    Game.MenuMan.CurrentScreen.IsHidden = false;
                    Game.GameMan.StopRumble();
                    return;
                }


                // At full time, A or Enter leaves the match. In a network game only the server
                // calls ReturnToLobby; a client's press does nothing here. Offline, it goes back
                // to the front end and the update stops at once.
                if (Game.GameMan.GameActive && Game.GameMan.GameState == GameManager.eGameState.FullTime)
                {
                    // The A button works only once the score display timer has passed 1.8. The
                    // Enter key below is outside this check, so it has no such wait.
                    if (Game.OSDRend.mScoreDisplayTimer > 1.8f)
                    {
                        for (int i = 0; i < Game.CurrentPadState.Length; i++)
                        {
                            if (Game.CurrentPadState[i].Buttons.A == ButtonState.Pressed)
                            {
                                if (Game.LastPadState[i].Buttons.A != ButtonState.Pressed)
                                {
                                    {
                                        if (Game.GameMan.NetworkGame)
                                        {
                                            if (Game.GameMan.GameNet.IAmServer)
                                            {
                                                Game.MenuMan.ReturnToLobby(false);
                                            }
                                        }
                                        else
                                        {
                                            ReturnToFE();
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (Game.CurrentKeyboardState.IsKeyDown(Keys.Enter) && !Game.LastKeyboardState.IsKeyDown(Keys.Enter))
                    {
                        {
                            if (Game.GameMan.NetworkGame)
                            {
                                if (Game.GameMan.GameNet.IAmServer)
                                {
                                    Game.MenuMan.ReturnToLobby(false);
                                }
                            }
                            else
                            {
                                ReturnToFE();
                                return;
                            }
                        }
                    }
                }
            }

            // While the Guide overlay is visible, a hidden menu is forced visible (team taken from
            // controller 0) and all navigation below is skipped for this frame.
            if (Guide.IsVisible)
            {
                if (Game.MenuMan.CurrentScreen.IsHidden)
                {
                    if (Game.GameMan.Controllers[0].Team == (int)GameManager.eTeam.TEAM_HOME)
                    {
                        Game.MenuMan.HomeController = true;
                    }
                    else
                    {
                        Game.MenuMan.HomeController = false;
                    }
                    Game.MenuMan.CurrentScreen.IsHidden = false;
                    Game.GameMan.StopRumble();
                }
                return;
            }

            // A hidden screen stops here, so none of the selection, back or scroll input below
            // affects it.
            if (IsHidden)
            {
                return;
            }

            // Each pad is checked in turn, so two pads pressing in the same frame each apply their
            // action.
            for (int i = 0; i < Game.CurrentPadState.Length; i++)
            {
                if (Game.CurrentPadState[i].Buttons.A == ButtonState.Pressed)
                {
                    if (Game.LastPadState[i].Buttons.A != ButtonState.Pressed)
                    {
                        Game.MenuMan.mLastMenuController = (PlayerIndex)i;
                        // Runs SelectedFunction on every item flagged IsSelected; if several are
                        // flagged, each one runs.
                        foreach (MenuItem item in Items)
                        {
                            if (item.IsSelected)
                            {
                                item.SelectedFunction();
                            }
                        }
                    }
                }

                if (Game.CurrentPadState[i].Buttons.B == ButtonState.Pressed)
                {
                    if (Game.LastPadState[i].Buttons.B != ButtonState.Pressed)
                    {
                        Game.MenuMan.mLastMenuController = (PlayerIndex)i;

                        // Back to the parent screen. The old screen is kept in LastScreenForRender
                        // and TransitionTimer is reset to the full length, which drives the
                        // transition. The old screen's selection flags are cleared, and the
                        // parent's first item is selected.
                        if (Game.MenuMan.CurrentScreen.mScreenToReturnTo != null)
                        {
                            Game.MenuMan.LastScreenForRender = Game.MenuMan.CurrentScreen;
                            Game.MenuMan.TransitionTimer = Game.MenuMan.mFullTransitionTime;

                            foreach (MenuItem mi in Game.MenuMan.CurrentScreen.Items)
                            {
                                mi.IsSelected = false;
                            }
                            Game.MenuMan.CurrentScreen = Game.MenuMan.CurrentScreen.mScreenToReturnTo;
                            Game.MenuMan.CurrentScreen.Items[0].IsSelected = true;

                            if (Game.AudioEnabled)
                            {
                                Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuBack");
                                Game.MenuMan.MenuSoundCue.Play();
                            }
                        }
                        else if (Game.MenuMan.CurrentScreen == Game.MenuMan.InGameMenu)
                        {
                            Game.MenuMan.HideNextFrame = true;
                        }
                    }
                }

                // Moves down once per push. This happens on a D-pad press edge, or when the left
                // stick crosses below -0.5 from above. For example, Y going from -0.3 to -0.7
                // moves once, and holding at -0.7 does not repeat.
                if ((Game.CurrentPadState[i].DPad.Down == ButtonState.Pressed && Game.LastPadState[i].DPad.Down != ButtonState.Pressed) || (Game.CurrentPadState[i].ThumbSticks.Left.Y < -0.5f && Game.LastPadState[i].ThumbSticks.Left.Y > -0.5f))
                {
                    Game.MenuMan.MoveSelection(1);
                    if (Game.AudioEnabled)
                    {
                        Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                        Game.MenuMan.MenuSoundCue.Play();
                    }
                }

                // While down is held, ScrollPos grows by the elapsed seconds. At 60 frames per
                // second that is about 0.0167 per frame.
                if (Game.CurrentPadState[i].DPad.Down == ButtonState.Pressed || (Game.CurrentPadState[i].ThumbSticks.Left.Y < -0.5f))
                {
                    Game.MenuMan.ScrollPos += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                }

                // Mirror of the down case: a press edge, or the stick crossing above 0.5, moves
                // the selection up by one.
                if ((Game.CurrentPadState[i].DPad.Up == ButtonState.Pressed && Game.LastPadState[i].DPad.Up != ButtonState.Pressed) || (Game.CurrentPadState[i].ThumbSticks.Left.Y > 0.5f && Game.LastPadState[i].ThumbSticks.Left.Y < 0.5f))
                {
                    Game.MenuMan.MoveSelection(-1);
                    if (Game.AudioEnabled)
                    {
                        Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                        Game.MenuMan.MenuSoundCue.Play();
                    }
                }

                // While up is held, ScrollPos shrinks by the elapsed seconds.
                if (Game.CurrentPadState[i].DPad.Up == ButtonState.Pressed || (Game.CurrentPadState[i].ThumbSticks.Left.Y > 0.5f))
                {
                    Game.MenuMan.ScrollPos -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                }

            }
            // Every selected item with an UpdateFunction gets it called each frame, after the pad
            // input above.
            foreach (MenuItem mi in Items)
            {
                if (mi.IsSelected && mi.UpdateFunction != null)
                {
                    mi.UpdateFunction();
                }
            }

            // && binds tighter than ||, so each key is paired with its own previous-state check.
            // Backspace or Escape acts like the B button.
            if (Game.CurrentKeyboardState.IsKeyDown(Keys.Back) && !Game.LastKeyboardState.IsKeyDown(Keys.Back) || 
                Game.CurrentKeyboardState.IsKeyDown(Keys.Escape) && !Game.LastKeyboardState.IsKeyDown(Keys.Escape))
            {
                            
                if (Game.MenuMan.CurrentScreen.mScreenToReturnTo != null)
                {
                    Game.MenuMan.LastScreenForRender = Game.MenuMan.CurrentScreen;
                    Game.MenuMan.TransitionTimer = Game.MenuMan.mFullTransitionTime;

                    foreach (MenuItem mi in Game.MenuMan.CurrentScreen.Items)
                    {
                        mi.IsSelected = false;
                    }
                    Game.MenuMan.CurrentScreen = Game.MenuMan.CurrentScreen.mScreenToReturnTo;

                    // Unlike the B path, this checks the parent screen's Items is non-null and
                    // non-empty before selecting its first entry.
                    if (Game.MenuMan.CurrentScreen.Items != null && Game.MenuMan.CurrentScreen.Items.Count > 0)
                    {
                        Game.MenuMan.CurrentScreen.Items[0].IsSelected = true;
                    }

                    if (Game.AudioEnabled)
                    {
                        Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuBack");
                        Game.MenuMan.MenuSoundCue.Play();
                    }

                }
                else if (Game.MenuMan.CurrentScreen == Game.MenuMan.InGameMenu)
                {
                    Game.MenuMan.HideNextFrame = true;
                }
            }

            // Down arrow or S moves the selection down by one on a press edge, and scrolls while
            // held.
            if (Game.CurrentKeyboardState.IsKeyDown(Keys.Down) && !Game.LastKeyboardState.IsKeyDown(Keys.Down) ||
                Game.CurrentKeyboardState.IsKeyDown(Keys.S) && !Game.LastKeyboardState.IsKeyDown(Keys.S))
            {
                Game.MenuMan.MoveSelection(1);
                if (Game.AudioEnabled)
                {
                    Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                    Game.MenuMan.MenuSoundCue.Play();
                }
            }
            if (Game.CurrentKeyboardState.IsKeyDown(Keys.Down) ||
                Game.CurrentKeyboardState.IsKeyDown(Keys.S))
            {
                Game.MenuMan.ScrollPos += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
            }

            // Up arrow or W moves the selection up on a press edge. On that frame, ScrollPos gets
            // the elapsed seconds added here and the same amount taken away by the held check
            // below. The net change is zero, so ScrollPos starts falling only from the next held
            // frame.
            if (Game.CurrentKeyboardState.IsKeyDown(Keys.Up) && !Game.LastKeyboardState.IsKeyDown(Keys.Up) ||
                Game.CurrentKeyboardState.IsKeyDown(Keys.W) && !Game.LastKeyboardState.IsKeyDown(Keys.W))
            {
                Game.MenuMan.MoveSelection(-1);
                if (Game.AudioEnabled)
                {
                    Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                    Game.MenuMan.MenuSoundCue.Play();
                }
                Game.MenuMan.ScrollPos += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
            }
            if (Game.CurrentKeyboardState.IsKeyDown(Keys.Up) ||
                Game.CurrentKeyboardState.IsKeyDown(Keys.W))
            {
                Game.MenuMan.ScrollPos -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
            }

            // Escape on a hidden current screen reveals it and stops rumble.
            if (Game.CurrentKeyboardState.IsKeyDown(Keys.Escape) && !Game.LastKeyboardState.IsKeyDown(Keys.Escape))
            {
                if (Game.MenuMan.CurrentScreen.IsHidden)
                {
                    Game.MenuMan.CurrentScreen.IsHidden = false;
                    Game.GameMan.StopRumble();
                }
            }
		}
        
        /// <summary>
        /// Draws the default screen first, then opens its own sprite batch for the tables. Prompts
        /// are drawn inside that batch before it ends.
        /// </summary>
        public void LeagueTableRender(bool ignored)
        {
            DefaultRender(false);

            // Column anchors come from the screen centre. With a render width of 1280, names start
            // at x 340 and TextPos2 starts at x 640. Both tables start at y 200.
            Vector2 TextPos = new Vector2(GetRenderWidth() * 0.5f - 300, 200);
            Vector2 TextPos2 = new Vector2(GetRenderWidth() * 0.5f, 200);

            Game.MenuMan.FontSpriteBatch.Begin();

            // The win-loss column sits at rightpos - 25. With width 1280, rightpos is 990 and the
            // record is drawn at 965.
            float rightpos = GetRenderWidth() * 0.5f + 350;
            float boxsize = 20.0f;

            Rectangle Box;
            Box = new Rectangle();
            // A 20 by 20 box, drawn after the highlighted team's name.
            Box.Width = Box.Height = (int)boxsize;

            Color deSelectColour = Game.MenuMan.DeSelColour;
            Color selectColour = Game.MenuMan.HeadColour;
            Vector2 stringpos;
            stringpos = new Vector2();

            // Team icons are 80 pixels wide and one font line tall.
            Rectangle IconRect = new Rectangle(0, 0, 80, Game.MenuMan.DirtyEgo.LineSpacing);

            TextPos.X = rightpos - 120 - 225;
            List<MenuManager.LeagueResultsInfo> StandingsToUse = Game.MenuMan.EastLeagueStandings;
            // k = 0 draws the East standings and k = 1 the West. The second table continues at the
            // y position where the first one ended.
            for (int k = 0; k < 2; k++)
            {
                if (k > 0)
                {
                    StandingsToUse = Game.MenuMan.WestLeagueStandings;
                }
                for (int i = 0; i < StandingsToUse.Count; i++)
                {
                    Color colToUse = deSelectColour;
                    // The team in TeamsInComp[0] gets the head colour, and a box is drawn right
                    // after its name.
                    if (Game.MenuMan.TeamsInComp[0] == StandingsToUse[i].TeamDefinition)
                    {
                        colToUse = selectColour;
                    }
                    // Every row resets its x to the name column, because the rank step below
                    // shifts TextPos left.
                    TextPos.X = GetRenderWidth() * 0.5f - 300;
                    Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, StandingsToUse[i].TeamDefinition.TeamName), TextPos, colToUse);
                    if (Game.MenuMan.TeamsInComp[0] == StandingsToUse[i].TeamDefinition)
                    {
                        stringpos = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, StandingsToUse[i].TeamDefinition.TeamName));
                        Box.X = (int)(TextPos.X + stringpos.X);
                        Box.Y = (int)TextPos.Y;
                        Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mPadTex, Box, deSelectColour);
                    }

                    // The rank number and icon are placed left of the name. Take centre 640 and a
                    // rank width w: TextPos.X becomes 340 - 116 - w. The icon sits at that + w +
                    // 10 = 234, whatever w is. The rank text is drawn at 224 - w, so every rank
                    // ends at x 224 (right-aligned).
                    stringpos = Game.MenuMan.DirtyEgo.MeasureString((i + 1).ToString());
                    TextPos.X -= 100 + 16 + stringpos.X;
                    IconRect.X = (int)(TextPos.X + stringpos.X + 10);
                    IconRect.Y = (int)TextPos.Y;

                    Game.MenuMan.FontSpriteBatch.Draw(StandingsToUse[i].TeamDefinition.IconTex, IconRect, Color.White);

                    Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, (i + 1).ToString(), TextPos, colToUse);
                    TextPos2.Y = TextPos.Y;
                    TextPos2.X = rightpos;
                    TextPos2.X -= 25;
                    // The record is total wins against total losses, home plus away. For example,
                    // 3 home and 2 away wins with 1 home and 4 away losses shows "5 - 5".
                    string wlDrawValue = (StandingsToUse[i].HomeWins + StandingsToUse[i].AwayWins) + " - " + (StandingsToUse[i].HomeLosses + StandingsToUse[i].AwayLosses);
                    Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, wlDrawValue, TextPos2, colToUse);
                    // Each row moves down one font line plus 5 pixels.
                    TextPos.Y += (Game.MenuMan.DirtyEgo.LineSpacing + 5);
                }
                // Adds half a line of space between the two tables. LineSpacing is an int, so this
                // is integer division: a spacing of 25 gives 12.
                TextPos.Y += Game.MenuMan.DirtyEgo.LineSpacing / 2;
            }
            // Shows the proceed and back prompts inside the same batch, before End closes it.
            RenderPrompts((int)(ePromptFlags.eProceedFlags | ePromptFlags.eBackFlags), false, Game.MenuMan.FontSpriteBatch, 0f);
            Game.MenuMan.FontSpriteBatch.End();
        }
    }
}
