/*
 * Draws the post-game menu screens and the equipment boxes, and decides whether an equipment item
 * may be bought. The two public render methods share one pattern: DefaultRender, then Begin on
 * FontSpriteBatch, then the screen's content, then RenderPrompts, then End.
 * RenderPostGamePlayerStats lays out a fixed grid of three player rows under each team crest.
 * RenderPostGameStats builds a table with one label column and one column per controller on a
 * team. The equipment box helpers never call Begin, so they must run while a caller holds
 * FontSpriteBatch open. CanIBuy compares costs and owned flags across one equipment list.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using JelloPhysics;
using SkinnedModel;

namespace Lacrosse
{
    public partial class MenuScreen
    {
        // -------------------------------------------------------------------------
        // -------------------------------------------------------------------------

        public void RenderPostGamePlayerStats(bool unused)
        {
            // The background comes from DefaultRender before the batch opens. Every Draw and
            // DrawString call from here to the End call needs this Begin first, because
            // SpriteBatch rejects drawing outside a Begin/End pair.
            DefaultRender(false);
            Game.MenuMan.FontSpriteBatch.Begin();

            // Each team gets three fixed rows: top scorer, next top scorer, then the first entry
            // of mPlayers. A null player leaves its row empty, but RightColumnBase.Y still moves
            // down 165 afterwards, so the other rows keep their places.
            Player p = Game.GameMan.HomeTeam.GetTopScorer();

            Vector2 Cursor = new Vector2(0,0);
            // RightColumnBase is the left edge of the text. Headshots go to its left. The home
            // rows start at Y 270, 435 and 600.
            Vector2 RightColumnBase = new Vector2(250, 270);
            // DrawString scales the glyphs by TextScale, so each line step below multiplies
            // LineSpacing by the same factor to keep the lines from overlapping.
            float TextScale = 0.65f;
            float IconScale = 1.8f;
            Rectangle IconTarget=new Rectangle();

            Rectangle Icon = new Rectangle();
            Icon.Height = 64;
            // The width keeps the crest's aspect at a height of 64 using integer math. For
            // example, a 128x96 texture gives 64*128/96 = 8192/96 = 85 after truncation.
            Icon.Width = Icon.Height * Game.GameMan.LastHomeTeamDef.IconTex.Width / Game.GameMan.LastHomeTeamDef.IconTex.Height;
            Icon.X = (int)RightColumnBase.X;
            Icon.Y = 200;
            Game.MenuMan.FontSpriteBatch.Draw(Game.GameMan.LastHomeTeamDef.IconTex, Icon, Color.White);
            // The away crest reuses the same rectangle. Only X moves to 800, so its size comes
            // from the home crest's aspect.
            Icon.X = 800;
            Game.MenuMan.FontSpriteBatch.Draw(Game.GameMan.LastAwayTeamDef.IconTex, Icon, Color.White);

            if (p != null)
            {
                Texture2D tex;

                Cursor = RightColumnBase;

                // TestHeadShot is the fallback picture for a player whose Info.HeadShot is null.
                tex = Game.MenuMan.TestHeadShot;
                if (p.Info.HeadShot!=null)		
                    tex = p.Info.HeadShot;

                // IconScale/2 gives 0.9 of the texture size, so a 128x128 headshot becomes 115x115
                // (115.2 truncated). X is the cursor minus the width minus 8, which ends the
                // picture 8 pixels left of the text.
                IconTarget.Width = (int)(IconScale * tex.Width / 2);
                IconTarget.X = (int)(Cursor.X - IconTarget.Width - 8);
                IconTarget.Y = (int)(Cursor.Y);
                IconTarget.Height = (int)(IconScale * tex.Height / 2 );
                Game.MenuMan.FontSpriteBatch.Draw(tex, IconTarget, Color.White);

                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, p.Info.mFirstName + " " + p.Info.mName, Cursor, Color.White,
                    0, Vector2.Zero, TextScale, SpriteEffects.None, 0);
                // The name, goals and assists lines each sit one scaled line below the previous
                // one, starting at the row's top.
                Cursor.Y += Game.MenuMan.MenuText.LineSpacing * TextScale;
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Goals: " + p.Stats.NumGoals.ToString(), Cursor, Color.White,
                    0, Vector2.Zero, TextScale, SpriteEffects.None, 0);

                Cursor.Y += Game.MenuMan.MenuText.LineSpacing * TextScale;
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Assists: " + p.Stats.NumAssists.ToString(), Cursor, Color.White,
                    0, Vector2.Zero, TextScale, SpriteEffects.None, 0);
            }

            RightColumnBase.Y += 165;
            p = Game.GameMan.HomeTeam.GetNextTopScorer();
            if (p != null)
            {
                Texture2D tex;

                Cursor = RightColumnBase;

                tex = Game.MenuMan.TestHeadShot;
                if (p.Info.HeadShot != null)
                    tex = p.Info.HeadShot;

                IconTarget.Width = (int)(IconScale * tex.Width / 2);
                IconTarget.X = (int)(Cursor.X - IconTarget.Width - 8);
                IconTarget.Y = (int)(Cursor.Y);
                IconTarget.Height = (int)(IconScale * tex.Height / 2);
                Game.MenuMan.FontSpriteBatch.Draw(tex, IconTarget, Color.White);


                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, p.Info.mFirstName + " " + p.Info.mName, Cursor, Color.White,
                    0, Vector2.Zero, TextScale, SpriteEffects.None, 0);
                Cursor.Y += Game.MenuMan.MenuText.LineSpacing * TextScale;
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Goals: " + p.Stats.NumGoals.ToString(), Cursor, Color.White,
                    0, Vector2.Zero, TextScale, SpriteEffects.None, 0);

                Cursor.Y += Game.MenuMan.MenuText.LineSpacing * TextScale;
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Assists: " + p.Stats.NumAssists.ToString(), Cursor, Color.White,
                    0, Vector2.Zero, TextScale, SpriteEffects.None, 0);
            }

            RightColumnBase.Y += 165;
            // The third row shows saves instead of goals and assists.
            p = Game.GameMan.HomeTeam.mPlayers[0];
            if (p != null)
            {
                Texture2D tex;

                Cursor = RightColumnBase;

                tex = Game.MenuMan.TestHeadShot;
                if (p.Info.HeadShot != null)
                    tex = p.Info.HeadShot;

                IconTarget.Width = (int)(IconScale * tex.Width / 2);
                IconTarget.X = (int)(Cursor.X - IconTarget.Width - 8);
                IconTarget.Y = (int)(Cursor.Y);
                IconTarget.Height = (int)(IconScale * tex.Height / 2);
                Game.MenuMan.FontSpriteBatch.Draw(tex, IconTarget, Color.White);

                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, p.Info.mFirstName + " " + p.Info.mName, Cursor, Color.White,
                    0, Vector2.Zero, TextScale, SpriteEffects.None, 0);
                Cursor.Y += Game.MenuMan.MenuText.LineSpacing * TextScale;
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Saves: " + p.Stats.NumSaves.ToString(), Cursor, Color.White,
                    0, Vector2.Zero, TextScale, SpriteEffects.None, 0);

                Cursor.Y += Game.MenuMan.MenuText.LineSpacing * TextScale;
                // G.A. is taken from the opposing team's TeamScore, not from this player's stats.
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "G.A.: " + Game.GameMan.AwayTeam.TeamScore.ToString(), Cursor, Color.White,
                    0, Vector2.Zero, TextScale, SpriteEffects.None, 0);

            }

            // -----------------------
            // -----------------------

            // away team

            RightColumnBase.X = 800;
            // The away column starts at Y 260, so its rows fall at 260, 425 and 590. X 800 lines
            // the text up with the away crest.
            RightColumnBase.Y = 260;

            p = Game.GameMan.AwayTeam.GetTopScorer();
            if (p != null)
            {
                Texture2D tex;

                Cursor = RightColumnBase;

                tex = Game.MenuMan.TestHeadShot;
                if (p.Info.HeadShot != null)
                    tex = p.Info.HeadShot;

                IconTarget.Width = (int)(IconScale * tex.Width / 2);
                IconTarget.X = (int)(Cursor.X - IconTarget.Width - 8);
                IconTarget.Y = (int)(Cursor.Y);
                IconTarget.Height = (int)(IconScale * tex.Height / 2);
                Game.MenuMan.FontSpriteBatch.Draw(tex, IconTarget, Color.White);

                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, p.Info.mFirstName + " " + p.Info.mName, Cursor, Color.White,
                    0, Vector2.Zero, TextScale, SpriteEffects.None, 0);
                Cursor.Y += Game.MenuMan.MenuText.LineSpacing * TextScale;
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Goals: " + p.Stats.NumGoals.ToString(), Cursor, Color.White,
                    0, Vector2.Zero, TextScale, SpriteEffects.None, 0);

                Cursor.Y += Game.MenuMan.MenuText.LineSpacing * TextScale;
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Assists: " + p.Stats.NumAssists.ToString(), Cursor, Color.White,
                    0, Vector2.Zero, TextScale, SpriteEffects.None, 0);
            }

            RightColumnBase.Y += 165;
            p = Game.GameMan.AwayTeam.GetNextTopScorer();
            if (p != null)
            {
                Texture2D tex;

                Cursor = RightColumnBase;

                tex = Game.MenuMan.TestHeadShot;
                if (p.Info.HeadShot != null)
                    tex = p.Info.HeadShot;

                IconTarget.Width = (int)(IconScale * tex.Width / 2);
                IconTarget.X = (int)(Cursor.X - IconTarget.Width - 8);
                IconTarget.Y = (int)(Cursor.Y);
                IconTarget.Height = (int)(IconScale * tex.Height / 2);
                Game.MenuMan.FontSpriteBatch.Draw(tex, IconTarget, Color.White);

                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, p.Info.mFirstName + " " + p.Info.mName, Cursor, Color.White,
                    0, Vector2.Zero, TextScale, SpriteEffects.None, 0);
                Cursor.Y += Game.MenuMan.MenuText.LineSpacing * TextScale;
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Goals: " + p.Stats.NumGoals.ToString(), Cursor, Color.White,
                    0, Vector2.Zero, TextScale, SpriteEffects.None, 0);

                Cursor.Y += Game.MenuMan.MenuText.LineSpacing * TextScale;
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Assists: " + p.Stats.NumAssists.ToString(), Cursor, Color.White,
                    0, Vector2.Zero, TextScale, SpriteEffects.None, 0);
            }

            RightColumnBase.Y += 165;
            p = Game.GameMan.AwayTeam.mPlayers[0];
            if (p != null)
            {
                Texture2D tex;

                Cursor = RightColumnBase;

                tex = Game.MenuMan.TestHeadShot;
                if (p.Info.HeadShot != null)
                    tex = p.Info.HeadShot;

                IconTarget.Width = (int)(IconScale * tex.Width / 2);
                IconTarget.X = (int)(Cursor.X - IconTarget.Width - 8);
                IconTarget.Y = (int)(Cursor.Y);
                IconTarget.Height = (int)(IconScale * tex.Height / 2);
                Game.MenuMan.FontSpriteBatch.Draw(tex, IconTarget, Color.White);

                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, p.Info.mFirstName + " " + p.Info.mName, Cursor, Color.White,
                    0, Vector2.Zero, TextScale, SpriteEffects.None, 0);
                Cursor.Y += Game.MenuMan.MenuText.LineSpacing * TextScale;
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Saves: " + p.Stats.NumSaves.ToString(), Cursor, Color.White,
                    0, Vector2.Zero, TextScale, SpriteEffects.None, 0);

                Cursor.Y += Game.MenuMan.MenuText.LineSpacing * TextScale;
                // This mirrors the home row: the away player's G.A. is the home team's TeamScore.
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "G.A.: " + Game.GameMan.HomeTeam.TeamScore.ToString(), Cursor, Color.White,
                    0, Vector2.Zero, TextScale, SpriteEffects.None, 0);
            }

            // -------------------
            // -------------------

            RenderPrompts((int)(ePromptFlags.eProceedFlags | ePromptFlags.eRenderBackGround), false, Game.MenuMan.FontSpriteBatch, 0);

            Game.MenuMan.FontSpriteBatch.End();
        }

        // ------------------------

        public void RenderPostGameStats(bool unused)
        {
            // Draws a table with the stat labels on the left and one value column per controller
            // that has a team.
            DefaultRender(false);
            Game.MenuMan.FontSpriteBatch.Begin();

            // Create a temp controller column so we don't get the Spec columns appearing
            int numCont = 1;

            // ControllerColumn is filled from index 1 because column 0 holds the labels.
            // Controllers with Team == -1 are skipped. Slots past the last written index keep
            // whatever they held, but the loops below read only indices 1 to numCont-1.
            foreach (GameManager.ControllerInfo cont in Game.GameMan.Controllers)
            {
                if (cont.Team != -1)
                {
                    ControllerColumn[numCont++] = cont;
                }
            }

            // numCont counts the label column plus the controller columns. For example, a render
            // width of 1280 with two team controllers gives numCont 3 and (1280-200)/3 = 360
            // pixels per column.
            float columnWidth = (GetRenderWidth() - 200.0f) / (numCont); // take 200 so we get a margin

            // -------

            Vector2 Cursor = new Vector2(100, GetRenderHeight() * 0.2f);

            // DeSelColour is used for labels and values, and HeadColour for the title and player
            // tags.
            Color Colour = Game.MenuMan.DeSelColour;
            Color TColour = Game.MenuMan.HeadColour;
            float TextSize = 0.85f;

            // The text size is 0.85 when numCont is 4. It is 0.80 when numCont is 3, 0.90 when it
            // is 5, and 0.70 when no controller has a team.
            TextSize += (numCont - 4) * 0.05f;

            // The title sits in the label column at X 100, a fifth of the way down the screen.
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo,Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo,"GameStat"), Cursor, TColour,
                0, Vector2.Zero, TextSize, SpriteEffects.None, 0);

            for (int cont = 1; cont < numCont; cont++)
            {
                // The first controller column starts at 100 + columnWidth, and each later one is
                // one more column width to the right.
                Cursor.X += columnWidth;

                Texture2D Tex = ControllerColumn[cont].GamerPicTex;
                Rectangle PicTarget;
                Vector2 TCursor;

                TCursor = Cursor;

                // A gamer picture is drawn as a square one scaled line tall. The tag is then moved
                // right by the picture width plus 6 so it does not overlap.
                if (Tex != null)
                {
                    PicTarget = new Rectangle((int)Cursor.X, (int)Cursor.Y,
                        (int)(Game.MenuMan.DirtyEgo.LineSpacing * TextSize), (int)(Game.MenuMan.DirtyEgo.LineSpacing * TextSize));
                    Game.MenuMan.FontSpriteBatch.Draw(Tex, PicTarget, Color.White);

                    TCursor.X += PicTarget.Width + 6;
                }
                
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo,Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, ControllerColumn[cont].PlayerTag), TCursor, TColour,
                    0, Vector2.Zero, TextSize, SpriteEffects.None, 0);
            }

            // The cursor returns to the label column and moves down one title line to the first
            // stat row.
            Cursor.X = 100;
            Cursor.Y += Game.MenuMan.DirtyEgo.LineSpacing * TextSize;

            // SaveCursor holds the top of the stat rows, so the value columns can start at the
            // same height as the labels.
            Vector2 SaveCursor = Cursor;

            SpriteFont Font2 = Game.MenuMan.DirtyEgo;

            // There are thirteen labels, each one scaled line below the last, drawn with the same
            // font and size that are passed to RenderStatColumn.
            Game.MenuMan.FontSpriteBatch.DrawString(Font2, "Result:", Cursor, Colour,0, Vector2.Zero, TextSize, SpriteEffects.None, 0);
            Cursor.Y += Font2.LineSpacing * TextSize;
            Game.MenuMan.FontSpriteBatch.DrawString(Font2, "Goals:", Cursor, Colour, 0, Vector2.Zero, TextSize, SpriteEffects.None, 0);
            Cursor.Y += Font2.LineSpacing * TextSize;
            Game.MenuMan.FontSpriteBatch.DrawString(Font2, "Passes:", Cursor, Colour, 0, Vector2.Zero, TextSize, SpriteEffects.None, 0);
            Cursor.Y += Font2.LineSpacing * TextSize;
            Game.MenuMan.FontSpriteBatch.DrawString(Font2, "Turnovers:", Cursor, Colour, 0, Vector2.Zero, TextSize, SpriteEffects.None, 0);
            Cursor.Y += Font2.LineSpacing * TextSize;
            Game.MenuMan.FontSpriteBatch.DrawString(Font2, "Ground Balls:", Cursor, Colour, 0, Vector2.Zero, TextSize, SpriteEffects.None, 0);
            Cursor.Y += Font2.LineSpacing * TextSize;
            Game.MenuMan.FontSpriteBatch.DrawString(Font2, "Forced T/O:", Cursor, Colour, 0, Vector2.Zero, TextSize, SpriteEffects.None, 0);
            Cursor.Y += Font2.LineSpacing * TextSize;
            Game.MenuMan.FontSpriteBatch.DrawString(Font2, "Faceoffs:", Cursor, Colour, 0, Vector2.Zero, TextSize, SpriteEffects.None, 0);
            Cursor.Y += Font2.LineSpacing * TextSize;
            Game.MenuMan.FontSpriteBatch.DrawString(Font2, "Shots:", Cursor, Colour, 0, Vector2.Zero, TextSize, SpriteEffects.None, 0);
            Cursor.Y += Font2.LineSpacing * TextSize;
            Game.MenuMan.FontSpriteBatch.DrawString(Font2, "Goal %:", Cursor, Colour, 0, Vector2.Zero, TextSize, SpriteEffects.None, 0);
            Cursor.Y += Font2.LineSpacing * TextSize;
            Game.MenuMan.FontSpriteBatch.DrawString(Font2, "Assists:", Cursor, Colour, 0, Vector2.Zero, TextSize, SpriteEffects.None, 0);
            Cursor.Y += Font2.LineSpacing * TextSize;
            Game.MenuMan.FontSpriteBatch.DrawString(Font2, "Saves:", Cursor, Colour, 0, Vector2.Zero, TextSize, SpriteEffects.None, 0);
            Cursor.Y += Font2.LineSpacing * TextSize;
            Game.MenuMan.FontSpriteBatch.DrawString(Font2, "Possesion:", Cursor, Colour, 0, Vector2.Zero, TextSize, SpriteEffects.None, 0);
            Cursor.Y += Font2.LineSpacing * TextSize;
            Game.MenuMan.FontSpriteBatch.DrawString(Font2, "Earnings:", Cursor, Colour, 0, Vector2.Zero, TextSize, SpriteEffects.None, 0);
            Cursor.Y += Font2.LineSpacing * TextSize;
            
            // Going back to SaveCursor puts each value column's first entry level with the
            // "Result:" label.
            Cursor = SaveCursor;
            
            for (int cont = 1; cont < numCont; cont++)
            {
                Cursor.X += columnWidth;

                // Each column draws that controller's ContStats, starting one columnWidth further
                // right than the column before.
                RenderStatColumn(Cursor, TextSize, Font2, Colour, ControllerColumn[cont].ContStats, false, true,  true);
            }

            // -------------------
            // -------------------

            RenderPrompts((int)(ePromptFlags.eProceedFlags | ePromptFlags.eRenderBackGround | ePromptFlags.eBackFlags), false, Game.MenuMan.FontSpriteBatch, 0);
            Game.MenuMan.FontSpriteBatch.End();
        }

        // ------------------------

        private void RenderEquipmentBox(Equipment.EquipmentInfo E, Rectangle Target, bool PreGame, float Alpha, bool Owned, bool Selected)
        {
            // Each star is 20x20 pixels. The loop at the end moves it 24 pixels right per star.
            Rectangle Star = new Rectangle();
            Star.Width = Star.Height = 20;

            Vector2 Cursor = new Vector2();

            // The text block starts 8 pixels right of Target and 6 pixels above its top.
            Cursor.X = Target.X + Target.Width + 8;
            Cursor.Y = Target.Y - 6;

            // A selected box draws its title in DarkDeSelColour and its stars in black. The title
            // colour does not use Alpha, unlike the price, the icon and the stars.
            if (Selected)
            {
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, E.Title, Cursor, Game.MenuMan.DarkDeSelColour,
                0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
            }
            else
            {
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, E.Title, Cursor, Game.MenuMan.DeSelColour,
                0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
            }

                // The next line starts 0.75 of a line down less 6 pixels, which is tighter than
                // the 0.8 scale of the title.
                Cursor.Y += Game.MenuMan.MenuText.LineSpacing * 0.75f - 6;
            // Outside the pregame case, a grey line at 0.6 scale shows either the cost with a
            // dollar sign or "Owned", and the stars go one 0.6-scaled line below it.
            if (!PreGame)
            {
                if (!Owned)
                {
                    Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "$" + E.Cost.ToString(), Cursor, new Color(0.66f, 0.66f, 0.66f, Alpha),
                        0, Vector2.Zero, 0.6f, SpriteEffects.None, 0);
                }
                else
                {
                    Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Owned", Cursor, new Color(0.66f, 0.66f, 0.66f, Alpha),
                        0, Vector2.Zero, 0.6f, SpriteEffects.None, 0);
                }

                Cursor.Y += Game.MenuMan.MenuText.LineSpacing * 0.6f;
            }
            else
            {
                // In the pregame case there is no price line, so the stars sit just 4 pixels below
                // the title step.
                Cursor.Y += 4;
            }

            // The stars start at the cursor left after the text lines, which puts them under the
            // title and price, right of Target.
            Star.X = (int)Cursor.X;
            Star.Y = (int)Cursor.Y;

            // Draw Icon
            if (E.Icon != null)
            {
                // The icon is fit inside Target with its aspect kept, then centred along the axis
                // it does not fill.
                float TargetAspect = (float)Target.Width / (float)Target.Height;
                float IconAspect = (float)E.Icon.Width / (float)E.Icon.Height;

                // If the icon is relatively taller than the target, it fills the height and is
                // centred across. For example, a 64x64 icon in a 100x50 target (aspects 1 < 2)
                // scales by 50/64 = 0.78125 to 50x50 and sits at X + 25.
                if (IconAspect < TargetAspect)
                {
                    Rectangle TargetIcon = new Rectangle();
                    TargetIcon.Height = Target.Height;
                    float Scalefactor = (float)TargetIcon.Height / (float)E.Icon.Height;
                    TargetIcon.Width = (int)(E.Icon.Width * Scalefactor);
                    TargetIcon.Y = Target.Y;
                    TargetIcon.X = Target.X + (Target.Width - TargetIcon.Width) / 2;

                    Game.MenuMan.FontSpriteBatch.Draw(E.Icon, TargetIcon, new Color(1.0f, 1.0f, 1.0f,Alpha));
                }
                else
                {
                    // A relatively wider icon fills the width instead. For example, a 200x50 icon
                    // (aspect 4) in the same 100x50 target scales by 0.5 to 100x25 and sits at Y +
                    // (50-25)/2 = Y + 12.
                    Rectangle TargetIcon = new Rectangle();
                    TargetIcon.Width = Target.Width;
                    float Scalefactor = (float)TargetIcon.Width / (float)E.Icon.Width;
                    TargetIcon.Height = (int)(E.Icon.Height * Scalefactor);
                    TargetIcon.X = Target.X;
                    TargetIcon.Y = Target.Y + (Target.Height - TargetIcon.Height) / 2;
                    Game.MenuMan.FontSpriteBatch.Draw(E.Icon, TargetIcon, new Color(1.0f, 1.0f, 1.0f, Alpha));
                }

            }

            // E.Stars stars are drawn left to right. A count of zero or less draws none.
            for (int Stars = 0; Stars < E.Stars; Stars++)
            {
                if (Selected)
                {
                    Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mFilledStarTex, Star, new Color(0.0f, 0.0f, 0.0f, Alpha));
                }
                else
                {
                    Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mFilledStarTex, Star, new Color(1.0f, 1.0f, 1.0f, Alpha));
                }

                Star.X += Star.Width + 4;
            }
        }

        // -------------------------------------------------------------------

        private void RenderSmallEquipmentBox(Equipment.EquipmentInfo E, Rectangle Target, bool PreGame, float Alpha, bool Owned)
        {
            Rectangle Star = new Rectangle();
            Star.Width = Star.Height = 20;

            Vector2 Cursor = new Vector2();

            // The title is drawn at half scale just under the bottom edge of Target, starting at
            // its left edge.
            Cursor.X = Target.X;
            Cursor.Y = Target.Y + Target.Height; // descender room

            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, E.Title, Cursor, Game.MenuMan.DeSelColour,
                0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);

            Cursor.Y += Game.MenuMan.MenuText.LineSpacing * 0.75f - 6;

            Star.X = Target.X + Target.Width - (Star.Width + 4) * E.Stars;
            Star.Y = Target.Y + Target.Height - Star.Height;

            // Draw Icon
            if (E.Icon != null)
            {
                // The icon is fit with its aspect kept and centred, the same way as in
                // RenderEquipmentBox.
                float TargetAspect = (float)Target.Width / (float)Target.Height;
                float IconAspect = (float)E.Icon.Width / (float)E.Icon.Height;

                if (IconAspect < TargetAspect)
                {
                    Rectangle TargetIcon = new Rectangle();
                    TargetIcon.Height = Target.Height;
                    float Scalefactor = (float)TargetIcon.Height / (float)E.Icon.Height;
                    TargetIcon.Width = (int)(E.Icon.Width * Scalefactor);
                    TargetIcon.Y = Target.Y;
                    TargetIcon.X = Target.X + (Target.Width - TargetIcon.Width) / 2;

                    Game.MenuMan.FontSpriteBatch.Draw(E.Icon, TargetIcon, new Color(1.0f, 1.0f, 1.0f, Alpha));
                }
                else
                {
                    Rectangle TargetIcon = new Rectangle();
                    TargetIcon.Width = Target.Width;
                    float Scalefactor = (float)TargetIcon.Width / (float)E.Icon.Width;
                    TargetIcon.Height = (int)(E.Icon.Height * Scalefactor);
                    TargetIcon.X = Target.X;
                    TargetIcon.Y = Target.Y + (Target.Height - TargetIcon.Height) / 2;
                    Game.MenuMan.FontSpriteBatch.Draw(E.Icon, TargetIcon, new Color(1.0f, 1.0f, 1.0f, Alpha));
                }
            }
        }

        // -------------------------------------------------------------------
        // -------------------------------------------------------------------

        public Boolean CanIBuy(int EquipmentIndex, Equipment.EquipmentType Type, GameManager.ControllerInfo Controller)
        {
            // if there is a more expensive upgrade that is not 
            // that item, and not owned, then they can't own an item

            int Max = Game.GameMan.mEquipment.NumUpgrades(Type);
            // The loop count comes from NumUpgrades(Type), while the items are read through the
            // menu's current EquipTypeSel. EquipItem is the item being asked about, looked up by
            // its overall index.
            Equipment.EquipmentInfo EquipItem = Game.GameMan.mEquipment.GetEquip(EquipmentIndex);

            for (int es = 0; es < Max; es++)
            {
                Equipment.EquipmentInfo E = Game.GameMan.mEquipment.GetEquip(es, Game.MenuMan.EquipTypeSel);

                int EIndex = Game.GameMan.mEquipment.EquipmentIndex(E);

                // Buying is refused if any other unowned item in the list costs no more than the
                // requested one. With costs 100, 200 and 300 and none owned, asking for 200 fails
                // because of the 100 item, while asking for 100 passes. Two unowned items of equal
                // cost each block the other.
                if (Controller.LifeStats.EquipmentOwned[EIndex] == false)
                    if (EIndex != EquipmentIndex && E.Cost <= EquipItem.Cost)
                        return false;
            }

            // This is reached only when every cheaper-or-equal item other than the requested one
            // is already owned, or when the list is empty.
            return true;
        }

    }
}
