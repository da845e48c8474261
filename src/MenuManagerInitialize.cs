/*
 * Builds every menu screen of the front end, the season flow, the editors, the network screens and
 * the pause menu, and links each one to the handler methods of this class. It also gives each
 * screen a parent, which is the screen that backing out leads to. Screens are created in
 * dependency order, because a child copies its parent reference and some screens copy MainMenu's
 * colour. Most screens take their background from the shared mBackScreen array. Each screen is
 * then adjusted through public layout fields and may receive screen-level update and render
 * delegates. Items either act when chosen or have their UpdateFunction replaced straight after
 * being added. The method ends by making the legal notice current, so it must run after textures
 * load and before the first menu update or draw.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;



namespace Lacrosse
{
    public partial class MenuManager
    {
        /// <summary>
        /// Every screen field is overwritten with a new MenuScreen on each call. Calling this again
        /// drops the earlier screens along with their item selection, and the flow restarts at the
        /// legal notice screen set at the end.
        /// </summary>
        public void Initialize()
        {
            // mBackScreen is indexed from 0 up to 18 in this method, so it must hold at least 19
            // textures before Initialize runs. LoseTex, WinTex, LegalTex and ControllerLayout must
            // also be loaded beforehand. Indices are shared between screens: 7, 10 and 11 each
            // back several of them.
            MainMenu = new MenuScreen("Main Menu", mBackScreen[0], MenuScreen.Justification.eLeft, null, true, true);
            // MainMenu is built with a null parent. Every submenu below names MainMenu or another
            // screen that has already been built. Each item's second argument is the handler run
            // when it is chosen. The third is a descriptive string, which may be null.
            MainMenu.Items.Add(new MenuItem("Local Game", new UpdateMenuFunc(SPMenuFunc), "Play a local game, either single or multiplayer."));
            MainMenu.Items.Add(new MenuItem("Network Game", new UpdateMenuFunc(MPMenuFunc), "Play a networked game online with Live or through System Link on your LAN."));
            // Stats and Upgrades pass null as their text, while Options and Credits pass an empty
            // string. Both forms appear throughout this method for items without a description.
            MainMenu.Items.Add(new MenuItem("Stats", new UpdateMenuFunc(StatFunc), null));
            MainMenu.Items.Add(new MenuItem("Upgrades", new UpdateMenuFunc(UpgradeFunc), null));
            MainMenu.Items.Add(new MenuItem("Options", new UpdateMenuFunc(OptionsMenuFunc), ""));
            MainMenu.Items.Add(new MenuItem("Credits", new UpdateMenuFunc(CreditFunc), ""));

            // The purchase entry exists only in trial mode. It is added before "Exit Game" so that
            // exit stays the last item. UpgradeOfferOnMainMenu records that the main menu is
            // carrying the offer.
            if (Guide.IsTrialMode)
            {
                // When the game is not in trial mode this line is skipped. The flag then keeps
                // whatever value it already had, because nothing in this method clears it.
                UpgradeOfferOnMainMenu = true;
                // With this entry the main menu holds eight items, Local Game through Exit Game.
                // Without it the menu holds seven.
                MainMenu.Items.Add( new MenuItem("Buy Full Game", new UpdateMenuFunc(ShowMarket), "Let's face it, repeatedly playing the trial sucks, just go buy it..."));
            }
            // Exit Game is index 7 in trial mode and index 6 otherwise. Any lookup of main menu
            // items by position has to allow for both cases.
            MainMenu.Items.Add(new MenuItem("Exit Game", new UpdateMenuFunc(QuitGame), null));

            // Among the top-level navigation menus, only the main menu sets a Y frame scale.
            // SPMenu, MPMenu, MPMenu2 and MPMenu3 set only X to 1.25, so their Y keeps whatever
            // the constructor gives.
            MainMenu.mFrameScale.Y = 1.4f;
            // MainMenuUpdate is a method of the MainMenu instance, so the delegate is bound to
            // that screen. The same screen.mUpdateFunc = screen.Method pattern is used throughout.
            // Binding a method of a different screen would run it against that other screen's
            // fields.
            MainMenu.mUpdateFunc = MainMenu.MainMenuUpdate;
           
            MainMenu.mFrameScale.X = 1.25f;
            // The colour is given as red, green and blue bytes with alpha left at 255. Every later
            // screen that copies MainMenu.mBackGroundColour receives exactly this value.
            MainMenu.mBackGroundColour = new Color(247, 251, 170);

            // The text is shifted by -200 on X and +100 on Y from where MenuScreen would otherwise
            // place it. SPMenu, MPMenu, MPMenu2, MPMenu3 and TrainingChoiceScreen set the same
            // pair.
            MainMenu.mTextOffset.X = -200;
            MainMenu.mTextOffset.Y = 100;

            // SPMenu uses mBackScreen[1] and names MainMenu as its parent. MainMenu has to be
            // assigned above so that this reference points at the screen just built.
            SPMenu = new MenuScreen("Local Game", mBackScreen[1], MenuScreen.Justification.eLeft, MainMenu, true, true);
            // The four local-game entries each act through the handler given here. None of them
            // uses the UpdateFunction swap seen on the options screens.
            SPMenu.Items.Add(new MenuItem("Play Friendly", new UpdateMenuFunc(StartFriendlyFunc), "Choose any two teams and play with up to 4 players on this console"));
            SPMenu.Items.Add(new MenuItem("Season Mode", new UpdateMenuFunc(StartLeague), "Full League Season"));
            SPMenu.Items.Add(new MenuItem("Training", new UpdateMenuFunc(StartTrainingMatch), null));
            SPMenu.Items.Add(new MenuItem("Edit Teams", new UpdateMenuFunc(EditMenuFunc), null));


            // These layout values match MainMenu except for the Y frame scale, which SPMenu leaves
            // unset.
            SPMenu.mTextOffset.X = -200;
            SPMenu.mTextOffset.Y = 100;
            SPMenu.mFrameScale.X = 1.25f;
            SPMenu.mBackGroundColour = new Color(247, 251, 170);

            // The stats screen uses mBackScreen[2] and backs out to MainMenu. Frame scale 5 on
            // both axes with a -200 Y frame offset is the layout repeated by the three post-game
            // stats screens below.
            CareerStats = new MenuScreen("Career Stats", mBackScreen[2], MenuScreen.Justification.eLeft, MainMenu, true, false);
            // The blank item gives the stats screen something selectable. The screen's own update
            // and render functions do the real work.
            CareerStats.Items.Add(new MenuItem("", new UpdateMenuFunc(TestMenuFunc), null));
            CareerStats.mTextOffset.X = -230;
            CareerStats.mFrameOffset.Y = -200;
            CareerStats.mFrameScale.X = 5;
            CareerStats.mFrameScale.Y = 5;
            CareerStats.mBackGroundColour = new Color(247, 251, 250);
            // Both delegates are methods of CareerStats itself, so they work on this screen's own
            // state rather than on the manager's.
            CareerStats.mUpdateFunc = CareerStats.UpdateCareerStats;
            CareerStats.mRenderFunc = CareerStats.RenderCareerStats;

            // UpgradeScreen uses mBackScreen[3], which DebugMenu and SaveChangesAndExitScreen also
            // use.
            UpgradeScreen = new MenuScreen("Equipment", mBackScreen[3], MenuScreen.Justification.eLeft, MainMenu, false, false);
            UpgradeScreen.Items.Add(new MenuItem("", new UpdateMenuFunc(TestMenuFunc), null));
            UpgradeScreen.mFrameOffset.Y = -200;
            // Both frame scale axes are set to zero here. The same is done for TeamSelect,
            // CreditMenu, the controller screens, RantScreen and SaveOptionScreen, each of which
            // draws through its own render function.
            UpgradeScreen.mFrameScale.X = 0;
            UpgradeScreen.mFrameScale.Y = 0;
            UpgradeScreen.mTextOffset.X = -200;
            UpgradeScreen.mBackGroundColour = new Color(247, 251, 250);
            // The upgrade screen's input and drawing come entirely from UpdateUpgrades and
            // RenderUpgrades. Its only item is a blank placeholder.
            UpgradeScreen.mUpdateFunc = UpgradeScreen.UpdateUpgrades;
            UpgradeScreen.mRenderFunc = UpgradeScreen.RenderUpgrades;

            // PostGamePlayerStats shares mBackScreen[7] with MPMenu3, QuitOnlineConfirmScreen,
            // ClearStats and InGameMenu. It backs out to MainMenu.
            PostGamePlayerStats = new MenuScreen("Star Players", mBackScreen[7], MenuScreen.Justification.eLeft, MainMenu, true, false);
            PostGamePlayerStats.Items.Add(new MenuItem("", new UpdateMenuFunc(TestMenuFunc), null));
            PostGamePlayerStats.mFrameOffset.Y = -200;
            PostGamePlayerStats.mFrameScale.X = 5;
            PostGamePlayerStats.mFrameScale.Y = 5;
            PostGamePlayerStats.mBackGroundColour = new Color(247, 251, 250);
            PostGamePlayerStats.mUpdateFunc = PostGamePlayerStats.UpdatePostGamePlayerStats;
            PostGamePlayerStats.mRenderFunc = PostGamePlayerStats.RenderPostGamePlayerStats;

            // PostGameStats shares mBackScreen[11] with TeamSelect, CreditMenu and
            // SubstitutesMenu. It backs out to MainMenu, whereas PostGameTeamStats below backs out
            // to PostGamePlayerStats.
            PostGameStats = new MenuScreen("User Stats", mBackScreen[11], MenuScreen.Justification.eLeft, MainMenu, true, false);
            PostGameStats.Items.Add(new MenuItem("", new UpdateMenuFunc(TestMenuFunc), null));
            PostGameStats.mFrameOffset.Y = -200;
            PostGameStats.mFrameScale.X = 5;
            PostGameStats.mFrameScale.Y = 5;
            PostGameStats.mBackGroundColour = new Color(247, 251, 250);
            PostGameStats.mUpdateFunc = PostGameStats.UpdatePostGameStats;
            PostGameStats.mRenderFunc = PostGameStats.RenderPostGameStats;

            // The parent must already exist when a screen is built, because the parent reference
            // is read at construction. This screen takes PostGamePlayerStats as its parent, so it
            // has to come after that screen. Moving it earlier would pass whatever the field held
            // before, which is null on the first call.
            PostGameTeamStats = new MenuScreen("Team Stats", mBackScreen[4], MenuScreen.Justification.eLeft, PostGamePlayerStats, true, false);
            // Like the other stats screens, the team stats screen holds one blank item, and its
            // own update and render delegates do the work.
            PostGameTeamStats.Items.Add(new MenuItem("", new UpdateMenuFunc(TestMenuFunc), null));
            PostGameTeamStats.mFrameOffset.Y = -200;
            PostGameTeamStats.mFrameScale.X = 5;
            PostGameTeamStats.mFrameScale.Y = 5;
            PostGameTeamStats.mBackGroundColour = new Color(247, 251, 250);
            PostGameTeamStats.mUpdateFunc = PostGameTeamStats.UpdatePostGameTeamStats;
            PostGameTeamStats.mRenderFunc = PostGameTeamStats.RenderPostGameTeamStats;




            // MPMenu is a child of MainMenu, and MPMenu2 and MPMenu3 are its children. Backing out
            // therefore runs from either of those to MPMenu and then to MainMenu.
            MPMenu = new MenuScreen("Network Game", mBackScreen[5], MenuScreen.Justification.eLeft, MainMenu, true, true);
            MPMenu.mTextOffset.X = -200;
            MPMenu.mTextOffset.Y = 100;
            // Index 0 is the System Link entry and index 1 is the Xbox Live entry.
            MPMenu.Items.Add(new MenuItem("System Link (LAN) Game", new UpdateMenuFunc(StartSystemLinkFunc), "Start a game for players connected on the same LAN"));
            MPMenu.Items.Add(new MenuItem("Xbox Live Game", new UpdateMenuFunc(StartLiveFunc), "Play a game over Xbox Live - a gold membership is required for each signed in gamer"));
            MPMenu.mFrameScale.X = 1.25f;
            MPMenu.mBackGroundColour = new Color(247, 251, 170);

            // The same ordering rule applies here. MPMenu2 and MPMenu3 name MPMenu as their
            // parent, so MPMenu has to be created before them.
            MPMenu2 = new MenuScreen("Online Game", mBackScreen[6], MenuScreen.Justification.eLeft, MPMenu, true, true);
            MPMenu2.mTextOffset.X = -200;
            MPMenu2.mTextOffset.Y = 100;
            // MPMenu2 offers public, private and client entries. MPMenu3 below offers only public
            // and client, using the same StartPublicServerFunc and StartClientFunc handlers, so a
            // change to either handler affects both the Live path and the System Link path.
            MPMenu2.Items.Add(new MenuItem("Start a Server", new UpdateMenuFunc(StartPublicServerFunc), "Host a game from this Xbox 360, it will be joinable by anybody."));
            MPMenu2.Items.Add(new MenuItem("Start a Private Server", new UpdateMenuFunc(StartPrivateServerFunc), "Host a game from this Xbox 360, you will need to invite other players."));
            MPMenu2.Items.Add(new MenuItem("Join As Client", new UpdateMenuFunc(StartClientFunc), "Join anothers game."));
            MPMenu2.mFrameScale.X = 1.25f;
            MPMenu2.mBackGroundColour = new Color(247, 251, 170);


            // MPMenu3 takes mBackScreen[7], the same texture as the post-game player stats and the
            // pause menu.
            MPMenu3 = new MenuScreen("System Link Game", mBackScreen[7], MenuScreen.Justification.eLeft, MPMenu, true, true);
            MPMenu3.mTextOffset.X = -200;
            MPMenu3.mTextOffset.Y = 100;
            MPMenu3.Items.Add(new MenuItem("Start a Server", new UpdateMenuFunc(StartPublicServerFunc), "Host a game from this Xbox 360, it will be joinable by anybody."));
            MPMenu3.Items.Add(new MenuItem("Join As Client", new UpdateMenuFunc(StartClientFunc), "Join anothers game."));
            MPMenu3.mFrameScale.X = 1.25f;
            MPMenu3.mBackGroundColour = new Color(247, 251, 170);
            
            // The confirmation screen has an empty title and names MainMenu as its parent, so
            // backing out of it leads to MainMenu.
            QuitOnlineConfirmScreen = new MenuScreen("", mBackScreen[7], MenuScreen.Justification.eLeft, MainMenu, true, true);
            // The handler passed here is replaced on the next line, so TestMenuFunc is only a
            // constructor argument for this item.
            QuitOnlineConfirmScreen.Items.Add(new MenuItem("", new UpdateMenuFunc(TestMenuFunc), null));
            // The item is built with TestMenuFunc as its select action. Its UpdateFunction is then
            // replaced, so the per-frame behaviour comes from QuitOnlineConfirmUpdate. Later
            // screens follow the same pattern: add with TestMenuFunc, then swap the UpdateFunction
            // on the item just added, found at Count - 1.
            QuitOnlineConfirmScreen.Items[QuitOnlineConfirmScreen.Items.Count - 1].UpdateFunction = QuitOnlineConfirmUpdate;

            // The lobby's parent is the quit-online confirmation screen, so that screen must be
            // created first. As a result, backing out of the lobby leads to that confirmation
            // rather than straight to a menu.
            LobbyMenu = new MenuScreen("Lobby", mBackScreen[10], MenuScreen.Justification.eLeft, QuitOnlineConfirmScreen, false, true);
            // The lobby's only item runs StartNetworkGame when chosen, while LobbyUpdate and
            // LobbyRender drive the screen each frame.
            LobbyMenu.Items.Add(new MenuItem("", new UpdateMenuFunc(StartNetworkGame), null));
            LobbyMenu.mUpdateFunc = LobbyMenu.LobbyUpdate;
            LobbyMenu.mRenderFunc = LobbyMenu.LobbyRender;
            // The frame is 2.25 wide by 1.9 tall. No background colour is set, so the lobby keeps
            // whatever the constructor assigns.
            LobbyMenu.mFrameScale.X = 2.25f;
            LobbyMenu.mFrameScale.Y = 1.9f;

            // Backing out of server select returns to MPMenu2, including when the screen was
            // reached from the System Link menu.
            ServerSelectMenu = new MenuScreen("Server Select", mBackScreen[8], MenuScreen.Justification.eLeft, MPMenu2, true, false);
            // No item is added to ServerSelectMenu, so its Items list starts out empty.
            // JoiningServerScreen below is built the same way. Both rely on their update and
            // render delegates.
            ServerSelectMenu.mUpdateFunc = ServerSelectMenu.ServerSelectUpdate;
            ServerSelectMenu.mRenderFunc = ServerSelectMenu.ServerSelectRender;
            ServerSelectMenu.mTextOffset.X = -200;
            ServerSelectMenu.mFrameScale.X = 2.85f;
            ServerSelectMenu.mFrameScale.Y = 2.45f;

            // JoiningServerScreen has a null parent and centred justification, so there is no
            // parent link to back out through.
            JoiningServerScreen = new MenuScreen("Joining Server", mBackScreen[9], MenuScreen.Justification.eCentre, null, true, false);
            JoiningServerScreen.mUpdateFunc = JoiningServerScreen.JoiningServerUpdate;
            JoiningServerScreen.mRenderFunc = JoiningServerScreen.JoiningServerRender;

            EditMenu = new MenuScreen("Edit Menu", mBackScreen[10], MenuScreen.Justification.eLeft, SaveOptionScreen, true, false);

            // The text is shifted 200 left, as on most of the list-style screens.
            EditMenu.mTextOffset.X = -200;
            EditMenu.Items.Add(new MenuItem("Edit Players", new UpdateMenuFunc(EditPlayersFunc), null));
            EditMenu.Items.Add(new MenuItem("Edit Home Uniform", new UpdateMenuFunc(EditHomeKitFunc), null));
            EditMenu.Items.Add(new MenuItem("Edit Away Uniform", new UpdateMenuFunc(EditAwayKitFunc), null));
            EditMenu.Items.Add(new MenuItem("Edit Third Uniform", new UpdateMenuFunc(EditThirdKitFunc), null));
            // Save Changes is index 4, the last entry. It runs SaveWholeTeamDef, while indices 0
            // to 3 each hand off to their own editing handler.
            EditMenu.Items.Add(new MenuItem("Save Changes", new UpdateMenuFunc(SaveWholeTeamDef), null));
            // Only an update delegate is assigned here; mRenderFunc stays as the constructor sets
            // it. MainMenu is handled the same way.
            EditMenu.mUpdateFunc = EditMenu.EditMenuUpdate;
            EditMenu.mFrameScale.X = 2;
            EditMenu.mFrameScale.Y = 2;




            // TeamSelect is the parent of RosterScreen and PreGameEquipDisplayScreen, so it must
            // be built before them. Its single item runs SGFunc.
            TeamSelect = new MenuScreen("Team Select", mBackScreen[11], MenuScreen.Justification.eLeft, MainMenu, false, false);
            TeamSelect.mRenderFunc = TeamSelect.TeamSelectRender;
            TeamSelect.mUpdateFunc = TeamSelect.TeamSelectUpdate;
            TeamSelect.Items.Add(new MenuItem("", new UpdateMenuFunc(SGFunc), null));
            TeamSelect.mFrameScale.X = 0;
            TeamSelect.mFrameScale.Y = 0;
            // Color is a value type, so this copies the main menu colour as it stands now. A later
            // change to MainMenu.mBackGroundColour does not reach TeamSelect or any other screen
            // that copied it.
            TeamSelect.mBackGroundColour = MainMenu.mBackGroundColour;
  


            // LeagueTeamSelect, EditTeamSelect and LeagueAITeamSelect share
            // CompPlayerTeamSelectRender and CompPlayerTeamSelectUpdate. They differ in title,
            // background, parent and in the handler their one item runs: LeagueProceedToOptions,
            // ProceedToEdit and CupProceedToOptionsIfFull.
            LeagueTeamSelect = new MenuScreen("Choose Your Team", mBackScreen[12], MenuScreen.Justification.eLeft, SPMenu, true, false);
            LeagueTeamSelect.mRenderFunc = LeagueTeamSelect.CompPlayerTeamSelectRender;
            LeagueTeamSelect.mUpdateFunc = LeagueTeamSelect.CompPlayerTeamSelectUpdate;
            LeagueTeamSelect.Items.Add(new MenuItem("", new UpdateMenuFunc(LeagueProceedToOptions), null));
            // A 2 by 2.2 frame, the same size used by EditTeamSelect and LeagueAITeamSelect.
            LeagueTeamSelect.mFrameScale.X = 2;
            LeagueTeamSelect.mFrameScale.Y = 2.2f;
            LeagueTeamSelect.mBackGroundColour = MainMenu.mBackGroundColour;


            // EditTeamSelect backs out to MainMenu, whereas LeagueTeamSelect backs out to SPMenu.
            // SaveOptionScreen names EditTeamSelect as its parent, so EditTeamSelect has to be
            // built first.
            EditTeamSelect = new MenuScreen("Choose Team To Edit", mBackScreen[13], MenuScreen.Justification.eLeft, MainMenu, true, false);
            EditTeamSelect.mRenderFunc = EditTeamSelect.CompPlayerTeamSelectRender;
            EditTeamSelect.mUpdateFunc = EditTeamSelect.CompPlayerTeamSelectUpdate;
            EditTeamSelect.Items.Add(new MenuItem("", new UpdateMenuFunc(ProceedToEdit), null));
            EditTeamSelect.mFrameScale.X = 2;
            EditTeamSelect.mFrameScale.Y = 2.2f;
            EditTeamSelect.mTextOffset.X = -200;
            EditTeamSelect.mBackGroundColour = MainMenu.mBackGroundColour;


            // Index 0 continues the stored season and index 1 starts a new one. This screen is the
            // parent of LeagueOptionsScreen, so it is built before it.
            LeagueChoiceScreen = new MenuScreen("Choose Save", mBackScreen[14], MenuScreen.Justification.eLeft, MainMenu, true, false);
            LeagueChoiceScreen.Items.Add(new MenuItem("Continue Season In Progress", new UpdateMenuFunc(ContinueLeague), null));
            LeagueChoiceScreen.Items.Add(new MenuItem("Start New Season", new UpdateMenuFunc(StartNewLeague), null));
            LeagueChoiceScreen.mRenderFunc = LeagueChoiceScreen.ChoiceScreenRender;
            LeagueChoiceScreen.mUpdateFunc = LeagueChoiceScreen.ChoiceScreenUpdate;
            LeagueChoiceScreen.mFrameScale.X = 2;
            LeagueChoiceScreen.mFrameScale.Y = 2;
            // Here the frame, not the text, is shifted 200 left, the same as on OptionsMenu.
            LeagueChoiceScreen.mFrameOffset.X = -200;
            LeagueChoiceScreen.mBackGroundColour = MainMenu.mBackGroundColour;

            // RosterScreen has no items and backs out to TeamSelect. LineUpRender and LineUpUpdate
            // carry the whole screen.
            RosterScreen = new MenuScreen("Roster", mBackScreen[15], MenuScreen.Justification.eLeft, TeamSelect, true, false);
            RosterScreen.mRenderFunc = RosterScreen.LineUpRender;
            RosterScreen.mUpdateFunc = RosterScreen.LineUpUpdate;


            // Backing out of the season options returns to LeagueChoiceScreen. Only a render
            // delegate is assigned, so no screen-level update is set here.
            LeagueOptionsScreen = new MenuScreen("Season Options", mBackScreen[16], MenuScreen.Justification.eLeft, LeagueChoiceScreen, true, false);
            LeagueOptionsScreen.mRenderFunc = LeagueOptionsScreen.CupOptionsRender;
            // The order in which options are added is the order the items appear. Each one uses a
            // ChangeX UpdateFunction to alter its value in place rather than opening a new screen.
            LeagueOptionsScreen.Items.Add(new MenuItem("Num Teams", new UpdateMenuFunc(TestMenuFunc), null));
            // Items.Count - 1 always refers to the item added on the line above. Any other Add
            // placed between the two lines would move the UpdateFunction onto the wrong item.
            LeagueOptionsScreen.Items[LeagueOptionsScreen.Items.Count-1].UpdateFunction = new UpdateMenuFunc(ChangeNumTeamsInLeague);
            // This is the second value item, index 1, wired with the same add-then-replace pair as
            // the one above.
            LeagueOptionsScreen.Items.Add(new MenuItem("Teams In Champ Bracket", new UpdateMenuFunc(TestMenuFunc), null));
            LeagueOptionsScreen.Items[LeagueOptionsScreen.Items.Count - 1].UpdateFunction = new UpdateMenuFunc(ChangeNumTeamsInLeagueBracket);
            // The regular season game count is index 2 and the last of the three value items.
            LeagueOptionsScreen.Items.Add(new MenuItem("Reg Season Games", new UpdateMenuFunc(TestMenuFunc), null));
            LeagueOptionsScreen.Items[LeagueOptionsScreen.Items.Count - 1].UpdateFunction = new UpdateMenuFunc(ChangeNumGamesInRegularSeason);
            // Proceed is index 3 and keeps its constructor handler. It is the only item on this
            // screen that acts when chosen rather than through a swapped UpdateFunction.
            LeagueOptionsScreen.Items.Add(new MenuItem("Proceed", new UpdateMenuFunc(LeagueProceedToOpponentSelect), null));

            LeagueOptionsScreen.mFrameScale.X = 2;
            LeagueOptionsScreen.mFrameScale.Y = 2;


            // LeagueAITeamSelect shares mBackScreen[17] with LeagueInfoScreen and backs out to
            // SPMenu.
            LeagueAITeamSelect = new MenuScreen("Choose Opposition", mBackScreen[17], MenuScreen.Justification.eLeft, SPMenu, true, false);
            LeagueAITeamSelect.mRenderFunc = LeagueAITeamSelect.CompPlayerTeamSelectRender;
            LeagueAITeamSelect.mUpdateFunc = LeagueAITeamSelect.CompPlayerTeamSelectUpdate;
            LeagueAITeamSelect.mTextOffset.X = -200;
            // Unlike its two sibling select screens, this one's item runs
            // CupProceedToOptionsIfFull.
            LeagueAITeamSelect.Items.Add(new MenuItem("", new UpdateMenuFunc(CupProceedToOptionsIfFull), null));
            LeagueAITeamSelect.mFrameScale.X = 2;
            LeagueAITeamSelect.mFrameScale.Y = 2.2f;
            LeagueAITeamSelect.mBackGroundColour = MainMenu.mBackGroundColour;

            // Index 0 runs StartTeamTraining, index 1 runs StartShootingTraining and index 2 runs
            // Start1V1Training. Backing out returns to SPMenu.
            TrainingChoiceScreen = new MenuScreen("Training Program", mBackScreen[18], MenuScreen.Justification.eLeft, SPMenu, true, true);
            TrainingChoiceScreen.Items.Add(new MenuItem("Passing Game", new UpdateMenuFunc(StartTeamTraining), null));
            TrainingChoiceScreen.Items.Add(new MenuItem("Shooting Free Practice", new UpdateMenuFunc(StartShootingTraining), null));
            TrainingChoiceScreen.Items.Add(new MenuItem("Braveheart", new UpdateMenuFunc(Start1V1Training), null));
            TrainingChoiceScreen.mFrameScale.X = 2;
            TrainingChoiceScreen.mFrameScale.Y = 2;
            TrainingChoiceScreen.mTextOffset.X = -200;
            TrainingChoiceScreen.mTextOffset.Y = 100;
            TrainingChoiceScreen.mBackGroundColour = MainMenu.mBackGroundColour;
                        
            // The fixtures screen backs out to LeagueTeamSelect. ScheduleScreen backs out to it in
            // turn, and also shares LeagueInfoUpdate as its update function.
            LeagueInfoScreen = new MenuScreen("Tournament Fixtures", mBackScreen[17], MenuScreen.Justification.eCentre, LeagueTeamSelect, true, false);
            // The fixtures screen draws with CupInfoRender, and its one item runs
            // LeagueProceedToSchedule.
            LeagueInfoScreen.mRenderFunc = LeagueInfoScreen.CupInfoRender;
            LeagueInfoScreen.mUpdateFunc = LeagueInfoScreen.LeagueInfoUpdate;
            LeagueInfoScreen.Items.Add(new MenuItem("", new UpdateMenuFunc(LeagueProceedToSchedule), null));
            LeagueInfoScreen.mFrameScale.X = 2;
            LeagueInfoScreen.mFrameScale.Y = 2;
            LeagueInfoScreen.mBackGroundColour = MainMenu.mBackGroundColour;


            // ScheduleScreen shares mBackScreen[16] with LeagueOptionsScreen. It has to be built
            // after LeagueInfoScreen, because that screen is its parent.
            ScheduleScreen = new MenuScreen("Schedule", mBackScreen[16], MenuScreen.Justification.eCentre, LeagueInfoScreen, true, false);
            ScheduleScreen.mRenderFunc = ScheduleScreen.ScheduleInfoRender;
            // LeagueInfoUpdate is taken from ScheduleScreen, not LeagueInfoScreen. The shared
            // method therefore runs against the schedule screen's own fields.
            ScheduleScreen.mUpdateFunc = ScheduleScreen.LeagueInfoUpdate;
            ScheduleScreen.Items.Add(new MenuItem("", new UpdateMenuFunc(LeagueProceedToTeamSelect), null));
            ScheduleScreen.mFrameScale.X = 2;
            ScheduleScreen.mFrameScale.Y = 2;


            // The week results screen has no parent, so it can only be left through
            // LeagueProceedToTable. The standings screen names it as its parent.
            LeagueResultsScreen = new MenuScreen("Week Results", mBackScreen[15], MenuScreen.Justification.eCentre, null, true, false);
            // Only a render delegate is set. The single item runs LeagueProceedToTable.
            LeagueResultsScreen.mRenderFunc = LeagueResultsScreen.CupResultsRender;
            LeagueResultsScreen.Items.Add(new MenuItem("", new UpdateMenuFunc(LeagueProceedToTable), null));
            LeagueResultsScreen.mFrameScale.X = 2;
            LeagueResultsScreen.mFrameScale.Y = 2;
            LeagueResultsScreen.mBackGroundColour = MainMenu.mBackGroundColour;

            // The standings screen backs out to LeagueResultsScreen, so the results screen must
            // exist first. Its 2.65 by 2.2 frame is wider than the other league screens.
            LeagueTableScreen = new MenuScreen("Standings", mBackScreen[14], MenuScreen.Justification.eCentre, LeagueResultsScreen, true, false);
            LeagueTableScreen.mRenderFunc = LeagueTableScreen.LeagueTableRender;
            // The standings screen's one item runs LeagueProceedToInfoNextRound.
            LeagueTableScreen.Items.Add(new MenuItem("", new UpdateMenuFunc(LeagueProceedToInfoNextRound), null));
            LeagueTableScreen.mFrameScale.X = 2.65f;
            LeagueTableScreen.mFrameScale.Y = 2.2f;
            LeagueTableScreen.mBackGroundColour = MainMenu.mBackGroundColour;



            // The won and lost screens each hold one item that calls GoToMainMenu.
            LeagueLostScreen = new MenuScreen("", LoseTex, MenuScreen.Justification.eCentre, MainMenu, true, false);
            LeagueLostScreen.Items.Add(new MenuItem("", new UpdateMenuFunc(GoToMainMenu), ""));
            LeagueWonScreen = new MenuScreen("", WinTex, MenuScreen.Justification.eCentre, MainMenu, true, false);
            LeagueWonScreen.Items.Add(new MenuItem("", new UpdateMenuFunc(GoToMainMenu), ""));
            // CreditMenu's one item also runs GoToMainMenu. Color.Beige is used only on this
            // screen.
            CreditMenu = new MenuScreen("", mBackScreen[11], MenuScreen.Justification.eLeft, MainMenu, true, false);
            CreditMenu.mFrameScale.X = 0;
            CreditMenu.mFrameScale.Y = 0;
            CreditMenu.Items.Add(new MenuItem("", new UpdateMenuFunc(GoToMainMenu), ""));
            // CreditMenuRender draws the screen. No update delegate is assigned.
            CreditMenu.mRenderFunc = CreditMenu.CreditMenuRender;
            CreditMenu.mBackGroundColour = Color.Beige;

            // OptionsMenu backs out to MainMenu. InGameMenu's Options entry runs the same
            // OptionsMenuFunc handler as the main menu's entry.
            OptionsMenu = new MenuScreen("Options Menu", mBackScreen[10], MenuScreen.Justification.eLeft, MainMenu, false, false);
            OptionsMenu.mFrameScale.X = 2;
            OptionsMenu.mFrameScale.Y = 2.3f;
            OptionsMenu.mFrameOffset.X = -200;
            OptionsMenu.mRenderFunc = OptionsMenu.OptionsMenuRender;
            OptionsMenu.mUpdateFunc = OptionsMenu.OptionsMenuUpdate;
            // Every option except the storage-device entry is a value item driven by a ChangeX
            // UpdateFunction. Only "Change Storage Device" acts through its select function.
            OptionsMenu.Items.Add(new MenuItem("Rumble", new UpdateMenuFunc(TestMenuFunc), null));
            // Rumble is index 0. The ten options run from 0 to 9 in the order added, with Change
            // Storage Device last at index 9.
            OptionsMenu.Items[OptionsMenu.Items.Count - 1].UpdateFunction = new UpdateMenuFunc(ChangeRumble);
            OptionsMenu.Items.Add(new MenuItem("Auto Player Switch", new UpdateMenuFunc(TestMenuFunc), null));
            OptionsMenu.Items[OptionsMenu.Items.Count - 1].UpdateFunction = new UpdateMenuFunc(ChangePlayerSwitch);
            OptionsMenu.Items.Add(new MenuItem("Quarter Length", new UpdateMenuFunc(TestMenuFunc), null));
            OptionsMenu.Items[OptionsMenu.Items.Count - 1].UpdateFunction = new UpdateMenuFunc(ChangeQuarterLength);
            OptionsMenu.Items.Add(new MenuItem("Difficulty Level", new UpdateMenuFunc(TestMenuFunc), null));
            // Difficulty is index 3. Quarter Length at index 2 and Auto Player Switch at index 1
            // are wired the same way.
            OptionsMenu.Items[OptionsMenu.Items.Count - 1].UpdateFunction = new UpdateMenuFunc(ChangeDifficultyLevel);
            OptionsMenu.Items.Add(new MenuItem("Camera", new UpdateMenuFunc(TestMenuFunc), null));
            OptionsMenu.Items[OptionsMenu.Items.Count - 1].UpdateFunction = new UpdateMenuFunc(ChangeCameraMode);
            OptionsMenu.Items.Add(new MenuItem("Camera Flip", new UpdateMenuFunc(TestMenuFunc), null));
            OptionsMenu.Items[OptionsMenu.Items.Count - 1].UpdateFunction = new UpdateMenuFunc(ChangeCameraFlip);
            OptionsMenu.Items.Add(new MenuItem("Audio Volume", new UpdateMenuFunc(TestMenuFunc), null));
            // Audio, music and commentator volumes are three separate value items at indices 6, 7
            // and 8, each with its own handler.
            OptionsMenu.Items[OptionsMenu.Items.Count - 1].UpdateFunction = new UpdateMenuFunc(ChangeAudioVolume);
            OptionsMenu.Items.Add(new MenuItem("Music Volume", new UpdateMenuFunc(TestMenuFunc), null));
            OptionsMenu.Items[OptionsMenu.Items.Count - 1].UpdateFunction = new UpdateMenuFunc(ChangeMusicVolume);
            OptionsMenu.Items.Add(new MenuItem("Commentator Volume", new UpdateMenuFunc(TestMenuFunc), null));
            OptionsMenu.Items[OptionsMenu.Items.Count - 1].UpdateFunction = new UpdateMenuFunc(ChangeCommentatorVolume);
            OptionsMenu.Items.Add(new MenuItem("Change Storage Device", new UpdateMenuFunc(ChangeStorageDeviceFunc), null));
            // Color.Gray gives this screen a background different from the yellow that most other
            // screens copy from MainMenu.
            OptionsMenu.mBackGroundColour = Color.Gray;

            // The equipment display backs out to TeamSelect, and its one item runs
            // PreGameToController.
            PreGameEquipDisplayScreen = new MenuScreen("", mBackScreen[9], MenuScreen.Justification.eLeft, TeamSelect, true, false);
            PreGameEquipDisplayScreen.Items.Add(new MenuItem("", new UpdateMenuFunc(PreGameToController), null));
            PreGameEquipDisplayScreen.mRenderFunc = PreGameEquipDisplayScreen.PreGameEquipRender;
            PreGameEquipDisplayScreen.mUpdateFunc = PreGameEquipDisplayScreen.PreGameEquipUpdate;





            // In the pre-game chain, backing out of the controller screen returns to the equipment
            // display, which in turn returns to TeamSelect.
            ControllerScreen = new MenuScreen("", mBackScreen[10], MenuScreen.Justification.eLeft, PreGameEquipDisplayScreen, true, false);
            // ControllerScreenTex is assigned without a screen prefix, so it belongs to the
            // manager rather than to ControllerScreen. The in-game screen below assigns it the
            // same ControllerLayout value.
            ControllerScreenTex = ControllerLayout;
            // The pre-game controller screen's one item runs StartGame.
            ControllerScreen.Items.Add(new MenuItem("", new UpdateMenuFunc(StartGame), null));

            ControllerScreen.mFrameScale.X = 0;
            ControllerScreen.mFrameScale.Y = 0;
            ControllerScreen.mRenderFunc = ControllerScreen.RenderControllerScreen;
            ControllerScreen.mUpdateFunc = ControllerScreen.UpdateControllerScreen;
            // The -30 Y text offset is shared with InGameControllerScreen.
            ControllerScreen.mTextOffset.Y = -30;
            ControllerScreen.mBackGroundColour = MainMenu.mBackGroundColour;

            // This screen reuses UpdateControllerScreen but has its own render function. Its item
            // calls ResumeGame rather than StartGame, and it has no parent.
            InGameControllerScreen = new MenuScreen("",mBackScreen[10], MenuScreen.Justification.eLeft, null, true, false);
            ControllerScreenTex = ControllerLayout;
            // The in-game controller screen's one item runs ResumeGame.
            InGameControllerScreen.Items.Add(new MenuItem("", new UpdateMenuFunc(ResumeGame), null));

            InGameControllerScreen.mFrameScale.X = 0;
            InGameControllerScreen.mFrameScale.Y = 0;
            InGameControllerScreen.mRenderFunc = InGameControllerScreen.RenderInGameControllerScreen;
            // UpdateControllerScreen is bound to InGameControllerScreen here, so the shared method
            // reads this screen's state, not ControllerScreen's.
            InGameControllerScreen.mUpdateFunc = InGameControllerScreen.UpdateControllerScreen;
            InGameControllerScreen.mTextOffset.Y = -30;
            InGameControllerScreen.mBackGroundColour = MainMenu.mBackGroundColour;


            // RantScreen uses LegalTex, names MainMenu as its parent, and its item runs
            // ProceedToMainMenu. This screen is made current at the end of the method, so every
            // other screen already exists by the time its handler can first run.
            RantScreen = new MenuScreen("", LegalTex, MenuScreen.Justification.eLeft, MainMenu, true, false);
            RantScreen.Items.Add(new MenuItem("", new UpdateMenuFunc(ProceedToMainMenu), null));

            RantScreen.mFrameScale.X = 0;
            RantScreen.mFrameScale.Y = 0;
            RantScreen.mRenderFunc = RantScreen.RantScreenRender;
            // RantScreenUpdate and RantScreenRender drive the notice, and Color.Black fills the
            // background behind it.
            RantScreen.mUpdateFunc = RantScreen.RantScreenUpdate;
            RantScreen.mBackGroundColour = Color.Black;




            // Each of the following prompt screens holds one item whose UpdateFunction performs
            // the action, such as adding a team, deleting, clearing stats, the buy and sign-in
            // dialogs, or saving. CreateNewDivision, DeleteTeam, BailToWebSite and the player
            // screens are built with a null background texture.
            AddNewTeamToLeague = new MenuScreen("", mBackScreen[8], MenuScreen.Justification.eLeft, MainMenu, true, false);
            
            // From here on, the prompt screens that have a texture take mBackScreen indices
            // counting down: 8, 7, 6, 5, 4, 3, 2, 1, 0. AddNewTeamToLeague takes index 8, the same
            // texture as ServerSelectMenu.
            AddNewTeamToLeague.Items.Add(new MenuItem("", new UpdateMenuFunc(TestMenuFunc), null));
            AddNewTeamToLeague.Items[AddNewTeamToLeague.Items.Count-1].UpdateFunction = new UpdateMenuFunc(AddNewTeamToLeagueFunc);

            CreateNewDivision = new MenuScreen("", null, MenuScreen.Justification.eLeft, MainMenu, true, false);

            CreateNewDivision.Items.Add(new MenuItem("", new UpdateMenuFunc(TestMenuFunc), null));
            // CreateNewDivisionFunc becomes this item's UpdateFunction, replacing the constructor
            // handler.
            CreateNewDivision.Items[CreateNewDivision.Items.Count - 1].UpdateFunction = new UpdateMenuFunc(CreateNewDivisionFunc);

            // DeleteTeam, like CreateNewDivision, is a prompt with no background texture and
            // MainMenu as its parent.
            DeleteTeam = new MenuScreen("", null, MenuScreen.Justification.eLeft, MainMenu, true, false);

            DeleteTeam.Items.Add(new MenuItem("", new UpdateMenuFunc(TestMenuFunc), null));
            DeleteTeam.Items[DeleteTeam.Items.Count - 1].UpdateFunction = new UpdateMenuFunc(DeleteTeamFunc);

            ClearStats = new MenuScreen("", mBackScreen[7], MenuScreen.Justification.eLeft, MainMenu, true, false);

            ClearStats.Items.Add(new MenuItem("", new UpdateMenuFunc(TestMenuFunc), null));
            // ClearStatsFunc is driven through the item's UpdateFunction rather than its select
            // action.
            ClearStats.Items[ClearStats.Items.Count - 1].UpdateFunction = new UpdateMenuFunc(ClearStatsFunc);

            // DummyBuyScreen and DummyBuyScreen2 differ only in texture index and in calling
            // ShowBuyDialog versus ShowBuyDialog2.
            DummyBuyScreen = new MenuScreen("", mBackScreen[6], MenuScreen.Justification.eLeft, MainMenu, true, false);
            DummyBuyScreen.Items.Add(new MenuItem("", new UpdateMenuFunc(TestMenuFunc), null));
            DummyBuyScreen.Items[DummyBuyScreen.Items.Count - 1].UpdateFunction = new UpdateMenuFunc(ShowBuyDialog);

            DummyBuyScreen2 = new MenuScreen("", mBackScreen[5], MenuScreen.Justification.eLeft, MainMenu, true, false);
            DummyBuyScreen2.Items.Add(new MenuItem("", new UpdateMenuFunc(TestMenuFunc), null));
            DummyBuyScreen2.Items[DummyBuyScreen2.Items.Count - 1].UpdateFunction = new UpdateMenuFunc(ShowBuyDialog2);

            DummySignInScreen = new MenuScreen("", mBackScreen[4], MenuScreen.Justification.eLeft, MainMenu, true, false);
            DummySignInScreen.Items.Add(new MenuItem("", new UpdateMenuFunc(TestMenuFunc), null));
            // ShowSignInDialog is driven through the item's UpdateFunction.
            DummySignInScreen.Items[DummySignInScreen.Items.Count - 1].UpdateFunction = new UpdateMenuFunc(ShowSignInDialog);
            

            // SaveChangesAndExitScreen backs out to MainMenu and runs SaveChangesAndExit through
            // its UpdateFunction.
            SaveChangesAndExitScreen = new MenuScreen("", mBackScreen[3], MenuScreen.Justification.eLeft, MainMenu, true, false);
            SaveChangesAndExitScreen.Items.Add(new MenuItem("", new UpdateMenuFunc(TestMenuFunc), null));
            SaveChangesAndExitScreen.Items[SaveChangesAndExitScreen.Items.Count - 1].UpdateFunction = new UpdateMenuFunc(SaveChangesAndExit);

            // SaveOptionScreen backs out to EditTeamSelect.
            SaveOptionScreen  = new MenuScreen("", mBackScreen[2], MenuScreen.Justification.eLeft, EditTeamSelect, true, false);
            // This item is built with the extra false argument to MenuItem, which none of the
            // other items here use.
            SaveOptionScreen.Items.Add(new MenuItem("", new UpdateMenuFunc(TestMenuFunc), null, false));
            SaveOptionScreen.Items[SaveOptionScreen.Items.Count - 1].UpdateFunction = new UpdateMenuFunc(ShowSaveOptionDialog);
            // SaveOptionScreen is the only prompt screen whose frame scale is set to zero.
            SaveOptionScreen.mFrameScale.X = 0;
            SaveOptionScreen.mFrameScale.Y = 0;

            // DeleteLeague takes mBackScreen[1], the texture shared with SPMenu.
            DeleteLeague = new MenuScreen("", mBackScreen[1], MenuScreen.Justification.eLeft, MainMenu, true, false);
            DeleteLeague.Items.Add(new MenuItem("", new UpdateMenuFunc(TestMenuFunc), null));
            DeleteLeague.Items[DeleteLeague.Items.Count - 1].UpdateFunction = new UpdateMenuFunc(DeleteLeagueFunc);

            // ChangePlayerName takes mBackScreen[0], the main menu's texture. It is the last
            // prompt screen built with a texture.
            ChangePlayerName = new MenuScreen("", mBackScreen[0], MenuScreen.Justification.eLeft, MainMenu, true, false);

            ChangePlayerName.Items.Add(new MenuItem("", new UpdateMenuFunc(TestMenuFunc), null));
            ChangePlayerName.Items[ChangePlayerName.Items.Count - 1].UpdateFunction = new UpdateMenuFunc(ChangePlayerNameFunc);

            BailToWebSite = new MenuScreen("", null, MenuScreen.Justification.eLeft, MainMenu, true, false);
            BailToWebSite.Items.Add(new MenuItem("", new UpdateMenuFunc(TestMenuFunc), null));
            // BailToUpdate becomes the item's UpdateFunction.
            BailToWebSite.Items[BailToWebSite.Items.Count - 1].UpdateFunction = new UpdateMenuFunc(BailToUpdate);


            // PlayerSelectScreen backs out to EditMenu, which is built above, and its single item
            // runs ProceedToPlayerEdit.
            PlayerSelectScreen = new MenuScreen("Select Player", null, MenuScreen.Justification.eLeft, EditMenu, true, false);
            PlayerSelectScreen.Items.Add(new MenuItem("", new UpdateMenuFunc(ProceedToPlayerEdit), null));


            PlayerSelectScreen.mTextOffset.X = -200;
            PlayerSelectScreen.mRenderFunc = PlayerSelectScreen.PlayerSelectRender;
            PlayerSelectScreen.mUpdateFunc = PlayerSelectScreen.PlayerSelectUpdate;
            // Color.DarkBlue here is opaque, while the player edit and shirt edit screens below
            // use a fully transparent colour.
            PlayerSelectScreen.mBackGroundColour = Color.DarkBlue;
            PlayerSelectScreen.mFrameScale.X = 2.2f;
            PlayerSelectScreen.mFrameScale.Y = 2.3f;

            // PlayerEditScreen backs out to PlayerSelectScreen, so the chain is EditMenu, then
            // PlayerSelectScreen, then PlayerEditScreen. Index 0 acts when chosen through
            // PromptForNewName, and indices 1 to 5 are value items.
            PlayerEditScreen = new MenuScreen("Player Edit", null, MenuScreen.Justification.eLeft, PlayerSelectScreen, true, false);
            PlayerEditScreen.Items.Add(new MenuItem("Change Name", new UpdateMenuFunc(PromptForNewName), null));
            PlayerEditScreen.Items.Add(new MenuItem("Star Rating", new UpdateMenuFunc(TestMenuFunc), null));
            // Star Rating is index 1. Height at 2, Weight at 3, Skin Tone at 4 and Squad Number at
            // 5 follow the same pair of lines.
            PlayerEditScreen.Items[PlayerEditScreen.Items.Count-1].UpdateFunction = new UpdateMenuFunc(ChangePlayerStarRating);
            PlayerEditScreen.Items.Add(new MenuItem("Height", new UpdateMenuFunc(TestMenuFunc), null));
            PlayerEditScreen.Items[PlayerEditScreen.Items.Count - 1].UpdateFunction = new UpdateMenuFunc(ChangePlayerHeight);
            PlayerEditScreen.Items.Add(new MenuItem("Weight", new UpdateMenuFunc(TestMenuFunc), null));
            PlayerEditScreen.Items[PlayerEditScreen.Items.Count - 1].UpdateFunction = new UpdateMenuFunc(ChangePlayerWeight);
            PlayerEditScreen.Items.Add(new MenuItem("Skin Tone", new UpdateMenuFunc(TestMenuFunc), null));
            PlayerEditScreen.Items[PlayerEditScreen.Items.Count - 1].UpdateFunction = new UpdateMenuFunc(ChangePlayerAppearance);
            PlayerEditScreen.Items.Add(new MenuItem("Squad Number", new UpdateMenuFunc(TestMenuFunc), null));
            PlayerEditScreen.Items[PlayerEditScreen.Items.Count - 1].UpdateFunction = new UpdateMenuFunc(ChangePlayerSquadNumber);
            // The frame is shifted 150 left and the text 100 left.
            PlayerEditScreen.mFrameOffset.X = -150;
            PlayerEditScreen.mTextOffset.X = -100;
            PlayerEditScreen.mRenderFunc = PlayerEditScreen.PlayerEditRender;
            PlayerEditScreen.mUpdateFunc = PlayerEditScreen.PlayerEditUpdate;
            // An alpha of 0 makes this background colour fully transparent. ShirtEditMenu uses the
            // same value.
            PlayerEditScreen.mBackGroundColour = new Color(255, 255, 255, 0);
            PlayerEditScreen.mFrameScale.X = 2.2f;
            PlayerEditScreen.mFrameScale.Y = 2;

            // ShirtEditMenu backs out to EditMenu. All eleven entries act when chosen, and none
            // uses the UpdateFunction swap.
            ShirtEditMenu = new MenuScreen("", null, MenuScreen.Justification.eLeft, EditMenu, true, false);
            ShirtEditMenu.mFrameOffset.X = -250;

            // The order of entries sets the index: the jersey pair is 0 and 1, shorts 2 and 3,
            // helmet 4 to 6, shaft and head 7 and 8, number 9 and Randomize 10.
            ShirtEditMenu.Items.Add(new MenuItem("Edit Jersey Color", new UpdateMenuFunc(EditAltShirtColorFunc), null));
            ShirtEditMenu.Items.Add(new MenuItem("Edit Jersey Trim Color", new UpdateMenuFunc(EditShirtColorFunc), null));
            ShirtEditMenu.Items.Add(new MenuItem("Edit Shorts Color", new UpdateMenuFunc(EditAltShortsFunc), null));
            ShirtEditMenu.Items.Add(new MenuItem("Edit Shorts Trim Color", new UpdateMenuFunc(EditShortsColorFunc), null));
            ShirtEditMenu.Items.Add(new MenuItem("Edit Helmet Color", new UpdateMenuFunc(EditHelmetColorFunc), null));
            ShirtEditMenu.Items.Add(new MenuItem("Edit Helmet Trim Color", new UpdateMenuFunc(EditAltHelmetColorFunc), null));
            ShirtEditMenu.Items.Add(new MenuItem("Change Helmet Style", new UpdateMenuFunc(SwitchShirtStyleFunc), null));
            ShirtEditMenu.Items.Add(new MenuItem("Edit Shaft Color", new UpdateMenuFunc(EditShaftColorFunc), null));
            ShirtEditMenu.Items.Add(new MenuItem("Edit Head Color", new UpdateMenuFunc(EditHeadColorFunc), null));
            ShirtEditMenu.Items.Add(new MenuItem("Edit Number Color", new UpdateMenuFunc(EditNumberFunc), null));
            ShirtEditMenu.Items.Add(new MenuItem("Randomize", new UpdateMenuFunc(RandomizeStrip), null));

            ShirtEditMenu.mFrameScale.X = 1.65f;
            ShirtEditMenu.mFrameScale.Y = 2;
            ShirtEditMenu.mBackGroundColour = new Color(255, 255, 255, 0);
            // ShirtEditMenuRender and ShirtEditMenuUpdate handle the screen each frame, on top of
            // the item actions.
            ShirtEditMenu.mRenderFunc = ShirtEditMenu.ShirtEditMenuRender;
            ShirtEditMenu.mUpdateFunc = ShirtEditMenu.ShirtEditMenuUpdate;

            // InGameMenu has a null parent and eight entries, Continue Game at index 0 through
            // Debug Menu at index 7. SubstitutesMenu and DebugMenu name it as their parent, so it
            // must be built before them.
            InGameMenu = new MenuScreen("In Game Menu", mBackScreen[7], MenuScreen.Justification.eLeft, null, true, true);
            InGameMenu.Items.Add(new MenuItem("Continue Game", new UpdateMenuFunc(ContinueGame), null));
            InGameMenu.Items.Add(new MenuItem("Show Replay", new UpdateMenuFunc(ShowReplay), null));
            InGameMenu.Items.Add(new MenuItem("Controls", new UpdateMenuFunc(ShowInGameControls), null));
            InGameMenu.Items.Add(new MenuItem("Manage Lineup", new UpdateMenuFunc(SubstitutePlayer), null));
            // This is the same OptionsMenuFunc handler that the main menu's Options entry uses.
            InGameMenu.Items.Add(new MenuItem("Options", new UpdateMenuFunc(OptionsMenuFunc), null));
            InGameMenu.Items.Add(new MenuItem("Restart Game", new UpdateMenuFunc(ReSetGame), null));
            InGameMenu.Items.Add(new MenuItem("Abandon Game", new UpdateMenuFunc(ReturnToFrontEnd), null));
            InGameMenu.Items.Add(new MenuItem("Debug Menu", new UpdateMenuFunc(ShowDebugMenu), null));
            InGameMenu.mFrameScale.X = 1.5f;
            InGameMenu.mFrameScale.Y = 1.9f;
            InGameMenu.mTextOffset.X = -200;
            InGameMenu.mBackGroundColour = Color.LightBlue;
            InGameMenu.mBackGroundColour = Color.DarkBlue;

            // The lineup screen is a child of the in-game menu, so backing out of it returns to
            // the pause menu.
            SubstitutesMenu = new MenuScreen("Manage Lineup", mBackScreen[11], MenuScreen.Justification.eCentre, InGameMenu, true, false);
            // No items are added to the lineup screen. SubstituteRender and SubstituteUpdate carry
            // it.
            SubstitutesMenu.mRenderFunc = SubstitutesMenu.SubstituteRender;
            SubstitutesMenu.mUpdateFunc = SubstitutesMenu.SubstituteUpdate;
            SubstitutesMenu.mBackGroundColour = Color.DarkBlue;
            SubstitutesMenu.mFrameScale.X = 2.5f;
            SubstitutesMenu.mFrameScale.Y = 1.9f;
            
            // DebugMenu is a child of InGameMenu, opened by its last item.
            DebugMenu = new MenuScreen("", mBackScreen[3], MenuScreen.Justification.eLeft, InGameMenu, false, false);
            // The four debug entries each act through their own handler when chosen.
            DebugMenu.Items.Add(new MenuItem("Toggle Debug Camera", new UpdateMenuFunc(DebugCamera), null));
            DebugMenu.Items.Add(new MenuItem("Show FPS", new UpdateMenuFunc(ShowFPS), null));
            DebugMenu.Items.Add(new MenuItem("Enable pause on X", new UpdateMenuFunc(PauseOnX), null));
            DebugMenu.Items.Add(new MenuItem("RoboRef", new UpdateMenuFunc(RoboRef), null));

            DebugMenu.mFrameScale.X = 2;
            DebugMenu.mFrameScale.Y = 2;
            // DebugMenu copies the main menu colour, as many of the later screens do.
            DebugMenu.mBackGroundColour = MainMenu.mBackGroundColour;

            // The legal notice is the first screen shown. Its single item is marked selected by
            // hand because nothing else has set a selection at this point. Both the current screen
            // and the last-rendered screen are pointed at it, so the first frame has a screen to
            // update and a screen to draw.
            MenuItem temp;
            // Items[0] needs RantScreen to have at least one item, which the Add made when
            // RantScreen was built guarantees.
            temp = RantScreen.Items[0];
            temp.IsSelected = true;
            // Both fields are set only after every screen above has been assigned.
            CurrentScreen = RantScreen;
            LastScreenForRender = RantScreen;
        }
    }
}
