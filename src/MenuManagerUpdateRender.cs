/*
 * Runs the menu front end each frame. Update watches the storage-device chooser, then sends input
 * either to the open dialog or to the current screen's update delegate. Render draws the current
 * screen and any dialog into an off-screen target of a fixed 1280x960 size, and
 * RenderToFrameBuffer scales that target onto the back buffer with letterboxing.
 * LoadGraphicsContent must run before any rendering, because it creates the target, depth buffer
 * and sprite batch that the render methods use. Dialog state (mDialogActive, ScreenToProgressTo,
 * PostDialogUpdateFunction) is shared by UpdateDialog, ProgressFromDialog and RenderDialog, and
 * menu selection is held only as the IsSelected flag on each item of CurrentScreen.Items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using JelloPhysics;

namespace Lacrosse
{
    /// <summary>
    /// MenuManager class to manage the now challenging task of screen navigation
    /// </summary>
    public partial class MenuManager
    {
        /// <summary>
        /// Builds the off-screen colour target and a depth-stencil buffer, both at the fixed size
        /// from GetRenderWidth and GetRenderHeight. The target copies the back buffer's format and
        /// multisampling. PreserveContents keeps what was drawn after the target is unset, and
        /// RenderToFrameBuffer reads it later through GetTexture.
        /// </summary>
        public void CreateRenderTargets()
        {
            MenuRenderTarget2   = new RenderTarget2D(Game.graphics.GraphicsDevice,
                (int)GetRenderWidth(), (int)GetRenderHeight(), 1, Game.graphics.GraphicsDevice.PresentationParameters.BackBufferFormat,
                Game.graphics.GraphicsDevice.PresentationParameters.MultiSampleType, Game.graphics.GraphicsDevice.PresentationParameters.MultiSampleQuality, RenderTargetUsage.PreserveContents);

            // Render swaps this buffer in while it draws into the target. Its size matches the
            // target.
            MenuZBuffer             = new DepthStencilBuffer(Game.graphics.GraphicsDevice, (int)GetRenderWidth(), (int)GetRenderHeight(), DepthFormat.Depth24Stencil8);
        }

        public string GetContainerName()
        {
            return mContainerName;
        }

        /// <summary>
        /// Fills mEquipmentIcons by the integer value of each equipment-type enum member, so the
        /// array needs a slot for each of those values.
        /// </summary>
        public void LoadExtraGraphicsContent(bool loadAllContent, ContentManager ContentMan)
        {

            mEquipmentIcons[(int)Equipment.EquipmentType.eArmPads] = Game.content.Load<Texture2D>("Gfx/FE/ElbowPads");
            mEquipmentIcons[(int)Equipment.EquipmentType.eGloves] = Game.content.Load<Texture2D>("Gfx/FE/Gloves");
            mEquipmentIcons[(int)Equipment.EquipmentType.eRibPads] = Game.content.Load<Texture2D>("Gfx/FE/Helmet");
            mEquipmentIcons[(int)Equipment.EquipmentType.eShafts] = Game.content.Load<Texture2D>("Gfx/FE/Shaft");
            mEquipmentIcons[(int)Equipment.EquipmentType.eShoes] = Game.content.Load<Texture2D>("Gfx/FE/Shoes");
            mEquipmentIcons[(int)Equipment.EquipmentType.eShoulderPads] = Game.content.Load<Texture2D>("Gfx/FE/ShoulderPads");
            mEquipmentIcons[(int)Equipment.EquipmentType.eHead] = Game.content.Load<Texture2D>("Gfx/FE/Head");
         

            Game.GameMan.mEquipment.InitialiseEquipmentTextures();
           

            mFilledStarTex = Game.content.Load<Texture2D>("Gfx/FE/FilledStar");
            mEmptyStarTex = Game.content.Load<Texture2D>("Gfx/FE/EmptyStar");

            Megaphone = Game.content.Load<Texture2D>("Gfx/FE/megaphone");
            LockedTex = Game.content.Load<Texture2D>("Gfx/FE/Locked");
            ButtonTex = Game.content.Load<Texture2D>("Gfx/FE/Button");
            GamerPic = Game.content.Load<Texture2D>("Gfx/OSD/GamerPic");

            mTriggersTex = Game.content.Load<Texture2D>("Gfx/Pads/triggers");
            mPadTex = Game.content.Load<Texture2D>("Gfx/Pads/Pad");

            ControllerLayout = Game.content.Load<Texture2D>("Gfx/FE/Controller Layout");
            ControllerLayoutDef = Game.content.Load<Texture2D>("Gfx/FE/Controller Layout Defense");

            // The menu starts with the first controller layout picture. ControllerLayoutDef is
            // loaded as the other choice.
            ControllerScreenTex = ControllerLayout;
        }

        /// <summary>
        /// Creates the render target and depth buffer first, then the sprite batch. Render,
        /// RenderDialog and RenderToFrameBuffer all depend on these objects.
        /// </summary>
        public void LoadGraphicsContent()
        {
            CreateRenderTargets();
            FontSpriteBatch   = new SpriteBatch(Game.graphics.GraphicsDevice);

            TestHeadShot = Game.content.Load<Texture2D>("Gfx/HeadShots/Blank");

            MenuText   = Game.content.Load<SpriteFont>("Gfx/Fonts/MenuText");
            // Each Big font holds the same loaded SpriteFont object as its normal counterpart.
            BigDirtyEgo  = DirtyEgo   = Game.content.Load<SpriteFont>("Gfx/Fonts/DirtyEgo");
            BigGaldaTro  = GaldaTro   = Game.content.Load<SpriteFont>("Gfx/Fonts/GaldaTro");
            ScrollBar = Game.content.Load<Texture2D>("Gfx/FE/ScrollBar");

            RantTex = Game.content.Load<Texture2D>("Gfx/FE/Rant");
            LegalTex = Game.content.Load<Texture2D>("Gfx/FE/Legal");

            LoseTex = Game.content.Load<Texture2D>("Gfx/FE/LoseTex");
            WinTex = Game.content.Load<Texture2D>("Gfx/FE/WinTex");

            // Background textures are named by number starting at 1. For example, NumBackTex = 3
            // loads Screens/1, 2 and 3 into mBackScreen[0] to [2].
            for (int count = 0; count < NumBackTex; count++)
            {
                mBackScreen[count] = Game.content.Load<Texture2D>("Gfx/FE/Screens/"+(count+1));
            }



            mLeftTriggerTex = Game.content.Load<Texture2D>("Gfx/Pads/trigger_left");
            mRightTriggerTex = Game.content.Load<Texture2D>("Gfx/Pads/trigger_right");

            mFooterTex = Game.content.Load<Texture2D>("Gfx/Fe/Footer2");

            mAButtonTex = Game.content.Load<Texture2D>("Gfx/Pads/button_a");
            mBButtonTex = Game.content.Load<Texture2D>("Gfx/Pads/button_b");
            mXButtonTex = Game.content.Load<Texture2D>("Gfx/Pads/button_x");
            mYButtonTex = Game.content.Load<Texture2D>("Gfx/Pads/button_y");
            mStartButtonTex = Game.content.Load<Texture2D>("Gfx/Pads/button_start");
            mUpAndDownTex = Game.content.Load<Texture2D>("Gfx/Pads/UpAndDown");
            mBumperRightTex = Game.content.Load<Texture2D>("Gfx/Pads/bumper_right");
            mBumperLeftTex = Game.content.Load<Texture2D>("Gfx/Pads/bumper_left");
            mLeftArrow = Game.content.Load<Texture2D>("Gfx/FE/LeftArrow");
            mRightArrow = Game.content.Load<Texture2D>("Gfx/FE/RightArrow");
            mBallMarker= Game.content.Load<Texture2D>("Gfx/FE/ball");
            mWhite = Game.content.Load<Texture2D>("Gfx/FE/White");
            mHighL = Game.content.Load<Texture2D>("Gfx/FE/HighL");
            mTrans = Game.content.Load<Texture2D>("Gfx/FE/Transparent");
        }

        /// <summary>
        /// Returns the index of the first item flagged IsSelected. It returns 0 both when nothing
        /// is selected and when the list is empty, so 0 alone doesn't show that a selection exists.
        /// </summary>
        public int GetCurrentSelection()
        {
            foreach (MenuItem item in CurrentScreen.Items)
            {
                if (item.IsSelected) return CurrentScreen.Items.IndexOf(item);
            }
            return 0;
        }

        /// <summary>
        /// Tints the plain white texture dark grey and scales Alpha from the 0 to 1 range to a
        /// byte, truncating. For example, Alpha 0.5 gives (byte)127.5 = 127.
        /// </summary>
        public void RealRenderBack(ref SpriteBatch SB, Rectangle Target, float Alpha)
        {
           Color Col = new Color(32, 32, 32, (byte)(255.0f*Alpha));

            SB.Draw(mWhite, Target, null, Col, 0, new Vector2(0, 0), SpriteEffects.FlipVertically, 0);
        }

        /// <summary>
        /// Same as RealRenderBack, but the tint is full white, so the texture keeps its own colour
        /// at the given opacity.
        /// </summary>
        public void RealRenderWhiteBack(ref SpriteBatch SB, Rectangle Target, float Alpha)
        {
            Color Col = new Color(255, 255, 255, (byte)(255.0f * Alpha));
            SB.Draw(mWhite, Target, null, Col, 0, new Vector2(0, 0), SpriteEffects.FlipVertically, 0);
        }

        public void RenderBack(ref SpriteBatch SB, Rectangle Target, float Alpha)
        {
        }

        /// <summary>
        /// Moves the selection flag by Dirn with wraparound. With 4 items and index 3 selected,
        /// Dirn +1 gives 4, which wraps to 0. From index 0, Dirn -1 gives -1, which wraps to 3. If
        /// nothing was selected, the loop leaves Selection at Count, so +1 wraps to 0 and -1 lands
        /// on the last item. A wrap jumps straight to the opposite end rather than carrying the
        /// remainder.
        /// </summary>
        public void MoveSelection(int Dirn)
        {
            MenuScreen Screen = CurrentScreen;

            //find current selection
            int Selection = 0;
            foreach (MenuItem item in Screen.Items)
            {
                if (item.IsSelected)
                {
                    item.IsSelected = false;
                    break;
                }
                Selection++;
            }

            Selection = Selection + Dirn;

            if (Selection < 0) Selection = Screen.Items.Count-1;
            else if (Selection >= Screen.Items.Count) Selection = 0;

          
                // With an empty list the wrap still sets Selection to 0. This guard stops that
                // index from being used.
                if (Screen.Items.Count > 0)
                {
                    MenuItem item = Screen.Items[Selection];
                    item.IsSelected = true;
                }
          
        }

        /// <summary>
        /// Only the first call does anything: it starts Game.LoadingTimer and clears
        /// mDisplayingIntro. After that, Update stops routing here.
        /// </summary>
        public void UpdateIntro()
        {
            
            if (!mIntroStartedPlaying)
            {
                mIntroStartedPlaying = true;

                Game.LoadingTimer.Start();
                mDisplayingIntro = false;
            }
        }

        /// <summary>
        /// Copies both pending fields and clears them before acting. If ChangeToScreen or the
        /// callback opens a new dialog, its values are therefore not wiped afterwards. A second
        /// call in the same frame finds both fields null and does nothing.
        /// </summary>
        public void ProgressFromDialog()
        {
            UpdateMenuFunc func = PostDialogUpdateFunction;

            MenuScreen CachedScreen = ScreenToProgressTo;
            ScreenToProgressTo = null;
            PostDialogUpdateFunction = null;
            
            // Skips the change when there is no target screen or when it is already the current
            // screen.
            if (CachedScreen != null && CachedScreen != Game.MenuMan.CurrentScreen )
            {
                ChangeToScreen(CachedScreen);
            }


            if (func != null) func();
        }

        /// <summary>
        /// Lowercases the name first, so any casing of the reserved name matches. A null LeagueName
        /// throws at ToLower.
        /// </summary>
        public bool IsReservedLeagueName(string LeagueName)
        {
            string lower = LeagueName.ToLower();

            if (lower == "nll")
            {
                return true;
            }

            return false;

        }

        public int NumOfficialDivisions()
        {
            return 1;
        }


        private void UpdateString()
        {

        }

        /// <summary>
        /// Each input acts only on the frame it goes from released to pressed, found by comparing
        /// the current and last pad and keyboard states. Confirm (A or Enter) goes through
        /// ProgressFromDialog. Cancel (B, Escape, or Backspace outside text entry) closes the
        /// dialog and drops only the callback.
        /// </summary>
        public void UpdateDialog()
        {
            // Every pad is polled, so any connected controller can confirm or cancel.
            for (int count = 0; count < Game.CurrentPadState.Length; count++)
            {
                if (Game.CurrentPadState[count].Buttons.A == ButtonState.Pressed)
                {
                    if (Game.LastPadState[count].Buttons.A != ButtonState.Pressed)
                    {
                        mDialogActive = Dialog.eInActive;
                        
                        ProgressFromDialog();

                    } 
                }

                if (Game.CurrentPadState[count].Buttons.B == ButtonState.Pressed)
                {
                    if (Game.LastPadState[count].Buttons.B != ButtonState.Pressed)
                    {
                        mDialogActive = Dialog.eInActive;
                        PostDialogUpdateFunction = null;
                    }
                }


            }

            if (Game.CurrentKeyboardState.IsKeyDown(Keys.Enter))
            {
                
                if ( !Game.LastKeyboardState.IsKeyDown( Keys.Enter ) )
                {
                    mDialogActive = Dialog.eInActive;

                    ProgressFromDialog();


                }

            }

            if (Game.CurrentKeyboardState.IsKeyDown(Keys.Back))
            {
                if (!Game.LastKeyboardState.IsKeyDown(Keys.Back))
                {
                    // In text-entry mode Backspace deletes the last character of mDialogString and
                    // does nothing on an empty string. In every other mode it acts as cancel.
                    if (mDialogActive == Dialog.eActiveWithStringInput)
                    {
                        //remove last character
                        if (mDialogString.Length > 0)
                        {
                            mDialogString = mDialogString.Remove(mDialogString.Length - 1, 1);
                        }
                    }
                    else
                    {
                        mDialogActive = Dialog.eInActive;
                        PostDialogUpdateFunction = null;
                    }
                }
            }

            if (Game.CurrentKeyboardState.IsKeyDown( Keys.Escape))
            {
                if (!Game.LastKeyboardState.IsKeyDown(Keys.Escape))
                {
                    mDialogActive = Dialog.eInActive;
                    PostDialogUpdateFunction = null;
                }
            }


            if (mDialogActive == Dialog.eActiveWithStringInput)
            {
                UpdateString();
            }

            
        }

        public void Update()
        {


            // The music info timer falls by 0.2 per second of game time, so a value of 1.0 runs
            // out in 5 seconds. It is held still while the rant screen is showing, and the last
            // step can take it below zero.
            if (Game.MenuMan.CurrentScreen != Game.MenuMan.RantScreen)
            {
                if (mMusicInfoTimer > 0)
                {
                    mMusicInfoTimer -= (float)(Game.CurrentGameTime.ElapsedGameTime.TotalSeconds) * 0.2f;
                }
            }

            // While the intro is flagged, this frame does no storage or screen work.
            if (mDisplayingIntro)
            {
                UpdateIntro();
                return;
            }

            // Starts the asynchronous storage-device chooser once the Guide is not already
            // visible, and marks the state as chosen before the call. If the call throws, the
            // state goes back to not chosen, so it is tried again next frame.
            if ((Game.SaveDeviceChosen == Game.SaveDeviceStates.eSaveDeviceNotChosen) && !Guide.IsVisible)
            {
                Game.SaveDeviceChosen = Game.SaveDeviceStates.eSaveDeviceChosen;
                Game.SaveDevice = null;
                try
                {
                    Game.SaveResult = Guide.BeginShowStorageDeviceSelector(null, null);
                }
                catch (Exception)
                {
                    Game.SaveDeviceChosen = Game.SaveDeviceStates.eSaveDeviceNotChosen;
                }

            }
            else
            {
                if (Game.SaveDeviceChosen == Game.SaveDeviceStates.eSaveDeviceChosen)
                {
                    // Polls the pending chooser result each frame. The null check on SaveDevice
                    // means EndShowStorageDeviceSelector is called only once per chooser result.
                    if (Game.SaveResult.IsCompleted)
                    {
                        if (Game.SaveDevice == null)
                        {
                            Game.SaveDevice = Guide.EndShowStorageDeviceSelector(Game.SaveResult);

                            if (Game.SaveDevice != null)
                            {
                                // Settings load only from a connected device. A disconnected
                                // device is still stored, so this branch is not polled again.
                                if (Game.SaveDevice.IsConnected)
                                {
                                    Settings.Load("UserSettings.xml", ref Game.GameSettings);
                                    // Made teams follow the official ones: before loading is
                                    // done, the load thread reads them.
                                    if (Game.GameMan.LoadingCompleted)
                                        Game.GameMan.LoadUserDivisions();
                                }
                            }
                            else
                            {
                                // No device was picked. This state ends the polling and does not
                                // reopen the chooser.
                                Game.SaveDeviceChosen = Game.SaveDeviceStates.eSaveDeviceChosenNull;
                            }
                        }
                    }
                }
            }

            // An open dialog takes all menu input, and the current screen's update delegate
            // doesn't run until it closes.
            if (mDialogActive != Dialog.eInActive)
            {
                UpdateDialog();
            }
            else
            {
                CurrentScreen.mUpdateFunc();
            }

        }

        /// <summary>
        /// A fixed 4:3 virtual width. It sets the render target's size and all menu layout, and
        /// RenderToFrameBuffer scales it to the real back buffer.
        /// </summary>
        public float GetRenderWidth()
        {
            return 1280.0f;
        }

        public float GetRenderHeight()
        {
            return 960.0f;
        }

        /// <summary>
        /// Draws nothing. Once UpdateIntro has started the intro, it ends it by clearing the flag
        /// and stopping LoadingTimer.
        /// </summary>
        public void RenderIntro(GameTime gameTime)
        {


            if (!mIntroStartedPlaying)
            {
                return;
            }


            mDisplayingIntro = false;

            Game.LoadingTimer.Stop();
        }

        /// <summary>
        /// Lays out a centred panel sized to the dialog text, then draws the lines, an optional
        /// text-entry line with a blinking cursor, and the prompt row. It begins and ends
        /// FontSpriteBatch itself, so the batch must not already be open when this runs.
        /// </summary>
        void RenderDialog()
        {
            Color FinalBlend = Color.White;

            // Returns before Begin, so a hidden dialog leaves the sprite batch untouched.
            if (mHideDialog) return;
            //render pop-up back

            Vector2 Pos = new Vector2();
            Vector2 md = new Vector2();

            FontSpriteBatch.Begin();

            Rectangle Target = new Rectangle();

            float width = 0;
            float height = 0;

            //first of all work out how big this pop up should be,
            //loop through the strings to find which is the widest
            foreach (string txt in mDialogText)
            {
                // Width tracks the widest line and height adds one LineSpacing per line. For
                // example, lines measuring 300 and 420 px give width 420 and height 2 ×
                // LineSpacing.
                md = MenuText.MeasureString(txt);

                if (md.X > width)
                {
                    width = md.X;
                }

                height += MenuText.LineSpacing;

            }

            // The prompt row is measured with extra padding, so the panel is at least wide enough
            // for the continue text and Cancel.
            md = MenuText.MeasureString(mDialogContinueString + "               Cancel");

            if (md.X > width)
            {
                width = md.X;
            }

            if (mDialogActive == Dialog.eActiveWithStringInput)
            {
                Target.Width = 800;
                Target.Height = 400;
            }
            else
            {
                // Outside text entry, the panel is 20% wider than the widest text and 150 px
                // taller than the lines. Width 420 with two 30 px lines gives 504 x 210. Text
                // entry always uses 800 x 400.
                Target.Width = (int)(width * 1.2f);
                Target.Height = 150 + (int)height;
            }

            // Centres the panel in the 1280x960 space. A 504 x 210 panel lands at X 388, Y 375.
            Target.X = (int)((GetRenderWidth() - Target.Width) * 0.5f);
            Target.Y = (int)((GetRenderHeight() - Target.Height) * 0.5f);

            Game.MenuMan.RealRenderBack(ref FontSpriteBatch, Target, 1.0f);

            //render continue

            Pos.X = ((GetRenderWidth() - (Target.Width * 0.8f)) * 0.5f);
            // Text starts 10% of the panel width in from its left edge and 15% of its height down
            // from its top. For 504 x 210, Pos.X = (1280 - 403.2) / 2 = 438.4, which is 388 +
            // 50.4, and Pos.Y = (960 - 147) / 2 = 406.5, which is 375 + 31.5.
            Pos.Y = (GetRenderHeight() - (Target.Height * 0.7f)) * 0.5f;

            int Count;

            foreach (string txt in mDialogText)
            {
                FontSpriteBatch.DrawString(MenuText, txt, Pos, FinalBlend);
                Pos.Y += MenuText.LineSpacing;
            }

            if (mDialogActive == Dialog.eActiveWithStringInput)
            {
                Pos.Y += MenuText.LineSpacing;

                FontSpriteBatch.DrawString(Game.MenuMan.MenuText, mDialogString, Pos, FinalBlend);

                md = Game.MenuMan.MenuText.MeasureString(mDialogString);

                Pos.X += md.X;

                // Counts thirds of a second of total game time and draws the cursor when the count
                // is odd, so it blinks on and off every third of a second just after the measured
                // text.
                Count = (int)(Game.CurrentGameTime.TotalGameTime.TotalSeconds * 3);

                if ((Count & 1) > 0)
                {
                    FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "_", Pos, FinalBlend);
                }

                // Leaves two blank lines between the input and the prompt row.
                Pos.Y += MenuText.LineSpacing;
                Pos.Y += MenuText.LineSpacing;
            }

            // With no screen queued, only the continue prompt is shown. Otherwise the continue
            // prompt is shown alongside Cancel.
            if (ScreenToProgressTo == null)
            {

                md = Game.MenuMan.MenuText.MeasureString(mDialogContinueString);
                Pos.X = (GetRenderWidth() - md.X) * 0.5f;

                // Puts a LineSpacing-sized square button icon LineSpacing + 8 px to the left of
                // the prompt text. The icon is drawn only when at least one pad is connected.
                Target.X = (int)(Pos.X - (Game.MenuMan.MenuText.LineSpacing + 8));
                Target.Y = (int)Pos.Y;

                Target.Height = Game.MenuMan.MenuText.LineSpacing;
                Target.Width = Target.Height;

                if (Game.GameMan.NumPadsConnected() > 0)
                {
                    FontSpriteBatch.Draw(Game.MenuMan.mAButtonTex, Target, Color.White);
                    Target.X -= (Game.MenuMan.MenuText.LineSpacing + 8);
                }

                FontSpriteBatch.DrawString(Game.MenuMan.MenuText, mDialogContinueString, Pos, FinalBlend);
            }
            else
            {
                // Centres the continue and Cancel pair using a narrower padding than the panel
                // measurement above.
                md = Game.MenuMan.MenuText.MeasureString(mDialogContinueString + "    Cancel");
                Pos.X = (GetRenderWidth() - md.X) * 0.5f;

                Target.X = (int)(Pos.X - (Game.MenuMan.MenuText.LineSpacing + 8));
                Target.Y = (int)Pos.Y;

                Target.Height = Game.MenuMan.MenuText.LineSpacing;
                Target.Width = Target.Height;

                if (Game.GameMan.NumPadsConnected() > 0)
                {
                    FontSpriteBatch.Draw(Game.MenuMan.mAButtonTex, Target, Color.White);
                    Target.X -= (Game.MenuMan.MenuText.LineSpacing + 8);
                }

                FontSpriteBatch.DrawString(Game.MenuMan.MenuText, mDialogContinueString, Pos, FinalBlend);

                md = Game.MenuMan.MenuText.MeasureString(mDialogContinueString);

                // Cancel starts three icon widths after the end of the continue text, which leaves
                // room for its B icon LineSpacing + 8 px to its left.
                Pos.X += md.X + (Target.Width * 3);
                Target.X = (int)(Pos.X - (Game.MenuMan.MenuText.LineSpacing + 8));
                Target.Y = (int)Pos.Y;

                Target.Height = Game.MenuMan.MenuText.LineSpacing;
                Target.Width = Target.Height;

                if (Game.GameMan.NumPadsConnected() > 0)
                {
                    FontSpriteBatch.Draw(Game.MenuMan.mBButtonTex, Target, Color.White);
                    Target.X -= (Game.MenuMan.MenuText.LineSpacing + 8);
                }

                FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Cancel", Pos, FinalBlend);


            }
            FontSpriteBatch.End();
        }

        

        /// <summary>
        /// Counts team definitions whose LeagueName equals DivisionNames[DivIndex] with exact,
        /// case-sensitive string equality. It returns 0 when none match. DivIndex must be a valid
        /// index into DivisionNames.
        /// </summary>
        public int CountTeamsInDiv(int DivIndex)
        {
            int Count = 0;

            for(int count=0; count < Game.GameMan.TeamDefinitions.Count; count++)
            {
                if( Game.GameMan.TeamDefinitions[count].LeagueName == Game.GameMan.DivisionNames[DivIndex] )
                {
                    Count++;
                }
            }

            return Count;            

        }

        public void Render(GameTime gameTime)
        {
            // Saves the device's current depth buffer, because the menu draws with its own buffer
            // and restores this one at the end.
            DepthStencilBuffer OriginalBuffer = Game.graphics.GraphicsDevice.DepthStencilBuffer;

            if (mDisplayingIntro)
            {
                mDisplayingIntro = false;
            }

            // Sets the back buffer as the target and draws nothing for this frame. The flag is
            // left unchanged here.
            if (HideNextFrame)
            {
                Game.graphics.GraphicsDevice.SetRenderTarget(0, null);
                return;
            }

           
            // A hidden screen draws only its music info and never switches to the menu target.
            if (CurrentScreen.IsHidden)
            {
                CurrentScreen.RenderMusicInfo();
                return;
            }

            Game.graphics.GraphicsDevice.SetRenderTarget(0, MenuRenderTarget2);
            Game.graphics.GraphicsDevice.DepthStencilBuffer = Game.MenuMan.MenuZBuffer;

            // The rant screen clears the target to its own background colour. Every other screen
            // clears to transparent white, so RenderToFrameBuffer's background shows through
            // wherever the screen drew nothing, since SpriteBatch alpha-blends by default.
            if (CurrentScreen == Game.MenuMan.RantScreen)
            {
                Game.graphics.GraphicsDevice.Clear(new Color(CurrentScreen.mBackGroundColour.R, CurrentScreen.mBackGroundColour.G, CurrentScreen.mBackGroundColour.B, CurrentScreen.mBackGroundColour.A ));
            }
            else
            {
                Game.graphics.GraphicsDevice.Clear(new Color(255, 255, 255, 0));
            }

            CurrentScreen.mRenderFunc( false );


            // The dialog is drawn after the screen, so it sits on top of it in the same target.
            if (mDialogActive != Dialog.eInActive)
            {
                RenderDialog();
            }

            // Puts the caller's depth buffer back and unsets the target, so RenderToFrameBuffer
            // can read its texture.
            Game.graphics.GraphicsDevice.DepthStencilBuffer = OriginalBuffer;

            Game.graphics.GraphicsDevice.SetRenderTarget(0, null);
        }

        /// <summary>
        /// Copies the menu target onto the back buffer, keeping the 4:3 shape by filling one axis
        /// and centring on the other. Hidden screens draw only their music info here.
        /// </summary>
        public void RenderToFrameBuffer()
        {
            if (CurrentScreen.IsHidden)
            {
                CurrentScreen.RenderMusicInfo();
            }
            Rectangle Target;
            Target = new Rectangle();
            Target.X = 0;
            Target.Y = 0;
            Target.Width = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth;
            Target.Height = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferHeight;

            // For 1920x1080, 1.778 > 1.333: Ratio = 1080/960 = 1.125, width 1440, X = (1920 -
            // 1440) / 2 = 240. For 1280x1024, 1.25 < 1.333: Ratio 1, height 960, Y = 32. Equal
            // aspects fill the whole back buffer.
            float BBAspect = (float)Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth / (float)Game.graphics.GraphicsDevice.PresentationParameters.BackBufferHeight;
            float RaAspect = Game.MenuMan.GetRenderWidth() / Game.MenuMan.GetRenderHeight();

            if (BBAspect > RaAspect)
            {
                //Stretch to fit height, then center the width
                float Ratio = (float)(Game.graphics.GraphicsDevice.PresentationParameters.BackBufferHeight) / Game.MenuMan.GetRenderHeight();
                float NewWidth = Game.MenuMan.GetRenderWidth() * Ratio;
                float Delta = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth - NewWidth;
                Target.X = (int)(Delta * 0.5f);

                Target.Width = (int)NewWidth;
            }
            else
                if (BBAspect < RaAspect)                //Stretch to fit Width, then center the height
                {
                    float Ratio = (float)(Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth) / Game.MenuMan.GetRenderWidth();
                    float NewHeight = Game.MenuMan.GetRenderHeight() * Ratio;
                    float Delta = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferHeight - NewHeight;
                    Target.Y = (int)(Delta * 0.5f);

                    Target.Height = (int)NewHeight;                    
                }


            FontSpriteBatch.Begin();
            if (CurrentScreen.ClearScreen && !CurrentScreen.IsHidden)
            {
                Rectangle NewRect = new Rectangle();
                NewRect.X = 0;
                NewRect.Y = 0;
                NewRect.Width = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth;
                NewRect.Height = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferHeight;
            }

            // Draws the menu only when no transition is running or transitions are turned off.
            if (TransitionTimer <= 0 || !DoTransitions)
            {
                if (!CurrentScreen.IsHidden)
                {

                    //do a full screen render

                    Game.graphics.GraphicsDevice.SetRenderTarget(0, null);
                    // Clears to the screen's colour, then draws its full-screen background, then
                    // draws the scaled menu target over it.
                    Game.graphics.GraphicsDevice.Clear(CurrentScreen.mBackGroundColour);

                    Game.MenuMan.CurrentScreen.RenderBackGround(true, FontSpriteBatch);

                    FontSpriteBatch.Draw(MenuRenderTarget2.GetTexture(), Target, new Color(255, 255, 255, 255));
                }
            }

            FontSpriteBatch.End();
        }

        /// <summary>
        /// Unhides the screen and ends the game. An abandoned game goes straight to the lobby. A
        /// finished game shows post-game player stats, and PostGameStats is set to return to the
        /// lobby.
        /// </summary>
        public void ReturnToLobby( bool Abandoned )
        {
            Game.MenuMan.CurrentScreen.IsHidden = false;
            
            Game.GameMan.EndGame();

            if (Abandoned)
            {
                Game.MenuMan.ChangeToScreen(Game.MenuMan.LobbyMenu);
            }
            else
            {
                Game.MenuMan.ChangeToScreen(Game.MenuMan.PostGamePlayerStats);

                Game.MenuMan.PostGameStats.mScreenToReturnTo = Game.MenuMan.LobbyMenu;
            }

            // Only the host ends the network session's game.
            if (Game.GameMan.GameNet.IAmServer)
            {
                Game.GameMan.GameNet.NetSession.EndGame();
            }

            
        }
    }
}
