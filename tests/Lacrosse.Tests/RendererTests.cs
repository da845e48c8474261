/*
 * Starts a game, reaches the main menu, then, on the game's side, enables the player renderer and
 * renders one new home player twice: first at the camera's target, then at the camera position
 * mirrored away from the target. The render list is cleared before each call and counted after it,
 * so the expected counts are one listed, then none.
 */
using Microsoft.Xna.Framework;
using Xunit;

namespace Lacrosse.Tests
{
    public class RendererTests
    {
        /// <summary>
        /// A player in front of the game's camera is put on the render list; one behind it is
        /// culled by the renderer's view frustum.
        /// </summary>
        [Fact]
        public void PlayerBehindTheCameraIsCulled()
        {
            using (GameRun run = GameRun.Start(false))
            {
                run.WaitFor("start");
                run.Press("Start");
                run.WaitFor("exit game");
                int[] listed = run.Get(() =>
                {
                    Game.PlayerRend.mActive = true;
                    Game.GameRenderer.UpdateTransform();
                    Player p = new Player(true);
                    p.mOurTeam = Game.GameMan.HomeTeam;
                    Vector3 ahead = Game.GameCamera.mTarget;
                    // The target is reflected through the camera position, so a camera at (0,0,10)
                    // looking at (0,0,0) gives (0,0,20), the same distance behind it.
                    Vector3 behind = Game.GameCamera.mPos - (Game.GameCamera.mTarget - Game.GameCamera.mPos);
                    int[] counts = new int[2];
                    Vector3[] places = new[] { ahead, behind };
                    for (int i = 0; i < 2; i++)
                    {
                        Game.PlayerRend.mPlayersToRender.Clear();
                        p.PI.PRILocation = Matrix.CreateTranslation(places[i] - Vector3.UnitZ);
                        Game.PlayerRend.Render(p);
                        counts[i] = Game.PlayerRend.mPlayersToRender.Count;
                    }
                    return counts;
                });
                Assert.Equal(new[] { 1, 0 }, listed);
            }
        }
    }
}
