/*
 * Drives the menus through GameRun to create a conference and a team, rename and rate one of its
 * players, and recolour and restyle its home uniform. After saving, each test checks what was
 * saved in two ways: the XML file written under run.Saves, and the state read back through
 * Game.MenuMan and Game.GameMan after the team is picked again. One test starts a second run on
 * the first run's save folder to check that the new conference and team load again. OpenTeamEdit
 * must come first; MakeTeamAndEdit then continues from the team-choice screen it leaves open.
 */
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
            // Three downs and A select the fourth Local Game item, which is the one whose text the
            // previous wait looked for.
            run.Press("DPadDown", "DPadDown", "DPadDown", "A");
            run.WaitFor("CHOOSE TEAM TO EDIT");
        }

        /// <summary>
        /// Sends a fixed number of empty inputs. It is used where no screen text marks the end of a
        /// save or a screen change, so the test simply lets that many steps pass.
        /// </summary>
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
                // The pause lets the new conference settle; X then starts the new team, and the
                // line after it names the team.
                Wait(run, 30);
                run.Send("X");
                run.Send("Hawks");
                run.WaitFor("Save Successful");
                run.Press("A");
                Wait(run, 30);
                // After the success message is dismissed and the pause, A picks the highlighted
                // team, the one just made, and its edit menu opens.
                run.Press("A");
                run.WaitFor("edit players");
                run.Press("A");
                run.WaitFor("SELECT PLAYER");
                run.Press("A");
                run.WaitFor("change name");
                // A opens the name keyboard and the next line supplies the name; the screen title
                // shows it upper-cased.
                run.Send("A");
                run.Send("Bob Smith");
                run.WaitFor("PLAYER EDIT: BOB SMITH");
                // The team being edited is read through the home team slot, so PlayerInfo[0] is
                // the player just renamed.
                float before = run.Get(() => Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[0].mStarRating);
                // DPadDown moves to the row below the name, and ten DPadRight sends raise the star
                // rating. The test only checks that the rating went up, not by how much.
                run.Press("DPadDown");
                for (int i = 0; i < 10; i++)
                {
                    run.Send("DPadRight");
                }
                Wait(run, 5);
                float after = run.Get(() => Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[0].mStarRating);
                Assert.True(after > before);
                // The first B returns to the player list, where the player shows as position plus
                // name; the second B returns to the team menu with its save prompt.
                run.Press("B");
                run.WaitFor("GK Bob Smith");
                run.Press("B");
                run.WaitFor("save changes");
                // Four downs and A pick the fifth item of that menu, the save entry.
                run.Press("DPadDown", "DPadDown", "DPadDown", "DPadDown", "A");
                run.WaitFor("Save Successful");
                run.Press("A");
                Wait(run, 30);
                // The wildcard pattern searches every subfolder and must match exactly one file;
                // that file must contain the new name.
                string[] files = Directory.GetFiles(run.Saves, "*Hawks.xml", SearchOption.AllDirectories);
                Assert.Single(files);
                Assert.Contains("Bob Smith", File.ReadAllText(files[0]));

                // Back to team select, pick Hawks again: the saved name is there.
                run.Press("B");
                // Picking the team again must still show the renamed goalkeeper.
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
                // A on the first team in the list, which is a default team, must be refused.
                run.Press("A");
                run.WaitFor("Sorry, you cannot edit default teams");
            }
        }

        // New conference "My Conf" and a new team "Hawks" in it, then the team is picked to edit.
        private static void MakeTeamAndEdit(GameRun run)
        {
            // Same steps as the first test: conference "My Conf", team "Hawks", save, then pick
            // it. This leaves the game on the team's edit menu.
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
        }

        [Fact]
        public void HomeUniformColourAndHelmetStyleAreSavedAndSeenWhenPickedAgain()
        {
            using (GameRun run = GameRun.Start(true))
            {
                OpenTeamEdit(run);
                MakeTeamAndEdit(run);
                // DPadDown and A open the second item of the team menu, the uniform editor,
                // starting on jersey colour.
                run.Press("DPadDown", "A");
                run.WaitFor("edit jersey color");
                // The colour and style are read before editing so that the asserts below can show
                // both have changed.
                string colourBefore = run.Get(() => Game.MenuMan.EditStrip.ShirtColor.ToString());
                int styleBefore = run.Get(() => (int)Game.MenuMan.EditStrip.ShirtStyle);
                // The colour picker: A opens it on the jersey colour (white), the stick moves the
                // fine pointer away from white, A goes to the hue strip and the stick moves along
                // it; B closes the picker keeping the colour picked.
                run.Press("A");
                // Fifteen pushes are enough to move the fine pointer off white; the exact count
                // only has to yield a different colour.
                for (int i = 0; i < 15; i++)
                {
                    run.Send("LeftThumbstickRight");
                }
                run.Press("A");
                for (int i = 0; i < 10; i++)
                {
                    run.Send("LeftThumbstickRight");
                }
                run.Press("B");
                string colour = run.Get(() => Game.MenuMan.EditStrip.ShirtColor.ToString());
                Assert.NotEqual(colourBefore, colour);
                // Change Helmet Style is the seventh item.
                run.Press("DPadDown", "DPadDown", "DPadDown", "DPadDown", "DPadDown", "DPadDown", "A");
                Wait(run, 5);
                int style = run.Get(() => (int)Game.MenuMan.EditStrip.ShirtStyle);
                Assert.NotEqual(styleBefore, style);
                // The style's name is kept because the saved XML stores ShirtStyle by that name,
                // as the file check below expects.
                string styleName = run.Get(() => Game.MenuMan.EditStrip.ShirtStyle.ToString());
                run.Press("B");
                run.WaitFor("save changes");
                // At the save prompt, the home team's first kit already holds the picked colour,
                // which shows Kits[0] is the uniform being edited.
                Assert.Equal(colour, run.Get(() => Game.GameMan.HomeTeam.TeamDefinition.Kits[0].ShirtColor.ToString()));
                run.Press("DPadDown", "DPadDown", "DPadDown", "DPadDown", "A");
                run.WaitFor("Save Successful");
                run.Press("A");
                Wait(run, 30);
                string[] files = Directory.GetFiles(run.Saves, "Hawks.xml", SearchOption.AllDirectories);
                Assert.Single(files);
                Assert.Contains("<ShirtStyle>" + styleName + "</ShirtStyle>", File.ReadAllText(files[0]));

                // Picked again: its home uniform has the new colour and style.
                run.Press("B");
                // Picking Hawks again must reload the same colour and style into EditStrip.
                run.WaitFor("CHOOSE TEAM TO EDIT");
                run.Press("A");
                run.WaitFor("edit players");
                run.Press("DPadDown", "A");
                run.WaitFor("edit jersey color");
                Assert.Equal(colour, run.Get(() => Game.MenuMan.EditStrip.ShirtColor.ToString()));
                Assert.Equal(style, run.Get(() => (int)Game.MenuMan.EditStrip.ShirtStyle));
            }
        }

        [Fact]
        public void MadeTeamIsThereAfterRestart()
        {
            // The save folder path is kept outside the first using block so the second run,
            // started on it, reads what the first run wrote after that run is disposed.
            string saves;
            using (GameRun run = GameRun.Start(true))
            {
                saves = run.Saves;
                OpenTeamEdit(run);
                MakeTeamAndEdit(run);
            }
            using (GameRun run = GameRun.Start(true, saves))
            {
                run.WaitFor("start");
                run.Press("Start");
                run.WaitFor("exit game");
                // The division list must be "NLL" followed by the new conference, and the team
                // found by name "Hawks" must carry that conference as its LeagueName.
                Assert.Equal("NLL,My Conf", run.Get(() => string.Join(",", Game.GameMan.DivisionNames)));
                Assert.Equal("My Conf", run.Get(() => Game.GameMan.TeamDefinitions.Find(t => t.TeamName == "Hawks").LeagueName));
            }
        }

        [Fact]
        public void EmptyConferenceNameIsRefused()
        {
            using (GameRun run = GameRun.Start(true))
            {
                OpenTeamEdit(run);
                // An empty conference name leads to "Save Device Error", and the division count
                // stays at one, so no division was added.
                run.Send("RightShoulder");
                run.Send("");
                run.WaitFor("Save Device Error");
                Assert.Equal(1, run.Get(() => Game.GameMan.DivisionNames.Count));
            }
        }
    }
}
