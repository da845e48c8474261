/*
 * Holds the menu state for the game and the handlers that menu items call: the screen fields,
 * textures and fonts, the pop-up dialog state, and the functions that start single-player,
 * system-link and Live play, join sessions, change the quarter length and open the kit color
 * picker. Handlers that hit a problem fill mDialogText, mark mDialogActive and hand a follow-up
 * function through PostDialogUpdateFunction instead of changing screen. Network setup runs in a
 * fixed order: sign-in checks first, then a connection call retried until it returns true, then
 * ChangeToScreen and the team-select limits. Joining a listed session is asynchronous: BeginJoin
 * ends in a callback that moves to LobbyMenu on success or back to ServerSelectMenu on failure.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Audio;


namespace Lacrosse
{
	public partial class MenuManager
	{
		public const float GameStartCountLength = 5000;
		public float GameStartCountUpCounter = 0;

		public bool HideNextFrame = false;

		public SpriteBatch FontSpriteBatch;

		public RenderTarget2D MenuRenderTarget2;

		public DepthStencilBuffer MenuZBuffer;

		public Texture2D ScrollBar;

		public Texture2D ControllerLayout;

		public Texture2D ControllerLayoutDef;

		public Texture2D ControllerScreenTex;

		public Texture2D LegalTex;

		public Texture2D RantTex;

		public Texture2D LoseTex;

		public Texture2D WinTex;

		public Texture2D Megaphone;

		public Texture2D GamerPic;

		public Texture2D LockedTex;

		public Texture2D ButtonTex;

		public float CreditScreenScrollPos;

		public bool ShowBuyDialogIfPadValid;

		public bool LoadingStarted = false;

		public bool PotentialUnsavedChanges = false;

		public Cue MenuSoundCue;

		public Texture2D mFilledStarTex;

		public Texture2D mEmptyStarTex;

		public Texture2D mLeftArrow;

		public Texture2D mRightArrow;

		public Texture2D mBumperRightTex;

		public Texture2D mBumperLeftTex;

		public Texture2D mTriggersTex;

		public Texture2D mLeftTriggerTex;

		public Texture2D mRightTriggerTex;

		public Texture2D mFooterTex;

		public Texture2D mAButtonTex;

		public Texture2D mBButtonTex;

		public Texture2D mXButtonTex;

		public Texture2D mUpAndDownTex;

		public Texture2D mYButtonTex;

		public Texture2D mStartButtonTex;

		public Texture2D mPadTex;

		public Texture2D mColPicker;

		public Texture2D mWhite;

		public Texture2D mHighL;

		public Texture2D mTrans;

		public Texture2D mBallMarker;

		public float mMusicInfoTimer;

		public Lacrosse.Strip EditStrip;

		public Player FEHomeBody;

		public Player FEAwayBody;

		public int CurrentStandBeingEdited;

		public int CurrentSaveSlot;

		public SpriteFont BigDirtyEgo;

		public SpriteFont MenuText;

		public SpriteFont DirtyEgo;

		public MenuScreen MainMenu;

		public MenuScreen PostGamePlayerStats;

		public MenuScreen PostGameStats;

		public MenuScreen PostGameTeamStats;

		public MenuScreen CareerStats;

		public MenuScreen UpgradeScreen;

		public MenuScreen SPMenu;

		public MenuScreen MPMenu;

		public MenuScreen MPMenu2;

		public MenuScreen MPMenu3;

		public MenuScreen LobbyMenu;

		public MenuScreen LeagueOptionsScreen;

		public MenuScreen ServerSelectMenu;

		public MenuScreen JoiningServerScreen;

		public MenuScreen TeamSelect;

		public MenuScreen LeagueTeamSelect;

		public MenuScreen EditTeamSelect;

		public MenuScreen RosterScreen;

		public MenuScreen PreGameEquipDisplayScreen;

		public MenuScreen LeagueInfoScreen;

		public MenuScreen ScheduleScreen;

		public MenuScreen LeagueChoiceScreen;

		public MenuScreen TrainingChoiceScreen;

		public MenuScreen LeagueAITeamSelect;

		public MenuScreen DummyBuyScreen;

		public MenuScreen DummyBuyScreen2;

		public MenuScreen DummySignInScreen;

		public MenuScreen DummySignInScreenInviteFailed;

		public MenuScreen SaveChangesAndExitScreen;

		public MenuScreen SaveOptionScreen;

		public MenuScreen LeagueLostScreen;

		public MenuScreen LeagueWonScreen;

		public MenuScreen LeagueResultsScreen;

		public MenuScreen LeagueTableScreen;

		public MenuScreen OptionsMenu;

		public MenuScreen CreditMenu;

		public MenuScreen ControllerScreen;

		public MenuScreen InGameControllerScreen;

		public MenuScreen EditMenu;

		public MenuScreen ShirtEditMenu;

		public MenuScreen PlayerSelectScreen;

		public MenuScreen PlayerEditScreen;

		public MenuScreen AddNewTeamToLeague;

		public MenuScreen CreateNewDivision;

		public MenuScreen DeleteTeam;

		public MenuScreen ClearStats;

		public int StatIndexToClear;

		public MenuScreen DeleteLeague;

		public MenuScreen ChangePlayerName;

		public MenuScreen BailToWebSite;

		public MenuScreen InGameMenu;

		public MenuScreen SubstitutesMenu;

		public MenuScreen DebugMenu;

		public MenuScreen RantScreen;

		public MenuScreen QuitOnlineConfirmScreen;

		/// <summary>
		/// Set to null by every dialog opened in this part, so closing the dialog does not move to
		/// another screen.
		/// </summary>
		public MenuScreen ScreenToProgressTo;

		/// <summary>
		/// Follow-up the dialog code can run, such as ShowBuyDialog, ShowSmallSignInDialog or
		/// ShowBuyDialog2; it is left as it was when a dialog does not assign it.
		/// </summary>
		public UpdateMenuFunc PostDialogUpdateFunction;

		public MenuScreen CurrentScreen;

		public MenuScreen LastScreenForRender;

		public bool HomeController;

		/// <summary>
		/// The pad whose sign-in, guest status and purchase rights the start and market handlers
		/// check.
		/// </summary>
		public PlayerIndex mLastMenuController;

		/// <summary>
		/// IsSystemLink must be set before entering MPMenu3, because StartClientFunc reads it to
		/// skip the Live checks and to pick the screen ServerSelectMenu returns to.
		/// </summary>
		private void StartSystemLinkFunc()
		{
			ClearPadPositions();
			Game.GameMan.GameNet.IsSystemLink = true;
			Game.MenuMan.TeamsInComp.Clear();
			ChangeToScreen(MPMenu3);
		}

		/// <summary>
		/// Fills the three buy-needed lines and sets ShowBuyDialog as the follow-up; StartLiveFunc
		/// and MPMenuFunc call it in trial mode.
		/// </summary>
		public void ShowBuyNeeded()
		{
			mDialogActive = Lacrosse.MenuManager.Dialog.eActive;
			mHideDialog = false;
			mDialogText.Clear();
			mDialogContinueString = " Visit Marketplace";
			mDialogText.Add(BuyNeeded);
			mDialogText.Add(BuyNeeded1);
			mDialogText.Add(BuyNeeded2);
			ScreenToProgressTo = null;
			PostDialogUpdateFunction = ShowBuyDialog;
		}

		private void StartLiveFunc()
		{
			// The trial check comes first, so a trial game changes no pad or network state.
			if (Guide.IsTrialMode)
			{
				ShowBuyNeeded();
				return;
			}
			ClearPadPositions();
			Game.GameMan.GameNet.IsSystemLink = false;
			Game.MenuMan.TeamsInComp.Clear();
			ChangeToScreen(MPMenu2);
		}

		private void StartNetworkGame()
		{
		}

		/// <summary>
		/// Completion of an invited join: an existing NetSession is kept and only a null one is
		/// filled from EndJoinInvited.
		/// </summary>
		public void JoinInvitedCallback(IAsyncResult ar)
		{
			try
			{
				Game.MenuMan.ClearPadPositions();
				if (Game.GameMan.GameNet.NetSession == null)
				{
					Game.GameMan.GameNet.NetSession = NetworkSession.EndJoinInvited(ar);
				}
				Game.GameMan.GameNet.SetCallbacks();
				Game.GameMan.InitControllers();
				ChangeToScreen(LobbyMenu);
				Game.GameMan.NetworkGame = true;
			}
			catch (Exception ex)
			{
				Game.MenuMan.PopInfoDialog("Error joining game");
				Console.WriteLine(ex);
				Game.GameMan.GameNet.InitializeClientConnection();
				PopInfoDialog("Error joining session");
				ChangeToScreen(ServerSelectMenu);
			}
		}

		/// <summary>
		/// Completion of the BeginJoin started in JoinThisServer; the simulated latency and packet
		/// loss are copied onto the new session before the callbacks are set.
		/// </summary>
		private void JoinSessionRequestCallback(IAsyncResult ar)
		{
			try
			{
				Game.MenuMan.ClearPadPositions();
				Game.GameMan.GameNet.NetSession = NetworkSession.EndJoin(ar);
				Game.GameMan.GameNet.NetSession.SimulatedLatency = Game.GameMan.GameNet.SimulatedLatency;
				Game.GameMan.GameNet.NetSession.SimulatedPacketLoss = Game.GameMan.GameNet.SimulatedPacketLoss;
				Game.GameMan.GameNet.SetCallbacks();
				ChangeToScreen(LobbyMenu);
				Game.GameMan.InitControllers();
			}
			catch (Exception ex)
			{
				Console.WriteLine("JSRC " + ex);
				Game.GameMan.GameNet.InitializeClientConnection();
				PopInfoDialog("Error joining session");
				ChangeToScreen(ServerSelectMenu);
			}
		}

		/// <summary>
		/// Runs only when there is no live session, so a second press while a join is in flight or
		/// done does nothing.
		/// </summary>
		public void JoinThisServer()
		{
			if (Game.GameMan.GameNet.NetSession == null || Game.GameMan.GameNet.NetSession.IsDisposed)
			{
				// If no item is selected, selectedIndex ends up equal to the item count, and the bound check
				// below decides whether anything is joined.
				int selectedIndex = 0;
				foreach (MenuItem item in Game.MenuMan.CurrentScreen.Items)
				{
					if (item.IsSelected)
					{
						break;
					}
					selectedIndex++;
				}
				// The selected item's position is used as the session index, so the screen's items
				// must be in the same order as AvailableSessions; with three sessions and the
				// second item selected, session 1 is joined.
				if (!Game.GameMan.GameNet.AvailableSessions.IsDisposed && selectedIndex < Game.GameMan.GameNet.AvailableSessions.Count)
				{
					AvailableNetworkSession netSess = Game.GameMan.GameNet.AvailableSessions[selectedIndex];
					ChangeToScreen(Game.MenuMan.JoiningServerScreen);
					try
					{
						NetworkSession.BeginJoin(netSess, JoinSessionRequestCallback, null);
						// The list is disposed once the join has begun, and the IsDisposed check
						// above then blocks indexing it again; if BeginJoin throws, the list is
						// left as it was.
						Game.GameMan.GameNet.AvailableSessions.Dispose();
					}
					catch (Exception)
					{
						Game.GameMan.GameNet.InitializeClientConnection();
						PopInfoDialog("Error joining session");
						ChangeToScreen(ServerSelectMenu);
					}
				}
			}
		}

		/// <summary>
		/// Left steps down 300, 150, 90, 60 and right steps up 10, 60, 90, 150, 300; at 150 a left
		/// press gives 90 and a right press gives 300.
		/// </summary>
		private void ChangeQuarterLength()
		{
			if (LeftDeBounce())
			{
				switch (Game.GameSettings.QuarterLength)
				{
				case 90:
					Game.GameSettings.QuarterLength = 60;
					break;
				// 10 and 60 stay as they are on a left press, and any unlisted value falls to 90
				// with 150; the setting is saved either way.
				case 10:
				case 60:
					break;
				case 150:
                default:
					Game.GameSettings.QuarterLength = 90;
					break;
                case 300:
					Game.GameSettings.QuarterLength = 150;
					break;
				}
				Game.GameSettings.Save();
			}
			else if (RightDeBounce())
			{
				switch (Game.GameSettings.QuarterLength)
				{
                case 10:
					Game.GameSettings.QuarterLength = 60;
					break;
				case 60:
					Game.GameSettings.QuarterLength = 90;
					break;
                case 90:
                    Game.GameSettings.QuarterLength = 150;
					break;
				case 150:
					Game.GameSettings.QuarterLength = 300;
					break;
                case 300:
					// At 300 a right press returns at once, so nothing is saved and the quarter
					// length below is not copied.
					return;
				default:
					Game.GameSettings.QuarterLength = 90;
					break;
				}
				Game.GameSettings.Save();
			}
			// This copy also runs when neither direction was pressed; in a network game only the
			// server copies it and sends the setup, so a client's mQuarterLength comes from the
			// server.
			if (!Game.GameMan.NetworkGame)
			{
				Game.GameMan.mQuarterLength = Game.GameSettings.QuarterLength;
			}
			else if (Game.GameMan.GameNet.IAmServer)
			{
				Game.GameMan.mQuarterLength = Game.GameSettings.QuarterLength;
				Game.GameMan.GameNet.SendGameSetup();
			}
		}

		/// <summary>
		/// True when at least one gamer is signed in; for system link that is enough, otherwise
		/// every signed-in gamer must be on Live and allowed online sessions, so one offline
		/// profile makes it false.
		/// </summary>
		public bool ValidProfileSignedIn(bool SystemLink)
		{
			if (Gamer.SignedInGamers.Count == 0)
			{
				return false;
			}
			if (!SystemLink)
			{
				for (int i = 0; i < Gamer.SignedInGamers.Count; i++)
				{
					SignedInGamer signedInGamer = Gamer.SignedInGamers[i];
					if (!signedInGamer.IsSignedInToLive)
					{
						return false;
					}
					if (!signedInGamer.Privileges.AllowOnlineSessions)
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// True only when the gamer signed in on this pad is a guest; a pad with no gamer gives
		/// false.
		/// </summary>
		public bool ThisPadIsGuest(PlayerIndex padindex)
		{
			if (Gamer.SignedInGamers.Count == 0)
			{
				return false;
			}
			for (int i = 0; i < Gamer.SignedInGamers.Count; i++)
			{
				SignedInGamer signedInGamer = Gamer.SignedInGamers[i];
				if (signedInGamer.PlayerIndex == padindex && signedInGamer.IsGuest)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// For system link any signed-in gamer on any pad is enough; for Live the first gamer on
		/// this pad decides, and a pad with no gamer gives false.
		/// </summary>
		public bool ThisPadValidProfileSignedIn(bool SystemLink, PlayerIndex padindex)
		{
			if (Gamer.SignedInGamers.Count == 0)
			{
				return false;
			}
			if (!SystemLink)
			{
				for (int i = 0; i < Gamer.SignedInGamers.Count; i++)
				{
					SignedInGamer signedInGamer = Gamer.SignedInGamers[i];
					if (signedInGamer.PlayerIndex != padindex)
					{
						continue;
					}
					if (!signedInGamer.IsSignedInToLive)
					{
						return false;
					}
					if (!signedInGamer.Privileges.AllowOnlineSessions)
					{
						return false;
					}
					return true;
				}
				return false;
			}
			return true;
		}

		public bool ThisPadSignedIn(PlayerIndex pindex)
		{
			for (int i = 0; i < Gamer.SignedInGamers.Count; i++)
			{
				if (Gamer.SignedInGamers[i].PlayerIndex == pindex)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The three checks run in order: guest, then signed in, then a valid profile for the
		/// current link type; each failure opens its dialog and returns before any network state is
		/// touched.
		/// </summary>
		private void StartClientFunc()
		{
			// Nothing happens while the system guide is open.
			if (Guide.IsVisible)
			{
				return;
			}
			if (ThisPadIsGuest(Game.MenuMan.mLastMenuController))
			{
				mDialogActive = Lacrosse.MenuManager.Dialog.eActive;
				mHideDialog = false;
				mDialogContinueString = " Continue";
				mDialogText.Clear();
				mDialogText.Add(GuestCantStart);
				mDialogText.Add(GuestCantStart1);
				mDialogText.Add(GuestCantStart2);
				ScreenToProgressTo = null;
				return;
			}
			if (!ThisPadSignedIn(mLastMenuController))
			{
				mDialogActive = Lacrosse.MenuManager.Dialog.eActive;
				mHideDialog = false;
				mDialogContinueString = " Sign In Dialog";
				mDialogText.Clear();
				mDialogText.Add(SignedInFail3);
				mDialogText.Add(SignedInFail4);
				mDialogText.Add(SignedInFail5);
				ScreenToProgressTo = null;
				PostDialogUpdateFunction = ShowSmallSignInDialog;
				return;
			}
			if (!ThisPadValidProfileSignedIn(Game.GameMan.GameNet.IsSystemLink, Game.MenuMan.mLastMenuController))
			{
				mDialogActive = Lacrosse.MenuManager.Dialog.eActive;
				mHideDialog = false;
				mDialogContinueString = " Sign In Dialog";
				mDialogText.Clear();
				mDialogText.Add(ThisPadSignedInFail);
				mDialogText.Add(ThisPadSignedInFail1);
				mDialogText.Add(ThisPadSignedInFail2);
				ScreenToProgressTo = null;
				PostDialogUpdateFunction = ShowSmallSignInDialog;
				return;
			}
			// Blocks the calling thread, sleeping 1 ms per try, until the client connection
			// reports success.
			while (!Game.GameMan.GameNet.InitializeClientConnection())
			{
				Thread.Sleep(1);
			}
			// The server list returns to the menu it was reached from: MPMenu2 for Live, MPMenu3
			// for system link.
			if (!Game.GameMan.GameNet.IsSystemLink)
			{
				ServerSelectMenu.mScreenToReturnTo = MPMenu2;
			}
			else
			{
				ServerSelectMenu.mScreenToReturnTo = MPMenu3;
			}
			ChangeToScreen(ServerSelectMenu);
			// Both teams can be chosen and changed, with up to four controllers per side.
			TeamSelectAllowHomeTeamChoice = true;
			TeamSelectAllowAwayTeamChoice = true;
			TeamSelectForceAChoice = false;
			TeamSelectAllowTeamChange = true;
			Game.GameMan.NetworkGame = true;
			TeamSelectMaxAwayTeamControllers = 4;
			TeamSelectMaxHomeTeamControllers = 4;
		}

		/// <summary>
		/// The private flag is set before StartServerFunc, so it is already in place when the
		/// server connection is set up.
		/// </summary>
		private void StartPrivateServerFunc()
		{
			Game.GameMan.GameNet.IsPrivateServer = true;
			StartServerFunc();
		}

		private void StartPublicServerFunc()
		{
			Game.GameMan.GameNet.IsPrivateServer = false;
			StartServerFunc();
		}

		private void SetDefaultGameType()
		{
			Game.GameMan.IndoorGame = true;
			Game.GameMan.ProGame = false;
		}

		/// <summary>
		/// Runs the same guest, sign-in and profile checks as StartClientFunc, and also clears the
		/// follow-up in the guest case.
		/// </summary>
		private void StartServerFunc()
		{
			if (Guide.IsVisible)
			{
				return;
			}
			if (ThisPadIsGuest(Game.MenuMan.mLastMenuController))
			{
				mDialogActive = Lacrosse.MenuManager.Dialog.eActive;
				mHideDialog = false;
				mDialogContinueString = " Continue";
				mDialogText.Clear();
				mDialogText.Add(GuestCantStart);
				mDialogText.Add(GuestCantStart1);
				mDialogText.Add(GuestCantStart2);
				ScreenToProgressTo = null;
				PostDialogUpdateFunction = null;
				return;
			}
			if (!ThisPadSignedIn(mLastMenuController))
			{
				mDialogActive = Lacrosse.MenuManager.Dialog.eActive;
				mHideDialog = false;
				mDialogContinueString = " Sign In Dialog";
				mDialogText.Clear();
				mDialogText.Add(SignedInFail3);
				mDialogText.Add(SignedInFail4);
				mDialogText.Add(SignedInFail5);
				ScreenToProgressTo = null;
				PostDialogUpdateFunction = ShowSmallSignInDialog;
				return;
			}
			if (!ThisPadValidProfileSignedIn(Game.GameMan.GameNet.IsSystemLink, Game.MenuMan.mLastMenuController))
			{
				mDialogActive = Lacrosse.MenuManager.Dialog.eActive;
				mHideDialog = false;
				mDialogContinueString = " Sign In Dialog";
				mDialogText.Clear();
				mDialogText.Add(ThisPadSignedInFail);
				mDialogText.Add(ThisPadSignedInFail1);
				mDialogText.Add(ThisPadSignedInFail2);
				ScreenToProgressTo = null;
				PostDialogUpdateFunction = ShowSmallSignInDialog;
				return;
			}
			// The current home and away team definitions are copied into the network fields before
			// the server connection is set up.
			Game.GameMan.GameNet.NetHomeTeamDef = Game.GameMan.HomeTeam.TeamDefinition;
			Game.GameMan.GameNet.NetAwayTeamDef = Game.GameMan.AwayTeam.TeamDefinition;
			// Blocks the calling thread, sleeping 1 ms per try, until the server connection
			// reports success.
			while (!Game.GameMan.GameNet.InitializeServerConnection())
			{
				Thread.Sleep(1);
			}
			// A hosted game starts as an indoor, non-pro friendly, and the host goes straight to
			// the lobby.
			SetDefaultGameType();
			ChangeToScreen(LobbyMenu);
			Game.GameMan.GameType = GameManager.eGameTypes.Friendly;
			TeamSelectAllowHomeTeamChoice = true;
			TeamSelectAllowAwayTeamChoice = true;
			TeamSelectForceAChoice = false;
			TeamSelectAllowTeamChange = true;
			Game.GameMan.NetworkGame = true;
			TeamSelectMaxAwayTeamControllers = 4;
			TeamSelectMaxHomeTeamControllers = 4;
		}

		private void OptionsMenuFunc()
		{
			// Records the current screen so the options menu returns where it was opened from.
			OptionsMenu.mScreenToReturnTo = Game.MenuMan.CurrentScreen;
			ChangeToScreen(OptionsMenu);
		}

		private void SPMenuFunc()
		{
			// Sets presence to at-menu for every signed-in gamer and clears NetworkGame before the
			// single-player menu.
			foreach (SignedInGamer signedInGamer in Gamer.SignedInGamers)
			{
				signedInGamer.Presence.PresenceMode = GamerPresenceMode.AtMenu;
			}
			Game.GameMan.NetworkGame = false;
			ChangeToScreen(SPMenu);
		}

		private void MPMenuFunc()
		{
			// Trial mode shows the buy dialog instead; otherwise every signed-in gamer is shown as
			// looking for games.
			if (Guide.IsTrialMode)
			{
				ShowBuyNeeded();
				return;
			}
			foreach (SignedInGamer signedInGamer in Gamer.SignedInGamers)
			{
				signedInGamer.Presence.PresenceMode = GamerPresenceMode.LookingForGames;
			}
			ChangeToScreen(MPMenu);
		}

		/// <summary>
		/// Opens a one-pane, online-only sign-in and sets ShowBuyDialogIfPadValid so the buy dialog
		/// can follow once a valid pad is signed in.
		/// </summary>
		public void ShowBuyDialog2()
		{
			Guide.ShowSignIn(1, true);
			Game.MenuMan.ShowBuyDialogIfPadValid = true;
		}

		/// <summary>
		/// Opens the Marketplace for the last menu pad if it can buy content. Otherwise it picks a
		/// dialog: noGamerOnPad stays true when that pad has no signed-in gamer, and is false when it is
		/// signed in but not allowed to buy.
		/// </summary>
		public void ShowMarket()
		{
			bool noGamerOnPad = true;
			if (Gamer.SignedInGamers.Count > 0)
			{
				foreach (SignedInGamer signedInGamer in Gamer.SignedInGamers)
				{
					if (signedInGamer.PlayerIndex != Game.MenuMan.mLastMenuController)
					{
						continue;
					}
					if (signedInGamer.Privileges.AllowPurchaseContent)
					{
						Guide.ShowMarketplace(signedInGamer.PlayerIndex);
						return;
					}
					noGamerOnPad = false;
				}
				// The first gamer in SignedInGamers order who can buy, on any pad; if there is
				// none, an online-only sign-in opens with no dialog.
				int buyerPad = -1;
				foreach (SignedInGamer gamer in Gamer.SignedInGamers)
				{
					if (gamer.Privileges.AllowPurchaseContent)
					{
						buyerPad = (int)gamer.PlayerIndex;
						break;
					}
				}
				if (buyerPad == -1)
				{
					Guide.ShowSignIn(1, true);
					return;
				}
				mDialogActive = Lacrosse.MenuManager.Dialog.eActive;
				mHideDialog = false;
				mDialogText.Clear();
				mDialogContinueString = " Show Sign In Dialog ";
				// The dialog text depends on whether the last menu pad had no gamer or a gamer
				// without purchase rights, and ShowBuyDialog2 is the follow-up.
				if (noGamerOnPad)
				{
					mDialogText.Add(NotThisPad);
				}
				else
				{
					mDialogText.Add(NotThisPad2);
					mDialogText.Add(NotThisPad3);
				}
				ScreenToProgressTo = null;
				PostDialogUpdateFunction = ShowBuyDialog2;
			}
			else
			{
				// With no gamer signed in at all, a one-pane sign-in opens that is not limited to
				// online profiles.
				Guide.ShowSignIn(1, false);
			}
		}

		private void CreditFunc()
		{
			// The credit scroll restarts at 0 each time the credits are opened.
			Game.MenuMan.CreditScreenScrollPos = 0f;
			OptionsMenu.mScreenToReturnTo = Game.MenuMan.CurrentScreen;
			ChangeToScreen(CreditMenu);
		}

		public bool mUpdateCheckCompleted;

		public bool mUpdateCheckStarted;

		private bool mIntroStartedPlaying;

		public Texture2D TestHeadShot;

		public ColorBeingEdited mEditCol = ColorBeingEdited.eHeadCol;

		public bool UpgradeOfferOnMainMenu;

		public bool mColorPickerActive;

		public ColorBeingEdited mLastCopiedColour = ColorBeingEdited.eHeadCol;

		public float PointerXFrac;

		public float FinePointerXFrac;

		public float FinePointerYFrac;

		/// <summary>
		/// Converts the color to hue, saturation and value: FinePointerYFrac gets 1 minus value,
		/// FinePointerXFrac gets saturation, PointerXFrac gets hue divided by 6.
		/// </summary>
		public void SetSlidersFromColor(Color SrcCol)
		{
			float minChannel;
			float maxChannel;
			float chroma;
			Vector3 rgb = SrcCol.ToVector3();
			minChannel = Math.Min(rgb.X, Math.Min(rgb.Y, rgb.Z));
			maxChannel = Math.Max(rgb.X, Math.Max(rgb.Y, rgb.Z));
			Game.MenuMan.FinePointerYFrac = 1.0f - maxChannel;
			// For black the max is 0, so saturation is set to 0 and the method returns, leaving
			// PointerXFrac at its old value.
			if (maxChannel != 0f)
			{
				Game.MenuMan.FinePointerXFrac = (maxChannel - minChannel) / maxChannel;
			}
			else
			{
				Game.MenuMan.FinePointerXFrac = 0f;
				Game.MenuMan.FinePointerXFrac = 0f;
				return;
			}
			chroma = maxChannel - minChannel;
			// For a gray the chroma is 0, so hue is set to 0; mid-gray (0.5, 0.5, 0.5) gives
			// FinePointerYFrac 0.5 and FinePointerXFrac 0.
			if (chroma == 0f)
			{
				Game.MenuMan.PointerXFrac = 0f;
				return;
			}
			// Red is tested first, so ties go to red; pure red (1, 0, 0) gives hue 0, pure green
			// (0, 1, 0) gives 2/6 ≈ 0.333, and magenta (1, 0, 1) gives -1/6, which is not wrapped
			// into 0 to 1.
			if (rgb.X == maxChannel)
			{
				Game.MenuMan.PointerXFrac = (rgb.Y - rgb.Z) / chroma;
			}
			else if (rgb.Y == maxChannel)
			{
				Game.MenuMan.PointerXFrac = 2f + (rgb.Z - rgb.X) / chroma;
			}
			else
			{
				Game.MenuMan.PointerXFrac = 4f + (rgb.X - rgb.Y) / chroma;
			}
			Game.MenuMan.PointerXFrac /= 6f;
		}

		/// <summary>
		/// Steps to the next shirt style and wraps from the count marker back to eShirtPlain.
		/// </summary>
		private void SwitchShirtStyleFunc()
		{
			EditStrip.ShirtStyle++;
			if (EditStrip.ShirtStyle == TeamDef.eHelmetStyle.eNumShirtStyles)
			{
				EditStrip.ShirtStyle = TeamDef.eHelmetStyle.eShirtPlain;
			}
		}

		/// <summary>
		/// Steps to the next short style and wraps from the count marker back to eShortPlain.
		/// </summary>
		private void SwitchShortStyleFunc()
		{
			EditStrip.ShortStyle++;
			if (EditStrip.ShortStyle == TeamDef.eShortStyle.eNumShortStyles)
			{
				EditStrip.ShortStyle = TeamDef.eShortStyle.eShortPlain;
			}
		}

		/// <summary>
		/// Each Edit...Func below follows the same pattern: mEditCol records which strip color is
		/// being edited, the sliders are loaded from that color's current value, and the picker is
		/// switched on.
		/// </summary>
		private void EditShirtColorFunc()
		{
			Game.MenuMan.mEditCol = ColorBeingEdited.eBaseShirt;
			SetSlidersFromColor(EditStrip.BaseShirtColor);
			Game.MenuMan.mColorPickerActive = true;
		}

		private void EditAltShirtColorFunc()
		{
			Game.MenuMan.mEditCol = ColorBeingEdited.eSecondShirt;
			SetSlidersFromColor(EditStrip.ShirtColor);
			Game.MenuMan.mColorPickerActive = true;
		}

		private void EditShortsColorFunc()
		{
			Game.MenuMan.mEditCol = ColorBeingEdited.eBaseShort;
			SetSlidersFromColor(EditStrip.BaseShortColor);
			Game.MenuMan.mColorPickerActive = true;
		}

		private void EditAltHelmetColorFunc()
		{
			Game.MenuMan.mEditCol = ColorBeingEdited.eSecondHelmetCol;
			SetSlidersFromColor(EditStrip.HelmetSecondColor);
			Game.MenuMan.mColorPickerActive = true;
		}

		private void EditHelmetColorFunc()
		{
			Game.MenuMan.mEditCol = ColorBeingEdited.eHelmetCol;
			SetSlidersFromColor(EditStrip.HelmetColor);
			Game.MenuMan.mColorPickerActive = true;
		}

		private void EditShaftColorFunc()
		{
			Game.MenuMan.mEditCol = ColorBeingEdited.eShaftCol;
			SetSlidersFromColor(EditStrip.ShaftColor);
			Game.MenuMan.mColorPickerActive = true;
		}

		private void EditHeadColorFunc()
		{
			Game.MenuMan.mEditCol = ColorBeingEdited.eHeadCol;
			SetSlidersFromColor(EditStrip.HeadColor);
			Game.MenuMan.mColorPickerActive = true;
		}

		private void EditAltShortsFunc()
		{
			Game.MenuMan.mEditCol = ColorBeingEdited.eSecondShort;
			SetSlidersFromColor(EditStrip.SecondShortColor);
			Game.MenuMan.mColorPickerActive = true;
		}

		private void EditNumberFunc()
		{
			Game.MenuMan.mEditCol = ColorBeingEdited.eNumberCol;
			SetSlidersFromColor(EditStrip.NumberColor);
			Game.MenuMan.mColorPickerActive = true;
		}

		public Dialog mDialogActive;

		public bool mHideDialog;

		/// <summary>
		/// Lines in this message are separated by &lt;Nl&gt; markers.
		/// </summary>
		public string InfoMessage = "Oooh a Message<Nl>Yeah<Nl>Lets<Nl>Have<Nl>A<Nl>Load";

		public float InfoMessageXPos;

		public float ScrollPos;

		public float mScreenTimer;

		public int TransitionTimer;

		private string BuyNeeded = "";

		private string BuyNeeded1 = "";

		private string BuyNeeded2 = "";

		public string ThisPadSignedInFail = "";

		public string ThisPadSignedInFail1 = "";

		public string ThisPadSignedInFail2 = "";

		public string GuestCantStart = "";

		public string GuestCantStart1 = "";

		public string GuestCantStart2 = "";

		public string SignedInFail3 = "";

		public string SignedInFail4 = "";

		public string SignedInFail5 = "";

		private string NotThisPad = "";

		private string NotThisPad2 = "";

		private string NotThisPad3 = "";

		public int TeamLineIndex;

		public int PlayerSelectIndex;

		public int CompTeamSelectIndex;

		public int CompTeamCurrentDivisionSelectIndex;

		private MenuScreen LastScreen;

		public Formation PreSubForm;

		private StripBeingEdited EditedStrip;

		public string mDialogContinueString = "";

		public List<string> mDialogText = new List<string>();

		private bool DoTransitions;

		/// <summary>
		/// The TeamSelect limits and flags are set together by StartClientFunc and StartServerFunc.
		/// </summary>
		public int TeamSelectMaxAwayTeamControllers;

		public int TeamSelectMaxHomeTeamControllers;

		public bool TeamSelectAllowAwayTeamChoice;

		public bool TeamSelectAllowHomeTeamChoice;

		public bool TeamSelectForceAChoice;

		public bool TeamSelectAllowTeamChange;

		/// <summary>
		/// Cleared when system-link or Live play is started from the multiplayer menu.
		/// </summary>
		public List<TeamDef> TeamsInComp = new List<TeamDef>();
	}
}
