/*
 * A mission tile in the mission list that shows the level number, a description, distance, reward,
 * stars, best score and best time, with state objects for locked, unlocked, selected and medal
 * levels. Awake caches each label's sprite font so that turnOnHighlight can recolour them
 * together. A click goes one of three ways: if a remote pref marks the level unlocked for the
 * current difficulty, the tile becomes the highlighted mission; if the tile is locked, the
 * currency menu opens for the level's vehicle; otherwise a "drive previous levels first" popup
 * appears and hides itself on a timer. The remaining members switch state objects, stars, reward
 * display and background colour from the star count and level state.
 */
using IAP;
using ParkingGame;
using ParkingGame.GameConfiguration;
using ParkingGame.Gameplay;
using ParkingGame.Levels;
using ParkingGame.Scoring;
using PluginAgents;
using System;
using System.Collections;
using UnityEngine;
using View.Common;

namespace ParkingGame.Levels
{
public class MissionButton : Button, ILevelButton
{
    [Serializable]
    public class CarIcon
    {
        public VehicleType vehicle;
        public GameObject icon;
    }

    public GameObject[] stars = new GameObject[3];
    public GameObject[] stateParent = new GameObject[3];
    public GameObject tick;
    [Space]
    public GameObject[] buttonStatesArray = new GameObject[7];
    public GameObject isLevelActive;
    public GameObject levelLockedObject;
    public GameObject starsOff;
     private exSpriteFont levelNumber_font;
     private exSpriteFont levelScore_font;
     private exSpriteFont levelTime_font;
     private exSpriteFont description_font;
     private exSpriteFont distance_font;
     private exSpriteFont reward_font;
    [Space]
    public exSpriteBorder background;
    public Color LockedColor;
    public Color UnlockedColor;
    public Color UnlockedMaxedColor;
    [Space]
    public Label levelNumber;
    public Label levelScore;
    public Label levelTime;
    public Label description;
    public Label distance;
    public Label reward;
    public GameObject rewardIcon;
    public GameObject DriveIcon;
    public GameObject DrivePreviousLevelsFirst;
    /// <summary>
    /// Cached in Awake from DrivePreviousLevelsFirst. It plays in reverse to show the popup and
    /// forward to hide it.
    /// </summary>
    private GameObjectAnimation drivePreviousLevelsAnimation;

    private missionButtonState activeButtonState;

    [Space]

    private int starsScore;
    private string levelName;
    private int score;
    private LevelState state = default;
    private int starCount;

    /// <summary>
    /// Holds the garage vehicle to restore when a purchase ends with nothing bought. It is reset to
    /// (VehicleType)(-1) once either purchase outcome is handled.
    /// </summary>
    private VehicleType previousGarageVehicle;

    public LevelState State
    {
        get
        {
            return state;
        }
        set
        {
            DisableStates();

            state = value;

            //Hide all states except locked, if it is level 1;
            if (stateParent.Length - 1 >= (int)state)
            {
                if (stateParent[(int)state] != null)
                    stateParent[(int)state].SetActive(true);                
            }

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
            levelName = value;

            int levelId;
            // Only the label text is set here: "level7" shows "7", and a name with no number shows
            // the name itself.
            if (int.TryParse(levelName.Replace("level", string.Empty), out levelId))
            {
                levelNumber.Text = levelId.ToString();
            }
            else
            {
                levelNumber.Text = levelName;
            }
        }
    }

    public string Description
    {
        set
        {
            if (description != null)
            {
                // An empty or null description hides the label and clears it, so no stale text
                // stays on a reused tile.
                if (string.IsNullOrEmpty(value))
                {
                    description.gameObject.SetActive( false );
                    description.Text = string.Empty;
                }
                else
                {
                    description.gameObject.SetActive(true);
                    description.Text = value;
                }
            }
        }
    }

    public int Reward
    {
        set
        {
            if ( reward != null )
            {
              // The reward is shown only for a positive reward on a level with no stars yet;
              // otherwise the tick replaces it. It reads starCount, so StarCount must be assigned
              // before Reward.
              if(value > 0 && starCount == 0)
                {
                    reward.gameObject.SetActive(true);
                    rewardIcon.SetActive(true);
                    if(tick != null)
                    {
                        tick.SetActive(false);
                    }
                    reward.Text = TextUtils.IntFormater(value);
                }
                else
                {
                    reward.gameObject.SetActive(false);
                    rewardIcon.SetActive(false);
                   
                    if (tick != null)
                    {
                        tick.SetActive(true);
                    }
                }
            }
        }
    }

