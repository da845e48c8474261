/*
 * Draws the schedule, playoff-bracket and cup-fixture screens, and handles input for the
 * league-choice and line-up screens of the menu. All of it works through shared state on
 * Game.MenuMan: the sprite batch, the font, the colours, the team lists, the result tables and
 * ScrollPos, which each list renderer clamps and may write back. Each render method calls
 * DefaultRender first, then draws inside one FontSpriteBatch Begin/End pair, and calls
 * RenderPrompts before End so the prompts share that batch. Deleting a save slot takes two steps:
 * ChoiceScreenUpdate opens a confirm dialog and registers DeleteCurrentSlot to run after it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Timers;

namespace Lacrosse
{
    public partial class MenuScreen
    {
        /// <summary>
        /// Uses RenderingRegularSeason to choose between a scrollable list of the season's games
        /// with results and a bracket of playoff rounds. The bool argument is not read.
        /// </summary>
        public void ScheduleInfoRender( bool ignored)
        {
            // The standard screen is drawn first, so everything below is layered on top of it.
            DefaultRender(false);

            if (Game.MenuMan.RenderingRegularSeason)
            {
                // draw the regular season schedule and results
                int GamesPerSeason = Game.MenuMan.CurrLeagueCompInfo.PlayerSchedule.Length;

                // Y starts at 200 and moves down one row for each drawn game. X is reset on every
                // row so the away name ends exactly at AwayTeamPos.
                Vector2 ScoreDrawPostion = new Vector2(GetRenderWidth() * 0.5f - 30, 200);

                // Home names start 130 pixels right of centre and away names end 130 pixels left
                // of it. Both are pushed further out by the width of "@" below.
                float HomeTeamPos = GetRenderWidth() * 0.5f + 130;
                float AwayTeamPos = GetRenderWidth() * 0.5f - 130.0f;
                
                // Each team icon is drawn 80 pixels wide and one font line tall.
                Rectangle IconRect = new Rectangle(0, 0, 80, Game.MenuMan.DirtyEgo.LineSpacing);

                Vector2 HomeNamePos = new Vector2(0, 0);
                Vector2 ResHomeTeamPos = new Vector2(GetRenderWidth() * 0.5f, 200);
                Vector2 ResScoreDrawPosition = new Vector2(GetRenderWidth() * 0.5f, 200);
                Vector2 ResAwayTeamPos = new Vector2(GetRenderWidth() * 0.5f, 200);

                Game.MenuMan.FontSpriteBatch.Begin();

                Vector2 DrawingOffset = new Vector2();
                Rectangle BoxRect = new Rectangle();
                float Height = 20;
                BoxRect.Width = BoxRect.Height = (int)Height;
                Color BoxColour = Game.MenuMan.DeSelColour;
                int NumDisplayedLines = 11;
                int TotalLinesDrawn = 0;
                int NumLinesScrolled = 0;
                // A negative scroll position is clamped to 0 and written back, so it never
                // accumulates below the top.
                if(Game.MenuMan.ScrollPos < 0)
                {
                    Game.MenuMan.ScrollPos = 0;
                }
                // ScrollPos counts in units of six lines. With 20 games and 11 lines shown, at
                // most 9 lines can be skipped. A ScrollPos of 2 gives 12, which is more than 10,
                // so it is clamped to 9 lines and ScrollPos is stored as 1.5. When the whole
                // season fits on screen, MaxLinesToScroll is zero or negative, so this branch runs
                // with ScrollPos 0. NumLinesScrolled then becomes non-positive, which the draw
                // loop treats as nothing skipped, and the clamp above resets the negative
                // ScrollPos on the next call.
                int MaxLinesToScroll = GamesPerSeason - NumDisplayedLines;
                if (Game.MenuMan.ScrollPos * 6 > MaxLinesToScroll + 1)
                {
                    NumLinesScrolled = MaxLinesToScroll;
                    Game.MenuMan.ScrollPos = MaxLinesToScroll / 6.0f;
                }
                else
                {
                    NumLinesScrolled = (int)(Game.MenuMan.ScrollPos * 6);
                }

                // Moving left by half the width of "Bye" centres the bye label on the screen's
                // midline.
                DrawingOffset = Game.MenuMan.DirtyEgo.MeasureString("Bye");
                ResAwayTeamPos.X -= DrawingOffset.X * 0.5f;

                // Measures the "@" separator. The team columns are moved apart by its width, and
                // the separator itself is centred on the midline.
                DrawingOffset = Game.MenuMan.DirtyEgo.MeasureString("@");
                HomeTeamPos += DrawingOffset.X;
                AwayTeamPos -= DrawingOffset.X;
                ResHomeTeamPos.X -= DrawingOffset.X * 0.5f;

                // The score column starts one "-" width left of centre. Each row then also
                // subtracts the width of its home score.
                DrawingOffset = Game.MenuMan.DirtyEgo.MeasureString("-");
                ResScoreDrawPosition.X -= DrawingOffset.X;

                // The scroll bar appears only when the season has more games than the 11 visible
                // rows.
                if (GamesPerSeason > NumDisplayedLines)
                {
                    // draw scroll bar
                    Color Grey = new Color((byte)181, (byte)178, (byte)150, (byte)150);
                    Rectangle ScrollBarRect = new Rectangle();
                    ScrollBarRect.Width = Game.MenuMan.DirtyEgo.LineSpacing;
                    // The grey track spans exactly the 11 visible rows, using the same LineSpacing
                    // + 10 step as the rows below.
                    ScrollBarRect.Height = (Game.MenuMan.DirtyEgo.LineSpacing + 10) * NumDisplayedLines;
                    ScrollBarRect.X = (int)(GetRenderWidth() - ScrollBarRect.Width);
                    ScrollBarRect.Y = (int)ScoreDrawPostion.Y;
                    Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.ScrollBar, ScrollBarRect, Grey);
                    ScrollBarRect.Width = (int)(ScrollBarRect.Width * 0.8f);
                    // The thumb's height is the visible fraction of the track. With 22 games and
                    // 11 shown, it is half the track.
                    ScrollBarRect.Height = (int)((float)(ScrollBarRect.Height) * (float)NumDisplayedLines / GamesPerSeason);
                    ScrollBarRect.X += (int)(ScrollBarRect.Width / 8.0f);
                    // The thumb moves down by the fraction of games scrolled past. For example, 9
                    // of 20 games scrolled puts it 45% of the way down the track.
                    float yDrawRatio = NumLinesScrolled / (float)GamesPerSeason;
                    ScrollBarRect.Y += (int)((yDrawRatio) * (Game.MenuMan.DirtyEgo.LineSpacing + 10) * NumDisplayedLines);
                    Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.ScrollBar, ScrollBarRect, Color.White);
                }


                // draw the results / schedule

                int CurrResult = Game.MenuMan.CurrLeagueCompInfo.LeagueStandings[0].GamesPlayed();
                // Every game is walked: the first NumLinesScrolled games are skipped, the next
                // NumDisplayedLines are drawn, and the rest of the loop draws nothing.
                for (int counter = 0; counter < GamesPerSeason; counter++)
                {
                    if (NumLinesScrolled > 0)
                    {
                        NumLinesScrolled--;
                    }
                    else if (TotalLinesDrawn < NumDisplayedLines)
                    {
                        TotalLinesDrawn++;
                        HomeNamePos.Y = ScoreDrawPostion.Y;
                        ResHomeTeamPos.Y = ScoreDrawPostion.Y;
                        int AwayTeamIndex = 0, HomeTeamIndex = 0;

                        // The sign of a schedule entry picks which side the listed team is on, and
                        // TeamsInComp[0] fills the other side. For example, -3 makes team 3 the
                        // away side against team 0, and 5 makes team 5 the home side against team
                        // 0. An entry of 0 leaves both indices at 0.
                        if (Game.MenuMan.CurrLeagueCompInfo.PlayerSchedule[counter] < 0)
                        {
                            AwayTeamIndex = -Game.MenuMan.CurrLeagueCompInfo.PlayerSchedule[counter];
                        }
                        else
                        {
                            HomeTeamIndex = Game.MenuMan.CurrLeagueCompInfo.PlayerSchedule[counter];
                        }

                        // Both indices are equal only when the entry was 0, which is drawn as a
                        // bye with no names or icons.
                        if (AwayTeamIndex == HomeTeamIndex)
                        {
                            ResAwayTeamPos.Y = ScoreDrawPostion.Y;
                            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "Bye",
                                                                        ResAwayTeamPos, BoxColour);
                        }
                        else
                        {
                            string AwayTeamName = Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, 
                                                        Game.MenuMan.TeamsInComp[AwayTeamIndex].TeamName);
                            DrawingOffset = Game.MenuMan.DirtyEgo.MeasureString(AwayTeamName);
                            // Right-aligns the away name on AwayTeamPos. The icon sits 10 pixels
                            // to the right of that point.
                            ScoreDrawPostion.X = AwayTeamPos - DrawingOffset.X;
                            IconRect.X = (int)AwayTeamPos + 10;
                            IconRect.Y = (int)ScoreDrawPostion.Y;
                            Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.TeamsInComp[AwayTeamIndex].IconTex, IconRect, Color.White);
                            // Games are indexed in play order, so the entry equal to the count of
                            // games played is the next game, and it is highlighted in HeadColour.
                            if (counter == CurrResult)
                            {
                                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, AwayTeamName,
                                                                        ScoreDrawPostion, Game.MenuMan.HeadColour);
                            }
                            else
                            {
                                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, AwayTeamName,
                                                                    ScoreDrawPostion, BoxColour);
                            }

                            // Games before CurrResult have been played, so the score replaces the
                            // "@" separator. Scores come from entry 0 of the competition's
                            // LeagueStandings, indexed by game number.
                            if (counter < CurrResult)
                            {
                                ResScoreDrawPosition.Y = ResHomeTeamPos.Y;
                                Vector2 ResScoreDrawPositionTemp = ResScoreDrawPosition;
                                // Moving left by the width of the home score plus a space keeps
                                // the dash in a fixed column, whether the home score has one digit
                                // or two.
                                ResScoreDrawPositionTemp.X -= Game.MenuMan.DirtyEgo.MeasureString((Game.MenuMan.CurrLeagueCompInfo.LeagueStandings[0].HomeScores[counter] + " ")).X;
                                string ResScoreString = Game.MenuMan.CurrLeagueCompInfo.LeagueStandings[0].HomeScores[counter] + " - " + Game.MenuMan.CurrLeagueCompInfo.LeagueStandings[0].AwayScores[counter];
                                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, ResScoreString,
                                                                ResScoreDrawPositionTemp, BoxColour);
                            }
                            else
                            {
                                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "@",
                                                                    ResHomeTeamPos, BoxColour);
                            }
                            string HomeTeamName = Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, 
                                                        Game.MenuMan.TeamsInComp[HomeTeamIndex].TeamName);

                            // The home icon is placed 90 pixels left of the home column, between
                            // the separator and the home name.
                            IconRect.X = (int)HomeTeamPos - 90;
                            IconRect.Y = (int)ScoreDrawPostion.Y;
                            Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.TeamsInComp[HomeTeamIndex].IconTex, IconRect, Color.White);

                            DrawingOffset = Game.MenuMan.DirtyEgo.MeasureString(HomeTeamName);
                            // Home names are left-aligned at HomeTeamPos, mirroring the
                            // right-aligned away names.
                            HomeNamePos.X = HomeTeamPos;
                            if (counter == CurrResult)
                            {
                                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, HomeTeamName,
                                                                    
                                                                        HomeNamePos, Game.MenuMan.HeadColour);
                            }
                            else
                            {
                                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, HomeTeamName,
                                                                    
                                                                        HomeNamePos, BoxColour);
                            }
                        }
                        // The row step must match the LineSpacing + 10 used for the scroll track,
                        // or the thumb drifts out of step with the rows.
                        ScoreDrawPostion.Y += (Game.MenuMan.DirtyEgo.LineSpacing + 10);
                    }
                }

                // The regular-season view offers prompts to switch to the standings and to the
                // post-season bracket.
                RenderPrompts((int)(ePromptFlags.eProceedFlags | ePromptFlags.eBackFlags | ePromptFlags.eShowStandings | ePromptFlags.eShowPostSeason), false, Game.MenuMan.FontSpriteBatch, 0);
                Game.MenuMan.FontSpriteBatch.End();
            }
            else
            {
                // draw cup draw and results

                int NumRounds = 4;
                // The number of rounds is log2 of the bracket size. Any size other than 2, 4, 8 or
                // 16 keeps the default of 4 rounds.
                switch (Game.MenuMan.CurrLeagueCompInfo.NumTeamsInBracket)
                {
                    case 16:
                        NumRounds = 4;
                        break;
                    case 8:
                        NumRounds = 3;
                        break;
                    case 4:
                        NumRounds = 2;
                        break;
                    case 2:
                        NumRounds = 1;
                        break;
                    default:
                        break;
                }

                // Each round gets a column of equal width from the screen width minus 100 pixels.
                // With 4 rounds, each column is a quarter of what remains.
                int DisplayWidth=100;
                int SegmentWidth = (int)(GetRenderWidth()-DisplayWidth) / NumRounds;


                int NumRoundTeams = Game.MenuMan.CurrLeagueCompInfo.NumTeamsInBracket;




                // The first column starts at DisplayWidth / NumRounds + 1. With 4 rounds that is
                // 26 pixels.
                Vector2 ScoreDrawPostion = new Vector2(DisplayWidth / NumRounds + 1, 200);

                Game.MenuMan.FontSpriteBatch.Begin();
                Rectangle BoxRect = new Rectangle();
                float Height = 20;
                BoxRect.Width = BoxRect.Height = (int)Height;
                // Bracket text is drawn at 0.75 scale, and every vertical step below is scaled by
                // the same factor.
                float Scale = 0.75f;
                Color BoxColour = Game.MenuMan.DeSelColour;
                if (Game.MenuMan.ScrollPos < 0)
                {
                    Game.MenuMan.ScrollPos = 0;
                }

                float OffsetAdditive = 0;
                // Smaller brackets start lower down. With 8 teams (3 rounds), the first column
                // starts 2 × LineSpacing × 0.5 × 0.75 below 200.
                if (NumRounds < 4)
                {
                    OffsetAdditive += (int)Math.Pow(2, 4 - NumRounds) * Game.MenuMan.DirtyEgo.LineSpacing * 0.5f * Scale;
                }
                ScoreDrawPostion.Y += OffsetAdditive;

                for (int Round = 0; Round < NumRounds; Round++)
                {
                    // A round is revealed once the week number has reached that many playoff weeks
                    // past the regular season. One week into the playoffs shows round 0 with
                    // scores and round 1 with names only.
                    if (Round <= (Game.MenuMan.CurrLeagueCompInfo.WeekNo - Game.MenuMan.CurrLeagueCompInfo.NumRegularSeasonGames))
                    {
                        for (int TeamIndex = 0; TeamIndex < NumRoundTeams; TeamIndex++)
                        {
                            string HomeTeamName = Game.MenuMan.TeamsInCompPlayoffs[Round][TeamIndex].TeamName;
                            int CurrentTeamIndex = 0;
                            // Finds the playoff team's position in TeamsInComp, because the
                            // standings tables are indexed by that position.
                            foreach (TeamDef T in Game.MenuMan.TeamsInComp)
                            {
                                if (Game.MenuMan.TeamsInCompPlayoffs[Round][TeamIndex] == T)
                                {
                                    break;
                                }
                                CurrentTeamIndex++;
                            }

                            // Only rounds strictly before the current playoff week have results to
                            // show.
                            if (Round < (Game.MenuMan.CurrLeagueCompInfo.WeekNo - Game.MenuMan.CurrLeagueCompInfo.NumRegularSeasonGames))
                            {
                                // Even slots take HomeScores and odd slots take AwayScores, so
                                // each adjacent pair forms one match. Only the even slot gets the
                                // " OT" tag. Playoff scores are stored after the regular-season
                                // games, hence the NumRegularSeasonGames offset.
                                if ((TeamIndex & 1) == 0)
                                {
                                    HomeTeamName += " " + Game.MenuMan.LeagueStandings[CurrentTeamIndex].HomeScores[Round + Game.MenuMan.CurrLeagueCompInfo.NumRegularSeasonGames];
                                    if (Game.MenuMan.LeagueStandings[CurrentTeamIndex].OTplayed[Round + Game.MenuMan.CurrLeagueCompInfo.NumRegularSeasonGames] == true)
                                    {
                                        HomeTeamName += " OT";
                                    }
                                }
                                else
                                {
                                    HomeTeamName += " " + Game.MenuMan.LeagueStandings[CurrentTeamIndex].AwayScores[Round + Game.MenuMan.CurrLeagueCompInfo.NumRegularSeasonGames];
                                }
                            }
                            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, HomeTeamName),
                                                                        ScoreDrawPostion, BoxColour, 0, Vector2.Zero, Scale, SpriteEffects.None, 0);

                            // The gap doubles with each round. For 16 teams the step is 1, 2, 4
                            // and then 8 scaled lines.
                            ScoreDrawPostion.Y += (int)Math.Pow(2, 4 - NumRounds + Round) * Game.MenuMan.DirtyEgo.LineSpacing * Scale;
                        }
                    }
                    else // not seen this round therefore render TBD's
                    {
                        // Rounds not yet reached still fill every slot with "TBD", keeping the
                        // bracket shape.
                        for (int TeamIndex = 0; TeamIndex < NumRoundTeams; TeamIndex++)
                        {
                            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, "TBD"),
                                                                        ScoreDrawPostion, BoxColour, 0, Vector2.Zero, Scale, SpriteEffects.None, 0);

                            ScoreDrawPostion.Y += (int)Math.Pow(2, 4 - NumRounds + Round) * Game.MenuMan.DirtyEgo.LineSpacing * Scale;
                        }

                    }
                    // Moves to the next column and resets Y to the top.
                    ScoreDrawPostion.X += SegmentWidth;
                    ScoreDrawPostion.Y = 200;
                    // Adding half of the previous round's step centres each entry between the two
                    // entries that feed it. For example, in round 0 entries k and k+1 sit at y and
                    // y + s, and the round 1 entry sits at y + s/2.
                    OffsetAdditive += (int)Math.Pow(2, 4 - NumRounds + Round) * Game.MenuMan.DirtyEgo.LineSpacing * 0.5f * Scale;
                    ScoreDrawPostion.Y += OffsetAdditive;
                    // Each round has half as many teams as the one before.
                    NumRoundTeams /= 2;

                }

                // The bracket view offers a prompt to return to the regular-season schedule.
                RenderPrompts((int)(ePromptFlags.eProceedFlags | ePromptFlags.eBackFlags | ePromptFlags.eShowRegularSeason), false, Game.MenuMan.FontSpriteBatch, 0);
                Game.MenuMan.FontSpriteBatch.End();
            }
        }

        /// <summary>
        /// Lists cup fixtures from CompResults, two teams per row. The side showing team index 0 is
        /// highlighted in HeadColour and marked with an mPadTex box. The bool argument is not read.
        /// </summary>
        public void CupInfoRender(bool ignored)
        {
            DefaultRender(false);

            // One row per pair of teams, using integer division. For example, 9 teams give 4 rows.
            int NumHomeGames = Game.MenuMan.TeamsInComp.Count / 2;

            Vector2 ScoreDrawPostion = new Vector2(GetRenderWidth() * 0.5f - 30, 220);

            float HomeTeamPos = GetRenderWidth() * 0.5f + 120;
            float AwayTeamPos = GetRenderWidth() * 0.5f - 120.0f;
            Vector2 ResHomeTeamPos = new Vector2(0, 0);

            Vector2 ResAwayTeamPos = new Vector2(GetRenderWidth() * 0.5f, 220);

            Rectangle IconRect = new Rectangle(0, 0, 80, Game.MenuMan.DirtyEgo.LineSpacing);

            Game.MenuMan.FontSpriteBatch.Begin();
            Vector2 DrawingOffset = new Vector2();
            Rectangle BoxRect = new Rectangle();
            float Height = 20;
            BoxRect.Width = BoxRect.Height = (int)Height;
            Color BoxColour = Game.MenuMan.DeSelColour;
            int NumDisplayedLines = 12;
            int TotalLinesDrawn = 0;
            int NumLinesScrolled = 0;
            if (Game.MenuMan.ScrollPos < 0)
            {
                Game.MenuMan.ScrollPos = 0;
            }
            // Uses the same six-lines-per-ScrollPos scheme as the schedule list, with 12 visible
            // rows.
            int MaxLinesToScroll = NumHomeGames - NumDisplayedLines;
            if (Game.MenuMan.ScrollPos * 6 > MaxLinesToScroll + 1)
            {
                NumLinesScrolled = MaxLinesToScroll;
                Game.MenuMan.ScrollPos = MaxLinesToScroll / 6.0f;
            }
            else
            {
                NumLinesScrolled = (int)(Game.MenuMan.ScrollPos * 6);
            }

            DrawingOffset = Game.MenuMan.DirtyEgo.MeasureString("@");
            HomeTeamPos += DrawingOffset.X;
            AwayTeamPos -= DrawingOffset.X;
            // ResAwayTeamPos holds the "@" separator, centred on the midline by half its width.
            ResAwayTeamPos.X -= DrawingOffset.X * 0.5f;

            if (NumHomeGames > NumDisplayedLines)
            {
                // draw scroll bar
                Color Grey = new Color((byte)181, (byte)178, (byte)150, (byte)150);
                Rectangle ScrollBarRect = new Rectangle();
                ScrollBarRect.Width = Game.MenuMan.DirtyEgo.LineSpacing;
                // This track is 12 plain LineSpacings tall and placed 316 pixels right of the home
                // column. The thumb's size and offset are fractions of that height.
                ScrollBarRect.Height = Game.MenuMan.DirtyEgo.LineSpacing * NumDisplayedLines;
                ScrollBarRect.X = (int)(HomeTeamPos + 316);
                ScrollBarRect.Y = (int)ScoreDrawPostion.Y;
                Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.ScrollBar, ScrollBarRect, Grey);
                ScrollBarRect.Width = (int)(ScrollBarRect.Width * 0.8f);
                ScrollBarRect.Height = (int)((float)(ScrollBarRect.Height) * (float)NumDisplayedLines / NumHomeGames);
                ScrollBarRect.X += (int)(ScrollBarRect.Width / 8.0f);
                float yDrawRatio = NumLinesScrolled / (float)NumHomeGames;
                ScrollBarRect.Y += (int)((yDrawRatio) * Game.MenuMan.DirtyEgo.LineSpacing * NumDisplayedLines);
                Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.ScrollBar, ScrollBarRect, Color.White);
            }

            for (int counter = 0; counter < NumHomeGames; counter++)
            {
                if (NumLinesScrolled > 0)
                {
                    NumLinesScrolled--;
                }
                else if (TotalLinesDrawn < NumDisplayedLines)
                {
                    TotalLinesDrawn++;
                    ResAwayTeamPos.Y = ScoreDrawPostion.Y;
                    ResHomeTeamPos.Y = ScoreDrawPostion.Y;

                    // The fixture's HomeTeamIndex team is drawn in the left column, right-aligned
                    // on AwayTeamPos.
                    DrawingOffset = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, Game.MenuMan.TeamsInComp[Game.MenuMan.CompResults[counter].HomeTeamIndex].TeamName));
                    // Team index 0 gets an mPadTex marker box drawn at the left column's edge.
                    if (Game.MenuMan.CompResults[counter].HomeTeamIndex == 0)
                    {
                        BoxRect.X = (int)AwayTeamPos;
                        BoxRect.Y = (int)ScoreDrawPostion.Y;
                        Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mPadTex, BoxRect, BoxColour);
                    }
                    IconRect.X = (int)AwayTeamPos + 30;
                    IconRect.Y = (int)ScoreDrawPostion.Y;
                    Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.TeamsInComp[Game.MenuMan.CompResults[counter].HomeTeamIndex].IconTex, IconRect, Color.White);
                    ScoreDrawPostion.X = AwayTeamPos - DrawingOffset.X;
                    if (Game.MenuMan.CompResults[counter].HomeTeamIndex == 0)
                    {
                        Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, Game.MenuMan.TeamsInComp[Game.MenuMan.CompResults[counter].HomeTeamIndex].TeamName),
                                                                ScoreDrawPostion, Game.MenuMan.HeadColour);
                    }
                    else
                    {
                        Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, Game.MenuMan.TeamsInComp[Game.MenuMan.CompResults[counter].HomeTeamIndex].TeamName),
                                                                ScoreDrawPostion, BoxColour);
                    }
                    Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "@",
                                                            ResAwayTeamPos, BoxColour);

                    if (counter * 2 + 1 >= Game.MenuMan.TeamsInComp.Count)
                    {
                        DrawingOffset = Game.MenuMan.DirtyEgo.MeasureString("Bye");
                        ResHomeTeamPos.X = HomeTeamPos;
                        Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "Bye",
                                                                ResHomeTeamPos, BoxColour);
                    }
                    else
                    {
                        // The AwayTeamIndex team is drawn in the right column, left-aligned at
                        // HomeTeamPos. Its icon sits 110 pixels to the left of that column.
                        DrawingOffset = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, Game.MenuMan.TeamsInComp[Game.MenuMan.CompResults[counter].AwayTeamIndex].TeamName));
                        ResHomeTeamPos.X = HomeTeamPos;
                        if (Game.MenuMan.CompResults[counter].AwayTeamIndex == 0)
                        {
                            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, Game.MenuMan.TeamsInComp[Game.MenuMan.CompResults[counter].AwayTeamIndex].TeamName),
                                                                ResHomeTeamPos, Game.MenuMan.HeadColour);
                        }
                        else
                        {
                            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, Game.MenuMan.TeamsInComp[Game.MenuMan.CompResults[counter].AwayTeamIndex].TeamName),
                                                                ResHomeTeamPos, BoxColour);
                        }

                        IconRect.X = (int)HomeTeamPos - 110;
                        IconRect.Y = (int)ScoreDrawPostion.Y;
                        Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.TeamsInComp[Game.MenuMan.CompResults[counter].AwayTeamIndex].IconTex, IconRect, Color.White);

                        if (Game.MenuMan.CompResults[counter].AwayTeamIndex == 0)
                        {
                            // For team index 0 on the right side, the marker box is placed just
                            // after the end of its name.
                            BoxRect.X = (int)(HomeTeamPos + DrawingOffset.X);
                            BoxRect.Y = (int)ScoreDrawPostion.Y;
                            Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mPadTex, BoxRect, BoxColour);
                        }
                    }
                    // Rows step LineSpacing + 10, while the scroll track above is sized in plain
                    // LineSpacing units.
                    ScoreDrawPostion.Y += (Game.MenuMan.DirtyEgo.LineSpacing + 10);
                   
                }
            }

            // Only proceed and back prompts are offered on the cup screen.
            RenderPrompts((int)(ePromptFlags.eProceedFlags | ePromptFlags.eBackFlags), false, Game.MenuMan.FontSpriteBatch, 0);
            Game.MenuMan.FontSpriteBatch.End();
        }

        /// <summary>
        /// Linear scan that returns true at the first TeamsInComp entry equal to TD under ==. An
        /// empty list returns false.
        /// </summary>
        public bool IsAlreadySelected(TeamDef TD)
        {
            for (int counter = 0; counter < Game.MenuMan.TeamsInComp.Count; counter++)
            {
                if (Game.MenuMan.TeamsInComp[counter] == TD)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Counts how many teams earlier in TeamDefinitions share this team's LeagueName, which
        /// gives its position within its league. For leagues A, B, A, A, index 3 gives 2. An index
        /// past the end returns 0.
        /// </summary>
        private int GetDivIndexForTeam(int Index)
        {
            int DivCount = 0;
            if (Index >= Game.GameMan.TeamDefinitions.Count)
            {
                return 0;
            }
            for (int counter = 0; counter < Game.GameMan.TeamDefinitions.Count; counter++)
            {
                if (counter == Index)
                {
                    return DivCount;
                }
                if (Game.GameMan.TeamDefinitions[counter].LeagueName == Game.GameMan.TeamDefinitions[Index].LeagueName)
                {
                    DivCount++;
                }
            }
            return DivCount;
        }

        /// <summary>
        /// Acts only on the first selected item. That index is used for the save progress, the menu
        /// item and the slot description alike, so all three lists must line up.
        /// </summary>
        public void DeleteCurrentSlot()
        {
            for (int counter = 0; counter < Game.MenuMan.LeagueChoiceScreen.Items.Count; counter++)
            {
                if (Game.MenuMan.LeagueChoiceScreen.Items[counter].IsSelected == true)
                {
                    Game.MenuMan.DeleteLeagueProgress(counter);
                    // The item is removed and a "Start New Season" item is inserted at the same
                    // index, so the slot keeps its position and stays selected.
                    Game.MenuMan.LeagueChoiceScreen.Items.Remove(Game.MenuMan.LeagueChoiceScreen.Items[counter]);
                    Game.MenuMan.LeagueChoiceScreen.Items.Insert(counter, new MenuItem("Start New Season", new UpdateMenuFunc(Game.MenuMan.StartNewLeague), null));
                    Game.MenuMan.LeagueChoiceScreen.Items[counter].IsSelected = true;
                    Game.MenuMan.SaveSlotDescriptions[counter] = "";
                    return;
                }
            }
        }

        /// <summary>
        /// After the normal menu update, a fresh press of Y on any pad asks for confirmation before
        /// deleting the selected slot.
        /// </summary>
        public void ChoiceScreenUpdate()
        {
            DefaultUpdate();

            for (int counter = 0; counter < Game.CurrentPadState.Length; counter++)
            {
                GamePadButtons CurrentButtons = Game.CurrentPadState[counter].Buttons;

                if (CurrentButtons.Y == ButtonState.Pressed)
                {
                    // Edge-triggered: this fires only on the frame Y goes down, so holding the
                    // button does not reopen the dialog.
                    if (Game.LastPadState[counter].Buttons.Y != ButtonState.Pressed)
                    {
                        Game.MenuMan.mHideDialog = false;
                        // Setting the next screen to the current one keeps the choice screen
                        // active after the dialog closes. DeleteCurrentSlot is registered to run
                        // afterwards.
                        Game.MenuMan.ScreenToProgressTo = Game.MenuMan.CurrentScreen;
                        Game.MenuMan.PostDialogUpdateFunction = new UpdateMenuFunc(DeleteCurrentSlot);
                        Game.MenuMan.PopConfirmDialog();
                        // The dialog text is cleared and replaced after the pop call, leaving this
                        // single question.
                        Game.MenuMan.mDialogText.Clear();
                        Game.MenuMan.mDialogText.Add("Are you sure you wish to delete this team?");
                    }
                }
            }
        }

        /// <summary>
        /// Moves the line-up selection up or down for the team whose controller is active. Input on
        /// every pad and on the keyboard is read in the same frame.
        /// </summary>
        public void LineUpUpdate()
        {
            // While the system Guide overlay is visible, the method returns before any menu update
            // or input handling.
            if (Guide.IsVisible)
            {
                return;
            }
            
            DefaultUpdate();
            
            // The home team is used unless HomeController is false, in which case the away team is
            // used.
            TeamDef TeamDef = Game.GameMan.HomeTeam.TeamDefinition;
            if (Game.MenuMan.HomeController == false)
            {
                TeamDef = Game.GameMan.AwayTeam.TeamDefinition;
            }


            for (int counter = 0; counter < Game.CurrentPadState.Length; counter++)
            {
                // Matches a fresh D-pad press or the left stick crossing -0.5 on this frame.
                // Holding either one does not repeat. Each pad is checked separately, so two pads
                // acting in the same frame move the selection twice.
                if ((Game.CurrentPadState[counter].DPad.Down == ButtonState.Pressed &&
                        Game.LastPadState[counter].DPad.Down != ButtonState.Pressed) ||
                            (Game.CurrentPadState[counter].ThumbSticks.Left.Y < -0.5f &&
                                Game.LastPadState[counter].ThumbSticks.Left.Y > -0.5f)
                    ) // bit hacky but the way we want the menus feels to work
                {
                    NextPlayer(1, TeamDef);
                    // A new MenuChange cue is fetched and played on every move, replacing the
                    // stored MenuSoundCue.
                    Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                    Game.MenuMan.MenuSoundCue.Play();
                }
                // Mirrors the down case: a fresh D-pad press or the stick crossing 0.5 upward
                // moves the selection back by one.
                if ((Game.CurrentPadState[counter].DPad.Up == ButtonState.Pressed &&
                        Game.LastPadState[counter].DPad.Up != ButtonState.Pressed) ||
                            (Game.CurrentPadState[counter].ThumbSticks.Left.Y > 0.5f &&
                                Game.LastPadState[counter].ThumbSticks.Left.Y < 0.5f)
                    ) // bit hacky but the way we want the menus feels to work
                {
                    NextPlayer(-1, TeamDef);
                    Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                    Game.MenuMan.MenuSoundCue.Play();
                }
            }

            // The keyboard arrow keys use the same edge check, comparing against the previous
            // frame's keyboard state.
            if (Game.CurrentKeyboardState.IsKeyDown(Keys.Down) && !Game.LastKeyboardState.IsKeyDown(Keys.Down))
            {
                NextPlayer(1, TeamDef);
                Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                Game.MenuMan.MenuSoundCue.Play();
            }

            if (Game.CurrentKeyboardState.IsKeyDown(Keys.Up) && !Game.LastKeyboardState.IsKeyDown(Keys.Up)) 
            {
                NextPlayer(-1, TeamDef);
                Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                Game.MenuMan.MenuSoundCue.Play();
            }
        }
    }
}
