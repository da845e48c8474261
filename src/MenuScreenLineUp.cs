/*
 * Draws three menu screens: the substitution view with the current offence, defence and goalie
 * lines, the roster list with a detail panel for the selected player, and a plain choice screen.
 * The team shown is the home team unless MenuMan.HomeController is false, in which case it is the
 * away team. Each method calls DefaultRender first and then draws its own layer between one Begin
 * and End pair on MenuMan.FontSpriteBatch. Selection state comes from MenuMan (TeamLineIndex,
 * PlayerSelectIndex, PlayerToBeSubbedIndex). LineUpRender loads a missing head shot only once and
 * marks it as requested.
 */
namespace Lacrosse
{
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Content;
	using Microsoft.Xna.Framework.Audio;
	using Microsoft.Xna.Framework.Graphics;

	//
	///<summary>
	/// Core class from which all Menu Screens are
	/// derived. This defines the default behaviour that is common 
	///to all MenuScreens.
	///</summary>
	//
	public partial class MenuScreen
	{
		//
		///<summary>
		/// This version of the render also renders the current lines
		/// of the team with head shots, names and star ratings
		/// so the user can see who is on for each line. 
		///</summary>
		//
		public void SubstituteRender(bool ignored)
		{
			// Head shots are drawn at 66% of their texture height, and each line's card is 80
			// pixels wide.
			float headShotScale = 0.66f;
			int headSize = 80;

			DefaultRender(false);

			Team team = Game.GameMan.HomeTeam;
			if (!Game.MenuMan.HomeController) team = Game.GameMan.AwayTeam;

			// The offence row starts left of centre by 250 plus half a head. For a 1280-wide
			// render this gives 640 - 250 - 40 = 350, so three players sit at X 350, 600 and 850.
			Vector2 pos = new Vector2(GetRenderWidth()/2f - 250 - (float)(headSize/2), 200);
			Rectangle dim = new Rectangle();
			Rectangle dimBack = new Rectangle();

			Game.MenuMan.FontSpriteBatch.Begin();

            // Rendering the selected Player Information Background
			Rectangle r = new Rectangle();
			// The highlight bar reaches 200 pixels left of the first player. It is 900 pixels wide
			// (500 + 160 + 240), so with a 1280 width it covers X 150 to 1050. The rows are 200
			// pixels apart, so TeamLineIndex 0, 1 and 2 move it onto the offence, defence or
			// goalie row.
			r.X = (int)(pos.X-120 - headSize);
			r.Y = (int)(pos.Y-10);
			r.Width = 500 + 2*headSize + 240;
			r.Height = 160;
			r.Y += Game.MenuMan.TeamLineIndex*200;
			Game.MenuMan.FontSpriteBatch.Draw( Game.MenuMan.mWhite, r, new Color(150,150,190) );


			float LineTextScale = 0.5f;
			Color col = Game.MenuMan.DeSelColour;

			foreach(Player p in team.mOLines[team.CurOLine])
			{
				// The head shot sits headSize pixels left of pos, and the text starts just right
				// of pos. The black backing rectangle is one pixel larger on every side, so it
				// shows as a border around the picture.
				dimBack.X = dim.X = (int)pos.X-headSize;
				dimBack.Y = dim.Y = (int)pos.Y;
				dimBack.X -= 1; dimBack.Y -= 1;
				if( p.Info.HeadShot != null )
				{
					dimBack.Width = dim.Width = headSize;
					// The width is forced to headSize and only the height follows the texture. A
					// 120-pixel-high shot becomes (int)(120 * 0.66) = 79.
					dimBack.Height = dim.Height = (int)(((float)p.Info.HeadShot.Height) * headShotScale);
					dimBack.Width += 2; dimBack.Height += 2;
					Game.MenuMan.FontSpriteBatch.Draw( Game.MenuMan.mWhite, dimBack, Color.Black );
					Game.MenuMan.FontSpriteBatch.Draw( p.Info.HeadShot, dim, Color.Wheat );
				}
				else
				{
					// When a player has no head shot, the shared TestHeadShot is drawn instead. In
					// this row both of its dimensions are scaled.
					dimBack.Width = dim.Width = (int)(((float)Game.MenuMan.TestHeadShot.Width) * headShotScale);
					dimBack.Height = dim.Height = (int)(((float)Game.MenuMan.TestHeadShot.Height) * headShotScale);
					dimBack.Width += 2; dimBack.Height += 2;
					Game.MenuMan.FontSpriteBatch.Draw( Game.MenuMan.mWhite, dimBack, Color.Black );
					Game.MenuMan.FontSpriteBatch.Draw( Game.MenuMan.TestHeadShot, dim, Color.Wheat );
				}

				Vector2 RosterInfoPos = pos;
				RosterInfoPos.X += 8;
				string str = Game.MenuMan.GetSafeString( Game.MenuMan.DirtyEgo, p.Info.mSquadNo.ToString()+" "+p.Info.mFirstName+" "+p.Info.mName );
				Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, str, RosterInfoPos, col, 0, Vector2.Zero, LineTextScale, SpriteEffects.None, 0);	          
				// The stars go one scaled line (LineSpacing * 0.5) below the name.
				RosterInfoPos.Y += (float)Game.MenuMan.DirtyEgo.LineSpacing * LineTextScale;

				this.RenderStars( RosterInfoPos, p.Info.mStarRating, 20, col );

				pos.X += 250;
			}

