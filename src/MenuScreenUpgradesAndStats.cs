/*
 * Draws and drives the equipment-upgrade shop, the career stats table and the two post-game stats
 * tables of a MenuScreen, pairing each Render method with an Update method. UpdateUpgrades changes
 * Game.MenuMan.EquipTypeSel and UpgradeTableSelection, and buys the selected upgrade for the
 * controller in mLastMenuController. RenderUpgrades reads the same three values to draw the
 * header, the scrolling table and the lock icons. Each Render method calls DefaultRender first,
 * then does all its drawing between Begin and End on Game.MenuMan.FontSpriteBatch. Button handlers
 * act only on the frame a button goes from released to pressed, on any pad.
 */
#region File Description

#endregion
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SkinnedModel;
#endregion
namespace Lacrosse
{
    public partial class MenuScreen
    {
        #region Public Methods

        /// <summary>
        /// Lays out the shop from top to bottom: money, gamer picture and tag near the top centre,
        /// a bracketed row of category names at y 220, up to five rows of upgrade boxes from y 300,
        /// and the selected category's description lines right-aligned on the right.
        /// </summary>
        public void RenderUpgrades(bool unused)
        {
            this.DefaultRender(false);

            Game.MenuMan.FontSpriteBatch.Begin();
            float rowSpace = 12;
            Rectangle drawRect = new Rectangle();
            // The shop shows the player who last drove the menu, so money and ownership come from
            // the same controller that UpdateUpgrades buys for.
            GameManager.ControllerInfo conInfo = Game.GameMan.Controllers[(int)Game.MenuMan.mLastMenuController];
            Vector2 stringLength;

            // The header starts 60 px left of screen centre and grows rightward; each item
            // advances drawPos.X by its own width plus an 8 px gap.
            Vector2 drawPos = new Vector2(GetRenderWidth() * 0.5f - 60, 135);
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo,"$" + conInfo.LifeStats.Money.ToString()),
                drawPos, Game.MenuMan.HeadColour, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0);
            stringLength = Game.MenuMan.DirtyEgo.MeasureString("$" + conInfo.LifeStats.Money.ToString());
            drawPos.X += stringLength.X + 8;

            Texture2D gamerPic = conInfo.GamerPicTex;

