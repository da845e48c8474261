using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Lacrosse
{
    /// <summary>
    /// The menu manager's shared state, colours and dialog messages, and the season types that
    /// the season screens and the save files use.
    /// </summary>
    public partial class MenuManager
    {
        public enum Dialog
        {
            eInActive,
            eActive,
            eActiveWithStringInput
        };

        /// <summary>
        /// Kit colour slots of the strip editor. eNumColBeingEdited is a count, not a slot.
        /// </summary>
        public enum ColorBeingEdited
        {
            eBaseShirt,
            eSecondShirt,
            eBaseShort,
            eSecondShort,
            eNumberCol,
            eHelmetCol,
            eSecondHelmetCol,
            eShaftCol,
            eHeadCol,
            eNumColBeingEdited
        };

        public enum StripBeingEdited
        {
            eHomeKit,
            eAwayKit,
            eThirdKit
        };

        /// <summary>
        /// One fixture of a season week or playoff round. The indices are positions in TeamsInComp.
        /// </summary>
        public class CompetitionResultsInfo
        {
            public int HomeTeamIndex;
            public int AwayTeamIndex;
            public int HomeScore;
            public int AwayScore;
            public bool ExtraTimePlayed;

            /// <summary>
            /// Takes the score of the match just played.
            /// </summary>
            public void FillFromGame()
            {
                HomeScore = Game.GameMan.HomeTeam.TeamScore;
                AwayScore = Game.GameMan.AwayTeam.TeamScore;
                ExtraTimePlayed = Game.GameMan.ExtraTimePlayed;
            }

            /// <summary>
            /// Simulates a fixture the user did not play. Each side scores up to 6 goals plus up to
            /// 2 per star of its rating. Without AllowDraw a tie goes to extra time, won by either
            /// side.
            /// </summary>
            public void GenRandResult(TeamDef Home, TeamDef Away, bool AllowDraw)
            {
                HomeScore = Game.MenuMan.CupRand.Next(7) + (int)(Game.MenuMan.CupRand.NextDouble() * 2 * Home.StarRating);
                AwayScore = Game.MenuMan.CupRand.Next(7) + (int)(Game.MenuMan.CupRand.NextDouble() * 2 * Away.StarRating);
                ExtraTimePlayed = false;

                if (!AllowDraw && HomeScore == AwayScore)
                {
                    ExtraTimePlayed = true;
                    if (Game.MenuMan.CupRand.Next(2) == 0)
                    {
                        HomeScore++;
                    }
                    else
                    {
                        AwayScore++;
                    }
                }
            }
        }

        /// <summary>
        /// One team's row of the season table. Slot n of the score arrays is the team's n-th game,
        /// regular season first, then the playoff rounds.
        /// </summary>
        public class LeagueResultsInfo
        {
            public const int MaxGames = 30 + 4;

            public TeamDef TeamDefinition;
            public int[] HomeScores = new int[MaxGames];
            public int[] AwayScores = new int[MaxGames];
            public bool[] OTplayed = new bool[MaxGames];
            public int HomeWins, HomeLosses, HomeDraws;
            public int AwayWins, AwayLosses, AwayDraws;
            public int HomeGoalsFor, HomeGoalsAgainst;
            public int AwayGoalsFor, AwayGoalsAgainst;
            public int RegularSeasonPoints;
            public int RegularSeasonGD;

            public LeagueResultsInfo()
            {
            }

            public LeagueResultsInfo(TeamDef Def)
            {
                TeamDefinition = Def;
            }

            public int GamesPlayed()
            {
                return HomeWins + HomeLosses + HomeDraws + AwayWins + AwayLosses + AwayDraws;
            }

            /// <summary>
            /// Two points a win and one a draw.
            /// </summary>
            public int Points()
            {
                return 2 * (HomeWins + AwayWins) + HomeDraws + AwayDraws;
            }

            public int GoalDifference()
            {
                return HomeGoalsFor + AwayGoalsFor - HomeGoalsAgainst - AwayGoalsAgainst;
            }
        }

        public const int NUM_SAVE_SLOTS = 3;
        public const int NumBackTex = 19;

        public Texture2D[] mBackScreen = new Texture2D[NumBackTex];
        public Texture2D[] mEquipmentIcons = new Texture2D[(int)Equipment.EquipmentType.eNumEquipmentTypes];
        public SpriteFont GaldaTro;
        public SpriteFont BigGaldaTro;
        public float BigFactor = 1.5f;

        public Color HeadColour = new Color(255, 200, 40);
        public Color DeSelColour = new Color(220, 220, 220);
        public Color DarkDeSelColour = new Color(120, 120, 120);
        public Color TitleColour = new Color(255, 255, 255);
        /// <summary>
        /// The colour picker's strip, from left to right.
        /// </summary>
        public Color[] mBaseCols = new Color[] { new Color(255, 255, 255), new Color(255, 0, 0),
            new Color(255, 128, 0), new Color(255, 255, 0), new Color(0, 255, 0), new Color(0, 255, 255),
            new Color(0, 0, 255), new Color(128, 0, 255), new Color(255, 0, 255), new Color(0, 0, 0) };
        public bool mColPickActive;
        public Vector2 CamRot;

        public Equipment.EquipmentType EquipTypeSel;
        public float CreditScreenScrollLength = 60.0f;
        public float CreditScreenScrollSpeed = 60.0f;
        public int mFullTransitionTime = 500;
        public bool mDisplayingIntro = true;
        public string LoadStatusString = "";
        public string mDialogString = "";
        private object GuideCallbackObject = new object();
        private string mContainerName = "Lacrosse";
        public bool FirstGame = true;
        public int PlayerToBeSubbedIndex = -1;
        public TeamDef PreEditDef = new TeamDef();
        public TeamDef PreLineUpDef = new TeamDef();

        // Season and cup state
        public Random CupRand = new Random();
        public LeagueCompInfo CurrLeagueCompInfo = new LeagueCompInfo();
        public List<CompetitionResultsInfo> CompResults = new List<CompetitionResultsInfo>();
        public List<LeagueResultsInfo> LeagueStandings = new List<LeagueResultsInfo>();
        public List<LeagueResultsInfo> CurrLeagueStandings = new List<LeagueResultsInfo>();
        public List<LeagueResultsInfo> EastLeagueStandings = new List<LeagueResultsInfo>();
        public List<LeagueResultsInfo> WestLeagueStandings = new List<LeagueResultsInfo>();
        public List<TeamDef>[] TeamsInCompPlayoffs = new List<TeamDef>[] { new List<TeamDef>(), new List<TeamDef>(), new List<TeamDef>(), new List<TeamDef>() };
        public List<TeamDef> TeamsInCompShuffle = new List<TeamDef>();
        public bool RenderingRegularSeason = true;
        public string[] SaveSlotDescriptions = new string[NUM_SAVE_SLOTS];

        // Dialog messages
        public string BuyIdea = "Thanks for playing the trial.";
        public string BuyIdea2 = "The full game unlocks Season Mode,";
        public string BuyIdea3 = "network games, career stats,";
        public string BuyIdea4 = "upgrades and team editing.";
        public string BuyIdea5 = "Buy the full game now?";
        private string FullNeeded = "Editing teams needs the full game.";
        private string FullNeeded1 = "Buy it from the Marketplace to make";
        private string FullNeeded2 = "your own teams, players and kits.";
        public string SignedInFail = "This controller has no profile signed in";
        public string SignedInFail1 = "that may play this game.";
        public string SignedInFail2 = "Sign in to continue.";
        private string InviteSignedInFail = "You accepted a game invite, but no";
        private string InviteSignedInFail1 = "profile that may play online";
        private string InviteSignedInFail2 = "is signed in on this controller.";
        private string InviteSignedInFail3 = "Sign in and accept the invite again.";
        private string SaveOption = "This team has unsaved changes.";
        private string SaveOption2 = "Continue to save them, or";
        private string SaveOption3 = "press back to return and leave";
        private string SaveOption4 = "without saving.";
        private string StartWithNoTeamSelectedString = "No controller has chosen a team,";
        private string StartWithNoTeamSelectedString2 = "so the computer will play both sides.";
        private string mTeamsNotFound = "Some teams of this season were not found";
        private string mTeamsNotFound2 = "and have been replaced by other teams.";
        private string mNotInDemo = "This is not available in the trial game.";
        private string mUpdateAvailable = "A new version of the game is available.";
        private string mUpdateAvailable2 = "Continue to visit the web site.";
        private string mContentLost = "Some game content could not be loaded.";
    }

    public class CompTeamInfo
    {
        public string TeamName;
        public string LeagueName;
    }

    /// <summary>
    /// A season in progress, as saved in its slot's LeagueProgress file.
    /// </summary>
    public class LeagueCompInfo
    {
        public int NumTeams;
        public int NumTeamsInBracket;
        public int NumRegularSeasonGames;
        public int WeekNo;
        public int[] PlayerSchedule;            // The user's opponent each week; negative when away
        public int[] GoalsScored;               // Season goals of each player of the user's team
        public int[] AssistsScored;
        public CompTeamInfo[] LeagueTeamInfo;
        public MenuManager.LeagueResultsInfo[] LeagueStandings;

        public LeagueCompInfo()
        {
            ReSet();
        }

        /// <summary>
        /// Default season options: eight teams, a double round robin and a four-team playoff.
        /// </summary>
        public void ReSet()
        {
            NumTeams = 8;
            NumTeamsInBracket = 4;
            NumRegularSeasonGames = 2 * (NumTeams - 1);
            WeekNo = 0;
        }

        /// <summary>
        /// Zeroes the season's goal and assist counts of the user's players.
        /// </summary>
        public void ClearResults()
        {
            if (GoalsScored != null)
            {
                Array.Clear(GoalsScored, 0, GoalsScored.Length);
            }
            if (AssistsScored != null)
            {
                Array.Clear(AssistsScored, 0, AssistsScored.Length);
            }
        }
    }
}