			pos.Y += 200;
			// The defence row starts 125 pixels left of centre. With 1280 that is 515, so two
			// players sit at 515 and 765.
			pos.X = GetRenderWidth()/2f - 125;			

			foreach(Player p in team.mDLines[team.CurDLine])
			{	
				dimBack.X = dim.X = (int)pos.X-headSize;
				dimBack.Y = dim.Y = (int)pos.Y;
				dimBack.X -= 1; dimBack.Y -= 1;
				if( p.Info.HeadShot != null )
				{
					dimBack.Width = dim.Width = headSize;
					dimBack.Height = dim.Height = (int)(((float)p.Info.HeadShot.Height) * headShotScale);
					dimBack.Width += 2; dimBack.Height += 2;
					Game.MenuMan.FontSpriteBatch.Draw( Game.MenuMan.mWhite, dimBack, Color.Black );
					Game.MenuMan.FontSpriteBatch.Draw( p.Info.HeadShot, dim, Color.Wheat );
				}
				else
				{
					dimBack.Width = dim.Width = headSize;
					dimBack.Height = dim.Height = (int)(((float)Game.MenuMan.TestHeadShot.Height) * headShotScale);
					dimBack.Width += 2; dimBack.Height += 2;
					Game.MenuMan.FontSpriteBatch.Draw( Game.MenuMan.mWhite, dimBack, Color.Black );
					Game.MenuMan.FontSpriteBatch.Draw( Game.MenuMan.TestHeadShot, dim, Color.Wheat );
				}

				Vector2 RosterInfoPos = pos;
				RosterInfoPos.X += 8;
				string str = Game.MenuMan.GetSafeString( Game.MenuMan.DirtyEgo, p.Info.mSquadNo.ToString()+" "+p.Info.mFirstName+" "+p.Info.mName );
				Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, str, RosterInfoPos, col, 0, Vector2.Zero, LineTextScale, SpriteEffects.None, 0);	          
				RosterInfoPos.Y += (float)Game.MenuMan.DirtyEgo.LineSpacing * LineTextScale;
				
				this.RenderStars( RosterInfoPos, p.Info.mStarRating, 20, col );

				pos.X += 250;
			}

			pos.Y += 200;
			// The goalie row starts at the exact horizontal centre.
			pos.X = GetRenderWidth()/2f;

