/*
 * Turns gameplay, menu, video ad, store and share callbacks into named analytics events sent
 * through PluginManager.LogEvent. Init subscribes handlers to static and singleton events, and
 * when a GameManager instance appears HandleGameManagerInstanceInit attaches the per-game
 * handlers. The game-flow handlers first rebuild levelData from the current level settings and
 * then log it as the event parameters. Per-level state lives in currentLevelData: it is created on
 * level load, counts restarts and rewinds, and is cleared when a scene load starts, at which point
 * an unfinished level is reported as skipped along with where it failed. Every event name passes
 * through a LogEvent overload, which adds the A/B test report prefix when a non-control variant is
 * active.
 */
using System;
using System.Collections.Generic;
using IAP;
using PluginAgents;
using ParkingGame.Gameplay;
using ParkingGame.Waypoints;
using ParkingGame.Levels;
using ParkingGame.Scoring;
using Settings;
using UnityEngine;
using ParkingGame.GameConfiguration;
using DataManagement;

namespace PluginAgents
{
	public class StatsTrackingController
	{
		#region Comments
		/*
			The key may only contain the following characters:

			Alphabetic characters (A-Z, a-z, any language)
			Numerals (0-9)
			Hyphens (-), underscores (_), question marks (?)
			Equal signs (=), periods (.), ampersands (&) and spaces
		 */

		public enum ActivityEvent
		{
			/// <summary>
			/// Members are sent by name through ToString, so renaming one changes the analytics
			/// key. The numeric values are not used here. The key character rule above applies to
			/// these names and to any suffix appended to them.
			/// </summary>
			STARTED = 0, // game is started -- uses "gameMode, vehicle, gameDifficulty" parameters.
			RESTARTED = 1, // game is restarted (from crash) -- uses "gameMode, vehicle, gameDifficulty" parameters.
			CRASHED = 2, // level is failed -- uses "gameMode, vehicle, gameDifficulty" parameters.
			FINISHED = 3, // level is completed -- uses "gameMode, vehicle, gameDifficulty" parameters.

			RESTART_GAME_MODE_OPENED = 4, // Restart game mode menu opened -- uses "gameMode, vehicle, gameDifficulty" parameters.
			VIDEO_AD_UNLOCK = 5, // Video ad shown when trying to unlock new level -- uses "gameMode, vehicle, gameDifficulty" parameters.

			VIDEO_AD_CRASH = 6, // Video ad shown when the car is crashed -- uses "gameMode, vehicle, gameDifficulty" parameters.
			VIDEO_AD_SKIP_LEVEL = 7, // Video ad shown when the player wants to skip the level -- uses "gameMode, vehicle, gameDifficulty" parameters.

			/// <summary>
			/// These four are logged with "_" and the ad variant name appended, so a failed crash
			/// ad is sent as VIDEO_AD_FAIL_CRASH.
			/// </summary>
			VIDEO_AD_REQUESTED = 8,
			VIDEO_AD_SUCCESS = 9,
			VIDEO_AD_FAIL = 10,
			VIDEO_AD_CANCEL = 11,

			/// <summary>
			/// These three are logged with "_" and the IAP name appended.
			/// </summary>
			STORE_POPUP_OPENED = 12,
			PURCHASE_STARTED = 13,
			PURCHASE_FINISHED = 14,

			MORE_GAMES = 15, // More games opened in main menu

			VIDEO_AD_CONTINUE = 16, // Video ad requested after a crash -- uses "gameMode, vehicle, gameDifficulty" parameters.

			/// <summary>
			/// PLAY_BUTTON and PLAY_BUTTON_FIRST_LAUNCH are sent with "_" and the upper-cased game
			/// mode name appended.
			/// </summary>
			PLAY_BUTTON = 17, // play button to start game
			UNLOCK_FOR_FREE_LEVEL = 18, // Unlock level window opened from levels menu

			MAIN_MENU_OPTIONS = 19, // Options opened in main menu
			MAIN_MENU_SHARE = 20, // Share form opened in main menu
			END_SCREEN_SHARE_LEVEL = 21, // Share form opened in end game menu
			MAIN_MENU_STORE = 22, // Store opened in main menu
			END_SCREEN_STORE_LEVEL = 23, // Store opened in end game menu