    public float Distance
    {
        set
        {
            if ( distance != null )
            {
                distance.gameObject.SetActive(true);
                // Formatted with two decimals in the current culture. For example, 3.14159 shows
                // as "3.14".
                distance.Text = value.ToString( "F2" );
            }
        }
    }

    public float Time 
    {
        set
        {
			if ( levelTime != null )
			{
                levelTime.Text = TextUtils.TimeFormater(value);
                // A time of 0 counts as "not driven" and hides the label.
                if (value == 0)
                {
                    levelTime.gameObject.SetActive(false);
                }
                else
                {
                    levelTime.gameObject.SetActive(true);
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

			if ( levelScore != null )
			{
                levelScore.Text = TextUtils.IntFormater(value);
                // A score of 0 hides the label, in the same way as Time.
                if (value == 0)
                {
                    levelScore.gameObject.SetActive(false);
                }
                else
                {
                    levelScore.gameObject.SetActive(true);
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

    protected virtual void Awake()
    {
        base.Awake();
        // The popup starts hidden. OnButtonUp uses its active flag to tell whether the popup is
        // already showing.
        DrivePreviousLevelsFirst.SetActive(false);
        drivePreviousLevelsAnimation = DrivePreviousLevelsFirst.GetComponent<GameObjectAnimation>();

        // Each label is checked because any of them may be unassigned, and a null font is skipped
        // later by SetColorOnFont.
        if (levelNumber != null)
        {
            levelNumber_font = levelNumber.GetComponent<exSpriteFont>();
        }
        if (levelScore != null)
        {
            levelScore_font = levelScore.GetComponent<exSpriteFont>();
        }
        if (levelTime != null)
        {
            levelTime_font = levelTime.GetComponent<exSpriteFont>();
        }
        if (description != null)
        {
            description_font = description.GetComponent<exSpriteFont>();
        }
        if (distance != null)
        {
            distance_font = distance.GetComponent<exSpriteFont>();
        }
        if (reward != null)
        {
            reward_font = reward.GetComponent<exSpriteFont>();
        }
    }

    void OnDestroy()
    {

    }

    public void SetActiveState(missionButtonState missionButtonState)
    {
        // The enum value is used directly as the index into buttonStatesArray.
        SetActiveStateObject(true, (int)missionButtonState);

        if (missionButtonState == global::missionButtonState.unlockedSelected)
        {
            // A driven level hides the drive icon and keeps the reward icon only below three
            // stars. For example, 2 stars keeps the icon and 3 stars hides it. An undriven level
            // shows the drive icon, the reward icon and the reward label.
            if (starCount > 0)
            {
                DriveIcon.SetActive(false);
                rewardIcon.SetActive(true);
                if (starCount != 3)
                {
                    rewardIcon.SetActive(true);
                }
                else
                {
                    rewardIcon.SetActive(false);
                }
                reward.gameObject.SetActive(true);
            }
            else
            {
                DriveIcon.SetActive(true);
                rewardIcon.SetActive(true);
                reward.gameObject.SetActive(true);
            }
        }
    }

    public void SetInactiveState(missionButtonState missionButtonState)
    {
        // Hides only the one state object. Use DeactiveAllStates to clear them all.
        SetActiveStateObject(false, (int)missionButtonState);
    }

    public void DeactiveAllStates()
    {
        for (int i = 0; i < buttonStatesArray.Length; i++)
        {
            buttonStatesArray[i].SetActive(false);
        }
    }

    public void SetActiveStateObject(bool b, int i)
    {
        // An index past the end of the array, or an empty slot, does nothing.
        if (i < buttonStatesArray.Length)
        {
            if (buttonStatesArray[i] != null)
                buttonStatesArray[i].SetActive(b);
        }
    }

    private void SetStarCount(int value)
    {
        for (int i = 0; i < stars.Length; i++)
        {
            // Only the star at index value - 1 is lit: 2 lights only stars[1], and 0 lights none.
            // So each star object stands for a medal level, not a cumulative count.
            stars[i].SetActive(i == value -1);

            starsOff.SetActive(true);
        }

        // Any stars hide the reward label, and zero stars shows it. starsOff is turned off for any
        // value of zero or more and stays on only for a negative value.
        if (value > 0)
        {
            reward.gameObject.SetActive(false);
            starsOff.SetActive(false);
        }
        else if (value == 0)
        {
            reward.gameObject.SetActive(true);
            starsOff.SetActive(false);
        }
    }

    private VehicleType GetVehicleType(string levelName, VehicleType defaultVehicleType)
    {
        GameModeConfig modeConfig = GameConfigDataManager.Instance.ModeConfig;
        if (modeConfig != null)
        {
            ModeLevelConfig levelConfig = null;
            if (modeConfig.LevelsConfig != null && modeConfig.LevelsConfig.TryGetValue(levelName, out levelConfig) && Enum.IsDefined(typeof(VehicleType), levelConfig.VehicleType))
            {
                return levelConfig.VehicleType;
            }
            if (Enum.IsDefined(typeof(VehicleType), modeConfig.VehicleType))
            {
                return modeConfig.VehicleType;
            }
        }

        return defaultVehicleType;
    }

    protected override void OnButtonUp()
    {
        Debug.LogError(levelName.ToString());
        VehicleType vehicleType = GetVehicleType(levelName, (VehicleType)(-1));
       
        // The key joins the level name, "isLockedState" and the difficulty name, and a missing key
        // defaults to "blocked". Only the value "unlocked" makes the tile highlight and run the
        // base release.
        if (RemotePrefsAgent.GetString(LevelName + "isLockedState" + Settings.GameSettings.Instance.levelSettings.GameDifficulty.ToString(), "blocked") == "unlocked")
        {
            SetActiveLevel();
            Debug.LogError("button clicked");
            base.OnButtonUp();
            return;
        }

        // A locked level opens the currency menu for its vehicle. With no config entry, the
        // vehicle passed is (VehicleType)(-1).
        if (state == LevelState.Locked)
        {
            CurrencyMenus.OpenCommon(vehicleType);
            return;
        }

        // An unlocked level that the remote pref does not mark as unlocked shows the popup. While
        // the popup is visible, further clicks do nothing.
        if (!DrivePreviousLevelsFirst.active)
        {
            DrivePreviousLevelsFirst.SetActive(true);
            if(drivePreviousLevelsAnimation != null)
            {
                drivePreviousLevelsAnimation.PlayReverse();
            }
            // Started by name, so the string must match the coroutine method's name.
            StartCoroutine("HideDrivePreviousLevelsFirst");
            return;
        }
    }

    private IEnumerator HideDrivePreviousLevelsFirst()
    {
        // Realtime waits are not affected by Time.timeScale. The popup stays for 2 s, plays its
        // hide animation, and is hidden after 1 s more.
        yield return new WaitForSecondsRealtime(2f);
        if (drivePreviousLevelsAnimation != null)
            drivePreviousLevelsAnimation.Play();
        yield return new WaitForSecondsRealtime(1f);
        DrivePreviousLevelsFirst.SetActive(false);
    }

    /// <summary>
    /// The same as a click but without the remote-pref check or the popup: a locked level opens the
    /// currency menu, and any other level is highlighted and runs the base release.
    /// </summary>
    public void ClickButton()
    {
        VehicleType vehicleType = GetVehicleType(levelName, (VehicleType)(-1));
        if (state == LevelState.Locked)
        {
            CurrencyMenus.OpenCommon(vehicleType);
            return;
        }
        SetActiveLevel();
        Debug.LogError("button clicked");
        base.OnButtonUp();
    }

    public void SetActiveLevel()
    {
        Debug.LogError(levelName);
        // MissionsManager keeps track of which mission is highlighted, identified by the level
        // name.
        MissionsManager.instance.SetCurrentHighlightMission(levelName);
    }

    public void turnOnHighlight(bool b)
    {
        if (isLevelActive != null)
            isLevelActive.SetActive(b);

        // A highlighted tile paints every cached font white. Otherwise all the fonts take
        // LockedColor, whatever the level state.
        if (b)
        {
            SetColorOnFont(levelNumber_font, Color.white);
            SetColorOnFont(levelScore_font, Color.white);
            SetColorOnFont(levelTime_font, Color.white);
            SetColorOnFont(description_font, Color.white);
            SetColorOnFont(distance_font, Color.white);
            SetColorOnFont(reward_font, Color.white);
        }
        else
        {
            SetColorOnFont(levelNumber_font, LockedColor);
            SetColorOnFont(levelScore_font, LockedColor);
            SetColorOnFont(levelTime_font, LockedColor);
            SetColorOnFont(description_font, LockedColor);
            SetColorOnFont(distance_font, LockedColor);
            SetColorOnFont(reward_font, LockedColor);
        }
    }

    private void SetColorOnFont(exSpriteFont font, Color color)
    {
        if (font != null)
        {
            // Both gradient ends get the same colour, so the text is a flat colour.
            font.topColor = color;
            font.botColor = color;
        }
    }

    private void HandleNothingBought()
    {
        // Removes all three subscriptions, including HandleNothingBought from the vehicle-bought
        // event, so one outcome detaches both handlers. The garage vehicle is then set back to the
        // remembered one.
        CurrencyMenus.NothingBought -= HandleNothingBought;
        CurrencyMenus.SpecificGarageVehicleBought -= HandleSpecificGarageVehicleBought;
        CurrencyMenus.SpecificGarageVehicleBought -= HandleNothingBought;
        Garage.GarageConfigDataManager.Instance.Config.CurrentVehicleType = previousGarageVehicle;
        previousGarageVehicle = (VehicleType)(-1);
    }

    private void HandleSpecificGarageVehicleBought()
    {
        // After a purchase the bought vehicle stays current. The same three subscriptions are
        // removed and only the remembered vehicle is reset.
        CurrencyMenus.SpecificGarageVehicleBought -= HandleSpecificGarageVehicleBought;
        CurrencyMenus.SpecificGarageVehicleBought -= HandleNothingBought;
        CurrencyMenus.NothingBought -= HandleNothingBought;
        previousGarageVehicle = (VehicleType)(-1);
    }

    public void setProperStateDependOnStarsCount()
    {
        // Maps 0–3 stars to the unlocked, bronze, silver and gold states. Any other count leaves
        // the state objects unchanged.
        switch (starCount)
        {
            case 0:
                SetActiveState(missionButtonState.unlocked);
                break;

            case 1:
                SetActiveState(missionButtonState.unlockedDrivenBronze);
                break;

            case 2:
                SetActiveState(missionButtonState.unlockedDrivenSilver);
                break;

            case 3:
                SetActiveState(missionButtonState.unlockedDrivenGold);
                break;
        }
    }

    public void LoadLevel()
    {
        Settings.GameSettings.Instance.levelSettings.LevelName = LevelName;
        ParkingGame.Levels.LevelLoader.LoadLevel(UnitySceneManager.GameSceneName);
    }

    private void HandleStoreManagerInstanceInAppPurchuaseFail(string obj)
    {
        ChangeInAppHAndlersAttachment(false);
        Debug.Log("In APP: FAIL");
    }

    private void HandleStoreManagerInstanceInAppPurchuaseSuccess(string obj)
    {
        Debug.Log("In APP: SUCCESS");
        ChangeInAppHAndlersAttachment(false);
        ParkingGame.Scoring.LevelScoreDataManager.Instance.UnlockAllLevels();
    }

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

    private void SetProperBackgroundColorDependOnLevelState()
    {
        // Locked sets the locked background colour. Unlocked re-applies the stars, and with zero
        // stars SetStarCount(0) turns the reward label back on after it was hidden. Any other
        // state only hides the reward label.
        if (state == LevelState.Locked)
        {
            SetBackgroundButtonColor(LockedColor);
        }
        else if (state == LevelState.Unlocked)
        {
            if (StarCount > 0)
            {
                reward.gameObject.SetActive(false);

                SetStarCount(starCount);
            }
            else
            {
                reward.gameObject.SetActive(false);

                SetStarCount(0);
            }
        }
        else
        {
            reward.gameObject.SetActive(false);
        }
    }

    public void SetBlockingObjectOn(bool b)
    {
        levelLockedObject.SetActive(b);
    }

    private void SetBackgroundButtonColor(Color col)
    {
        background.color = col;
    }

    private void SetLevelData()
    {
        // A locked state turns off every star, which overrides anything SetStarCount showed
        // before.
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
        // Every state object is hidden before the State setter enables the new one.
        foreach (GameObject go in stateParent)
        {
            go.SetActive(false);
        }
    }
}
}