			foreach(Player p in team.mGLines[team.CurGLine])
			{	
				dimBack.X = dim.X = (int)pos.X-headSize;
				dimBack.Y = dim.Y = (int)pos.Y;
				dimBack.X -= 1; dimBack.Y -= 1;
				if( p.Info.HeadShot != null )
				{
					dimBack.Width = dim.Width = headSize;
					dimBack.Height = dim.Height = (int)(((float)p.Info.HeadShot.Height) * headShotScale);
					dimBack.Width += 2; dimBack.Height += 2;
					Game.MenuMan.FontSpriteBatch.Draw( Game.MenuMan.mWhite, dimBack, Color.Black );
					Game.MenuMan.FontSpriteBatch.Draw( p.Info.HeadShot, dim, Color.Wheat );
				}
				else
				{
					dimBack.Width = dim.Width = headSize;
					dimBack.Height = dim.Height = (int)(((float)Game.MenuMan.TestHeadShot.Height) * headShotScale);
					dimBack.Width += 2; dimBack.Height += 2;
					Game.MenuMan.FontSpriteBatch.Draw( Game.MenuMan.mWhite, dimBack, Color.Black );
					Game.MenuMan.FontSpriteBatch.Draw( Game.MenuMan.TestHeadShot, dim, Color.Wheat );
				}

				Vector2 RosterInfoPos = pos;
				RosterInfoPos.X += 8;
				string str = Game.MenuMan.GetSafeString( Game.MenuMan.DirtyEgo, p.Info.mSquadNo.ToString()+" "+p.Info.mFirstName+" "+p.Info.mName );
				Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, str, RosterInfoPos, col, 0, Vector2.Zero, LineTextScale, SpriteEffects.None, 0);	          
				RosterInfoPos.Y += (float)Game.MenuMan.DirtyEgo.LineSpacing * LineTextScale;
				
				this.RenderStars( RosterInfoPos, p.Info.mStarRating, 20, col );

