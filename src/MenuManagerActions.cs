/*
 * Menu callbacks for the Lacrosse front end and pause menu, plus the league and cup flow. Most
 * callbacks set flags on the game manager, settings or the target screen, and then call
 * ChangeToScreen. A dialog is raised by filling shared fields: mDialogActive, mHideDialog,
 * mDialogText, mDialogContinueString, and optionally ScreenToProgressTo or
 * PostDialogUpdateFunction, which set what follows the dialog. The league code treats
 * TeamsInComp[0] as the user's team. It builds the playoff bracket from CurrLeagueStandings and
 * writes progress as XML into the save device's container.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;

namespace Lacrosse
{
  public partial class MenuManager
{
    /// <summary>
    /// Rolls a new random kit into EditStrip, drawing a separate random number for the shorts, the
    /// helmet and the helmet trim. Ends by flagging the home team's shirt for re-render when the
    /// player renderer is in editing mode.
    /// </summary>
    public void RandomizeStrip()
    {
      EditStrip.BaseShirtColor = RandomColor();               // Main shirt color
      EditStrip.ShirtColor = RandomColor();

      // Three-way split: below 0.4 (40%) the shorts get fresh colors, 0.4 to 0.7 (30%) they copy
      // the shirt pair, and 0.7 and up (30%) they take the shirt pair swapped.
      double r = CupRand.NextDouble();
      if (r < 0.4)
      {
        EditStrip.SecondShortColor = RandomColor();
        EditStrip.BaseShortColor = RandomColor();        // Shorts color
      }
      else if (r < 0.7)
      {
        EditStrip.SecondShortColor = EditStrip.ShirtColor;
        EditStrip.BaseShortColor = EditStrip.BaseShirtColor;
      }
      else
      {
        EditStrip.SecondShortColor = EditStrip.BaseShirtColor;
        EditStrip.BaseShortColor = EditStrip.ShirtColor;
      }

      // Helmet odds: 20% random, 15% shirt, 15% base shirt, 20% second shorts color, 20% base
      // shorts color. A roll of 0.9 or more (10%) assigns nothing, so the helmet keeps its
      // previous color.
      double sr = CupRand.NextDouble();
      if (sr < 0.2)
        EditStrip.HelmetColor = RandomColor();
      else if (sr < 0.35)
        EditStrip.HelmetColor = EditStrip.ShirtColor;
      else if (sr < 0.5)
        EditStrip.HelmetColor = EditStrip.BaseShirtColor;
      else if (sr < 0.7)
        EditStrip.HelmetColor = EditStrip.SecondShortColor;
      else if (sr < 0.9)
        EditStrip.HelmetColor = EditStrip.BaseShortColor;

      // Same bands as the helmet roll, drawn independently. A roll of 0.9 or more leaves the
      // helmet's second color as it was.
      double ssr = CupRand.NextDouble();
      if (ssr < 0.2)
        EditStrip.HelmetSecondColor = RandomColor();
      else if (ssr < 0.35)
        EditStrip.HelmetSecondColor = EditStrip.ShirtColor;
      else if (ssr < 0.5)
        EditStrip.HelmetSecondColor = EditStrip.BaseShirtColor;
      else if (ssr < 0.7)
        EditStrip.HelmetSecondColor = EditStrip.SecondShortColor;
      else if (ssr < 0.9)
        EditStrip.HelmetSecondColor = EditStrip.BaseShortColor;

      // The number color is always random, so it can clash with the shirt.
      EditStrip.NumberColor = RandomColor();

      //Set the Shirt Style 
      EditStrip.ShirtStyle = (TeamDef.eHelmetStyle)(int)((int)TeamDef.eHelmetStyle.eNumShirtStyles * CupRand.NextDouble());
      // NextDouble is below 1, so the product truncates to 0..count-1. This guard sends any value
      // at or past the count sentinel to the plain style.
      if ((int)EditStrip.ShirtStyle >= (int)TeamDef.eHelmetStyle.eNumShirtStyles)
        EditStrip.ShirtStyle = TeamDef.eHelmetStyle.eShirtPlain;

      //Set the Short style
      EditStrip.ShortStyle = (TeamDef.eShortStyle)(int)((int)TeamDef.eShortStyle.eNumShortStyles * CupRand.NextDouble());
      // Same bound check for shorts: anything at or past eNumShortStyles falls back to
      // eShortPlain.
      if ((int)EditStrip.ShortStyle >= (int)TeamDef.eShortStyle.eNumShortStyles)
        EditStrip.ShortStyle = TeamDef.eShortStyle.eShortPlain;

      if (PlayerRenderer.IsInEditing())
        Game.GameMan.HomeTeam.NeedsShirtRenderUpdate = true;
    }
    /////////////////////////
    // Front end Call Backs
    /////////////////////////
    private void EditPlayersFunc()
    {
      // Entering player editing marks the menu as possibly holding unsaved changes.
      Game.MenuMan.PotentialUnsavedChanges = true;      
      ChangeToScreen(PlayerSelectScreen);
      
    }

    /// <summary>
    /// Selects kit slot 0 as the strip to edit and records which slot it is in EditedStrip. The
    /// away and third kit callbacks differ only in the slot (1 and 2) and the enum value.
    /// </summary>
    private void EditHomeKitFunc()
    {
      EditStrip = Game.GameMan.HomeTeam.TeamDefinition.Kits[0];
      EditedStrip = StripBeingEdited.eHomeKit;
      
      ChangeToScreen(ShirtEditMenu);
      // Called after the screen change, on whatever CurrentScreen holds once ChangeToScreen has
      // run.
      CurrentScreen.StripBodiesUpdate();
    }

    private void EditAwayKitFunc()
    {
      EditStrip = Game.GameMan.HomeTeam.TeamDefinition.Kits[1];
      EditedStrip = StripBeingEdited.eAwayKit;
      
      ChangeToScreen(ShirtEditMenu);
      CurrentScreen.StripBodiesUpdate();

    }

    private void EditThirdKitFunc()
    {
      EditStrip = Game.GameMan.HomeTeam.TeamDefinition.Kits[2];
      EditedStrip = StripBeingEdited.eThirdKit;
      
      ChangeToScreen(ShirtEditMenu);
      CurrentScreen.StripBodiesUpdate();

    }

    private void StatFunc()
    {


      // In trial mode the buy prompt replaces the stats screen and nothing else changes.
      if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
      {
        ShowBuyNeeded();
        return;
      }
      Game.GameMan.InitControllers();
      // The stats screen returns to the main menu wherever it was opened from.
      CareerStats.mScreenToReturnTo = MainMenu;
      ChangeToScreen(CareerStats);
    }

    private void UpgradeFunc()
    {
      Game.GameMan.InitControllers();
      
      ChangeToScreen(UpgradeScreen);
    }


    private void EditMenuFunc()
    {

      // Trial mode: shows the three full-version lines, with no screen to move on to.
      // PostDialogUpdateFunction makes ShowBuyDialog run once the dialog is dismissed.
      if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
      {
        mDialogActive = Dialog.eActive;
        mHideDialog = false;
        mDialogText.Clear();
        mDialogContinueString = " Visit Marketplace";
        mDialogText.Add(FullNeeded);
        mDialogText.Add(FullNeeded1);
        mDialogText.Add(FullNeeded2);
        ScreenToProgressTo = null;

        PostDialogUpdateFunction = new UpdateMenuFunc(ShowBuyDialog);
        return;
      }

      // Starts the team picker on the last division in DivisionNames, resets its team index and
      // empties TeamsInComp before entering the picker.
      Game.MenuMan.CompTeamCurrentDivisionSelectIndex = Game.GameMan.DivisionNames.Count - 1;
      EditMenu.ReSetCompTeamSelectIndex();
      EditMenu.mScreenToReturnTo = SaveOptionScreen;
      TeamsInComp.Clear();
      ChangeToScreen(EditTeamSelect);
      
    }


    private void ToggleFullScreenFunc()
    {
      Game.ToggleFullScreen(true);
    }

    /// <summary>
    /// Flips between easy and hard and saves the setting at once. Any level other than easy becomes
    /// easy.
    /// </summary>
    private void ToggleDifficultyFunc()
    {
      if (Game.GameSettings.DifficultyLevel == Settings.Difficulty.eEasy)
        Game.GameSettings.DifficultyLevel = Settings.Difficulty.eHard;
      else
        Game.GameSettings.DifficultyLevel = Settings.Difficulty.eEasy;
      Game.GameSettings.Save();

      if (!Game.GameMan.NetworkGame) // network games are always hard.
      {
        // Offline, the live game manager takes the new level and recomputes its
        // difficulty-dependent variables. Online, only the stored setting changes.
        Game.GameMan.DifficultyLevel = Game.GameSettings.DifficultyLevel;
        Game.GameMan.SetDifficultyVars();
      }
    }

    /// <summary>
    /// Inverts RumbleOn and writes the settings to storage straight away; the aftertouch and
    /// auto-switch toggles below follow the same pattern.
    /// </summary>
    private void ToggleRumbleFunc()
    {
      if (Game.GameSettings.RumbleOn)
        Game.GameSettings.RumbleOn = false;
      else
        Game.GameSettings.RumbleOn = true;

      Game.GameSettings.Save();
    }

    /// <summary>
    /// Generic inverter for a bool passed by ref. C# only allows a field or variable here, not a
    /// property. The settings are saved after the flip either way.
    /// </summary>
    private void ToggleSettingsBoolValue(ref bool Value)
    {
      if (Value)
        Value = false;
      else
        Value = true;

      Game.GameSettings.Save();
    }

    private void ToggleAftertouchFunc()
    {
      if (Game.GameSettings.AftertouchOn)
        Game.GameSettings.AftertouchOn = false;
      else
        Game.GameSettings.AftertouchOn = true;

      Game.GameSettings.Save();
    }

    private void TogglePlayerSwitchFunc()
    {
      if (Game.GameSettings.AutoPlayerSwitchOnDefence)
        Game.GameSettings.AutoPlayerSwitchOnDefence = false;
      else
        Game.GameSettings.AutoPlayerSwitchOnDefence = true;

      Game.GameSettings.Save();
    }


    private void ChangeResFunc()
    {
    }

    /// <summary>
    /// Calls a dialog box with a message about the update version
    /// </summary>
    public void PopUpdateDialog()
    {
      // After the player continues, the dialog moves on to BailToWebSite instead of staying on the
      // current screen.
      ScreenToProgressTo = BailToWebSite;
      mDialogActive = Dialog.eActive;
      mHideDialog = false;
      mDialogContinueString = " Continue";
      mDialogText.Clear();
      mDialogText.Add(mUpdateAvailable);
      mDialogText.Add(mUpdateAvailable2);

    }
    
    /// <summary>
    /// Quits the game and opens the purchase page in a browser
    /// </summary>
    public void PopBuyDialog()
    {
      // Sets no dialog. Instead it asks the game to quit, with a flag and a target address that
      // tell the shutdown path to open a browser.
      Game.LaunchBrowserOnBail = true;
      Game.BailURL = "http://www.evnevel.com/buyLacrosse.html";
      Game.GameMan.QuitRequested = true;
    }


    /// <summary>
    /// Calls a dialog box with a message
    /// </summary>
    public void PopInfoDialog(string Message)
    {
      // ScreenToProgressTo is nulled so that continuing only closes the dialog and stays on the
      // current screen. PopDialog below does the same with the not-in-demo text.
      ScreenToProgressTo = null;
      mHideDialog = false;
      mDialogActive = Dialog.eActive;
      mDialogContinueString = " Continue";
      mDialogText.Clear();
      mDialogText.Add(Message);
    }

    public void PopDialog()
    {
      ScreenToProgressTo = null;
      mHideDialog = false;
      mDialogActive = Dialog.eActive;
      mDialogContinueString = " Continue";
      mDialogText.Clear();
      mDialogText.Add(mNotInDemo);
    }

    public void PopConfirmDialog()
    {
      // Leaves ScreenToProgressTo as it stands, so whatever target an earlier caller set decides
      // where continuing goes.
      mDialogActive = Dialog.eActive;
      mDialogContinueString = " Continue";
      mHideDialog = false;
      mDialogText.Clear();
      mDialogText.Add(mContentLost);
    }

    public void PopStringInputDialog()
    {
      // Only the input buffer, dialog mode and button text are reset. mDialogText and mHideDialog
      // keep their previous values.
      mDialogString = "" ; // reset the string.
      mDialogActive = Dialog.eActiveWithStringInput;
      mDialogContinueString = " Continue";
    }

    private void TestMenuFunc()
    {
    }

    private void ShowInGameControls()
    {
      // The return target is set after the change; ShowControls sets the same target before
      // changing screens.
      ChangeToScreen(InGameControllerScreen);
      InGameControllerScreen.mScreenToReturnTo = InGameMenu;
    }

    private void ShowControls()
    {
      // LoadingStarted is cleared before showing the controls, so the controller screen opens with
      // it false.
      Game.MenuMan.LoadingStarted = false;
      ChangeToScreen(ControllerScreen);
      ControllerScreen.mScreenToReturnTo = InGameMenu;
    }

    private void ShowDebugMenu()
    {
      ChangeToScreen(DebugMenu);
    }

    public void ReturnToFrontEnd()
    {
      // In a network game the host takes everyone back to the lobby and a client abandons the
      // game. Offline, the game is ended locally before the main menu is shown.
      if (Game.GameMan.NetworkGame)
      {
        if (Game.GameMan.GameNet.IAmServer)
          ReturnToLobby(true);
        else
          Game.GameMan.GameNet.ClientAbandonGame();
      }
      else
      {
        Game.GameMan.EndGame();
        ChangeToScreen(MainMenu);
      }
    }


    private void QuitGame()
    {
      Game.GameMan.QuitRequested = true;
    }

    private void PauseOnX()
    {
      Game.PauseOnXEnabled = true;
    }


    private void RoboRef()
    {
      // Sets the referee severity field to 1.0f.
      Game.GameMan.mOfficials.mRefSeverity = 1.0f;
    }

    private void ShowCamOffsets()
    {
      if (Game.OSDRend.mDisplayCamOffsets)
        Game.OSDRend.mDisplayCamOffsets = false;
      else
        Game.OSDRend.mDisplayCamOffsets = true;
    }

    private void ShowFPS()
    {
      if (Game.OSDRend.mDisplayFPS)
        Game.OSDRend.mDisplayFPS = false;
      else
        Game.OSDRend.mDisplayFPS = true;
    }

    private void DebugCamera()
    {
      // Switches only between Normal and Free; any other camera mode is left alone. HideNextFrame
      // then hides the menu so the camera view shows.
      if (Game.GameCamera.mMode == Camera.CameraMode.Normal)
        Game.GameCamera.mMode = Camera.CameraMode.Free;
      else if (Game.GameCamera.mMode == Camera.CameraMode.Free)
        Game.GameCamera.mMode = Camera.CameraMode.Normal;
      HideNextFrame = true;
    }

    private void ReSetGame()
    {
      // In a network game the restart message goes out before the local reset, so peers get it
      // even though the local state changes right after.
      if (Game.GameMan.NetworkGame)
        Game.GameMan.GameNet.SendRestartGame();

      Game.GameMan.ReSet();
      HideNextFrame = true;
    }

    private void SubstitutePlayer()
    {

      // Uses the home team unless the menu is driven from the away controller.
      Team T = Game.GameMan.HomeTeam;
      if (!Game.MenuMan.HomeController)
        T = Game.GameMan.AwayTeam;

      // Keeps the formation as it was before substitution, and uses -1 to mean no player has been
      // picked to come off yet.
      Game.MenuMan.PreSubForm = T.mFormation;
      Game.MenuMan.PlayerToBeSubbedIndex = -1;

      ChangeToScreen(SubstitutesMenu);

    }

    private void ShowReplay()
    {
      // Starts replay playback and hides the menu on the next frame; ContinueGame below clears
      // ReplayActive the same way.
      Game.ReplayMan.StartPlayback(true);
      HideNextFrame = true;
    }

    private void ContinueGame()
    {
      Game.GameMan.ReplayActive = false;
      HideNextFrame = true;
    }

    /// <summary>
    /// Counts controllers assigned to team 0. NumPlayersOnAwayTeam counts team 1, and unassigned
    /// pads (-1) fall in neither.
    /// </summary>
    public int NumPlayersOnHomeTeam()
    {
      int NumPlayers = 0;
      for (int i = 0; i < Game.GameMan.Controllers.Length; i++)
      {
        if (Game.GameMan.Controllers[i].Team == 0)
          NumPlayers++;
      }
      return NumPlayers;
    }

    public int NumPlayersOnAwayTeam()
    {
      int NumPlayers = 0;
      for (int i = 0; i < Game.GameMan.Controllers.Length; i++)
      {
        if (Game.GameMan.Controllers[i].Team == 1)
          NumPlayers++;
      }
      return NumPlayers;
    }

    private void PreGameToController()
    {
      Game.MenuMan.LoadingStarted = false;
      // Returns to the screen that was current before the change, captured before ChangeToScreen
      // runs.
      ControllerScreen.mScreenToReturnTo = Game.MenuMan.CurrentScreen;
      ChangeToScreen(ControllerScreen);
    }

    /// <summary>
    /// Start-game handler for team selection. It sums the controllers' Team values to find out
    /// whether any pad joined a side.
    /// </summary>
    public void SGFunc()
    {
      // Check if anyone has allocated a controller.

      int TeamCount = 0;
      // ClearPadPositions sets every pad to -1, so an untouched setup sums to minus the controller
      // count. For example, four unassigned pads give -4.
      for (int i = 0; i < Game.GameMan.Controllers.Length; i++)
        TeamCount += Game.GameMan.Controllers[i].Team;

      // When the screen requires a choice and no pad picked a side, the press is ignored.
      if (Game.MenuMan.TeamSelectForceAChoice && TeamCount == -Game.GameMan.Controllers.Length)
      {
        return;
      }
      // Offline with no side picked, a warning dialog is shown. Dismissing it moves on to the
      // equipment screen, which still returns here.
      if (TeamCount == -Game.GameMan.Controllers.Length && !Game.GameMan.NetworkGame)
      {

        mDialogActive = Dialog.eActive;
        mHideDialog = false;
        mDialogText.Clear();
        mDialogContinueString = " Continue";
        mDialogText.Add(StartWithNoTeamSelectedString);
        mDialogText.Add(StartWithNoTeamSelectedString2);
        
        ScreenToProgressTo = PreGameEquipDisplayScreen;
        PreGameEquipDisplayScreen.mScreenToReturnTo = Game.MenuMan.CurrentScreen;
        Game.GameMan.InitControllers();
      }
      else
      {
        Game.GameMan.InitControllers();
        PreGameEquipDisplayScreen.mScreenToReturnTo = Game.MenuMan.CurrentScreen;
        ChangeToScreen(PreGameEquipDisplayScreen);

        // 60% of the time the pre-game controller screen shows the with-ball layout, otherwise the
        // defence layout. The roll uses SetPieceRand.
        if (Game.GameMan.SetPieceRand.NextDouble() < 0.600)
        {
          ControllerScreen.Title = "Controls (With Ball)";
          Game.MenuMan.ControllerScreenTex = Game.MenuMan.ControllerLayout;
        }
        else
        {
          ControllerScreen.Title = "Controls (w/o Ball)";
          Game.MenuMan.ControllerScreenTex = Game.MenuMan.ControllerLayoutDef;
        }
      }
    }


    /// <summary>
    /// Sets every controller's Team to -1, the unassigned value SGFunc tests against.
    /// </summary>
    private void ClearPadPositions()
    {
      for (int ControllerLoop = 0; ControllerLoop < Game.GameMan.Controllers.Length; ControllerLoop++)
      {
        Game.GameMan.Controllers[ControllerLoop].Team = -1;
      }
    }

    /// <summary>
    /// Game-mode flags: indoor is Indoor true and Pro false, pro is Pro true and Indoor false, and
    /// collegiate (below) has both false. Each one empties TeamsInComp and continues to the current
    /// screen's continue target.
    /// </summary>
    private void IndoorFunc()
    {
      Game.GameMan.ProGame = false;
      Game.GameMan.IndoorGame = true;
      Game.MenuMan.TeamsInComp.Clear();
      ChangeToScreen(CurrentScreen.mScreenToContinueTo);
    }

    private void ProFunc()
    {
      Game.GameMan.IndoorGame = false;
      Game.GameMan.ProGame = true;
      Game.MenuMan.TeamsInComp.Clear();
      ChangeToScreen(CurrentScreen.mScreenToContinueTo);
    }

    private void CollegiateFunc()
    {
      Game.GameMan.IndoorGame = false;
      Game.GameMan.ProGame = false;
      Game.MenuMan.TeamsInComp.Clear();
      ChangeToScreen(CurrentScreen.mScreenToContinueTo);
    }

    private void StartFriendlyFunc()
    {
      TeamSelect.Title = "Friendly";
      // This first return target is replaced before the screen change by the current screen, which
      // is what the team select returns to.
      TeamSelect.mScreenToReturnTo = MainMenu;
      TeamSelectAllowHomeTeamChoice = true;
      TeamSelectAllowAwayTeamChoice = true;
      TeamSelectForceAChoice = false;
      TeamSelectAllowTeamChange = true;
      Game.GameMan.GameType = GameManager.eGameTypes.Friendly;
      ClearPadPositions();
      Game.GameMan.IndoorGame = true;
      Game.GameMan.ProGame = false;
      SetDefaultGameType();
      TeamSelect.mScreenToReturnTo = Game.MenuMan.CurrentScreen;
      ChangeToScreen(TeamSelect);

      // Both sides allow up to four controllers. These caps and the cleared TeamsInComp are set
      // after ChangeToScreen.
      TeamSelectMaxAwayTeamControllers = 4;
      TeamSelectMaxHomeTeamControllers = 4;
      Game.MenuMan.TeamsInComp.Clear();
    }


    private void StartTrainingMatch()
    {
      // Trial mode shows the buy prompt and skips the training menu.
      if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
      {
        ShowBuyNeeded();
        return;
      }

      Game.GameMan.IndoorGame = false;
      TeamSelect.mScreenToReturnTo = TrainingChoiceScreen;
      ChangeToScreen(TrainingChoiceScreen); 

      Game.GameMan.IndoorGame = false;
      Game.GameMan.ProGame = false;
      Game.MenuMan.TeamsInComp.Clear();
    }

    /// <summary>
    /// Passing drill: the home side is fixed, a pad must choose a side, and each side allows up to
    /// four controllers.
    /// </summary>
    private void StartTeamTraining()
    {

      Game.GameMan.IndoorGame = true;
      Game.GameMan.ProGame = false;
      TeamSelect.Title = "Training";
      TeamSelect.mScreenToReturnTo = TrainingChoiceScreen;
      TeamSelectAllowHomeTeamChoice = false;
      TeamSelectAllowAwayTeamChoice = true;
      TeamSelectForceAChoice = true;
      TeamSelectAllowTeamChange = true;
      Game.GameMan.GameType = GameManager.eGameTypes.PassingGame;
      ClearPadPositions();

      TeamSelectMaxAwayTeamControllers = 4;
      TeamSelectMaxHomeTeamControllers = 4;

      ChangeToScreen(TeamSelect);
    }

    /// <summary>
    /// Shooting drill: one controller per side, a pad must choose, and the home team is not
    /// selectable.
    /// </summary>
    private void StartShootingTraining()
    {

      Game.GameMan.IndoorGame = true;
      Game.GameMan.ProGame = false;
      TeamSelect.Title = "Training";
      TeamSelect.mScreenToReturnTo = TrainingChoiceScreen;
      TeamSelectAllowHomeTeamChoice = false;
      TeamSelectAllowAwayTeamChoice = true;
      TeamSelectForceAChoice = true;
      TeamSelectAllowTeamChange = true;

      TeamSelectMaxAwayTeamControllers = 1;
      TeamSelectMaxHomeTeamControllers = 1;
      Game.GameMan.GameType = GameManager.eGameTypes.ShootingTraining;
      ClearPadPositions();
      ChangeToScreen(TeamSelect);
    }


    /// <summary>
    /// Ten-shot drill: the same setup as the shooting drill, but with both the indoor and pro flags
    /// set.
    /// </summary>
    private void StartShootingTraining2()
    {

      Game.GameMan.IndoorGame = true;
      Game.GameMan.ProGame = true;
      TeamSelect.Title = "Training";
      TeamSelect.mScreenToReturnTo = TrainingChoiceScreen;
      TeamSelectAllowHomeTeamChoice = false;
      TeamSelectAllowAwayTeamChoice = true;
      TeamSelectForceAChoice = true;
      TeamSelectAllowTeamChange = true;

      TeamSelectMaxAwayTeamControllers = 1;
      TeamSelectMaxHomeTeamControllers = 1;
      Game.GameMan.GameType = GameManager.eGameTypes.TenShotGame;
      ClearPadPositions();
      ChangeToScreen(TeamSelect);
    }

    /// <summary>
    /// One-on-one drill: both teams are selectable and each side is capped at one controller.
    /// </summary>
    private void Start1V1Training()
    {
      Game.GameMan.IndoorGame = true;
      Game.GameMan.ProGame = false;
      TeamSelect.Title = "Training";
      TeamSelect.mScreenToReturnTo = TrainingChoiceScreen;
      TeamSelectAllowHomeTeamChoice = true;
      TeamSelectAllowAwayTeamChoice = true;
      TeamSelectForceAChoice = true;
      TeamSelectAllowTeamChange = true;
      TeamSelectMaxAwayTeamControllers = 1;
      TeamSelectMaxHomeTeamControllers = 1;
      Game.GameMan.GameType = GameManager.eGameTypes.OneOnOneTraining;
      ClearPadPositions();
      ChangeToScreen(TeamSelect);
    }


    /// <summary>
    /// Dodge-from-X drill: the same team-select rules as the one-on-one drill, with its own game
    /// type.
    /// </summary>
    private void StartDodgeFromXTraining()
    {
      Game.GameMan.IndoorGame = true;
      Game.GameMan.ProGame = false;
      TeamSelect.Title = "Training";
      TeamSelect.mScreenToReturnTo = TrainingChoiceScreen;
      TeamSelectAllowHomeTeamChoice = true;
      TeamSelectAllowAwayTeamChoice = true;
      TeamSelectForceAChoice = true;
      TeamSelectAllowTeamChange = true;
      TeamSelectMaxAwayTeamControllers = 1;
      TeamSelectMaxHomeTeamControllers = 1;
      Game.GameMan.GameType = GameManager.eGameTypes.DodgeFromX;
      ClearPadPositions();
      ChangeToScreen(TeamSelect);
    }

    /// <summary>
    /// One-on-one setup that sets IndoorGame but leaves ProGame at whatever value it already has.
    /// </summary>
    private void Start1V1TrainingPro()
    {
      Game.GameMan.IndoorGame = true;
      TeamSelect.Title = "Training";
      TeamSelect.mScreenToReturnTo = TrainingChoiceScreen;
      TeamSelectAllowHomeTeamChoice = true;
      TeamSelectAllowAwayTeamChoice = true;
      TeamSelectForceAChoice = true;
      TeamSelectAllowTeamChange = true;
      TeamSelectMaxAwayTeamControllers = 1;
      TeamSelectMaxHomeTeamControllers = 1;
      Game.GameMan.GameType = GameManager.eGameTypes.OneOnOneTraining;
      ClearPadPositions();
      ChangeToScreen(TeamSelect);
    }

    //-------------------
    // Comp Funcs 
    //-------------------
    private void ShuffleTeamsInCompExceptFirst()
    {
      // Each sort key keeps a random value in its top 20 bits and the entry's index in its low 12
      // bits. For example, a random 0x12345678 for i=1 becomes 0x12345001. Sorting orders by the
      // random part, with index as tie-break, and the index can be masked back out. This works for
      // up to 4096 entries.
      uint[] ShuffleOrder = new uint[Game.MenuMan.TeamsInComp.Count];
      // Key 0 sorts first, because every other key carries an index of at least 1 in its low bits.
      ShuffleOrder[0] = 0;
      for (uint i = 1; i < Game.MenuMan.TeamsInComp.Count; i++)
      {
        ShuffleOrder[i] = (uint) (Game.GameMan.SetPieceRand.NextDouble() * 0xffffffff);
        ShuffleOrder[i] = ShuffleOrder[i] & 0xfffff000;
        ShuffleOrder[i] = ShuffleOrder[i] | i;
      }
      Array.Sort(ShuffleOrder);
      Game.MenuMan.TeamsInCompShuffle.Clear();
      Game.MenuMan.TeamsInCompShuffle.Add(Game.MenuMan.TeamsInComp[0]);
      for (uint i = 1; i < Game.MenuMan.TeamsInComp.Count; i++)
      {
        uint u = ShuffleOrder[i] & 0xfff;
        Game.MenuMan.TeamsInCompShuffle.Add(Game.MenuMan.TeamsInComp[(int)u]);
      }

      // The shuffled order is copied back into TeamsInComp through the TeamsInCompShuffle list,
      // which keeps the result too.
      Game.MenuMan.TeamsInComp.Clear();
      for (int i = 0; i < Game.MenuMan.TeamsInCompShuffle.Count; i++)
        Game.MenuMan.TeamsInComp.Add(Game.MenuMan.TeamsInCompShuffle[i]);
    }

    private void LeagueProceedToTable()
    {
      // The table has no screen to continue to, and goes back to the results screen.
      Game.MenuMan.LeagueTableScreen.mScreenToContinueTo = null;
      Game.MenuMan.LeagueTableScreen.mScreenToReturnTo = LeagueResultsScreen;
      ChangeToScreen(LeagueTableScreen);
    }

    /// <summary>
    /// Returns the standings rows that seed the bracket. Adjacent pairs meet in the first round:
    /// with 4 teams, {0,3,1,2} pairs rows 0 and 3, then rows 1 and 2. Any bracket size other than
    /// 2, 4 or 8 uses the 16-team order.
    /// </summary>
    private int[] GetIndicesForNumTeams()
    {
      int[] SixTeen = { 0, 15, 7, 8, 3, 12, 4, 11, 1, 14, 6, 9, 2, 13, 5, 10 };
      int[] Eight = { 0, 7, 3, 4, 2, 5, 1, 6 };
      int[] Four = { 0, 3, 1, 2 };
      int[] Two = { 0, 1 };

      switch (CurrLeagueCompInfo.NumTeamsInBracket)
      {
        case 8:
          return Eight;
        
        case 4:
          return Four;

        case 2:
          return Two;
        
        case 16:
          return SixTeen;

        default:
          return SixTeen;
      }
    }

    /// <summary>
    /// Empties the four playoff lists; list 0 holds the first bracket round.
    /// </summary>
    private void ClearPlayoffTeams()
    {
      TeamsInCompPlayoffs[0].Clear();
      TeamsInCompPlayoffs[1].Clear();
      TeamsInCompPlayoffs[2].Clear();
      TeamsInCompPlayoffs[3].Clear();
    }

    /// <summary>
    /// Advances the league after a week. Regular-season weeks set up the next fixture. The week
    /// equal to NumRegularSeasonGames seeds the playoffs. Later weeks only show the playoff
    /// schedule.
    /// </summary>
    private void LeagueProceedToInfoNextRound()
    {
      
      if (CurrLeagueCompInfo.WeekNo >= CurrLeagueCompInfo.NumRegularSeasonGames)
      {
        // Seeding happens only on the exact week the regular season ends; later playoff weeks skip
        // straight to the schedule screen.
        if (CurrLeagueCompInfo.WeekNo == CurrLeagueCompInfo.NumRegularSeasonGames)
        {
          ClearPlayoffTeams();
          bool TeamFound = false;
          int[] Order = GetIndicesForNumTeams();
          // Fills round 0 in the seeding order, and notes whether the user's team, TeamsInComp[0],
          // made the bracket.
          for (int x = 0; x < CurrLeagueCompInfo.NumTeamsInBracket; x++ )
          {   
            TeamsInCompPlayoffs[0].Add(Game.MenuMan.CurrLeagueStandings[Order[x]].TeamDefinition);
            if (Game.MenuMan.CurrLeagueStandings[Order[x]].TeamDefinition == Game.MenuMan.TeamsInComp[0])
              TeamFound = true; 
          }
          // A user who misses the playoffs has the results cleared and saved, then goes to the
          // lost screen.
          if (!TeamFound)
          {
            Game.MenuMan.CurrLeagueCompInfo.ClearResults();
            SaveLeagueProgress(Game.MenuMan.CurrentSaveSlot);
            ChangeToScreen(Game.MenuMan.LeagueLostScreen);
            return;
          }
          else
          {
            FillFixturesForPlayOffs();
          }
          ClearPadPositions();
          SaveLeagueProgress(Game.MenuMan.CurrentSaveSlot);
          // Finds the user's bracket slot. An even slot is home against the next slot; an odd slot
          // is away against the previous one. Only the user's side stays choosable in team select.
          for (int x = 0; x < TeamsInCompPlayoffs[0].Count; x++)
          {
            if (TeamsInCompPlayoffs[0][x] == TeamsInComp[0])
            {
              if ((x & 1) == 0)
              {
                Game.GameMan.HomeTeam.UpdateFromDef(TeamsInCompPlayoffs[0][x], false);
                Game.GameMan.AwayTeam.UpdateFromDef(TeamsInCompPlayoffs[0][x + 1], false);
                TeamSelectAllowHomeTeamChoice = true;
                TeamSelectAllowAwayTeamChoice = false;
              }
              else
              {
                Game.GameMan.HomeTeam.UpdateFromDef(TeamsInCompPlayoffs[0][x - 1], false);
                Game.GameMan.AwayTeam.UpdateFromDef(TeamsInCompPlayoffs[0][x], false);
                TeamSelectAllowAwayTeamChoice = true;
                TeamSelectAllowHomeTeamChoice = false;
              }
            }
          }
          Game.GameMan.GameType = GameManager.eGameTypes.LeagueGame;
        }
        Game.MenuMan.RenderingRegularSeason = false; // playoff
        ScheduleScreen.Title = "National Championship";
        ScheduleScreen.mScreenToReturnTo = LeagueChoiceScreen;
        ChangeToScreen(ScheduleScreen);
        
      }
      else
      {
        Game.MenuMan.RenderingRegularSeason = true;
        ScheduleScreen.Title = "Schedule";
        // This branch only runs while WeekNo is below NumRegularSeasonGames. At 2*(NumTeams-1),
        // for example week 10 with 6 teams, progress is saved and play goes back to the main menu.
        if (CurrLeagueCompInfo.WeekNo == 2 * (CurrLeagueCompInfo.NumTeams - 1))
        {
          SaveLeagueProgress(Game.MenuMan.CurrentSaveSlot);
          ChangeToScreen(MainMenu);
          return;
        }
        else
        {
          ClearPadPositions();
          SaveLeagueProgress(Game.MenuMan.CurrentSaveSlot);

          FillFixturesForLeague();

          // Sets up the match from the first entry of CompResults, which FillFixturesForLeague has
          // just filled.
          Game.GameMan.HomeTeam.UpdateFromDef(TeamsInComp[CompResults[0].HomeTeamIndex], false);
          Game.GameMan.AwayTeam.UpdateFromDef(TeamsInComp[CompResults[0].AwayTeamIndex], false);
          // WeekNo counts from 0, so the title shows it plus one: WeekNo 0 gives "Week 1".
          LeagueInfoScreen.Title = "Week " + (CurrLeagueCompInfo.WeekNo + 1).ToString();
          Game.GameMan.GameType = GameManager.eGameTypes.LeagueGame;
          LeagueInfoScreen.mScreenToReturnTo = MainMenu;
          ChangeToScreen(LeagueInfoScreen);
        }


      }

    }

    /// <summary>
    /// Does nothing when the home team has no players. Otherwise it ensures the front-end body
    /// exists, binds it to the selected player's info and sanity-checks that info before opening
    /// the edit screen.
    /// </summary>
    private void ProceedToPlayerEdit()
    {
      if (Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo.Count > 0)
      {
        Game.PitchRend.InitializeStandDefinitions();
        if (Game.MenuMan.FEHomeBody == null)
          FEHomeBody = new Player(true);
        Game.MenuMan.FEHomeBody.Info = Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[PlayerSelectIndex];
        Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[PlayerSelectIndex].SanityCheck();

        Game.MenuMan.EditStrip = Game.GameMan.HomeTeam.TeamDefinition.Kits[0];
        Game.GameMan.HomeTeam.NeedsShirtRenderUpdate = true;
        // The title combines the name and squad number, for example "Player Edit: Name (7)".
        PlayerEditScreen.Title = "Player Edit: " + Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[PlayerSelectIndex].mName 
          + " (" +  Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[PlayerSelectIndex].mSquadNo.ToString() + ")";
        ChangeToScreen(PlayerEditScreen);
        CurrentScreen.UpdatePERenderInfo();

      }
    }

    /// <summary>
    /// Toggles the highlighted team in or out of the competition. Entry 0 (the user's team) is
    /// never removed, and teams are only added while the count is below NumTeams.
    /// </summary>
    private void CupProceedToOptionsIfFull()
    {
      if (CurrentScreen.IsAlreadySelected(Game.GameMan.TeamDefinitions[Game.MenuMan.CompTeamSelectIndex]))
      {
        if (Game.MenuMan.TeamsInComp[0] != Game.GameMan.TeamDefinitions[Game.MenuMan.CompTeamSelectIndex])
          Game.MenuMan.TeamsInComp.Remove(Game.GameMan.TeamDefinitions[Game.MenuMan.CompTeamSelectIndex]);
      }
      else
      {
        if (Game.MenuMan.TeamsInComp.Count < Game.MenuMan.CurrLeagueCompInfo.NumTeams)
        {
          Game.MenuMan.TeamsInComp.Add(Game.GameMan.TeamDefinitions[Game.MenuMan.CompTeamSelectIndex]);
        }

      }
    }

    /// <summary>
    /// Starts a new league with only the highlighted team, which becomes TeamsInComp[0], the user's
    /// side that the later league code looks for.
    /// </summary>
    private void LeagueProceedToOptions()
    {
      TeamsInComp.Clear();
      ClearPlayoffTeams();
      TeamsInComp.Add(Game.GameMan.TeamDefinitions[CompTeamSelectIndex]);
      ChangeToScreen(LeagueOptionsScreen);
    }

    private void ProceedToEdit()
    {
      // Divisions at or after the official ones hold user-made teams, and only those may be
      // edited. An empty custom division shows a dialog instead.
      if (Game.MenuMan.CompTeamCurrentDivisionSelectIndex >= Game.MenuMan.NumOfficialDivisions())
      {
        int NumTeamsInDiv = Game.MenuMan.CountTeamsInDiv(Game.MenuMan.CompTeamCurrentDivisionSelectIndex);
        if (NumTeamsInDiv == 0)
        {
          PopInfoDialog("You need to add a team first");
          return;
        }
        Game.GameMan.HomeTeam.TeamDefinition = Game.GameMan.TeamDefinitions[CompTeamSelectIndex];
        Game.PitchRend.InitializeStandDefinitions();
        // Copies the team definition into PreEditDef before the edit menu opens, so a copy of the
        // state before editing exists.
        Game.GameMan.HomeTeam.TeamDefinition.CopyTo(PreEditDef);
        ChangeToScreen(EditMenu);
      }
      else
      {
        PopInfoDialog("Sorry, you cannot edit default teams");
      }
    }

    private void LeagueProceedToOpponentSelect()
    {
      SetDefaultGameType();
      ChangeToScreen(LeagueAITeamSelect);
      
    }

    /// <summary>
    /// Writes the current league to "LeagueProgress{Index}.dat" in the game's storage container,
    /// for example "LeagueProgress2.dat" for slot 2.
    /// </summary>
    public void SaveLeagueProgress(int Index)
    {
      // The arrays are rebuilt at TeamsInComp's size. Each team's standing is taken from
      // LeagueStandings at the same index, so LeagueStandings needs at least that many entries.
      CurrLeagueCompInfo.LeagueTeamInfo = new CompTeamInfo[TeamsInComp.Count];
      CurrLeagueCompInfo.LeagueStandings = new LeagueResultsInfo[TeamsInComp.Count];
      for (int x = 0; x < TeamsInComp.Count; x++)
      {
        CurrLeagueCompInfo.LeagueTeamInfo[x] = new CompTeamInfo();
        CurrLeagueCompInfo.LeagueTeamInfo[x].LeagueName = TeamsInComp[x].LeagueName;
        CurrLeagueCompInfo.LeagueTeamInfo[x].TeamName = TeamsInComp[x].TeamName;
        CurrLeagueCompInfo.LeagueStandings[x] = LeagueStandings[x];

      }

      string s = "LeagueProgress" + Index.ToString() + ".dat";

      StorageContainer c = null;
      System.IO.Stream file = null;
      try
      {
        // With no save device, or one that is not connected, an error dialog is shown and nothing
        // is written.
        if (Game.SaveDevice == null || !Game.SaveDevice.IsConnected)
        {
          Game.MenuMan.PopInfoDialog("Save Device Error");
          return;
        }

        c = Game.SaveDevice.OpenContainer(Game.MenuMan.GetContainerName());
        string Filename = System.IO.Path.Combine(c.Path, s);
        // An exception from Create or Serialize skips the Close and Dispose calls; the catch
        // makes them before it shows the error dialog.
        file = System.IO.File.Create(Filename);

        // TeamDef and LeagueResultsInfo are passed as extra known types so the serializer can
        // handle the objects LeagueCompInfo holds.
        XmlSerializer LeagueSave = new XmlSerializer(typeof(LeagueCompInfo), new Type[] { typeof(TeamDef), typeof(LeagueResultsInfo) });
        LeagueSave.Serialize(file, CurrLeagueCompInfo);

        file.Close();
        c.Dispose();
      }
      catch (System.Exception)
      {
        if (file != null)
          file.Close();
        if (c != null)
          c.Dispose();
        Game.MenuMan.PopInfoDialog("Save Device Error");
      }
     }
  }
}
