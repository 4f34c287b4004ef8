/*
 * Builds a paged level list for the mode, difficulty and vehicle currently chosen in the game
 * settings, reusing one pool of level buttons. Start waits until the application is initialised
 * and then runs InitList. InitList sizes the pool from the largest level count across all
 * combinations, fills the buttons through the subclass's CreateElement, and subscribes to unlock,
 * difficulty, purchase and game-finished events. Every one of those events ends in ReloadList,
 * which resets the pooled buttons, re-reads the settings and scrolls to the page of the last level
 * before the first locked one.
 */
using UnityEngine;
using System.Collections.Generic;
using ParkingGame.Scoring;
using ParkingGame.Levels;
using ParkingGame.Gameplay;
using PluginAgents;

    /// <summary>
    /// A base class for level list manager.
    /// </summary>
    /// <seealso cref="GridListManager" />
    public abstract class BaseLevelListManager<T> : GridListManager where T : Button, ILevelButton
    {
        /// <summary>
        /// Prefab template that is cloned to fill the pool; its bounds are the fallback used for
        /// spacing.
        /// </summary>
        public BoundsObject listElement;                     //!< The bounds object containing the list element.
        /// <summary>
        /// Pooled buttons, reused across reloads. CreateElementsForList pairs index i with the i-th
        /// level name, so the pool must hold at least as many buttons as the mode has levels.
        /// </summary>
        public List<T> listElements = new List<T>();         //!< The list of all instantiated elements.

        /// <summary>
        /// Copied from the level settings in Init; CreateElementsForList and SetActiveElement read
        /// these copies, not the settings themselves.
        /// </summary>
        private GameMode gameMode;                           //!< The game mode.
        private GameDifficulty gameDifficulty;               //!< The game difficulty.
        private VehicleType vehicleType;                     //!< The type of the vehicle.

        /// <summary>
        /// Running maximum of level counts seen by LoadLevelData; it only ever grows.
        /// </summary>
        private int maxElementCount;                          //!< Maximum levels count for any game mode/vehicle/difficulty.

        #region Unity callbacks

        protected override void Start()
        {
            // Subscribed before the initialisation check, so a remote-prefs reload clears the
            // cached scores even while the list is waiting for initialisation.
            RemotePrefsAgent.RemotePrefsLoadedHandler += UpdateListWithClearedCache;

            if (ApplicationInitialization.IsInitialized)
            {
                InitList();
            }
            else
            {
                ApplicationInitialization.InitializedEvent += HandleApplicationInitialized;
            }
        }

        protected virtual void OnDestroy()
        {
            RemotePrefsAgent.RemotePrefsLoadedHandler -= UpdateListWithClearedCache;
            ApplicationInitialization.InitializedEvent -= HandleApplicationInitialized;
            Settings.GameSettings.Instance.levelSettings.GameDifficultyChanged -= HandleGameSettingsInstancelevelSettingsGameDifficultyChanged;

            // Both singletons are null-checked so teardown does not dereference a missing
            // instance.
            if (LevelScoreDataManager.Instance != null)
            {
                LevelScoreDataManager.Instance.AllLevelsUnlocked -= HandleAllLevelsUnlocked;
                LevelScoreDataManager.Instance.LevelUnlocked -= HandleLevelUnlocked;
            }

            if (GameManager.Instance != null)
            {
                GameManager.Instance.GameFinished -= UpdateList;
            }
            CurrencyMenus.CurrencyPackContainingSpecificGarageVehicleBought -= HandleVehicleBoughtFromCurrencyMenus;
            CurrencyMenus.SpecificGarageVehicleBought -= HandleVehicleBoughtFromCurrencyMenus;
        }
        #endregion

        #region Event handling
        /// <summary>
        /// The order matters: UpdateAllLevelData must run before InstantiateElementPool so
        /// maxElementCount is final, and the pool must exist before Init, because building the list
        /// indexes listElements. ReloadList tops the pool up when maxElementCount has grown since.
        /// </summary>
        protected virtual void InitList()
        {
            LevelScoreDataManager.Instance.AllLevelsUnlocked += HandleAllLevelsUnlocked;
            LevelScoreDataManager.Instance.LevelUnlocked += HandleLevelUnlocked;
            UpdateAllLevelData();
            InstantiateElementPool();
            Init();
            Settings.GameSettings.Instance.levelSettings.GameDifficultyChanged += HandleGameSettingsInstancelevelSettingsGameDifficultyChanged;

            //Hook Up
            CurrencyMenus.CurrencyPackContainingSpecificGarageVehicleBought += HandleVehicleBoughtFromCurrencyMenus;
            CurrencyMenus.SpecificGarageVehicleBought += HandleVehicleBoughtFromCurrencyMenus;

            if (GameManager.Instance != null)
            {
                GameManager.Instance.GameFinished += UpdateList;
            }
        }

        private void HandleApplicationInitialized()
        {
            // Unsubscribes itself first so a second initialised event cannot run InitList twice.
            ApplicationInitialization.InitializedEvent -= HandleApplicationInitialized;

            InitList();
        }

        /// <summary>
        /// The event arguments are ignored; any unlock recomputes every combination and rebuilds
        /// the list.
        /// </summary>
        private void HandleLevelUnlocked(GameMode arg1, GameDifficulty arg2, VehicleType arg3, int arg4)
        {
            UpdateAllLevelData();
            ReloadList();
        }

        private void HandleAllLevelsUnlocked()
        {
            UpdateAllLevelData();
            ReloadList();
        }

        private void HandleGameSettingsInstancelevelSettingsGameDifficultyChanged(GameDifficulty obj)
        {
            // ReloadList re-reads the difficulty from the settings, so the score lookup below uses
            // the new value. When the new combination has exactly one level, that level starts
            // straight away.
            ReloadList();

            var data = LevelScoreDataManager.Instance.LoadModeScores(gameMode, gameDifficulty, vehicleType);
            if (data.Count == 1)
            {
                listElements[0].LoadLevel();
            }

        }

        private void HandleGameSettingsInstancelevelSettingsVehicleTypeChanged(VehicleType obj)
        {
            ReloadList();

            var data = LevelScoreDataManager.Instance.LoadModeScores(gameMode, gameDifficulty, vehicleType);
            Debug.Log(gameMode + ":" + vehicleType + ":" + gameDifficulty);
            if (data.Count == 1)
            {
                listElements[0].LoadLevel();
            }
        }
        #endregion

        #region List update

		private void HandleVehicleBoughtFromCurrencyMenus()
		{
            ReloadList();
		}

		public void UpdateListWithClearedCache()
		{
			// Dropping the cached scores first makes LoadModeScores return freshly loaded data
			// after remote prefs change. The list itself is built only once the application is
			// initialised.
			LevelScoreDataManager.Instance.ClearScoresCache();
			if (ApplicationInitialization.IsInitialized)
				UpdateList();
		}


		/// <summary>
		/// Updates the list by the current game mode, difficulty and vehicle type.
		/// </summary>
		public void UpdateList()
        {
            // Only the current combination is counted here, which can raise maxElementCount but
            // never lowers it.
            LoadLevelData(gameMode, gameDifficulty, vehicleType);
            ReloadList();
        }

        /// <summary>
        /// Updates the data necessary for the list (the count of instantiated level list buttons that might be required).
        /// </summary>
        public void UpdateAllLevelData()
        {
            // Visits every mode × difficulty × vehicle combination. For example, with combinations
            // holding 10, 24 and 15 levels, maxElementCount ends at 24.
            foreach (GameMode gameMode in System.Enum.GetValues(typeof(GameMode)))
            {
                foreach (GameDifficulty gameDifficulty in System.Enum.GetValues(typeof(GameDifficulty)))
                {
                    foreach (VehicleType vehicleType in System.Enum.GetValues(typeof(VehicleType)))
                    {
                        LoadLevelData(gameMode, gameDifficulty, vehicleType);
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the list.
        /// </summary>
        public void ReloadList()
        {
            // The pooled buttons are hidden and detached, and the pool grown to maxElementCount,
            // before Init rebuilds the list from them.
            ClearList();
            InstantiateElementPool();
            Init();
        }

        protected override void Init()
        {
            // The cached selection is refreshed before base.Init and SetActiveElement run, because
            // both element creation and scrolling read these fields.
            gameMode = Settings.GameSettings.Instance.levelSettings.GameMode;
            gameDifficulty = Settings.GameSettings.Instance.levelSettings.GameDifficulty;
            vehicleType = Settings.GameSettings.Instance.levelSettings.VehicleType;
            base.Init();
            // Runs after base.Init because it reads grids to work out the page size.
            SetActiveElement();
        }

        /// <summary>
        /// Scrolls the list to the page of the last level before the first locked one.
        /// </summary>
        protected virtual void SetActiveElement()
        {
            List<LevelScoreData> levels = LevelScoreDataManager.Instance.LoadModeScores(gameMode, gameDifficulty, vehicleType);
            if (levels != null)
            {
                // The search starts at index 1, so a locked first level, or no locked level at
                // all, falls through to page 0.
                for (int i = 1; i < levels.Count; i++)
                {
                    //scroll to the level preceding the first locked level
                    if (levels[i].LevelState == LevelState.Locked)
                    {
                        // The capacity check avoids dividing by zero. If there is no usable grid,
                        // the method returns without scrolling.
                        if (grids.Count > 0 && grids[0].GridCapacity != 0)
                        {
                            //divide page to the number of buttons 
                            int pageNumber = ( (i-1) / (grids[0].GridCapacity));
                            // Example: with 6 buttons per page and the first locked level at index
                            // 7, (7 - 1) / 6 = 1, so page 1 is shown, which holds index 6, the
                            // last unlocked level.
                            list.SetCurrentElement(pageNumber);
                        }
                        return;
                    }
                }
            }

            //otherwise scroll to the first page
            list.SetCurrentElement(0);
        }
        #endregion

        #region Instantiating & loading

        private void InstantiateElementPool()
        {
            for (int i = listElements.Count; i < maxElementCount; i++)
            {
                // Each clone is parented under this list at its local origin and stays
                // inactive-agnostic until CreateElementsForList turns it on.
                T level = GameObject.Instantiate(listElement.gameObject).GetComponent<T>();
                level.transform.parent = transform;
                level.transform.localPosition = Vector3.zero;
                listElements.Add(level);
            }
        }

        /// <summary>
        /// Updates the maximum element count with the number of levels for the given mode, difficulty and vehicle type.
        /// </summary>
        private void LoadLevelData(GameMode gameMode, GameDifficulty gameDifficulty, VehicleType vehicleType)
        {
            List<LevelScoreData> levels = LevelScoreDataManager.Instance.LoadModeScores(gameMode, gameDifficulty, vehicleType);
            // Mathf.Max keeps the largest count seen across all calls.
            maxElementCount = Mathf.Max(maxElementCount, levels.Count);
        }

        /// <summary>
        /// Creates the elements of the list from the pooled level buttons.
        /// </summary>
        protected override GameObject[] CreateElementsForList()
        {
            GameObject[] objects = null;

            // Level names come from the mode alone, while scores depend on mode, difficulty and
            // vehicle. The i-th name, the i-th score entry and the i-th pooled button form one
            // list element.
            string[] names = LevelDataManager.Instance.GetLevelList(gameMode);
            // A missing name list or score list returns null instead of an array.
            if (names == null) return null;

            objects = new GameObject[names.Length];

            List<LevelScoreData> levels = LevelScoreDataManager.Instance.LoadModeScores(gameMode, gameDifficulty, vehicleType);
            if (levels != null)
            {
                for (int i = 0; i < names.Length; i++)
                {
                    // The button is activated before CreateElement fills it, because ResetElements
                    // left it inactive.
                    listElements[i].gameObject.SetActive(true);
                    objects[i] = CreateElement(names[i], listElements[i], levels[i]);
                }
            }
            else
            {
                return null;
            }

            return objects;
        }

        protected abstract GameObject CreateElement(string name, T button, LevelScoreData data);

        /// <summary>
        /// Returns every pooled button under this transform at the origin, hidden, and detaches its
        /// collider from the list so that only buttons rebuilt by the next Init are wired to it.
        /// </summary>
        protected void ResetElements()
        {
            for (int i = 0; i < listElements.Count; i++)
            {
                listElements[i].transform.parent = transform;
                listElements[i].transform.localPosition = Vector3.zero;
                listElements[i].gameObject.SetActive(false);

                list.RemoveColliderEvents(listElements[i].observerCollider);
            }
        }
        #endregion

        protected override void ClearList()
        {
            // The pool is reset before the base clear runs.
            ResetElements();

            base.ClearList();
        }

        /// <summary>
        /// Gets the bounds of the list element.
        /// Used to calculate padding between elements.
        /// </summary>
        protected override Bounds GetBounds()
        {
            // A live instance is preferred over the prefab when measuring bounds. The prefab is
            // used only before the pool exists.
            if (listElements.Count > 0)
            {
                return listElements[0].GetComponent<BoundsObject>().Bounds;
            }

            return listElement.GetComponent<BoundsObject>().Bounds;
        }
    }
