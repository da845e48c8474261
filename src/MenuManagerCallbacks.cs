#region Using Statements
using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

using Lacrosse;
#endregion

namespace Lacrosse
{
    public partial class MenuManager
    {
        #region func callbacks

        #region FuncCallbacks
        /// <summary>
        /// Change the name in the name entry dialog
        /// </summary>
        private void PromptForNewName()
        {
            // dummy out if the guide is already up
            if (Guide.IsVisible)
            {
                // The guide can show only one window at a time, so a second request while it is up
                // is ignored.
                return;
            }

            // call the guide
            Guide.BeginShowKeyboardInput(
                Game.MenuMan.mLastMenuController,
                "Enter Player Name",
                "Please enter the name for your player",
                Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mName,
                new AsyncCallback(GuidePromptCallback),
                GuideCallbackObject);

            // hide the active dialog
            Game.MenuMan.mHideDialog = true;

            // ProgressFromDialog, called from the guide callback, moves to this screen once a name
            // has been entered.
            Game.MenuMan.ScreenToProgressTo = Game.MenuMan.ChangePlayerName;

            Game.MenuMan.mDialogText.Clear();
            Game.MenuMan.mDialogText.Add("Enter Player Name");

            // pop a prompt dialog
            Game.MenuMan.PopStringInputDialog();
        }

        /// <summary>
        /// User has entered string for player name
        /// </summary>
        /// <param name="ar"></param>
        private void GuidePromptCallback(IAsyncResult ar)
        {
            // EndShowKeyboardInput returns null when the user cancels, which is why progression is
            // gated on a non-null string.
            Game.MenuMan.mDialogString = Guide.EndShowKeyboardInput(ar);

            // end the dialog
            Game.MenuMan.mDialogActive = MenuManager.Dialog.eInActive;

            // On cancel the dialog is just closed and the screen stays where it was.
            if (Game.MenuMan.mDialogString != null)
            {
                Game.MenuMan.ProgressFromDialog();
            }

        }

