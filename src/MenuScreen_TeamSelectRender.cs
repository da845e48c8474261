/*
 * Draws the team-select screen and a few shared front-end overlays for the menu. TeamSelectRender
 * chooses the home and away team definitions, using the network copies in a network game. It then
 * draws both logos as 3D sprites and the two front-end characters with their stencil-masked
 * shadows. After that it runs one sprite-batch pass with a card per pad or network gamer, placed
 * left, centre or right by team. It finishes with a row of button prompts picked from the
 * team-change permission and the network state. The join helpers count and index local signed-in
 * gamers who are not yet in the network session, and RenderBackGround and RenderMusicInfo draw the
 * backdrop texture and a fading now-playing caption.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;

namespace Lacrosse
{
    public partial class MenuScreen
    {
        /// <summary>
        /// Draws "HOME @ AWAY" with a row of five rating stars under each name. It calls Draw and
        /// DrawString on FontSpriteBatch without Begin or End, so the caller must already have that
        /// batch open.
        /// </summary>
        private void RenderTeamTitles()
        {
            TeamDef HomeTeam = Game.GameMan.HomeTeam.TeamDefinition;
            TeamDef AwayTeam = Game.GameMan.AwayTeam.TeamDefinition;

            // In a network game the session's team definitions replace the local ones, so every
            // machine shows the same matchup.
            if (Game.GameMan.NetworkGame)
            {
                HomeTeam = Game.GameMan.GameNet.NetHomeTeamDef;
                AwayTeam = Game.GameMan.GameNet.NetAwayTeamDef;
            }

           Vector2 measure = Game.MenuMan.BigDirtyEgo.MeasureString(" @ ");
            Vector2 loc = new Vector2();
            float TitleScale = 1.0f;
            // Centres the " @ " separator on screen; TitleScale is still 1 at this point, so the
            // separator is never scaled. loc.Y stays at 170 for all three strings.
            loc.X = GetRenderWidth() * 0.5f - measure.X * 0.5f * TitleScale;
            loc.Y = 170;
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.BigDirtyEgo, " @ ", loc, Game.MenuMan.TitleColour, 0, Vector2.Zero, TitleScale, SpriteEffects.None, 0);

            Vector2 size = Game.MenuMan.BigDirtyEgo.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.BigDirtyEgo, HomeTeam.TeamName.ToUpper()));
            if (size.X > Game.OSDRend.MaxTeamNameLength)
            {
                // An over-long home name is shrunk to fit and then shrunk a further 20%. For
                // example, with a 300 px limit and a 400 px name the scale is 0.8 × 0.75 = 0.6,
                // while an away name of the same width gets 0.75.
                TitleScale = 0.8f * (Game.OSDRend.MaxTeamNameLength / size.X);
            }

            // Moves the home name left by its scaled width so that it ends exactly at the
            // separator's left edge.
            loc.X -= size.X * TitleScale;
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.BigDirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.BigDirtyEgo, HomeTeam.TeamName.ToUpper()), loc, Game.MenuMan.TitleColour, 0, Vector2.Zero, TitleScale, SpriteEffects.None, 0);

            size = Game.MenuMan.BigDirtyEgo.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.BigDirtyEgo, AwayTeam.TeamName.ToUpper()));
            // The scale is reset so that a shrink applied to the home name does not carry over to
            // the away name.
            TitleScale = 1;
            if (size.X > Game.OSDRend.MaxTeamNameLength)
            {
                TitleScale = Game.OSDRend.MaxTeamNameLength / size.X;
            }
            // The away name starts at the separator's right edge, which mirrors the home name's
            // right alignment.
            loc.X = GetRenderWidth() * 0.5f + measure.X * 0.5f;
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.BigDirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.BigDirtyEgo, AwayTeam.TeamName.ToUpper()), loc, Game.MenuMan.TitleColour, 0, Vector2.Zero, TitleScale, SpriteEffects.None, 0);

            float StarSize = 20;
            Rectangle StarRectangle = new Rectangle();
            // The stars sit just under the title line, at 90% of the big font's line spacing below
            // loc.Y.
            StarRectangle.Y = (int)(loc.Y + Game.MenuMan.BigDirtyEgo.LineSpacing * 0.9f);
            // Five stars of 20 px take 100 px, so the home row ends where the separator begins,
            // lined up under the right-aligned home name.
            float XBasePos = GetRenderWidth() * 0.5f - 5.0f * StarSize - measure.X * 0.5f;
            Color PowerColor = Game.MenuMan.DeSelColour;

            StarRectangle.Width = StarRectangle.Height = (int)StarSize;
            for (int i = 0; i < 5; i++)
            {
                StarRectangle.X = (int)(XBasePos + i * StarSize);
                // The rating is truncated to find how many whole stars to fill. Star i is fully
                // filled while i is below that count.
                if ((int)HomeTeam.StarRating > i)
                {
                    Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mFilledStarTex, StarRectangle, PowerColor);
                }
                else
                {
                    // Frac is how far the rating reaches into star i. With a rating of 3.5, stars
                    // 0 to 2 are filled, star 3 gets Frac 0.5, and star 4 gets Frac -0.5 and so is
                    // drawn empty.
                    float Frac = ((float)HomeTeam.StarRating) - i;
                    if (Frac > 0)
                    {
                        // For a partial star, the filled texture is laid over the empty one with
                        // alpha Frac×255. A Frac of 0.5 gives alpha 127, a half-faded star.
                        Color sopac = new Color(PowerColor.R, PowerColor.G, PowerColor.B, (byte)(Frac * 255));
                        Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mEmptyStarTex, StarRectangle, PowerColor);
                        Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mFilledStarTex, StarRectangle, sopac);
                    }
                    else
                    {
                        Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mEmptyStarTex, StarRectangle, PowerColor);
                    }
                }
            }

            // The away row starts at the separator's right edge, under the away name, and uses the
            // same whole, partial and empty star rules as the home row.
            XBasePos = GetRenderWidth() * 0.5f + measure.X * 0.5f;
            for (int i = 0; i < 5; i++)
            {
                StarRectangle.X = (int)(XBasePos + i * StarSize);
                if ((int)AwayTeam.StarRating > i)
                {
                    Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mFilledStarTex, StarRectangle, PowerColor);
                }
                else
                {
                    float Frac = AwayTeam.StarRating - i;
                    if (Frac > 0)
                    {
                        Color sopac = new Color(PowerColor.R, PowerColor.G, PowerColor.B, (byte)(Frac * 255));
                        Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mEmptyStarTex, StarRectangle, PowerColor);
                        Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mFilledStarTex, StarRectangle, sopac);
                    }
                    else
                    {
                        Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mEmptyStarTex, StarRectangle, PowerColor);
                    }
                }
            }
        }

        /// <summary>
        /// Matches a local signed-in gamer to the session by gamertag. It returns false when there
        /// is no session. The lock on the session object keeps the AllGamers walk from running at
        /// the same time as other code that locks the same session.
        /// </summary>
        private bool IsInNetsession(SignedInGamer S)
        {
            if (Game.GameMan.GameNet.NetSession != null)
            {
                lock (Game.GameMan.GameNet.NetSession)
                {
                    foreach (NetworkGamer G in Game.GameMan.GameNet.NetSession.AllGamers)
                    {
                        if (G.Gamertag == S.Gamertag)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Maps a card slot to the gamertag of a local gamer who could still join. Numbering starts
        /// at the session's gamer count, so candidates follow the gamers already in it. With 2
        /// gamers in the session and two eligible local gamers, index 2 gives the first, index 3
        /// the second, and any other index gives "". NetSession must exist, because its count is
        /// read directly.
        /// </summary>
        private string GetPadThatCouldJoinName(int index)
        {
            int i = Game.GameMan.GameNet.NetSession.AllGamers.Count;
            foreach (SignedInGamer S in Gamer.SignedInGamers)
            {
                if (!IsInNetsession(S))
                {
                    // On system link every signed-in gamer outside the session counts. Otherwise a
                    // gamer counts only if signed in to Live with the online-sessions privilege.
                    // Ineligible gamers do not use up an index.
                    if (Game.GameMan.GameNet.IsSystemLink)
                    {
                        if (i == index)
                        {
                            return S.Gamertag;
                        }
                        i++;
                    }
                    else if (S.IsSignedInToLive && S.Privileges.AllowOnlineSessions)
                    {
                        if (i == index)
                        {
                            return S.Gamertag;
                        }
                        i++;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Uses the same numbering and eligibility as GetPadThatCouldJoinName, but returns the
        /// gamer's PlayerIndex as an int. When nothing matches it returns 0, the same value
        /// PlayerIndex.One casts to.
        /// </summary>
        private int PotentialJoinIndex(int index)
        {
            int i = Game.GameMan.GameNet.NetSession.AllGamers.Count;
            foreach (SignedInGamer S in Gamer.SignedInGamers)
            {
                if (!IsInNetsession(S))
                {
                    if (Game.GameMan.GameNet.IsSystemLink)
                    {
                        if (i == index)
                        {
                            return (int)S.PlayerIndex;
                        }
                        i++;
                    }
                    else if (S.IsSignedInToLive && S.Privileges.AllowOnlineSessions)
                    {
                        if (i == index)
                        {
                            return (int)S.PlayerIndex;
                        }
                        i++;
                    }

                }
            }
            return 0;
        }

        /// <summary>
        /// Counts the gamers the two index helpers can return, using the same filter. It does not
        /// read NetSession directly, because IsInNetsession already returns false when there is no
        /// session.
        /// </summary>
        private int NumPadsThatCouldJoinNetworkGame()
        {
            int N = 0;
            foreach (SignedInGamer S in Gamer.SignedInGamers)
            {
                if (!IsInNetsession(S))
                {
                    if (Game.GameMan.GameNet.IsSystemLink)
                    {
                        N++;
                    }
                    else if (S.IsSignedInToLive && S.Privileges.AllowOnlineSessions)
                    {
                        N++;
                    }
                }
            }
            return N;
        }

        public void TeamSelectRender(bool ignore)
        {
            TeamDef HomeTeam = Game.GameMan.HomeTeam.TeamDefinition;
            TeamDef AwayTeam = Game.GameMan.AwayTeam.TeamDefinition;

            if (Game.GameMan.NetworkGame)
            {
                HomeTeam = Game.GameMan.GameNet.NetHomeTeamDef;
                AwayTeam = Game.GameMan.GameNet.NetAwayTeamDef;
            }

            // The front-end camera is set before any 3D drawing, so the logo sprites and
            // characters share its view.
            Game.GameCamera.SetCamForFE1();
            if (HomeTeam.LogoTex != null)
            {
                // The logo quad is scaled and then rotated 90° about X (scaleMatrix * M applies
                // the scale first). The longer texture side becomes 2 units and the height is
                // further squashed to 75%. For example, a 256×128 logo gets scale (2, 0.75, 2).
                Matrix M = Matrix.CreateRotationX((float)Math.PI / 2);
                int MaxDim = Math.Max(HomeTeam.LogoTex.Width, HomeTeam.LogoTex.Height);
                float logoXfactor = (float)HomeTeam.LogoTex.Width / (float)MaxDim;
                float logoYfactor = 0.75f * HomeTeam.LogoTex.Height / MaxDim;
                Matrix scaleMatrix = Matrix.CreateScale(2 * logoXfactor, 2 * logoYfactor, 2);
                M = scaleMatrix * M;

                // The translation row is written directly after the scale and rotation. The home
                // logo sits at x = -3.4 and the away logo mirrors it at +3.4, with the same height
                // and depth.
                M.M41 = -3.4f;
                M.M42 = 8f;
                M.M43 = 2.4f;

                Game.GameRenderer.RenderSprite(ref M, HomeTeam.LogoTex, Game.GameRenderer.BasicNoZ);
            }
            if (AwayTeam.LogoTex != null)
            {
                Matrix M = Matrix.CreateRotationX((float)Math.PI / 2);
                int MaxDim = Math.Max(AwayTeam.LogoTex.Width, AwayTeam.LogoTex.Height);
                float logoXfactor = (float)AwayTeam.LogoTex.Width / (float)MaxDim;
                float logoYfactor = 0.75f * AwayTeam.LogoTex.Height / MaxDim;
                Matrix scaleMatrix = Matrix.CreateScale(2 * logoXfactor, 2 * logoYfactor, 2);
                M = scaleMatrix * M;

                M.M41 = 3.4f;
                M.M42 = 8f;
                M.M43 = 2.4f;

                Game.GameRenderer.RenderSprite(ref M, AwayTeam.LogoTex, Game.GameRenderer.BasicNoZ);
            }
            // The light direction is fixed and normalised before the characters are drawn, so the
            // front-end bodies are lit the same way every frame whatever set it earlier.
            Game.GameRenderer.LightDir.X = 0.1f;
            Game.GameRenderer.LightDir.Y = -0.5f;
            Game.GameRenderer.LightDir.Z = 0.5f;
            GameManager.SafeNormalize(ref Game.GameRenderer.LightDir);

            Game.PlayerRend.RenderWholeNewChar(Game.MenuMan.FEHomeBody.PI);
            Game.PlayerRend.RenderWholeNewChar(Game.MenuMan.FEAwayBody.PI);

            // A shadow pixel passes only while its stencil value equals 0, and passing increments
            // it. Later shadow fragments on that pixel then fail, so where the two shadows overlap
            // the area is darkened only once.
            Game.graphics.GraphicsDevice.RenderState.StencilEnable = true;
            Game.graphics.GraphicsDevice.RenderState.ReferenceStencil = 0;
            Game.graphics.GraphicsDevice.RenderState.StencilFunction = CompareFunction.Equal;
            Game.graphics.GraphicsDevice.RenderState.StencilPass = StencilOperation.Increment;
            Matrix P = Game.GameRenderer.CurrentShadProjMat();
            Game.PlayerRend.RenderCharShadow(ref P, Game.MenuMan.FEHomeBody);
            Game.PlayerRend.RenderCharShadow(ref P, Game.MenuMan.FEAwayBody);
            // Stencil testing is switched off again so that the sprite-batch pass below is not
            // masked by the shadow marks.
            Game.graphics.GraphicsDevice.RenderState.StencilEnable = false;




            // Everything from here to End is drawn in one batch: highlight strips, arrows, pad
            // icons, names and status icons.
            Game.MenuMan.FontSpriteBatch.Begin();
            Rectangle Padpos = new Rectangle();
            Rectangle ArrowRect = new Rectangle();
            ArrowRect.Width = 96;
            ArrowRect.Height = 24;
            float arrowsize = 16;
            float arrowgap = 2;
            Rectangle highLRect = new Rectangle();
            Rectangle pickthisRect = new Rectangle();
            int MidXPos = (int)GetRenderWidth() / 2;
            Color Outcol = Color.Black;
            Vector2 Gtpos = new Vector2();

            Padpos.Width = (int)arrowsize;
            Padpos.Height = (int)arrowsize;
            // Cards start at y = 340 and each drawn card moves the next one 100 px down. Pads that
            // are skipped leave no gap.
            pickthisRect.Y = 340;
            bool rendertitle = false;
            pickthisRect.Width = 64;
            pickthisRect.Height = 64;
            int NumPads = Game.CurrentPadState.Length;
            // The session is locked for the whole card pass so that its gamer list cannot change
            // between the count and the indexed reads. When there is no session, the screen object
            // is locked instead.
            lock(Game.GameMan.GameNet.NetSession ?? (object)this)
            {
                // In a network game there is one card per session gamer rather than per pad. The
                // count is capped at the pad-state array length because Controllers and
                // CurrentPadState are indexed by the same i.
                if (Game.GameMan.NetworkGame)
                {
                    if (Game.GameMan.GameNet.NetSession != null)
                    {
                        NumPads = Game.GameMan.GameNet.NetSession.AllGamers.Count;
                    }
                    else
                    {
                        NumPads = 0;
                    }
                    if (NumPads > Game.CurrentPadState.Length)
                    {
                        NumPads = Game.CurrentPadState.Length;
                    }
                }


                for (int i = 0; i < NumPads; i++)
                {
                    pickthisRect.X = MidXPos - 32;
                    // Locally only connected pads get a card. In a network game every slot up to
                    // the gamer count does.
                    if (Game.CurrentPadState[i].IsConnected || Game.GameMan.NetworkGame)
                    {
                        // A 64 px card is centred at MidXPos - 32. Home cards move 150 px left and
                        // away cards 150 px right, and unassigned pads stay centred. rendertitle
                        // records that at least one card has a team.
                        if (Game.GameMan.Controllers[i].Team == (int)GameManager.eTeam.TEAM_HOME)
                        {
                            pickthisRect.X = pickthisRect.X - 150;
                            rendertitle = true;
                        }
                        else if (Game.GameMan.Controllers[i].Team == (int)GameManager.eTeam.TEAM_AWAY)
                        {
                            pickthisRect.X = pickthisRect.X + 150;
                            rendertitle = true;
                        }

                        // The highlight strip is 400 px wide and centred on the card. It is tall
                        // enough to cover the card and the name drawn below it.
                        highLRect.X = pickthisRect.X + pickthisRect.Width / 2 - 200;
                        highLRect.Y = pickthisRect.Y;
                        highLRect.Width = 400;
                        highLRect.Height = pickthisRect.Height + Game.MenuMan.DirtyEgo.LineSpacing - 13;
                        Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mHighL, highLRect, new Color(1.0f, 1.0f, 1.0f, 0.4f));

                        Padpos.X = (int)(pickthisRect.X - arrowsize - arrowgap);
                        // The arrow is centred vertically on the card; using Width/2 works because
                        // the card is square.
                        Padpos.Y = pickthisRect.Y + pickthisRect.Width / 2 - Padpos.Height / 2;
                        // The left arrow appears only if this pad can still move to home: it is
                        // not already home, home choice is allowed, and home is under its
                        // controller cap. The right arrow uses the matching away rules.
                        if (Game.GameMan.Controllers[i].Team != (int)GameManager.eTeam.TEAM_HOME && Game.MenuMan.TeamSelectAllowHomeTeamChoice &&
                            Game.MenuMan.NumPlayersOnHomeTeam() < Game.MenuMan.TeamSelectMaxHomeTeamControllers)
                        {
                            Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mLeftArrow, Padpos, Outcol);
                        }
                        Padpos.X = (int)(pickthisRect.X + pickthisRect.Width + arrowgap);
                        if (Game.GameMan.Controllers[i].Team != (int)GameManager.eTeam.TEAM_AWAY && Game.MenuMan.TeamSelectAllowAwayTeamChoice &&
                            Game.MenuMan.NumPlayersOnAwayTeam() < Game.MenuMan.TeamSelectMaxAwayTeamControllers)
                        {
                            Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mRightArrow, Padpos, Outcol);
                        }
                        Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mPadTex, pickthisRect, Outcol);
                        if (Game.GameMan.NetworkGame)
                        {
                            if (i < Game.GameMan.GameNet.NetSession.AllGamers.Count)
                            {
                                // The gamertag is centred under the card, 5 px above the card's
                                // bottom edge.
                                Vector2 GtSize = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, Game.GameMan.GameNet.NetSession.AllGamers[i].Gamertag));
                                Gtpos = new Vector2(pickthisRect.X - (GtSize.X * 0.5f) + pickthisRect.Width * 0.5f, pickthisRect.Y + pickthisRect.Height - 5);
                                if (i < Game.GameMan.GameNet.NetSession.AllGamers.Count)
                                {
                                    Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, Game.GameMan.GameNet.NetSession.AllGamers[i].Gamertag), Gtpos, Outcol);
                                    // The name is drawn in black and then again 2 px up-left in
                                    // the player's highlight colour, which gives a drop shadow.
                                    Gtpos.X -= 2;
                                    Gtpos.Y -= 2;
                                    if (i < Game.GameMan.GameNet.NetSession.AllGamers.Count)
                                    {
                                        Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, Game.GameMan.GameNet.NetSession.AllGamers[i].Gamertag), Gtpos, Game.PlayerRend.GetHighLightColourFE(i));

                                        // Square icons, one line-height in size, sit 8 px right of
                                        // the name. Ready is shown green and not-ready dark red,
                                        // and the megaphone next to it is full white while talking
                                        // and faint (alpha 60) otherwise.
                                        Rectangle StatusRect = new Rectangle();
                                        StatusRect.X = (int)(Gtpos.X + GtSize.X + 8);
                                        StatusRect.Y = (int)Gtpos.Y;
                                        StatusRect.Height = Game.MenuMan.DirtyEgo.LineSpacing;
                                        StatusRect.Width = Game.MenuMan.DirtyEgo.LineSpacing;

                                        if (i < Game.GameMan.GameNet.NetSession.AllGamers.Count)
                                        {
                                            if (Game.GameMan.GameNet.NetSession.AllGamers[i].IsReady)
                                            {
                                                Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.ButtonTex, StatusRect, new Color(53, 217, 14));
                                            }
                                            else
                                            {
                                                Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.ButtonTex, StatusRect, Color.DarkRed);
                                            }
                                            StatusRect.X = StatusRect.X + (StatusRect.Width + 4);

                                            if (Game.GameMan.GameNet.NetSession.AllGamers[i].IsTalking)
                                            {
                                                Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.Megaphone, StatusRect, Color.White);
                                            }
                                            else
                                            {
                                                Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.Megaphone, StatusRect, new Color(255, 255, 255, 60));
                                            }
                                        }

                                    }
                                }
                            }
                        }
                        else
                        {
                            // Gtpos briefly holds the measured name size, which is then turned
                            // into the centred position below the card. The name gets the same
                            // black-then-coloured shadow as gamertags.
                            Gtpos = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, GetNameForPadIndex(i)));
                            Gtpos = new Vector2(pickthisRect.X - (Gtpos.X * 0.5f) + pickthisRect.Width * 0.5f, pickthisRect.Y + pickthisRect.Height - 5);
                            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, GetNameForPadIndex(i)), Gtpos, Outcol);
                            Gtpos.X -= 2;
                            Gtpos.Y -= 2;
                            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, GetNameForPadIndex(i)), Gtpos, Game.PlayerRend.GetHighLightColourFE(i));
                        }

                        pickthisRect.Y = pickthisRect.Y + 100;
                    }
                }

                // The batch is closed before the prompts; each RenderPrompts call is handed
                // FontSpriteBatch. The lock is still held through the prompt calls.
                Game.MenuMan.FontSpriteBatch.End();

                // If any card has a team, the change-strip and roster prompts are offered. The
                // change-team prompt appears only when team changes are allowed; otherwise a back
                // prompt appears instead.
                if (rendertitle)
                {
                    if (Game.MenuMan.TeamSelectAllowTeamChange)
                    {
                        if (Game.GameMan.NetworkGame)
                        {
                            // The upper prompt row, at offset -75, combines grab and invite. If
                            // inviting is not possible, the row is drawn only when grabbing is; if
                            // it is possible, grab is added only when CanIGrab allows it.
                            int XScrollFlag = 0;
                            if (CanIGrab())
                            {
                                XScrollFlag = (int)ePromptFlags.eGrabFlags;
                            }

                            if (!CanIInvite())
                            {
                                if (XScrollFlag != 0)
                                {
                                    RenderPrompts((int)(ePromptFlags.eRenderBackGround | ePromptFlags.eGrabFlags), true, Game.MenuMan.FontSpriteBatch, -75);
                                }
                            }
                            else
                            {
                                RenderPrompts((int)ePromptFlags.eRenderBackGround | XScrollFlag | (int)ePromptFlags.eInviteFlags, true, Game.MenuMan.FontSpriteBatch, -75);
                            }
                            // Network games show proceed-or-join in the main row, while local play
                            // uses plain proceed.
                            RenderPrompts((int)(ePromptFlags.eProceedOrJoinFlags | ePromptFlags.eChangeTeamFlags | ePromptFlags.eRenderBackGround | ePromptFlags.eChangeStrip | ePromptFlags.eShowRoster), true, Game.MenuMan.FontSpriteBatch, 0);
                        }
                        else
                        {
                            RenderPrompts((int)(ePromptFlags.eProceedFlags | ePromptFlags.eChangeTeamFlags | ePromptFlags.eRenderBackGround | ePromptFlags.eChangeStrip | ePromptFlags.eShowRoster), true, Game.MenuMan.FontSpriteBatch, 0);
                        }
                    }
                    else
                    {
                        RenderPrompts((int)(ePromptFlags.eProceedFlags | ePromptFlags.eRenderBackGround | ePromptFlags.eChangeStrip | ePromptFlags.eBackFlags | ePromptFlags.eShowRoster), true, Game.MenuMan.FontSpriteBatch, 0);
                    }
                }
                else
                {
                    // With no card on a team, only proceed (or proceed-or-join) and back are
                    // offered, plus the invite row in a network game when inviting is possible.
                    if (Game.GameMan.NetworkGame)
                    {
                        if (CanIInvite())
                        {
                            RenderPrompts((int)(ePromptFlags.eRenderBackGround | ePromptFlags.eInviteFlags), true, Game.MenuMan.FontSpriteBatch, -75);
                        }
                        RenderPrompts((int)(ePromptFlags.eProceedOrJoinFlags | ePromptFlags.eRenderBackGround | ePromptFlags.eBackFlags), true, Game.MenuMan.FontSpriteBatch, 0);
                    }
                    else
                    {
                        RenderPrompts((int)(ePromptFlags.eProceedFlags | ePromptFlags.eRenderBackGround | ePromptFlags.eBackFlags), true, Game.MenuMan.FontSpriteBatch, 0);
                    }
                }
            }
        }

        private void RenderScrollMessage(float scale, float ypos)
        {
        }

        /// <summary>
        /// Draws the backdrop in one of two modes chosen by the flag. With FullScreen false, only
        /// the rant or legal texture is drawn. With FullScreen true, any other texture is stretched
        /// over the whole back buffer. Nothing is drawn when mBackTex is null or the texture does
        /// not belong to the requested mode.
        /// </summary>
        public void RenderBackGround(bool FullScreen, SpriteBatch SB)
        {
            Rectangle DestRect = new Rectangle();

            float scaleAdjust = 1.95f;

            Color theColour = Color.White;

            // New GFX made us resize our gamescreen texture... Need to accomodate.
            if (mBackTex != null)
            {
                if (!FullScreen)
                {
                    // scaleAdjust is set to 1 here, so the 1.95 default never reaches a draw. The
                    // texture is drawn at native size and centred; for example, an 800 px texture
                    // on a 1280 px render width lands at X = 240.
                    if (mBackTex == Game.MenuMan.RantTex || mBackTex == Game.MenuMan.LegalTex)
                    {
                        scaleAdjust = 1;
                        DestRect.Width = (int)(mBackTex.Width * scaleAdjust);
                        DestRect.Height = (int)(mBackTex.Height * scaleAdjust);
                        DestRect.X = (int)((-mBackTex.Width * 0.5f) * scaleAdjust + GetRenderWidth() * 0.5f);
                        DestRect.Y = ((int)GetRenderHeight() - DestRect.Height) / 2;
                        SB.Draw(mBackTex, DestRect, theColour);
                    }
                }
                if (FullScreen)
                {
                    if (mBackTex != Game.MenuMan.RantTex && mBackTex != Game.MenuMan.LegalTex)
                    {
                        DestRect.X = 0;
                        DestRect.Y = 0;
                        // The back-buffer size is used rather than the render width, so the
                        // texture fills the whole output surface.
                        DestRect.Width = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth;
                        DestRect.Height = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferHeight;
                        SB.Draw(mBackTex, DestRect, theColour);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the current track, artist and label in a box that fades in and out while
        /// mMusicInfoTimer is above 0. It never appears over the rant screen.
        /// </summary>
        public void RenderMusicInfo()
        {
            if (Game.MenuMan.CurrentScreen == Game.MenuMan.RantScreen)
            {
                return;
            }

            if (Game.MenuMan.mMusicInfoTimer > 0)
            {
                float scale = 0.5f;
                float alpha = 1;

                // Alpha rises over the top 0.2 of the timer and falls over the bottom 0.2, and is
                // 1 in between. For example, a timer of 0.9 gives (1 - 0.9)×5 = 0.5, and 0.1 gives
                // 5×0.1 = 0.5.
                if (Game.MenuMan.mMusicInfoTimer > 0.8f)
                {
                    alpha = (1 - Game.MenuMan.mMusicInfoTimer) * 5;
                }
                else if (Game.MenuMan.mMusicInfoTimer < 0.2f)
                {
                    alpha = 5 * Game.MenuMan.mMusicInfoTimer;
                }
                byte opac = (byte)(alpha * 255);

                Rectangle Outsrc = new Rectangle(850, 720, 430, 108);
                // When the current screen is hidden, the box moves up to y = 540 and everything
                // shrinks by 720/960. The width becomes 322, the height 108×720/960 = 81 in
                // integer arithmetic, and the text scale 0.375.
                if (Game.MenuMan.CurrentScreen.IsHidden)
                {
                    Outsrc.Y = 540;
                    scale = scale * 720 / 960;
                    Outsrc.Width = (int)(Outsrc.Width * 3.0f / 4.0f);
                    Outsrc.Height = (int)(Outsrc.Height * 720 / 960);
                }




                // Opens and closes its own batch with alpha blending, so it must be called while
                // FontSpriteBatch is not already begun.
                Game.MenuMan.FontSpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);

                Color tempcol = new Color(217, 229, 250, opac);
                // The highlight texture, tinted pale blue with the fade alpha, forms the box
                // behind the text.
                Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mHighL, Outsrc, tempcol);

                // The text starts 16 px in and 8 px down from the box corner. All three lines
                // carry the same fade alpha, and the artist line uses the darker colour.
                Vector2 pos = new Vector2(Outsrc.X + 16, Outsrc.Y + 8);
                Color curcol = new Color(Game.MenuMan.DeSelColour.R, Game.MenuMan.DeSelColour.G, Game.MenuMan.DeSelColour.B, opac);
                Color lescol = new Color(Game.MenuMan.DarkDeSelColour.R, Game.MenuMan.DarkDeSelColour.G, Game.MenuMan.DarkDeSelColour.B, opac);

                // Track, artist and label names come from parallel crowd arrays that share the
                // CurrentMusicTrack index, which must be valid in all three.
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, Game.GameMan.mCrowd.TrackNames[Game.GameMan.mCrowd.CurrentMusicTrack],
                    pos, curcol, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
                // Each line moves down by the font's line spacing times the current scale, so the
                // spacing shrinks with the text when the screen is hidden.
                pos.Y = pos.Y + Game.MenuMan.MenuText.LineSpacing * scale;
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, Game.GameMan.mCrowd.ArtistNames[Game.GameMan.mCrowd.CurrentMusicTrack],
                    pos, lescol, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
                pos.Y = pos.Y + Game.MenuMan.MenuText.LineSpacing * scale;
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, Game.GameMan.mCrowd.LabelNames[Game.GameMan.mCrowd.CurrentMusicTrack],
                    pos, curcol, 0, Vector2.Zero, scale, SpriteEffects.None, 0);

                Game.MenuMan.FontSpriteBatch.End();
            }
        }
    }
}
