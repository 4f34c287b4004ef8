/*
 * A single level tile in the level list that shows the level number, a vehicle icon, up to three
 * stars, the best score and the best time. Its State setter enables the matching state object, and
 * its LevelName setter parses the number and picks the vehicle icon from the game configuration.
 * Releasing the button opens the unlock menu for a locked level; otherwise it stores the level
 * name in the settings and loads the game scene. A pair of store handlers can be attached so that
 * a successful purchase unlocks all levels.
 */
using IAP;
using ParkingGame.GameConfiguration;
using ParkingGame.Levels;
using ParkingGame.Scoring;
using System.Collections;
using UnityEngine;

public class LevelButton : Button, ILevelButton
{
    [System.Serializable]
    public class CarIcon
    {
        public VehicleType vehicle;
        public GameObject icon;
    }

    public CarIcon[] icons;
    /// <summary>
    /// Indexed by the LevelState value, so it needs one entry for every state value that is
    /// assigned.
    /// </summary>
    public GameObject[] stateParent = new GameObject[3];
    public GameObject[] stars = new GameObject[3];

    public exSpriteFont levelNumber;
    public exSpriteFont levelNumberSmall;
    public exSpriteFont levelScore;
    public exSpriteFont levelTime;

    private int starsScore;
    private string levelName;
    private int score;
    private LevelState state = default(LevelState);
    private int starCount;

    /// <summary>
    /// The number parsed from the level name, or -1 when the name has no number. It is the value
    /// passed to the unlock menu.
    /// </summary>
    private int levelID = -1;

    public LevelState State
    {
        get
        {
            return state;
        }
        set
        {
            // Every state object is hidden first so that only the new state's object remains
            // visible.
            DisableStates();

            state = value;

            stateParent[(int)state].SetActive(true);

            // For a locked state this hides all stars. A later StarCount assignment can turn them
            // back on.
            SetLevelData();
        }
    }

    public string LevelName
    {
        get
        {
            return levelName;
        }
        set
        {
            // levelName is stored before parsing because SetCarIcon reads LevelName.
            levelName = value;
            int levelId;
            // Removes "level" and parses the rest. For example, "level12" gives ID 12 and the text
            // "12", while a name with no number gives ID -1 and shows the raw name.
            if (int.TryParse(levelName.Replace("level", string.Empty), out levelId))
            {
                levelID = levelId;
                levelNumber.text = levelId.ToString();
                SetCarIcon(levelId);
            }
            else
            {
                levelID = -1;
                levelNumber.text = levelName;
                SetCarIcon(0);
            }

            if (levelNumberSmall != null)
            {
                levelNumberSmall.text = levelNumber.text;
            }

            levelNumber.UpdateMesh(levelNumber.meshFilter.sharedMesh);
        }
    }

    /// <summary>
    /// Sets the time.
    /// </summary>
    public float Time
    {
        set
        {
			if (levelTime != null)
			{
				levelTime.text = TextUtils.TimeFormater(value);
                levelTime.UpdateMesh(levelTime.meshFilter.sharedMesh);
                // A time of 0 is treated as "no best time", and the label is disabled.
                if (value == 0)
                {
                        levelTime.enabled = false;
                }
                else
                {
                        levelTime.enabled = true;
                }
            }
        }
    }

    public int Score
    {
        get { return score; }
        set 
        { 
            score = value;

			if (levelScore != null)
			{
				levelScore.text = TextUtils.IntFormater(value);
                levelScore.UpdateMesh(levelScore.meshFilter.sharedMesh);
                // A best score of 0 hides the label, in the same way as the time.
                if (value == 0)
                {
                    levelScore.enabled = false;
                }
                else
                {
                    levelScore.enabled = true;
                }
            }
        }
    }

    public int StarCount
    {
        get { return starCount; }
        set 
        { 
            starCount = value; 
            SetStarCount(value);
        }
    }

    private void OnDestroy()
    {
        ChangeInAppHAndlersAttachment(false);
    }

    private void SetStarCount(int value)
    {
        for (int i = 0; i < stars.Length; i++)
        {
            // Turns on the first value stars. For example, a value of 2 turns on stars 0 and 1,
            // and a value of 0 turns on none.
            stars[i].SetActive(i < value);
        }
    }

