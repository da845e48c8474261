using System.Linq;
using Xunit;

namespace Lacrosse.Tests
{
    // The officials' rules of a match as the game plays them (see RulesPlayTests for physics,
    // animation events and the pad).
    public class RulesTests
    {
        // Main menu -> Local Game -> Play Friendly; pad one takes the home side; the match starts.
        private static void StartMatch(GameRun run)
        {
            run.WaitFor("start");
            run.Press("Start");
            run.WaitFor("exit game");
            run.Press("A");
            run.WaitFor("play friendly");
            run.Press("A");
            run.WaitFor("Not Signed In");
            run.Press("DPadLeft");
            run.WaitFor("Change Team");
            run.Press("A");
            run.WaitFor("Helmet 1");
            run.Press("A");
            run.WaitFor("Ball");
            run.Press("A");
            run.WaitFor("15:00");
        }

        // Feeds the line until the game's state satisfies the check; fails after maxSteps.
        private static int Until(GameRun run, System.Func<bool> check, int maxSteps, string line = "")
        {
            for (int i = 0; i < maxSteps; i++)
            {
                run.Sync();
                if (run.Get(check))
                {
                    return i;
                }
                run.Send(line);
            }
            throw new System.Exception("not reached; last screen:\n" + run.Screen);
        }

        [Fact]
        public void JumpingTheFaceOffGivesTheOtherSideTheThrow()
        {
            using (GameRun run = GameRun.Start(false))
            {
                StartMatch(run);
                Assert.Equal(0, run.Get(() => Game.GameMan.HomeTeam.SetPieceTaker.mPlayerControlled));
                // Called down, not yet whistled: pad one's taker presses the draw button.
                Until(run, () => Game.GameMan.mOfficials.CanITakeSetPiece(true) && !Game.GameMan.mOfficials.CanITakeSetPiece(false), 3000);
                run.Send("A");
                Until(run, () => Game.GameMan.GameState == GameManager.eGameState.AwayThrow, 100);
                Assert.Equal(1, run.Get(() => Game.GameMan.AwayTeam.TeamStats.NumFaceOffsWon));
                Assert.Equal(new[] { 0, 0, 0, 0, 0, 0 }, run.Get(() => Game.GameMan.HomeTeam.mPlayers.Select(p => p.CheckForValidSetPieceTaking()).ToArray()));
                // The away side takes it and play goes on.
                Until(run, () => Game.GameMan.GameState == GameManager.eGameState.InPlay, 3000);
                Assert.Equal("away", run.Get(() => Game.GameMan.MatchBall.LastHeldBy.mHome ? "home " + Game.GameMan.MatchBall.LastHeldBy.mRole : "away"));
            }
        }
    }
}
