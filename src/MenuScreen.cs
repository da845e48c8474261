using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;


namespace Lacrosse
{
	public partial class MenuScreen
	{
		public MenuScreen(string sTitle, Texture2D BackTex, Justification Just, MenuScreen ReturnScreen, bool _AllowMusicShuffle, bool _DisplayFooter)
		{
			mJust = Just;
			Title = sTitle;
			IsHidden = false;
			mBackGroundColour = Color.White;
			mBackTex = BackTex;
			mScreenToReturnTo = ReturnScreen;
			mScreenToContinueTo = null;
			AllowMusicShuffle = _AllowMusicShuffle;
			DisplayFooter = _DisplayFooter;
			mUpdateFunc = DefaultUpdate;
			mRenderFunc = DefaultRender;
		}

#if UNUSED_TWIN // a twin of the copy in MenuScreenDefaultRender.cs, which the callers use
		public enum Justification
		{
			Left,
			Centered
		}
#endif
		public Justification							mJust;
		public Vector2									mFrameScale = new Vector2(1, 1);
		public Vector2									mFrameOffset = new Vector2(0, 0);
		public Vector2                                  mTextOffset = new Vector2(0, 0);

		public string									Title;
		public List<MenuItem>							Items = new List<MenuItem>();
		public bool										IsHidden;
		public bool										AllowMusicShuffle = true;
		public bool										DisplayFooter = true;
		public Color									mBackGroundColour;
		public Texture2D								mBackTex;
		public bool										ClearScreen = true;
		public UpdateScreenFunc							mUpdateFunc;
		public RenderScreenFunc							mRenderFunc;
#if UNUSED_TWIN // a twin of the copy in MenuScreenDefaultRender.cs, which the callers use
		private struct Prompt
		{
			public Prompt(string sText, Texture2D buttonA, Texture2D buttonB)
			{
				Text = sText;
				ButtonA = buttonA;
				ButtonB = buttonB;
				Width = 0;
			}

			public string	Text;
			public Texture2D ButtonA, ButtonB;
			public int Width;
		}
#endif

		/// <summary>
		/// The array index of each prompt is how it is chosen, so new entries go on the end to keep
		/// the numbered groups in place.
		/// </summary>
		private Prompt[] Prompts = new Prompt[] {
		//index 0	
			new Prompt("Select", Game.MenuMan.mAButtonTex, null),
			new Prompt("Proceed", Game.MenuMan.mAButtonTex, null),
			new Prompt("Refresh", Game.MenuMan.mYButtonTex, null),
			new Prompt("Proceed\\Join", Game.MenuMan.mAButtonTex, null),
			new Prompt("Reset Stats", Game.MenuMan.mYButtonTex, null),

			new Prompt("Change Team", Game.MenuMan.mBumperLeftTex, Game.MenuMan.mBumperRightTex),
			new Prompt("Render Back", null, null),
			new Prompt("Cancel Changes", Game.MenuMan.mYButtonTex, null),
			new Prompt("Formation", Game.MenuMan.mXButtonTex, null),
			new Prompt("Save Team Definition", Game.MenuMan.mYButtonTex, null),
			
		//index 10	
			new Prompt("Change Conference", Game.MenuMan.mLeftTriggerTex, Game.MenuMan.mRightTriggerTex),
			new Prompt("Change Jersey", Game.MenuMan.mUpAndDownTex, null),
			new Prompt("Invite Friend", Game.MenuMan.mXButtonTex, null),
			new Prompt("Return", Game.MenuMan.mBButtonTex, null),
			new Prompt("Select Team", Game.MenuMan.mTriggersTex, null),
			
			new Prompt("Back", Game.MenuMan.mBButtonTex, null),
			new Prompt("Add Team", Game.MenuMan.mXButtonTex, null),
			new Prompt("Standings", Game.MenuMan.mXButtonTex, null),
			new Prompt("New Conference", Game.MenuMan.mBumperRightTex, null),
			new Prompt("Proceed", Game.MenuMan.mStartButtonTex, null),

		//index 20	
			new Prompt("Select All", Game.MenuMan.mXButtonTex, null),
			new Prompt("Show With Ball", Game.MenuMan.mXButtonTex, null),
			new Prompt("Show Without Ball", Game.MenuMan.mXButtonTex, null),
			new Prompt("Add Player", Game.MenuMan.mXButtonTex, null),
			new Prompt("Delete Player", Game.MenuMan.mYButtonTex, null),

			new Prompt("Show Post Season", Game.MenuMan.mYButtonTex, null),
			new Prompt("Show Regular Season", Game.MenuMan.mYButtonTex, null),
			new Prompt("Delete Save", Game.MenuMan.mYButtonTex, null),
			new Prompt("Show Friends", Game.MenuMan.mYButtonTex, null),
			new Prompt("Show All", Game.MenuMan.mYButtonTex, null),
			
			//index 30
			new Prompt("Roster", Game.MenuMan.mYButtonTex, null),
							 };

