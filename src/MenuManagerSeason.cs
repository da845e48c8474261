/*
 * Runs a league season from the menu system. It sets team, bracket and season-length options from
 * debounced left/right input, builds each week's fixtures, saves and restores progress in per-slot
 * "LeagueProgress" XML files, and switches screens to start matches. Shared state carries the
 * season. CurrLeagueCompInfo.WeekNo selects which fixtures are built, and TeamsInComp holds the
 * teams with the player's team at index 0. CompResults receives the current week's fixtures as
 * indexes into TeamsInComp, and TeamsInCompPlayoffs holds one team list per playoff round. Weeks
 * past NumRegularSeasonGames are playoff rounds, so a loaded save rebuilds the bracket before
 * FillFixturesForPlayOffs pairs the current round.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using System.Xml.Serialization;

namespace Lacrosse
{
    #region Menu Manager Class
    public partial class MenuManager
    {
        /// <summary>
        /// Builds the current playoff round's fixtures in CompResults by pairing neighbouring
        /// entries of TeamsInCompPlayoffs[Round]. It then turns each pair's bracket positions into
        /// indexes into TeamsInComp, so the same lookups as the regular season work. The list for
        /// this round must already exist, as ContinueLeague builds it.
        /// </summary>
        public void FillFixturesForPlayOffs()
        {
            CompResults.Clear();

            // The first round has half the bracket size in games, and each completed round halves
            // it again. An 8-team bracket gives 4 games, then 2, then 1.
            int NumGames = CurrLeagueCompInfo.NumTeamsInBracket/2;
            for (int i = 0;i < (CurrLeagueCompInfo.WeekNo - CurrLeagueCompInfo.NumRegularSeasonGames);i++)
            {
                NumGames /= 2;
            }

            // Round 0 is the first week after the last regular-season week.
            int Round = (Game.MenuMan.CurrLeagueCompInfo.WeekNo - Game.MenuMan.CurrLeagueCompInfo.NumRegularSeasonGames);
            for (int i = 0; i < NumGames; i++)
            {
                CompetitionResultsInfo Curr = new CompetitionResultsInfo();

                // Bracket slot 2i is home and 2i+1 is away, matching the even/odd home/away choice
                // ContinueLeague makes for the player.
                Curr.AwayTeamIndex = (i * 2) + 1; //pairing them 1,2 3,4 5,6, etc
                Curr.HomeTeamIndex = (i * 2);

                TeamDef Team1 = TeamsInCompPlayoffs[Round][Curr.AwayTeamIndex];
                TeamDef Team2 = TeamsInCompPlayoffs[Round][Curr.HomeTeamIndex];

                // Teams are matched by reference. If a bracket team is not in TeamsInComp, its
                // index keeps the bracket position set above.
                int Count = 0;
                foreach (TeamDef Team in TeamsInComp)
                {
                    if (Team == Team1)
                    {
                        Curr.AwayTeamIndex = Count;
                    }
                    if (Team == Team2)
                    {
                        Curr.HomeTeamIndex = Count;
                    }
                    Count++;
                }

                CompResults.Add(Curr);
            }
        }

        /// <summary>
        /// Builds one regular-season week into CompResults with a rotating round-robin. Team 0, the
        /// player's team, stays in fixture 0 while the other indexes rotate by an offset derived
        /// from WeekNo. NumTeams / 2 fixtures are produced, using integer division. Even weeks make
        /// team 0 the home side and odd weeks the away side. The TeamSelect flags are set so only
        /// the player's side may be chosen.
        /// </summary>
        public void FillFixturesForLeague()
        {
            CompResults.Clear();

            int i;

            int Number = 0;

            // Even weeks use offset WeekNo / 2. With 6 teams, WeekNo 0 gives home/away pairs
            // (0,5), (1,4), (2,3), and WeekNo 2 (offset 1) gives (0,4), (5,3), (1,2).
            if ((CurrLeagueCompInfo.WeekNo % 2) == 0)
            {
                //EVEN

                Number = CurrLeagueCompInfo.WeekNo / 2;

                TeamSelectAllowHomeTeamChoice = true;
                TeamSelectAllowAwayTeamChoice = false;

                for (i = 0; i < (CurrLeagueCompInfo.NumTeams / 2); i++)
                {
                    CompetitionResultsInfo Curr = new CompetitionResultsInfo();

                    // Fixture 0 is always the player's game, which LeagueProceedToInfo and
                    // ContinueLeague read through CompResults[0].
                    if (i == 0)
                    {
                        Curr.HomeTeamIndex = 0;
                        Curr.AwayTeamIndex = (CurrLeagueCompInfo.NumTeams - Number) - 1;
                    }
                    else
                    {
                        // Home indexes that would drop below 1 wrap to the top of the range
                        // 1..NumTeams-1, so index 0 stays reserved for fixture 0.
                        if (i > Number)
                        {
                            Curr.HomeTeamIndex = (i - Number);
                        }
                        else
                        {
                            Curr.HomeTeamIndex = (CurrLeagueCompInfo.NumTeams - 1) - (Number - i);
                        }

                        Curr.AwayTeamIndex = (CurrLeagueCompInfo.NumTeams - Number) - 1 - i;

                        // Wrapping by NumTeams-1 rather than NumTeams keeps the result in
                        // 1..NumTeams-1 and skips team 0.
                        if (Curr.AwayTeamIndex <= 0)
                        {
                            Curr.AwayTeamIndex += CurrLeagueCompInfo.NumTeams - 1;
                        }
                    }

                    CompResults.Add(Curr);
                }
            }
            else
            {
                //ODD
                //do the same as above but swap them over
                Number = (CurrLeagueCompInfo.NumTeams - 1) * 2;
                // Odd weeks count the offset down from the far end of the season. With 6 teams and
                // WeekNo 1, Number = (10 - 2) / 2 = 4, the same offset as week 8, with venues
                // swapped. That gives away/home pairs (0,1), (2,5), (3,4).
                Number -= CurrLeagueCompInfo.WeekNo + 1;
                Number /= 2;

                TeamSelectAllowHomeTeamChoice = false;
                TeamSelectAllowAwayTeamChoice = true;

                for (i = 0; i < (CurrLeagueCompInfo.NumTeams / 2); i++)
                {
                    CompetitionResultsInfo Curr = new CompetitionResultsInfo();

                    if (i == 0)
                    {
                        Curr.AwayTeamIndex = 0;
                        Curr.HomeTeamIndex = (CurrLeagueCompInfo.NumTeams - Number) - 1;
                    }
                    else
                    {
                        if (i > Number)
                        {
                            Curr.AwayTeamIndex = (i - Number);
                        }
                        else
                        {
                            Curr.AwayTeamIndex = (CurrLeagueCompInfo.NumTeams - 1) - (Number - i);
                        }

                        Curr.HomeTeamIndex = (CurrLeagueCompInfo.NumTeams - Number) - 1 - i;

                        // The same wrap as in the even branch, here applied to the home side.
                        if (Curr.HomeTeamIndex <= 0)
                        {
                            Curr.HomeTeamIndex += CurrLeagueCompInfo.NumTeams - 1;
                        }
                    }

                    CompResults.Add(Curr);
                }
            }
        }

        /// <summary>
        /// Finishes league setup. It tops TeamsInComp up with random unused teams, shuffles all but
        /// the player's team, and creates a standings entry per team. It also records the player's
        /// opponent for every regular-season week. It then rewinds to week 0, loads that week's two
        /// teams into the game, saves to the current slot and shows the league info screen.
        /// </summary>
        public void LeagueProceedToInfo()
        {
            // Starts from the current count so teams already chosen, including the player's at
            // index 0, are kept.
            for (int i = Game.MenuMan.TeamsInComp.Count; i < Game.MenuMan.CurrLeagueCompInfo.NumTeams; i++)
            {
                TeamsInComp.Add(GetRandTeamForComp());
            }

            LeagueStandings.Clear();
            ShuffleTeamsInCompExceptFirst();

            for (int q = 0; q < Game.MenuMan.TeamsInComp.Count; q++)
            {
                LeagueStandings.Add(new LeagueResultsInfo(Game.MenuMan.TeamsInComp[q]));
            }

            CurrLeagueCompInfo.PlayerSchedule = new int[CurrLeagueCompInfo.NumRegularSeasonGames];
            // Goal and assist tallies are sized by the player's own squad, one slot per player of
            // TeamsInComp[0].
            CurrLeagueCompInfo.GoalsScored = new int[Game.MenuMan.TeamsInComp[0].PlayerInfo.Count];
            CurrLeagueCompInfo.AssistsScored = new int[Game.MenuMan.TeamsInComp[0].PlayerInfo.Count];
            
            Game.MenuMan.CurrLeagueCompInfo.WeekNo = 0;
            // Each pass builds a week's fixtures only to read the player's game; WeekNo is
            // advanced here and rewound afterwards.
            for (int i = 0; i < CurrLeagueCompInfo.NumRegularSeasonGames; i++)
            {
                Game.MenuMan.FillFixturesForLeague();
                Game.MenuMan.CurrLeagueCompInfo.WeekNo++;

                // The sign records the venue. A positive entry is the away opponent's index with
                // the player at home, and a negative entry is the home opponent with the player
                // away. Opponent indexes are never 0, so the sign is never lost; with 6 teams,
                // PlayerSchedule[1] is -1.
                if (CompResults[0].AwayTeamIndex == 0)
                {
                    CurrLeagueCompInfo.PlayerSchedule[i] = -CompResults[0].HomeTeamIndex;
                }
                else
                {
                    CurrLeagueCompInfo.PlayerSchedule[i] = CompResults[0].AwayTeamIndex;
                }
            }

            // Rewinds to the first week and rebuilds its fixtures, since the loop left CompResults
            // holding the last week generated.
            Game.MenuMan.CurrLeagueCompInfo.WeekNo = 0;
            FillFixturesForLeague();

            Game.GameMan.HomeTeam.UpdateFromDef(TeamsInComp[CompResults[0].HomeTeamIndex], false);
            Game.GameMan.AwayTeam.UpdateFromDef(TeamsInComp[CompResults[0].AwayTeamIndex], false);
            LeagueInfoScreen.Title = "Week " + (CurrLeagueCompInfo.WeekNo + 1).ToString();

            // NumTeams is resynced to the real list length after the fill.
            CurrLeagueCompInfo.NumTeams = TeamsInComp.Count;

            Game.MenuMan.CurrLeagueCompInfo.ClearResults();

            // Progress is saved before the first match, so the slot is listed as a season in
            // progress.
            SaveLeagueProgress(Game.MenuMan.CurrentSaveSlot);

            Game.GameMan.GameType = GameManager.eGameTypes.LeagueGame;
            LeagueInfoScreen.mScreenToReturnTo = LeagueTeamSelect;
            ChangeToScreen(LeagueInfoScreen);
        }

        /// <summary>
        /// Debounced left halves the cup size and right doubles it.
        /// </summary>
        private void ChangeNumTeamsInCup()
        {
            if (LeftDeBounce())
            {
                ChangeNumCupTeamsDir(-1);
            }
            else if (RightDeBounce())
            {
                ChangeNumCupTeamsDir(1);
            }
        }

        /// <summary>
        /// Steps the cup size up only, by doubling.
        /// </summary>
        private void ChangeNumCupTeams()
        {
            ChangeNumCupTeamsDir(1);
        }

        /// <summary>
        /// Cup sizes move by factors of two. A doubling is undone if it exceeds the number of team
        /// definitions; 16 with 12 definitions drops back to 8. Halving is floored at 4.
        /// </summary>
        private void ChangeNumCupTeamsDir(int dir)
        {
            if (dir > 0)
            {
                Game.MenuMan.CurrLeagueCompInfo.NumTeams *= 2;

                if (Game.MenuMan.CurrLeagueCompInfo.NumTeams > Game.GameMan.TeamDefinitions.Count)
                {
                    Game.MenuMan.CurrLeagueCompInfo.NumTeams = Game.MenuMan.CurrLeagueCompInfo.NumTeams / 2;
                }
            }
            else
            {
                Game.MenuMan.CurrLeagueCompInfo.NumTeams /= 2;

                if (Game.MenuMan.CurrLeagueCompInfo.NumTeams < 4)
                {
                    Game.MenuMan.CurrLeagueCompInfo.NumTeams = 4;
                }
            }
        }

        /// <summary>
        /// Left removes one team and then pulls the bracket and season length back into range.
        /// Right adds one team, which only loosens those limits.
        /// </summary>
        private void ChangeNumTeamsInLeague()
        {
            if (LeftDeBounce())
            {
                ChangeNumLeagueTeamsDir(-1);

                // The bracket may hold at most two thirds of the league, rounded down. With 12
                // teams reduced to 11 the limit is 22 / 3 = 7, so an 8-team bracket halves to 4.
                // Only one halving happens per press.
                if (CurrLeagueCompInfo.NumTeamsInBracket > ((Game.MenuMan.CurrLeagueCompInfo.NumTeams * 2) / 3))
                {
                    CurrLeagueCompInfo.NumTeamsInBracket /= 2;
                }

                // The season may not exceed 2 * (NumTeams - 1) games, which is 22 for 12 teams.
                if (CurrLeagueCompInfo.NumRegularSeasonGames > (2 * (CurrLeagueCompInfo.NumTeams - 1)))
                {
                    CurrLeagueCompInfo.NumRegularSeasonGames = 2 * (CurrLeagueCompInfo.NumTeams - 1);
                }
            }
            else if (RightDeBounce())
            {
                ChangeNumLeagueTeamsDir(1);
            }
        }

        /// <summary>
        /// The bracket size halves or doubles within 2..16, so a power of two stays a power of two.
        /// </summary>
        private void ChangeNumTeamsInLeagueBracket()
        {
            if (LeftDeBounce())
            {
                CurrLeagueCompInfo.NumTeamsInBracket /= 2;

                if (CurrLeagueCompInfo.NumTeamsInBracket < 2)
                {
                    CurrLeagueCompInfo.NumTeamsInBracket = 2;
                }
            }
            else if (RightDeBounce())
            {
                CurrLeagueCompInfo.NumTeamsInBracket *= 2;

                if (CurrLeagueCompInfo.NumTeamsInBracket > 16)
                {
                    CurrLeagueCompInfo.NumTeamsInBracket = 16;
                }

                // After doubling, a bracket above two thirds of the league is halved back. With 6
                // teams the limit is 4, so pressing right on a 4-team bracket leaves it at 4.
                if (CurrLeagueCompInfo.NumTeamsInBracket > ((Game.MenuMan.CurrLeagueCompInfo.NumTeams * 2) / 3))
                {
                    CurrLeagueCompInfo.NumTeamsInBracket /= 2;
                }
            }
        }

        /// <summary>
        /// Season length moves one game at a time. Lowering keeps it at least 4; raising keeps it
        /// at most 30 and at most 2 * (NumTeams - 1).
        /// </summary>
        private void ChangeNumGamesInRegularSeason()
        {
            if (LeftDeBounce())
            {
                CurrLeagueCompInfo.NumRegularSeasonGames--;

                if (CurrLeagueCompInfo.NumRegularSeasonGames < 4)
                {
                    CurrLeagueCompInfo.NumRegularSeasonGames = 4;
                }
            }
            else if (RightDeBounce())
            {
                CurrLeagueCompInfo.NumRegularSeasonGames++;
                
                if (CurrLeagueCompInfo.NumRegularSeasonGames > 30)
                {
                    CurrLeagueCompInfo.NumRegularSeasonGames = 30;
                }

                // With the minimum of 4 teams this cap is 6 games.
                if (CurrLeagueCompInfo.NumRegularSeasonGames > (2 * (CurrLeagueCompInfo.NumTeams - 1)))
                {
                    CurrLeagueCompInfo.NumRegularSeasonGames = 2 * (CurrLeagueCompInfo.NumTeams - 1);
                }
            }
        }

        /// <summary>
        /// League size moves by one, capped at the number of team definitions and floored at 4.
        /// </summary>
        private void ChangeNumLeagueTeamsDir(int dir)
        {
            if (dir > 0)
            {
                Game.MenuMan.CurrLeagueCompInfo.NumTeams++;

                if (Game.MenuMan.CurrLeagueCompInfo.NumTeams > Game.GameMan.TeamDefinitions.Count)
                {
                    Game.MenuMan.CurrLeagueCompInfo.NumTeams--;
                }
            }
            else
            {
                Game.MenuMan.CurrLeagueCompInfo.NumTeams--;

                if (Game.MenuMan.CurrLeagueCompInfo.NumTeams < 4)
                {
                    Game.MenuMan.CurrLeagueCompInfo.NumTeams = 4;
                }
            }
        }

        /// <summary>
        /// During the regular season the schedule returns to the league info screen; once WeekNo
        /// reaches NumRegularSeasonGames it returns to the league choice screen.
        /// </summary>
        private void LeagueProceedToSchedule()
        {
            if (CurrLeagueCompInfo.WeekNo < CurrLeagueCompInfo.NumRegularSeasonGames)
            {
                ScheduleScreen.mScreenToReturnTo = LeagueInfoScreen;
            }
            else
            {
                ScheduleScreen.mScreenToReturnTo = LeagueChoiceScreen;
            }

            ChangeToScreen(ScheduleScreen);
        }

        /// <summary>
        /// Configures team select for a league match. Teams cannot be changed, a choice must be
        /// made, and up to four controllers can join each side.
        /// </summary>
        private void LeagueProceedToTeamSelect()
        {
            ClearPadPositions();
            TeamSelect.Title = "League Game";
            TeamSelect.mScreenToReturnTo = ScheduleScreen;
            TeamSelectForceAChoice = true;
            TeamSelectAllowTeamChange = false;
            TeamSelectMaxAwayTeamControllers = 4;
            TeamSelectMaxHomeTeamControllers = 4;
            ChangeToScreen(TeamSelect);
        }

        /// <summary>
        /// Picks a random team definition for the competition. When definitions outnumber the
        /// entered teams, it keeps drawing until one is not in TeamsInComp; such a team must exist
        /// because there are more definitions than entries. Otherwise it returns any random
        /// definition, so duplicates are possible.
        /// </summary>
        TeamDef GetRandTeamForComp()
        {
            int ListSize = Game.GameMan.TeamDefinitions.Count;
            bool TooBig = false;

            // TooBig means every definition could already be in use, so no unused team is
            // guaranteed.
            if (ListSize <= TeamsInComp.Count)
            {
                TooBig = true;
            }

            if (TooBig)
            {
                // NextDouble is below 1, but rounding the float product can reach ListSize, so
                // that case maps to index 0.
                int Index = (int)((float)Game.MenuMan.CupRand.NextDouble() * ListSize);

                if (Index == ListSize)
                {
                    Index = 0;
                }

                return Game.GameMan.TeamDefinitions[Index];
            }

            // The loop condition is always true on this path, so the loop ends only through the
            // return inside it.
            do
            {
                int Index = (int)((float)Game.MenuMan.CupRand.NextDouble() * ListSize);

                // A draw that rounds up to ListSize is discarded and drawn again.
                if (Index < ListSize)
                {
                    bool Found = false;
                    for (int i = 0; i < TeamsInComp.Count; i++)
                    {
                        if (TeamsInComp[i] == Game.GameMan.TeamDefinitions[Index])
                        {
                            Found = true;
                        }
                    }

                    if (!Found)
                    {
                        return Game.GameMan.TeamDefinitions[Index];
                    }
                }
            }
            while (!TooBig);

            return Game.GameMan.TeamDefinitions[0];
        }

        /// <summary>
        /// Reports whether the slot's save file exists. No device, a disconnected device or any
        /// exception all count as no season in progress.
        /// </summary>
        private bool LeagueInProgress(int Index)
        {
            string filename = "LeagueProgress" + Index.ToString() + ".dat";
            try
            {
                if (Game.SaveDevice == null)
                {
                    return false;
                }

                if (!Game.SaveDevice.IsConnected)
                {
                    return false;
                }

                //Open a storage container.
                StorageContainer container = Game.SaveDevice.OpenContainer(Game.MenuMan.GetContainerName());

                string path = Path.Combine(container.Path, filename);

                //Check to see whether the save exists.
                if (!File.Exists(path))
                {
                    //If not, dispose of the container and return.
                    container.Dispose();
                    return false;
                }
                else
                {
                    //Dispose the container, for safety.
                    container.Dispose();
                    return true;
                }
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Begins a fresh season in the slot of the selected menu item. It clears teams and playoff
        /// lists, resets the league info and its results, and moves on to team selection.
        /// </summary>
        public void StartNewLeague()
        {
            TeamsInComp.Clear();
            ClearPlayoffTeams();

            // The slot is the position of the first selected item; if none is selected it equals
            // the item count.
            int Count = 0;
            foreach (MenuItem Item in Game.MenuMan.CurrentScreen.Items)
            {
                if (Item.IsSelected)
                {
                    break;
                }
                Count++;
            }

            Game.MenuMan.CurrentSaveSlot = Count;

            Game.MenuMan.CurrLeagueCompInfo.ReSet();
            Game.MenuMan.CurrLeagueCompInfo.ClearResults();
            SetDefaultGameType();

            RenderingRegularSeason = true;
            ScheduleScreen.Title = "Schedule";

            ChangeToScreen(LeagueTeamSelect);
        }

        /// <summary>
        /// Returns the first definition with this league name in TeamDefinitions order, or null if
        /// none match.
        /// </summary>
        public TeamDef GetFirstTeamInLeague(string LeagueName)
        {
            for (int i = 0; i < Game.GameMan.TeamDefinitions.Count; i++)
            {
                if (Game.GameMan.TeamDefinitions[i].LeagueName == LeagueName)
                {
                    return Game.GameMan.TeamDefinitions[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Scans backwards, so it returns the last matching definition, or null.
        /// </summary>
        public TeamDef GetLastTeamInLeague(string LeagueName)
        {
            for (int i = Game.GameMan.TeamDefinitions.Count - 1; i >= 0; i--)
            {
                if (Game.GameMan.TeamDefinitions[i].LeagueName == LeagueName)
                {
                    return Game.GameMan.TeamDefinitions[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Both names must match exactly. The result is null when a saved team is no longer
        /// defined, which the loaders handle by substitution.
        /// </summary>
        private TeamDef GetTeamDef(string TeamName, string LeagueName)
        {
            for (int i = 0; i < Game.GameMan.TeamDefinitions.Count; i++)
            {
                if ((Game.GameMan.TeamDefinitions[i].LeagueName == LeagueName) &&
                    (Game.GameMan.TeamDefinitions[i].TeamName == TeamName))
                {
                    return Game.GameMan.TeamDefinitions[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Deletes the slot's save file if present. It returns quietly when there is no connected
        /// device and swallows any exception.
        /// </summary>
        public void DeleteLeagueProgress(int Index)
        {
            string filename = "LeagueProgress" + Index.ToString() + ".dat";
            try
            {
                if (Game.SaveDevice == null)
                {
                    return;
                }

                if (!Game.SaveDevice.IsConnected)
                {
                    return;
                }

                //Open a storage container.
                StorageContainer container = Game.SaveDevice.OpenContainer(Game.MenuMan.GetContainerName());

                string path = Path.Combine(container.Path, filename);

                //Check to see whether the save exists.
                if (File.Exists(path))
                {
                    File.Delete(path);
                    container.Dispose();
                }
                else
                {
                    container.Dispose();
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Splits the sorted standings into east and west lists by each team's Eastern flag,
        /// keeping the sorted order and sharing the same entries.
        /// </summary>
        public void DoEastAndWestStandings()
        {
            EastLeagueStandings.Clear();
            WestLeagueStandings.Clear();

            foreach (LeagueResultsInfo Curr in CurrLeagueStandings)
            {
                if (Curr.TeamDefinition.Eastern)
                {
                    EastLeagueStandings.Add(Curr);
                }
                else
                {
                    WestLeagueStandings.Add(Curr);
                }
            }
        }

        /// <summary>
        /// Restores a season from the slot's XML save and replaces CurrLeagueCompInfo. It relinks
        /// each saved team name to a live TeamDef, rebuilds TeamsInComp and both standings lists,
        /// and splits them by conference. It returns false if the device is absent or anything
        /// throws, including a missing file.
        /// </summary>
        private bool LoadLeagueProgress(int Index)
        {
            string filename = "LeagueProgress" + Index.ToString() + ".dat";
            try
            {
                if (Game.SaveDevice == null)
                {
                    return false;
                }

                if (!Game.SaveDevice.IsConnected)
                {
                    return false;
                }

                //Open a storage container.
                StorageContainer container = Game.SaveDevice.OpenContainer(Game.MenuMan.GetContainerName());

                string path = Path.Combine(container.Path, filename);

                //Open the file.
                Stream stream = File.OpenRead(path);
                XmlSerializer serializer = new XmlSerializer(typeof(LeagueCompInfo));

                // From here on CurrLeagueCompInfo is the newly loaded object.
                Game.MenuMan.CurrLeagueCompInfo = (LeagueCompInfo)serializer.Deserialize(stream);

                LeagueStandings.Clear();

                int MessageNum = 0;
                TeamsInComp.Clear();

                ClearPlayoffTeams();

                // LeagueTeamInfo and LeagueStandings are read at the same index. The i-th saved
                // team becomes TeamsInComp[i], which keeps the player's team at index 0.
                for (int i = 0; i < Game.MenuMan.CurrLeagueCompInfo.LeagueTeamInfo.Length; i++)
                {
                    TeamDef Info = GetTeamDef(Game.MenuMan.CurrLeagueCompInfo.LeagueTeamInfo[i].TeamName, Game.MenuMan.CurrLeagueCompInfo.LeagueTeamInfo[i].LeagueName);

                    if (Info != null)
                    {
                        Game.MenuMan.CurrLeagueCompInfo.LeagueStandings[i].TeamDefinition = Info;
                        TeamsInComp.Add(Info);
                    }
                    else
                    {
                        // A team no longer defined is replaced by a random unused one, and its
                        // standings row is pointed at that team. The count drives the notice
                        // below.
                        TeamsInComp.Add(GetRandTeamForComp());
                        Game.MenuMan.CurrLeagueCompInfo.LeagueStandings[i].TeamDefinition = TeamsInComp[TeamsInComp.Count - 1];
                        MessageNum++;
                    }

                    LeagueStandings.Add(Game.MenuMan.CurrLeagueCompInfo.LeagueStandings[i]);
                }

                // CurrLeagueStandings holds the same entries as LeagueStandings, sorted for
                // display and bracket seeding.
                Game.MenuMan.CurrLeagueStandings.Clear();

                for (int i = 0; i < Game.MenuMan.TeamsInComp.Count; i++)
                {
                    Game.MenuMan.CurrLeagueStandings.Add(Game.MenuMan.LeagueStandings[i]);
                }
                Game.MenuMan.CurrLeagueStandings.Sort(new MenuScreen.LeagueStandingComparer());

                DoEastAndWestStandings();

                // Loading continues with the substitutes; the dialog only informs the player.
                if (MessageNum > 0)
                {
                    //give out a prompt to say some teams not found
                    //but carry on
                    mDialogActive = Dialog.eActive;
                    mDialogContinueString = " Continue";
                    mDialogText.Clear();
                    mHideDialog = false;
                    mDialogText.Add(mTeamsNotFound);
                    mDialogText.Add(mTeamsNotFound2); //strings need to be here because the screen might not be matchday when this is called
                }

                //Close the file.
                stream.Close();

                //Dispose the container.
                container.Dispose();

                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Loads a slot in order to describe it. It runs the same restore as LoadLeagueProgress, so
        /// it overwrites CurrLeagueCompInfo, TeamsInComp and the standings. It leaves the playoff
        /// lists untouched and shows no dialog.
        /// </summary>
        private bool LoadLeagueProgressDesc(int Index, ref string Desc)
        {
            string filename = "LeagueProgress" + Index.ToString() + ".dat";
            try
            {
                if (Game.SaveDevice == null)
                {
                    return false;
                }

                if (!Game.SaveDevice.IsConnected)
                {
                    return false;
                }

                //Open a storage container.
                StorageContainer container = Game.SaveDevice.OpenContainer(Game.MenuMan.GetContainerName());

                string path = Path.Combine(container.Path, filename);

                //Open the file.
                Stream stream = File.OpenRead(path);
                XmlSerializer serializer = new XmlSerializer(typeof(LeagueCompInfo));

                Game.MenuMan.CurrLeagueCompInfo = (LeagueCompInfo)serializer.Deserialize(stream);

                LeagueStandings.Clear();

                int MessageNum = 0;
                TeamsInComp.Clear();

                for (int i = 0; i < Game.MenuMan.CurrLeagueCompInfo.LeagueTeamInfo.Length; i++)
                {
                    TeamDef Info = GetTeamDef(Game.MenuMan.CurrLeagueCompInfo.LeagueTeamInfo[i].TeamName, Game.MenuMan.CurrLeagueCompInfo.LeagueTeamInfo[i].LeagueName);

                    if (Info != null)
                    {
                        Game.MenuMan.CurrLeagueCompInfo.LeagueStandings[i].TeamDefinition = Info;
                        TeamsInComp.Add(Info);
                    }
                    else
                    {
                        TeamsInComp.Add(GetRandTeamForComp());
                        Game.MenuMan.CurrLeagueCompInfo.LeagueStandings[i].TeamDefinition = TeamsInComp[TeamsInComp.Count - 1];
                        MessageNum++;
                    }

                    LeagueStandings.Add(Game.MenuMan.CurrLeagueCompInfo.LeagueStandings[i]);
                }

                Game.MenuMan.CurrLeagueStandings.Clear();

                for (int i = 0; i < Game.MenuMan.TeamsInComp.Count; i++)
                {
                    Game.MenuMan.CurrLeagueStandings.Add(Game.MenuMan.LeagueStandings[i]);
                }
                Game.MenuMan.CurrLeagueStandings.Sort(new MenuScreen.LeagueStandingComparer());

                DoEastAndWestStandings();

                // WeekNo 3 of a 10-game season gives "Week 4/10 Playing as " plus the saved name
                // of team 0. In the playoffs the week exceeds the season length, as in "Week
                // 12/10".
                Desc = "Week " + (Game.MenuMan.CurrLeagueCompInfo.WeekNo + 1).ToString() + "/" + Game.MenuMan.CurrLeagueCompInfo.NumRegularSeasonGames.ToString()
                    + " Playing as " + Game.MenuMan.CurrLeagueCompInfo.LeagueTeamInfo[0].TeamName;

                //Close the file.
                stream.Close();

                //Dispose the container.
                container.Dispose();

                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// The description comes from loading the whole slot.
        /// </summary>
        private bool GetLeagueInfo(int Index, ref string Desc)
        {
            return (LoadLeagueProgressDesc(Index, ref Desc));
        }

        /// <summary>
        /// Resumes the selected slot. In the regular season it builds this week's fixtures and
        /// opens the league info screen. Past it, it rebuilds the playoff bracket round by round
        /// from saved scores and opens the championship schedule.
        /// </summary>
        private void ContinueLeague()
        {
            int Count = 0;
            foreach (MenuItem Item in Game.MenuMan.CurrentScreen.Items)
            {
                if (Item.IsSelected)
                {
                    break;
                }
                Count++;
            }

            Game.MenuMan.CurrentSaveSlot = Count;

            if (!LoadLeagueProgress(Game.MenuMan.CurrentSaveSlot))
            {
                PopInfoDialog("Failed to load");
                return;
            }

            // WeekNo at or beyond NumRegularSeasonGames means the playoffs have begun.
            if (CurrLeagueCompInfo.WeekNo >= CurrLeagueCompInfo.NumRegularSeasonGames)
            {
                ClearPlayoffTeams();
                //pick the numteamsinbracket teams that did best during the regular season

                int[] BracketIndices = GetIndicesForNumTeams();

                // Round 0 is seeded from the sorted standings at the positions
                // GetIndicesForNumTeams returns. Their order sets the pairings 0-1, 2-3 and so on.
                for (int i = 0; i < CurrLeagueCompInfo.NumTeamsInBracket; i++)
                {
                    TeamsInCompPlayoffs[0].Add(Game.MenuMan.CurrLeagueStandings[BracketIndices[i]].TeamDefinition);
                }

                // Each completed round is replayed, and NumGames halves first. With 10 regular
                // games, WeekNo 12 and an 8-team bracket, round 0's 4 games fill round 1, then
                // round 1's 2 games fill round 2. Winners are appended in game order, so
                // neighbours pair up next round.
                int NumGames = CurrLeagueCompInfo.NumTeamsInBracket;
                int Round = 0;
                for (int i = 0; i < CurrLeagueCompInfo.WeekNo - CurrLeagueCompInfo.NumRegularSeasonGames; i++)
                {
                    NumGames /= 2;
                    Round++;

                    for (int q = 0; q < NumGames; q++)
                    {
                        LeagueResultsInfo HomeTeam = null;
                        LeagueResultsInfo AwayTeam = null;

                        // Only the first NumTeamsInBracket standings are searched, so bracket
                        // teams are found only when they sit in those positions.
                        for (int r = 0; r < Game.MenuMan.CurrLeagueCompInfo.NumTeamsInBracket; r++)
                        {
                            if (Game.MenuMan.CurrLeagueStandings[r].TeamDefinition == Game.MenuMan.TeamsInCompPlayoffs[Round - 1][q*2])
                            {
                                HomeTeam = Game.MenuMan.CurrLeagueStandings[r];
                            }
                            else if (Game.MenuMan.CurrLeagueStandings[r].TeamDefinition == Game.MenuMan.TeamsInCompPlayoffs[Round - 1][q*2 + 1])
                            {
                                AwayTeam = Game.MenuMan.CurrLeagueStandings[r];
                            }
                        }

                        // Round i's scores are stored after the regular-season entries, at index
                        // NumRegularSeasonGames + i. The home side advances only by outscoring the
                        // away side; a tie sends the away team through.
                        if (HomeTeam.HomeScores[Game.MenuMan.CurrLeagueCompInfo.NumRegularSeasonGames + i] > AwayTeam.AwayScores[Game.MenuMan.CurrLeagueCompInfo.NumRegularSeasonGames + i])
                        {
                            Game.MenuMan.TeamsInCompPlayoffs[Round].Add(HomeTeam.TeamDefinition);
                        }
                        else
                        {
                            Game.MenuMan.TeamsInCompPlayoffs[Round].Add(AwayTeam.TeamDefinition);
                        }
                    }
                }

                FillFixturesForPlayOffs();

                int CurrentRound = Game.MenuMan.CurrLeagueCompInfo.WeekNo - Game.MenuMan.CurrLeagueCompInfo.NumRegularSeasonGames;

                // Finds the player's team in the current round. An even slot plays at home against
                // the next slot and an odd slot plays away against the previous one, matching
                // FillFixturesForPlayOffs. If the player is eliminated, the game's teams are left
                // as they were.
                for (int i = 0; i < TeamsInCompPlayoffs[CurrentRound].Count; i++)
                {
                    if (TeamsInCompPlayoffs[CurrentRound][i] == TeamsInComp[0])
                    {
                        if ((i % 2) == 0)
                        {
                            Game.GameMan.HomeTeam.UpdateFromDef(TeamsInCompPlayoffs[CurrentRound][i], false);
                            Game.GameMan.AwayTeam.UpdateFromDef(TeamsInCompPlayoffs[CurrentRound][i + 1], false);
                            TeamSelectAllowHomeTeamChoice = true;
                            TeamSelectAllowAwayTeamChoice = false;
                        }
                        else
                        {
                            Game.GameMan.HomeTeam.UpdateFromDef(TeamsInCompPlayoffs[CurrentRound][i - 1], false);
                            Game.GameMan.AwayTeam.UpdateFromDef(TeamsInCompPlayoffs[CurrentRound][i], false);
                            TeamSelectAllowAwayTeamChoice = true;
                            TeamSelectAllowHomeTeamChoice = false;
                        }
                    }
                }

                Game.MenuMan.RenderingRegularSeason = false;
                ScheduleScreen.Title = "National Championship";
                ScheduleScreen.mScreenToReturnTo = LeagueChoiceScreen;
                Game.GameMan.GameType = GameManager.eGameTypes.LeagueGame;
                ChangeToScreen(ScheduleScreen);
                
            }
            else
            {
                // Regular season: rebuild this week's fixtures, where fixture 0 is the player's
                // game.
                Game.MenuMan.RenderingRegularSeason = true;
                ScheduleScreen.Title = "Schedule";
                ClearPlayoffTeams();
                FillFixturesForLeague();

                Game.GameMan.HomeTeam.UpdateFromDef(TeamsInComp[CompResults[0].HomeTeamIndex], false);
                Game.GameMan.AwayTeam.UpdateFromDef(TeamsInComp[CompResults[0].AwayTeamIndex], false);
                LeagueInfoScreen.Title = "Week " + (CurrLeagueCompInfo.WeekNo + 1).ToString();
                CurrLeagueCompInfo.NumTeams = TeamsInComp.Count;
                Game.GameMan.GameType = GameManager.eGameTypes.LeagueGame;
                ChangeToScreen(LeagueInfoScreen);
            }
        }

        /// <summary>
        /// Entry to league mode; trial copies get the purchase prompt instead. Otherwise it builds
        /// one menu item per save slot: a description that continues the season for slots that
        /// load, and Start New Season for the rest. With no saves at all it skips the choice screen
        /// and starts a season in slot 0.
        /// </summary>
        private void StartLeague()
        {
            if (Guide.IsTrialMode)
            {
                ShowBuyNeeded();
                return;
            }

            Game.GameMan.IndoorGame = true;
            TeamsInComp.Clear();
            ClearPlayoffTeams();

            LeagueChoiceScreen.Items.Clear();

            bool AnySavedGames = false;

            for (int i = 0; i < NUM_SAVE_SLOTS; i++)
            {
                if (!LeagueInProgress(i))
                {
                    LeagueChoiceScreen.Items.Add(new MenuItem("Start New Season", new UpdateMenuFunc(StartNewLeague), null));
                    SaveSlotDescriptions[i] = "";
                }
                else
                {
                    // Each description load overwrites the current league state; ContinueLeague
                    // reloads the chosen slot before play.
                    if (GetLeagueInfo(i, ref SaveSlotDescriptions[i]))
                    {
                        AnySavedGames = true;
                        LeagueChoiceScreen.Items.Add(new MenuItem(SaveSlotDescriptions[i], new UpdateMenuFunc(ContinueLeague), null));
                    }
                    else
                    {
                        LeagueChoiceScreen.Items.Add(new MenuItem("Start New Season", new UpdateMenuFunc(StartNewLeague), null));
                        SaveSlotDescriptions[i] = "";
                    }
                }
            }

            if (AnySavedGames)
            {
                ChangeToScreen(LeagueChoiceScreen);
            }
            else
            {
                StartNewLeague();
                // StartNewLeague took its slot from the selection on the previous screen, so the
                // slot is forced to 0 here.
                Game.MenuMan.CurrentSaveSlot = 0;
            }

            LeagueInfoScreen.mScreenToReturnTo = LeagueChoiceScreen;

            Game.GameMan.IndoorGame = true;
            Game.GameMan.ProGame = false;
            // Drops the teams the description loads left in the list.
            Game.MenuMan.TeamsInComp.Clear();
        }

        private void GoToMainMenu() 
        {
            ChangeToScreen(MainMenu);
        }

        /// <summary>
        /// Subscribes the game's network handler to NetworkSession.InviteAccepted before showing
        /// the main menu.
        /// </summary>
        private void ProceedToMainMenu()
        {
            Microsoft.Xna.Framework.Net.NetworkSession.InviteAccepted += new EventHandler
                    <Microsoft.Xna.Framework.Net.InviteAcceptedEventArgs>(Game.GameMan.GameNet.InviteAccepted);

            ChangeToScreen(MainMenu);
        }

        /// <summary>
        /// Waits for the second loading stage, resets both teams and prepares the in-game menu for
        /// a local or network game. It then either switches back to the in-game menu or starts a
        /// new match.
        /// </summary>
        public void StartGameP()
        {
            Game.MenuMan.LoadingStarted = true;

            // Blocks the calling thread while loading finishes, pumping the audio engine and, in
            // network games, the session about once a millisecond.
            while (!Game.GameMan.SecondLoadingCompleted)
            {
                Game.audioEngine.Update();
                if (Game.GameMan.NetworkGame)
                {
                    Game.GameMan.GameNet.UpdateNetworkGame();
                }
                System.Threading.Thread.Sleep(1);
            }

            Game.GameMan.HomeTeam.ReSet();
            Game.GameMan.AwayTeam.ReSet();

            // Local games take the difficulty from settings and clear to light blue. Network games
            // use a fully transparent colour and no clear.
            if (!Game.GameMan.NetworkGame)
            {
                Game.GameMan.DifficultyLevel = Game.GameSettings.DifficultyLevel;
                Game.MenuMan.InGameMenu.ClearScreen = true;
                Game.MenuMan.InGameMenu.mBackGroundColour = Color.LightBlue;
            }
            else 
            {
                Game.MenuMan.InGameMenu.ClearScreen = false;
                Game.MenuMan.InGameMenu.mBackGroundColour = new Color(255, 255, 255, 0);
            }

            if (Game.GameMan.NetworkGame)
            {
                Game.GameMan.GameNet.UpdateNetworkGame();
            }

            // If the current screen returns to the in-game menu, it only switches back to it.
            // Otherwise it sets HideNextFrame and starts a new match.
            if (CurrentScreen.mScreenToReturnTo == InGameMenu)
            {
                ChangeToScreen(InGameMenu);
            }
            else
            {
                if (FirstGame)
                {
                    FirstGame = false;
                }
                ChangeToScreen(InGameMenu);
                HideNextFrame = true;
                Game.GameMan.StartNewGame();
            }

            if (Game.GameMan.NetworkGame)
            {
                Game.GameMan.GameNet.SetLocalReadyFlags();
            }
        }

        private void ResumeGame()
        {
            Game.MenuMan.ChangeToScreen(Game.MenuMan.CurrentScreen.mScreenToReturnTo);
        }

        private void StartGame()
        {
            StartGameP();
        }

        /// <summary>
        /// Switches screens. It resets the screen timer and scroll, deselects every item on the old
        /// screen and selects the first item on the new one. It keeps the old screen for drawing
        /// the transition and restarts the transition timer. StartNewLeague and ContinueLeague rely
        /// on this selection to find the save slot.
        /// </summary>
        public void ChangeToScreen(MenuScreen DestScreen)
        {
            Game.MenuMan.mScreenTimer = 0.0f;
            MenuScreen CurrScreen = CurrentScreen;

            ScrollPos = 0.0f;

            foreach (MenuItem Item in CurrScreen.Items)
            {
                Item.IsSelected = false;
            }

            MenuItem NewItem;

            // An empty destination screen gets no selected item.
            if (DestScreen.Items.Count > 0)
            {
                NewItem = DestScreen.Items[0];
                NewItem.IsSelected = true;
            }

            LastScreenForRender = CurrentScreen;
            CurrentScreen = DestScreen;
            TransitionTimer = mFullTransitionTime;
        }

        /// <summary>
        /// Copies the string, replacing each character the font lacks with '_'. "Café" becomes
        /// "Caf_" if the font has no 'é', and an empty string returns empty.
        /// </summary>
        public string GetSafeString(SpriteFont FontToCheck, string OrigString)
        {
            string Ret = "";

            foreach (char Curr in OrigString)
            {
                if (FontToCheck.Characters.Contains(Curr))
                {
                    Ret += Curr;
                }
                else
                {
                    Ret += '_';
                }
            }

            return Ret;
        }
    }
    #endregion
}
