/*
 * Draws the default layout of a menu screen and declares the small types that menus use: a prompt
 * record, callback delegates, a league-standings comparer, a justification enum and a set of
 * prompt bit flags. DefaultRender opens the menu manager's FontSpriteBatch and draws, in order,
 * the background, an optional footer, the underlined title, a scroll bar when there are more than
 * fifteen items, a window of up to fifteen items with the selected one highlighted, the game
 * version and optionally the scroll message. It then ends the batch and draws the music info.
 * Layout offsets come from the menu manager's CurrentScreen rather than from this instance, and a
 * hidden screen draws only the music info.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using JelloPhysics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;



namespace Lacrosse
{
    /// <summary>
    /// Screen class for menu manager.  These pop up to manage contents of menus.
    /// </summary>
    public partial class MenuScreen
    {
        /// <summary>
        /// Holds a description string together with two icon textures for one on-screen prompt.
        /// </summary>
        private class Prompt
        {
            public string Desc;     // Description of icons
            public Texture2D IconTex1, IconTex2;
            public Prompt(string D, Texture2D I1, Texture2D I2)
            {
                this.Desc = D;
                this.IconTex1 = I1;
                this.IconTex2 = I2;
            }
        }


        // Render a list of menus.
        public delegate void RenderScreenFunc(bool HideScroll);
        public delegate void UpdateScreenFunc();



        /// <summary>
        /// Sorts league results so that more regular-season points come first, then higher
        /// RegularSeasonGD, then team names in ascending order. For example, 12 points against 9
        /// returns -1, so Team1 is placed earlier.
        /// </summary>
        public class LeagueStandingComparer : IComparer<MenuManager.LeagueResultsInfo>
        {
            public int Compare(MenuManager.LeagueResultsInfo Team1, MenuManager.LeagueResultsInfo Team2)
            {
                // The starting value of 1 is returned only when both entries are null, because
                // every other path sets or returns its own value.
                int Retval = 1;

                // When exactly one entry is null, the two compare as equal (0).
                if (Team1 != null && Team2 == null)
                {
                    Retval = 0;
                }
                else if (Team1 == null && Team2 != null)
                {
                    Retval = 0;
                }
                else if (Team1 != null && Team2 != null)
                {
                    // A negative result means Team1 sorts before Team2, so the ordering is
                    // descending by points.
                    if (Team1.RegularSeasonPoints > Team2.RegularSeasonPoints)
                    {
                        // Greater than.
                        return -1;
                    }
                    if (Team1.RegularSeasonPoints < Team2.RegularSeasonPoints)
                    {
                        // Less That.
                        return 1;
                    }

                    // This is reached only when points are equal, and it is also descending.
                    if (Team1.RegularSeasonGD > Team2.RegularSeasonGD)
                    {
                        // Greater than.
                        return -1;
                    }
                    if (Team1.RegularSeasonGD < Team2.RegularSeasonGD)
                    {
                        // Less That.
                        return 1;
                    }

                    // Teams tied on both points and RegularSeasonGD are ordered by string
                    // CompareTo on their team names.
                    return Team1.TeamDefinition.TeamName.CompareTo(Team2.TeamDefinition.TeamName);
                }

                return Retval;
            }
        }


        /// <summary>
        /// Chooses which horizontal anchor DefaultRender uses for the title and the menu items.
        /// </summary>
        public enum Justification
        {
            eLeft,
            eRight,
            eCentre
        }

        /// <summary>
        /// Each member occupies its own bit, so members can be combined with bitwise OR and tested
        /// with AND. The last member uses bit 30, which is the highest bit that stays positive in
        /// the enum's int underlying type.
        /// </summary>
        public enum ePromptFlags
        {
            eSelectFlags = (1 << 0),
            eProceedFlags = (1 << 1),
            eRefreshFlags = (1 << 2),
            eProceedOrJoinFlags = (1 << 3),
            eResetStatsFlags = (1 << 4),
            eChangeTeamFlags = (1 << 5),
            eRenderBackGround = (1 << 6),
            eCancelChanges = (1 << 7),
            eChangeFormation = (1 << 8),
            eGrabFlags = (1 << 9),
            eChangeDivFlags = (1 << 10),
            eChangeStrip = (1 << 11),
            eInviteFlags = (1 << 12),
            eReturn = (1 << 13),
            eSelectTeamFlags = (1 << 14),
            eBackFlags = (1 << 15),
            eAddTeam = (1 << 16),
            eShowStandings = (1 << 17),
            eNewDivision = (1 << 18),
            eStartProceed = (1 << 19),
            eSelectAll = (1 << 20),
            eShowWithBall = (1 << 21),
            eShowWithougBall = (1 << 22),
            eAddPlayer = (1 << 23),
            eDeletePlayer = (1 << 24),
            eShowPostSeason = (1 << 25),
            eShowRegularSeason = (1 << 26),
            eDeleteSave = (1 << 27),
            eShowFriends = (1 << 28),
            eShowAll = (1 << 29),
            eShowRoster =(1<<30),
        }


        // Render a menu screen.
        public void DefaultRender(bool HideScrollMessage)
        {
            // Returning before Begin keeps a hidden screen from opening the sprite batch, but its
            // music info is still drawn.
            if (IsHidden)
            {
                RenderMusicInfo();
                return;
            }

            Rectangle ScreenRect = new Rectangle();

            MenuScreen.Justification RenderJustification = this.mJust;

            // A fixed 500x500 box that moves half as far as the frame offset. An offset X of 40
            // gives X = 320. Only its X and Width are read later, for the left and right title
            // anchors.
            ScreenRect.X = (int)(300 + Game.MenuMan.CurrentScreen.mFrameOffset.X * 0.5f);
            ScreenRect.Y = (int)(100 + Game.MenuMan.CurrentScreen.mFrameOffset.Y * 0.5f);
            ScreenRect.Width = 500;
            ScreenRect.Height = 500;

            // Every draw call up to the End call below goes through this batch.
            Game.MenuMan.FontSpriteBatch.Begin();

            RenderBackGround(false, Game.MenuMan.FontSpriteBatch);


            if (Game.MenuMan.CurrentScreen.DisplayFooter == true)
            {
                Rectangle FooterRect = new Rectangle();
                FooterRect.Width = Game.MenuMan.mFooterTex.Width;
                FooterRect.Height = Game.MenuMan.mFooterTex.Height;
                // The footer is centred horizontally, sits flush with the bottom edge and is drawn
                // at 0.9 alpha.
                FooterRect.X = ((int)GetRenderWidth() / 2 - FooterRect.Width / 2);
                FooterRect.Y = (int)GetRenderHeight() - FooterRect.Height;
                Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mFooterTex, FooterRect, new Color(1, 1, 1, 0.9f));
            }

            Vector2 TitlePosition = new Vector2();

            // Getting x location based on rendering justification.
            if (RenderJustification == MenuScreen.Justification.eCentre)
            {
                TitlePosition.X = GetRenderWidth() / 2.0f;
            }
            else if (RenderJustification == MenuScreen.Justification.eLeft)
            {
                // The left anchor is 30 px inside the box, and the right anchor (below) is 30 px
                // inside its right edge.
                TitlePosition.X = ScreenRect.X + 30;
            }
            else
            {
                TitlePosition.X = ScreenRect.X + ScreenRect.Width - 30;
            }

            TitlePosition.Y = 120;

            // Rendering origin for text.
            Vector2 LeftTextRenderOrigin = new Vector2();
            Vector2 CentreTextRenderOrigin = new Vector2();

            CentreTextRenderOrigin.X = 0;
            CentreTextRenderOrigin.Y = 0;

            LeftTextRenderOrigin.X = 0.0f;
            // A negative origin lowers the text by a fraction of the line spacing. This origin is
            // used for unselected items and for the version string.
            LeftTextRenderOrigin.Y = -0.2f * Game.MenuMan.BigDirtyEgo.LineSpacing;


            // The title is measured in the same safe, upper-cased form it is drawn in, and scaled
            // by BigFactor, so the width matches what is drawn. The width is also used for the
            // underline.
            Vector2 MeasureText = Game.MenuMan.BigDirtyEgo.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.BigDirtyEgo, Title.ToUpper()));
            MeasureText *= Game.MenuMan.BigFactor;

            Vector2 TitleRenderPos = TitlePosition;

            // Centre subtracts half the width and right subtracts the full width. For example, an
            // anchor of 640 with a 300 px title starts the title at 490 when centred.
            if (RenderJustification == MenuScreen.Justification.eCentre)
            {
                TitleRenderPos.X = TitleRenderPos.X - MeasureText.X * 0.5f;
            }
            else if (RenderJustification == MenuScreen.Justification.eRight)
            {
                TitleRenderPos.X = TitleRenderPos.X - MeasureText.X;
            }


            // Adjust for title offset.
            TitleRenderPos.X = TitleRenderPos.X + Game.MenuMan.CurrentScreen.mTextOffset.X;
            // TitlePosition gets the same offset because it becomes the running baseline for the
            // underline, the scroll bar and every item.
            TitlePosition.X = TitlePosition.X + Game.MenuMan.CurrentScreen.mTextOffset.X;

            TitleRenderPos.Y = TitleRenderPos.Y + Game.MenuMan.CurrentScreen.mTextOffset.Y;
            TitlePosition.Y = TitlePosition.Y + Game.MenuMan.CurrentScreen.mTextOffset.Y;




            // Render the title of the menu.
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.BigDirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.BigDirtyEgo, Title.ToUpper()), TitleRenderPos, Game.MenuMan.TitleColour, 0, Vector2.Zero, Game.MenuMan.BigFactor, SpriteEffects.None, 0.0f);

            // Moves down one scaled title line. The underline then sits 10 px above that line, is
            // 2 px tall and matches the title's width.
            TitlePosition.Y += Game.MenuMan.BigDirtyEgo.LineSpacing * Game.MenuMan.BigFactor;

            Rectangle LineRect = new Rectangle();

            LineRect.X = (int)TitleRenderPos.X; 
            LineRect.Y = (int)TitlePosition.Y - 10;
            LineRect.Height = 2;
            LineRect.Width = (int)MeasureText.X;

            
            

            Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mWhite, LineRect, Game.MenuMan.TitleColour);

            // Rendering items.
            int TheMenuCount = Items.Count;
            // The selection value is treated as an item index. Once it reaches 15, the window
            // scrolls so the selection is the last visible row. For example, selection 20 gives
            // ScrollSkip 6, which shows items 6 to 20.
            int TheSelection = Game.MenuMan.GetCurrentSelection();

            int ScrollSkip = 0;
            int NumRender = 15;
            int Rendered = 0;
            if (TheSelection >= NumRender)
            {
                ScrollSkip = TheSelection - NumRender + 1;
            }



            // The track is 15 line spacings tall. The thumb's height is the visible fraction of
            // the list and its offset is ScrollSkip/count of the track. With 30 items and a
            // spacing of 20, the track is 300, the thumb is 150 and a skip of 6 moves the thumb
            // down 60.
            if (TheMenuCount > NumRender)
            {
                // render scroll bar
                float ScrollBarPos = this.GetRenderWidth() * 0.5f + 230;
                float ScrollMargin = 20;
                Color ScrollBarColour = new Color(181, 178, 150, 150);
                Rectangle ScrollBarRect = new Rectangle();

                ScrollBarRect.Width = Game.MenuMan.MenuText.LineSpacing;
                ScrollBarRect.Height = Game.MenuMan.MenuText.LineSpacing * NumRender;
                // The track's left edge is 116 px right of a point 230 px past the screen centre.
                ScrollBarRect.X = (int)(ScrollBarPos + ScrollMargin*5 + 16);
                ScrollBarRect.Y = (int)TitlePosition.Y;
                Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.ScrollBar, ScrollBarRect, ScrollBarColour);


                // The thumb is 80% as wide as the track and is moved right by an eighth of its own
                // width.
                ScrollBarRect.Width = (int)(ScrollBarRect.Width * 0.8f);
                ScrollBarRect.Height = (int)((float)ScrollBarRect.Height * (float)NumRender/ TheMenuCount);

                ScrollBarRect.X += (int)(ScrollBarRect.Width / 8.0f);
                // This must be computed before the loop, because the loop counts ScrollSkip down
                // to zero.
                float FracPos = ((float)ScrollSkip / (float)TheMenuCount);

                ScrollBarRect.Y += (int)(FracPos * Game.MenuMan.MenuText.LineSpacing * NumRender);

                Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.ScrollBar, ScrollBarRect, Color.Wheat);
            }





            float MenuLineSpacing = Game.MenuMan.MenuText.LineSpacing;

            for (int MenuIndex = 0; MenuIndex < Items.Count; MenuIndex++)
            {
                MenuItem Menu = Items[MenuIndex];

                // Items before the window are consumed here. Each later item uses up one of the
                // NumRender slots even when its Render flag is false.
                if (ScrollSkip > 0)
                {
                    ScrollSkip--;
                    continue;
                }
                else
                {
                    if (Rendered >= NumRender)
                    {
                        // We only render NumRender.
                        break;
                    }

                    Rendered++;
                }

                // Items that are not rendered also skip the line advance at the end of the loop,
                // so they take no vertical space.
                if (Menu.Render == false)
                {
                    continue;
                }

                // The unscaled width drives alignment and the placement of the ball marker and
                // arrows.
                MeasureText = Game.MenuMan.MenuText.MeasureString(Menu.Description);

                Vector2 TextRenderPosition = TitlePosition; // We use this when rendering the text and change stuff around, after we set the caret position.

                if (Menu.IsSelected == true)
                {
                    // Adjust justification.
                    if (RenderJustification == MenuScreen.Justification.eCentre)
                    {
                        TextRenderPosition.X = TextRenderPosition.X - MeasureText.X * 0.5f;
                    }
                    else if (RenderJustification == MenuScreen.Justification.eRight)
                    {
                        TextRenderPosition.X = TextRenderPosition.X - MeasureText.X;
                    }

                    // The selected item is drawn at full scale in HeadColour, with a zero origin.
                    Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, Menu.Description.ToLower(), TextRenderPosition, Game.MenuMan.HeadColour, 0, CentreTextRenderOrigin, 1, SpriteEffects.None, 0.0f);

                    // The ball marker is a square a third of the line spacing wide, centred
                    // vertically with 4 px extra and placed 8 px left of the text. It is skipped
                    // for text narrower than 6 px.
                    if (MeasureText.X > 5)
                    {
                        int BallWidth = Game.MenuMan.MenuText.LineSpacing / 3;
                        int BallMargin = (Game.MenuMan.MenuText.LineSpacing - BallWidth) / 2;

                        Rectangle BallRect = new Rectangle((int)(TextRenderPosition.X - BallWidth - 8), (int)TextRenderPosition.Y + BallMargin + 4, BallWidth, BallWidth);
                        Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mBallMarker, BallRect, Game.MenuMan.HeadColour);
                    }

                    // Items that have an update function get a left arrow and then a right arrow
                    // immediately after the text, each a square one line spacing wide.
                    if (Menu.UpdateFunction != null)
                    {
                        TextRenderPosition.X = TextRenderPosition.X + MeasureText.X;
                        Rectangle ArrowRect = new Rectangle();
                        ArrowRect.X = (int)TextRenderPosition.X;
                        ArrowRect.Y = (int)TextRenderPosition.Y;
                        ArrowRect.Width = (int)MenuLineSpacing;
                        ArrowRect.Height = (int)MenuLineSpacing;

                        Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mLeftArrow, ArrowRect, Game.MenuMan.HeadColour);

                        ArrowRect.X += ArrowRect.Width;
                        Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mRightArrow, ArrowRect, Game.MenuMan.HeadColour);
                    }


                }
                else
                {
                    // Adjust justification.
                    if (RenderJustification == MenuScreen.Justification.eCentre)
                    {
                        // The text is drawn at 0.8 scale, so 0.4 of the unscaled width is half the
                        // drawn width. A 100 px description is drawn 80 px wide and shifted 40 px
                        // left.
                        TextRenderPosition.X = TextRenderPosition.X - MeasureText.X * 0.4f;
                    }
                    else if (RenderJustification == MenuScreen.Justification.eRight)
                    {
                        TextRenderPosition.X = TextRenderPosition.X - MeasureText.X;
                    }

                    // Unselected items use DeSelColour and the lowered origin.
                    Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, Menu.Description.ToLower(), TextRenderPosition, Game.MenuMan.DeSelColour, 0, LeftTextRenderOrigin, 0.8f, SpriteEffects.None, 0.0f);

                }

                // Each shown item advances by the unscaled menu line spacing, whatever scale it
                // was drawn at.
                TitlePosition.Y += MenuLineSpacing;
            }

            // The measured width is halved to match the 0.5 draw scale, which places the version
            // 10 px from the right edge and a little over 50 px above the bottom.
            MeasureText = Game.MenuMan.MenuText.MeasureString(Game.GameVersion.ToString());
            MeasureText.X *= 0.5f;
            TitlePosition.X = GetRenderWidth() - 10 - MeasureText.X;
            TitlePosition.Y = GetRenderHeight() - 10 - MeasureText.Y * 0.5f;
            TitlePosition.Y -= 50;
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, Game.GameVersion.ToString(), TitlePosition, Game.MenuMan.DeSelColour, 0, LeftTextRenderOrigin, 0.5f, SpriteEffects.None, 0.0f);

            // Callers pass true to leave out the scroll message.
            if(HideScrollMessage == false)
            this.RenderScrollMessage(0.6f,0.85f);

            Game.MenuMan.FontSpriteBatch.End();

            // Drawn after End, matching the hidden-screen path, which also draws music info
            // outside this batch.
            RenderMusicInfo();

        }
    }
}
