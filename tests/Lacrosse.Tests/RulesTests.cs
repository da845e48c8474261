using System.Linq;
using Xunit;

namespace Lacrosse.Tests
{
    // The officials' rules of a match as the game plays them (see RulesPlayTests for physics,
    // animation events and the pad).
    public class RulesTests
    {

        [Fact]
        public void JumpingTheFaceOffGivesTheOtherSideTheThrow()
        {
            using (GameRun run = GameRun.Start(false))
            {
                run.StartFriendly();
                Assert.Equal(0, run.Get(() => Game.GameMan.HomeTeam.SetPieceTaker.mPlayerControlled));
                // Called down, not yet whistled: pad one's taker presses the draw button.
                run.Until(() => Game.GameMan.mOfficials.CanITakeSetPiece(true) && !Game.GameMan.mOfficials.CanITakeSetPiece(false), 3000);
                run.Send("A");
                run.Until(() => Game.GameMan.GameState == GameManager.eGameState.AwayThrow, 100);
                Assert.Equal(1, run.Get(() => Game.GameMan.AwayTeam.TeamStats.NumFaceOffsWon));
                Assert.Equal(new[] { 0, 0, 0, 0, 0, 0 }, run.Get(() => Game.GameMan.HomeTeam.mPlayers.Select(p => p.CheckForValidSetPieceTaking()).ToArray()));
                // The away side takes it and play goes on.
                run.Until(() => Game.GameMan.GameState == GameManager.eGameState.InPlay, 3000);
                Assert.Equal("away", run.Get(() => Game.GameMan.MatchBall.LastHeldBy.mHome ? "home " + Game.GameMan.MatchBall.LastHeldBy.mRole : "away"));
            }
        }
    }
}
