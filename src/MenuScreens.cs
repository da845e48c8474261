/*
 * Draws and updates several menu screens of a partial MenuScreen class: a scrolling credits roll,
 * the value column of the options menu, a pre-game equipment update, and a controller-layout
 * screen with update, render and in-game render variants. They share state held on Game.MenuMan
 * (font batch, font, colours, credit scroll position, current controller texture) and read
 * Game.GameSettings. Each public render method calls DefaultRender first and then does its own
 * drawing inside one FontSpriteBatch Begin/End pair. The two update methods call DefaultUpdate
 * and, in network games, GameNet.UpdateNetworkGame. UpdateControllerScreen picks the layout
 * texture that both controller render methods later draw and choose their prompts from.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Lacrosse
{
    public partial class MenuScreen
    {
        /// <summary>
        /// Draws the credits as one column whose top starts at the bottom of the screen and rises
        /// over time. Every line after the first is placed by adding to DrawPos.Y, so inserting,
        /// removing or rescaling a line shifts everything below it. The parameter is not read.
        /// </summary>
        public void CreditMenuRender(System.Boolean ignored)
        {
            // Runs the common menu rendering before the font batch is opened below.
            DefaultRender(true);

            // Every credit string and image below is queued into this single batch, which is
            // closed at the end of the method.
            Game.MenuMan.FontSpriteBatch.Begin();

            //Scroll with elapsed time
            Game.MenuMan.CreditScreenScrollPos += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
            // The scroll position builds up in seconds of game time, and CreditScreenScrollLength
            // is compared in those same units. Once it is passed, the roll restarts from the
            // bottom. The position lives on MenuMan and advances only while this method is called,
            // so it keeps its value between visits to the screen.
            if (Game.MenuMan.CreditScreenScrollPos > Game.MenuMan.CreditScreenScrollLength)
                Game.MenuMan.CreditScreenScrollPos = 0;

            //Store the count of empty lines to add
            float EmptyLines = 3.0f;
            // Scale applied to the body text. Each scaled line advances Y by LineSpacing times
            // this value. With a line spacing of 40, for example, that is 30 pixels, matching the
            // smaller text height.
            float ScaleDow = 0.75f;
            // Gap after a section heading, in lines. EmptyLines (3) is the gap after a whole
            // section: 120 pixels at a line spacing of 40.
            float EmptyLines2 = 1.5f;

            //Create the starting position of the first 'credit' line
            Vector2 DrawPos = new Vector2(100, GetRenderHeight() - (Game.MenuMan.CreditScreenScrollPos * Game.MenuMan.CreditScreenScrollSpeed));
 
            #region Logo
            //Logo Sub Screen line
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Presented by...", DrawPos, Game.MenuMan.HeadColour);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * EmptyLines2;

            // One rectangle is reused for both images. Its X and Y are the current pen position
            // cut down to integers.
            Rectangle DrawArea = new Rectangle();
            DrawArea.X = (int)DrawPos.X;
            DrawArea.Y = (int)DrawPos.Y;
            // The logo is drawn at its own pixel size, with no scaling.
            DrawArea.Width = Game.PitchRend.SmlPitchLogo.Width;
            DrawArea.Height = Game.PitchRend.SmlPitchLogo.Height;

            Game.MenuMan.FontSpriteBatch.Draw(Game.PitchRend.SmlPitchLogo, DrawArea, Color.White);
            // After an image, the pen moves down by half a line plus the image height, so the next
            // text starts just below the image.
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * 0.5f;
            DrawPos.Y += DrawArea.Height;

            // Body lines use the full DrawString overload so that ScaleDow can shrink them. The
            // origin is zero, rotation 0 and layer depth 0.
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Martin Hale - Founder - Northbrook Interactive", DrawPos, Game.MenuMan.DeSelColour, 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * ScaleDow;

            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Thanks to my family and friends for all the support.", DrawPos, Game.MenuMan.DeSelColour, 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * ScaleDow;

            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "In loving memory of Thomas Hale and Edward Lyle.", DrawPos, Game.MenuMan.DeSelColour, 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * ScaleDow;

            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "http://www.collegelacrosse2010.example", DrawPos, Game.MenuMan.DeSelColour, 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * EmptyLines;

            
            #endregion

            #region Mivovia

            //Ad Sub Screen line
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Developed by...", DrawPos, Game.MenuMan.HeadColour);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing *  EmptyLines2;

            // The rectangle left over from the logo is repositioned at the new pen position.
            DrawArea.X = (int)DrawPos.X;
            DrawArea.Y = (int)DrawPos.Y;
            // The first ad frame is drawn at twice its texture size. Both the rectangle and the Y
            // advance below use the doubled height.
            DrawArea.Width = Game.PitchRend.mAdFrames[0].Width * 2;
            DrawArea.Height = Game.PitchRend.mAdFrames[0].Height * 2;

            Game.MenuMan.FontSpriteBatch.Draw(Game.PitchRend.mAdFrames[0], DrawArea, Color.White);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * 0.5f;
            DrawPos.Y += DrawArea.Height;

            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Simon \"Spark\" Whitby", DrawPos, Game.MenuMan.DeSelColour, 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            // This line gets one and a half scaled lines of gap, wider than the single scaled gap
            // used elsewhere in this block.
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * ScaleDow * 1.5f;

            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "This game powered by the Fitba Game Engine", DrawPos, Game.MenuMan.DeSelColour, 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * ScaleDow;

            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "under license from Redfield Interactive", DrawPos, Game.MenuMan.DeSelColour, 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * ScaleDow * 1.5f;

            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "http://www.redfield.example", DrawPos, Game.MenuMan.DeSelColour, 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * EmptyLines;

            #endregion

            #region Thanks

            //Thanks
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "With Thanks To...", DrawPos, Game.MenuMan.HeadColour);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * EmptyLines2;

            // Every thanks entry is one scaled line followed by a gap of 1.5 scaled lines: 45
            // pixels at a line spacing of 40.
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Alan Brooks: Additional Artwork", DrawPos, Game.MenuMan.DeSelColour , 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * 1.5f * ScaleDow;

            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Kevin Marsh: Animator", DrawPos, Game.MenuMan.DeSelColour, 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * 1.5f * ScaleDow;

            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Laura Finch: Music Consultant", DrawPos, Game.MenuMan.DeSelColour, 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * 1.5f * ScaleDow;

            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Omar Reyes: Artist", DrawPos, Game.MenuMan.DeSelColour, 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * 1.5f * ScaleDow;
            
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Sam Porter: Animation", DrawPos, Game.MenuMan.DeSelColour, 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * 1.5f * ScaleDow;

            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Neil Carter: Announcer", DrawPos, Game.MenuMan.DeSelColour, 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * 1.5f * ScaleDow;

            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Ian Fletcher: Animation Consultant, Modeler, Texture Artist", DrawPos, Game.MenuMan.DeSelColour, 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * 1.5f * ScaleDow;

            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Rosa Quinn: Animator", DrawPos, Game.MenuMan.DeSelColour , 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * 1.5f * ScaleDow;

            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Greg Talbot: Artist", DrawPos, Game.MenuMan.DeSelColour , 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * 1.5f * ScaleDow;

            #endregion

            #region Music

            // This gap is added on top of the 1.5 scaled lines already added after the last thanks
            // entry, making three scaled lines between the sections.
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * 1.5f * ScaleDow;

            //Music Sub Screen line
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Music Tracks", DrawPos, Game.MenuMan.DeSelColour , 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * 1.5f * ScaleDow;


            // Each track takes three lines (title, artist, web address) spaced one scaled line
            // apart, with 1.5 scaled lines after the group.
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Clue", DrawPos, Game.MenuMan.DeSelColour, 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * 1.0f * ScaleDow;
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "The Marigolds", DrawPos, Game.MenuMan.DeSelColour, 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * 1.0f * ScaleDow;
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "themarigolds.example", DrawPos, Game.MenuMan.DeSelColour, 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * 1.5f * ScaleDow;

            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Lonesome Whistle", DrawPos, Game.MenuMan.DeSelColour, 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * 1.0f * ScaleDow;
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Stone Creek Drifters '27'", DrawPos, Game.MenuMan.DeSelColour, 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * 1.0f * ScaleDow;
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "www.stonecreekdrifters.example", DrawPos, Game.MenuMan.DeSelColour, 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * 1.5f * ScaleDow;


            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Hot Wired, Killers & Saviours", DrawPos, Game.MenuMan.DeSelColour, 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * 1.0f * ScaleDow;
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Paper Lanterns", DrawPos, Game.MenuMan.DeSelColour, 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * 1.0f * ScaleDow;
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "paperlanterns.example", DrawPos, Game.MenuMan.DeSelColour, 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * 1.5f * ScaleDow;
            
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Come To My Party", DrawPos, Game.MenuMan.DeSelColour, 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * 1.0f * ScaleDow;
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Low Tide Crew", DrawPos, Game.MenuMan.DeSelColour, 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * 1.0f * ScaleDow;
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Available on iTunes", DrawPos, Game.MenuMan.DeSelColour, 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * 1.5f * ScaleDow;

            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "We Runnin'", DrawPos, Game.MenuMan.DeSelColour, 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * 1.0f * ScaleDow;
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Leo Harmon", DrawPos, Game.MenuMan.DeSelColour, 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * 1.0f * ScaleDow;
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "leoharmon.example", DrawPos, Game.MenuMan.DeSelColour, 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * 1.5f * ScaleDow;

            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Bodies", DrawPos, Game.MenuMan.DeSelColour, 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * 1.0f * ScaleDow;
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Streetlights", DrawPos, Game.MenuMan.DeSelColour, 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * 1.0f * ScaleDow;
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "www.streetlights.example", DrawPos, Game.MenuMan.DeSelColour, 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * 1.5f * ScaleDow;

            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Rehab", DrawPos, Game.MenuMan.DeSelColour, 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * 1.0f * ScaleDow;
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Harbor Belle", DrawPos, Game.MenuMan.DeSelColour, 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * 1.0f * ScaleDow;
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "harborbelle.example", DrawPos, Game.MenuMan.DeSelColour, 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * 1.5f * ScaleDow;

            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Get Away, Lust Over Attraction, Torn", DrawPos, Game.MenuMan.DeSelColour, 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * 1.0f * ScaleDow;
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Black Orchid", DrawPos, Game.MenuMan.DeSelColour, 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * 1.0f * ScaleDow;
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "blackorchid.example", DrawPos, Game.MenuMan.DeSelColour, 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * 1.5f * ScaleDow;

            #endregion

            // Together with the gap added after the last track, this leaves three scaled lines
            // before the closing line.
            DrawPos.Y += Game.MenuMan.MenuText.LineSpacing * 1.5f * ScaleDow;

            // Nothing is added to Y after this final line, so it is the lowest thing drawn on the
            // roll.
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "© Northbrook Interactive 2010", DrawPos, Game.MenuMan.DeSelColour, 0.0f, Vector2.Zero, ScaleDow, SpriteEffects.None, 0.0f);
            
            // Ends the batch and submits everything queued since Begin. It must stay after the
            // last draw call.
            Game.MenuMan.FontSpriteBatch.End();
        }

        /// <summary>
        /// Draws "On" or "Off" for a boolean setting, in HeadColour when its menu item is selected
        /// and in DeSelColour otherwise. It must be called between Begin and End of the font batch.
        /// InfoPos is only read here; the caller moves it down to the next row.
        /// </summary>
        void RenderBoolOption(System.Boolean IsSelected, bool Value, ref Vector2 InfoPos)
        {
            if (IsSelected)
            {
                if (Value)
                {
                    Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "On", InfoPos, Game.MenuMan.HeadColour);
                }
                else
                {
                    Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Off", InfoPos, Game.MenuMan.HeadColour);
                }
            }
            else
            {
                if (Value)
                {
                    Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "On", InfoPos, Game.MenuMan.DeSelColour);
                }
                else
                {
                    Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Off", InfoPos, Game.MenuMan.DeSelColour);
                }
            }
        }

        /// <summary>
        /// Draws the current value of each options-menu item in a column to the right of the menu.
        /// Items are read in a fixed order (rumble, auto player switch, quarter length, difficulty,
        /// camera, camera swap, game, music and commentary volume). Items must therefore hold at
        /// least nine entries in that order; reordering the menu means reordering these blocks too.
        /// The parameter is not read.
        /// </summary>
        public void OptionsMenuRender(System.Boolean ignored)
        {
            DefaultRender(false);

            // The value column sits 250 pixels right of screen centre and starts at a fixed Y of
            // 196. Each later row moves down by one font line.
            Vector2 InfoPos = new Vector2(GetRenderWidth() * 0.5f +250, 196);

            Game.MenuMan.FontSpriteBatch.Begin();
            // This running index pairs each value with its menu item. Each block takes the next
            // item with i++.
            int i = 0;
            //Rumble
            MenuItem Mi = Items[i++];
            // Only IsSelected is taken from the item; the value itself comes from GameSettings.
            RenderBoolOption(Mi.IsSelected, Game.GameSettings.RumbleOn, ref InfoPos );

            //GapBetweenMenuLines
            InfoPos.Y += Game.MenuMan.MenuText.LineSpacing;

            //AutoPlayerSwitch
            Mi = Items[i++];
            RenderBoolOption(Mi.IsSelected, Game.GameSettings.AutoPlayerSwitchOnDefence, ref InfoPos);

            //GapBetweenMenuLines
            InfoPos.Y += Game.MenuMan.MenuText.LineSpacing;

            //Quarter Length
            Mi = Items[i++];
            // Quarter length is shown as its plain ToString form, highlighted when selected.
            if (Mi.IsSelected)
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, Game.GameSettings.QuarterLength.ToString(), InfoPos, Game.MenuMan.HeadColour);
            else
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, Game.GameSettings.QuarterLength.ToString(), InfoPos, Game.MenuMan.DeSelColour);


            //GapBetweenMenuLines
            InfoPos.Y += Game.MenuMan.MenuText.LineSpacing;

            //Difficulty
            Mi = Items[i++];
            if (Mi.IsSelected)
            {
                // Only eEasy prints "Easy"; any other difficulty value prints "Hard".
                if (Game.GameSettings.DifficultyLevel == Settings.Difficulty.eEasy)
                    Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Easy", InfoPos, Game.MenuMan.HeadColour);
                else
                    Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Hard", InfoPos, Game.MenuMan.HeadColour);
            }
            else
            {
                if (Game.GameSettings.DifficultyLevel == Settings.Difficulty.eEasy)
                    Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Easy", InfoPos, Game.MenuMan.DeSelColour);
                else
                    Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Hard", InfoPos, Game.MenuMan.DeSelColour);
            }

            //GapBetweenMenuLines
            InfoPos.Y += Game.MenuMan.MenuText.LineSpacing;

            //Camera View Point
            Mi = Items[i++];
            // The text shown is whatever GetCameraName returns for the game camera at this moment.
            if (Mi.IsSelected)
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, Game.GameCamera.GetCameraName(), InfoPos, Game.MenuMan.HeadColour);
            else
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, Game.GameCamera.GetCameraName(), InfoPos, Game.MenuMan.DeSelColour);

            //GapBetweenMenuLines
            InfoPos.Y += Game.MenuMan.MenuText.LineSpacing;

            //Toggle Cameras At End Of Quarter
            Mi = Items[i++];
            RenderBoolOption(Mi.IsSelected, Game.GameSettings.CameraSwapAtEndOfQuarter, ref InfoPos);
            
            //GapBetweenMenuLines
            InfoPos.Y += Game.MenuMan.MenuText.LineSpacing;

            //GameVolume
            Mi = Items[i++];
            // Volume is shown as the setting times 50, cut down to an integer. A setting of 1.0
            // shows 50, 0.5 shows 25, and 0.37 shows 18.
            if (Mi.IsSelected)
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, ((int)(Game.GameSettings.DefaultVolume * 50)).ToString(), InfoPos, Game.MenuMan.HeadColour);
            else
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, ((int)(Game.GameSettings.DefaultVolume * 50)).ToString(), InfoPos, Game.MenuMan.DeSelColour);


            //GapBetweenMenuLines
            InfoPos.Y += Game.MenuMan.MenuText.LineSpacing;


            //Music Volume
            Mi = Items[i++];
            if (Mi.IsSelected)
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, ((int)(Game.GameSettings.MusicVolume * 50)).ToString(), InfoPos, Game.MenuMan.HeadColour);
            else
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, ((int)(Game.GameSettings.MusicVolume * 50)).ToString(), InfoPos, Game.MenuMan.DeSelColour);


            //GapBetweenMenuLines
            InfoPos.Y += Game.MenuMan.MenuText.LineSpacing;


            //Comm Volume
            Mi = Items[i++];
            if (Mi.IsSelected)
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, ((int)(Game.GameSettings.CommentaryVolume * 50)).ToString(), InfoPos, Game.MenuMan.HeadColour);
            else
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, ((int)(Game.GameSettings.CommentaryVolume * 50)).ToString(), InfoPos, Game.MenuMan.DeSelColour);

            // Prompts are drawn inside the same batch, before End, with background and return
            // flags. The remaining arguments are passed as false and 0.
            RenderPrompts((int)(ePromptFlags.eRenderBackGround | ePromptFlags.eReturn), false, Game.MenuMan.FontSpriteBatch, 0f);

            Game.MenuMan.FontSpriteBatch.End();
        }


        /// <summary>
        /// Runs the standard menu update first, then pumps the network session only when the game
        /// is networked.
        /// </summary>
        public void PreGameEquipUpdate()
        {
            DefaultUpdate();

            //Update network if needed
            if (Game.GameMan.NetworkGame)
                Game.GameMan.GameNet.UpdateNetworkGame();
        }

        /// <summary>
        /// Pumps the network session before the standard menu update, the reverse of the order in
        /// PreGameEquipUpdate. Then each gamepad pressing X flips the controller layout screen
        /// between its two textures and titles.
        /// </summary>
        public void UpdateControllerScreen()
        {
            if (Game.GameMan.NetworkGame)
                Game.GameMan.GameNet.UpdateNetworkGame();

            DefaultUpdate();

            // Every pad slot in CurrentPadState is checked, and LastPadState is indexed the same
            // way, so both arrays must be at least as long.
            for (int i = 0; i < Game.CurrentPadState.Length; ++i)
            {
                GamePadButtons GPBs = Game.CurrentPadState[i].Buttons;

                if (GPBs.X == ButtonState.Pressed)
                {
                    // Acts only on the frame X goes from not pressed to pressed, so holding X
                    // toggles once. Each pad that presses in the same frame toggles again; two
                    // such pads bring the layout back to where it started.
                    if (Game.LastPadState[i].Buttons.X != ButtonState.Pressed)
                    {
                        // Only the default layout switches to ControllerLayout. Any other texture,
                        // including one set elsewhere, switches to ControllerLayoutDef.
                        if (Game.MenuMan.ControllerScreenTex == Game.MenuMan.ControllerLayoutDef)
                        {
                            Game.MenuMan.ControllerScreen.Title = "Controls (With Ball)";
                            Game.MenuMan.ControllerScreenTex = Game.MenuMan.ControllerLayout;
                        }
                        else
                        {
                            Game.MenuMan.ControllerScreen.Title = "Controls (w/o Ball)";
                            Game.MenuMan.ControllerScreenTex = Game.MenuMan.ControllerLayoutDef;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws the current controller layout image, then either the navigation prompts or an
        /// animated loading message once MenuMan.LoadingStarted is set. The flag passed in is
        /// forwarded to DefaultRender.
        /// </summary>
        public void RenderControllerScreen(System.Boolean Ignored)
        {
            DefaultRender(Ignored);
            
            Rectangle DrawArea = new Rectangle();
            // The image fills the screen minus a 100-pixel margin left and right and 75 pixels top
            // and bottom. At 1280x720 that is a 1080x570 rectangle at (100, 75).
            DrawArea.X = 100;
            DrawArea.Y = 75;

            DrawArea.Width = (int)GetRenderWidth() - 200;
            DrawArea.Height = (int)GetRenderHeight() - 150;

            Game.MenuMan.FontSpriteBatch.Begin();

            Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.ControllerScreenTex, DrawArea, Color.White);

            if (!Game.MenuMan.LoadingStarted)
            {
                // The prompt offers the other view. While the with-ball layout is shown,
                // eShowWithougBall is passed, and otherwise eShowWithBall.
                if (Game.MenuMan.ControllerScreenTex == Game.MenuMan.ControllerLayout)
                    RenderPrompts((int)(ePromptFlags.eProceedFlags | ePromptFlags.eShowWithougBall), false, Game.MenuMan.FontSpriteBatch, 0.0f);
                else
                    RenderPrompts((int)(ePromptFlags.eProceedFlags | ePromptFlags.eShowWithBall), false, Game.MenuMan.FontSpriteBatch, 0.0f);
            }
            else
            {
                //Render loading
                Vector2 InfoPos = new Vector2(GetRenderWidth() * 0.5f - 100, GetRenderHeight() * 0.85f);

                // The message always has one dot, and up to two more are added below.
                string loadingText = "Loading.";

                // The fractional part of total game time, from 0 up to but not reaching 1.
                float secondFraction = (float)Game.CurrentGameTime.TotalGameTime.TotalSeconds - (int)Game.CurrentGameTime.TotalGameTime.TotalSeconds;
                // Because secondFraction stays below 1, dotCount never exceeds 2, so the string is at most
                // three dots long.
                int dotCount = (int)(secondFraction * 3);

                // The dot count cycles once per second. At a total time of 12.7 seconds the
                // fraction is 0.7, giving a dotCount of 2 and "Loading...". At 12.2 seconds it
                // gives 0 and just "Loading.".
                for (int i = 0; i < dotCount; ++i)
                {
                    loadingText += ".";
                }

                //Draw
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, loadingText, InfoPos, Game.MenuMan.DeSelColour);
            }

            Game.MenuMan.FontSpriteBatch.End();
        }

        /// <summary>
        /// Same layout image and prompt choice as RenderControllerScreen, but the prompts are
        /// always drawn because there is no loading check here.
        /// </summary>
        public void RenderInGameControllerScreen(System.Boolean Ignored)
        {
            DefaultRender(Ignored);

            Rectangle DrawArea = new Rectangle();
            DrawArea.X = 100;
            DrawArea.Y = 75;

            DrawArea.Width = (int)GetRenderWidth() - 200;
            DrawArea.Height = (int)GetRenderHeight() - 150;

            Game.MenuMan.FontSpriteBatch.Begin();

            Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.ControllerScreenTex, DrawArea, Color.White);

            // As on the pre-game screen, the prompt names the view that pressing X would switch
            // to.
            if (Game.MenuMan.ControllerScreenTex == Game.MenuMan.ControllerLayout)
                RenderPrompts((int)(ePromptFlags.eProceedFlags | ePromptFlags.eShowWithougBall), false, Game.MenuMan.FontSpriteBatch, 0.0f);
            else
                RenderPrompts((int)(ePromptFlags.eProceedFlags | ePromptFlags.eShowWithBall), false, Game.MenuMan.FontSpriteBatch, 0.0f);

            // Closes the batch opened above, submitting the layout image and prompts.
            Game.MenuMan.FontSpriteBatch.End();
        }
    }
}
