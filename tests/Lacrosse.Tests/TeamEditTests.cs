using System.IO;
using Xunit;

namespace Lacrosse.Tests
{
    public class TeamEditTests
    {
        // Main menu -> Local Game -> Edit Teams.
        private static void OpenTeamEdit(GameRun run)
        {
            run.WaitFor("start");
            run.Press("Start");
            run.WaitFor("exit game");
            run.Press("A");
            run.WaitFor("edit teams");
            run.Press("DPadDown", "DPadDown", "DPadDown", "A");
            run.WaitFor("CHOOSE TEAM TO EDIT");
        }

        private static void Wait(GameRun run, int steps)
        {
            for (int i = 0; i < steps; i++)
            {
                run.Send("");
            }
        }

        [Fact]
        public void PlayerOfAMadeTeamIsRenamedSavedAndSeenWhenPickedAgain()
        {
            using (GameRun run = GameRun.Start(true))
            {
                OpenTeamEdit(run);
                // New conference, then a new team in it: each keyboard dialog takes the next line.
                run.Send("RightShoulder");
                run.Send("My Conf");
                Wait(run, 30);
                run.Send("X");
                run.Send("Hawks");
                run.WaitFor("Save Successful");
                run.Press("A");
                Wait(run, 30);
                run.Press("A");
                run.WaitFor("edit players");
                run.Press("A");
                run.WaitFor("SELECT PLAYER");
                run.Press("A");
                run.WaitFor("change name");
                run.Send("A");
                run.Send("Bob Smith");
                run.WaitFor("PLAYER EDIT: BOB SMITH");
                float before = run.Get(() => Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[0].mStarRating);
                run.Press("DPadDown");
                for (int i = 0; i < 10; i++)
                {
                    run.Send("DPadRight");
                }
                Wait(run, 5);
                float after = run.Get(() => Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[0].mStarRating);
                Assert.True(after > before);
                run.Press("B");
                run.WaitFor("GK Bob Smith");
                run.Press("B");
                run.WaitFor("save changes");
                run.Press("DPadDown", "DPadDown", "DPadDown", "DPadDown", "A");
                run.WaitFor("Save Successful");
                run.Press("A");
                Wait(run, 30);
                string[] files = Directory.GetFiles(run.Saves, "*Hawks.xml", SearchOption.AllDirectories);
                Assert.Single(files);
                Assert.Contains("Bob Smith", File.ReadAllText(files[0]));

                // Back to team select, pick Hawks again: the saved name is there.
                run.Press("B");
                run.WaitFor("CHOOSE TEAM TO EDIT");
                run.Press("A");
                run.WaitFor("edit players");
                run.Press("A");
                run.WaitFor("GK Bob Smith");
            }
        }

        [Fact]
        public void DefaultTeamCannotBeEdited()
        {
            using (GameRun run = GameRun.Start(true))
            {
                OpenTeamEdit(run);
                run.Press("A");
                run.WaitFor("Sorry, you cannot edit default teams");
            }
        }
    }
}
