using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

namespace Lacrosse
{
    public partial class MenuScreen
    {
#if UNUSED_TWIN // a twin of the copy in MenuScreenDefaultRender.cs, which the callers use
        /// <summary>
        /// One button prompt. IconTex1 must be set for the prompt to be drawn; IconTex2 is optional
        /// and, when set, is drawn right after the first icon.
        /// </summary>
        public class Prompt
        {
            public Texture2D IconTex1;
            public Texture2D IconTex2;
            public String Desc;
        }
#endif

        /// <summary>
        /// Draws the equipment used by each team in two columns of boxes that grow outward from the
        /// screen centre. The home team's boxes start left of centre and the away team's start
        /// right of it.
        /// </summary>
        public void PreGameEquipRender(bool ignored)
        {
            DefaultRender(ignored);

            Game.MenuMan.FontSpriteBatch.Begin();

            RenderTeamTitles();

            RenderPrompts(
                (int)(ePromptFlags.eProceedFlags | ePromptFlags.eBackFlags),
                false,
                Game.MenuMan.FontSpriteBatch, 0f);


            Rectangle DrawRec = new Rectangle();
            DrawRec.X =
                (int)GetRenderWidth() / 2 - 50 - 150;
            DrawRec.Y = (int)(192f + Game.MenuMan.BigGaldaTro.LineSpacing);

            DrawRec.Width = 150;
            // Boxes are 150 by 100. Each row steps 100 + 32 = 132 pixels down.
            DrawRec.Height = DrawRec.Width * 2 / 3;

            int num_rect = 0;
            for (int i = 0; i < (int)Equipment.EquipmentType.eNumEquipmentTypes; ++i)
            {
                if (Game.GameMan.HomeTeam.OurUpgrades.UsedEquipment[i] != null)
                {
                    RenderSmallEquipmentBox(Game.GameMan.HomeTeam.OurUpgrades.UsedEquipment[i], DrawRec, true, 1f, true);
                    DrawRec.Y += DrawRec.Height + 32;
                    num_rect++;

                    // After the fourth box, the next boxes start a new column beside the first,
                    // moving left for the home team. The Y reset of 4 * 132 = 528 undoes the four
                    // steps already taken.
                    if (num_rect == 4)
                    {
                        DrawRec.X -= DrawRec.Width + 40;
                        DrawRec.Y -= 4 * (DrawRec.Height + 32);
                    }
                }
            }


            DrawRec.X =
                (int)GetRenderWidth() / 2 + 50;
            DrawRec.Y = (int)(192f + Game.MenuMan.BigGaldaTro.LineSpacing);

            DrawRec.Width = 150;
            DrawRec.Height = DrawRec.Width * 2 / 3;

            num_rect = 0;
            for (int i = 0; i < (int)Equipment.EquipmentType.eNumEquipmentTypes; ++i)
            {
                if (Game.GameMan.AwayTeam.OurUpgrades.UsedEquipment[i] != null)
                {
                    RenderSmallEquipmentBox(Game.GameMan.AwayTeam.OurUpgrades.UsedEquipment[i], DrawRec, true, 1f, true);
                    DrawRec.Y += DrawRec.Height + 32;
                    num_rect++;

                    // Same wrap as the home side, but the extra column moves right so it grows
                    // away from the centre.
                    if (num_rect == 4)
                    {
                        DrawRec.X += DrawRec.Width + 40;
                        DrawRec.Y -= 4 * (DrawRec.Height + 32);
                    }

                }
            }



            if (num_rect == 0)
            {

                Vector2 MenuLoc = new Vector2(DrawRec.X, DrawRec.Y);

                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "No Upgrades",
                                            MenuLoc, Game.MenuMan.DeSelColour);
            }

            
            Game.MenuMan.FontSpriteBatch.End();
        }