		/// <summary>
		/// Eight slots: up to four controllers each for home and away.
		/// </summary>
		private GameManager.ControllerInfo[]	ControllerColumn = new GameManager.ControllerInfo[8];//up to 4 each for home and away, each paired with the assigned ball

		public MenuScreen						mScreenToReturnTo;//null if no back allowed
		public MenuScreen						mScreenToContinueTo;//null if no continue allowed

		/// <summary>
		/// The upgrade table is a single column wide.
		/// </summary>
		private const int						UpgradeTableWidth = 1;
		private int								UpgradeTableSelection;

		private object							GuideCallbackObject = new object();

		private float GetRenderWidth()
		{
			return Game.MenuMan.GetRenderWidth();
		}

		private float GetRenderHeight()
		{
			return Game.MenuMan.GetRenderHeight();
		}

		private void ReturnToFE()
		{
			// Unhides the current screen before the game ends so the front end is visible when the
			// screen changes.
			Game.MenuMan.CurrentScreen.IsHidden = false;
			Game.GameMan.EndGame();
			// Training matches, and matches with no human on either side, skip the player stats
			// screen and go straight back to team select.
			if (Game.GameMan.IsTrainingMatch() || (Game.GameMan.HomeTeam.NumHumanPlayers + Game.GameMan.AwayTeam.NumHumanPlayers == 0))
			{
				Game.MenuMan.ChangeToScreen(Game.MenuMan.TeamSelect);
			}
			else
			{
				Game.MenuMan.ChangeToScreen(Game.MenuMan.PostGamePlayerStats);
			}

			if (Game.GameMan.GameType == GameManager.eGameTypes.Friendly || Game.GameMan.IsTrainingMatch())
			{
				Game.MenuMan.PostGameStats.mScreenToReturnTo = Game.MenuMan.TeamSelect;
			}
			else if (Game.GameMan.GameType == GameManager.eGameTypes.LeagueGame)
			{
				bool bWeWon = false;
				// Team index 0 is the player's team; its fixture takes the real match score, and
				// every other fixture in the week gets a generated result.
				foreach (MenuManager.CompetitionResultsInfo cri in Game.MenuMan.CompResults)
				{
					if (cri.HomeTeamIndex == 0 || cri.AwayTeamIndex == 0)//if we played in this game
					{
						cri.FillFromGame();
						if (cri.HomeTeamIndex == 0)
						{
							if (cri.HomeScore > cri.AwayScore)
							{
								bWeWon = true;
							}
						}
						else
						{
							if (cri.AwayScore > cri.HomeScore)
							{
								bWeWon = true;
							}
						}
					}
					else
					{
						cri.GenRandResult(Game.MenuMan.TeamsInComp[cri.HomeTeamIndex], Game.MenuMan.TeamsInComp[cri.AwayTeamIndex], true);
					}
				}
				// Every fixture, the played one and the simulated ones alike, is written into both
				// teams' standings; the slot index is GamesPlayed() read before the write, so all
				// three arrays must be written at the same count.
				foreach (MenuManager.CompetitionResultsInfo cri in Game.MenuMan.CompResults)
				{
					MenuManager.LeagueResultsInfo lri = Game.MenuMan.LeagueStandings[cri.HomeTeamIndex];
					lri.AwayScores[lri.GamesPlayed()] = cri.AwayScore;
					lri.HomeScores[lri.GamesPlayed()] = cri.HomeScore;
					lri.OTplayed[lri.GamesPlayed()] = cri.ExtraTimePlayed;
					
					lri = Game.MenuMan.LeagueStandings[cri.AwayTeamIndex];
					lri.AwayScores[lri.GamesPlayed()] = cri.AwayScore;
					lri.HomeScores[lri.GamesPlayed()] = cri.HomeScore;
					lri.OTplayed[lri.GamesPlayed()] = cri.ExtraTimePlayed;

					Game.MenuMan.LeagueStandings[cri.HomeTeamIndex].HomeGoalsFor += cri.HomeScore;
					Game.MenuMan.LeagueStandings[cri.HomeTeamIndex].HomeGoalsAgainst += cri.AwayScore;
					Game.MenuMan.LeagueStandings[cri.AwayTeamIndex].AwayGoalsFor += cri.AwayScore;
					Game.MenuMan.LeagueStandings[cri.AwayTeamIndex].AwayGoalsAgainst += cri.HomeScore;

					if (cri.HomeScore > cri.AwayScore)
					{
						Game.MenuMan.LeagueStandings[cri.HomeTeamIndex].HomeWins++;
						Game.MenuMan.LeagueStandings[cri.AwayTeamIndex].AwayLosses++;
					}
					else if (cri.HomeScore < cri.AwayScore)
					{
						Game.MenuMan.LeagueStandings[cri.HomeTeamIndex].HomeLosses++;
						Game.MenuMan.LeagueStandings[cri.AwayTeamIndex].AwayWins++;
					}
					else
					{
						Game.MenuMan.LeagueStandings[cri.HomeTeamIndex].HomeDraws++;
						Game.MenuMan.LeagueStandings[cri.AwayTeamIndex].AwayDraws++;
					}
					// Regular-season goal difference and points are snapshotted only while WeekNo
					// is still inside the regular season, so playoff results leave those totals
					// unchanged.
					if (Game.MenuMan.CurrLeagueCompInfo.WeekNo < Game.MenuMan.CurrLeagueCompInfo.NumRegularSeasonGames)
					{
						Game.MenuMan.LeagueStandings[cri.HomeTeamIndex].RegularSeasonGD = Game.MenuMan.LeagueStandings[cri.HomeTeamIndex].GoalDifference();
						Game.MenuMan.LeagueStandings[cri.AwayTeamIndex].RegularSeasonGD = Game.MenuMan.LeagueStandings[cri.AwayTeamIndex].GoalDifference();
						Game.MenuMan.LeagueStandings[cri.HomeTeamIndex].RegularSeasonPoints = Game.MenuMan.LeagueStandings[cri.HomeTeamIndex].Points();
						Game.MenuMan.LeagueStandings[cri.AwayTeamIndex].RegularSeasonPoints = Game.MenuMan.LeagueStandings[cri.AwayTeamIndex].Points();
					}
				}
				
				// Incrementing here, after the results loop, is what makes the comparisons and the
				// WeekNo - 1 indexing below refer to the week just played.
				Game.MenuMan.CurrLeagueCompInfo.WeekNo++;
				
				if(Game.MenuMan.CurrLeagueCompInfo.WeekNo <= Game.MenuMan.CurrLeagueCompInfo.NumRegularSeasonGames)
				{
					// Standings are rebuilt from scratch and re-sorted each regular-season week,
					// and the conference tables are derived from that sorted list.
					Game.MenuMan.CurrLeagueStandings.Clear();
					for (int i=0;i<Game.MenuMan.TeamsInComp.Count;i++)
					{
						Game.MenuMan.CurrLeagueStandings.Add(Game.MenuMan.LeagueStandings[i]);
					}
					Game.MenuMan.CurrLeagueStandings.Sort(new LeagueStandingComparer());
					Game.MenuMan.DoEastAndWestStandings();

					Game.MenuMan.PostGameStats.mScreenToReturnTo = Game.MenuMan.LeagueResultsScreen;
				}
				
				//playoffs
				else
				{					
					// Rounds into the post-season: WeekNo was incremented above, so the first
					// playoff pass gives 1, and this doubles as the index of the round whose
					// winners are filled in below.
					int iSecondLegIndex = Game.MenuMan.CurrLeagueCompInfo.WeekNo - Game.MenuMan.CurrLeagueCompInfo.NumRegularSeasonGames;
					// Halve the bracket once per completed round to get how many winners this
					// round produces, e.g. 8 teams after round 2 gives 8/2/2 = 2 winners.
					int iNumWinners = Game.MenuMan.CurrLeagueCompInfo.NumTeamsInBracket;
					for (int p=0;p<iSecondLegIndex;p++)
					{
						iNumWinners /= 2;
					}
					int iPostSeasonRound = Game.MenuMan.CurrLeagueCompInfo.WeekNo - Game.MenuMan.CurrLeagueCompInfo.NumRegularSeasonGames;
					
					// A playoff loss ends the run; returning here skips bracket advancement and
					// saving, so the next round is never built.
					if (bWeWon == false)
					{
						Game.MenuMan.PostGameStats.mScreenToReturnTo = Game.MenuMan.LeagueLostScreen;
						return;
					}

					// With a single winner left and bWeWon true, the team at index 0 takes the
					// title, so results are cleared and progress saved before the win screen.
					if (iNumWinners == 1)//if only one team left, thats them, as they had to win to get to the end
					{
						if (bWeWon)
						{
							Game.MenuMan.CurrLeagueCompInfo.ClearResults();
							Game.MenuMan.SaveLeagueProgress(Game.MenuMan.CurrentSaveSlot);
							//we win the league
							Game.MenuMan.PostGameStats.mScreenToReturnTo = Game.MenuMan.LeagueWonScreen;
							return;
						}
					}
					
					for (int i = 0; i < iNumWinners; i++)
					{
						MenuManager.LeagueResultsInfo Team1 = null;
						MenuManager.LeagueResultsInfo Team2 = null;
						
						for (int j = 0; j < Game.MenuMan.CurrLeagueCompInfo.NumTeamsInBracket; j++)
						{
							// Pairs sit at consecutive indices of the previous round's list, i*2
							// at home and i*2+1 away; Team1 or Team2 stays null if the definition
							// is not found in the first NumTeamsInBracket standings.
							if (Game.MenuMan.CurrLeagueStandings[j].TeamDefinition == Game.MenuMan.TeamsInCompPlayoffs[iPostSeasonRound - 1][i * 2])
							{
								Team1 = Game.MenuMan.CurrLeagueStandings[j];
								continue;
							}
							if (Game.MenuMan.CurrLeagueStandings[j].TeamDefinition == Game.MenuMan.TeamsInCompPlayoffs[iPostSeasonRound - 1][i * 2 + 1])
							{
								Team2 = Game.MenuMan.CurrLeagueStandings[j];
								continue;
							}
						}
						// The winner is read from this week's slot (WeekNo - 1, because WeekNo was
						// already advanced) of the paired teams' score arrays; a tie goes to
						// Team2.
						if (Team1.HomeScores[Game.MenuMan.CurrLeagueCompInfo.WeekNo - 1] > Team2.AwayScores[Game.MenuMan.CurrLeagueCompInfo.WeekNo - 1])
						{
							Game.MenuMan.TeamsInCompPlayoffs[iPostSeasonRound].Add(Team1.TeamDefinition);
						}
						else
						{
							Game.MenuMan.TeamsInCompPlayoffs[iPostSeasonRound].Add(Team2.TeamDefinition);
						}
					}
					
					for (int i = 0; i < Game.MenuMan.TeamsInCompPlayoffs[iPostSeasonRound].Count; i++)
					{
						if (Game.MenuMan.TeamsInCompPlayoffs[iPostSeasonRound][i] == Game.MenuMan.TeamsInComp[0])
						{
							// Even position means the player's team is home in the next fixture,
							// and only that side's team choice stays open.
							if ((i & 0x01) == 0)
							{
								Game.GameMan.HomeTeam.UpdateFromDef(Game.MenuMan.TeamsInCompPlayoffs[iPostSeasonRound][i], false);
								Game.GameMan.AwayTeam.UpdateFromDef(Game.MenuMan.TeamsInCompPlayoffs[iPostSeasonRound][i + 1], false);
								Game.MenuMan.TeamSelectAllowHomeTeamChoice = true;
								Game.MenuMan.TeamSelectAllowAwayTeamChoice = false;
							}
							else
							{
								Game.GameMan.HomeTeam.UpdateFromDef(Game.MenuMan.TeamsInCompPlayoffs[iPostSeasonRound][i - 1], false);
								Game.GameMan.AwayTeam.UpdateFromDef(Game.MenuMan.TeamsInCompPlayoffs[iPostSeasonRound][i], false);
								Game.MenuMan.TeamSelectAllowAwayTeamChoice = true;
								Game.MenuMan.TeamSelectAllowHomeTeamChoice = false;
							}
						}
					}
					
					Game.MenuMan.FillFixturesForPlayOffs();
					Game.MenuMan.RenderingRegularSeason = false;
					Game.MenuMan.ScheduleScreen.Title = "National Championship";
					Game.MenuMan.PostGameStats.mScreenToReturnTo = Game.MenuMan.ScheduleScreen;
					Game.MenuMan.SaveLeagueProgress(Game.MenuMan.CurrentSaveSlot);
				}
			}
			// The trial-mode purchase dialog is raised after every path that reaches this point;
			// the early returns for a playoff loss or a league win skip it.
			if (Guide.IsTrialMode)
			{
				Game.MenuMan.mDialogActive = MenuManager.Dialog.eActive;
				Game.MenuMan.mHideDialog = false;
				Game.MenuMan.mDialogText.Clear();
				Game.MenuMan.mDialogContinueString = " Buy full game";
				Game.MenuMan.mDialogText.Add(Game.MenuMan.BuyIdea);
				Game.MenuMan.mDialogText.Add(Game.MenuMan.BuyIdea2);
				Game.MenuMan.mDialogText.Add(Game.MenuMan.BuyIdea3);
				Game.MenuMan.mDialogText.Add(Game.MenuMan.BuyIdea4);
				Game.MenuMan.mDialogText.Add(Game.MenuMan.BuyIdea5);
				Game.MenuMan.ScreenToProgressTo = Game.MenuMan.DummyBuyScreen;
			}
		}
	}
}
