/*
 * Draws the in-match heads-up display over the 3D scene through one SpriteBatch, reading live
 * match state from the global Game managers every frame. Render is the per-frame entry point and
 * picks a mode: a network error panel, the replay overlay, the full-screen stat table, or the
 * normal HUD with score strip, clocks, goal overlay, face-off prompt and debug text. The timers
 * held here (score overlay, face-off fade, stat display) only advance inside Render and Update
 * using the frame's elapsed time, so both must run every frame. LoadGraphicsContent must run
 * before Render, and ReSet must run after fonts are loaded and both teams are set, because it
 * caches text measurements the HUD uses for layout.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
namespace Lacrosse
{
    public class OSDRenderer
	{
		/// <summary>
		/// When true, Render draws the two-thumbstick visualiser instead of the HUD; nothing in
		/// this class sets it.
		/// </summary>
		private bool RecordingVid = false;
		/// <summary>
		/// Created in LoadGraphicsContent. Each Render path calls Begin and End on it, and the
		/// private helpers draw into it only between those calls.
		/// </summary>
		public SpriteBatch FontSpriteBatch = null;
		
		public Texture2D BackTex = null;
        public Texture2D PlayerIconTex = null;
		
		/// <summary>
		/// Negative means the goal overlay is hidden. DisplayScoreOverlay sets it to 0, and
		/// RenderScoreOverlay counts it up in seconds and hides the overlay once it passes 3.
		/// </summary>
		public float mScoreDisplayTimer = -1.0f;
		/// <summary>
		/// Same convention as the score timer, but here it is only set and read, through
		/// DisplayCardOverlay and IsCardDisplayActive.
		/// </summary>
		public float mCardDisplayTimer = -1.0f;
		
		public Texture2D VidControlsPaused = null;
		public Texture2D VidControlsPlaying = null;
        public Texture2D mCircleTex = null;
        public Texture2D mMiniMapPitch = null;
        public Texture2D mMiniMapPlayerMarker = null;
        public Texture2D mShirtLineTex = null;
		
		public float mGoalAlpha = 0;
		public float mGoalAngle = 0;
		public float mGoalRad = 1;

        public bool mDisplayStats = false;
		public bool mDisplayFaceOffTimers = false;
		public bool mDisplayFaceOffPrompt = false;
		/// <summary>
		/// Fade level of the face-off prompt. Drawing clamps it to 1, so any value between 1 and 5
		/// acts as a hold time at full opacity.
		/// </summary>
		private float mFaceOffAlphaLevel			= 0.0f;

		/// <summary>
		/// This and the two team-name sizes below are cached by ReSet and already multiplied by
		/// BigFactor, so layout code must not scale them by BigFactor again.
		/// </summary>
		private Vector2 mTimeStringMeasure = new Vector2(0,0);
		private Vector2 mHomeTeamNameMeasure = new Vector2(0,0);
		private Vector2 mAwayTeamNameMeasure = new Vector2(0,0);
		/// <summary>
		/// Pixel width above which the goal overlay shrinks a team name, scaled to fit.
		/// </summary>
		public float MaxTeamNameLength = 600;
		public float MaxPlayerNameLength = 300;
        /// <summary>
        /// Inset in pixels from the screen edges, used for the score strip, debug text and
        /// full-screen panels.
        /// </summary>
        private Vector2 Margins = new Vector2(50, 40 );
		/// <summary>
		/// Indexed by QuartersPlayed, so only values 0 to 5 are valid. Index 4 is also shown for
		/// training matches after the first period, and index 5 draws nothing.
		/// </summary>
		private string[] QuarterNames = {" 1ST" , " 2ND", " 3RD", " 4TH", " OT", "" };
		/// <summary>
		/// While true, Render shows only the stat table and Update watches for it to be dismissed.
		/// </summary>
		private bool mStatDisplayActive = false;
		private float mStatDisplayTime = 0;

		public bool mDisplayCamOffsets = false;
		public bool mDisplayFPS = false;
		
		/// <summary>
		/// Ignored in network games. Zeroing the time makes Update's six-second auto-close count
		/// from this call.
		/// </summary>
		public void DisplayStatOverlay()
		{
			if(!Game.GameMan.NetworkGame)
			{
				mStatDisplayActive = true;
				mStatDisplayTime = 0;
			}
		}
		public bool IsStatDisplayActive()
		{
			return mStatDisplayActive;
		}
		
		/// <summary>
		/// Starts the goal overlay from its slide-in. RenderScoreOverlay does the rest.
		/// </summary>
		public void DisplayScoreOverlay()
		{
			mScoreDisplayTimer = 0;
		}
		
		public void DisplayCardOverlay()
		{
			mCardDisplayTimer = 0;
		}
		
		/// <summary>
		/// Hides the score and card overlays, closes the stat table and re-measures the clock and
		/// team-name strings. Team names pass through GetSafeString first, so the cached widths
		/// match the text that is drawn.
		/// </summary>
		public void
		ReSet()
		{
			mScoreDisplayTimer = -1.0f;
			mCardDisplayTimer = -1.0f;
			
			// "00:00" is measured as the clock's reference width, so the clock stays in one place
			// whatever digits it shows.
			mTimeStringMeasure = Game.MenuMan.BigDirtyEgo.MeasureString("00:00")*Game.MenuMan.BigFactor;
			mHomeTeamNameMeasure = Game.MenuMan.BigDirtyEgo.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, Game.GameMan.HomeTeam.TeamDefinition.TeamName))*Game.MenuMan.BigFactor;
			mAwayTeamNameMeasure = Game.MenuMan.BigDirtyEgo.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, Game.GameMan.AwayTeam.TeamDefinition.TeamName))*Game.MenuMan.BigFactor;
			
			mStatDisplayActive = false;
		}
		
		/// <summary>
		/// Loads every HUD texture by content path and builds the SpriteBatch. A missing asset
		/// throws from ContentManager.Load.
		/// </summary>
		public void
		LoadGraphicsContent(ContentManager ContentMan)
		{
			VidControlsPaused = ContentMan.Load<Texture2D>("Gfx/OSD/VidControlsPlay");
			VidControlsPlaying = ContentMan.Load<Texture2D>("Gfx/OSD/VidControls");
			
			BackTex = ContentMan.Load<Texture2D>("Gfx/FE/Back");
            PlayerIconTex = ContentMan.Load<Texture2D>("Gfx/FE/PlayerIcon");
            mMiniMapPitch = ContentMan.Load<Texture2D>("Gfx/OSD/Pitch");
            mMiniMapPlayerMarker = ContentMan.Load<Texture2D>("Gfx/OSD/playermarker");
			mCircleTex = ContentMan.Load<Texture2D>("Gfx/Pads/Circle");
            mShirtLineTex = ContentMan.Load<Texture2D>("Gfx/OSD/ShirtLine");
			
			FontSpriteBatch = new SpriteBatch(Game.graphics.GraphicsDevice);
		}
        private void RenderSinnerList(float BaseX, List<Player> SinList)
        {


        }
		private void RenderSinBinTimers()
		{
            return;
        }
		
		public void 
		ClearFaceOffAlphaLevel()
		{
			mFaceOffAlphaLevel = 0.0f;
		}
		/// <summary>
		/// Draws the panel that says who a network game is waiting for, or else the face-off prompt
		/// with its fade and blink. Render calls it after RenderScoreOverlay, which zeroes the fade
		/// level while a goal overlay is up, so the prompt stays hidden behind it.
		/// </summary>
		private void 
		RenderFaceOffTimers()
		{
			// In a network game, until every gamer reports ready, a 600 by 400 panel centred on
			// the screen replaces the prompt.
			if(Game.GameMan.NetworkGame && !Game.GameMan.GameNet.EverybodyReady())
			{
				Rectangle Back = new Rectangle();
				Back.X = (int)(Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth*0.5f)-300;
				Back.Y = 180;
				Back.Width = 600;
				Back.Height = 400;
				Game.MenuMan.RealRenderBack(ref FontSpriteBatch, Back, 0.5f);
				
				string Temp;
				Vector2 Measure;
				
				Temp = "Waiting for:";
				Measure = Game.MenuMan.MenuText.MeasureString(Temp);
				Vector2 Loc = new Vector2(Back.X + Back.Width/2 - Measure.X/2 , Back.Y + 60);
				FontSpriteBatch.DrawString(Game.MenuMan.MenuText, Temp, Loc, Color.White);
				Loc.Y += Game.MenuMan.MenuText.LineSpacing;
				
				// Only gamers not yet ready are listed, one centred gamertag per line, under the
				// heading.
				foreach (NetworkGamer G in Game.GameMan.GameNet.NetSession.AllGamers)
				{
					if(!G.IsReady)
					{
						Temp = G.Gamertag;
						Measure = Game.MenuMan.MenuText.MeasureString(Temp);
						Loc.X = Back.X + Back.Width/2 - Measure.X/2 ;
						FontSpriteBatch.DrawString(Game.MenuMan.MenuText, Temp, Loc, Color.White);
						Loc.Y += Game.MenuMan.MenuText.LineSpacing;
					}
				}
				// Returning here leaves the fade level untouched while the game waits for gamers.
				return;
			}
			
			
			// The level always falls by 1 per second. While the prompt is wanted it also rises by
			// 3 per second, a net gain of 2, until it reaches 5. Once the prompt is no longer
			// wanted, a level of 5 stays fully opaque for about 4 seconds and then fades out over
			// the last second.
			if(mFaceOffAlphaLevel > 0)
			{
				mFaceOffAlphaLevel -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
			}
			if (mDisplayFaceOffTimers || mDisplayFaceOffPrompt)
			{
				if(mFaceOffAlphaLevel < 5)
				{
					mFaceOffAlphaLevel += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds*3;
				}
			}
			
			// Nothing is drawn once the level is zero or below, and the face-off state is checked
			// only after this.
			if (mFaceOffAlphaLevel <= 0.0f)
			{
				return;
			}
			Vector2 Start = new Vector2();
			
			float Alpha = mFaceOffAlphaLevel;
			if(Alpha > 1.0f)
			{
				Alpha = 1.0f;
			}
			Color WhiteColour = Color.White;
			// Example: a level of 0.5 gives an alpha byte of 127, so the text is half transparent.
			WhiteColour.A = (byte)(255*Alpha);
			
			if(Game.GameMan.GameState == GameManager.eGameState.FaceOff)
			{
				Rectangle PressStartRect = new Rectangle();
				PressStartRect.X = (int)(Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth*0.5f)-80;
				PressStartRect.Y = 180;
				PressStartRect.Width = 160;
				PressStartRect.Height = 40+(int)(Game.MenuMan.MenuText.LineSpacing*0.75f);
				Game.MenuMan.RealRenderBack(ref FontSpriteBatch, PressStartRect, Alpha*0.5f);
				
				// Without the prompt flag, the word "Down" is drawn at 0.75 scale, centred on the
				// screen's middle through its measured width.
				if(!mDisplayFaceOffPrompt)
				{
                    const float TextScale = 0.75f;

                    Start.X = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth * 0.5f;
                    Start.Y = 200;
                    Vector2 StringDims = Game.MenuMan.MenuText.MeasureString("Down");
                    Start.X = Start.X - StringDims.X * 0.5f * TextScale;

                    FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Down", Start, WhiteColour, 0.0f, Vector2.Zero, TextScale, SpriteEffects.None, 0.0f);
				}
				else
				{
					
					// The fractional part of twice the game time gives a phase that repeats twice
					// a second.
					double BlinkPhase;
					BlinkPhase = Game.CurrentGameTime.TotalGameTime.TotalSeconds*2;
					BlinkPhase -= (int)(Game.CurrentGameTime.TotalGameTime.TotalSeconds*2);
					
					// Adding 0.5 and clamping to 0 to 1 keeps the button visible while the sine is
					// above -0.5, about two thirds of each cycle, and makes it fully opaque near
					// the top of the wave.
					float PressButtonScale = (float)Math.Sin(BlinkPhase*Math.PI*2);
					
					PressButtonScale += 0.5f;
					if(PressButtonScale < 0)
					{
						PressButtonScale = 0;
					}
					if(PressButtonScale > 1)
					{
						PressButtonScale = 1;
					}
					
					if(PressButtonScale > 0)
					{
						// Turns the backdrop rectangle into a square as tall as the box and
						// centred in it, so the A button keeps its shape.
						PressStartRect.X += (PressStartRect.Width - PressStartRect.Height)/2;
						PressStartRect.Width = PressStartRect.Height;
						FontSpriteBatch.Draw(Game.MenuMan.mAButtonTex,PressStartRect, new Color(1.0f,1.0f,1.0f,PressButtonScale));
					}
				}
			}
		}
		
		/// <summary>
		/// Runs every frame. While the stat table is shown, it closes the table and starts the
		/// period's commentary either after 6 seconds when neither team has a human player, or when
		/// a controller's button bit 1 goes from up to down this frame.
		/// </summary>
		public void Update()
		{
			if(mStatDisplayActive)
			{
				mStatDisplayTime += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
				
				if(Game.GameMan.HomeTeam.NumHumanPlayers + Game.GameMan.AwayTeam.NumHumanPlayers == 0 && mStatDisplayTime > 6.0f)
				{
					mStatDisplayActive = false;
					Game.GameMan.PlayStartOfQCommentary();
				}
				
				for (int I = 0; I < Game.GameMan.Controllers.Length; I++)
				{
                    // The test needs the button up in the previous state, so a button held down
                    // since before the table opened does not close it.
                    if ((Game.GameMan.Controllers[I].PadState.ButState & 1) > 0 &&
                        (Game.GameMan.Controllers[I].LastPadState.ButState & 1) == 0)
					{
						mStatDisplayActive = false;
						Game.GameMan.PlayStartOfQCommentary();
					}
				}
				
			}
			return;
		}
		
		public void
		Init()
		{
		}
		
		
		public bool IsCardDisplayActive()
		{
			if(mCardDisplayTimer < 0)
			{
				return false;
			}
			return true;
		}
		
		
		/// <summary>
		/// True at half time or full time, and also during the pause before a set piece that will
		/// lead to one of them.
		/// </summary>
		private bool AtEndOfQuarter()
		{
			if(Game.GameMan.GameState == GameManager.eGameState.HalfTime || Game.GameMan.GameState == GameManager.eGameState.FullTime)
			{
				return true;
			}
			if(Game.GameMan.GameState == GameManager.eGameState.DelayBeforeSetPiece)
			{
				if(Game.GameMan.mSetPiece == GameManager.eGameState.HalfTime || Game.GameMan.mSetPiece == GameManager.eGameState.FullTime)
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Draws the band that slides in after a goal. It shows the score, or a mode-specific
		/// count, then the scorer with a head shot and any assist. It also advances its timer and
		/// starts the replay once the band is done.
		/// </summary>
		private void
		RenderScoreOverlay()
		{
			if(mScoreDisplayTimer < 0)
			{
				return;
			}
			
			Color WhiteColour = Color.White;
			
			// Keeps the face-off prompt hidden while this overlay is on screen.
			mFaceOffAlphaLevel = 0.0f;
			
			// At full time the timer stops rising once it is at least 2. It never reaches the
			// 3-second exit, so the result stays up, and Render's Proceed prompt, shown once the
			// timer passes 1.8, stays with it.
			if(Game.GameMan.GameState == GameManager.eGameState.FullTime)
			{
				if(mScoreDisplayTimer < 2.0f)
				{
					mScoreDisplayTimer += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
				}
			}
			else
			{
				mScoreDisplayTimer += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
			}
			// After 3 seconds the overlay closes. The goal replay starts only if the period is not
			// ending and the match is not a training match.
			if(mScoreDisplayTimer > 3.0f)
			{
				if(!AtEndOfQuarter() && !Game.GameMan.IsTrainingMatch())
				{
					Game.ReplayMan.StartPlayback(false);
				}
				mScoreDisplayTimer = -1;
				return;
			}
			// The band slides in from the left. At timer 0 the offset is -1.5 screen widths, and
			// it reaches 0 at 1.5 seconds. A positive offset would need a timer above 3.5 to pass
			// the 2-width test, which the 3-second exit prevents, so from 1.5 seconds the band
			// holds still.
			float OffsetX = (mScoreDisplayTimer-1.5f)*Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth;
			if(OffsetX > 0)
			{
				if(OffsetX > 2.0f*Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth)
				{
					OffsetX-=2.0f*Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth;
				}
				else
				{
					OffsetX = 0;
				}
			}
			
			
			Rectangle Back = new Rectangle();
			
			Vector2 Loc = new Vector2();
			
			Vector2 Start = new Vector2(0,0);
			
			// The band's top sits 150 px above 80% of the screen height. Its backdrop is 400 px
			// wider than the screen, so its ends stay hidden off-screen.
			float StartY = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferHeight*0.8f - 150;
			
			float TeamSize = 0.8f;
			float OtherSize = 0.6f;
			
			
			Back.X = (int)(-200+OffsetX);
			
			Back.Y = (int)StartY;
			Back.Width = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth+400;
			Back.Height = 5*Game.MenuMan.DirtyEgo.LineSpacing;
			
			Game.MenuMan.RealRenderBack(ref FontSpriteBatch, Back, 0.5f);
			
			if(Game.GameMan.GameType == GameManager.eGameTypes.PassingGame)
			{
				Vector2 Measure = Game.MenuMan.BigDirtyEgo.MeasureString(Game.GameMan.NumPassGamePassesMade + " Target Passes Completed")*Game.MenuMan.BigFactor;
				Loc.X = OffsetX + Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth*0.5f - Measure.X*0.5f;
				Loc.Y = StartY + 10;
				FontSpriteBatch.DrawString(Game.MenuMan.BigDirtyEgo,Game.GameMan.NumPassGamePassesMade + " Target Passes Completed", Loc, WhiteColour,(0.0f), Vector2.Zero,Game.MenuMan.BigFactor, SpriteEffects.None, 0.0f);
			}
			else if(Game.GameMan.GameType == GameManager.eGameTypes.TenShotGame)
			{
				// Shows half the home score as the count of two-point shots.
				Vector2 Measure = Game.MenuMan.BigDirtyEgo.MeasureString((Game.GameMan.HomeTeam.TeamScore/2) + " Two Point Shots")*Game.MenuMan.BigFactor;
				Loc.X = OffsetX + Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth*0.5f - Measure.X*0.5f;
				Loc.Y = StartY + 10;
				FontSpriteBatch.DrawString(Game.MenuMan.BigDirtyEgo,(Game.GameMan.HomeTeam.TeamScore/2) + " Two Point Shots", Loc, WhiteColour,(0.0f), Vector2.Zero,Game.MenuMan.BigFactor, SpriteEffects.None, 0.0f);
			}
			else
			{
				Vector2 Measure;
				// Both scores sit 32 px either side of the screen's centre, with the home score
				// right-aligned through its measured width.
				Measure = Game.MenuMan.BigDirtyEgo.MeasureString(Game.GameMan.HomeTeam.TeamScoreString)*Game.MenuMan.BigFactor*TeamSize;
			
				Loc.X = OffsetX + Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth*0.5f - 32 - Measure.X;
				Loc.Y = StartY + 10;
				FontSpriteBatch.DrawString(Game.MenuMan.BigDirtyEgo,Game.GameMan.HomeTeam.TeamScoreString, Loc, WhiteColour,(0.0f), Vector2.Zero,Game.MenuMan.BigFactor*TeamSize, SpriteEffects.None, 0.0f);
				
				Loc.X = OffsetX + Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth*0.5f + 32;
				FontSpriteBatch.DrawString(Game.MenuMan.BigDirtyEgo,Game.GameMan.AwayTeam.TeamScoreString, Loc, WhiteColour,(0.0f), Vector2.Zero,Game.MenuMan.BigFactor*TeamSize, SpriteEffects.None, 0.0f);
				
				Measure = Game.MenuMan.BigDirtyEgo.MeasureString(Game.GameMan.AwayTeam.TeamScoreString)*Game.MenuMan.BigFactor*TeamSize;
				
				float StringScale = 1.0f;
				Vector2 StrMeasure;
				
				// Example: a cached name width of 900 becomes 720 at 0.8 size. That is over the
				// 600 limit, so the scale is 600/720 ≈ 0.83 and the name is drawn 600 px wide.
				StrMeasure = mAwayTeamNameMeasure*TeamSize;
				if(StrMeasure.X > MaxTeamNameLength)
				{
					StringScale = MaxTeamNameLength/StrMeasure.X;
				}
				
				// The away name starts 32 px past the end of the away score.
				Loc.X = OffsetX + Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth*0.5f + 32 + 32 + Measure.X;
				FontSpriteBatch.DrawString(Game.MenuMan.BigDirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.BigDirtyEgo,Game.GameMan.AwayTeam.TeamDefinition.TeamName), Loc, WhiteColour,(0.0f), Start,TeamSize*StringScale*Game.MenuMan.BigFactor, SpriteEffects.None, 0.0f);
				
				StrMeasure = mHomeTeamNameMeasure*TeamSize;
				StringScale = 1.0f;
				if(StrMeasure.X > MaxTeamNameLength)
				{
					StringScale = MaxTeamNameLength/StrMeasure.X;
				}
				// The scaled width is needed here because the home name is right-aligned, ending
				// 32 px before the home score.
				StrMeasure *= StringScale;
				
				Measure = Game.MenuMan.BigDirtyEgo.MeasureString(Game.GameMan.HomeTeam.TeamScoreString)*Game.MenuMan.BigFactor*TeamSize;
				Loc.X = OffsetX + Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth*0.5f - 32 - 32 - Measure.X - StrMeasure.X;
				FontSpriteBatch.DrawString(Game.MenuMan.BigDirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.BigDirtyEgo, Game.GameMan.HomeTeam.TeamDefinition.TeamName), Loc, WhiteColour,(0.0f), Start,TeamSize*StringScale*Game.MenuMan.BigFactor, SpriteEffects.None, 0.0f);


                string Scorer = "Scorer:";

                GameManager.GoalInfo GI = null;

				// A scorer is shown only during a celebration state. It is the last entry in the
				// celebrating team's Scorers list, and an empty list leaves GI null, so nothing is
				// drawn.
				if(Game.GameMan.GameState == GameManager.eGameState.HomeCelebration)
				{
					if(Game.GameMan.HomeTeam.Scorers.Count > 0)
					{
						GI = Game.GameMan.HomeTeam.Scorers[Game.GameMan.HomeTeam.Scorers.Count-1];
						Scorer += GI.Scorer.Info.mName;
					}
				}
				else if(Game.GameMan.GameState == GameManager.eGameState.AwayCelebration)
				{
					if(Game.GameMan.AwayTeam.Scorers.Count > 0)
					{
						GI = Game.GameMan.AwayTeam.Scorers[Game.GameMan.AwayTeam.Scorers.Count-1];
						Scorer += GI.Scorer.Info.mName;
					}
				}
				
				if(GI != null)
				{
					float Scale = 1.4f;
					Texture2D HeadShot;
					
					Measure = Game.MenuMan.BigDirtyEgo.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.BigDirtyEgo,Scorer));
					Measure *= OtherSize*Game.MenuMan.BigFactor;
					
					Loc.X = OffsetX + Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth*0.5f - 32 - Measure.X;
					Loc.Y = StartY + 80;
					
					Rectangle Dest;
					
					
					// The head shot is loaded only on first display. The requested flag is set
					// before loading, so a failed load, whose exception is swallowed, is not
					// retried every frame.
					if (GI.Scorer.Info.HeadShot == null && !GI.Scorer.Info.HeadShotRequested)
					{
						GI.Scorer.Info.HeadShotRequested = true;
						
						try
						{
							GI.Scorer.Info.HeadShot = Game.content.Load<Texture2D>("Gfx/HeadShots/"+GI.Scorer.Info.mTexId);
						}
						catch
						{
						}
					}
					
					// TestHeadShot is the fallback when no head shot loaded.
					HeadShot = Game.MenuMan.TestHeadShot;
					
					if(GI.Scorer.Info.HeadShot != null)
					{
						HeadShot = GI.Scorer.Info.HeadShot;
					}
					
					Dest = new Rectangle();
					Dest.X = (int)Loc.X;
					Dest.Y = (int)Loc.Y;
					// Drawn at 0.7 of the texture size. A 128 by 128 image becomes 89 by 89 after
					// truncation.
					Dest.Width = (int)(Scale * HeadShot.Width / 2.0f);
					Dest.Height = (int)(Scale * HeadShot.Height / 2.0f);
					
					FontSpriteBatch.Draw(HeadShot,Dest, Color.White);
					Loc.X += Dest.Width+8;
					FontSpriteBatch.DrawString(Game.MenuMan.BigDirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.BigDirtyEgo,Scorer), Loc, WhiteColour,(0.0f), Start,OtherSize*Game.MenuMan.BigFactor, SpriteEffects.None, 0.0f);

                    // The assist line goes one scaled line below the scorer, at the same X after
                    // the picture.
                    if (GI.Assister != null)
                    {
                        Loc.Y += Game.MenuMan.BigDirtyEgo.LineSpacing * OtherSize * Game.MenuMan.BigFactor;
                        string Assist = "Assist:";
                        Assist += GI.Assister.Info.mName;

                        Measure = Game.MenuMan.BigDirtyEgo.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.BigDirtyEgo, Assist));
                        Measure *= OtherSize * Game.MenuMan.BigFactor;

                        FontSpriteBatch.DrawString(Game.MenuMan.BigDirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.BigDirtyEgo, Assist), Loc, WhiteColour, (0.0f), Start, OtherSize * Game.MenuMan.BigFactor, SpriteEffects.None, 0.0f);
                    }
				}
			}
		
		}
		
		/// <summary>
		/// Draws a pitch map in the lower right of the screen, with red markers for home players
		/// and blue for away players, scaled from WorldDims. Its orientation follows whether the
		/// current camera mode is side-on.
		/// </summary>
		public void 
		RenderMiniMap()
		{
			Rectangle Dest = new Rectangle();
			
			// Side-on cameras get the pitch texture rotated a quarter turn so the map matches the
			// on-screen direction of play.
			if(Game.GameCamera.SideOnCamera[Game.GameSettings.CameraMode])
			{
				Rectangle Dest1 = new Rectangle();
				Rectangle Marker = new Rectangle();
				
				Dest.X = (int)(Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth*0.8f);
				Dest.Y = (int)(Game.graphics.GraphicsDevice.PresentationParameters.BackBufferHeight*0.75f);
				Dest.Width = (int)(Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth*0.1f);
				Dest.Height = (int)(Game.graphics.GraphicsDevice.PresentationParameters.BackBufferHeight*0.15f);
				
				// The rotation turns about the top-left origin by -90 degrees. Moving the origin
				// down by the height first puts the image in x from X to X+Height and y from
				// Y-Width to Y. Dest1 describes exactly that area.
				Dest.Y += Dest.Height;
                FontSpriteBatch.Draw(mMiniMapPitch, Dest, null, Color.White,-MathHelper.PiOver2,Vector2.Zero, SpriteEffects.None,0.0f);
				Marker.Width = Dest.Height/15;
				Marker.Height = Marker.Width;
				
				Dest1.X = Dest.X;
				Dest1.Y = Dest.Y - Dest.Width;
				Dest1.Width = Dest.Height;
				Dest1.Height = Dest.Width;
				
				float PlayerRadius = 4;
				for (int I = 0; I < Game.GameMan.HomeTeam.mPlayers.Count; I++)
				{
					Player P = Game.GameMan.HomeTeam.mPlayers[I];
					// World X runs up the rotated map and world Y runs across it, mirrored. Home
					// positions are padded by a 4-unit radius on each side before scaling.
					Marker.X = -(Marker.Width/2) + Dest1.X + (int)((1.0f-(P.GetPos().Y+PlayerRadius)/(Game.PitchRend.WorldDims.Y+PlayerRadius*2) )*Dest1.Width);
					Marker.Y = -(Marker.Height/2) + Dest1.Y + Dest1.Height - (int)((P.GetPos().X)/(Game.PitchRend.WorldDims.X)*Dest1.Height);

                    FontSpriteBatch.Draw(mMiniMapPlayerMarker, Marker, Color.Red);
				}
				for (int I = 0; I < Game.GameMan.AwayTeam.mPlayers.Count; I++)
				{
					Player P = Game.GameMan.AwayTeam.mPlayers[I];
					Marker.X = -(Marker.Width/2) + Dest1.X + (int)((1.0f-(P.GetPos().Y)/(Game.PitchRend.WorldDims.Y))*Dest1.Width);
					Marker.Y = -(Marker.Height/2) + Dest1.Y + Dest1.Height - (int)((P.GetPos().X)/(Game.PitchRend.WorldDims.X)*Dest1.Height);
					
                    FontSpriteBatch.Draw(mMiniMapPlayerMarker, Marker, Color.Blue);
				}
			}
			else
			{
				Dest.X = (int)(Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth*0.8f);
				Dest.Y = (int)(Game.graphics.GraphicsDevice.PresentationParameters.BackBufferHeight*0.75f);
				Dest.Width = (int)(Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth*0.1f);
				Dest.Height = (int)(Game.graphics.GraphicsDevice.PresentationParameters.BackBufferHeight*0.15f);
				
                FontSpriteBatch.Draw(mMiniMapPitch, Dest, Color.White);
				
				Rectangle Dest1 = new Rectangle();
				// In the top-down map, markers are a fifteenth of the map width. World X maps left
				// to right, and world Y is flipped, because screen Y grows downward.
				Dest1.Width = Dest.Width/15;
				Dest1.Height = Dest1.Width;
				
				for (int I = 0; I < Game.GameMan.HomeTeam.mPlayers.Count; I++)
				{
					Player P = Game.GameMan.HomeTeam.mPlayers[I];
					Dest1.X = -(Dest1.Width/2) + Dest.X + (int)((P.GetPos().X)/(Game.PitchRend.WorldDims.X)*Dest.Width);
					Dest1.Y = -(Dest1.Height/2) + Dest.Y + Dest.Height - (int)((P.GetPos().Y)/(Game.PitchRend.WorldDims.Y)*Dest.Height);
					
                    FontSpriteBatch.Draw(mMiniMapPlayerMarker, Dest1, Color.Red);
				}
				for (int I = 0; I < Game.GameMan.AwayTeam.mPlayers.Count; I++)
				{
					Player P = Game.GameMan.AwayTeam.mPlayers[I];
					Dest1.X = -(Dest1.Width/2) + Dest.X + (int)((P.GetPos().X)/(Game.PitchRend.WorldDims.X)*Dest.Width);
					Dest1.Y = -(Dest1.Height/2) + Dest.Y + Dest.Height - (int)((P.GetPos().Y)/(Game.PitchRend.WorldDims.Y)*Dest.Height);
					
                    FontSpriteBatch.Draw(mMiniMapPlayerMarker, Dest1, Color.Blue);
				}
			}
		}
		
		
		
		/// <summary>
		/// Draws a column of one team's or one controller's stats in the header colour at 0.45
		/// scale, one line each. The win/loss/tie line is added only when DoWLT is set.
		/// </summary>
		private void
		RenderStats(Vector2 MenuLoc, SpriteFont Font, Team.Stats Stats, bool DoWLT) 
		{
			float Scale = 0.45f;
			Color Yellow = Game.MenuMan.HeadColour;
			
			FontSpriteBatch.DrawString(Font, string.Concat("Goals:",Stats.NumGoalsScored.ToString()) , MenuLoc, Yellow,(0.0f), Vector2.Zero,Scale, SpriteEffects.None, 0.0f);
			MenuLoc.Y += Font.LineSpacing*Scale;
			FontSpriteBatch.DrawString(Font, string.Concat("Passes:",Stats.NumPassesAttempted.ToString()) , MenuLoc, Yellow,(0.0f), Vector2.Zero,Scale, SpriteEffects.None, 0.0f);

			MenuLoc.Y += Font.LineSpacing * Scale;
			FontSpriteBatch.DrawString(Font, string.Concat("Ground Balls:",Stats.NumGroundBallsPickedUp.ToString()) , MenuLoc, Yellow,(0.0f), Vector2.Zero,Scale, SpriteEffects.None, 0.0f);

			MenuLoc.Y += Font.LineSpacing*Scale;
			FontSpriteBatch.DrawString(Font,string.Concat("Turnovers:",Stats.NumForcedTurnovers.ToString()), MenuLoc, Yellow,(0.0f), Vector2.Zero,Scale, SpriteEffects.None, 0.0f);

			MenuLoc.Y += Font.LineSpacing*Scale;
			// Face-offs show as won/total, for example 3 won and 2 lost gives "3/5".
			FontSpriteBatch.DrawString(Font, string.Concat("Faceoffs:",Stats.NumFaceOffsWon.ToString(), "/",(Stats.NumFaceOffsWon+Stats.NumFaceOffsLost).ToString()), MenuLoc, Yellow,(0.0f), Vector2.Zero,Scale, SpriteEffects.None, 0.0f);
			
			MenuLoc.Y += Font.LineSpacing*Scale;
			FontSpriteBatch.DrawString(Font, string.Concat("Shots:",Stats.NumShots.ToString()) , MenuLoc, Yellow,(0.0f), Vector2.Zero,Scale, SpriteEffects.None, 0.0f);

			MenuLoc.Y += Font.LineSpacing*Scale;
			FontSpriteBatch.DrawString(Font, string.Concat("Assists:",Stats.Assists.ToString()) , MenuLoc, Yellow,(0.0f), Vector2.Zero,Scale, SpriteEffects.None, 0.0f);

			MenuLoc.Y += Font.LineSpacing*Scale;
			FontSpriteBatch.DrawString(Font, string.Concat("Saves:",Stats.NumSaves.ToString()) , MenuLoc, Yellow,(0.0f), Vector2.Zero,Scale, SpriteEffects.None, 0.0f);

			MenuLoc.Y += Font.LineSpacing*Scale;
			// TimeOfPossesion is scaled by 0.001 and shown with two decimals, so 45230 prints as
			// "45.23".
			FontSpriteBatch.DrawString(Font, string.Concat("Possesion:",(Stats.TimeOfPossesion*0.001f).ToString("F2")) , MenuLoc, Yellow,(0.0f), Vector2.Zero,Scale, SpriteEffects.None, 0.0f);

			MenuLoc.Y += Font.LineSpacing*Scale;
			
			if(DoWLT)
			{
				FontSpriteBatch.DrawString(Font, string.Concat("W/L/T:",Stats.NumWins.ToString(),"/",Stats.NumLosses.ToString(),"/",Stats.NumTies.ToString()) , MenuLoc, Yellow,(0.0f), Vector2.Zero,Scale, SpriteEffects.None, 0.0f);
			}
		}
		
		/// <summary>
		/// Draws one side of the score strip: team icon and score. The left box puts the icon
		/// first. RHS mirrors it so it grows leftward and the icon ends where the left-hand layout
		/// would start.
		/// </summary>
		private void
		RenderScoreBox(Vector2 Src, Team Team, bool RHS)
		{
			Vector2 Measure = Game.MenuMan.BigDirtyEgo.MeasureString(Team.TeamScoreString)*Game.MenuMan.BigFactor;
			Color ScoreColour = Color.White;
			Color TextColour = Color.White;
			
			Vector2 Zero = new Vector2(0,0);
			
			// Scores narrower than 30 px are treated as 30 wide, so the away box keeps its place
			// when a score changes width.
			float MinX = 30;
			
			if(Measure.X < MinX)
			{
				Measure.X = MinX;
			}
			
			Vector2 Loc = new Vector2();
			Vector2 Loc1 = new Vector2();
			Rectangle Dest = new Rectangle();
			
			if(Measure.X < MinX)
			{
				Loc.X = Src.X + 23 + (MinX-Measure.X)*0.5f;
			}
			else
			{
				Loc.X = Src.X + 23;
			}
			float StringHeight = Game.MenuMan.BigDirtyEgo.LineSpacing*Game.MenuMan.BigFactor;
			// Centres the score text vertically in the 70 px strip that Render draws.
			Loc.Y = Src.Y + (70-StringHeight)/2;
			
			if(!RHS)
			{
				Dest.X = (int)Loc.X;
			}
			else
			{
				Dest.X = (int)(Loc.X+Measure.X + 8);
			}
			Dest.Y = (int)Src.Y+3;
			Dest.Height = 64;
			// Keeps the icon's aspect ratio at 64 px tall, so a 128 by 64 icon is drawn 128 wide.
			Dest.Width = Dest.Height*Team.TeamDefinition.IconTex.Width/Team.TeamDefinition.IconTex.Height;
			
			// Moving both score and icon left by the icon width, 8 px and the score width puts the
			// score first, and the icon then ends at the original start.
			if(RHS)
			{
				float Adjust = Dest.Width + 8 + Measure.X;
				Loc.X -= Adjust;
				Dest.X -= (int)Adjust;
			}
			
			Loc1 = Loc;
			
			if(!RHS)
			{
				Loc1.X += Dest.Width+ 8;
			}
			FontSpriteBatch.DrawString(Game.MenuMan.BigDirtyEgo, Team.TeamScoreString, Loc1, ScoreColour,(0.0f), Vector2.Zero,Game.MenuMan.BigFactor, SpriteEffects.None, 0.0f);
			FontSpriteBatch.Draw(Team.TeamDefinition.IconTex,Dest, Color.White);
		}
		
		
		/// <summary>
		/// Full-screen stat table: a label column and one column each for home and away, over a
		/// darkened panel. It uses two sprite batches, this class's batch for the backdrop and
		/// MenuMan's batch for text and prompts, so the backdrop must End before the menu batch
		/// Begins.
		/// </summary>
		private void
		RenderStatOSD()
		{
			FontSpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
			
			Rectangle Rect = new Rectangle();
			int Padding = 25;
			
			Rect.X = (int)this.Margins.X+Padding;
			Rect.Y = (int)this.Margins.Y+Padding;
			Rect.Width = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth - (Padding*2+2*(int)this.Margins.X);
			Rect.Height = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferHeight - (Padding*2+2*(int)this.Margins.Y);
			
			Game.MenuMan.RealRenderBack(ref FontSpriteBatch, Rect, 0.5f);
			
			FontSpriteBatch.End();
			
			Game.MenuMan.FontSpriteBatch.Begin();
			
			float TeamScale = 0.85f;
			
			int NumCols = 3;
			// Columns share the width to the right of a 200 px left edge. On a 1280-wide screen
			// each is 360 px, so labels start at 200, home at 560 and away at 920.
			float ColWidth = (Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth-200)/NumCols;
			
			Vector2 BaseLoc = new Vector2(200,Game.graphics.GraphicsDevice.PresentationParameters.BackBufferHeight*0.15f);
			
			Color WhiteColour = Color.White;
			Color Yellow = Game.MenuMan.HeadColour;
			
			// With three columns this gives a text scale of 0.85 - 0.05 = 0.80.
			TeamScale += (NumCols-4)*0.05f;
			
			SpriteFont Font = Game.MenuMan.DirtyEgo;
			
			
			Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, "GameStat"), BaseLoc, Yellow,(0.0f), Vector2.Zero,TeamScale, SpriteEffects.None, 0.0f);
			
			
			BaseLoc.X += ColWidth;
			Rectangle TeamIcon = new Rectangle((int)BaseLoc.X,(int)BaseLoc.Y, 80, Game.MenuMan.DirtyEgo.LineSpacing);
			Game.MenuMan.FontSpriteBatch.Draw(Game.GameMan.HomeTeam.TeamDefinition.IconTex,TeamIcon, Color.White);
			
			
			BaseLoc.X += ColWidth;
			Rectangle TeamIcon1 = new Rectangle((int)BaseLoc.X,(int)BaseLoc.Y, 80, Game.MenuMan.DirtyEgo.LineSpacing);
			Game.MenuMan.FontSpriteBatch.Draw(Game.GameMan.AwayTeam.TeamDefinition.IconTex,TeamIcon1, Color.White);
			
			BaseLoc.X = 200;
			
			BaseLoc.Y += Game.MenuMan.DirtyEgo.LineSpacing*TeamScale*1.5f;
			
			// Each label is one scaled line below the last, and RenderStatColumn is expected to
			// follow the same order and spacing for the team values.
			Vector2 Loc = BaseLoc;
			
			Game.MenuMan.FontSpriteBatch.DrawString(Font,"Goals:",     Loc, WhiteColour,(0.0f), Vector2.Zero,TeamScale, SpriteEffects.None, 0.0f);
			Loc.Y += Font.LineSpacing*TeamScale;
			Game.MenuMan.FontSpriteBatch.DrawString(Font,"Passes:",    Loc, WhiteColour,(0.0f), Vector2.Zero,TeamScale, SpriteEffects.None, 0.0f);
			Loc.Y += Font.LineSpacing*TeamScale;
			Game.MenuMan.FontSpriteBatch.DrawString(Font,"Turnovers:",  Loc, WhiteColour,(0.0f), Vector2.Zero,TeamScale, SpriteEffects.None, 0.0f);
			Loc.Y += Font.LineSpacing*TeamScale;
            Game.MenuMan.FontSpriteBatch.DrawString(Font, "Ground Balls:", Loc, WhiteColour, (0.0f), Vector2.Zero, TeamScale, SpriteEffects.None, 0.0f);
			Loc.Y += Font.LineSpacing*TeamScale;
			Game.MenuMan.FontSpriteBatch.DrawString(Font, "Forced T/O:", Loc, WhiteColour,(0.0f), Vector2.Zero,TeamScale, SpriteEffects.None, 0.0f);
			Loc.Y += Font.LineSpacing*TeamScale;
			Game.MenuMan.FontSpriteBatch.DrawString(Font, "Faceoffs:", Loc, WhiteColour,(0.0f), Vector2.Zero,TeamScale, SpriteEffects.None, 0.0f);
			Loc.Y += Font.LineSpacing*TeamScale;
			Game.MenuMan.FontSpriteBatch.DrawString(Font, "Shots:", Loc, WhiteColour,(0.0f), Vector2.Zero,TeamScale, SpriteEffects.None, 0.0f);
			Loc.Y += Font.LineSpacing*TeamScale;
			Game.MenuMan.FontSpriteBatch.DrawString(Font, "Goal %:", Loc, WhiteColour,(0.0f), Vector2.Zero,TeamScale, SpriteEffects.None, 0.0f);
			Loc.Y += Font.LineSpacing*TeamScale;
			Game.MenuMan.FontSpriteBatch.DrawString(Font, "Assists:", Loc, WhiteColour,(0.0f), Vector2.Zero,TeamScale, SpriteEffects.None, 0.0f);
			Loc.Y += Font.LineSpacing*TeamScale;
			Game.MenuMan.FontSpriteBatch.DrawString(Font, "Saves:", Loc, WhiteColour,(0.0f), Vector2.Zero,TeamScale, SpriteEffects.None, 0.0f);
			Loc.Y += Font.LineSpacing*TeamScale;
			Game.MenuMan.FontSpriteBatch.DrawString(Font, "Possesion:", Loc, WhiteColour,(0.0f), Vector2.Zero,TeamScale, SpriteEffects.None, 0.0f);
			Loc.Y += Font.LineSpacing*TeamScale;
			
			
			Loc = BaseLoc;
			Loc.X += ColWidth;
			
			Game.MenuMan.CurrentScreen.RenderStatColumn(Loc, TeamScale, Font, WhiteColour, Game.GameMan.HomeTeam.TeamStats,false,false, false);
			
			Loc.X += ColWidth;
			Game.MenuMan.CurrentScreen.RenderStatColumn(Loc, TeamScale, Font, WhiteColour, Game.GameMan.AwayTeam.TeamStats,false,false, false);
			
			float TotalTOP = (float)(Game.GameMan.HomeTeam.TeamStats.TimeOfPossesion + Game.GameMan.AwayTeam.TeamStats.TimeOfPossesion);
			float HomeTeamTOPRatio = 0;
			if(TotalTOP > 0)
			{
				HomeTeamTOPRatio = (float)Game.GameMan.HomeTeam.TeamStats.TimeOfPossesion/TotalTOP;
			}
			
			
			Game.MenuMan.CurrentScreen.RenderPrompts((int)MenuScreen.ePromptFlags.eProceedFlags,false,Game.MenuMan.FontSpriteBatch,-200.0f);
			
			Game.MenuMan.FontSpriteBatch.End();
		}
		
		
		/// <summary>
		/// Covers the screen, inside the margins, with a panel and the words "Network Error".
		/// Render continues drawing other modes after it.
		/// </summary>
		private void
		RenderNetworkError()
		{
			FontSpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
			
			Rectangle Rect = new Rectangle();
			int Padding = 25;
			
			Rect.X = (int)this.Margins.X+Padding;
			Rect.Y = (int)this.Margins.Y+Padding;
			Rect.Width = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth - (Padding*2+2*(int)this.Margins.X);
			Rect.Height = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferHeight - (Padding*2+2*(int)this.Margins.Y);
			
			Game.MenuMan.RealRenderBack(ref FontSpriteBatch, Rect, 0.5f);
			
			Vector2 Loc = new Vector2(Game.graphics.GraphicsDevice.PresentationParameters.BackBufferHeight*0.5f-100,Game.graphics.GraphicsDevice.PresentationParameters.BackBufferHeight*0.5f);
			
			FontSpriteBatch.DrawString(Game.MenuMan.MenuText, "Network Error", Loc, Color.White);
			
			FontSpriteBatch.End();
		}
		
		
		/// <summary>
		/// Replay mode: goal overlay first, then black 100 px bars at the top and bottom of the
		/// screen made by tinting the white texture black.
		/// </summary>
		private void
		RenderReplayOSD()
		{
			FontSpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
			RenderScoreOverlay();
			
			Rectangle BorderRect = new Rectangle();
			BorderRect.Width = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth;
			BorderRect.Height = 100;
			BorderRect.X = 0;
			BorderRect.Y = 0;
			
			FontSpriteBatch.Draw(Game.MenuMan.mWhite,BorderRect, Color.Black);
			
			BorderRect.Y = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferHeight-100;
			FontSpriteBatch.Draw(Game.MenuMan.mWhite,BorderRect, Color.Black);
			
			// A replay the user started gets the play or pause control graphic, chosen by the
			// replay's paused state. Otherwise a half-size Y button with "Skip" is shown, both at
			// x = 800 in the bottom bar.
			if(Game.ReplayMan.UserTriggered)
			{
				BorderRect.Width = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth/5;
				BorderRect.Height = BorderRect.Width/4;
				BorderRect.X = 800;
				BorderRect.Y = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferHeight-100;
				
				if(Game.ReplayMan.IsPaused())
				{
					FontSpriteBatch.Draw(VidControlsPaused, BorderRect, Color.White);
				}
				else
				{
					FontSpriteBatch.Draw(VidControlsPlaying, BorderRect, Color.White);
				}
			}
			else
			{
				float YSize = 0.5f;
				Vector2 Start = new Vector2(800,Game.graphics.GraphicsDevice.PresentationParameters.BackBufferHeight-100);
				
				Rectangle Dest = new Rectangle((int)Start.X, (int)Start.Y, (int)(Game.MenuMan.mYButtonTex.Width*YSize), (int)(Game.MenuMan.mYButtonTex.Height*YSize));
				
				FontSpriteBatch.Draw(Game.MenuMan.mYButtonTex,Dest, Color.White);
				Start.X += Game.MenuMan.mYButtonTex.Width*YSize+4;
				
				FontSpriteBatch.DrawString(Game.MenuMan.MenuText,  "Skip", Start, Color.White,0.0f, Vector2.Zero, YSize, SpriteEffects.None, 0.0f);
			}
			FontSpriteBatch.End();
		}
		
		/// <summary>
		/// Per-frame HUD entry point. It returns at once when OSD rendering is off or no game is
		/// active. The replay and stat-table modes each draw themselves and return, so the normal
		/// HUD is skipped.
		/// </summary>
		public void
		Render()
		{
			if(!Game.RenderOSD)
			{
				return;
			}
			if(!Game.GameMan.GameActive)
			{
				return;
			}
			// No return here, so a replay or the HUD is drawn over the error panel in the same
			// frame.
			if(Game.GameMan.NetworkErrorDelay)
			{
				RenderNetworkError();
			}
			if(Game.GameMan.ReplayActive)
			{
				RenderReplayOSD();
				return;
			}
			
			if(mStatDisplayActive)
			{
				RenderStatOSD();
				return;
			}
			
			Vector2 Loc = new Vector2();
			
            
			FontSpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
			
			Color WhiteColour = Color.White;
			Color DebugTextColour = Color.White;
			
			
			Rectangle Dest = new Rectangle();
			
			Vector2 Start = new Vector2(0,0);
			
			if(!RecordingVid)
			{
				RenderScoreOverlay();
				
				// Once the full-time result has slid in, an A button with "Proceed" is shown, but
				// only offline or on the host.
				if(Game.GameMan.GameState == GameManager.eGameState.FullTime && mScoreDisplayTimer > 1.8f)
				{
					if(!Game.GameMan.NetworkGame || Game.GameMan.GameNet.IAmServer)
					{
						float MenuTextSize = 0.8f;
						SpriteFont MenuTextFont = Game.MenuMan.MenuText;
						
						float StringWidth = 0;
						int Space = 8;
						// Width of the prompt content: the measured text, a square button as tall
						// as a scaled line, and 8 px of space on each side of the button. The
						// backdrop adds 60 px on each side and is two lines tall, centred at 85%
						// of the screen height.
						float SizeA = (int)(MenuTextFont.MeasureString("Proceed").X*MenuTextSize);
						int AHeight = (int)(MenuTextFont.LineSpacing*MenuTextSize);
						
						
						StringWidth += Space*2;
						StringWidth += AHeight;
						StringWidth += SizeA;
						
						Start = new Vector2(Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth*0.5f,Game.graphics.GraphicsDevice.PresentationParameters.BackBufferHeight*0.85f);
						
						
						Rectangle BorderRect = new Rectangle((int)(Start.X-60-StringWidth/2),(int)(Start.Y - AHeight/2),(int)(StringWidth + 120),AHeight*2);
						
						Game.MenuMan.RenderBack(ref FontSpriteBatch, BorderRect, 0.5f);
						
						Start.X = Start.X-StringWidth*0.5f;
						Start.X += Space;
						Rectangle AButtonRect = new Rectangle((int)Start.X,(int)Start.Y,AHeight,AHeight);
						FontSpriteBatch.Draw(Game.MenuMan.mAButtonTex,AButtonRect, Color.White);
						Start.X += Space+AHeight ;
						FontSpriteBatch.DrawString(MenuTextFont, "Proceed", Start, WhiteColour,(0.0f), Vector2.Zero,MenuTextSize, SpriteEffects.None, 0.0f);
					}
				}
				
				RenderFaceOffTimers();
				RenderSinBinTimers();
				
				if(mDisplayStats)
				{
					Loc.X = 50 + Margins.X;
					Loc.Y = 142 + Margins.Y;
					RenderStats(Loc,Game.MenuMan.MenuText,Game.GameMan.HomeTeam.TeamStats, false);
					
					Loc.X = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth-64-Margins.X-150;
					Loc.Y = 162 + Margins.Y;
					RenderStats(Loc,Game.MenuMan.MenuText,Game.GameMan.AwayTeam.TeamStats, false);
					
					Loc.X = 50 + Margins.X;
					Loc.Y = 312 + Margins.Y;
					// Each controller assigned to a team gets its own stats column, 200 px apart,
					// with this-match stats on one row and lifetime stats with win/loss/tie below.
					foreach(GameManager.ControllerInfo I in Game.GameMan.Controllers)
					{
						if(I.Team != -1)
						{
							RenderStats(Loc,Game.MenuMan.MenuText,I.ContStats, false);
							Loc.X += 200;
						}
					}
					
					Loc.X = 50 + Margins.X;
					Loc.Y = 480 + Margins.Y;
					foreach(GameManager.ControllerInfo I in Game.GameMan.Controllers)
					{
						if(I.Team != -1)
						{
							RenderStats(Loc,Game.MenuMan.MenuText,I.LifeStats, true);
							Loc.X += 200;
						}
					}
				}
			
			
				// Score strip
				
				if(Game.GameMan.GameState != GameManager.eGameState.FullTime)
				{
					// The strip spans the full width, 70 px tall, below the top margin, and is
					// hidden at full time.
					Rectangle Rect = new Rectangle();
					
					Rect.Width = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth;
					Rect.Height = 70;
					Rect.X = 0;
					Rect.Y = (int)(Margins.Y);
					
					Game.MenuMan.RealRenderBack(ref FontSpriteBatch, Rect, 0.5f);
					
					Loc = new Vector2(54 + Margins.X,Margins.Y);
					RenderScoreBox(Loc, Game.GameMan.HomeTeam, false);
					
					
					// Anchor for the away box, which RenderScoreBox extends leftward from this X.
					Loc.X = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth - Margins.Y - 54;
					
					RenderScoreBox(Loc, Game.GameMan.AwayTeam, true);
					
					// The period label's width sizes the clock backdrop together with 0.75 of the
					// reference clock width.
					Vector2 TimeMeasure = Game.MenuMan.DirtyEgo.MeasureString(QuarterNames[Game.GameMan.QuartersPlayed]);
					
					if(Game.GameMan.IsTrainingMatch() && Game.GameMan.QuartersPlayed > 0)
					{
						TimeMeasure = Game.MenuMan.DirtyEgo.MeasureString(QuarterNames[4]);
					}
						
					// Game clock
					Rect.X = (int)(Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth*0.5f - mTimeStringMeasure.X*0.5f*0.75f - TimeMeasure.X*0.5f);
					Rect.Y = (int)(18 + Margins.Y);
					Rect.Width = (int)(TimeMeasure.X + mTimeStringMeasure.X*1.5f*0.5f);
					Rect.Height = (int)(mTimeStringMeasure.Y*0.5f +6);
					
					Game.MenuMan.RenderBack(ref FontSpriteBatch, Rect, 0.5f);
					
					float Scale = 0.5f;
					float ShotClockScale = 0.3f;
					
					
					Loc.X = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth*0.5f;
					Loc.Y = Margins.Y;
					
					// Passing and ten-shot modes show a seconds countdown with hundredths at 0.7
					// scale instead of a period clock. The passing mode adds the completed-pass
					// count beneath.
					if(Game.GameMan.GameType == GameManager.eGameTypes.PassingGame || Game.GameMan.GameType == GameManager.eGameTypes.TenShotGame)
					{
						Scale = 0.7f;
						ShotClockScale = 0.7f;
						
						double SCTimeRemaining = (Game.GameMan.TimeRemaining);
						
						// Whole seconds and hundredths are split and zero-padded, so 7.256 shows
						// as "07.25". The hundredths are truncated, not rounded.
						int Times = (int)SCTimeRemaining;
						SCTimeRemaining-=Times;
						
						SCTimeRemaining*=100;
						int TimesB = (int)SCTimeRemaining;
						
						string Clock = Times.ToString().PadLeft(2,'0') + "." + TimesB.ToString().PadLeft(2,'0');
						Loc.X = Loc.X-mTimeStringMeasure.X*0.5f*Scale;
						
						FontSpriteBatch.DrawString(Game.MenuMan.BigDirtyEgo, Clock, Loc, WhiteColour,(0.0f), Vector2.Zero,Scale*Game.MenuMan.BigFactor, SpriteEffects.None, 0.0f);
						if(Game.GameMan.GameType == GameManager.eGameTypes.PassingGame)
						{
							TimeMeasure = Game.MenuMan.DirtyEgo.MeasureString(Game.GameMan.NumPassGamePassesMade.ToString());
							
							Loc.Y += Game.MenuMan.BigDirtyEgo.LineSpacing*Scale*Game.MenuMan.BigFactor -15;
							Loc.X = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth*0.5f - TimeMeasure.X*0.5f*ShotClockScale;
							
							FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.GameMan.NumPassGamePassesMade.ToString(), Loc, WhiteColour,(0.0f), Vector2.Zero,ShotClockScale, SpriteEffects.None, 0.0f);
						}
					}
					else
					{
						// Scales real quarter time to a 15-minute display. With a 300-second
						// quarter the factor is 3.
						double GSMultiplier = 900 / Game.GameMan.mQuarterLength;
						
						// GameClockMS runs on across quarters, so past quarters are added back.
						// Example: quarter 300 s, one quarter played and 400000 ms on the clock
						// give 300000 - 400000 + 300000 = 200000 ms, times 3 = 600000, which shows
						// as "10:00". Values below zero are held at zero.
						double TimeRemaining = (Game.GameMan.mQuarterLength*1000.0f - Game.GameMan.GameClockMS);
						TimeRemaining+= Game.GameMan.QuartersPlayed*Game.GameMan.mQuarterLength*1000.0f;
						if(TimeRemaining < 0)
						{
							TimeRemaining = 0;
						}
						
						int Minutes = (int)(TimeRemaining*GSMultiplier/60000);
						
						int Seconds = (int)(TimeRemaining*GSMultiplier/1000 - Minutes*60);
						
						string Clock = Minutes.ToString().PadLeft(2,'0') + ":" + Seconds.ToString().PadLeft(2,'0');
						Loc.X = Loc.X-mTimeStringMeasure.X*(Scale);
						FontSpriteBatch.DrawString(Game.MenuMan.BigDirtyEgo, Clock, Loc, WhiteColour,(0.0f), Vector2.Zero,Scale*Game.MenuMan.BigFactor, SpriteEffects.None, 0.0f);
						
						
						if(Game.GameMan.IsTrainingMatch() && Game.GameMan.QuartersPlayed > 0)
						{
							Clock = QuarterNames[4];
						}
						else
						{
							Clock = QuarterNames[Game.GameMan.QuartersPlayed];
						}
						
						Loc.X = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth*0.5f;
						FontSpriteBatch.DrawString(Game.MenuMan.BigDirtyEgo, Clock, Loc, WhiteColour,(0.0f), Vector2.Zero,Scale*Game.MenuMan.BigFactor, SpriteEffects.None, 0.0f);
						
						// Pro and indoor games add a shot clock one scaled line below, in the same
						// seconds-and-hundredths form as above, at 0.3 scale.
						if(Game.GameMan.ProGame || Game.GameMan.IndoorGame)
						{
							Loc.X = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth*0.5f;
							Loc.Y += Game.MenuMan.BigDirtyEgo.LineSpacing*Game.MenuMan.BigFactor*Scale - 5;
														
							double SCTimeRemaining = (Game.GameMan.ShotClock);
							
							int Times = (int)SCTimeRemaining;
							SCTimeRemaining-=Times;
							
							SCTimeRemaining*=100;
							
							int TimesB = (int)SCTimeRemaining;
						
							
							Clock = Times.ToString().PadLeft(2,'0') + "." + TimesB.ToString().PadLeft(2,'0');
							Loc.X = Loc.X-mTimeStringMeasure.X*0.5f*ShotClockScale;
							
							FontSpriteBatch.DrawString(Game.MenuMan.BigDirtyEgo, Clock, Loc, WhiteColour,(0.0f), Vector2.Zero,ShotClockScale*Game.MenuMan.BigFactor, SpriteEffects.None, 0.0f);
						}
					}
					
				}
				
				// Debug text for the camera offset and frame rate, drawn in the left margin only
				// when the matching flags are set.
				if(mDisplayCamOffsets)
				{
					Loc.X = 50 + Margins.X;
					Loc.Y = 232 + Margins.Y;
					FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "Cam:" + Game.GameCamera.mCameraOffset.ToString(), Loc, DebugTextColour);
				}
				
				if(mDisplayFPS)
				{
					Loc.X = 50 + Margins.X;
					Loc.Y = 132 + Margins.Y;
					FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "FPS:" + Game.m_fps, Loc, DebugTextColour);
				}
				
			}
			else 
			{
				
				// The visualiser draws two 100 px circles at 10% of the width and 75% of the
				// height, 120 px apart, labelled LS and RS for controller 0's sticks.
				Dest.X = (int)(Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth*0.1f);
				Dest.Y = (int)(Game.graphics.GraphicsDevice.PresentationParameters.BackBufferHeight*0.75f);
				Dest.Width = 100;
				Dest.Height = 100;
				
				FontSpriteBatch.Draw(mCircleTex, Dest, Color.White);
				
				Start.X = Dest.X+Dest.Width*0.5f-Game.MenuMan.DirtyEgo.LineSpacing/2;
				Start.Y = Dest.Y+Dest.Height*0.5f-Game.MenuMan.DirtyEgo.LineSpacing/2;
				
				FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "LS", Start, Color.White);
				
				// A 16 px red dot is moved from the circle's centre by the stick value times 50
				// px, with Y negated because stick up is positive. A full deflection of 1 puts it
				// on the circle's edge.
				Dest.X += Dest.Width/2 + (int)(Game.CurrentPadState[0].ThumbSticks.Left.X*Dest.Width*0.5f);
				Dest.Y += Dest.Width/2 + (int)(-Game.CurrentPadState[0].ThumbSticks.Left.Y*Dest.Width*0.5f);
				Dest.Width = 16;
				Dest.Height = 16;
				
				Dest.X = Dest.X - Dest.Width/2;
				Dest.Y = Dest.Y - Dest.Height/2;

                FontSpriteBatch.Draw(mMiniMapPlayerMarker, Dest, Color.Red);


				Dest.X = (int)(Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth*0.1f)+120;
				Dest.Y = (int)(Game.graphics.GraphicsDevice.PresentationParameters.BackBufferHeight*0.75f);
				Dest.Width = 100;
				Dest.Height = 100;
				
				FontSpriteBatch.Draw(mCircleTex, Dest, Color.White);
				
				Start.X = Dest.X+Dest.Width*0.5f-Game.MenuMan.DirtyEgo.LineSpacing/2;
				Start.Y = Dest.Y+Dest.Height*0.5f-Game.MenuMan.DirtyEgo.LineSpacing/2;
				
				FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "RS", Start, Color.White);
				
				Dest.X += Dest.Width/2 + (int)(Game.CurrentPadState[0].ThumbSticks.Right.X*Dest.Width*0.5f);
				Dest.Y += Dest.Width/2 + (int)(-Game.CurrentPadState[0].ThumbSticks.Right.Y*Dest.Width*0.5f);
				Dest.Width = 16;
				Dest.Height = 16;
				
				Dest.X = Dest.X - Dest.Width/2;
				Dest.Y = Dest.Y - Dest.Height/2;

                FontSpriteBatch.Draw(mMiniMapPlayerMarker, Dest, Color.Red);
			}
			FontSpriteBatch.End();
		}
	}
}