        public void RantScreenRender(bool ignored)
        {

            // After 8 seconds of game time, the plain background is swapped for the rant texture
            // and colour.
            if (Game.CurrentGameTime.TotalGameTime.TotalSeconds > 8.0)
            {
                Game.MenuMan.RantScreen.mBackTex = Game.MenuMan.RantTex;
                Game.MenuMan.RantScreen.mBackGroundColour = new Color((byte)9, (byte)31, (byte)47);
            }

            DefaultRender(false);

            // SecondLoadingStarted makes sure the second loading thread is started only once.
            // Render runs every frame, and starting a Thread a second time throws.
            if (Game.GameMan.LoadingCompleted && !Game.GameMan.SecondLoadingCompleted && !Game.GameMan.SecondLoadingStarted)
            {
                Game.GameMan.SecondLoadingStarted = true;
                Game.GameMan.SecondLoadingThread.Start();
            }
            
            if (Game.GameMan.LoadingCompleted)
            {
                if (Game.CurrentGameTime.TotalGameTime.TotalSeconds > 9.0)
                {
                    // This blinks the prompt. It is visible only while the sine is negative, and
                    // the factor of 4 reaches full opacity once the sine passes -0.25, so the text
                    // holds solid for most of the visible half. One full cycle is about 2π /
                    // 0.0015 ≈ 4189 units of mScreenTimer.
                    float alpha = -(float)Math.Sin(Game.MenuMan.mScreenTimer * 0.0015f) * 4f;
                    if (alpha > 1f)
                        alpha = 1f;


                    if (alpha > 0f)
                    {
                        Vector2 StartLoc = new Vector2(GetRenderWidth() * 0.5f + 360, GetRenderHeight() * 0.50f - Game.MenuMan.MenuText.LineSpacing);
                        Game.MenuMan.FontSpriteBatch.Begin();


                        string line1 = "press";
                        string line2 = "start";

                        Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, line1,
                                                                                 StartLoc,
                                                                                 new Color(240, 240, 240, (byte)(alpha * 255f)));
                        StartLoc.Y += Game.MenuMan.MenuText.LineSpacing;
                        Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, line2,
                                                                                 StartLoc,
                                                                                 new Color(240, 240, 240, (byte)(alpha * 255f)));

                        Game.MenuMan.FontSpriteBatch.End();

                    }
                }
                
            }

        }

        public void RantScreenUpdate()
        {
            // Input is ignored until loading completes, so Start cannot advance to the menu before
            // its content exists.
            if (Game.GameMan.LoadingCompleted)
            {
                DefaultUpdate();

                if (Game.MenuMan.StartPressed())
                {
                    Items[0].SelectedFunction();
                }
            }
        }

        public void OptionsMenuUpdate()
        {
            DefaultUpdate();
        }



        /// <summary>
        /// Each set bit i in PromptFlags selects Prompts[i], so only prompts up to index 31 can be
        /// chosen. Prompts whose IconTex1 is null are skipped even when their bit is set. With
        /// StartOwnBatch false, the caller must already have Begin called on FontSpriteBatch.
        /// </summary>
        public void RenderPrompts(int PromptFlags, bool StartOwnBatch, SpriteBatch FontSpriteBatch, float yoffset)
        {
            float width = 0;

            int line_spacing = 8;

            Color draw_color = Game.MenuMan.DeSelColour;
            if (IsHidden) draw_color = Color.White;

            float PromptIconScaleFactor = 0.6f;

            
            SpriteFont font = Game.MenuMan.MenuText;
            // The icon size follows the font. For example, a LineSpacing of 40 gives (int)(40 *
            // 0.6 * 1.25) = 30 pixels square.
            int PromptIconSize = (int)(font.LineSpacing * PromptIconScaleFactor * 1.25f);

            // The first pass only measures the row so it can be centred. Its conditions and
            // increments must match the drawing loop below, or the row will drift off centre.
            for (int i = 0; i < Prompts.Length; ++i)
            {
                if ((PromptFlags & ( 1 << i)) > 0 && Prompts[i].IconTex1 != null)
                {
                    width += 2 * line_spacing;
                    width += PromptIconSize;
                    if (Prompts[i].IconTex2 != null)
                    {
                        width += PromptIconSize;
                    }
                    // Truncating to int here matches the truncation in the drawing loop, so the
                    // measured width equals the width actually used.
                    width += (int)(font.MeasureString(Prompts[i].Desc).X * PromptIconScaleFactor);
                }
            }

            if (StartOwnBatch)
                FontSpriteBatch.Begin();


            Vector2 loc = new Vector2(GetRenderWidth() * 0.5f, GetRenderHeight() * 0.85f + yoffset);

            // Starts half the total width left of the screen centre. The first line_spacing of the
            // prompt's 2 * line_spacing margin is added next.
            loc.X -= width * 0.5f;

            loc.X += line_spacing;

            
            Rectangle IconRec = new Rectangle((int)loc.X, (int)loc.Y, PromptIconSize, PromptIconSize);

            for (int i = 0; i < Prompts.Length; ++i)
            {

                if ((PromptFlags & (1 << i)) > 0 && Prompts[i].IconTex1 != null)
                {
                    if (Prompts[i].IconTex2 != null)
                    {
                        FontSpriteBatch.Draw(Prompts[i].IconTex1, IconRec, Color.White);

                        loc.X += PromptIconSize;
                        IconRec.X = (int)loc.X;

                        FontSpriteBatch.Draw(Prompts[i].IconTex2, IconRec, Color.White);

                        loc.X += PromptIconSize + line_spacing;
                    }
                    else
                    {
                        FontSpriteBatch.Draw(Prompts[i].IconTex1, IconRec, Color.White);

                        loc.X += PromptIconSize + line_spacing;
                    }

                    FontSpriteBatch.DrawString(font, Prompts[i].Desc,
                                                loc, draw_color, 0f, Vector2.Zero, PromptIconScaleFactor,
                                                SpriteEffects.None, 0f);

                    // Advances past the scaled text plus one spacing. Together with the spacing
                    // after the icon, this matches the 2 * line_spacing counted per prompt.
                    loc.X += (int)(font.MeasureString(Prompts[i].Desc).X * PromptIconScaleFactor);
                    loc.X += line_spacing;

                    IconRec.X = (int)loc.X;
                }

            }

            if (StartOwnBatch)
                FontSpriteBatch.End();

        }

        public void JoiningServerRender(bool unused)
        {
            Game.MenuMan.FontSpriteBatch.Begin();

            Vector2 MenuLoc = new Vector2(GetRenderWidth() * 0.5f, GetRenderHeight() * 0.45f);

            Vector2 text_dim = Game.MenuMan.MenuText.MeasureString("Joining Server ");

            // Shifting left by 0.4 of the unscaled width is half of the width drawn at scale 0.8,
            // which centres the text.
            MenuLoc.X -= text_dim.X * 0.4f;

            string extra_dots = ".";

            // The fractional part of the current second times 4 gives 0 to 3 extra dots. The text
            // therefore shows 1 to 4 dots and repeats every second.
            int numdots = (int)(4f * ((float)Game.CurrentGameTime.TotalRealTime.TotalSeconds -
                                      (int)Game.CurrentGameTime.TotalRealTime.TotalSeconds));
            for (int i = 0; i < numdots; ++i)
            {
                extra_dots += ".";
            }

            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText,
                                "Joining Server" + extra_dots, MenuLoc, Game.MenuMan.DeSelColour, 0f, Vector2.Zero, 0.8f,
                                SpriteEffects.None, 0f);

            Game.MenuMan.FontSpriteBatch.End();
        }


        public void ServerSelectRender(bool unused)
        {
            DefaultRender(false);

            RenderPrompts((int)(ePromptFlags.eSelectFlags | ePromptFlags.eRefreshFlags | ePromptFlags.eBackFlags), true, Game.MenuMan.FontSpriteBatch, 0f);

            Game.MenuMan.FontSpriteBatch.Begin();


            String ft = Game.GameVersion.ToString();
            Vector2 MenuLoc = new Vector2(GetRenderWidth() * 0.5f, GetRenderHeight() * 0.85f + Game.MenuMan.MenuText.LineSpacing);

            Vector2 text_dim = Game.MenuMan.MenuText.MeasureString("Current Version:" + ft);

            // Same centring as the joining text: 0.4 of the width is half the width at 0.8 scale.
            MenuLoc.X -= text_dim.X * 0.4f;


            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText,
                                "Current Version:" + ft, MenuLoc, Game.MenuMan.DeSelColour, 0f, Vector2.Zero, 0.8f,
                                SpriteEffects.None, 0f);

            Game.MenuMan.FontSpriteBatch.End();
        }


        public void LobbyRender(bool unused)
        {

            TeamSelectRender(false);


            Color gameStartCountDownColour = Color.White;

            Vector2 Loc = new Vector2(GetRenderWidth() / 2f - 200, GetRenderHeight() * 0.6f);
            Vector2 center = new Vector2(0f, 0f);


            Rectangle expandedrec = new Rectangle();

            expandedrec.Height = (int)(Game.MenuMan.GaldaTro.LineSpacing * 5.4f);
            expandedrec.Width = 400 + 6 * Game.MenuMan.GaldaTro.LineSpacing;
            expandedrec.X = (int)(Loc.X - 3 * Game.MenuMan.GaldaTro.LineSpacing);
            expandedrec.Y = (int)(Loc.Y - 2 * Game.MenuMan.GaldaTro.LineSpacing);

            Game.MenuMan.FontSpriteBatch.Begin();


            if (Game.MenuMan.GameStartCountUpCounter > 0)
            {
                // Shows the countdown while the count-up is running. For example, a counter of 1
                // gives 4999 ms left, shown as 5, and a counter of 4001 gives 999 ms, shown as 1.
                float timeleft = MenuManager.GameStartCountLength - Game.MenuMan.GameStartCountUpCounter;
                int seconds_left = (int)Math.Ceiling(timeleft * 0.001f);

                Game.MenuMan.RealRenderBack(ref Game.MenuMan.FontSpriteBatch, expandedrec, 1f);
                string teststring = "Game Starting in 5";
                // Centring is measured on a fixed string, so the text does not shift as the digit
                // changes. The 1.4 factor matches the draw scale.
                Vector2 test_dim = Game.MenuMan.GaldaTro.MeasureString(teststring);

                Loc.X = GetRenderWidth() / 2f - test_dim.X * 0.5f * 1.4f;

                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.GaldaTro, "Game Starting in " + seconds_left.ToString(),
                                    Loc, gameStartCountDownColour, 0f, center, 1.4f, SpriteEffects.None, 0f);
            }
           
            Game.MenuMan.FontSpriteBatch.End();
        }


        public void JoiningServerUpdate()
        {
        }
        public void ServerSelectUpdate()
        {

            Game.GameMan.GameNet.UpdateServerSelectMenuItems();
            DefaultUpdate();

            // Y triggers only on the frame it goes down, compared with the previous pad state, so
            // holding it does not retry every frame.
            for (int i = 0; i < Game.CurrentPadState.Length; i++)
            {
                GamePadButtons buttons = Game.CurrentPadState[i].Buttons;
                if (buttons.Y == ButtonState.Pressed && Game.LastPadState[i].Buttons.Y != ButtonState.Pressed)
                {


                    // The checks run in order: guest, then valid profile for this network type,
                    // then signed in at all. Each failure opens a dialog and returns, so no later
                    // pad is handled in the same frame.
                    if (Game.MenuMan.ThisPadIsGuest((PlayerIndex)i))
                    {
                        Game.MenuMan.mDialogActive = MenuManager.Dialog.eActive;
                        Game.MenuMan.mHideDialog = false;
                        Game.MenuMan.mDialogContinueString = " Continue";
                        Game.MenuMan.mDialogText.Clear();
                        Game.MenuMan.mDialogText.Add(
                                                Game.MenuMan.GuestCantStart);
                        Game.MenuMan.mDialogText.Add(
                                                Game.MenuMan.GuestCantStart1);
                        Game.MenuMan.mDialogText.Add(
                                                Game.MenuMan.GuestCantStart2);
                        Game.MenuMan.ScreenToProgressTo = null;
                        Game.MenuMan.PostDialogUpdateFunction = null;
                        return;
                    }
                    else if (!Game.MenuMan.ThisPadValidProfileSignedIn(Game.GameMan.GameNet.IsSystemLink, (PlayerIndex)i))
                    {
                        Game.MenuMan.mDialogActive = MenuManager.Dialog.eActive;
                        Game.MenuMan.mHideDialog = false;
                        Game.MenuMan.mDialogContinueString = " Sign In Dialog";
                        Game.MenuMan.mDialogText.Clear();
                        Game.MenuMan.mDialogText.Add(
                                                Game.MenuMan.SignedInFail);
                        Game.MenuMan.mDialogText.Add(
                                                Game.MenuMan.SignedInFail1);
                        Game.MenuMan.mDialogText.Add(
                                                Game.MenuMan.SignedInFail2);
                        // After this dialog the menu goes back to the main menu. The other
                        // failures stay on this screen.
                        Game.MenuMan.ScreenToProgressTo = Game.MenuMan.MainMenu;
                        return;
                    }
                    else if (!Game.MenuMan.ThisPadSignedIn((PlayerIndex)i))
                    {
                        Game.MenuMan.mDialogActive = MenuManager.Dialog.eActive;
                        Game.MenuMan.mHideDialog = false;
                        Game.MenuMan.mDialogContinueString = " Sign In Dialog";
                        Game.MenuMan.mDialogText.Clear();
                        Game.MenuMan.mDialogText.Add(
                                                Game.MenuMan.SignedInFail3);
                        Game.MenuMan.mDialogText.Add(
                                                Game.MenuMan.SignedInFail4);
                        Game.MenuMan.mDialogText.Add(
                                                Game.MenuMan.SignedInFail5);
                        Game.MenuMan.ScreenToProgressTo = null;
                        Game.MenuMan.PostDialogUpdateFunction = 
                            Game.MenuMan.ShowSmallSignInDialog;
                        return;
                    }
                    else
                    {
                        // The pad that pressed Y is recorded before the connection starts, so
                        // later menus are driven by that controller.
                        Game.MenuMan.mLastMenuController = (PlayerIndex)i;

                        Game.GameMan.GameNet.InitializeClientConnection();
                    }
                }
            }

        }

        /// <summary>
        /// Draws one value per row, moving down by the scaled line spacing each time. The row order
        /// must match the labels drawn beside this column, and leaving out a row moves every later
        /// value up. Career takes priority over Result, so at most one of those leading rows is
        /// drawn.
        /// </summary>
        public void RenderStatColumn(Vector2 MenuLoc, float Scale, SpriteFont Font, Color DefaultColor, Team.Stats Stats, bool Career, bool Money, bool Result)
        {
            int num_wins;
            int num_loses;
            int num_ties;

            string goalstext;
            string passtext;
            string turntext;
            string gbpickuptext;
            string forceturntext;
            string faceofftext;
            string shottext;
            string savetext;
            string assisttext;


            string shotpercenttext;



            string EarnedMoneyText;
            string EarningsText;
            string ResultText;


            if (Career)
            {
                num_wins = Stats.NumWins;
                num_ties = Stats.NumTies;
                num_loses = Stats.NumLosses;
                Game.MenuMan.FontSpriteBatch.DrawString(Font, "" + num_wins + "/" + num_loses + "/" + num_ties,
                                                MenuLoc, DefaultColor, 0f, Vector2.Zero, Scale,
                                                SpriteEffects.None, 0f);
                MenuLoc.Y += Font.LineSpacing * Scale;
            }
            else if (Result)
            {


                // Ties take priority over losses, and losses over wins. With no result counted the
                // text stays "NA".
                ResultText = "NA";
                if (Stats.NumTies > 0)
                    ResultText = "T";

                else if (Stats.NumLosses > 0)
                    ResultText = "L";

                else if (Stats.NumWins > 0)
                    ResultText = "W";



                if (Money)
                {
                    ResultText += "  ($" + (Stats.WinMoney() + Stats.TieMoney()).ToString() + ")";
                }

                Game.MenuMan.FontSpriteBatch.DrawString(Font, ResultText,
                                                MenuLoc, DefaultColor, 0f, Vector2.Zero, Scale,
                                                SpriteEffects.None, 0f);
                MenuLoc.Y += Font.LineSpacing * Scale;


            }
            goalstext = Stats.NumGoalsScored.ToString();
            if (Money)
            {
                goalstext += "  ($" + Stats.GoalMoney().ToString() + ")";
            }


            Game.MenuMan.FontSpriteBatch.DrawString(Font, goalstext,
                                       MenuLoc, DefaultColor, 0f, Vector2.Zero, Scale,
                                       SpriteEffects.None, 0f);
            MenuLoc.Y += Font.LineSpacing * Scale;

            passtext = Stats.NumPassesAttempted.ToString();
            if (Money)
            {
                passtext += "  ($" + Stats.PassMoney().ToString() + ")";
            }
            Game.MenuMan.FontSpriteBatch.DrawString(Font, passtext,  
                                       MenuLoc, DefaultColor, 0f, Vector2.Zero, Scale,
                                       SpriteEffects.None, 0f);
            MenuLoc.Y += Font.LineSpacing * Scale;



            // Turnovers are counted as incomplete passes. They are clamped at zero in case more
            // completions than attempts were recorded.
            int turnovers = Stats.NumPassesAttempted - Stats.NumPassesCompleted;
            if (turnovers < 0)
                turnovers = 0;
            turntext = turnovers.ToString();
            if (Money)
            {
                turntext += "  ($" + Stats.TurnoverMoney().ToString() + ")";
            }

            Game.MenuMan.FontSpriteBatch.DrawString(Font, turntext,                                                    
                                       MenuLoc, DefaultColor, 0f, Vector2.Zero, Scale,
                                       SpriteEffects.None, 0f);
            MenuLoc.Y += Font.LineSpacing * Scale;

            gbpickuptext = Stats.NumGroundBallsPickedUp.ToString();
            if (Money)
            {
                gbpickuptext += "  ($" + Stats.GroundBallMoney().ToString() + ")";
            }
            Game.MenuMan.FontSpriteBatch.DrawString(Font, gbpickuptext,
                                       MenuLoc, DefaultColor, 0f, Vector2.Zero, Scale,
                                       SpriteEffects.None, 0f);
            MenuLoc.Y += Font.LineSpacing * Scale;

            forceturntext = Stats.NumForcedTurnovers.ToString();
            if (Money)
            {
                forceturntext += "  ($" + Stats.ForcedTurnoverMoney().ToString() + ")";
            }
            Game.MenuMan.FontSpriteBatch.DrawString(Font, forceturntext,
                                       MenuLoc, DefaultColor, 0f, Vector2.Zero, Scale,
                                       SpriteEffects.None, 0f);
            MenuLoc.Y += Font.LineSpacing * Scale;

            faceofftext = Stats.NumFaceOffsWon.ToString() + "/" + (Stats.NumFaceOffsWon + Stats.NumFaceOffsLost).ToString();
            if (Money)
            {
                faceofftext += "  ($" + Stats.FaceOffMoney().ToString() + ")";
            }
            Game.MenuMan.FontSpriteBatch.DrawString(Font, faceofftext,
                                       MenuLoc, DefaultColor, 0f, Vector2.Zero, Scale,
                                       SpriteEffects.None, 0f);
            MenuLoc.Y += Font.LineSpacing * Scale;

            shottext = Stats.NumShots.ToString();
            if (Money)
            {
                shottext += "  ($" + Stats.ShotMoney().ToString() + ")";
            }
            Game.MenuMan.FontSpriteBatch.DrawString(Font, shottext,
                                       MenuLoc, DefaultColor, 0f, Vector2.Zero, Scale,
                                       SpriteEffects.None, 0f);
            MenuLoc.Y += Font.LineSpacing * Scale;

            // This guards against dividing by zero. The percentage is truncated, so 2 goals from 3
            // shots shows 66%.
            if (Stats.NumShots == 0)
            {
                shotpercenttext = "0%";
            }
            else
            {
                shotpercenttext = ((int)(100f * Stats.NumGoalsScored / Stats.NumShots)).ToString() + "%";
            }
            Game.MenuMan.FontSpriteBatch.DrawString(Font, shotpercenttext,
                                       MenuLoc, DefaultColor, 0f, Vector2.Zero, Scale,
                                       SpriteEffects.None, 0f);
            MenuLoc.Y += Font.LineSpacing * Scale;


            assisttext = Stats.Assists.ToString();
            if (Money)
            {
                assisttext += "  ($" + Stats.AssistMoney().ToString() + ")";
            }
            Game.MenuMan.FontSpriteBatch.DrawString(Font, assisttext,
                                       MenuLoc, DefaultColor, 0f, Vector2.Zero, Scale,
                                       SpriteEffects.None, 0f);
            MenuLoc.Y += Font.LineSpacing * Scale;

            savetext = Stats.NumSaves.ToString();
            if (Money)
            {
                savetext += "  ($" + Stats.SaveMoney().ToString() + ")";
            }
            Game.MenuMan.FontSpriteBatch.DrawString(Font, savetext,
                                       MenuLoc, DefaultColor, 0f, Vector2.Zero, Scale,
                                       SpriteEffects.None, 0f);
            MenuLoc.Y += Font.LineSpacing * Scale;

            if (!Career)
            {
                // The value is scaled by 0.001 and shown to two places, so 12345 shows as "12.35".
                // This row is left out of career columns.
                Game.MenuMan.FontSpriteBatch.DrawString(Font, (Stats.TimeOfPossesion * 0.001f).ToString("F2"),
                                       MenuLoc, DefaultColor, 0f, Vector2.Zero, Scale,
                                       SpriteEffects.None, 0f);
                MenuLoc.Y += Font.LineSpacing * Scale;

            }
            

            if (Money)
            {
                EarnedMoneyText = "$" + Stats.Money.ToString();
                Game.MenuMan.FontSpriteBatch.DrawString(Font, EarnedMoneyText,
                                       MenuLoc, DefaultColor, 0f, Vector2.Zero, Scale,
                                       SpriteEffects.None, 0f);
                MenuLoc.Y += Font.LineSpacing * Scale;
            }

            if (Career)
            {
                EarningsText = Stats.CareerEarnings.ToString("F2");
                Game.MenuMan.FontSpriteBatch.DrawString(Font, EarningsText,
                                       MenuLoc, DefaultColor, 0f, Vector2.Zero, Scale,
                                       SpriteEffects.None, 0f);
                MenuLoc.Y += Font.LineSpacing * Scale;
            }
            
        }


        /// <summary>
        /// Returns the picture of the signed-in gamer whose tag matches. If no gamer matches, the
        /// profile is null, or fetching it throws, the default GamerPic is used instead, so the
        /// caller always gets a texture from this method.
        /// </summary>
        public Texture2D GetGamerPic(string GamerName)
        {
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (gamer.Gamertag == GamerName)
                {
                    // GetProfile can throw, for example when the profile cannot be fetched. The
                    // error is ignored so the menu keeps drawing and falls back to the default
                    // picture.
                    try
                    {
                        GamerProfile p = gamer.GetProfile();

                        if (p != null)
                        {
                            return p.GamerPicture;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }


            return Game.MenuMan.GamerPic;
        }

        
    }
}