        /// <summary>
        /// Create a new dir in the craptacular XBox save file system.
        /// </summary>
        /// <param name="DirName">Dir name to add</param>
        /// <returns>True on success</returns>
        public bool CreateDivisionDir(string DirName)
        {
            // Any storage or IO failure is swallowed and reported as false, so callers must treat
            // false as "folder may not exist" rather than as a specific error.
            try
            {
                if ((Game.SaveDevice == null) ||
                    (!Game.SaveDevice.IsConnected))
                {
                    // Save Device Error
                    Game.MenuMan.PopInfoDialog("Save Device Error");
                    return false;
                }

                // Open a storage container.
                StorageContainer container =
                    Game.SaveDevice.OpenContainer(Game.MenuMan.GetContainerName());
                // The container is opened only to resolve its root path; custom conference folders
                // live under TeamDefs beneath it, so the folder name is appended directly to this
                // path.
                string totalPath = Path.Combine(container.Path, "TeamDefs") + Path.DirectorySeparatorChar;

                // see if we have it?
                if (!Directory.Exists(totalPath + DirName))
                {
                    // nope - add it
                    Directory.CreateDirectory(totalPath + DirName);
                    // DivisionNames gains an entry only when the folder was actually created, so
                    // calling this for an existing folder leaves the list without a duplicate.
                    Game.GameMan.DivisionNames.Add(DirName);
                }

                // The container is released on the success path only; if Directory calls throw,
                // the catch returns false without disposing it.
                container.Dispose();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Make the dialog a new conference for adding a new league of my own
        /// </summary>
        private void CreateNewDivisionFunc()
        {
            try
            {
                // An empty or null name from the keyboard guide is reported with the same
                // save-device message as a missing device, and the menu returns to team select.
                if ((Game.SaveDevice == null) ||
                    (!Game.SaveDevice.IsConnected)||
                    (string.IsNullOrEmpty(mDialogString)))
                {
                    // Save Device Error
                    Game.MenuMan.PopInfoDialog("Save Device Error");

                    // back to team select
                    ChangeToScreen(EditTeamSelect);

                    return;
                }

                // Open a storage container.
                StorageContainer container =
                    Game.SaveDevice.OpenContainer(Game.MenuMan.GetContainerName());
                string totalPath = Path.Combine(container.Path, "TeamDefs") + Path.DirectorySeparatorChar;

                // truncate conference name
                if (mDialogString.Length > 32)
                {
                    // Names longer than 32 characters are cut to their first 32, e.g. a 40
                    // character name loses its last 8; the duplicate check below runs on the
                    // truncated name, so two long names sharing a 32 character prefix collide.
                    mDialogString = mDialogString.Remove(32, (mDialogString.Length - 32));
                }

                // Existing folder means duplicate conference; the container is disposed here
                // because this early return skips the disposal at the end.
                if (Directory.Exists(totalPath + mDialogString))
                {
                    // already have this lge name!
                    Game.MenuMan.PopInfoDialog("A Conference with this name already exists");

                    container.Dispose();

                    // back to team select
                    ChangeToScreen(EditTeamSelect);

                    return;
                }

                // create a new directory
                Directory.CreateDirectory(totalPath + mDialogString);
                // The new name is appended, so its index is Count-1, which is what the selection
                // index is set to next.
                Game.GameMan.DivisionNames.Add(mDialogString);

                // select the new conference
                Game.MenuMan.CompTeamCurrentDivisionSelectIndex = Game.GameMan.DivisionNames.Count-1;

                // back to team select
                ChangeToScreen(EditTeamSelect);

                container.Dispose();
            }
            catch (Exception)
            {
                // Any exception after the container opened leaves it undisposed and shows the
                // generic save-device message.
                Game.MenuMan.PopInfoDialog("Save Device Error");

                // back to team select
                ChangeToScreen(EditTeamSelect);
            }
        }

        /// <summary>
        /// Cancel online play
        /// </summary>
        private void QuitOnlineConfirmUpdate()
        {
            // close a previous session
            if (Game.GameMan.GameNet.NetSession != null)
            {
                // The session is disposed and then nulled so later checks of NetSession see no
                // session instead of a disposed object.
                Game.GameMan.GameNet.NetSession.Dispose();
                Game.GameMan.GameNet.NetSession = null;
            }

            // re-init controllers
            Game.GameMan.InitControllers();

            // System link and online play return to different multiplayer menus after the session
            // is torn down.
            if (!Game.GameMan.GameNet.IsSystemLink)
            {
                // go back to player one menu
                ChangeToScreen(MPMenu2);
            }
            else
            {
                // go back to player one menu
                ChangeToScreen(MPMenu3);
            }
        }

        /// <summary>
        /// Delete a "Home made" league
        /// </summary>
        private void DeleteLeagueFunc()
        {
            if ((Game.SaveDevice == null) ||
                (!Game.SaveDevice.IsConnected))
            {
                // Save Device Error
                Game.MenuMan.PopInfoDialog("Save Device Error");

                // back to team select
                ChangeToScreen(EditTeamSelect);

                return;
            }

            try
            {
                // Open a storage container.
                StorageContainer container =
                    Game.SaveDevice.OpenContainer(Game.MenuMan.GetContainerName());
                string totalPath = Path.Combine(container.Path, "TeamDefs") + Path.DirectorySeparatorChar;

                // Directory.Delete without the recursive flag throws if the conference folder
                // still holds team files, so only an empty conference is removed; the catch then
                // leaves the list and screen unchanged.
                Directory.Delete(totalPath + Game.GameMan.DivisionNames[Game.MenuMan.CompTeamCurrentDivisionSelectIndex]);
                // The folder is deleted before the list entry, so a failed delete leaves the name
                // in the list and both stay in step.
                Game.GameMan.DivisionNames.Remove(Game.GameMan.DivisionNames[Game.MenuMan.CompTeamCurrentDivisionSelectIndex]);

                // Stepping back one keeps the selection on the entry before the removed one;
                // deleting index 0 leaves the index at -1.
                Game.MenuMan.CompTeamCurrentDivisionSelectIndex--;

                // back to team select
                ChangeToScreen(EditTeamSelect);

                container.Dispose();
            }
            catch (Exception)
            {
                // do nothing
            }
        }

        /// <summary>
        /// clear nase player stats
        /// </summary>
        private void ClearStatsFunc()
        {
            int index = Game.MenuMan.StatIndexToClear;

            // Stats in memory are reset even when no save device is present; the file delete below
            // is only attempted when one is connected.
            Game.GameMan.Controllers[Game.MenuMan.StatIndexToClear].LifeStats.Reset();

            if ((Game.SaveDevice != null) &&
                (Game.SaveDevice.IsConnected))
            {
                // if we're a real controller, get rid of the save too
                string Name = Game.GameMan.GetNameForPadIndexNull(index);
                // A null name means the pad has no signed-in profile name, so there is no
                // per-player stats file to delete.
                if (Name != null)
                {
                    try
                    {
                        // Open a storage container.
                        StorageContainer container =
                            Game.SaveDevice.OpenContainer(Game.MenuMan.GetContainerName());

                        // Stats files are named after the player with a .Stats extension in the
                        // container root.
                        string filename = Path.Combine(container.Path, Name + ".Stats");

                        // See whether the save game file exists.
                        if (File.Exists(filename))
                        {
                            File.Delete(filename);
                        }

                        container.Dispose();
                    }
                    catch (Exception)
                    {
                        // do nothing as we failed to delete the file
                    }
                }
            }

            // go back to career stats
            ChangeToScreen(CareerStats);
        }

        /// <summary>
        /// Delete a team from a "Home made" league
        /// </summary>
        private void DeleteTeamFunc()
        {
            try
            {
                if ((Game.SaveDevice == null) ||
                    (!Game.SaveDevice.IsConnected))
                {
                    // Save Device Error
                    Game.MenuMan.PopInfoDialog("Save Device Error");

                    // back to team select
                    ChangeToScreen(EditTeamSelect);

                    return;
                }

                // Open a storage container.
                StorageContainer container =
                    Game.SaveDevice.OpenContainer(Game.MenuMan.GetContainerName());

                // TeamDef.FileName already includes its conference subfolder, so it is combined
                // with TeamDefs to reach the file.
                string teamPath = Path.Combine(container.Path, "TeamDefs", Game.GameMan.TeamDefinitions[CompTeamSelectIndex].FileName);

                // The file is deleted before the in-memory list is changed, so if the delete
                // throws the list still matches disk.
                File.Delete(teamPath);
                // The index is captured before removal; ReSetCompTeamSelectIndex then moves the
                // selection off the removed slot.
                int index = CompTeamSelectIndex;
                Game.GameMan.TeamDefinitions.Remove(Game.GameMan.TeamDefinitions[index]);

                EditMenu.ReSetCompTeamSelectIndex();

                ChangeToScreen(EditTeamSelect);

                container.Dispose();
            }
            catch (Exception)
            {
                // do nothing
            }
        }

        /// <summary>
        /// Save any changes made since last save
        /// </summary>
        private void SaveChangesAndExit()
        {
            // Saving also refreshes PreEditDef, so a later cancel restores the just-saved version
            // rather than older data.
            SaveWholeTeamDef();

            // back to team select
            ChangeToScreen(EditTeamSelect);
        }

        /// <summary>
        /// Find out if a dialog can be shown
        /// </summary>
        private void ShowSaveOptionDialog()
        {
            // Does nothing while another dialog is active, so repeated calls per frame cannot
            // stack dialogs.
            if (mDialogActive == Dialog.eInActive)
            {
                if (Game.MenuMan.PotentialUnsavedChanges)
                {
                    // more interactive here
                    mDialogActive = Dialog.eActive;
                    mHideDialog = false;
                    mDialogContinueString = " Save Changes";
                    mDialogText.Clear();
                    mDialogText.Add(SaveOption);
                    mDialogText.Add(SaveOption2);
                    mDialogText.Add(SaveOption3);
                    mDialogText.Add(SaveOption4);
                    ScreenToProgressTo = SaveChangesAndExitScreen;
                    // The flag is cleared as soon as the prompt opens, so the next call without
                    // further edits takes the discard path.
                    Game.MenuMan.PotentialUnsavedChanges = false;
                }
                else
                {
                    // back to team select
                    PreEditDef.CopyTo(Game.GameMan.HomeTeam.TeamDefinition);
                    Game.PitchRend.InitializeStandDefinitions();
                    ChangeToScreen(Game.MenuMan.CurrentScreen.mScreenToReturnTo);
                }
            }
        }

        /// <summary>
        /// Show standard LIVE dialog stuff
        /// </summary>
        public void ShowBuyDialog()
        {
            ShowMarket();

            // always return to main menu
            ChangeToScreen(MainMenu);
        }

        /// <summary>
        /// Show standard LIVE dialog stuff
        /// </summary>
        public void ShowSignInDialog()
        {
            bool onlineOnly = !Game.GameMan.GameNet.IsSystemLink;
            // Sign-in is limited to online profiles except on system link, where local profiles
            // are enough.
            Guide.ShowSignIn(Game.GameMan.GameNet.MaxLocalPlayers, onlineOnly);
        }

        /// <summary>
        /// Show standard LIVE dialog stuff
        /// </summary>
        public void ShowSmallSignInDialog()
        {   
            bool onlineOnly = !Game.GameMan.GameNet.IsSystemLink;
            // Same rule as ShowSignInDialog but for a single player.
            Guide.ShowSignIn(1, onlineOnly);
        }

        /// <summary>
        /// Show sign in failed dialog
        /// </summary>
        public void ShowInviteFailedSignIn()
        {
            // more interactive here
            mDialogActive = Dialog.eActive;
            mHideDialog = false;
            mDialogContinueString = " Continue";
            mDialogText.Clear();
            mDialogText.Add(InviteSignedInFail);
            mDialogText.Add(InviteSignedInFail1);
            mDialogText.Add(InviteSignedInFail2);
            mDialogText.Add(InviteSignedInFail3);
            ScreenToProgressTo = MainMenu;
        }

        /// <summary>
        /// Change a players name after edit
        /// </summary>
        private void ChangePlayerNameFunc()
        {
            // Player names use the same 32 character limit as conference and team names.
            if (mDialogString.Length > 32)
            {
                mDialogString = mDialogString.Remove(32, (mDialogString.Length - 32));
            }

            Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mName = mDialogString;
            // The name is drawn on the shirt, so its texture must be rebuilt.
            Game.GameMan.HomeTeam.NeedsShirtRenderUpdate = true;
            PlayerEditScreen.Title = "Player Edit: " + Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mName + " (" + Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mSquadNo + ")";
            // The screen change comes first so CurrentScreen is the player edit screen when its
            // labels are refreshed.
            ChangeToScreen(PlayerEditScreen);

            // update the player edit screen labels
            CurrentScreen.UpdatePERenderInfo();
        }

        /// <summary>
        /// Go to the TW4 site for a download
        /// </summary>
        private void BailToUpdate()
        {
            // update live
            Game.LaunchBrowserOnBail = true;
            Game.BailURL = "http://www.games.example/downloads.html";
            Game.GameMan.QuitRequested = true;
        }
        #endregion

        #region EditFuncCallbacks
        /// <summary>
        /// Change difficulty left or right
        /// </summary>
        private void ChangeDifficultyLevel()
        {
            // Difficulty has two states here, so left and right both simply toggle it.
            if (LeftDeBounce())
            {
                ToggleDifficultyFunc();
            }
            else if (RightDeBounce())
            {
                ToggleDifficultyFunc();
            }
        }

        /// <summary>
        /// Reset the storage device choice so it is asked for again
        /// </summary>
        private void ChangeStorageDeviceFunc()
        {
            // Clearing the choice makes the game ask for a storage device again.
            Game.SaveDeviceChosen = Game.SaveDeviceStates.eSaveDeviceNotChosen;
        }

        /// <summary>
        /// Change Camera between side, end and iso
        /// </summary>
        private void ChangeCameraMode()
        {
            if (LeftDeBounce())
            {
                // Camera modes wrap in both directions over the SideOnCamera entries, e.g. with 3
                // entries, left from 0 goes to 2 and right from 2 goes to 0.
                Game.GameSettings.CameraMode--;
                if (Game.GameSettings.CameraMode < 0)
                {
                    Game.GameSettings.CameraMode = Game.GameCamera.SideOnCamera.Length - 1;
                }
                // Offsets are recomputed before saving so the new mode shows at once.
                Game.GameCamera.SetCameraOffsets();
                Game.GameSettings.Save();
            }
            else if (RightDeBounce())
            {
                Game.GameSettings.CameraMode++;
                if (Game.GameSettings.CameraMode > (Game.GameCamera.SideOnCamera.Length - 1))
                {
                    Game.GameSettings.CameraMode = 0;
                }
                Game.GameCamera.SetCameraOffsets();
                Game.GameSettings.Save();
            }
        }

        /// <summary>
        /// Change commentator volume
        /// </summary>
        private void ChangeCommentatorVolume()
        {
            // Volume uses LeftPressed, not the debounced check, so holding the control keeps
            // stepping 0.02 per frame; 0 to the 2.0 cap takes 100 frames.
            if (LeftPressed())
            {
                Game.GameSettings.CommentaryVolume -= 0.02f;
                if (Game.GameSettings.CommentaryVolume < 0.0f)
                {
                    Game.GameSettings.CommentaryVolume = 0.0f;
                }
                Game.GameMan.SetAudioLevels();
                Game.GameSettings.Save();
            }
            else if (RightPressed())
            {
                Game.GameSettings.CommentaryVolume += 0.02f;
                if (Game.GameSettings.CommentaryVolume > 2.0f)
                {
                    Game.GameSettings.CommentaryVolume = 2.0f;
                }
                Game.GameMan.SetAudioLevels();
                Game.GameSettings.Save();
            }
        }

        /// <summary>
        /// Change audio volume
        /// </summary>
        private void ChangeAudioVolume()
        {
            if (LeftPressed())
            {
                Game.GameSettings.DefaultVolume -= 0.02f;
                if (Game.GameSettings.DefaultVolume < 0.0f)
                {
                    Game.GameSettings.DefaultVolume = 0.0f;
                }
                Game.GameMan.SetAudioLevels();
                Game.GameSettings.Save();
            }
            else if (RightPressed())
            {
                Game.GameSettings.DefaultVolume += 0.02f;
                if (Game.GameSettings.DefaultVolume > 2.0f)
                {
                    Game.GameSettings.DefaultVolume = 2.0f;
                }
                Game.GameMan.SetAudioLevels();
                Game.GameSettings.Save();
            }
        }

        /// <summary>
        /// Change game music volume
        /// </summary>
        private void ChangeMusicVolume()
        {
            if (LeftPressed())
            {
                // Music steps twice as fast as the other volumes, 0.04 per frame, so 0 to 2.0
                // takes 50 frames.
                Game.GameSettings.MusicVolume -= 0.04f;
                if (Game.GameSettings.MusicVolume < 0.0f)
                {
                    Game.GameSettings.MusicVolume = 0.0f;
                }
                Game.GameMan.SetAudioLevels();
                Game.GameSettings.Save();
            }
            else if (RightPressed())
            {
                Game.GameSettings.MusicVolume += 0.04f;
                if (Game.GameSettings.MusicVolume > 2.0f)
                {
                    Game.GameSettings.MusicVolume = 2.0f;
                }
                Game.GameMan.SetAudioLevels();
                Game.GameSettings.Save();
            }
        }

        /// <summary>
        /// Change camera direction in match flow
        /// </summary>
        private void ChangeCameraFlip()
        {
            if (LeftDeBounce() ||
                RightDeBounce())
            {
                Game.GameSettings.CameraSwapAtEndOfQuarter = !Game.GameSettings.CameraSwapAtEndOfQuarter;
                Game.GameCamera.SetCameraOffsets();
                Game.GameSettings.Save();
            }
        }

        /// <summary>
        /// Change Rumble on physics impacts
        /// </summary>
        private void ChangeRumble()
        {
            if (LeftDeBounce())
            {
                ToggleRumbleFunc();
            }
            else if (RightDeBounce())
            {
                ToggleRumbleFunc();
            }
        }

        /// <summary>
        /// Change player speed
        /// </summary>
        private void ChangePlayerSpeed()
        {
            if (LeftPressed())
            {
                // Held input changes speed by 0.1 per frame within 20 to 50; this value is not
                // saved with the settings.
                Player.AIForceFactor -= 0.1f;
                if (Player.AIForceFactor < 20.0f)
                {
                    Player.AIForceFactor = 20.0f;
                }
            }
            else if (RightPressed())
            {
                Player.AIForceFactor += 0.1f;

                if (Player.AIForceFactor > 50.0f)
                {
                    Player.AIForceFactor = 50.0f;
                }
            }
        }

        /// <summary>
        /// Change OSD stat display
        /// </summary>
        private void ChangeOSDStats()
        {
            if (LeftDeBounce())
            {
                // Either direction flips the on-screen stats flag.
                ToggleSettingsBoolValue(ref Game.OSDRend.mDisplayStats);
            }
            else if (RightDeBounce())
            {
                ToggleSettingsBoolValue(ref Game.OSDRend.mDisplayStats);
            }
        }

        /// <summary>
        /// Change player swtich
        /// </summary>
        private void ChangePlayerSwitch()
        {
            if (LeftDeBounce())
            {
                TogglePlayerSwitchFunc();
            }
            else if (RightDeBounce())
            {
                TogglePlayerSwitchFunc();
            }
        }

        /// <summary>
        /// Add a new team to the league
        /// </summary>
        private void AddNewTeamToLeagueFunc()
        {
            try
            {
                if ((Game.SaveDevice == null) ||
                    (!Game.SaveDevice.IsConnected) ||
                    (string.IsNullOrEmpty(mDialogString)))
                {
                    // Save Device Error
                    Game.MenuMan.PopInfoDialog("Save Device Error");

                    // back to team select
                    ChangeToScreen(EditTeamSelect);

                    return;
                }

                // Open a storage container.
                StorageContainer container =
                    Game.SaveDevice.OpenContainer(Game.MenuMan.GetContainerName());
                string totalPath = Path.Combine(container.Path, "TeamDefs") + Path.DirectorySeparatorChar;
                // The container is closed right after reading its path; TeamDef.Save opens storage
                // itself.
                container.Dispose();

                TeamDef def = new TeamDef();
                def.TeamName = mDialogString;

                if (def.TeamName.Length > 32)
                {
                    def.TeamName = def.TeamName.Remove(32, (def.TeamName.Length - 32));
                }

                // The file path is conference folder plus team name plus .xml, so the team name
                // must be usable as a file name.
                def.FileName = Path.Combine(Game.GameMan.DivisionNames[Game.MenuMan.CompTeamCurrentDivisionSelectIndex], def.TeamName + ".xml");
                def.LeagueName = Game.GameMan.DivisionNames[Game.MenuMan.CompTeamCurrentDivisionSelectIndex];
                // A made team has no logo files: the team select screen draws the pad icon for it.
                def.LogoTex = def.IconTex = Game.MenuMan.mPadTex;


                // The team is added to the list only if the save succeeds, and it becomes the
                // selected team at Count-1.
                if (def.Save(true))
                {
                    Game.GameMan.TeamDefinitions.Add(def);
                    Game.MenuMan.CompTeamSelectIndex = Game.GameMan.TeamDefinitions.Count - 1;
                }

                // return to team select
                ChangeToScreen(EditTeamSelect);
            }
            catch (Exception)
            {
                // do nothing
            }
        }

        #endregion

        #endregion

        #region Inputs
        /// <summary>
        /// uber-Left check for left press on all pads
        /// </summary>
        /// <returns></returns>
        public bool OtherLeftPressed()
        {
            // The W A S D keys and the right stick form a second direction set, separate from the
            // arrow keys, D-pad and left stick used for menu movement.
            if (Game.CurrentKeyboardState.IsKeyDown(Keys.A))
            {
                return true;
            }

            for (int i = 0; i < Game.CurrentPadState.Length; i++)
            {
                if (Game.CurrentPadState[i].IsConnected)
                {
                    // Any connected pad past the 0.3 dead zone counts, so any player can drive the
                    // menu.
                    if (Game.CurrentPadState[i].ThumbSticks.Right.X < -0.3f)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Check start. This is a press because we check for "Start" watcher
        /// menu and start to kick off.
        /// </summary>
        /// <returns></returns>
        public bool StartPressed()
        {
            for (int i = 0; i < Game.CurrentPadState.Length; i++)
            {
                if (Game.CurrentPadState[i].IsConnected)
                {
                    if (Game.CurrentPadState[i].Buttons.Start == ButtonState.Pressed)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// uber-Right check for right press on all pads
        /// </summary>
        /// <returns></returns>
        public bool OtherRightPressed()
        {
            if (Game.CurrentKeyboardState.IsKeyDown(Keys.D))
            {
                return true;
            }

            for (int i = 0; i < Game.CurrentPadState.Length; i++)
            {
                if (Game.CurrentPadState[i].IsConnected)
                {
                    if (Game.CurrentPadState[i].ThumbSticks.Right.X > 0.3f)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// uber-Up check for up press on all pads
        /// </summary>
        /// <returns></returns>
        public bool OtherUpPressed()
        {
            if (Game.CurrentKeyboardState.IsKeyDown(Keys.W))
            {
                return true;
            }

            for (int i = 0; i < Game.CurrentPadState.Length; i++)
            {
                if (Game.CurrentPadState[i].IsConnected)
                {
                    // Y below -0.3 counts as up here, the opposite sign from the debounced Up
                    // check that uses Y above 0.3.
                    if (Game.CurrentPadState[i].ThumbSticks.Right.Y < -0.3f)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// uber-Down check for down press on all pads
        /// </summary>
        /// <returns></returns>
        public bool OtherDownPressed()
        {
            if (Game.CurrentKeyboardState.IsKeyDown(Keys.S))
            {
                return true;
            }

            for (int i = 0; i < Game.CurrentPadState.Length; i++)
            {
                if (Game.CurrentPadState[i].IsConnected)
                {
                    if (Game.CurrentPadState[i].ThumbSticks.Right.Y > 0.3f)
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// uber-Left check for left press on all pads
        /// </summary>
        /// <returns></returns>
        private bool LeftPressed()
        {
            if (Game.CurrentKeyboardState.IsKeyDown(Keys.Left))
            {
                return true;
            }
            
            for (int i = 0; i < Game.CurrentPadState.Length; i++)
            {
                if (Game.CurrentPadState[i].IsConnected)
                {
                    if (Game.CurrentPadState[i].DPad.Left == ButtonState.Pressed)
                    {
                        return true;
                    }

                    if (Game.CurrentPadState[i].ThumbSticks.Left.X < -0.3f)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// uber-Right check for right press on all pads
        /// </summary>
        /// <returns></returns>
        private bool RightPressed()
        {
            if (Game.CurrentKeyboardState.IsKeyDown(Keys.Right))
            {
                return true;
            }

            for (int i = 0; i < Game.CurrentPadState.Length; i++)
            {
                if (Game.CurrentPadState[i].IsConnected)
                {
                    if (Game.CurrentPadState[i].DPad.Right == ButtonState.Pressed)
                    {
                        return true;
                    }

                    if (Game.CurrentPadState[i].ThumbSticks.Left.X > 0.3f)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// uber-Down check for debounce on pad. Returns true if the button is pressed this frame and
        /// wasn't pressed last frame or stick is all the way in a particular direction
        /// where it wasn't last frame
        /// </summary>
        public bool DownDeBounce()
        {
            if (Game.CurrentKeyboardState.IsKeyDown(Keys.Down) && 
                !Game.LastKeyboardState.IsKeyDown(Keys.Down))
            {
                return true;
            }

            for (int i = 0; i < Game.CurrentPadState.Length; i++)
            {
                if (Game.CurrentPadState[i].IsConnected)
                {
                    GamePadDPad dPad = Game.CurrentPadState[i].DPad;

                    if (dPad.Down == ButtonState.Pressed)
                    {
                        if (Game.LastPadState[i].DPad.Down != ButtonState.Pressed)
                        {
                            return true;
                        }
                    }

                    GamePadThumbSticks thumbSticks = Game.CurrentPadState[i].ThumbSticks;
                    // The stick edge fires when it crosses the 0.3 threshold this frame and was
                    // inside it last frame; the same rule applies in the other debounce checks.
                    if (thumbSticks.Left.Y < -0.3f)
                    {
                        if (Game.LastPadState[i].ThumbSticks.Left.Y > -0.3f)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// uber-Up check for debounce on pad. Returns true if the button is pressed this frame and
        /// wasn't pressed last frame or stick is all the way in a particular direction
        /// where it wasn't last frame
        /// </summary>
        public bool UpDeBounce()
        {
            if (Game.CurrentKeyboardState.IsKeyDown(Keys.Up) &&
                !Game.LastKeyboardState.IsKeyDown(Keys.Up))
            {
                return true;
            }

            for (int i = 0; i < Game.CurrentPadState.Length; i++)
            {
                if (Game.CurrentPadState[i].IsConnected)
                {
                    GamePadDPad dPad = Game.CurrentPadState[i].DPad;

                    if (dPad.Up == ButtonState.Pressed)
                    {
                        if (Game.LastPadState[i].DPad.Up != ButtonState.Pressed)
                        {
                            return true;
                        }
                    }

                    GamePadThumbSticks thumbSticks = Game.CurrentPadState[i].ThumbSticks;
                    if (thumbSticks.Left.Y > 0.3f)
                    {
                        if (Game.LastPadState[i].ThumbSticks.Left.Y < 0.3f)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// uber-Right check for debounce on pad. Returns true if the button is pressed this frame and
        /// wasn't pressed last frame or stick is all the way in a particular direction
        /// where it wasn't last frame
        /// </summary>
        public bool RightDeBounce()
        {
            if (Game.CurrentKeyboardState.IsKeyDown(Keys.Right) &&
                !Game.LastKeyboardState.IsKeyDown(Keys.Right))
            {
                return true;
            }

            for (int i = 0; i < Game.CurrentPadState.Length; i++)
            {
                if (Game.CurrentPadState[i].IsConnected)
                {
                    GamePadDPad dPad = Game.CurrentPadState[i].DPad;

                    if (dPad.Right == ButtonState.Pressed)
                    {
                        if (Game.LastPadState[i].DPad.Right != ButtonState.Pressed)
                        {
                            return true;
                        }
                    }

                    GamePadThumbSticks thumbSticks = Game.CurrentPadState[i].ThumbSticks;
                    if (thumbSticks.Left.X > 0.3f)
                    {
                        if (Game.LastPadState[i].ThumbSticks.Left.X < 0.3f)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// uber-Left check for debounce on pad. Returns true if the button is pressed this frame and
        /// wasn't pressed last frame or stick is all the way in a particular direction
        /// where it wasn't last frame
        /// </summary>
        public bool LeftDeBounce()
        {
            if (Game.CurrentKeyboardState.IsKeyDown(Keys.Left) &&
                !Game.LastKeyboardState.IsKeyDown(Keys.Left))
            {
                return true;
            }

            for (int i = 0; i < Game.CurrentPadState.Length; i++)
            {
                if (Game.CurrentPadState[i].IsConnected)
                {
                    GamePadDPad dPad = Game.CurrentPadState[i].DPad;

                    if (dPad.Left == ButtonState.Pressed)
                    {
                        if (Game.LastPadState[i].DPad.Left != ButtonState.Pressed)
                        {
                            return true;
                        }
                    }

                    GamePadThumbSticks thumbSticks = Game.CurrentPadState[i].ThumbSticks;
                    if (thumbSticks.Left.X < -0.3f)
                    {
                        if (Game.LastPadState[i].ThumbSticks.Left.X > -0.3f)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        #endregion

        #region edit
        /// <summary>
        /// Change player weight
        /// </summary>
        private void ChangePlayerWeight()
        {
            if (LeftPressed())
            {
                // Scaled by frame time, so holding changes weight by 0.4 per second whatever the
                // frame rate; no bound is applied here.
                Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mWeight -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 0.4f;
            }
            if (RightPressed())
            {
                Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mWeight += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 0.4f;
            }
        }

        /// <summary>
        /// Change player skin tone
        /// </summary>
        private void ChangePlayerAppearance()
        {
            if (LeftDeBounce())
            {
                // Left raises and right lowers the skin tone index, the reverse of the squad
                // number, and no range check is applied here.
                Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mSkinToneIndex++;
            }
            if (RightDeBounce())
            {
                Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mSkinToneIndex--;
            }
        }

        /// <summary>
        /// Change player number
        /// </summary>
        private void ChangePlayerSquadNumber()
        {
            if (LeftDeBounce())
            {
                Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mSquadNo--;
                // SanityCheck runs right after each step so the number is kept in its allowed
                // range before the shirt and title use it.
                Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].SanityCheck();
                Game.GameMan.HomeTeam.NeedsShirtRenderUpdate = true;
                PlayerEditScreen.Title = "Player Edit: " + Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mName + " (" + Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mSquadNo + ")";
            }
            if (RightDeBounce())
            {
                Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mSquadNo++;
                Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].SanityCheck();
                Game.GameMan.HomeTeam.NeedsShirtRenderUpdate = true;
                PlayerEditScreen.Title = "Player Edit: " + Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mName + " (" + Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mSquadNo + ")";
            }
        }

        /// <summary>
        /// Change player height
        /// </summary>
        private void ChangePlayerHeight()
        {
            if (LeftPressed())
            {
                Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mHeight -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 0.3f;
            }
            if (RightPressed())
            {
                Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mHeight += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 0.3f;
            }
        }

        /// <summary>
        /// Change player star rating
        /// </summary>
        private void ChangePlayerStarRating()
        {
            if (LeftPressed())
            {
                // Holding changes the star rating by 1.5 per second; no bound is applied here.
                Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mStarRating -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 1.5f;
            }
            if (RightPressed())
            {
                Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mStarRating += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 1.5f;
            }
        }

        /// <summary>
        /// Copy the edited strip data to the main def
        /// </summary>
        public void CopyEditedStripBack()
        {
            switch (EditedStrip)
            {
                case StripBeingEdited.eHomeKit:
                    // Kits 0, 1 and 2 hold home, away and third strips; any other EditedStrip
                    // value copies nothing.
                    Game.GameMan.HomeTeam.TeamDefinition.Kits[0] = EditStrip;
                    break;
                case StripBeingEdited.eAwayKit:
                    Game.GameMan.HomeTeam.TeamDefinition.Kits[1] = EditStrip;
                    break;
                case StripBeingEdited.eThirdKit:
                    Game.GameMan.HomeTeam.TeamDefinition.Kits[2] = EditStrip;
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Save the current version of the team definition
        /// </summary>
        private void SaveWholeTeamDef()
        {
            // The definition is checked before writing so out-of-range values are not saved.
            Game.GameMan.HomeTeam.TeamDefinition.SanityCheck();
            Game.GameMan.HomeTeam.TeamDefinition.Save(false);
            Game.MenuMan.PotentialUnsavedChanges = false;
            // The snapshot taken after saving becomes the baseline a later discard restores.
            Game.GameMan.HomeTeam.TeamDefinition.CopyTo(PreEditDef);
            Game.PitchRend.InitializeStandDefinitions();
        }

        /// <summary>
        /// Reload the current team file
        /// </summary>
        private void Reload()
        {
            // Replaces the edited definition with the file on disk, discarding unsaved edits.
            Game.GameMan.HomeTeam.TeamDefinition = TeamDef.Load(Game.GameMan.HomeTeam.TeamDefinition.FileName);
        }
        #endregion

        #region CupStuff
        /// <summary>
        /// Make a random color
        /// </summary>
        /// <returns></returns>
        public Color RandomColor()
        {
            // About a quarter of the calls return white; the rest pick each channel from 0 to 254,
            // since NextDouble is below 1.
            if (CupRand.NextDouble() < 0.25)
            {
                return Color.White;
            }
            return new Color((byte)((CupRand.NextDouble() * 255)),
                (byte)((CupRand.NextDouble() * 255)),
                (byte)((CupRand.NextDouble() * 255)));
        }

        /// <summary>
        /// Randomize the helmet. Uses colors already set in the kit, or a random color.
        /// </summary>
        public void RandomizeHelmet()
        {
            // first color
            double rand = CupRand.NextDouble();
            // Bands: 20% random, 15% shirt, 15% base shirt, 20% second short, 20% base short; the
            // last 10% leave the current helmet colour.
            if (rand < 0.2)
            {
                // random
                EditStrip.HelmetColor = RandomColor();
            }
            else if (rand < 0.35)
            {
                EditStrip.HelmetColor = EditStrip.ShirtColor;
            }
            else if (rand < 0.5)
            {
                EditStrip.HelmetColor = EditStrip.BaseShirtColor;
            }
            else if (rand < 0.7)
            {
                EditStrip.HelmetColor = EditStrip.SecondShortColor;
            }
            else if (rand < 0.9)
            {
                EditStrip.HelmetColor = EditStrip.BaseShortColor;
            }

            // second color 
            rand = CupRand.NextDouble();
            // The second colour uses the same bands independently, so both colours can match.
            if (rand < 0.2)
            {
                // random
                EditStrip.HelmetSecondColor = RandomColor();
            }
            else if (rand < 0.35)
            {
                EditStrip.HelmetSecondColor = EditStrip.ShirtColor;
            }
            else if (rand < 0.5)
            {
                EditStrip.HelmetSecondColor = EditStrip.BaseShirtColor;
            }
            else if (rand < 0.7)
            {
                EditStrip.HelmetSecondColor = EditStrip.SecondShortColor;
            }
            else if (rand < 0.9)
            {
                EditStrip.HelmetSecondColor = EditStrip.BaseShortColor;
            }
        }
        #endregion
    }
}
