/*
 * Implements the competition and edit-team selection screen on MenuScreen, along with the league
 * info screen's input, a network invite check and a gamertag lookup. Rendering lists the teams of
 * the current division in a scrolling column of up to 12 rows, and shows the highlighted team's
 * logo, info text and star rating. The update handlers read pad and keyboard edges to move the
 * selection within a division, cycle divisions, and start keyboard, confirm or info dialogs. All
 * of this shares two MenuManager fields. CompTeamSelectIndex indexes the whole TeamDefinitions
 * list, not the division. CompTeamCurrentDivisionSelectIndex indexes DivisionNames. Every division
 * change is followed by ReSetCompTeamSelectIndex so that the selection moves into the newly chosen
 * division.
 */
using System;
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
    public partial class MenuScreen
    {
        /// <summary>
        /// Draws everything inside one Begin/End pair on FontSpriteBatch, and the bool parameter is
        /// not read. Only teams whose LeagueName equals the current division name are listed, in
        /// TeamDefinitions order. The list scrolls so that the selected team stays in view.
        /// </summary>
        public void CompPlayerTeamSelectRender( bool ignored )
        {
            DefaultRender( false );

            Color normalColour = Game.MenuMan.HeadColour;
            Color highlitColour = Color.White;
            // Translucent tint used only for the scroll bar track.
            Color defaultColour = new Color( (byte)181, (byte)178, (byte)150, (byte)150 );
            Color entryColour = new Color();
            // The name column starts 500 px left of screen centre at y = 200, and each drawn row
            // pushes it further down.
            Vector2 entryPos = new Vector2( GetRenderWidth() * 0.5f - 500, 200 );
            Vector2 logoPos = new Vector2(730,580);
            Vector2 vOrigin = new Vector2(0,0);

            Game.MenuMan.FontSpriteBatch.Begin();

            float iconSize = 40;
            // Horizontal anchor 30 px left of centre, from which the scroll bar and the trophy pad
            // icon are positioned.
            float iconSelGrab = GetRenderWidth() * 0.5f - 30;
            Rectangle logoDest = new Rectangle((int)(GetRenderWidth()*0.5f+100),250,400,300);
            Rectangle padIconDest = new Rectangle();
            padIconDest.Width = padIconDest.Height = (int)iconSize;
            Rectangle scrollDest = new Rectangle();

            int numTeamsInDivision = Game.MenuMan.CountTeamsInDiv( Game.MenuMan.CompTeamCurrentDivisionSelectIndex );

            // render sliders for team menu
            entryPos.Y += Game.MenuMan.DirtyEgo.LineSpacing * 0.4f;
            // The value from GetDivIndexForTeam is used as the selected team's row position within
            // its division, and it drives the scroll offset below.
            int indexOfPlayerTeam = GetDivIndexForTeam( Game.MenuMan.CompTeamSelectIndex );
            int numToSkip = 0;
            int numToDraw = 12;
            int numDrawn = 0;

            // Skips just enough rows to keep the selection on the last visible row. For example,
            // position 14 with 12 visible rows gives 14 - 12 + 1 = 3 skipped, so positions 3 to 14
            // show and 14 sits at the bottom. Positions 0 to 11 need no skip.
            if( indexOfPlayerTeam >= numToDraw )
            {
                numToSkip = indexOfPlayerTeam - numToDraw + 1;
            }

            // The scroll bar is drawn only when the division has more teams than fit in 12 rows.
            // The track is one line wide and 12 lines tall.
            if( numTeamsInDivision > numToDraw )
            {
                scrollDest.Width = Game.MenuMan.DirtyEgo.LineSpacing;
                scrollDest.Height = (int)(Game.MenuMan.DirtyEgo.LineSpacing*numToDraw);
                scrollDest.X = (int)(iconSelGrab+iconSize*5 + 16);
                scrollDest.Y = (int)entryPos.Y;
                Game.MenuMan.FontSpriteBatch.Draw( Game.MenuMan.ScrollBar, scrollDest, defaultColour );

                // The thumb is 80% of the track's width, shifted right by an eighth of that
                // reduced width, which centres it with a 10% margin on each side. Its height is
                // the visible fraction of the track. For example, with 20 teams and LineSpacing
                // 40, the track is 480 px and the thumb is 480 * 12/20 = 288 px; with 3 rows
                // skipped it moves down 3/20 * 480 = 72 px.
                scrollDest.Width = (int)(scrollDest.Width * 0.8f);
                scrollDest.Height = (int)((float)scrollDest.Height * ((float)numToDraw/(float)numTeamsInDivision) );
                scrollDest.X += (int)(scrollDest.Width/8);
                float scrollBarOffsetRatio = (float)numToSkip / numTeamsInDivision;
                scrollDest.Y += (int)(scrollBarOffsetRatio * Game.MenuMan.DirtyEgo.LineSpacing * numToDraw);

                Game.MenuMan.FontSpriteBatch.Draw( Game.MenuMan.ScrollBar, scrollDest, highlitColour );
            }

            // Walks every team definition. Matches are counted off against numToSkip first, then
            // drawn until 12 are on screen. Matches after that are passed over with continue, so
            // the loop still runs to the end of the list.
            for( int i=0; i<Game.GameMan.TeamDefinitions.Count; i++ )
            {
                if( Game.GameMan.TeamDefinitions[i].LeagueName == Game.GameMan.DivisionNames[Game.MenuMan.CompTeamCurrentDivisionSelectIndex] )
                {
                    if( numToSkip > 0 )
                    {
                        numToSkip--;
                        continue;
                    }
                    else
                    {
                        if( numDrawn >= numToDraw )
                        {    // did we draw the max in one division?
                            continue;
                        }
                        else
                        {
                            numDrawn++;
                        }
                    }

                    // Rows start in DeSelColour. The selected team's info and stars are drawn in
                    // that colour, and only afterwards is its row switched to the head colour.
                    entryColour = Game.MenuMan.DeSelColour;

                    if( i == Game.MenuMan.CompTeamSelectIndex ) 
                    {
                        // Fits the logo into a 400 px box while keeping its aspect ratio, because
                        // the larger side becomes 400. For example, a 200x100 logo gives scales 1
                        // and 0.5, so it draws at 400x200, centred on (centre + 400, 400).
                        int biggestDimForLogo = Math.Max(Game.GameMan.TeamDefinitions[i].LogoTex.Width, Game.GameMan.TeamDefinitions[i].LogoTex.Height);
                        float widthScale = (float)Game.GameMan.TeamDefinitions[i].LogoTex.Width/(float)biggestDimForLogo;
                        float heightScale = (float)Game.GameMan.TeamDefinitions[i].LogoTex.Height/(float)biggestDimForLogo;

                        logoDest.Width = (int)(400*widthScale);
                        logoDest.Height = (int)(400*heightScale);
                        logoDest.X = (int)(GetRenderWidth()*0.5f+400-logoDest.Width/2);
                        logoDest.Y = 400-logoDest.Height/2;
                        Game.MenuMan.FontSpriteBatch.Draw( Game.GameMan.TeamDefinitions[i].LogoTex, logoDest, Color.White );

                        // logoPos is local and starts at (730, 580). Only the selected team
                        // reaches this block, so these four lines stack downward once per frame,
                        // each one line apart.
                        String lastSeasonRecord = "2009 Record: " + Game.GameMan.TeamDefinitions[i].LastSeason;
                        String arenaName = Game.GameMan.TeamDefinitions[i].ArenaName;
                        String arenaCapacity = "Capacity: " + Game.GameMan.TeamDefinitions[i].ArenaCapacity.ToString();
                        String headCoach = "Head Coach: " + Game.GameMan.TeamDefinitions[i].HeadCoach;

                        Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, lastSeasonRecord, logoPos, entryColour, 0, vOrigin, 1.0f, SpriteEffects.None, 0);
                        logoPos.Y += Game.MenuMan.DirtyEgo.LineSpacing;
                        Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, arenaName, logoPos, entryColour, 0, vOrigin, 1.0f, SpriteEffects.None, 0);
                        logoPos.Y += Game.MenuMan.DirtyEgo.LineSpacing;
                        Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, arenaCapacity, logoPos, entryColour, 0, vOrigin, 1.0f, SpriteEffects.None, 0);
                        logoPos.Y += Game.MenuMan.DirtyEgo.LineSpacing;
                        Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, headCoach, logoPos, entryColour, 0, vOrigin, 1.0f, SpriteEffects.None, 0);
                        logoPos.Y += Game.MenuMan.DirtyEgo.LineSpacing;
                        // The star row sits on the line below the head coach text.
                        padIconDest.Y = (int)(logoPos.Y);

                        // render stars showing rating
                        for( int q=0; q<5; q++ )
                        {
                            // Five star slots. Slot q is solid when the integer part of StarRating
                            // exceeds q. Otherwise, a positive remainder draws a filled star over
                            // the empty one, with alpha scaled by that remainder. For example, a
                            // rating of 3.4 gives slots 0 to 2 full, slot 3 filled at alpha 0.4 *
                            // 255 = 102, and slot 4 empty. A rating of exactly 3.0 leaves slot 3
                            // empty.
                            padIconDest.X = (int)(logoPos.X+q*iconSize);
                            if( (int)Game.GameMan.TeamDefinitions[i].StarRating > q )
                            {
                                Game.MenuMan.FontSpriteBatch.Draw( Game.MenuMan.mFilledStarTex, padIconDest, entryColour );
                            }
                            else
                            {
                                float fractionalBit = Game.GameMan.TeamDefinitions[i].StarRating-q;
                                if( fractionalBit > 0 )
                                {
                                    Color temporaryColour = new Color( entryColour.R, entryColour.G, entryColour.B, (byte)(fractionalBit*255) );
                                    Game.MenuMan.FontSpriteBatch.Draw( Game.MenuMan.mEmptyStarTex, padIconDest, entryColour );
                                    Game.MenuMan.FontSpriteBatch.Draw( Game.MenuMan.mFilledStarTex, padIconDest, temporaryColour );
                                }
                                else
                                {
                                    Game.MenuMan.FontSpriteBatch.Draw( Game.MenuMan.mEmptyStarTex, padIconDest, entryColour );
                                }
                            }
                        }
                        // The selected row's name is drawn in the head colour, while every other
                        // row keeps DeSelColour.
                        entryColour = normalColour;
                    }

                    // Moves the pad icon rectangle onto this row, 10 px below its top, for the
                    // trophy indicator. The stars have already used the earlier Y.
                    padIconDest.Y = (int)entryPos.Y + 10;

                    // render this team's icon
                    Rectangle teamIconDest = new Rectangle( (int)entryPos.X-100, (int)entryPos.Y, 80, Game.MenuMan.DirtyEgo.LineSpacing );

                    // The team icon is 80 px wide and one line tall, placed 100 px left of the
                    // name.
                    Game.MenuMan.FontSpriteBatch.Draw(Game.GameMan.TeamDefinitions[i].IconTex, teamIconDest, Color.White);
                    Game.MenuMan.FontSpriteBatch.DrawString( Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString( Game.MenuMan.DirtyEgo, Game.GameMan.TeamDefinitions[i].TeamName ), entryPos, entryColour, 0, vOrigin, 1.0f, SpriteEffects.None, 0 );
                    
                    // if it's the 0 team, render an indicator for trophy status
                    if( Game.MenuMan.TeamsInComp.Count > 0 && Game.MenuMan.TeamsInComp[0] == Game.GameMan.TeamDefinitions[i] )
                    {
                        // Whichever listed team matches the first entry of TeamsInComp gets the
                        // pad icon, 1.5 icon widths left of the anchor.
                        padIconDest.X = (int)(iconSelGrab - iconSize * 1.5f );
                        Game.MenuMan.FontSpriteBatch.Draw( Game.MenuMan.mPadTex, padIconDest, entryColour );
                    }
                    // Rows are LineSpacing + 8 apart.
                    entryPos.Y+= Game.MenuMan.DirtyEgo.LineSpacing + 8;
                }
            }

            // The edit-team screen draws no select/back prompts here.
            if( this != Game.MenuMan.EditTeamSelect )
            {
                RenderPrompts( (int)(ePromptFlags.eSelectFlags | ePromptFlags.eBackFlags), false, Game.MenuMan.FontSpriteBatch, 0 );
            }
            Game.MenuMan.FontSpriteBatch.End();
        }

        /// <summary>
        /// called when we select a new division - we now need to see if the currently set selection is in there and highlight if so
        /// if not, we need to find the first team and set that. This is because we can backtrack to the division select menu
        /// </summary>
        public void ReSetCompTeamSelectIndex( )
        {
            // The selection always moves to the first TeamDefinitions entry whose LeagueName
            // equals the division name, whatever was selected before. If the division has no
            // teams, the old index is kept and only clamped to the list's last index. In that case
            // the selection stays on a team from another division.
            string currDiv = Game.GameMan.DivisionNames[Game.MenuMan.CompTeamCurrentDivisionSelectIndex];
            for( int i=0; i<Game.GameMan.TeamDefinitions.Count; i++ )
            {
                if( Game.GameMan.TeamDefinitions[i].LeagueName == currDiv )
                {
                    Game.MenuMan.CompTeamSelectIndex = i;
                    return;
                }
            }
            if ( Game.MenuMan.CompTeamSelectIndex >= Game.GameMan.TeamDefinitions.Count )
            {
                Game.MenuMan.CompTeamSelectIndex = Game.GameMan.TeamDefinitions.Count-1;
            }
        }


        /// <summary>
        /// Fills TeamsInComp with teams from the current division in list order. Teams for which
        /// IsAlreadySelected returns true are skipped, and adding stops once the count reaches
        /// CurrLeagueCompInfo.NumTeams. If the division has fewer free teams than the remaining
        /// slots, the cup is left partly filled.
        /// </summary>
        void AddAllTeamsInDivisionToCup( )   // used in multiplayer championship
        {
            string currDiv = Game.GameMan.DivisionNames[Game.MenuMan.CompTeamCurrentDivisionSelectIndex];
            for( int i=0; i<Game.GameMan.TeamDefinitions.Count; i++ )
            {
                if( Game.GameMan.TeamDefinitions[i].LeagueName == currDiv && Game.MenuMan.TeamsInComp.Count < Game.MenuMan.CurrLeagueCompInfo.NumTeams && !IsAlreadySelected(Game.GameMan.TeamDefinitions[i]))
                {
                    Game.MenuMan.TeamsInComp.Add( Game.GameMan.TeamDefinitions[i] );
                }
            }
        }

        /// <summary>
        /// Opens the platform keyboard prompt for a new team name. It returns early while the Guide
        /// is already showing, because a second prompt cannot be opened over it. The result arrives
        /// later in GuidePromptCallback. ScreenToProgressTo set here decides where
        /// ProgressFromDialog goes, so it names AddNewTeamToLeague.
        /// </summary>
        void AddNewTeamToThisLeague()
        {
            if(Guide.IsVisible)
            {
                return;
            }

            // prompt for name
            Guide.BeginShowKeyboardInput( Game.MenuMan.mLastMenuController,
                "Enter Team Name",
                "Please enter the name for your team",
                "Team Name",
                GuidePromptCallback,
                GuideCallbackObject );

            Game.MenuMan.mHideDialog = true;
            Game.MenuMan.ScreenToProgressTo = Game.MenuMan.AddNewTeamToLeague;
            Game.MenuMan.mDialogText.Clear();
            Game.MenuMan.mDialogText.Add( "Enter Team Name" );
            Game.MenuMan.PopStringInputDialog();
        }

        /// <summary>
        /// Shared completion handler for both keyboard prompts. EndShowKeyboardInput returns null
        /// when the player cancels. The dialog is marked inactive either way, but
        /// ProgressFromDialog, which moves to ScreenToProgressTo, runs only when text was entered.
        /// </summary>
        void GuidePromptCallback( IAsyncResult ar )
        {
            Game.MenuMan.mDialogString = Guide.EndShowKeyboardInput( ar );
            Game.MenuMan.mDialogActive = MenuManager.Dialog.eInActive;
            if( Game.MenuMan.mDialogString != null )
            {
                Game.MenuMan.ProgressFromDialog();
            }
        }

        /// <summary>
        /// Same keyboard-prompt pattern as adding a team. The default text is "A League", and the
        /// entered name progresses to CreateNewDivision.
        /// </summary>
        void PromptForNewDivisionName()
        {
            if(Guide.IsVisible)
            {
                return;
            }

            // prompt for name
            Guide.BeginShowKeyboardInput( Game.MenuMan.mLastMenuController,
                "Enter Conference Name",
                "Please enter the name for your new Conference",
                "A League",
                GuidePromptCallback,
                GuideCallbackObject );

            Game.MenuMan.mHideDialog = true;
            Game.MenuMan.ScreenToProgressTo = Game.MenuMan.CreateNewDivision;
            Game.MenuMan.mDialogText.Clear();
            Game.MenuMan.mDialogText.Add( "Enter Conference Name" );
            Game.MenuMan.PopStringInputDialog();
        }

        /// <summary>
        /// Divisions at or above NumOfficialDivisions are custom ones. Only those get a confirm
        /// dialog that routes to DeleteTeam; official divisions get an info message instead.
        /// </summary>
        void PromptForDeleteTeam()
        {
            // check if it's a default league
            if( Game.MenuMan.CompTeamCurrentDivisionSelectIndex >= Game.MenuMan.NumOfficialDivisions() )
            {
                Game.MenuMan.mHideDialog = false;
                Game.MenuMan.ScreenToProgressTo = Game.MenuMan.DeleteTeam;
                Game.MenuMan.PopConfirmDialog();
                Game.MenuMan.mDialogText.Clear();
                Game.MenuMan.mDialogText.Add( "Are you sure you wish to delete this team?" );
            }
            else
            {
                Game.MenuMan.PopInfoDialog( "Sorry, you cannot delete default teams" );
            }
        }

        /// <summary>
        /// Has no official-division check of its own. The callers here reach it only for a custom
        /// division with zero teams.
        /// </summary>
        void PromptForDeleteLeague()
        {
            Game.MenuMan.ScreenToProgressTo = Game.MenuMan.DeleteLeague;
            Game.MenuMan.mHideDialog = false;
            Game.MenuMan.PopConfirmDialog();
            Game.MenuMan.mDialogText.Clear();
            Game.MenuMan.mDialogText.Add( "Are you sure you wish to delete this league?" );
        }

        /// <summary>
        /// Steps forward through the whole list, wrapping to 0, until it finds a team in the same
        /// league as the current one. The current team itself matches, so the loop ends after at
        /// most one full lap, and it returns to the same team when it is alone in its league. For
        /// example, with A(div1), B(div2), C(div1) and C selected, the index goes 2 → 0, which is
        /// A. The league is read from the selected team, not from the division index, so
        /// CompTeamSelectIndex must be a valid index on entry.
        /// </summary>
        void GetNextTeamInDiv( )
        {
            string currDiv = Game.GameMan.TeamDefinitions[Game.MenuMan.CompTeamSelectIndex].LeagueName;
            do 
            {
                Game.MenuMan.CompTeamSelectIndex++;
                if( Game.MenuMan.CompTeamSelectIndex >= Game.GameMan.TeamDefinitions.Count )
                {
                    Game.MenuMan.CompTeamSelectIndex = 0;
                }
            }
            while( Game.GameMan.TeamDefinitions[Game.MenuMan.CompTeamSelectIndex].LeagueName != currDiv );
        }

        /// <summary>
        /// Mirror of GetNextTeamInDiv, stepping backward and wrapping to the last index.
        /// </summary>
        public void GetPrevTeamInDiv( )
        {
            string currDiv = Game.GameMan.TeamDefinitions[Game.MenuMan.CompTeamSelectIndex].LeagueName;
            do 
            {
                Game.MenuMan.CompTeamSelectIndex--;
                if( Game.MenuMan.CompTeamSelectIndex < 0 )
                {
                    Game.MenuMan.CompTeamSelectIndex = Game.GameMan.TeamDefinitions.Count-1;
                }
            }
            while( Game.GameMan.TeamDefinitions[Game.MenuMan.CompTeamSelectIndex].LeagueName != currDiv );
        }

        /// <summary>
        /// Input for the league info screen. Each pad is checked for a fresh press: pressed now and
        /// not pressed in the last frame.
        /// </summary>
        public void LeagueInfoUpdate()
        {
            DefaultUpdate();

            for( int i=0; i<Game.CurrentPadState.Length; i++ )
            {
                if( Game.CurrentPadState[i].Buttons.Y == ButtonState.Pressed &&
                    Game.LastPadState[i].Buttons.Y != ButtonState.Pressed )
                {
                    // Y toggles between the regular season and the cup, and renames the schedule
                    // screen to match.
                    if( Game.MenuMan.RenderingRegularSeason )
                    {
                        Game.MenuMan.RenderingRegularSeason = false;
                        Game.MenuMan.ScheduleScreen.Title = "Champions Cup";
                    }
                    else
                    {
                        Game.MenuMan.RenderingRegularSeason = true;
                        Game.MenuMan.ScheduleScreen.Title = "Schedule";
                    }
                }

                if( Game.MenuMan.RenderingRegularSeason )
                {
                    if( Game.CurrentPadState[i].Buttons.X == ButtonState.Pressed &&
                        Game.LastPadState[i].Buttons.X != ButtonState.Pressed )
                    {
                        // The league table both continues and returns to the league info screen.
                        Game.MenuMan.LeagueTableScreen.mScreenToContinueTo = Game.MenuMan.LeagueInfoScreen;
                        Game.MenuMan.LeagueTableScreen.mScreenToReturnTo = Game.MenuMan.LeagueInfoScreen;
                        Game.MenuMan.ChangeToScreen( Game.MenuMan.LeagueTableScreen );
                    }
                }

                if( Game.CurrentPadState[i].Buttons.RightShoulder == ButtonState.Pressed && 
                    Game.LastPadState[i].Buttons.RightShoulder != ButtonState.Pressed )
                {
                    // The week can advance only up to index 2 * (NumTeams - 1) - 1. For example, 6
                    // teams allow weeks 0 to 9. Fixtures are refilled after every change.
                    if( Game.MenuMan.CurrLeagueCompInfo.WeekNo < (Game.MenuMan.CurrLeagueCompInfo.NumTeams-1)*2-1 )
                    {
                        Game.MenuMan.CurrLeagueCompInfo.WeekNo++;
                        Game.MenuMan.FillFixturesForLeague();
                    }
                }

                if( Game.CurrentPadState[i].Buttons.LeftShoulder == ButtonState.Pressed && 
                    Game.LastPadState[i].Buttons.LeftShoulder != ButtonState.Pressed )
                {
                    // Week 0 is the lower bound, and fixtures are refilled after stepping back.
                    if( Game.MenuMan.CurrLeagueCompInfo.WeekNo > 0 )
                    {
                        Game.MenuMan.CurrLeagueCompInfo.WeekNo--;
                        Game.MenuMan.FillFixturesForLeague();
                    }
                }
            }
        }


        /// <summary>
        /// Input for the team select and edit-team screens. The pad loop runs first, then the
        /// keyboard, which is read once per update. A pad and a key pressed in the same frame can
        /// therefore both act.
        /// </summary>
        public void CompPlayerTeamSelectUpdate()
        {
            DefaultUpdate();

            for( int i=0; i<Game.CurrentPadState.Length; i++ )
            {
                // Thumbstick input counts as a press only when it crosses the ±0.5 threshold
                // between frames, like a D-pad edge.
                if( ( Game.CurrentPadState[i].DPad.Down == ButtonState.Pressed &&
                    Game.LastPadState[i].DPad.Down != ButtonState.Pressed )
                    ||
                    ( Game.CurrentPadState[i].ThumbSticks.Left.Y < -0.5f &&
                    Game.LastPadState[i].ThumbSticks.Left.Y > -0.5f ) )
                {
                    Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                    Game.MenuMan.MenuSoundCue.Play();

                    GetNextTeamInDiv();
                }

                if( ( Game.CurrentPadState[i].DPad.Up == ButtonState.Pressed &&
                    Game.LastPadState[i].DPad.Up != ButtonState.Pressed )
                    ||
                    ( Game.CurrentPadState[i].ThumbSticks.Left.Y > 0.5f &&
                    Game.LastPadState[i].ThumbSticks.Left.Y < 0.5f ) )
                {
                    Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                    Game.MenuMan.MenuSoundCue.Play();

                    GetPrevTeamInDiv();
                }

                // Triggers act as buttons on crossing 0.5. They cycle the division with
                // wrap-around and then re-home the selection into it.
                if( Game.CurrentPadState[i].Triggers.Left > 0.5f )
                {
                    if( Game.LastPadState[i].Triggers.Left <= 0.5f )
                    {
                        Game.MenuMan.CompTeamCurrentDivisionSelectIndex--;
                        if( Game.MenuMan.CompTeamCurrentDivisionSelectIndex < 0 )
                        {
                            Game.MenuMan.CompTeamCurrentDivisionSelectIndex = Game.GameMan.DivisionNames.Count - 1;
                        }
                        Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                        Game.MenuMan.MenuSoundCue.Play();
                        ReSetCompTeamSelectIndex();
                    }
                }

                if( Game.CurrentPadState[i].Triggers.Right > 0.5f )
                {
                    if( Game.LastPadState[i].Triggers.Right <= 0.5f )
                    {
                        Game.MenuMan.CompTeamCurrentDivisionSelectIndex++;
                        if( Game.MenuMan.CompTeamCurrentDivisionSelectIndex >= Game.GameMan.DivisionNames.Count )
                        {
                            Game.MenuMan.CompTeamCurrentDivisionSelectIndex = 0;
                        }
                        Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                        Game.MenuMan.MenuSoundCue.Play();
                        ReSetCompTeamSelectIndex();
                    }
                }

                // On the edit screen, X adds a team and Y deletes a team, or deletes an empty
                // league. In official divisions, both only show an info message.
                if( this == Game.MenuMan.EditTeamSelect ) 
                {
                    // only custom divisions can have teams added or removed
                    if( Game.MenuMan.CompTeamCurrentDivisionSelectIndex >= Game.MenuMan.NumOfficialDivisions() )
                    {
                        if( Game.CurrentPadState[i].Buttons.X == ButtonState.Pressed &&
                            Game.LastPadState[i].Buttons.X != ButtonState.Pressed )
                        {
                            AddNewTeamToThisLeague();
                        }

                        if( Game.CurrentPadState[i].Buttons.Y == ButtonState.Pressed &&
                            Game.LastPadState[i].Buttons.Y != ButtonState.Pressed )
                        {
                            // Deleting the last team first would leave an empty division. The next
                            // Y press then offers to delete the league itself.
                            int teamsInDivision = Game.MenuMan.CountTeamsInDiv( Game.MenuMan.CompTeamCurrentDivisionSelectIndex );
                            if( teamsInDivision > 0 )
                            {
                                PromptForDeleteTeam();
                            }
                            else
                            {
                                PromptForDeleteLeague();
                            }
                        }
                    }
                    else
                    {
                        if( Game.CurrentPadState[i].Buttons.X == ButtonState.Pressed &&
                            Game.LastPadState[i].Buttons.X != ButtonState.Pressed )
                        {
                            Game.MenuMan.PopInfoDialog( "Please add new teams to a new conference" );
                        }

                        if( Game.CurrentPadState[i].Buttons.Y == ButtonState.Pressed &&
                            Game.LastPadState[i].Buttons.Y != ButtonState.Pressed )
                        {
                            Game.MenuMan.PopInfoDialog( "Sorry, you cannot delete the default teams" );
                        }
                    }

                    // ButtonState has only Pressed and Released, so comparing with Released is the
                    // same fresh-press test used elsewhere.
                    if( Game.CurrentPadState[i].Buttons.RightShoulder == ButtonState.Pressed &&
                        Game.LastPadState[i].Buttons.RightShoulder == ButtonState.Released )
                    {
                        PromptForNewDivisionName();
                    }
                }
                else
                {
                    // In competition mode, X (add the whole division) and Start (proceed) respond
                    // only once at least one team is in TeamsInComp.
                    if( Game.MenuMan.TeamsInComp.Count > 0 )
                    {
                        if( Game.CurrentPadState[i].Buttons.X == ButtonState.Pressed &&
                            Game.LastPadState[i].Buttons.X != ButtonState.Pressed )
                        {
                            AddAllTeamsInDivisionToCup();
                        }
                        if( Game.CurrentPadState[i].Buttons.Start == ButtonState.Pressed )
                        {
                            if( Game.LastPadState[i].Buttons.Start != ButtonState.Pressed )
                            {
                                Game.MenuMan.LeagueProceedToInfo();
                            }
                        }
                    }
                }
            }

            // The keyboard mirrors the pads: Up/Down move, Left/Right change division, S adds,
            // Delete removes, and P creates a division on the edit screen or proceeds in
            // competition mode.
            if( Game.CurrentKeyboardState.IsKeyDown( Keys.Down ) &&
                Game.LastKeyboardState.IsKeyUp( Keys.Down ) )
            {
                Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                Game.MenuMan.MenuSoundCue.Play();

                GetNextTeamInDiv();
            }

            if( this == Game.MenuMan.EditTeamSelect ) 
            {
                // only custom divisions can have teams added or removed
                if( Game.MenuMan.CompTeamCurrentDivisionSelectIndex >= Game.MenuMan.NumOfficialDivisions() )
                {
                    if( Game.CurrentKeyboardState.IsKeyDown( Keys.S ) && 
                        Game.LastKeyboardState.IsKeyUp( Keys.S ) )
                    {
                        AddNewTeamToThisLeague();
                    }

                    if( Game.CurrentKeyboardState.IsKeyDown( Keys.Delete ) &&
                        Game.LastKeyboardState.IsKeyUp( Keys.Delete ) )
                    {
                        int teamsInDivision = Game.MenuMan.CountTeamsInDiv( Game.MenuMan.CompTeamCurrentDivisionSelectIndex );
                        if( teamsInDivision > 0 )
                        {
                            PromptForDeleteTeam();
                        }
                        else
                        {
                            PromptForDeleteLeague();
                        }
                    }
                }

                if( Game.CurrentKeyboardState.IsKeyDown( Keys.P ) &&
                    Game.LastKeyboardState.IsKeyUp( Keys.P ) )
                {
                    PromptForNewDivisionName();
                }
            }
            else
            {
                if( Game.MenuMan.TeamsInComp.Count > 0 )
                {
                    if( Game.CurrentKeyboardState.IsKeyDown( Keys.S ) &&
                        Game.LastKeyboardState.IsKeyUp( Keys.S ) )
                    {
                        AddAllTeamsInDivisionToCup();
                    }
                    if( Game.CurrentKeyboardState.IsKeyDown( Keys.P ) &&
                        Game.LastKeyboardState.IsKeyUp( Keys.P ) )
                    {
                        Game.MenuMan.LeagueProceedToInfo();
                    }
                }
            }

            if( Game.CurrentKeyboardState.IsKeyDown( Keys.Up ) &&
                Game.LastKeyboardState.IsKeyUp( Keys.Up ) )
            {
                Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                Game.MenuMan.MenuSoundCue.Play();
                
                GetPrevTeamInDiv();
            }

            if( Game.CurrentKeyboardState.IsKeyDown( Keys.Left ) &&
                Game.LastKeyboardState.IsKeyUp( Keys.Left ) )
            {
                Game.MenuMan.CompTeamCurrentDivisionSelectIndex--;
                if( Game.MenuMan.CompTeamCurrentDivisionSelectIndex < 0 )
                {
                    Game.MenuMan.CompTeamCurrentDivisionSelectIndex = Game.GameMan.DivisionNames.Count - 1;
                }
                Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                Game.MenuMan.MenuSoundCue.Play();
                ReSetCompTeamSelectIndex();
            }

            if( Game.CurrentKeyboardState.IsKeyDown( Keys.Right ) &&
                Game.LastKeyboardState.IsKeyUp( Keys.Right ) )
            {
                Game.MenuMan.CompTeamCurrentDivisionSelectIndex++;
                if( Game.MenuMan.CompTeamCurrentDivisionSelectIndex >= Game.GameMan.DivisionNames.Count )
                {
                    Game.MenuMan.CompTeamCurrentDivisionSelectIndex = 0;
                }
                Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                Game.MenuMan.MenuSoundCue.Play();
                ReSetCompTeamSelectIndex();
            }
        }

        /// <summary>
        /// Always reports false.
        /// </summary>
        bool CanIGrab()
        {
            return false;
        }

        /// <summary>
        /// Returns true only when the session has a free slot and at least one signed-in gamer's
        /// communication privilege is not Blocked. Every other case returns false, including a null
        /// session and a system link game.
        /// </summary>
        bool CanIInvite()
        {
            // we can invite if we're in a network session but not a system link one and the game hasn't kicked off yet, since it'd freak em out if players joined mid match
            if( Game.GameMan.NetworkGame &&
                !Game.GameMan.GameNet.IsSystemLink &&
                Game.MenuMan.GameStartCountUpCounter <= 0 &&
                Game.GameMan.GameNet.NetSession != null )
            {
                // ok, are we full?
                lock( Game.GameMan.GameNet.NetSession )
                {
                    // Session membership is read under a lock on the session object. AllGamers
                    // reaching MaxGamers means no slot is free for an invite.
                    if( Game.GameMan.GameNet.NetSession.AllGamers.Count >= Game.GameMan.GameNet.NetSession.MaxGamers )
                    {
                        return false;
                    }

                    foreach( SignedInGamer pGamer in Gamer.SignedInGamers )
                    {
                        if( pGamer.Privileges.AllowCommunication != GamerPrivilegeSetting.Blocked )
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Matches padi against each signed-in gamer's PlayerIndex as an int, so PlayerIndex.One is
        /// 0. Returns the placeholder text when no gamer on that pad is signed in.
        /// </summary>
        public String GetNameForPadIndex( int padi )
        {
            foreach( SignedInGamer pGamer in Gamer.SignedInGamers )
            {
                if( (int)pGamer.PlayerIndex == padi ) 
                {
                    return pGamer.Gamertag;
                }
            }
            return "Not Signed In";
        }

    }
}
