/*
 * Runs the pre-match team selection screen and the kit and player edit previews of the partial
 * menu class. Each frame, the team select update animates two preview bodies in their current
 * kits. In a network game it first lets unjoined pads join the session. It then reads
 * edge-triggered input for each pad or local gamer to move controllers between home (0),
 * unassigned (-1) and away (1), change team definitions and kits, or open the roster screen, and
 * sends each change through GameNet. The edit screens draw the edit strip on the home preview body
 * and then its stencil-tested shadow, while the player edit update scales that body from the
 * selected player and orbits the camera. All shared state lives on Game.MenuMan and Game.GameMan.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace Lacrosse
{
    public partial class MenuScreen
    {
        /// <summary>
        /// Called every frame while team select is the current screen. Previews and network joins
        /// are handled before per-controller input, so a gamer who joins this frame is already
        /// counted in the input loop below.
        /// </summary>
        public void TeamSelectUpdate()
        {
            // Since this is the menu before game start, select the first menu entry by default
            DefaultUpdate();

            // DefaultUpdate has already run by this point, but no team or kit input is read while
            // the screen is hidden or the system guide overlay is open.
            if (IsHidden || Guide.IsVisible)
            {
                return;
            }

            Team tmp;
            // The frame's elapsed time is copied into a new TimeSpan by ticks, so both preview
            // bodies advance their animation timers by the same delta.
            TimeSpan tmpts = Game.CurrentGameTime.ElapsedGameTime;
            TimeSpan ets = new TimeSpan(tmpts.Ticks);

            Game.MenuMan.FEHomeBody.mAnimationPlayer.UpdateTimers(ets, Game.CurrentGameTime.ElapsedGameTime.TotalSeconds);
            Game.MenuMan.FEAwayBody.mAnimationPlayer.UpdateTimers(ets, Game.CurrentGameTime.ElapsedGameTime.TotalSeconds);

            // Both bodies share a uniform scale of 8 and a height offset (M42) of 6.5. Home sits
            // at X = -2.7.
            Matrix hmt = Matrix.CreateScale(8.0f, 8.0f, 8.0f);
            hmt.M41 = -2.7f;
            hmt.M42 = 65 * 0.1f;
            Game.MenuMan.FEHomeBody.mAnimationPlayer.Update(ref hmt);
            Game.MenuMan.FEHomeBody.SetLocation(hmt);
            // hmt was passed by ref, so whatever Update left in it is reused here. Only the X
            // translation is overwritten, which mirrors the away body to +2.7.
            hmt.M41 = 2.7f;
            Game.MenuMan.FEAwayBody.mAnimationPlayer.Update(ref hmt);
            Game.MenuMan.FEAwayBody.SetLocation(hmt);

            // Network games take kits from the team definitions held by GameNet, and local games
            // take them from the local teams. The kit indexes stay within 0..NumKitsPerTeam-1
            // because the up/down handling below wraps them.
            if (Game.GameMan.NetworkGame)
            {
                Game.MenuMan.FEHomeBody.S = Game.GameMan.GameNet.NetHomeTeamDef.Kits[Game.GameMan.HomeTeamKit];
                Game.MenuMan.FEAwayBody.S = Game.GameMan.GameNet.NetAwayTeamDef.Kits[Game.GameMan.AwayTeamKit];
            }
            else
            {
                Game.MenuMan.FEHomeBody.S = Game.GameMan.HomeTeam.TeamDefinition.Kits[Game.GameMan.HomeTeamKit];
                Game.MenuMan.FEAwayBody.S = Game.GameMan.AwayTeam.TeamDefinition.Kits[Game.GameMan.AwayTeamKit];
            }
            // Both previews always show squad number 10.
            Game.MenuMan.FEHomeBody.Info.mSquadNo = 10;
            Game.MenuMan.FEAwayBody.Info.mSquadNo = 10;

            // Both flags are set every frame, whether or not a kit actually changed.
            Game.GameMan.HomeTeam.NeedsShirtRenderUpdate = true;
            Game.GameMan.AwayTeam.NeedsShirtRenderUpdate = true;

            // The first menu item is reselected every frame, so Items must hold at least one
            // entry.
            MenuItem firstItem = Items[0];

            // Give it selection
            firstItem.IsSelected = true;

            // Local play walks every pad state. In a network game this count is replaced after the
            // join loop, and the input loop then walks local gamers instead of pads.
            int numPadstoIterate = Game.CurrentPadState.Length;

            if (Game.GameMan.NetworkGame)
            {
                for (int i = 0; i < numPadstoIterate; ++i)
                {
                    if (Game.CurrentPadState[i].Buttons.A == ButtonState.Pressed)
                    {
                        // Edge detection: the action fires only on the frame A goes from released
                        // to pressed, so holding A does not retry the join every frame.
                        if (Game.LastPadState[i].Buttons.A != ButtonState.Pressed)
                        {
                            // find out if a player with this index has already joined the network session
                            if (!PadIsInNetSession(i))
                            {
                                // A session with private slots cannot be joined from this screen.
                                // PopInfoDialog supplies the first line, and the second line is
                                // appended to the same dialog text.
                                if (Game.GameMan.GameNet.NetSession.PrivateGamerSlots > 0)
                                {
                                    Game.MenuMan.PopInfoDialog("A private server can");
                                    Game.MenuMan.mDialogText.Add("only be joined by invitation");
                                }
                                else
                                {
                                    // A join is attempted only when the pad's profile is valid for
                                    // this session type (system link or not) and a signed-in gamer
                                    // object exists for the pad.
                                    SignedInGamer signedInGamer = GetSignedInGamerForPadIndex(i);

                                    if (Game.MenuMan.ThisPadValidProfileSignedIn(Game.GameMan.GameNet.IsSystemLink, (PlayerIndex)i) && (signedInGamer != null))
                                    {
                                        // A failed AddLocalGamer is caught and reported as a
                                        // dialog, so the update carries on for the remaining pads.
                                        try
                                        {
                                            Game.GameMan.GameNet.NetSession.AddLocalGamer(signedInGamer);
                                        }
                                        catch (Exception)
                                        {
                                            Game.MenuMan.PopInfoDialog("Error joining game");
                                        }
                                    }
                                    else if (!Game.MenuMan.ThisPadSignedIn((PlayerIndex)i))
                                    {
                                        // The pad has no one signed in. After the dialog,
                                        // ShowSignInDialog runs as the post-dialog function, and
                                        // no screen to progress to is set.
                                        Game.MenuMan.mDialogActive = MenuManager.Dialog.eActive;
                                        Game.MenuMan.mHideDialog = false;
                                        Game.MenuMan.mDialogContinueString = " Sign In Dialog";
                                        Game.MenuMan.mDialogText.Clear();
                                        Game.MenuMan.mDialogText.Add(Game.MenuMan.SignedInFail3);
                                        Game.MenuMan.mDialogText.Add(Game.MenuMan.SignedInFail4);
                                        Game.MenuMan.mDialogText.Add(Game.MenuMan.SignedInFail5);
                                        Game.MenuMan.ScreenToProgressTo = null;
                                        Game.MenuMan.PostDialogUpdateFunction = Game.MenuMan.ShowSignInDialog;
                                    }
                                    else
                                    {
                                        // The pad is signed in but its profile is not valid for
                                        // this session type. The dialog only offers Continue and
                                        // has no follow-up function.
                                        Game.MenuMan.mDialogActive = MenuManager.Dialog.eActive;
                                        Game.MenuMan.mHideDialog = false;
                                        Game.MenuMan.mDialogContinueString = " Continue";
                                        Game.MenuMan.mDialogText.Clear();
                                        Game.MenuMan.mDialogText.Add(Game.MenuMan.ThisPadSignedInFail);
                                        Game.MenuMan.mDialogText.Add(Game.MenuMan.ThisPadSignedInFail1);
                                        Game.MenuMan.mDialogText.Add(Game.MenuMan.ThisPadSignedInFail2);
                                        Game.MenuMan.ScreenToProgressTo = null;
                                        Game.MenuMan.PostDialogUpdateFunction = null;
                                    }
                                }
                            }
                        }
                    }
                }
                // From here on, i indexes NetSession.LocalGamers, not pad slots.
                numPadstoIterate = Game.GameMan.GameNet.NetSession.LocalGamers.Count;
            }

            for (int i = 0; i < numPadstoIterate; ++i)
            {
                // In local play n is the pad index. In a network game it is remapped to the
                // controller index, which is what indexes Controllers below.
                int n = i;
                GamePadState padState;
                GamePadState lastState;

                if (Game.GameMan.NetworkGame && (Game.GameMan.GameNet.NetSession != null))
                {
                    // The session object is locked while LocalGamers is read and indexed.
                    lock (Game.GameMan.GameNet.NetSession)
                    {
                        // Input for gamer i is read from the pad that gamer signed in on, by their
                        // PlayerIndex, not from pad slot i.
                        padState = Game.CurrentPadState[(int)Game.GameMan.GameNet.NetSession.LocalGamers[n].SignedInGamer.PlayerIndex];
                        lastState = Game.LastPadState[(int)Game.GameMan.GameNet.NetSession.LocalGamers[n].SignedInGamer.PlayerIndex];

                        // n now refers to the controller slot. A gamer with no match (-1) is
                        // skipped for the whole frame.
                        n = Game.GameMan.GameNet.GetIndexFromNetworkGamer(Game.GameMan.GameNet.NetSession.LocalGamers[n]);
                        // if we couldn't find any info on this player remotely, move along
                        if (n == -1)
                        {
                            continue;
                        }

                        if (CanIInvite())
                        {
                            if (padState.Buttons.X == ButtonState.Pressed)
                            {
                                if (lastState.Buttons.X != ButtonState.Pressed)
                                {
                                    // This uses i rather than n because n has already been
                                    // replaced by the controller index. The invite UI opens for
                                    // gamer i's own PlayerIndex.
                                    Guide.ShowGameInvite(Game.GameMan.GameNet.NetSession.LocalGamers[i].SignedInGamer.PlayerIndex, null);
                                }
                            }
                        }
                    }
                }
                else
                {
                    padState = Game.CurrentPadState[n];
                    lastState = Game.LastPadState[n];
                }
                // && binds tighter than ||. The move fires on a fresh D-pad Left press or when the
                // stick crosses below -0.5 from above. Left moves one step toward home: unassigned
                // to home, or away to unassigned.
                if (padState.DPad.Left == ButtonState.Pressed && lastState.DPad.Left != ButtonState.Pressed ||
                    padState.ThumbSticks.Left.X < -0.5f && lastState.ThumbSticks.Left.X > -0.5f)
                {
                    if (Game.GameMan.Controllers[n].Team == -1)
                    {
                        // The sound plays and the team update is sent even if the home side is
                        // closed or full and the controller stays at -1.
                        Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                        Game.MenuMan.MenuSoundCue.Play();
                        // With a home limit of 2 and two controllers already on home, the third
                        // stays unassigned.
                        if (Game.MenuMan.TeamSelectAllowHomeTeamChoice
                            && Game.MenuMan.NumPlayersOnHomeTeam() < Game.MenuMan.TeamSelectMaxHomeTeamControllers)
                        {
                            Game.GameMan.Controllers[n].Team = 0;
                        }
                        if (Game.GameMan.NetworkGame)
                        {
                            Game.GameMan.GameNet.SendTeamChoiceUpdate();
                        }
                    }
                    else if (Game.GameMan.Controllers[n].Team == 1)
                    {
                        Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                        Game.MenuMan.MenuSoundCue.Play();
                        Game.GameMan.Controllers[n].Team = -1;
                        if (Game.GameMan.NetworkGame)
                        {
                            Game.GameMan.GameNet.SendTeamChoiceUpdate();
                        }
                    }
                }
                // Right mirrors Left: home goes to unassigned, and unassigned goes to away. Here
                // the limit check is part of the else-if, so the sound plays only when the move
                // happens.
                if (padState.DPad.Right == ButtonState.Pressed && lastState.DPad.Right != ButtonState.Pressed ||
                    padState.ThumbSticks.Left.X > 0.5f && lastState.ThumbSticks.Left.X < 0.5f)
                {
                    if (Game.GameMan.Controllers[n].Team == 0)
                    {
                        Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                        Game.MenuMan.MenuSoundCue.Play();
                        Game.GameMan.Controllers[n].Team = -1;
                        if (Game.GameMan.NetworkGame)
                        {
                            Game.GameMan.GameNet.SendTeamChoiceUpdate();
                        }
                    }
                    else if (Game.GameMan.Controllers[n].Team == -1
                        && Game.MenuMan.TeamSelectAllowAwayTeamChoice
                        && Game.MenuMan.NumPlayersOnAwayTeam() < Game.MenuMan.TeamSelectMaxAwayTeamControllers)
                    {
                        Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                        Game.MenuMan.MenuSoundCue.Play();
                        Game.GameMan.Controllers[n].Team = 1;
                        if (Game.GameMan.NetworkGame)
                        {
                            Game.GameMan.GameNet.SendTeamChoiceUpdate();
                        }
                    }
                }
                // Only a controller assigned to a side can change team definitions, open the
                // roster or cycle kits.
                if (Game.GameMan.Controllers[n].Team != -1)
                {
                    if (Game.MenuMan.TeamSelectAllowTeamChange)
                    {
                        // A fresh bumper press, or a trigger rising past 0.5, changes the
                        // definition of this controller's side. Left passes -1 and right passes 1
                        // as ChangeTeamDef's second argument.
                        if (padState.Buttons.LeftShoulder == ButtonState.Pressed && lastState.Buttons.LeftShoulder != ButtonState.Pressed ||
                            padState.Triggers.Left > 0.5f && lastState.Triggers.Left <= 0.5f)
                        {
                            // In trial mode, changing teams only shows the purchase prompt.
                            if (Guide.IsTrialMode)
                            {
                                Game.MenuMan.ShowBuyNeeded();
                            }
                            else
                            {
                                Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                                Game.MenuMan.MenuSoundCue.Play();
                                Game.GameMan.ChangeTeamDef(Game.GameMan.Controllers[n].Team, -1);
                                if (Game.GameMan.NetworkGame)
                                {
                                    // Team is known not to be -1 here, so any value other than 1
                                    // is sent as the home definition (true). The locally held
                                    // definition is what gets sent.
                                    if (Game.GameMan.Controllers[n].Team != 1)
                                    {
                                        Game.GameMan.GameNet.SendPartTeamInfo(true, Game.GameMan.HomeTeam.TeamDefinition);
                                    }
                                    else
                                    {
                                        Game.GameMan.GameNet.SendPartTeamInfo(false, Game.GameMan.AwayTeam.TeamDefinition);
                                    }
                                }
                            }
                        }
                        if (padState.Buttons.RightShoulder == ButtonState.Pressed && lastState.Buttons.RightShoulder != ButtonState.Pressed ||
                            padState.Triggers.Right > 0.5f && lastState.Triggers.Right <= 0.5f)
                        {
                            if (Guide.IsTrialMode)
                            {
                                Game.MenuMan.ShowBuyNeeded();
                            }
                            else
                            {
                                Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                                Game.MenuMan.MenuSoundCue.Play();
                                Game.GameMan.ChangeTeamDef(Game.GameMan.Controllers[n].Team, 1);
                                if (Game.GameMan.NetworkGame)
                                {
                                    if (Game.GameMan.Controllers[n].Team != 1)
                                    {
                                        Game.GameMan.GameNet.SendPartTeamInfo(true, Game.GameMan.HomeTeam.TeamDefinition);
                                    }
                                    else
                                    {
                                        Game.GameMan.GameNet.SendPartTeamInfo(false, Game.GameMan.AwayTeam.TeamDefinition);
                                    }
                                }
                            }
                        }
                    }
                    // Y opens the roster for this controller's side. The return screen is set
                    // first so the roster can come back here.
                    if (padState.Buttons.Y == ButtonState.Pressed)
                    {
                        if (lastState.Buttons.Y != ButtonState.Pressed)
                        {
                            Game.MenuMan.RosterScreen.mScreenToReturnTo = Game.MenuMan.CurrentScreen;
                            if (Game.GameMan.Controllers[n].Team == 0)
                            {
                                tmp = Game.GameMan.HomeTeam;
                                Game.MenuMan.HomeController = true;
                                // The side's current definition is copied into PreLineUpDef before
                                // the roster opens. The substitution selection is cleared with -1.
                                tmp.TeamDefinition.CopyTo(Game.MenuMan.PreLineUpDef);
                                Game.MenuMan.PlayerToBeSubbedIndex = -1;
                                Game.MenuMan.ChangeToScreen(Game.MenuMan.RosterScreen);
                            }
                            else if (Game.GameMan.Controllers[n].Team == 1)
                            {
                                tmp = Game.GameMan.AwayTeam;
                                Game.MenuMan.HomeController = false;
                                tmp.TeamDefinition.CopyTo(Game.MenuMan.PreLineUpDef);
                                Game.MenuMan.PlayerToBeSubbedIndex = -1;
                                Game.MenuMan.ChangeToScreen(Game.MenuMan.RosterScreen);
                            }
                        }
                    }
                    // Down steps the kit index forward with wraparound. With 3 kits per team: 2
                    // becomes 3, which is >= 3, so it resets to 0.
                    if (padState.DPad.Down == ButtonState.Pressed && lastState.DPad.Down != ButtonState.Pressed ||
                        padState.ThumbSticks.Left.Y < -0.5f && lastState.ThumbSticks.Left.Y > -0.5f)
                    {
                        if (Game.GameMan.Controllers[n].Team == 0)
                        {
                            Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                            Game.MenuMan.MenuSoundCue.Play();
                            Game.GameMan.HomeTeamKit++;
                            if (Game.GameMan.HomeTeamKit >= Game.GameMan.NumKitsPerTeam)
                            {
                                Game.GameMan.HomeTeamKit = 0;
                            }
                            if (Game.GameMan.NetworkGame)
                            {
                                // Kit changes send the network-held definition, unlike team
                                // changes, which send the local team's definition.
                                Game.GameMan.GameNet.SendPartTeamInfo(true, Game.GameMan.GameNet.NetHomeTeamDef);
                            }
                        }
                        if (Game.GameMan.Controllers[n].Team == 1)
                        {
                            Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                            Game.MenuMan.MenuSoundCue.Play();
                            Game.GameMan.AwayTeamKit++;
                            if (Game.GameMan.AwayTeamKit >= Game.GameMan.NumKitsPerTeam)
                            {
                                Game.GameMan.AwayTeamKit = 0;
                            }
                            if (Game.GameMan.NetworkGame)
                            {
                                Game.GameMan.GameNet.SendPartTeamInfo(false, Game.GameMan.GameNet.NetAwayTeamDef);
                            }
                        }
                    }
                    // Up steps the kit index backward with wraparound. With 3 kits: 0 becomes -1,
                    // which is < 0, so it is set to 3 - 1 = 2.
                    if (padState.DPad.Up == ButtonState.Pressed && lastState.DPad.Up != ButtonState.Pressed ||
                        padState.ThumbSticks.Left.Y > 0.5f && lastState.ThumbSticks.Left.Y < 0.5f)
                    {
                        if (Game.GameMan.Controllers[n].Team == 0)
                        {
                            Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                            Game.MenuMan.MenuSoundCue.Play();
                            Game.GameMan.HomeTeamKit--;
                            if (Game.GameMan.HomeTeamKit < 0)
                            {
                                Game.GameMan.HomeTeamKit = (Game.GameMan.NumKitsPerTeam - 1);
                            }
                            if (Game.GameMan.NetworkGame)
                            {
                                Game.GameMan.GameNet.SendPartTeamInfo(true, Game.GameMan.GameNet.NetHomeTeamDef);
                            }
                        }
                        if (Game.GameMan.Controllers[n].Team == 1)
                        {
                            Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                            Game.MenuMan.MenuSoundCue.Play();
                            Game.GameMan.AwayTeamKit--;
                            if (Game.GameMan.AwayTeamKit < 0)
                            {
                                Game.GameMan.AwayTeamKit = (Game.GameMan.NumKitsPerTeam - 1);
                            }
                            if (Game.GameMan.NetworkGame)
                            {
                                Game.GameMan.GameNet.SendPartTeamInfo(false, Game.GameMan.GameNet.NetAwayTeamDef);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// lets make this work on the pc as well as for the xbox
        /// </summary>
        private float ConvPix2ScreenX(float xcoord)
        {
            // Maps a pixel X in 0..width to -1..1. With a width of 1280: 0 gives -1, 640 gives 0
            // and 1280 gives 1.
            return -1.0f + 2.0f * xcoord / GetRenderWidth();
        }

        /// <summary>
        /// lets make this work on the PC as well as for the xbox
        /// </summary>
        private float ConvPix2ScreenY(float ycoord)
        {
            // Same mapping for Y. Pixel row 0 gives -1 and the full height gives 1, so the axis is
            // not flipped.
            return -1.0f + 2.0f * ycoord / GetRenderHeight();
        }

        public void RenderColorPicker(float baseX, float baseY)
        {
        }

        /// <summary>
        /// Draws ShirtEdit menu
        /// </summary>
        public void ShirtEditMenuRender(bool ignored)
        {
// The title is reset to the home team's name on every render.
Title = Game.GameMan.HomeTeam.TeamDefinition.TeamName;
            // While the colour picker is active, it is drawn in place of the default background.
            if (Game.MenuMan.mColorPickerActive)
            {
                RenderColorPicker(200.0f, 200.0f);
            }
            else
            {
                // Draw the background
                DefaultRender(false);
            }
            // The preview body is given the edit strip, so the shown kit reflects the colours
            // being edited.
            Game.MenuMan.FEHomeBody.PI.Strip = Game.MenuMan.EditStrip;
            Game.PlayerRend.RenderWholeNewChar(Game.MenuMan.FEHomeBody.PI);

            // The shadow draws only where the stencil buffer equals 0, and passing pixels keep
            // their stencil value. The stencil test is turned off afterwards so later draws are
            // not affected.
            Game.graphics.GraphicsDevice.RenderState.StencilEnable = true;
            Game.graphics.GraphicsDevice.RenderState.ReferenceStencil = 0;
            Game.graphics.GraphicsDevice.RenderState.StencilFunction = CompareFunction.Equal;
            Game.graphics.GraphicsDevice.RenderState.StencilPass = StencilOperation.Keep;
            Microsoft.Xna.Framework.Matrix tmpMtx = Game.GameRenderer.CurrentShadProjMat();
            Game.PlayerRend.RenderCharShadow(ref tmpMtx, Game.MenuMan.FEHomeBody);
            Game.graphics.GraphicsDevice.RenderState.StencilEnable = false;
        }

        /// <summary>
        /// Selects next colour to edit in the Shirt Edit Menu
        /// </summary>
        private void SwapEditColour()
        {
            // Advances to the next colour slot and wraps to eBaseShirt once the count value is
            // reached.
            Game.MenuMan.mLastCopiedColour++;
            if (Game.MenuMan.mLastCopiedColour >= MenuManager.ColorBeingEdited.eNumColBeingEdited)
            {
                Game.MenuMan.mLastCopiedColour = MenuManager.ColorBeingEdited.eBaseShirt;
            }
            // The slot currently being edited is skipped with one more step and the same wrap, so
            // the target always differs from mEditCol.
            if (Game.MenuMan.mLastCopiedColour == Game.MenuMan.mEditCol)
            {
                Game.MenuMan.mLastCopiedColour++;
                if (Game.MenuMan.mLastCopiedColour >= MenuManager.ColorBeingEdited.eNumColBeingEdited)
                {
                    Game.MenuMan.mLastCopiedColour = MenuManager.ColorBeingEdited.eBaseShirt;
                }
            }
            // Loads the sliders with the strip's colour for the chosen slot. eSecondShirt maps to
            // ShirtColor. The count value has no case and loads nothing.
            switch (Game.MenuMan.mLastCopiedColour)
            {
                case MenuManager.ColorBeingEdited.eBaseShirt:
                    Game.MenuMan.SetSlidersFromColor(Game.MenuMan.EditStrip.BaseShirtColor);
                    break;
                case MenuManager.ColorBeingEdited.eBaseShort:
                    Game.MenuMan.SetSlidersFromColor(Game.MenuMan.EditStrip.BaseShortColor);
                    break;
                case MenuManager.ColorBeingEdited.eSecondShirt:
                    Game.MenuMan.SetSlidersFromColor(Game.MenuMan.EditStrip.ShirtColor);
                    break;
                case MenuManager.ColorBeingEdited.eSecondShort:
                    Game.MenuMan.SetSlidersFromColor(Game.MenuMan.EditStrip.SecondShortColor);
                    break;
                case MenuManager.ColorBeingEdited.eHelmetCol:
                    Game.MenuMan.SetSlidersFromColor(Game.MenuMan.EditStrip.HelmetColor);
                    break;
                case MenuManager.ColorBeingEdited.eSecondHelmetCol:
                    Game.MenuMan.SetSlidersFromColor(Game.MenuMan.EditStrip.HelmetSecondColor);
                    break;
                case MenuManager.ColorBeingEdited.eShaftCol:
                    Game.MenuMan.SetSlidersFromColor(Game.MenuMan.EditStrip.ShaftColor);
                    break;
                case MenuManager.ColorBeingEdited.eHeadCol:
                    Game.MenuMan.SetSlidersFromColor(Game.MenuMan.EditStrip.HeadColor);
                    break;
                case MenuManager.ColorBeingEdited.eNumberCol:
                    Game.MenuMan.SetSlidersFromColor(Game.MenuMan.EditStrip.NumberColor);
                    break;
            }
        }

        public void PlayerEditRender(bool ignored)
        {
            // Draw the background
            DefaultRender(ignored);

            // Text is anchored at horizontal screen centre, starting one line below Y = 196.
            Vector2 linepos = new Vector2(GetRenderWidth() * 0.5f, 196.0f);

            Game.MenuMan.FontSpriteBatch.Begin();

            linepos.Y += Game.MenuMan.MenuText.LineSpacing;

            Vector2 starpos;
            starpos = new Vector2();
            starpos.X = linepos.X;
            // The stars sit a tenth of a line below the text line and are 0.8 of the line spacing
            // in size.
            starpos.Y = linepos.Y + Game.MenuMan.MenuText.LineSpacing * 0.1f;
            // The rating comes from the home player at PlayerSelectIndex. It is drawn in
            // HeadColour when the second menu item is selected and in DeSelColour otherwise.
            if (Items[1].IsSelected)
            {
                RenderStars(starpos, Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mStarRating, Game.MenuMan.MenuText.LineSpacing * 0.8f, Game.MenuMan.HeadColour);
            }
            else
            {
                RenderStars(starpos, Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mStarRating, Game.MenuMan.MenuText.LineSpacing * 0.8f, Game.MenuMan.DeSelColour);
            }
            // Prompts go into the same sprite batch before End. The 3D character and its shadow
            // are drawn after the batch ends.
            RenderPrompts((int)(ePromptFlags.eRenderBackGround | ePromptFlags.eReturn), false, Game.MenuMan.FontSpriteBatch, 0.0f);

            Game.MenuMan.FontSpriteBatch.End();

            Game.MenuMan.FEHomeBody.PI.Strip = Game.MenuMan.EditStrip;
            Game.PlayerRend.RenderWholeNewChar(Game.MenuMan.FEHomeBody.PI);

            // Same stencil setup as the shirt edit render: shadow only where the stencil is 0,
            // then the test is turned off.
            Game.graphics.GraphicsDevice.RenderState.StencilEnable = true;
            Game.graphics.GraphicsDevice.RenderState.ReferenceStencil = 0;
            Game.graphics.GraphicsDevice.RenderState.StencilFunction = CompareFunction.Equal;
            Game.graphics.GraphicsDevice.RenderState.StencilPass = StencilOperation.Keep;
            Matrix tmpMtx = Game.GameRenderer.CurrentShadProjMat();
            Game.PlayerRend.RenderCharShadow(ref tmpMtx, Game.MenuMan.FEHomeBody);
            Game.graphics.GraphicsDevice.RenderState.StencilEnable = false;
        }

        public void UpdatePERenderInfo()
        {
            ///////////////////////////////////////////////////
            // Make sure the selected attributes are sane
            Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].SanityCheck();

            Game.MenuMan.FEHomeBody.Info = Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex];

            TimeSpan tmpts = Game.CurrentGameTime.ElapsedGameTime;
            TimeSpan ets = new TimeSpan(tmpts.Ticks);

            Game.MenuMan.FEHomeBody.mAnimationPlayer.UpdateTimers(ets, Game.CurrentGameTime.ElapsedGameTime.TotalSeconds);

            // X and Y scale with weight and Z with height relative to 1.8. A height of 1.8 gives
            // the base 8, and a height of 2.0 gives about 8.89.
            Matrix hmt = Matrix.CreateScale(8.0f * Game.MenuMan.FEHomeBody.Info.mWeight, 8.0f * Game.MenuMan.FEHomeBody.Info.mWeight, 8.0f * Game.MenuMan.FEHomeBody.Info.mHeight / 1.8f);
            // The body is animated at the pitch centre, half the world dimensions on X and Y.
            hmt.M41 = Game.PitchRend.WorldDims.X * 0.5f;
            hmt.M42 = Game.PitchRend.WorldDims.Y * 0.5f;
            Game.MenuMan.FEHomeBody.mAnimationPlayer.Update(ref hmt);
            Game.MenuMan.FEHomeBody.S = Game.GameMan.HomeTeam.TeamDefinition.Kits[Game.GameMan.HomeTeamKit];
            Game.GameMan.HomeTeam.NeedsShirtRenderUpdate = true;

            Vector3 camOffset = new Vector3(0.0f, 4.0f, 0.5f);
            Vector3 editShirtTarget = new Vector3(1.8f, 0.0f, 0.0f);
            // The camera orbits about Z at 0.3 rad per second of total game time, about one turn
            // every 21 seconds.
            Matrix camRotation = Matrix.CreateRotationZ((float)Game.CurrentGameTime.TotalGameTime.TotalSeconds * 0.3f);
            camOffset = Vector3.Transform(camOffset, camRotation);
            // The camera height bobs by 1 ± 0.5 on top of the 0.5 base. That keeps it 1.0 to 2.0
            // above the target, with a 0.4 rad/s sine.
            camOffset.Z += 1.0f + 0.5f * (float)Math.Sin((float)Game.CurrentGameTime.TotalGameTime.TotalSeconds * 0.4f);
            editShirtTarget = Vector3.Transform(editShirtTarget, camRotation);
            // The target circles the pitch centre at radius 1.8 and height 1, in step with the
            // camera rotation. The camera is always offset from that moving target.
            Game.GameCamera.mTarget = new Vector3(Game.PitchRend.WorldDims.X * 0.5f, Game.PitchRend.WorldDims.Y * 0.5f, 1.0f) + editShirtTarget;
            Game.GameCamera.mUp = new Vector3(0.0f, 0.0f, 1.0f); /* Don't adjust this or bad things will happen. */
            Game.GameCamera.mPos = Game.GameCamera.mTarget + camOffset;
            // The body's location is a plain translation to the pitch centre at ground level,
            // without the weight and height scale used for animation.
            Game.MenuMan.FEHomeBody.SetLocation(Matrix.CreateTranslation(Game.PitchRend.WorldDims.X * 0.5f, Game.PitchRend.WorldDims.Y * 0.5f, 0.0f));
        }

        /// <summary>
        /// Update function for the player edit menu
        /// </summary>
        public void PlayerEditUpdate()
        {
            // DefaultUpdate runs first, and then the preview is refreshed every frame from the
            // currently selected player.
            DefaultUpdate();

            UpdatePERenderInfo();
        }
    }
}