				pos.X += 250;
			}



			// This single End closes the Begin above, and it flushes every draw in all three rows.
			Game.MenuMan.FontSpriteBatch.End();
		}


		public void LineUpRender( bool ignored )
		{
			DefaultRender(false);

			TeamDef info = Game.GameMan.HomeTeam.TeamDefinition;
			if( !Game.MenuMan.HomeController )
				info = Game.GameMan.AwayTeam.TeamDefinition;

			Color HeadColour = Game.MenuMan.HeadColour;
			Color col = Game.MenuMan.DeSelColour;

			// The panel X set here is overwritten below. The list column starts 300 pixels left of
			// centre, and the detail panel is later placed 350 pixels right of that column.
			Vector2 pos = new Vector2( GetRenderWidth()/2+300, 200 );
			Vector2 origin = new Vector2(0, 0);

			Game.MenuMan.FontSpriteBatch.Begin();

			pos.X = GetRenderWidth()/2-300;
			pos.Y = 200;
			float LineTextPosScale = 0.66f;
			int playerCnt = 0;

			sPlayerInfo sel	=	null;
			// The first pass draws only the first six entries, the starters, and stops after the
			// sixth. It also records the selected entry in sel if the selection falls among them.
			foreach(sPlayerInfo player in info.PlayerInfo)
			{
				sPlayerInfo p = player;

				if( playerCnt == Game.MenuMan.PlayerSelectIndex )
					sel = player;
				
				// The selected entry and the entry marked for substitution are drawn at 1.2x in
				// HeadColour. Moving up by 0.1 of a line before drawing and back down afterwards
				// keeps the row step unchanged.
				if( playerCnt == Game.MenuMan.PlayerSelectIndex ||
					playerCnt == Game.MenuMan.PlayerToBeSubbedIndex )
				{
					pos.Y -= Game.MenuMan.DirtyEgo.LineSpacing*0.1f;
					Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString( Game.MenuMan.DirtyEgo, p.mSquadNo.ToString()+" "+p.mFirstName+" "+p.mName+" ("+Formation.RoleNames[player.mRole]+")" ), pos, HeadColour, 0, origin, 1.2f*LineTextPosScale, SpriteEffects.None, 0);	          
					pos.Y += Game.MenuMan.DirtyEgo.LineSpacing*0.1f;
				}
				else
				{
					Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString( Game.MenuMan.DirtyEgo, p.mSquadNo.ToString()+" "+p.mFirstName+" "+p.mName+" ("+Formation.RoleNames[player.mRole]+")" ), pos, col, 0, origin, 1.0f*LineTextPosScale, SpriteEffects.None, 0);	          
				}
				
				pos.Y += Game.MenuMan.DirtyEgo.LineSpacing*LineTextPosScale;
				playerCnt++;
				if(playerCnt == 6)
					break;	
			}

			// Half a scaled line of space separates the starters from the reserves.
			pos.Y += Game.MenuMan.DirtyEgo.LineSpacing*0.5f*LineTextPosScale;

			int ReserveCount = info.PlayerInfo.Count-6;
			if( ReserveCount < 0 ) ReserveCount = 0;
			// The offset is the selection's position inside the reserves. It is negative while a
			// starter is selected, and then no scrolling happens.
			int offset = Game.MenuMan.PlayerSelectIndex-playerCnt;
				int k = 0;
			int diff = 10;
			int i = 0;

			// k is the first reserve shown in the ten-row window. It keeps the selection on the
			// bottom row. For example, PlayerSelectIndex 20 gives offset 14 and k = 14 - 10 + 1 =
			// 5, so reserves 5 to 14 are shown and the selection is the last of them.
			if( offset >= diff )
				k = (offset - diff)+1;

			// A scroll bar appears only when there are more reserves than fit in the window, so 11
			// or more are needed.
			if( ReserveCount > diff )
			{
				Color ScrollColour = new Color( 181,178,150,150);
				Rectangle sbRect2 = new Rectangle();
				sbRect2.Width	= (int)(Game.MenuMan.DirtyEgo.LineSpacing*LineTextPosScale);
				sbRect2.Height	= (int)(Game.MenuMan.DirtyEgo.LineSpacing*diff*LineTextPosScale);
				sbRect2.X = (int)(pos.X-40);
				sbRect2.Y = (int)(pos.Y);

				Game.MenuMan.FontSpriteBatch.Draw( Game.MenuMan.ScrollBar, sbRect2, ScrollColour );

				sbRect2.Width = (int)(((float)sbRect2.Width)*0.8f);
				// The thumb's height is the track height times 10 / ReserveCount. With 20 reserves
				// and a scaled line of 26.4, the track is 264 high and the thumb is 132.
				sbRect2.Height = (int)(((float)sbRect2.Height)*((float)diff) / ((float)ReserveCount));
				sbRect2.X = sbRect2.X + (int)((float)sbRect2.Width/8.0f);

				float Step = (float)k/(float)ReserveCount;
				// The thumb moves down by k / ReserveCount of the track height. With k = 5 of 20
				// that is 0.25 * 264 = 66 pixels.
				sbRect2.Y = sbRect2.Y + (int)(Step*(float)Game.MenuMan.DirtyEgo.LineSpacing * LineTextPosScale*diff);
				Game.MenuMan.FontSpriteBatch.Draw( Game.MenuMan.ScrollBar, sbRect2, Color.Wheat );
			}

			int sel_cnt = 0;
			playerCnt = 0;
			// The second pass walks the whole list again. sel_cnt skips the six starters, k skips
			// the reserves above the window, and i limits the pass to ten rows. playerCnt counts
			// every entry, including skipped ones, so it stays equal to the list index used by
			// PlayerSelectIndex.
			foreach(sPlayerInfo player in info.PlayerInfo)
			{
				if( sel_cnt < 6 )
					sel_cnt++;
				else if( k > 0)
					k--;
				else if( i < diff )
				{
					i++;
					sPlayerInfo p = player;
			
					if( playerCnt == Game.MenuMan.PlayerSelectIndex )
						sel = player;

					if( playerCnt == Game.MenuMan.PlayerSelectIndex ||
						playerCnt == Game.MenuMan.PlayerToBeSubbedIndex )
					{
						pos.Y -= Game.MenuMan.DirtyEgo.LineSpacing*0.1f;
						Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString( Game.MenuMan.DirtyEgo, p.mSquadNo.ToString()+" "+p.mFirstName+" "+p.mName+" ("+Formation.RoleNames[player.mRole]+")" ), pos, HeadColour, 0, origin, 1.2f*LineTextPosScale, SpriteEffects.None, 0);	          
						pos.Y += Game.MenuMan.DirtyEgo.LineSpacing*0.1f;
					}
					else
					{
						Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString( Game.MenuMan.DirtyEgo, p.mSquadNo.ToString()+" "+p.mFirstName+" "+p.mName+" ("+Formation.RoleNames[player.mRole]+")" ), pos, col, 0, origin, 1.0f*LineTextPosScale, SpriteEffects.None, 0);	          
					}
				
					pos.Y += Game.MenuMan.DirtyEgo.LineSpacing*LineTextPosScale;
				}
				playerCnt++;
			}

			Vector2 Pos = new Vector2(pos.X+350, 200);

			if( sel != null)
			{
				// HeadShotRequested is set before the load. This means a load that fails, whose
				// exception is swallowed, is not retried on every frame, and the panel then falls
				// back to TestHeadShot.
				if( sel.HeadShot == null && !sel.HeadShotRequested )
				{
					sel.HeadShotRequested = true;
					try
					{
						sel.HeadShot = Game.content.Load<Texture2D>("Gfx/HeadShots/"+sel.mTexId.ToString());
					}
					catch {}
				}

				Rectangle dim = new Rectangle();
				Rectangle dim2 = new Rectangle();
				dim.X = dim2.X = (int)Pos.X;
				dim.Y = dim2.Y = (int)Pos.Y;
				dim2.X -= 1;
				dim2.Y -= 1;

				// In the detail panel the head shot is drawn at its full texture size, unlike the
				// scaled cards on the substitution screen.
				if( sel.HeadShot != null )
				{
					dim.Width = sel.HeadShot.Width;
					dim.Height = sel.HeadShot.Height;
					dim2.Width = dim.Width + 2;
					dim2.Height = dim.Height + 2;
					Game.MenuMan.FontSpriteBatch.Draw( Game.MenuMan.mWhite, dim2, Color.Black );
					Game.MenuMan.FontSpriteBatch.Draw( sel.HeadShot, dim, Color.Wheat );
				}
				else
				{
					dim.Width = Game.MenuMan.TestHeadShot.Width;
					dim.Height = Game.MenuMan.TestHeadShot.Height;
					dim2.Width = dim.Width + 2;
					dim2.Height = dim.Height + 2;
					Game.MenuMan.FontSpriteBatch.Draw( Game.MenuMan.mWhite, dim2, Color.Black );
					Game.MenuMan.FontSpriteBatch.Draw( Game.MenuMan.TestHeadShot, dim, Color.Wheat );
				}

				// The text column starts 12 pixels right of the picture and 4 pixels higher than
				// its top.
				Pos.X+=(float)(dim.Width+12);
				Pos.Y-=4;

				Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString( Game.MenuMan.DirtyEgo, sel.mSquadNo.ToString()+" "+sel.mFirstName+" "+sel.mName ), Pos, HeadColour, 0, origin, 1.2f*LineTextPosScale, SpriteEffects.None, 0);	          
				Pos.Y+=(float)Game.MenuMan.DirtyEgo.LineSpacing*1.2f*LineTextPosScale;
				Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "Pos: "+Formation.RoleNames[sel.mRole], Pos, col, 0, origin, 1.0f*LineTextPosScale, SpriteEffects.None, 0);	          
				Pos.Y+=(float)Game.MenuMan.DirtyEgo.LineSpacing*LineTextPosScale;

				if( sel.mLeftHanded )
					Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "Shoots: L", Pos, col, 0, origin, 1.0f*LineTextPosScale, SpriteEffects.None, 0);	          
				else
					Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "Shoots: R", Pos, col, 0, origin, 1.0f*LineTextPosScale, SpriteEffects.None, 0);	          
					
				Pos.Y+=(float)Game.MenuMan.DirtyEgo.LineSpacing*LineTextPosScale;				

				// Height is shown as feet, an apostrophe, then inches. For example, 6 and 2 gives
				// 6'2.
				string txt = sel.mFeet.ToString()+"\'"+sel.mInches.ToString();
				Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "Ht: "+txt, Pos, col, 0, origin, 1.0f*LineTextPosScale, SpriteEffects.None, 0);	          
				Pos.Y+=(float)Game.MenuMan.DirtyEgo.LineSpacing*LineTextPosScale;				

				string weightText = sel.mPds.ToString();
				Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "Wt: "+weightText, Pos, col, 0, origin, 1.0f*LineTextPosScale, SpriteEffects.None, 0);	          
				Pos.Y+=(float)Game.MenuMan.DirtyEgo.LineSpacing*LineTextPosScale;			

				if( Game.GameMan.GameType == GameManager.eGameTypes.LeagueGame )
				{
					if( Game.MenuMan.CurrLeagueCompInfo != null && Game.MenuMan.CurrLeagueCompInfo.GoalsScored != null)
					{
						// Goals and assists are looked up by the list index of the selection. The
						// index is checked against the length of GoalsScored only, and if the
						// index is out of range this block is skipped.
						if( Game.MenuMan.PlayerSelectIndex < Game.MenuMan.CurrLeagueCompInfo.GoalsScored.Length )
						{
							int goals = Game.MenuMan.CurrLeagueCompInfo.GoalsScored[Game.MenuMan.PlayerSelectIndex];
							int assists = Game.MenuMan.CurrLeagueCompInfo.AssistsScored[Game.MenuMan.PlayerSelectIndex];
							
							Pos.Y+=20;
							Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "Goals: "+goals.ToString(), Pos, col, 0, origin, 1.0f*LineTextPosScale, SpriteEffects.None, 0);	          
							Pos.Y+=(float)Game.MenuMan.DirtyEgo.LineSpacing*LineTextPosScale;				
							Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "Assists: "+assists.ToString(), Pos, col, 0, origin, 1.0f*LineTextPosScale, SpriteEffects.None, 0);	          
							Pos.Y+=(float)Game.MenuMan.DirtyEgo.LineSpacing*LineTextPosScale;				
						}
					}
				}

				// The stars end the panel, below the last stat that was drawn.
				RenderStars( Pos, sel.mStarRating, 20, col );
			}

			RenderPrompts( (int)ePromptFlags.eReturn, false, Game.MenuMan.FontSpriteBatch, 0);			          

			Game.MenuMan.FontSpriteBatch.End();
		}

		


		
		public void ChoiceScreenRender( bool ignored )
		{
			if( IsHidden )
				return;

			// Unlike the two screens above, this one passes its own flag through to DefaultRender.
			// It also draws nothing at all while the screen is hidden.
			DefaultRender(ignored);	
			Game.MenuMan.FontSpriteBatch.Begin();

			RenderPrompts( (int)(ePromptFlags.eSelectFlags | ePromptFlags.eBackFlags | ePromptFlags.eDeleteSave), false, Game.MenuMan.FontSpriteBatch, 0);			          
			

			Game.MenuMan.FontSpriteBatch.End();
		}
	}
}
