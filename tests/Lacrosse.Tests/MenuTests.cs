/*
 * Checks main-menu behaviour: the options are changed and then kept across a restart, the trial's
 * purchase message and Marketplace notes, the credits, the in-game debug menu, and recovery from a
 * broken settings file. Tests reach screens through ToMainMenu and OpenOptions and let frames
 * settle with Steps. OptionValues reads the nine settings as the nine screen lines just above
 * "Return". Persistence is tested by starting a second run on the same saves folder, or by writing
 * Lacrosse/UserSettings.xml inside that folder directly before or during a run.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Lacrosse.Tests
{
    public class MenuTests
    {
        private static void ToMainMenu(GameRun run)
        {
            run.WaitFor("start");
            run.Press("Start");
            run.WaitFor("exit game");
        }

        /// <summary>
        /// Steps sends only empty lines, so the game advances without any button held.
        /// </summary>
        private static void Steps(GameRun run, int count)
        {
            for (int i = 0; i < count; i++)
            {
                run.Send("");
            }
        }

        private static string[] OptionValues(GameRun run)
        {
            run.WaitFor("OPTIONS MENU");
            string[] lines = run.Screen.Split('\n');
            int end = Array.IndexOf(lines, "Return");
            return lines.Skip(end - 9).Take(9).ToArray();
        }

        private static void OpenOptions(GameRun run)
        {
            // Four DPadDown presses and then A open the options menu, assuming the cursor starts
            // on the first main-menu item.
            run.Press("DPadDown", "DPadDown", "DPadDown", "DPadDown", "A");
        }

        [Fact]
        public void OptionsChangeEverySettingAndKeepThemAfterARestart()
        {
            string saves;
            string[] changed;
            using (GameRun run = GameRun.Start(false))
            {
                saves = run.Saves;
                ToMainMenu(run);
                OpenOptions(run);
                Assert.Equal(new[] { "On", "On", "90", "Easy", "Overhead", "On", "50", "50", "50" }, OptionValues(run));
                // Each move changes one setting, and the DPadDown paired with it moves the cursor
                // to the next row, so all nine settings are changed in order.
                foreach (string move in new[] { "DPadRight", "DPadLeft", "DPadRight", "DPadRight", "DPadRight", "DPadLeft", "DPadLeft", "DPadRight", "DPadLeft" })
                {
                    run.Press(move, "DPadDown");
                }
                // Five empty steps let a frame with the new values and the saved file appear
                // before they are read.
                Steps(run, 5);
                changed = OptionValues(run);
                Assert.Equal(new[] { "Off", "Off", "150", "Hard", "Classic", "Off", "49", "52", "49" }, changed);
                // The settings file is written under a "Lacrosse" folder inside the saves folder.
                Assert.True(File.Exists(Path.Combine(saves, "Lacrosse", "UserSettings.xml")));
            }
            using (GameRun run = GameRun.Start(false, saves))
            {
                ToMainMenu(run);
                OpenOptions(run);
                Steps(run, 5);
                Assert.Equal(changed, OptionValues(run));

                // Change Storage Device asks for the device again and reads the settings from it.
                string file = Path.Combine(saves, "Lacrosse", "UserSettings.xml");
                // The file is edited on disk while this run shows the old value. Reloading through
                // the menu must then bring in 300.
                File.WriteAllText(file, File.ReadAllText(file).Replace("<QuarterLength>150<", "<QuarterLength>300<"));
                // Nine DPadDown presses move past the nine settings to the row below them, which
                // is chosen with A.
                for (int i = 0; i < 9; i++)
                {
                    run.Press("DPadDown");
                }
                run.Press("A");
                Steps(run, 5);
                // Index 2 is Quarter Length, the third setting row.
                Assert.Equal("300", OptionValues(run)[2]);
            }
        }

        /// <summary>
        /// The moves are pressed and then A. "Visit Marketplace" must appear within 20 steps, and B
        /// must close it so that the menu showing menuItem is back. Because the cursor stays where
        /// the moves left it, consecutive calls continue from the last item.
        /// </summary>
        private static void ChooseAndExpectPurchaseMessage(GameRun run, string menuItem, params string[] moves)
        {
            run.Press(moves);
            run.Press("A");
            run.WaitFor("Visit Marketplace", 20);
            run.Press("B");
            Steps(run, 3);
            Assert.DoesNotContain("Visit Marketplace", run.Screen);
            Assert.Contains(menuItem, run.Screen);
        }

        [Fact]
        public void TrialShowsThePurchaseMessageForNetworkGameStatsAndSeasonMode()
        {
            using (GameRun run = GameRun.Start(false))
            {
                ToMainMenu(run);
                // Each call moves one item further down from where the previous one left the
                // cursor.
                ChooseAndExpectPurchaseMessage(run, "buy full game", "DPadDown");
                ChooseAndExpectPurchaseMessage(run, "buy full game", "DPadDown");
                // Two DPadUp presses and A open the local game menu, and its season mode item is
                // then tried in trial mode.
                run.Press("DPadUp", "DPadUp", "A");
                run.WaitFor("season mode");
                ChooseAndExpectPurchaseMessage(run, "season mode", "DPadDown");
                // Declining with B must not visit the Marketplace, so its "nothing was bought"
                // note never appears in the output.
                Assert.DoesNotContain("Marketplace: nothing was bought", run.Output);
            }
        }

        [Fact]
        public void BuyFullGameBuysNothingAndTheTrialStays()
        {
            using (GameRun run = GameRun.Start(false))
            {
                ToMainMenu(run);
                run.Press("DPadUp", "DPadUp", "A");
                Steps(run, 5);
                // The note is read from the whole output, not just the latest frame.
                Assert.Contains("[Guide] Marketplace: nothing was bought; the game stays a trial.", run.Output);

                // "Visit Marketplace" on the purchase message (here from Network Game) goes there too.
                run.Press("DPadUp", "DPadUp", "DPadUp", "DPadUp", "DPadUp", "A");
                run.WaitFor("Visit Marketplace", 20);
                run.Press("A");
                Steps(run, 3);
                // Splitting on the note gives one more piece than its count, so two pieces minus
                // one means two visits: one from the menu item and one from the purchase message.
                Assert.Equal(2, run.Output.Split(new[] { "Marketplace: nothing was bought" }, StringSplitOptions.None).Length - 1);
                Assert.True(run.Get(() => Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode));
                Assert.Contains("buy full game", run.Screen);
                Assert.DoesNotContain("Visit Marketplace", run.Screen);
            }
        }

        [Fact]
        public void CreditsShowAndBReturnsToTheMainMenu()
        {
            using (GameRun run = GameRun.Start(false))
            {
                ToMainMenu(run);
                // Five DPadDown presses and A choose the credits, whose screen replaces the menu.
                run.Press("DPadDown", "DPadDown", "DPadDown", "DPadDown", "DPadDown", "A");
                run.WaitFor("Presented by...", 50);
                Assert.DoesNotContain("exit game", run.Screen);
                run.Press("B");
                run.WaitFor("exit game", 20);
                Assert.DoesNotContain("Presented by...", run.Screen);
            }
        }

        [Fact]
        public void DebugMenuItemsSwitchTheirDebugAids()
        {
            using (GameRun run = GameRun.Start(false))
            {
                run.StartFriendly();
                run.Press("Start");
                run.WaitFor("debug menu");
                // Inside the match the in-game menu is opened, and seven DPadDown presses and A
                // choose the debug menu, which lists "roboref".
                run.Press("DPadDown", "DPadDown", "DPadDown", "DPadDown", "DPadDown", "DPadDown", "DPadDown", "A");
                run.WaitFor("roboref", 20);
                // The debug camera hides the menu, so it is chosen last.
                run.Press("DPadDown", "A", "DPadDown", "A", "DPadDown", "A", "DPadDown", "A");
                Steps(run, 3);
                Assert.DoesNotContain("roboref", run.Screen);
                // The camera mode, FPS display, pause-on-X and referee severity are joined into
                // one string, so all four are checked in a single comparison.
                Assert.Equal("Free True True 1", run.Get(() => Game.GameCamera.mMode + " " + Game.OSDRend.mDisplayFPS + " " + Game.PauseOnXEnabled + " " + Game.GameMan.mOfficials.mRefSeverity));
            }
        }

        [Fact]
        public void UnreadableSettingsShowTheGamesErrorAndKeepTheDefaults()
        {
            // A new saves folder gets a settings file whose XML breaks off in the middle, before
            // the run starts.
            string saves = Path.Combine(Path.GetTempPath(), "lacrosse-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(saves, "Lacrosse"));
            File.WriteAllText(Path.Combine(saves, "Lacrosse", "UserSettings.xml"), "<Settings><QuarterLength>ten");
            using (GameRun run = GameRun.Start(false, saves))
            {
                // The game shows its error screen, and A dismisses it before the main menu.
                run.WaitFor("Error Loading Settings");
                run.Press("A");
                ToMainMenu(run);
                OpenOptions(run);
                // The default of 90 is kept because the unreadable file changed nothing.
                Assert.Equal("90", OptionValues(run)[2]);
            }
        }
    }
}