    private void SetCarIcon(int levelIndex)
    {
        // The icon is chosen from the level's configured vehicle, not from the argument. The
        // vehicle selected in the settings is used only as the last fallback.
        VehicleType vehicle = GetVehicleType(LevelName, Settings.GameSettings.Instance.levelSettings.VehicleType);
        for (int i = 0; i < icons.Length; ++i)
        {
            if (icons[i].icon)
            {
                icons[i].icon.SetActive(icons[i].vehicle == vehicle);
            }
        }
    }

    private VehicleType GetVehicleType(string levelName, VehicleType defaultVehicleType)
    {
        GameModeConfig modeConfig = GameConfigDataManager.Instance.ModeConfig;
        if (modeConfig != null)
        {
            ModeLevelConfig levelConfig = null;
            // The lookup tries the per-level config entry first, then the mode-wide vehicle, then
            // the default. Enum.IsDefined skips config values that are not real VehicleType
            // members.
            if (modeConfig.LevelsConfig != null && modeConfig.LevelsConfig.TryGetValue(levelName, out levelConfig) && System.Enum.IsDefined(typeof(VehicleType), levelConfig.VehicleType))
            {
                return levelConfig.VehicleType;
            }
            if (System.Enum.IsDefined(typeof(VehicleType), modeConfig.VehicleType))
            {
                return modeConfig.VehicleType;
            }
        }

        return defaultVehicleType;
    }

    protected override void OnButtonUp()
    {
        // A locked level opens the unlock menu with the parsed ID. Only an unlocked level loads,
        // and only then does the base release handling run.
        if(state == LevelState.Locked)
        {
            ChangeInAppHAndlersAttachment(true);
            UnlockLevel.Instance.OpenMenu(levelID);
        }
        else
        {
            LoadLevel();

            base.OnButtonUp();
        }       
    }

    public void LoadLevel()
    {
        // The chosen level is passed to the game scene through the shared settings before the
        // scene loads.
        Settings.GameSettings.Instance.levelSettings.LevelName = LevelName;

        ParkingGame.Levels.LevelLoader.LoadLevel(UnitySceneManager.GameSceneName);
    }

    private void HandleStoreManagerInstanceInAppPurchuaseFail(string obj)
    {
        // The handlers are detached on failure as well as on success, so each attach covers one
        // purchase result.
        ChangeInAppHAndlersAttachment(false);
        Debug.Log("In APP: FAIL");
    }

    private void HandleStoreManagerInstanceInAppPurchuaseSuccess(string obj)
    {
        Debug.Log("In APP: SUCCESS");
        ChangeInAppHAndlersAttachment(false);
        ParkingGame.Scoring.LevelScoreDataManager.Instance.UnlockAllLevels();
    }

    /// <summary>
    /// Passing true subscribes both store handlers and passing false removes them. Calls should be
    /// paired so that the handlers are not added twice.
    /// </summary>
    public void ChangeInAppHAndlersAttachment(bool attachmentState)
    {
        if (attachmentState)
        {
            StoreManager.Instance.InAppPurchuaseSuccess += HandleStoreManagerInstanceInAppPurchuaseSuccess;
            StoreManager.Instance.InAppPurchuaseFail += HandleStoreManagerInstanceInAppPurchuaseFail;
        }
        else
        {
            StoreManager.Instance.InAppPurchuaseSuccess -= HandleStoreManagerInstanceInAppPurchuaseSuccess;
            StoreManager.Instance.InAppPurchuaseFail -= HandleStoreManagerInstanceInAppPurchuaseFail;
        }
    }

    private IEnumerator WaitAndLoadLevel()
    {
        yield return new WaitForSeconds(0.5f);
    }
    
    private void SetLevelData()
    {
        if (state == LevelState.Locked)
        {
            for (int i = 0; i < stars.Length; ++i)
            {
                stars[i].SetActive(false);
            }
        }
    }

    private void DisableStates()
    {
        foreach (GameObject go in stateParent)
        {
            go.SetActive(false);
        }
    }
}
