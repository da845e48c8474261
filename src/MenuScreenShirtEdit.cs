/*
 * Drives the kit editor, stadium stand editor and cup result and option screens of the front end,
 * all sharing state through Game.MenuMan, Game.GameMan, Game.PitchRend and Game.GameCamera.
 * StripBodiesUpdate keeps a scaled player model animating at the pitch centre while the camera
 * circles it, and ShirtEditMenuUpdate runs it every frame. While the colour picker is open, pad
 * sticks move pointer fractions that are mixed into a colour and written to the edit strip field
 * chosen by mEditCol; otherwise default menu handling runs and the strip is copied back once the
 * screen changes. StadiumEditMenuUpdate aims the camera at the chosen stand with clamped look
 * angles, and the two render methods draw a scrolling results table and three league settings.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

namespace Lacrosse
{
   public partial class MenuScreen
   {
      #region strip bodies update function(
      /// <summary>
      /// Builds the front-end body lazily on the first call, then each frame advances its
      /// animation, places it at the pitch centre at ground level and puts the camera on a
      /// rotating, bobbing orbit whose look point is also swung around the centre.
      /// </summary>
      public void StripBodiesUpdate() //orbits the camera around the standing player
      {
         // The home team is flagged for a shirt re-render whenever a fresh body is made, so the
         // new model gets kit textures.
         if (Game.MenuMan.FEHomeBody == null)
         {
            Game.MenuMan.FEHomeBody = new Player(true);
            Game.GameMan.HomeTeam.NeedsShirtRenderUpdate = true;
         }

         Game.PitchRend.InitializeStandDefinitions();

         TimeSpan tRenderedDT;

            //move it

         TimeSpan tTime = Game.CurrentGameTime.ElapsedGameTime;

         // The same elapsed frame time is passed twice, once as ticks and once as seconds, because
         // UpdateTimers takes both forms.
         tRenderedDT = new TimeSpan(tTime.Ticks);
         Game.MenuMan.FEHomeBody.mAnimationPlayer.UpdateTimers(tRenderedDT, Game.CurrentGameTime.ElapsedGameTime.TotalSeconds);

         Matrix tUpdateMat;
         // M41 and M42 are the translation entries of an XNA row-vector matrix, so this scales the
         // model eight times and moves it to the pitch centre in X and Y.
         tUpdateMat = Matrix.CreateScale(8.0f, 8.0f, 8.0f);
         tUpdateMat.M41 = Game.PitchRend.WorldDims.X * 0.5f;
         tUpdateMat.M42 = Game.PitchRend.WorldDims.Y * 0.5f;
         Game.MenuMan.FEHomeBody.mAnimationPlayer.Update(ref tUpdateMat);

         // The kit is reassigned from the current home kit index every frame and the re-render
         // flag is raised, so a kit change shows on the model at once.
         Game.MenuMan.FEHomeBody.S = Game.GameMan.HomeTeam.TeamDefinition.Kits[Game.GameMan.HomeTeamKit];
         Game.GameMan.HomeTeam.NeedsShirtRenderUpdate = true;

         Vector3 tCamOffset = new Vector3(0, 4, 1);
         Vector3 tCamTarget = new Vector3(1.8f, 0, 0.5f);

         // The angle grows 0.3 radians per second, so one full orbit takes about 2π / 0.3 ≈ 21
         // seconds.
         Matrix tMat = Matrix.CreateRotationZ((float)Game.CurrentGameTime.TotalGameTime.TotalSeconds * 0.3f); ;

         tCamOffset = Vector3.Transform(tCamOffset, tMat);
         // The offset's Z starts at 1 and gains 1 + 0.5·sin, so the camera height above the target
         // swings between 1.5 and 2.5 units. At time 0 the offset is (0, 4, 2).
         tCamOffset.Z += 1.0f + 0.5f * (float)Math.Sin((float)Game.CurrentGameTime.TotalGameTime.TotalSeconds * 0.3f);

         tCamTarget = Vector3.Transform(tCamTarget, tMat);
         // The target is the pitch centre raised 0.5 plus the rotated (1.8, 0, 0.5), so the camera
         // looks at a point 1.0 high and about 1.9 units off the player, circling with it.
         Game.GameCamera.mTarget = new Vector3(Game.PitchRend.WorldDims.X * 0.5f, Game.PitchRend.WorldDims.Y * 0.5f, 0.5f) + tCamTarget;
         Game.GameCamera.mUp = new Vector3(0, 0, 1);
         Game.GameCamera.mPos = Game.GameCamera.mTarget + tCamOffset;
         Game.MenuMan.FEHomeBody.SetLocation(Matrix.CreateTranslation(Game.PitchRend.WorldDims.X * 0.5f, Game.PitchRend.WorldDims.Y * 0.5f, 0.0f));

      }
      #endregion

      #region shirt edit menu update
      /// <summary>
      /// Handles the shirt editor each frame: the player preview always runs, and pad input goes
      /// either to the colour picker or to normal menu navigation.
      /// </summary>
      public void ShirtEditMenuUpdate()
      {

         // This flag is raised on every update of this screen, before the Guide check, whether or
         // not anything was edited.
         Game.MenuMan.PotentialUnsavedChanges = true;

         // While the system Guide overlay is up, nothing else runs: no preview animation, picker
         // input or menu navigation.
         if (Guide.IsVisible)
         {
            return;
         }

         StripBodiesUpdate();

         // The picker has two stages: with mColPickActive true the stick moves the coarse hue
         // pointer, otherwise it moves the fine pointer in the shade square. A flips between the
         // stages and B closes the picker from either.
         if ( Game.MenuMan.mColorPickerActive )
         {
            // Every pad in the state array is read, so any controller can drive the picker, and
            // deflections from several pads add up in the same frame.
            for ( int i = 0; i < Game.CurrentPadState.Length; i++ )
            {
               if ( Game.MenuMan.mColPickActive )
               {
                  // Stick deflection is scaled by frame seconds, so a fully held stick crosses the
                  // whole 0 to 1 hue bar in one second; the result is clamped to that range.
                  Game.MenuMan.PointerXFrac += Game.CurrentPadState[i].ThumbSticks.Left.X * (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                  if ( Game.MenuMan.PointerXFrac < 0 )
                  {
                     Game.MenuMan.PointerXFrac = 0;
                  }
                  else if ( Game.MenuMan.PointerXFrac > 1 )
                  {
                     Game.MenuMan.PointerXFrac = 1;
                  }

                  // A button counts only on the frame it goes down (pressed now, not pressed in
                  // the last pad state), so holding it does not toggle again each frame.
                  if (    ( Game.CurrentPadState[i].Buttons.A == ButtonState.Pressed ) 
                       && ( Game.LastPadState[i].Buttons.A != ButtonState.Pressed ))
                  {
                     //back to fine picking
                     Game.MenuMan.mColPickActive = false;
                  }

                  if (    ( Game.CurrentPadState[i].Buttons.B == ButtonState.Pressed ) 
                        && ( Game.LastPadState[i].Buttons.B != ButtonState.Pressed ) )
                  {
                     //cancel
                     Game.MenuMan.mColorPickerActive = false;
                  }
               }
               else
               {
                  if (    ( Game.CurrentPadState[i].Buttons.A == ButtonState.Pressed ) 
                        && ( Game.LastPadState[i].Buttons.A != ButtonState.Pressed ) )
                  {
                     Game.MenuMan.mColPickActive = true;
                  }

                  if (    ( Game.CurrentPadState[i].Buttons.B == ButtonState.Pressed ) 
                        && ( Game.LastPadState[i].Buttons.B != ButtonState.Pressed ) )
                  {
                     //cancel
                     Game.MenuMan.mColorPickerActive = false;
                  }


                  Game.MenuMan.FinePointerXFrac += Game.CurrentPadState[i].ThumbSticks.Left.X * (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                  if ( Game.MenuMan.FinePointerXFrac < 0 )
                  {
                     Game.MenuMan.FinePointerXFrac = 0;
                  }
                  else if ( Game.MenuMan.FinePointerXFrac > 1 )
                  {
                     Game.MenuMan.FinePointerXFrac = 1;
                  }

                  // The stick's Y is subtracted because pushing up gives a positive value while
                  // this fraction grows downward in the square.
                  Game.MenuMan.FinePointerYFrac -= Game.CurrentPadState[i].ThumbSticks.Left.Y * (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                  if ( Game.MenuMan.FinePointerYFrac < 0 )
                  {
                     Game.MenuMan.FinePointerYFrac = 0;
                  }
                  else if ( Game.MenuMan.FinePointerYFrac > 1 )
                  {
                     Game.MenuMan.FinePointerYFrac = 1;
                  }
               }

               // Y is checked in both stages and calls SwapEditColour on its press edge.
               if (    ( Game.CurrentPadState[i].Buttons.Y == ButtonState.Pressed ) 
                    && ( Game.LastPadState[i].Buttons.Y != ButtonState.Pressed ) )
               {
                  SwapEditColour();
               }
            }


            //do some stuff
            float tColorFindXFrac = Game.MenuMan.PointerXFrac * 6.0f;
            // PointerXFrac·6 picks a segment of mBaseCols, and each channel is linearly
            // interpolated from entry k to k+1 by the fractional part. For example, 0.25 gives
            // 1.5, halfway between entries 1 and 2. Across the 0 to 1 range, indices from 0 and 1
            // up to 6 and 7 are read.
            Color tPreCol = new Color( (byte)( Game.MenuMan.mBaseCols[(int)tColorFindXFrac].R + ( tColorFindXFrac - Math.Floor(tColorFindXFrac) )
                                                                        * ( Game.MenuMan.mBaseCols[(int)(tColorFindXFrac)+1].R - Game.MenuMan.mBaseCols[(int)tColorFindXFrac].R ) )
                                     , (byte)( Game.MenuMan.mBaseCols[(int)tColorFindXFrac].G + ( tColorFindXFrac - Math.Floor(tColorFindXFrac) )
                                                                        * ( Game.MenuMan.mBaseCols[(int)(tColorFindXFrac)+1].G - Game.MenuMan.mBaseCols[(int)tColorFindXFrac].G ) )
                                     , (byte)( Game.MenuMan.mBaseCols[(int)tColorFindXFrac].B + ( tColorFindXFrac - Math.Floor(tColorFindXFrac) )
                                                                        * ( Game.MenuMan.mBaseCols[(int)(tColorFindXFrac)+1].B - Game.MenuMan.mBaseCols[(int)tColorFindXFrac].B ) ) );
            // Fine X blends from white at 0 to the hue at 1, and fine Y then scales toward black
            // at 1. For example, hue R = 200 with X = 0.5 and Y = 0.5 gives (255 − 0.5·55)·0.5 =
            // 113.75, stored as 113.
            Color tBaseCol = new Color( (byte)( ( 255.0f - Game.MenuMan.FinePointerXFrac*( 255.0f - tPreCol.R ) ) * ( 1.0f - Game.MenuMan.FinePointerYFrac ) ),
                                        (byte)( ( 255.0f - Game.MenuMan.FinePointerXFrac*( 255.0f - tPreCol.G ) ) * ( 1.0f - Game.MenuMan.FinePointerYFrac ) ),
                                        (byte)( ( 255.0f - Game.MenuMan.FinePointerXFrac*( 255.0f - tPreCol.B ) ) * ( 1.0f - Game.MenuMan.FinePointerYFrac ) ) );
            // The mixed colour is written every frame the picker is open, so the strip tracks the
            // pointer live. An mEditCol value outside these cases writes nothing.
            switch ( Game.MenuMan.mEditCol )
            {
               case MenuManager.ColorBeingEdited.eBaseShirt:
                  {
                     //base shirt
                     Game.MenuMan.EditStrip.BaseShirtColor = tBaseCol;
                     break;
                  }
               case MenuManager.ColorBeingEdited.eSecondShirt:
                  {
                     //second shirt
                     Game.MenuMan.EditStrip.ShirtColor = tBaseCol;
                     break;
                  }
               case MenuManager.ColorBeingEdited.eBaseShort:
                  {
                     //shorts
                     Game.MenuMan.EditStrip.BaseShortColor = tBaseCol;
                     break;
                  }
               case MenuManager.ColorBeingEdited.eSecondShort:
                  {
                     //shorts
                     Game.MenuMan.EditStrip.SecondShortColor = tBaseCol;
                     break;
                  }
               case MenuManager.ColorBeingEdited.eNumberCol:
                  {
                     //number
                     Game.MenuMan.EditStrip.NumberColor = tBaseCol;
                     // Only the number colour case also raises the home team re-render flag here.
                     Game.GameMan.HomeTeam.NeedsShirtRenderUpdate = true;
                     break;
                  }
               case MenuManager.ColorBeingEdited.eHelmetCol:
                  {
                     //helmet
                     Game.MenuMan.EditStrip.HelmetColor = tBaseCol;
                     break;
                  }
               case MenuManager.ColorBeingEdited.eSecondHelmetCol:
                  {
                     //helmet
                     Game.MenuMan.EditStrip.HelmetSecondColor = tBaseCol;
                     break;
                  }
               case MenuManager.ColorBeingEdited.eShaftCol:
                  {
                     //stick
                     Game.MenuMan.EditStrip.ShaftColor = tBaseCol;
                     break;
                  }
               case MenuManager.ColorBeingEdited.eHeadCol:
                  {
                     //stick
                     Game.MenuMan.EditStrip.HeadColor = tBaseCol;
                     break;
                  }
            }
         }
         else 
         {
            // Without the picker, normal menu handling runs. If that moves the menu to another
            // screen, the edited strip is copied back on that same frame, so the copy happens
            // once, on leaving.
            DefaultUpdate();

            if ( Game.MenuMan.CurrentScreen != Game.MenuMan.ShirtEditMenu )
            {
               Game.MenuMan.CopyEditedStripBack();
            }
         }
      }
      #endregion


      #region stadium edit menu render
      /// <summary>
      /// The bool argument is not used; the screen is drawn by the default renderer alone.
      /// </summary>
      public void StadiumEditMenuRender(bool ignored)
      {
         DefaultRender(false);
      }
      #endregion
      #region stadium edit menu update
      /// <summary>
      /// Points the camera at the stand chosen by CurrentStandBeingEdited from a fixed spot, then
      /// turns the view direction by the stored look angles. The angles are changed by input
      /// afterwards, so new input shows from the next frame.
      /// </summary>
      public void StadiumEditMenuUpdate()
      {
         Game.PitchRend.InitializeStandDefinitions();

         // The target starts at the translation of the edited stand's location matrix and is later
         // replaced by the rotated direction.
         Game.GameCamera.mTarget = Game.PitchRend.StandVals[Game.MenuMan.CurrentStandBeingEdited].LocMat.Translation;
         Game.GameCamera.mUp = new Vector3(0,0,1);

         // CamRot.Y is the tilt. Stands 0 and 1 tilt about the X axis with opposite signs, and
         // stands 2 and 3 tilt about the Y axis with opposite signs. Any index other than 1, 2 or
         // 3 takes the stand 0 setup.
         Matrix tRotMat = Matrix.CreateRotationX( Game.MenuMan.CamRot.Y );
         switch ( Game.MenuMan.CurrentStandBeingEdited )
         {
            // Stands 0 and 1 share the same eye point, above the pitch centre at height 15; only
            // the tilt sign differs.
            case 0:
            default:
               {
                  //North
                  Game.GameCamera.mPos.X = Game.PitchRend.WorldDims.X * 0.5f;
                  Game.GameCamera.mPos.Y = Game.PitchRend.WorldDims.Y * 0.5f;
                  Game.GameCamera.mPos.Z = 15;
                  break;
               }
            case 1:
               {
                  //South
                  Game.GameCamera.mPos.X = Game.PitchRend.WorldDims.X * 0.5f;
                  Game.GameCamera.mPos.Y = Game.PitchRend.WorldDims.Y * 0.5f;
                  Game.GameCamera.mPos.Z = 15;
                  tRotMat = Matrix.CreateRotationX( -Game.MenuMan.CamRot.Y );
                  break;
               }
            case 2:
               {
                  //East
                  Game.GameCamera.mPos.X = Game.PitchRend.WorldDims.X * 0.5f - 20;
                  Game.GameCamera.mPos.Y = Game.PitchRend.WorldDims.Y * 0.5f;
                  Game.GameCamera.mPos.Z = 15;

                  tRotMat = Matrix.CreateRotationY( Game.MenuMan.CamRot.Y );
                  break;
               }
            case 3:
               {
                  //West
                  Game.GameCamera.mPos.X = Game.PitchRend.WorldDims.X * 0.5f + 20;
                  Game.GameCamera.mPos.Y = Game.PitchRend.WorldDims.Y * 0.5f;
                  Game.GameCamera.mPos.Z = 15;
                  tRotMat = Matrix.CreateRotationY( -Game.MenuMan.CamRot.Y );
                  break;
               }
         }

         // The vector from eye to stand is turned about Z by −CamRot.X (pan) and then by the tilt.
         // Pure rotations keep its length, so the new target stays as far from the eye as the
         // stand.
         Vector3 tDir = Game.GameCamera.mTarget - Game.GameCamera.mPos;
         Matrix tZMat = Matrix.CreateRotationZ( -Game.MenuMan.CamRot.X );
         tDir = Vector3.Transform( tDir, tZMat );
         tDir = Vector3.Transform( tDir, tRotMat );

         Game.GameCamera.mTarget = Game.GameCamera.mPos + tDir;

         // Each held direction changes its angle at 1 radian per second. Pan is clamped to ±0.75
         // radians and tilt to ±0.3 radians.
         if ( Game.MenuMan.OtherLeftPressed() )
         {
            Game.MenuMan.CamRot.X -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
            if ( Game.MenuMan.CamRot.X < -0.75 )
            {
               Game.MenuMan.CamRot.X = -0.75f;
            }
         }

         if ( Game.MenuMan.OtherRightPressed() )
         {
            Game.MenuMan.CamRot.X += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
            if ( Game.MenuMan.CamRot.X > 0.75 )
            {
               Game.MenuMan.CamRot.X = 0.75f;
            }
         }

         if ( Game.MenuMan.OtherUpPressed() )
         {
            Game.MenuMan.CamRot.Y -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
            if ( Game.MenuMan.CamRot.Y < -0.3 )
            {
               Game.MenuMan.CamRot.Y = -0.3f;
            }
         }

         if ( Game.MenuMan.OtherDownPressed() )
         {
            Game.MenuMan.CamRot.Y += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
            if ( Game.MenuMan.CamRot.Y > 0.3 )
            {
               Game.MenuMan.CamRot.Y = 0.3f;
            }
         }

         DefaultUpdate();
         Game.PitchRend.InitializeStandDefinitions();
      }
      #endregion

      /// <summary>
      /// Draws the competition results, one row per game and at most eight rows, scrolled by
      /// ScrollPos, with a scroll bar when there are more games than fit. The bool argument is not
      /// used.
      /// </summary>
      public void CupResultsRender( bool ignored )
      {
         DefaultRender( false );

         // Integer division: 7 teams gives 3 rows, 8 teams gives 4.
         int tGamesPlayed = Game.MenuMan.TeamsInComp.Count / 2;

         Vector2 tPos = new Vector2( GetRenderWidth() * 0.5f - 300, 200.0f );

         float tInnerPadding = 20.0f;
         // Home names are right-aligned to end 140 units left of the centre, and away names start
         // 140 units right of it, leaving the middle for icons and score.
         float tHomeInnerX   = GetRenderWidth() * 0.5f - tInnerPadding - 120;
         float tAwayInnerX   = GetRenderWidth() * 0.5f + tInnerPadding + 120;

         Vector2 soScorePos = new Vector2(0,0);

         Rectangle tIconPos = new Rectangle( 0, 0, 80, Game.MenuMan.DirtyEgo.LineSpacing );

         Vector2 tScorePos = new Vector2( GetRenderWidth() * 0.5f, 200 );

         Game.MenuMan.FontSpriteBatch.Begin();

         Vector2 parsedTemp = new Vector2(0,0);
         Color tColor = Game.MenuMan.DeSelColour;

         int maxDisplay = 8;

         int iOut = 0;
         int iInLoop = 0;

         if ( Game.MenuMan.ScrollPos < 0 )
         {
            Game.MenuMan.ScrollPos = 0;
         }

         int overScrollAmount = tGamesPlayed - maxDisplay;

         // ScrollPos·6 is the number of rows to skip, clamped to the overflow. For example, 12
         // games give an overflow of 4; ScrollPos 1 gives 6 > 5, so 4 rows are skipped and
         // ScrollPos is reset to 4/6. ScrollPos 0.5 skips 3.
         if ( Game.MenuMan.ScrollPos * 6 > overScrollAmount + 1 )
         {
            iInLoop = overScrollAmount;
            Game.MenuMan.ScrollPos = overScrollAmount / 6.0f;
         }
         else
         {
            iInLoop = (int)( Game.MenuMan.ScrollPos * 6 );
         }

         //draw scroll bar when there are more games than fit
         if ( tGamesPlayed > maxDisplay )
         {
            //draw
            Color tParentCol = Color.White;
            Color tFilterCol = new Color( (byte)181, (byte)178, (byte)150, (byte)150 );

            Rectangle rFullScroll;
            rFullScroll = new Rectangle();
            rFullScroll.Width = Game.MenuMan.DirtyEgo.LineSpacing;
            // The track is as tall as eight rows at 1.8 line spacings each and one line spacing
            // wide, placed two widths from the right edge.
            rFullScroll.Height = (int)( Game.MenuMan.DirtyEgo.LineSpacing * 1.8f * maxDisplay );
            rFullScroll.X = (int)(GetRenderWidth() - rFullScroll.Width * 2);
            rFullScroll.Y = (int)(tPos.Y);


            Game.MenuMan.FontSpriteBatch.Draw( Game.MenuMan.ScrollBar, rFullScroll, tFilterCol );


            // The thumb is 0.8 of the track's width and is shifted by a tenth of it, so it sits
            // centred. Its height is the visible share of the games, and its offset is the skipped
            // share. With 12 games and 4 skipped, it is 2/3 of the track tall and starts 1/3 down,
            // reaching the bottom.
            rFullScroll.Width = (int)( rFullScroll.Width * 0.8f );
            rFullScroll.Height = (int)( rFullScroll.Height * (float)maxDisplay / tGamesPlayed );
            rFullScroll.X = rFullScroll.X + (int)( rFullScroll.Width / 8f );
            float tScrollPercent = (float)iInLoop / (float)tGamesPlayed;

            rFullScroll.Y = rFullScroll.Y + (int)( tScrollPercent * Game.MenuMan.DirtyEgo.LineSpacing * 1.8f * maxDisplay );

            Game.MenuMan.FontSpriteBatch.Draw( Game.MenuMan.ScrollBar, rFullScroll, tParentCol );
         }

         // The first iInLoop games are passed over by counting down, then up to maxDisplay rows
         // are drawn. Each row steps 1.6 line spacings down: two half steps, with an optional OT
         // label between them.
         for ( int i = 0; i < tGamesPlayed; i++ )
         {
            if ( iInLoop > 0 )
            {
               iInLoop--;
            }
            else if ( iOut < maxDisplay )
            {
               iOut++;

               //this div starts first line
               tScorePos.Y = tPos.Y;
               soScorePos.Y = tPos.Y;

               //start with Home Team
               parsedTemp = Game.MenuMan.DirtyEgo.MeasureString( Game.MenuMan.TeamsInComp[Game.MenuMan.CompResults[i].HomeTeamIndex].TeamName );
               // The name's measured width is subtracted so its right edge lands on tHomeInnerX.
               // The 80-wide icon then sits just right of it, from +10.
               tPos.X = tHomeInnerX - parsedTemp.X;

               //Draw HomeTeam
               Game.MenuMan.FontSpriteBatch.DrawString( Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString( Game.MenuMan.DirtyEgo, Game.MenuMan.TeamsInComp[Game.MenuMan.CompResults[i].HomeTeamIndex].TeamName )
                                                               , tPos, tColor );
               //draw its icon
               tIconPos.X = (int)tHomeInnerX + 10;
               tIconPos.Y = (int)tPos.Y;
               Game.MenuMan.FontSpriteBatch.Draw( Game.MenuMan.TeamsInComp[Game.MenuMan.CompResults[i].HomeTeamIndex].IconTex, tIconPos, Color.White );


               //draw Away team
               if ( ( i * 2 + 1 ) >= Game.MenuMan.TeamsInComp.Count ) //an odd number of teams leaves a bye at the end
               {
                  //there are not enough teams to fill the last bye so this line includes a bye
                  parsedTemp = Game.MenuMan.DirtyEgo.MeasureString( "Bye" );
                  soScorePos.X = tAwayInnerX - parsedTemp.X;

                  //Draw Bye
                  Game.MenuMan.FontSpriteBatch.DrawString( Game.MenuMan.DirtyEgo, "Bye", soScorePos, tColor );
               }
               else
               {
                  //Draw Score
                  parsedTemp = Game.MenuMan.DirtyEgo.MeasureString( Game.MenuMan.CompResults[i].HomeScore.ToString() + "-" + Game.MenuMan.CompResults[i].AwayScore.ToString() );
                  // The score text is centred on the screen. The away icon spans from 90 to 10
                  // left of tAwayInnerX, mirroring the home icon.
                  tScorePos.X = GetRenderWidth() * 0.5f - ( parsedTemp.X ) * 0.5f;
                  Game.MenuMan.FontSpriteBatch.DrawString( Game.MenuMan.DirtyEgo, Game.MenuMan.CompResults[i].HomeScore.ToString() + "-" + Game.MenuMan.CompResults[i].AwayScore.ToString()
                                                               , tScorePos, tColor );

                  //draw its icon
                  tIconPos.X = (int)tAwayInnerX - 90;
                  tIconPos.Y = (int)tPos.Y;
                  Game.MenuMan.FontSpriteBatch.Draw( Game.MenuMan.TeamsInComp[Game.MenuMan.CompResults[i].AwayTeamIndex].IconTex, tIconPos, Color.White );


                  //Draw AwayTeam
                  soScorePos.X = tAwayInnerX;
                  Game.MenuMan.FontSpriteBatch.DrawString( Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString( Game.MenuMan.DirtyEgo, Game.MenuMan.TeamsInComp[Game.MenuMan.CompResults[i].AwayTeamIndex].TeamName )
                                                                  , soScorePos, tColor );
               }

               //move a bit further
               tPos.Y += Game.MenuMan.DirtyEgo.LineSpacing * 0.8f;
               // Games that went to extra time get a centred OT label at 0.7 scale on the half
               // line beneath the row.
               if ( Game.MenuMan.CompResults[i].ExtraTimePlayed )
               {
                  //Draw indicator
                  parsedTemp = Game.MenuMan.DirtyEgo.MeasureString( "OT" );
                  tPos.X = GetRenderWidth() * 0.5f - ( parsedTemp.X ) * 0.5f;
                  Game.MenuMan.FontSpriteBatch.DrawString( Game.MenuMan.DirtyEgo, "OT"
                                                                  , tPos, tColor, 
                                                                  0.0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0.0f );
               }

               tPos.Y += Game.MenuMan.DirtyEgo.LineSpacing * 0.8f;
            }
         }

         // Prompts are drawn inside the same sprite batch, so they must come before End.
         RenderPrompts( (int)ePromptFlags.eProceedFlags, false, Game.MenuMan.FontSpriteBatch, 0.0f );

         Game.MenuMan.FontSpriteBatch.End();
      }

      /// <summary>
      /// Draws three league settings in a column 400 right of the centre: team count, teams per
      /// bracket and regular-season games, each one text line below the last. The bool argument is
      /// not used.
      /// </summary>
      public void CupOptionsRender( bool ignored )
      {
         DefaultRender( false );

         Vector2 tPos = new Vector2( GetRenderWidth() * 0.5f + 400, 196.0f );

         Game.MenuMan.FontSpriteBatch.Begin();
         int iItems = 0;
         // Only the first item of the current screen is read. Its selection state picks the
         // highlight or deselected colour for each value drawn below.
         MenuItem pItem = Game.MenuMan.CurrentScreen.Items[iItems++];
         if ( pItem.IsSelected  )
         {
            Game.MenuMan.FontSpriteBatch.DrawString( Game.MenuMan.MenuText, Game.MenuMan.CurrLeagueCompInfo.NumTeams.ToString(), tPos, Game.MenuMan.HeadColour );
         }
         else
         {
            Game.MenuMan.FontSpriteBatch.DrawString( Game.MenuMan.MenuText, Game.MenuMan.CurrLeagueCompInfo.NumTeams.ToString(), tPos, Game.MenuMan.DeSelColour );
         }

         tPos.Y += Game.MenuMan.MenuText.LineSpacing;
         if ( pItem.IsSelected  )
         {
            Game.MenuMan.FontSpriteBatch.DrawString( Game.MenuMan.MenuText, Game.MenuMan.CurrLeagueCompInfo.NumTeamsInBracket.ToString(), tPos, Game.MenuMan.HeadColour );
         }
         else
         {
            Game.MenuMan.FontSpriteBatch.DrawString( Game.MenuMan.MenuText, Game.MenuMan.CurrLeagueCompInfo.NumTeamsInBracket.ToString(), tPos, Game.MenuMan.DeSelColour );
         }

         tPos.Y += Game.MenuMan.MenuText.LineSpacing;
         if ( pItem.IsSelected  )
         {
            Game.MenuMan.FontSpriteBatch.DrawString( Game.MenuMan.MenuText, Game.MenuMan.CurrLeagueCompInfo.NumRegularSeasonGames.ToString(), tPos, Game.MenuMan.HeadColour );
         }
         else
         {
            Game.MenuMan.FontSpriteBatch.DrawString( Game.MenuMan.MenuText, Game.MenuMan.CurrLeagueCompInfo.NumRegularSeasonGames.ToString(), tPos, Game.MenuMan.DeSelColour );
         }

         tPos.Y += Game.MenuMan.MenuText.LineSpacing;

         Game.MenuMan.FontSpriteBatch.End();

      }
   }
}
