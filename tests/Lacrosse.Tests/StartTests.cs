/*
 * Checks that pressing Start on the title screen opens a main menu listing seven named items, and
 * that choosing the entry after them, "exit game", ends the program.
 */
using Xunit;

namespace Lacrosse.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsTheMainMenuAndExitGameEndsTheProgram()
        {
            using (GameRun run = GameRun.Start(false))
            {
                run.WaitFor("start");
                run.Press("Start");
                run.WaitFor("exit game");
                string menu = run.Screen;
                foreach (string item in new[] { "local game", "network game", "stats", "upgrades", "options", "credits", "buy full game" })
                {
                    Assert.Contains(item, menu);
                }
                // Seven DPadDown presses move the cursor past the seven listed items to "exit
                // game", the eighth entry, if the cursor starts on the first item.
                for (int i = 0; i < 7; i++)
                {
                    run.Press("DPadDown");
                }
                run.Press("A");
                // Polls with empty inputs and stops as soon as the program reports it has ended;
                // if that takes more than 50 steps, the assertion below fails.
                for (int i = 0; i < 50 && !run.Ended; i++)
                {
                    run.Send("");
                }
                Assert.True(run.Ended);
            }
        }
    }
}