            // Without a gamer picture, the tag follows the money directly and no space is left for
            // the picture.
            if (gamerPic != null)
            {
                // The picture is a square as tall as one line of the DirtyEgo font, so it matches
                // the text height.
                drawRect = new Rectangle((int)drawPos.X, (int)drawPos.Y, Game.MenuMan.DirtyEgo.LineSpacing, Game.MenuMan.DirtyEgo.LineSpacing);
                Game.MenuMan.FontSpriteBatch.Draw(gamerPic, drawRect, Color.White);
                drawPos.X += drawRect.Width + 8;
            }

            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo,conInfo.PlayerTag),
                drawPos, Game.MenuMan.HeadColour, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0);


            Vector2 tableDrawPos = new Vector2(132, 220);
            float colSpace = 12;
            // One rectangle, 2 px wide and one line tall, is reused: first for the vertical
            // dividers between category names, then reshaped into the horizontal lines above and
            // below them.
            Rectangle bracketRect = new Rectangle();
            bracketRect.Y = (int)tableDrawPos.Y;
            bracketRect.Width = 2;
            bracketRect.Height = Game.MenuMan.DirtyEgo.LineSpacing;
            bracketRect.X = (int)tableDrawPos.X;
            Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mWhite, bracketRect,Color.Black);

            // Each name is padded by colSpace on both sides of its divider: 12 px before the name,
            // the name width plus 12 px to the next divider, then 12 px past it.
            tableDrawPos.X += colSpace;
            for(int i=0;i<(int)Equipment.EquipmentType.eNumEquipmentTypes;i++)
            {
                // Only the category in EquipTypeSel gets the heading colour; the rest use the
                // deselected colour.
                if(i == (int)Game.MenuMan.EquipTypeSel)
                {
                    Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.GameMan.mEquipment.EquipmentTypeNames[i],
                    tableDrawPos, Game.MenuMan.HeadColour, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0);
                }
                else
                {
                    Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.GameMan.mEquipment.EquipmentTypeNames[i],
                    tableDrawPos, Game.MenuMan.DeSelColour, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0);
                }

                tableDrawPos.X += Game.MenuMan.DirtyEgo.MeasureString(Game.GameMan.mEquipment.EquipmentTypeNames[i]).X + colSpace;
                bracketRect.X = (int)tableDrawPos.X;
                Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mWhite, bracketRect, Color.Black);
                tableDrawPos.X += colSpace;
            }
            tableDrawPos.X -= colSpace;
            bracketRect.Width = (int)tableDrawPos.X - 132;
            bracketRect.Height = 2;
            bracketRect.X = 132;

            Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mWhite, bracketRect, Color.Black);
            // The second line drops by one line spacing so it runs along the bottom ends of the
            // dividers.
            bracketRect.Y += Game.MenuMan.DirtyEgo.LineSpacing;
            Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mWhite, bracketRect, Color.Black);

            // Each upgrade box is 140 px wide and two-thirds as tall, which is 93 px after integer
            // division; rows are 93 + 12 = 105 px apart.
            drawRect.X = 132;
            drawRect.Y = 300;
            drawRect.Width = 140;
            drawRect.Height = drawRect.Width * 2 / 3;

            // boxCol is the selection's column; boxRow is the selection minus that column, and the
            // loop below compares it with its row counter i.
            int boxCol = UpgradeTableSelection % UpgradeTableWidth;
            int boxRow = UpgradeTableSelection - boxCol;

            // loopMax is the number of table rows to walk: the category's upgrade count divided by
            // UpgradeTableWidth, raised by one when the count is still above that quotient.
            int loopMax = Game.GameMan.mEquipment.NumUpgrades(Game.MenuMan.EquipTypeSel) / UpgradeTableWidth;
            int loopStart = 0;
            int row = 0;
            // At most iMaxLoop rows are drawn; row counts only rows that were actually drawn.
            int iMaxLoop = 5;
            if(Game.GameMan.mEquipment.NumUpgrades(Game.MenuMan.EquipTypeSel) > loopMax)
            {
                ++loopMax;
            }
            // Scrolling happens only when there are more rows than fit; the table then starts at
            // boxRow so the selected row is drawn first. For instance, with a width of one, eight
            // upgrades and selection 6, loopStart is 6. The first six iterations only count it
            // down, and upgrades 6 and 7 fill the top two rows.
            if(boxRow > 0)
            {
                if(loopMax > iMaxLoop)
                {
                    loopStart = boxRow;
                }
            }

            for (int i = 0; i < loopMax; ++i)
            {
                if (loopStart > 0)
                    --loopStart;
                else
                {
                    if (row < iMaxLoop)
                    {
                        for (int j = 0; j < UpgradeTableWidth; ++j)
                        {
                            // i + j is the upgrade's position within the selected category; the
                            // row stops once that position reaches the category's upgrade count.
                            if (i + j >= Game.GameMan.mEquipment.NumUpgrades(Game.MenuMan.EquipTypeSel))
                                break;
                            else
                            {
                                Equipment.EquipmentInfo eqInfo = Game.GameMan.mEquipment.GetEquip(i + j, Game.MenuMan.EquipTypeSel);
                                // eqInfo is looked up by position within the category, but
                                // ownership and purchase checks use the index EquipmentIndex
                                // returns, which is the index EquipmentOwned is addressed by.
                                int equipIndex = Game.GameMan.mEquipment.EquipmentIndex(eqInfo);

                                // The selected box first gets a 500 px wide highlight strip that
                                // reaches 8 px beyond the box on the left, top and bottom, so the
                                // box and lock are drawn over it.
                                if ((j == boxCol) && (i == boxRow))
                                {
                                    Rectangle workRect = new Rectangle(drawRect.X - 8,drawRect.Y - 8,500,drawRect.Height + 16);
                                    Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mHighL,workRect,new Color(240,240,240));

                                    if(conInfo.LifeStats.EquipmentOwned[equipIndex])
                                    {
                                        // The fifth argument follows ownership and the sixth
                                        // follows selection; the selected and unselected branches
                                        // differ only in the sixth.
                                        RenderEquipmentBox(eqInfo, drawRect, false, 1.0f,true,true);
                                    }

                                    else
                                    {
                                        RenderEquipmentBox(eqInfo, drawRect, false, 1.0f,false,true);
                                        // An unowned upgrade that CanIBuy rejects gets a lock icon
                                        // right of its box, at 60% size and 80% opacity. In the
                                        // first row it is 84 by 55 px at (300, 318).
                                        if(!this.CanIBuy(equipIndex,Game.MenuMan.EquipTypeSel,conInfo))
                                        {
                                            Rectangle workerRect = new Rectangle(drawRect.X + drawRect.Width + (drawRect.Width / 5),drawRect.Y + (drawRect.Height / 5),(int)(drawRect.Width * 0.6f), (int)(drawRect.Height * 0.6f));
                                            Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.LockedTex,workerRect, new Color(1f,1f,1f,0.8f));
                                        }
                                    }
                                }
                                else
                                {
                                    // Unselected boxes follow the same owned or locked split,
                                    // without the highlight.
                                    if (conInfo.LifeStats.EquipmentOwned[equipIndex])
                                    {
                                        RenderEquipmentBox(eqInfo, drawRect, false, 1.0f,true,false);
                                    }

                                    else
                                    {
                                        RenderEquipmentBox(eqInfo, drawRect, false, 1.0f,false,false);
                                        if(!this.CanIBuy(equipIndex,Game.MenuMan.EquipTypeSel,conInfo))
                                        {
                                            Rectangle workerRect = new Rectangle(drawRect.X + drawRect.Width + (drawRect.Width / 5),drawRect.Y + (drawRect.Height / 5),(int)(drawRect.Width * 0.6f), (int)(drawRect.Height * 0.6f));
                                            Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.LockedTex,workerRect, new Color(1f,1f,1f,0.8f));
                                        }
                                    }
                                }
                            }
                        }
                        // The row moves down only after a drawn row, so rows skipped by loopStart
                        // leave drawRect.Y unchanged.
                        drawRect.Y += drawRect.Height + (int)rowSpace;
                        ++row;
                    }
                }
            }

            // Each description line ends at x 1221 because its width at 0.7 scale is subtracted
            // from that edge; a 400 px line, for example, starts at 941. Lines step down by the
            // unscaled line spacing.
            Vector2 descriptDrawPos = new Vector2(700, 290);

            foreach (string desc in Game.GameMan.mEquipment.EquipmentTypeDescriptions[(int)Game.MenuMan.EquipTypeSel])
            {
                stringLength = Game.MenuMan.MenuText.MeasureString(desc);
                descriptDrawPos.X = 1221 - (stringLength.X * 0.7f);
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, desc,
                    descriptDrawPos, Game.MenuMan.DeSelColour, 0, Vector2.Zero, 0.7f, SpriteEffects.None, 0);
                descriptDrawPos.Y += Game.MenuMan.MenuText.LineSpacing;
            }
            
            Game.MenuMan.FontSpriteBatch.End();
        }

        /// <summary>
        /// Builds a table with a label column at x 100 and one column per signed-in controller. The
        /// columns are spread evenly over the render width minus 200 px, and the text shrinks as
        /// players are added.
        /// </summary>
        public void RenderCareerStats(bool unused)
        {
            this.DefaultRender(false);
            Game.MenuMan.FontSpriteBatch.Begin();

            int numPlayers = 1;
            // Controllers with a SignedInName are packed in order into this array; scIter ends as
            // their count, and entry k feeds column k + 1.
            GameManager.ControllerInfo[] SignedInControllers = new GameManager.ControllerInfo[9];
            int scIter = 0;
            foreach (GameManager.ControllerInfo conInfo in Game.GameMan.Controllers)
            {
                if (conInfo.SignedInName != null)
                    SignedInControllers[scIter++] = conInfo;
            }

            // numPlayers counts the label column plus the signed-in players, so it is 3 with two
            // signed in; if GetRenderWidth returns 1280, the columns are then 360 px apart.
            numPlayers += scIter;
            
            float playerSpace = (GetRenderWidth() - 200) / (float)numPlayers;

            Vector2 leftDrawPos = new Vector2(100, GetRenderHeight() * 0.2f);

            Color deSelColour = Game.MenuMan.DeSelColour;
            Color selColour = Game.MenuMan.HeadColour;

            float scaleSize = 1.0f;
            // Text shrinks by 5% per signed-in player, for example to 0.9 with two players.
            scaleSize -= ((numPlayers - 1) * 0.05f);

            SpriteFont menuFont = Game.MenuMan.DirtyEgo;
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo,"GameStat"), leftDrawPos, selColour, 0, Vector2.Zero, scaleSize, SpriteEffects.None, 0);

            for (int i = 1; i < numPlayers; i++)
            {
                leftDrawPos.X += playerSpace;
                Texture2D gamerPic = SignedInControllers[i - 1].GamerPicTex;
                Vector2 textDrawPos = leftDrawPos;
                // Casting to object makes this a plain reference test; without a picture, the tag
                // starts at the column edge.
                if ((object)gamerPic != null)
                {
                    // The picture is a square one scaled line tall, so it shrinks along with the
                    // text.
                    Rectangle drawPic = new Rectangle((int)leftDrawPos.X, (int)leftDrawPos.Y, (int)(Game.MenuMan.DirtyEgo.LineSpacing * scaleSize), (int)(Game.MenuMan.DirtyEgo.LineSpacing * scaleSize));
                    Game.MenuMan.FontSpriteBatch.Draw(gamerPic, drawPic, Color.White);
                    textDrawPos.X += drawPic.Width + 6;
                }
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, SignedInControllers[i - 1].PlayerTag),
                    textDrawPos, selColour, 0, Vector2.Zero, scaleSize, SpriteEffects.None, 0);

            }
            // Labels restart at the left margin one scaled line below the header, and the stat
            // columns later start from this same leftDrawPos, so labels and values share each
            // row's Y.
            leftDrawPos.X = 100;
            leftDrawPos.Y += Game.MenuMan.DirtyEgo.LineSpacing*scaleSize;
            Vector2 drawPos = leftDrawPos;

            // The labels are drawn in this fixed order, each one scaled line below the last,
            // starting at the Y the stat columns start from.
            Game.MenuMan.FontSpriteBatch.DrawString(menuFont, "W/L/T:", drawPos, deSelColour, 0, Vector2.Zero, scaleSize, SpriteEffects.None, 0);
            drawPos.Y += menuFont.LineSpacing * scaleSize;
            Game.MenuMan.FontSpriteBatch.DrawString(menuFont, "Goals:", drawPos, deSelColour, 0, Vector2.Zero, scaleSize, SpriteEffects.None, 0);
            drawPos.Y += menuFont.LineSpacing * scaleSize;
            Game.MenuMan.FontSpriteBatch.DrawString(menuFont, "Passes:", drawPos, deSelColour, 0, Vector2.Zero, scaleSize, SpriteEffects.None, 0);
            drawPos.Y += menuFont.LineSpacing * scaleSize;

            Game.MenuMan.FontSpriteBatch.DrawString(menuFont, "Turnovers:", drawPos, deSelColour, 0, Vector2.Zero, scaleSize, SpriteEffects.None, 0);
            drawPos.Y += menuFont.LineSpacing * scaleSize;
            Game.MenuMan.FontSpriteBatch.DrawString(menuFont, "Ground Balls:", drawPos, deSelColour, 0, Vector2.Zero, scaleSize, SpriteEffects.None, 0);
            drawPos.Y += menuFont.LineSpacing * scaleSize;
            Game.MenuMan.FontSpriteBatch.DrawString(menuFont, "Forced T/O:", drawPos, deSelColour, 0, Vector2.Zero, scaleSize, SpriteEffects.None, 0);
            drawPos.Y += menuFont.LineSpacing * scaleSize;
            Game.MenuMan.FontSpriteBatch.DrawString(menuFont, "Faceoffs:", drawPos, deSelColour, 0, Vector2.Zero, scaleSize, SpriteEffects.None, 0);
            drawPos.Y += menuFont.LineSpacing * scaleSize;

            Game.MenuMan.FontSpriteBatch.DrawString(menuFont, "Shots:", drawPos, deSelColour, 0, Vector2.Zero, scaleSize, SpriteEffects.None, 0);
            drawPos.Y += menuFont.LineSpacing * scaleSize;
            Game.MenuMan.FontSpriteBatch.DrawString(menuFont, "Goal %:", drawPos, deSelColour, 0, Vector2.Zero, scaleSize, SpriteEffects.None, 0);
            drawPos.Y += menuFont.LineSpacing * scaleSize;
            Game.MenuMan.FontSpriteBatch.DrawString(menuFont, "Assists:", drawPos, deSelColour, 0, Vector2.Zero, scaleSize, SpriteEffects.None, 0);
            drawPos.Y += menuFont.LineSpacing * scaleSize;
            Game.MenuMan.FontSpriteBatch.DrawString(menuFont, "Saves:", drawPos, deSelColour, 0, Vector2.Zero, scaleSize, SpriteEffects.None, 0);
            drawPos.Y += menuFont.LineSpacing * scaleSize;
            Game.MenuMan.FontSpriteBatch.DrawString(menuFont, "Career $$$:", drawPos, deSelColour, 0, Vector2.Zero, scaleSize, SpriteEffects.None, 0);
            drawPos.Y += menuFont.LineSpacing * scaleSize;


            drawPos = leftDrawPos;
            // Column statsIndex shows the lifetime stats of SignedInControllers[statsIndex - 1],
            // offset by playerSpace per column like the header above it.
            for (int statsIndex = 1; statsIndex < numPlayers; ++statsIndex)
            {
                drawPos.X += playerSpace;
                this.RenderStatColumn(drawPos, scaleSize, menuFont, deSelColour, SignedInControllers[statsIndex - 1].LifeStats,true,false,true);
            }
            // The prompt row is drawn inside the same Begin and End pair, before End.
            this.RenderPrompts((int)(ePromptFlags.eSelectFlags | ePromptFlags.eBackFlags | ePromptFlags.eResetStatsFlags), false, Game.MenuMan.FontSpriteBatch, 0);

            Game.MenuMan.FontSpriteBatch.End();
        }

        #region Update Methods
        /// <summary>
        /// Left and right cycle categories, down and up step the selection, and a fresh A press
        /// buys the selected upgrade.
        /// </summary>
        public void UpdateUpgrades()
        {
            DefaultUpdate();

            // The else-if chain lets only one direction act per frame, checked in the order left,
            // right, down, up.
            if (Game.MenuMan.LeftDeBounce())
            {
                Game.MenuMan.EquipTypeSel--;
            }
            else if (Game.MenuMan.RightDeBounce())
            {
                Game.MenuMan.EquipTypeSel++;
            }

            else if (Game.MenuMan.DownDeBounce())
            {
                this.UpgradeTableSelection++;
            }

            else if (Game.MenuMan.UpDeBounce())
            {
                this.UpgradeTableSelection--;
            }

            // The selection wraps within the category's upgrade count by a single subtraction or
            // addition; with six upgrades, Down at 5 gives 0 and Up at 0 gives 5.
            if(this.UpgradeTableSelection >= Game.GameMan.mEquipment.NumUpgrades(Game.MenuMan.EquipTypeSel))
            {
                this.UpgradeTableSelection -= Game.GameMan.mEquipment.NumUpgrades(Game.MenuMan.EquipTypeSel);
            }
            else if (this.UpgradeTableSelection < 0)
            {
                this.UpgradeTableSelection += Game.GameMan.mEquipment.NumUpgrades(Game.MenuMan.EquipTypeSel);
            }

            // Stepping left past the first category wraps to eShafts, and stepping right to
            // eNumEquipmentTypes or beyond wraps to eRibPads, keeping the value inside the category
            // names drawn in the header.
            if (Game.MenuMan.EquipTypeSel < 0)
                Game.MenuMan.EquipTypeSel = Equipment.EquipmentType.eShafts;

            else if ((int)Game.MenuMan.EquipTypeSel >= (int)Equipment.EquipmentType.eNumEquipmentTypes)
                Game.MenuMan.EquipTypeSel = Equipment.EquipmentType.eRibPads;
            
            
            // Any pad can trigger the purchase on the frame its A goes from released to pressed,
            // but the buyer is the controller in mLastMenuController.
            for (int i = 0; i < Game.CurrentPadState.Length; ++i)
            {
                if (Game.CurrentPadState[i].Buttons.A == ButtonState.Pressed)
                {
                    if (Game.LastPadState[i].Buttons.A != ButtonState.Pressed)
                    {
                        // In trial mode the buy prompt is shown and the update ends at once, so no
                        // later pad is checked this frame.
                        if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
                        {
                            Game.MenuMan.ShowBuyNeeded();
                            return;
                        }
                        GameManager.ControllerInfo conInfo = Game.GameMan.Controllers[(int)Game.MenuMan.mLastMenuController];

                        // Converts the selection's position within the category into the index
                        // used for EquipmentOwned and GetEquip.
                        int equipIndex = Game.GameMan.mEquipment.GetIndexOfType(UpgradeTableSelection, Game.MenuMan.EquipTypeSel);

                        // A purchase needs all three conditions: not already owned in LifeStats,
                        // allowed by CanIBuy, and LifeStats money at least the cost.
                        if (!conInfo.LifeStats.EquipmentOwned[equipIndex] && this.CanIBuy(equipIndex, Game.MenuMan.EquipTypeSel, conInfo) && conInfo.LifeStats.Money >= Game.GameMan.mEquipment.GetEquip(equipIndex).Cost)
                        {
                            // The purchase is written into ContStats, and ContStats is reset only
                            // after SaveStats has run, so the new ownership and reduced money are
                            // in ContStats when the save happens.
                            conInfo.ContStats.EquipmentOwned[equipIndex] = true;
                            conInfo.ContStats.Money -= Game.GameMan.mEquipment.GetEquip(equipIndex).Cost;
                            Game.GameMan.SaveStats();
                            conInfo.ContStats.Reset();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A and B both leave for mScreenToReturnTo, and Y asks to clear stats through a confirm
        /// dialog.
        /// </summary>
        public void UpdateCareerStats()
        {
            for (int i = 0; i < Game.CurrentPadState.Length; ++i)
            {
                if (Game.CurrentPadState[i].Buttons.A == ButtonState.Pressed)
                {
                    if (Game.LastPadState[i].Buttons.A != ButtonState.Pressed)
                    {
                        Game.MenuMan.ChangeToScreen(Game.MenuMan.CurrentScreen.mScreenToReturnTo);
                    }
                }
                if (Game.CurrentPadState[i].Buttons.B == ButtonState.Pressed)
                {
                    if (Game.LastPadState[i].Buttons.B != ButtonState.Pressed)
                    {
                        Game.MenuMan.ChangeToScreen(Game.MenuMan.CurrentScreen.mScreenToReturnTo);
                    }
                }
                if(Game.CurrentPadState[i].Buttons.Y == ButtonState.Pressed)
                {
                    if(Game.LastPadState[i].Buttons.Y != ButtonState.Pressed)
                    {
                        // The dialog is set to progress to ClearStats for the pad that pressed Y,
                        // stored as StatIndexToClear. Its text is filled after PopConfirmDialog,
                        // and the Clear comes before the two Adds so no older lines remain.
                        Game.MenuMan.ScreenToProgressTo = Game.MenuMan.ClearStats;
                        Game.MenuMan.StatIndexToClear = i;
                        Game.MenuMan.PopConfirmDialog();
                        Game.MenuMan.mDialogText.Clear();
                        Game.MenuMan.mDialogText.Add("Are you sure you wish to clear your stats?");
                        Game.MenuMan.mDialogText.Add("All Stats and Equipment Upgrades will be reset.");
                    }
                }
            }
        }

        /// <summary>
        /// A fresh A press on any pad moves from the player stats to PostGameTeamStats.
        /// </summary>
        public void UpdatePostGamePlayerStats()
        {
            for (int i = 0; i < Game.CurrentPadState.Length; ++i)
            {
                if (Game.CurrentPadState[i].Buttons.A == ButtonState.Pressed)
                {
                    if (Game.LastPadState[i].Buttons.A != ButtonState.Pressed)
                    {
                        Game.MenuMan.ChangeToScreen(Game.MenuMan.PostGameTeamStats);
                    }
                }
            }
        }

        /// <summary>
        /// A returns to mScreenToReturnTo and B goes to the team stats. The A loop runs over every
        /// pad before the B loop, so if both are newly pressed in one frame, both changes are
        /// requested and B's comes last.
        /// </summary>
        public void UpdatePostGameStats()
        {
            for (int i = 0; i < Game.CurrentPadState.Length; ++i)
            {
                if (Game.CurrentPadState[i].Buttons.A == ButtonState.Pressed)
                {
                    if (Game.LastPadState[i].Buttons.A != ButtonState.Pressed)
                    {
                        Game.MenuMan.ChangeToScreen(Game.MenuMan.CurrentScreen.mScreenToReturnTo);
                    }
                }
            }
            for (int i = 0; i < Game.CurrentPadState.Length; ++i)
            {
                if (Game.CurrentPadState[i].Buttons.B == ButtonState.Pressed)
                {
                    if (Game.LastPadState[i].Buttons.B != ButtonState.Pressed)
                    {
                        Game.MenuMan.ChangeToScreen(Game.MenuMan.PostGameTeamStats);
                    }
                }
            }
        }

        /// <summary>
        /// B on PostGameStats and A here move between the two post-game screens, and the other
        /// button on each returns to mScreenToReturnTo.
        /// </summary>
        public void UpdatePostGameTeamStats()
        {
            for (int i = 0; i < Game.CurrentPadState.Length; ++i)
            {
                if (Game.CurrentPadState[i].Buttons.A == ButtonState.Pressed)
                {
                    if (Game.LastPadState[i].Buttons.A != ButtonState.Pressed)
                    {
                        Game.MenuMan.ChangeToScreen(Game.MenuMan.PostGameStats);
                    }
                }
            }
            for (int i = 0; i < Game.CurrentPadState.Length; ++i)
            {
                if (Game.CurrentPadState[i].Buttons.B == ButtonState.Pressed)
                {
                    if (Game.LastPadState[i].Buttons.B != ButtonState.Pressed)
                    {
                        Game.MenuMan.ChangeToScreen(Game.MenuMan.CurrentScreen.mScreenToReturnTo);
                    }
                }
            }
        }

        /// <summary>
        /// Draws a three-column table of labels, home and away, but only when both last team
        /// definitions exist; otherwise only the prompts appear.
        /// </summary>
        public void RenderPostGameTeamStats(bool unused)
        {
            DefaultRender(false);
            Game.MenuMan.FontSpriteBatch.Begin();
            if (Game.GameMan.LastAwayTeamDef != null && Game.GameMan.LastHomeTeamDef != null)
            {
                // numTeams counts the label column too, so columns are a third of the render width
                // minus 200 px apart.
                int numTeams = 3;

                float playerSpace = (GetRenderWidth() - 200) / (float)numTeams;

                Vector2 leftDrawPos = new Vector2(100, GetRenderHeight() * 0.2f);

                Color deSelColour = Game.MenuMan.DeSelColour;
                Color selColour = Game.MenuMan.HeadColour;

                float scaleSize = 0.85f;
                // This works out to 0.85 + (3 - 4) * 0.05 = 0.80.
                scaleSize += ((numTeams - 4) * 0.05f);

                SpriteFont menuFont = Game.MenuMan.DirtyEgo;
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, "GameStat"), leftDrawPos, selColour, 0, Vector2.Zero, scaleSize, SpriteEffects.None, 0);

                leftDrawPos.X += playerSpace;
                // Team icons are 80 px wide and one unscaled line tall, placed at the start of
                // each team column.
                Rectangle drawPic = new Rectangle((int)leftDrawPos.X, (int)leftDrawPos.Y,
                    80, Game.MenuMan.DirtyEgo.LineSpacing);
                Game.MenuMan.FontSpriteBatch.Draw(Game.GameMan.LastHomeTeamDef.IconTex, drawPic, Color.White);

                leftDrawPos.X += playerSpace;
                drawPic = new Rectangle((int)leftDrawPos.X, (int)leftDrawPos.Y,
                    80, Game.MenuMan.DirtyEgo.LineSpacing);
                Game.MenuMan.FontSpriteBatch.Draw(Game.GameMan.LastAwayTeamDef.IconTex, drawPic, Color.White);

                leftDrawPos.X = 100;
                // Labels start 1.5 scaled lines below the icon row's top, which is 1.2 unscaled
                // lines, just clearing the one-line-tall icons.
                leftDrawPos.Y += Game.MenuMan.DirtyEgo.LineSpacing * scaleSize * 1.5f;
                Vector2 drawPos = leftDrawPos;

                Game.MenuMan.FontSpriteBatch.DrawString(menuFont, "Result:", drawPos, deSelColour, 0, Vector2.Zero, scaleSize, SpriteEffects.None, 0);
                drawPos.Y += menuFont.LineSpacing * scaleSize;
                Game.MenuMan.FontSpriteBatch.DrawString(menuFont, "Goals:", drawPos, deSelColour, 0, Vector2.Zero, scaleSize, SpriteEffects.None, 0);
                drawPos.Y += menuFont.LineSpacing * scaleSize;
                Game.MenuMan.FontSpriteBatch.DrawString(menuFont, "Passes:", drawPos, deSelColour, 0, Vector2.Zero, scaleSize, SpriteEffects.None, 0);
                drawPos.Y += menuFont.LineSpacing * scaleSize;

                Game.MenuMan.FontSpriteBatch.DrawString(menuFont, "Turnovers:", drawPos, deSelColour, 0, Vector2.Zero, scaleSize, SpriteEffects.None, 0);
                drawPos.Y += menuFont.LineSpacing * scaleSize;
                Game.MenuMan.FontSpriteBatch.DrawString(menuFont, "Ground Balls:", drawPos, deSelColour, 0, Vector2.Zero, scaleSize, SpriteEffects.None, 0);
                drawPos.Y += menuFont.LineSpacing * scaleSize;
                Game.MenuMan.FontSpriteBatch.DrawString(menuFont, "Forced T/O:", drawPos, deSelColour, 0, Vector2.Zero, scaleSize, SpriteEffects.None, 0);
                drawPos.Y += menuFont.LineSpacing * scaleSize;
                Game.MenuMan.FontSpriteBatch.DrawString(menuFont, "Faceoffs:", drawPos, deSelColour, 0, Vector2.Zero, scaleSize, SpriteEffects.None, 0);
                drawPos.Y += menuFont.LineSpacing * scaleSize;

                Game.MenuMan.FontSpriteBatch.DrawString(menuFont, "Shots:", drawPos, deSelColour, 0, Vector2.Zero, scaleSize, SpriteEffects.None, 0);
                drawPos.Y += menuFont.LineSpacing * scaleSize;
                Game.MenuMan.FontSpriteBatch.DrawString(menuFont, "Goal %:", drawPos, deSelColour, 0, Vector2.Zero, scaleSize, SpriteEffects.None, 0);
                drawPos.Y += menuFont.LineSpacing * scaleSize;
                Game.MenuMan.FontSpriteBatch.DrawString(menuFont, "Assists:", drawPos, deSelColour, 0, Vector2.Zero, scaleSize, SpriteEffects.None, 0);
                drawPos.Y += menuFont.LineSpacing * scaleSize;
                Game.MenuMan.FontSpriteBatch.DrawString(menuFont, "Saves:", drawPos, deSelColour, 0, Vector2.Zero, scaleSize, SpriteEffects.None, 0);
                drawPos.Y += menuFont.LineSpacing * scaleSize;
                Game.MenuMan.FontSpriteBatch.DrawString(menuFont, "Possesion:", drawPos, deSelColour, 0, Vector2.Zero, scaleSize, SpriteEffects.None, 0);
                drawPos.Y += menuFont.LineSpacing * scaleSize;

                drawPos = leftDrawPos;
                drawPos.X += playerSpace;
                // Home stats go under the first icon and away stats under the second; both come
                // from the team objects rather than the definitions used for the icons.
                this.RenderStatColumn(drawPos, scaleSize, menuFont, deSelColour, Game.GameMan.HomeTeam.TeamStats,false,false,true);

                drawPos.X += playerSpace;
                this.RenderStatColumn(drawPos, scaleSize, menuFont, deSelColour, Game.GameMan.AwayTeam.TeamStats,false,false,true);

            }
            // Prompts are drawn even when no teams are known, still inside the Begin and End pair.
            this.RenderPrompts((int)(ePromptFlags.eBackFlags | ePromptFlags.eSelectFlags | ePromptFlags.eProceedFlags), false, Game.MenuMan.FontSpriteBatch, 0);

            Game.MenuMan.FontSpriteBatch.End();
        }

        #endregion
        #endregion
    }
}