			MAIN_MENU_RATE_ME = 24, // Rate me opened in main menu
			END_SCREEN_RATE_ME_LEVEL = 25, // Rate me opened in end game menu

			END_SCREEN_RETRY_LEVEL = 26, // Retry button pressed in end game menu
			END_SCREEN_NEXT_LEVEL = 27, // Next button poressed in end game menu

			BACK_TO_MAIN_MENU_SUCCESS_LEVEL = 28, // End game menu closed with success
			BACK_TO_MAIN_MENU_FAIL_LEVEL = 29, // End game menu closed with fail

			END_SCREEN_MORE_GAMES_LEVEL = 30, // More games opened in end game menu

			PLAY_BUTTON_FIRST_LAUNCH = 31, // First play button pressed at first launch for each mode

			TRIES_FINISHED_LEVEL = 32, // Tries count when level is finished
			TRIES_SKIPPED_LEVEL = 33, // Tries count when level is skipped
			REWINDS_USED_LEVEL = 34, // Rewind count when level is finished

			/// <summary>
			/// LogLevelFailProgress picks one of these four from the waypoint progress at the
			/// moment of failure.
			/// </summary>
			FAILED_IN_FIRST_QUARTER_LEVEL = 35, // Failed level in first quarter of the level
			FAILED_IN_SECOND_QUARTER_LEVEL = 36, // Failed level in second quarter of the level
			FAILED_IN_THIRD_QUARTER_LEVEL = 37, // Failed level in third quarter of the level
			FAILED_IN_FOURTH_QUARTER_LEVEL = 38, // Failed level in fourth quarter of the level

			NEXT_LEVEL_SUCCESS = 39, //Next level button with star
			NEXT_LEVEL_FAIL = 40 //Next level button without star
		}
		#endregion

		#region data

		/// <summary>
		/// These are compared with MenuWindow.name, so they must match the window object names
		/// exactly.
		/// </summary>
		private const string levelsMenuName = "Levels";
		private const string endGameMenuName = "EndGameMenu";
		private const string settingsMenuName = "Settings";
		private const string storeMenuName = "Shop";
		private const string gameModeMenuName = "GameMode";

		/// <summary>
		/// Holds tracking for the level in play. It is null before the first level load and again
		/// after a scene load starts.
		/// </summary>
		private CurrentLevelData currentLevelData;

		/// <summary>
		/// Shared parameters for the gameplay events, replaced on each UpdateGameData call. It
		/// stays null until the first UpdateGameData call.
		/// </summary>
		private Dictionary<string, string> levelData;

		#endregion

		#region singleton

		/// <summary>
		/// Created on the first read of Instance.
		/// </summary>
		private static StatsTrackingController instance;
		public static StatsTrackingController Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new StatsTrackingController();
				}

				return instance;
			}
		}

		#endregion

		/// <summary>
		/// Must run once before anything is tracked. Each += adds a handler and nothing here
		/// removes one, so a second call would log every event twice.
		/// </summary>
		public void Init()
		{
			// This is a static event because the per-game events can only be attached once a
			// GameManager instance exists.
			GameManager.InstanceInit += HandleGameManagerInstanceInit;
			MenuManager.Instance.MenuOpened += HandleMenuOpened;
			MenuManager.Instance.MenuOpen += HandleMenuOpen;

			VideoAdRequest.VideoAdCycleStarted += HandleVideoAdCycleStarted;
			LevelScoreDataManager.Instance.LevelUnlocked += HandleLevelUnlocked;

			StoreManager.Instance.InAppPurchuaseSuccess += HandleInAppPurchuaseSuccess;
			StoreManager.Instance.InAppPurchuaseStarted += HandleInAppPurchuaseStarted;
			StoreManager.Instance.InAppPurchuaseStoreKitStarted += HandleInAppPurchuaseStoreKitStarted;

			AdManager.MoreGamesOpen += HandleMoreGamesOpen;

			// This is a second subscriber to VideoAdCycleStarted, so each cycle start runs both
			// HandleVideoAdCycleStarted and VideoAdRequestEvent, in subscription order.
			VideoAdRequest.VideoAdCycleStarted += VideoAdRequestEvent;
			VideoAdRequest.VideoAdCycleCompleted += VideoAdSuccessEvent;
			VideoAdRequest.VideoAdCycleCanceled += VideoAdCanceledEvent;
			VideoAdRequest.VideoAdCycleFailed += VideoAdFailedEvent;

			GameSettings.Instance.levelSettings.GameModeChanged += HandleGameModeChanged;

			SocialAgent.OpeningSharePanel += HandleOpeningSharePanel;
			SocialAgent.OpeningRateThisApp += HandleOpeningRateThisApp;

			UnitySceneManager.LoadSceneStarted += HandleLoadSceneStarted;
		}

		/// <summary>
		/// When leaving the game scene for the menu, it logs success only if the end screen shows a
		/// completed result. Any other state, including quitting mid-level, counts as fail. Then,
		/// for any scene load, a tracked level that was never finished is reported as skipped, with
		/// its fail quarter, and tracking is dropped.
		/// </summary>
		private void HandleLoadSceneStarted(string sceneName)
		{
			if (UnitySceneManager.CurrentSceneEquals(UnitySceneManager.GameSceneName))
			{
				if (sceneName == UnitySceneManager.MenuSceneName) 
				{
					if (GameManager.Instance.GameState == GameState.EndGameScreen && GameManager.Instance.GameResult == GameResult.Complete)
					{
						// LevelIndex is zero-based, so index 4 is sent as "5".
						LogEvent(ActivityEvent.BACK_TO_MAIN_MENU_SUCCESS_LEVEL, new Dictionary<string, string> { { "LevelNumber", (GameManager.Instance.LevelIndex + 1).ToString() } });
					}
					else
					{
						LogEvent(ActivityEvent.BACK_TO_MAIN_MENU_FAIL_LEVEL, new Dictionary<string, string> { { "LevelNumber", (GameManager.Instance.LevelIndex + 1).ToString() } });
					}
				}
			}

			if (currentLevelData != null)
			{
				if (!currentLevelData.wasFinished)
				{
					LogEvent(ActivityEvent.TRIES_SKIPPED_LEVEL, new Dictionary<string, string>
					{
						{"LevelIndex", (GameManager.Instance.LevelIndex + 1).ToString()},
						{"TriesCount", currentLevelData.restartCounter.ToString()}
					});

					LogLevelFailProgress();
				}
				// Clearing the record here makes the next HandleLevelLoaded start a new record
				// instead of comparing it with the old level.
				currentLevelData = null;
			}
		}

		/// <summary>
		/// Both helpers are called, and each filters by scene: the main menu variant needs the menu
		/// scene, and the end screen variant needs the game scene with the end game menu current.
		/// </summary>
		private void HandleOpeningRateThisApp()
		{
			MainMenuActivity(ActivityEvent.MAIN_MENU_RATE_ME);
			EndScreenActivityWithLevel(ActivityEvent.END_SCREEN_RATE_ME_LEVEL);
		}

		private void HandleOpeningSharePanel()
		{
			MainMenuActivity(ActivityEvent.MAIN_MENU_SHARE);
			EndScreenActivityWithLevel(ActivityEvent.END_SCREEN_SHARE_LEVEL);
		}

		private void MainMenuActivity(ActivityEvent eventNameMainMenu)
		{
			if (UnitySceneManager.CurrentSceneEquals(UnitySceneManager.MenuSceneName))
			{
				LogEvent(eventNameMainMenu);
			}
		}

		private void EndScreenActivityWithLevel(ActivityEvent eventNameEndScreen)
		{
			// The null checks come first so that CurrentMenu.name is never read on a null menu.
			if (MenuManager.Instance != null && UnitySceneManager.CurrentSceneEquals(UnitySceneManager.GameSceneName)
				&& MenuManager.Instance.CurrentMenu != null && MenuManager.Instance.CurrentMenu.name == endGameMenuName
				&& GameManager.Instance != null)
			{
				LogEvent(eventNameEndScreen, new Dictionary<string, string> { { "LevelIndex", (GameManager.Instance.LevelIndex + 1).ToString() } });
			}
		}

		/// <summary>
		/// CurrentMenu is taken as the window the new one opens from. The unlock window counts as a
		/// free unlock when opened from the levels menu, and as a next-level press when opened from
		/// the end game menu.
		/// </summary>
		private void HandleMenuOpen(MenuWindow menuWindow)
		{
			if (MenuManager.Instance != null && menuWindow != null)
			{
				//ANALITICS FOR UNLOCK/NOTUNLOCK

				if (MenuManager.Instance.CurrentMenu != null &&
					UnlockLevel.Instance != null && menuWindow.name == UnlockLevel.Instance.menuName)
				{
					if (MenuManager.Instance.CurrentMenu.name == levelsMenuName)
					{
						LogEvent(ActivityEvent.UNLOCK_FOR_FREE_LEVEL, new Dictionary<string, string> { { "LevelID", UnlockLevel.Instance.LevelID.ToString() } });
					}
					else if (MenuManager.Instance.CurrentMenu.name == endGameMenuName)
					{
						LogEvent(ActivityEvent.END_SCREEN_NEXT_LEVEL, new Dictionary<string, string> { { "LevelID", UnlockLevel.Instance.LevelID.ToString() } });
					}
				}

				//ANALYTICS FOR BANNER CLICKS
				if (UnitySceneManager.CurrentSceneEquals(UnitySceneManager.MenuSceneName))
				{
					if (menuWindow.name == settingsMenuName)
					{
						LogEvent(ActivityEvent.MAIN_MENU_OPTIONS);
					}
					else if (menuWindow.name == storeMenuName)
					{
						LogEvent(ActivityEvent.MAIN_MENU_STORE);
					}
				}
				else if (UnitySceneManager.CurrentSceneEquals(UnitySceneManager.GameSceneName))
				{
					// The last WindowsCycle entry must be the end game menu, and Count > 0 guards
					// against indexing an empty list.
					if (menuWindow.name == storeMenuName && MenuManager.Instance.WindowsCycle.Count > 0 && MenuManager.Instance.WindowsCycle[MenuManager.Instance.WindowsCycle.Count - 1].name == endGameMenuName)
					{
						LogEvent(ActivityEvent.END_SCREEN_STORE_LEVEL, new Dictionary<string, string> { { "LevelIndex", (GameManager.Instance.LevelIndex + 1).ToString() } });
					}
				}
			}
		}

		/// <summary>
		/// A mode change in the menu scene counts as a play button press only in two cases: one
		/// window is in the cycle and it is fully open, or two are and the current one is still
		/// opening. Other mode changes are not logged.
		/// </summary>
		private void HandleGameModeChanged(GameMode gameMode)
		{
			if (UnitySceneManager.CurrentSceneEquals(UnitySceneManager.MenuSceneName) && MenuManager.Instance != null)
			{
				if ((MenuManager.Instance.WindowsInCycle == 1 && MenuManager.Instance.CurrentMenu.CurrentMenuState == MenuWindow.MenuState.Open) || (MenuManager.Instance.WindowsInCycle == 2 && MenuManager.Instance.CurrentMenu.CurrentMenuState == MenuWindow.MenuState.Opening))
				{
					// string.Concat uses the enum name, which gives for example PLAY_BUTTON_
					// followed by the mode in upper case.
					LogEvent(string.Concat(ActivityEvent.PLAY_BUTTON, "_", gameMode.ToString().ToUpper()));

					// This is one remote flag shared by all modes. After it is set to 1, no later
					// mode selection logs PLAY_BUTTON_FIRST_LAUNCH.
					if (RemotePrefsAgent.GetInt(PrefNamesInt.FirstModeSelectLogged.ToString()) == 0)
					{
						LogEvent(string.Concat(ActivityEvent.PLAY_BUTTON_FIRST_LAUNCH, "_", gameMode.ToString().ToUpper()));
						RemotePrefsAgent.SetInt(PrefNamesInt.FirstModeSelectLogged.ToString(), 1);
					}
				}
			}
		}

		private void VideoAdFailedEvent(VideoAdRequest.VideoAdVariant videoAdVariant)
		{
			Dictionary<string, string> eventContext = CreateEventMenuContext();

			LogEvent(ActivityEvent.VIDEO_AD_FAIL + "_" + videoAdVariant.ToString(), eventContext);
		}

		private void VideoAdCanceledEvent(VideoAdRequest.VideoAdVariant videoAdVariant)
		{
			Dictionary<string, string> eventContext = CreateEventMenuContext();

			LogEvent(ActivityEvent.VIDEO_AD_CANCEL + "_" + videoAdVariant.ToString(), eventContext);
		}

		private void VideoAdSuccessEvent(VideoAdRequest.VideoAdVariant videoAdVariant)
		{
			Dictionary<string, string> eventContext = CreateEventMenuContext();

			LogEvent(ActivityEvent.VIDEO_AD_SUCCESS + "_" + videoAdVariant.ToString(), eventContext);
		}

		private void VideoAdRequestEvent(VideoAdRequest.VideoAdVariant videoAdVariant)
		{
			Dictionary<string, string> eventContext = CreateEventMenuContext();

			LogEvent(ActivityEvent.VIDEO_AD_REQUESTED + "_" + videoAdVariant.ToString(), eventContext);

			// A crash ad also logs VIDEO_AD_CONTINUE with the level parameters as they were last
			// rebuilt.
			if (videoAdVariant == VideoAdRequest.VideoAdVariant.CRASH && GameManager.Instance != null)
			{
				LogEvent(ActivityEvent.VIDEO_AD_CONTINUE, levelData);
			}
		}

		private void HandleMoreGamesOpen()
		{
			MenuWindow currentMenu = MenuManager.Instance.CurrentMenu;

			// The menu parameter is sent as an empty string when no menu is current.
			string menuKey = string.Empty;
			if (currentMenu != null) 
			{
				menuKey = currentMenu.name;
			}

			Dictionary<string, string> parameters = new Dictionary<string, string>{ { "menu", menuKey } };
			LogEvent(ActivityEvent.MORE_GAMES, parameters);

			EndScreenActivityWithLevel(ActivityEvent.END_SCREEN_MORE_GAMES_LEVEL);
		}

		/// <summary>
		/// The StoreKit start is logged as PURCHASE_STARTED, while InAppPurchuaseStarted below is
		/// logged as STORE_POPUP_OPENED.
		/// </summary>
		private void HandleInAppPurchuaseStoreKitStarted(string iapName)
		{
			LogEvent(ActivityEvent.PURCHASE_STARTED + "_" + iapName, CreateEventMenuContext());
		}

		private void HandleInAppPurchuaseStarted(string iapName)
		{
			LogEvent(ActivityEvent.STORE_POPUP_OPENED + "_" + iapName, CreateEventMenuContext());
		}

		private void HandleInAppPurchuaseSuccess(string iapName)
		{
			LogEvent(ActivityEvent.PURCHASE_FINISHED + "_" + iapName, CreateEventMenuContext());
		}

		/// <summary>
		/// It builds a single MenuWindow parameter from the scene name and the current menu or
		/// popup. For example, scene Game_Low with menu Shop and popup Buy gives
		/// "Game_Shop_Popup_Buy". With no menu manager, or with no menu and no popup, it gives
		/// "Game_NONE".
		/// </summary>
		private Dictionary<string, string> CreateEventMenuContext()
		{
			Dictionary<string, string> parameters = new Dictionary<string, string>();

			string menuWindowName = string.Empty;
			if (MenuManager.Instance != null)
			{
				if (MenuManager.Instance.CurrentMenu != null && MenuManager.Instance.CurrentPopupMenu != null)
				{
					menuWindowName = MenuManager.Instance.CurrentMenu.name + "_Popup_" + MenuManager.Instance.CurrentPopupMenu.name;
				}
				else if (MenuManager.Instance.CurrentMenu != null)
				{
					menuWindowName = MenuManager.Instance.CurrentMenu.name;
				}
				else if (MenuManager.Instance.CurrentPopupMenu != null)
				{
					menuWindowName = "Popup_" + MenuManager.Instance.CurrentPopupMenu.name;
				}
				else
				{
					menuWindowName = "NONE";
				}
			}
			else
			{
				menuWindowName = "NONE";
			}

			// Removing "_Low" makes a scene whose name carries that suffix report the same key as
			// the one without it.
			parameters["MenuWindow"] = UnitySceneManager.CurrentSceneName.Replace("_Low", string.Empty) + "_" + menuWindowName;
			return parameters;
		}

		/// <summary>
		/// The unlock arguments are ignored. The event depends only on the current menu and carries
		/// levelData as it was last rebuilt, not the unlocked level.
		/// </summary>
		private void HandleLevelUnlocked(GameMode arg1, GameDifficulty arg2, VehicleType arg3, int arg4)
		{
			MenuWindow currentMenu = MenuManager.Instance.CurrentMenu;

			if (currentMenu != null)
			{
				if (currentMenu.name == levelsMenuName)
				{
					LogEvent(ActivityEvent.VIDEO_AD_UNLOCK, levelData);
				}
				else if (currentMenu.name == endGameMenuName)
				{
					LogEvent(ActivityEvent.VIDEO_AD_SKIP_LEVEL, levelData);
				}
			}
		}

		private void HandleVideoAdCycleStarted(VideoAdRequest.VideoAdVariant obj)
		{
			// A crash ad is recognised only by the game sitting in CheckingContinue when the ad
			// cycle starts.
			if (GameManager.Instance != null && GameManager.Instance.GameState == GameState.CheckingContinue)
			{
				LogEvent(ActivityEvent.VIDEO_AD_CRASH, levelData);
			}
		}

		private void HandleMenuOpened(MenuWindow menuWindow)
		{
			// Only the game mode menu opened inside the game scene is logged.
			if (menuWindow.name == gameModeMenuName && UnitySceneManager.CurrentSceneEquals(UnitySceneManager.GameSceneName))
			{
				LogEvent(ActivityEvent.RESTART_GAME_MODE_OPENED, levelData);
			}
		}

		/// <summary>
		/// It derives a level number that runs across all modes. It adds the level counts of every
		/// mode that comes before the current one in config order, then adds the number taken from
		/// the level name. Example: order [A, B], A has 20 levels, current mode B with level
		/// "level3", which gives "23". If the current mode is not in the order, every mode's count
		/// is added.
		/// </summary>
		private void UpdateGameData()
		{
			int gameModeIterationForNormalizeLevelNumber = 0;
			GameMode[] gameConifgModeOrder = GameConfigDataManager.Instance.Config.GameModeOrder;

			for (int i = 0; i < gameConifgModeOrder.Length; i++)
			{
				// The loop stops at the current mode so that only earlier modes are counted.
				if (gameConifgModeOrder[i] == GameSettings.Instance.levelSettings.GameMode) break;

				string[] stringLevelList = LevelDataManager.Instance.GetLevelList(gameConifgModeOrder[i]);
				// A null level list counts as zero levels.
				if (stringLevelList != null)
				{
					gameModeIterationForNormalizeLevelNumber += stringLevelList.Length;
				}
			}


			// The Replace is case-sensitive, so "Level3" keeps its text, fails to parse, and is
			// sent as the raw name.
			string savedLevelNumber = GameSettings.Instance.levelSettings.LevelName.Replace("level", string.Empty);
	

			int tryLevelNumber;
			if (int.TryParse(savedLevelNumber, out tryLevelNumber))
			{
				savedLevelNumber = (gameModeIterationForNormalizeLevelNumber + tryLevelNumber).ToString();
			}
			else
			{
				savedLevelNumber = GameSettings.Instance.levelSettings.LevelName;
			}

			// A new dictionary is built on each call, so a dictionary already passed to LogEvent
			// keeps its values. "GameMode_Level" always uses the raw level name.
			levelData = new Dictionary<string, string>
			{
				{ "GameMode", GameSettings.Instance.levelSettings.GameMode.ToString() },
				{ "GameDifficulty", GameSettings.Instance.levelSettings.GameDifficulty.ToString() },
				{ "Vehicle", GameSettings.Instance.levelSettings.VehicleType.ToString() },
				{
					"Level",
					savedLevelNumber
				},
				{
					"GameMode_Level",
					GameSettings.Instance.levelSettings.GameMode + "_" + GameSettings.Instance.levelSettings.LevelName
				}
			};
		}

		/// <summary>
		/// This runs for each GameManager instance init, rebuilds the level data and attaches the
		/// handlers to that instance.
		/// </summary>
		private void HandleGameManagerInstanceInit()
		{
			UpdateGameData();

			GameManager.Instance.GameStarted += HandleGameStarted;
			GameManager.Instance.GameFinished += HandleGameFinished;
			GameManager.Instance.GameRestart += HandleGameRestart;
			GameManager.Instance.GameNextLevel += HandleGameNextLevel;
			GameManager.Instance.LevelLoaded += HandleLevelLoaded;

			GameStateRecorder.Instance.StateChanged += HandleRecorderStateChanged;
		}

		private void HandleRecorderStateChanged(GameStateRecorder.RecorderState recordingState)
		{
			// Only changes into Rewinding are counted, so one rewind adds one.
			if (recordingState == GameStateRecorder.RecorderState.Rewinding && currentLevelData != null)
			{
				currentLevelData.rewindCounter++;
			}
		}

		private void HandleGameNextLevel()
		{
			UpdateGameData();

			if (GameManager.Instance.GameResult == GameResult.Complete)
			{
				LogEvent(ActivityEvent.NEXT_LEVEL_SUCCESS, levelData);
			}
			else
			{
				LogEvent(ActivityEvent.NEXT_LEVEL_FAIL, levelData);
			}
		}

		/// <summary>
		/// A reload of the same level and mode returns early and keeps the counters, so restarts
		/// accumulate. A different level reports an unfinished old one as skipped with restarts
		/// plus one tries, then starts a new record.
		/// </summary>
		private void HandleLevelLoaded()
		{
			UpdateGameData();

			if (currentLevelData != null)
			{
				Debug.Log ("Curr lvl Data = " + currentLevelData.levelName + ", " + currentLevelData.gameMode);
				if (GameSettings.Instance.levelSettings.LevelName != currentLevelData.levelName || GameSettings.Instance.levelSettings.GameMode != currentLevelData.gameMode)
				{
					if (!currentLevelData.wasFinished)
					{
						LogEvent(ActivityEvent.TRIES_SKIPPED_LEVEL, new Dictionary<string, string>
						{
							{ "LevelIndex", (GameManager.Instance.LevelIndex + 1).ToString() },
							{ "triesCount", (currentLevelData.restartCounter + 1).ToString() }
						});
					}
				}
				else
				{
					return;
				}
			}

			currentLevelData = new CurrentLevelData ();
			currentLevelData.levelName = GameSettings.Instance.levelSettings.LevelName;
			currentLevelData.gameMode = GameSettings.Instance.levelSettings.GameMode;
			// A level that already has stars starts out as finished, so it never logs tries or
			// rewinds, and it is not reported as skipped on a scene load.
			currentLevelData.wasFinished = GameManager.Instance.CurrentScoreData.StarCount > 0;
		}

		private void HandleGameRestart()
		{
			UpdateGameData();

			LogEvent(ActivityEvent.RESTARTED, levelData);
			EndScreenActivityWithLevel(ActivityEvent.END_SCREEN_RETRY_LEVEL);

			// The count goes up after RESTARTED is logged, and only while a level is being
			// tracked.
			if (currentLevelData != null)
				currentLevelData.restartCounter++;
		}

		private void HandleGameStarted()
		{
			UpdateGameData();

			LogEvent(ActivityEvent.STARTED, levelData);
		}

		/// <summary>
		/// A failure logs CRASHED and the fail quarter, and any other result logs FINISHED. The
		/// first completion of a level with no prior stars also logs its tries and rewinds.
		/// </summary>
		private void HandleGameFinished()
		{
			UpdateGameData();

			if (GameManager.Instance.GameResult == GameResult.Failed)
			{
				LogEvent(ActivityEvent.CRASHED, levelData);

				LogLevelFailProgress();
			}
			else
			{
				LogEvent(ActivityEvent.FINISHED, levelData);
			}

			if (currentLevelData != null && !currentLevelData.wasFinished && GameManager.Instance.GameResult == GameResult.Complete)
			{
				LogEvent(ActivityEvent.TRIES_FINISHED_LEVEL, new Dictionary<string, string>
				{
					{ "LevelIndex", (GameManager.Instance.LevelIndex + 1).ToString() },
					{ "triesCount", currentLevelData.restartCounter.ToString() }
				});

				LogEvent(ActivityEvent.REWINDS_USED_LEVEL, new Dictionary<string, string>
				{
					{ "LevelIndex", (GameManager.Instance.LevelIndex + 1).ToString() },
					{ "rewindCount", currentLevelData.rewindCounter.ToString() }
				});

				// Marking the level finished stops a second completion, a later level change or a
				// scene exit from reporting it again.
				currentLevelData.wasFinished = true;
			}
		}

		/// <summary>
		/// Progress is the active waypoint index divided by the waypoint count. For example, index
		/// 3 of 8 gives 0.375, which is the second quarter, and index 0 is the first quarter. With
		/// no manager or zero waypoints nothing is logged, which also avoids dividing by zero.
		/// </summary>
		private void LogLevelFailProgress()
		{
			if (WaypointManager.Instance != null && WaypointManager.Instance.Count > 0)
			{
				float progress = (float)WaypointManager.Instance.ActiveWaypointIndex / (float)WaypointManager.Instance.Count;

				ActivityEvent failProgressEventName = progress <= 0.25f ? ActivityEvent.FAILED_IN_FIRST_QUARTER_LEVEL :
													progress <= 0.5f ? ActivityEvent.FAILED_IN_SECOND_QUARTER_LEVEL :
													progress <= 0.75f ? ActivityEvent.FAILED_IN_THIRD_QUARTER_LEVEL : ActivityEvent.FAILED_IN_FOURTH_QUARTER_LEVEL;

				LogEvent(failProgressEventName, new Dictionary<string, string>{ { "LevelIndex", (GameManager.Instance.LevelIndex + 1).ToString() } });
			}
		}

		private void LogEvent(ActivityEvent activityEvent)
		{
			LogEvent(activityEvent.ToString());
		}

		/// <summary>
		/// With an active non-control variant, the name is sent as the report prefix, "_", then the
		/// event. With no ABTestManager instance, the name is sent unprefixed.
		/// </summary>
		private void LogEvent(string activityEventName)
		{
			if (ABTestManager.instance != null && ABTestManager.instance.getAbVariant() != ABTestManager.ABTestVariant.VarControl)
			{
				Debug.LogError("-------(string.Concat( ABTestManager.instance.getAbVariant(),\"_\", activityEventName---------))" + ABTestManager.reportPrefix + "_" + activityEventName + "|");
				PluginManager.LogEvent(ABTestManager.reportPrefix + "_" + activityEventName);
			}
			else
			{
				PluginManager.LogEvent(activityEventName);
			}
		}

		private void LogEvent(ActivityEvent activityEvent, Dictionary<string, string> parameters)
		{
			LogEvent(activityEvent.ToString(), parameters);
		}

		/// <summary>
		/// On the A/B path, a "Level" entry in "parameters" also lands in the name, so for example
		/// STARTED with level 23 becomes prefix_STARTED_Level:23.
		/// </summary>
		private void LogEvent(string activityEventName, Dictionary<string, string> parameters)
		{
		
			if (ABTestManager.instance != null && ABTestManager.instance.getAbVariant() != ABTestManager.ABTestVariant.VarControl)
			{
				string logString = ABTestManager.reportPrefix + "_" + activityEventName;

				if (parameters != null && parameters.ContainsKey("Level"))
				{
					logString = logString + "_" + "Level:" + parameters["Level"];
				}

				Debug.LogError("----------logString, parameters---------" + logString + "|");
				PluginManager.LogEvent(logString, parameters);
			}
			else
			{
				PluginManager.LogEvent(activityEventName, parameters);
			}
		}


		/// <summary>
		/// Tracks one level from its load: which level it is, whether it has been completed, and
		/// how many restarts and rewinds it took.
		/// </summary>
		public class CurrentLevelData
		{
			/// <summary>
			/// The mode starts as (GameMode)(-1) rather than the enum's zero value.
			/// </summary>
			public GameMode gameMode = (GameMode)(-1);
			public string levelName;

			public bool wasFinished;
			public int restartCounter;
			public int rewindCounter;
		}
	}
}
