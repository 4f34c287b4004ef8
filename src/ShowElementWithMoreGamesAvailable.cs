/*
 * Decides whether a more-games element appears, combining AdManager's availability answer with a
 * progress gate read from remote parameters. Inside a level, where GameManager exists, the gate is
 * the level-failed counter. Outside a level, it is the number of starred, unlocked levels in the
 * first configured game mode. The check runs once after initialization and on each enable
 * afterwards.
 */
using UnityEngine;
using System.Collections.Generic;
using ParkingGame.Gameplay;
using ParkingGame.Scoring;
using ParkingGame.GameConfiguration;

public class ShowElementWithMoreGamesAvailable : MonoBehaviour
{
    // should the element be active when more games are available, or not?
    public bool stateWithMoreGames = true;

    void Awake()
    {
        if (ApplicationInitialization.IsInitialized)
        {
            Init();
        }
        else
        {
            ApplicationInitialization.InitializedEvent += Init;
        }
    }

    void OnEnable()
    {
        if (ApplicationInitialization.IsInitialized)
        {
            SetState();
        }
    }

    void OnDestroy()
    {
        ApplicationInitialization.InitializedEvent -= Init;
    }

    void Init()
    {
        ApplicationInitialization.InitializedEvent -= Init;

        SetState();
    }

    void SetState()
    {
        SetState(AdManager.IsMoreGamesAvailable());
    }

    /// <summary>
    /// When the gate is not met, the object is always deactivated, whatever elementState and
    /// stateWithMoreGames say. Only a met gate lets stateWithMoreGames pick between the two
    /// answers.
    /// </summary>
    void SetState(bool elementState)
    {
        // With GameManager present, the failed counter must reach the remote
        // LEVEL_FAILED_TO_SHOW_CP value, 5 if not set. For example, 4 failures keep the element
        // hidden.
        if (GameManager.Instance != null)
        {
            //Level Failed Case
            if (GameManager.Instance.getLevelFailedCounter() >= PluginManagerUtil.GetRemoteParameterInt("LEVEL_FAILED_TO_SHOW_CP", 5))
            {
                if (elementState)
                {
                    this.gameObject.SetActive(stateWithMoreGames);
                }
                else
                {
                    this.gameObject.SetActive(!stateWithMoreGames);
                }
            }
            else
            {
                this.gameObject.SetActive(false);
            }
        }
        else
        {
            // Only the mode equal to GameModeOrder[0] is counted, with scores loaded for the
            // current difficulty and that mode's vehicle. A level counts when it is not Locked and
            // has at least one star.
            int levelPassed = 0;
            foreach (KeyValuePair<GameMode, GameModeConfig> kp in GameConfigDataManager.Instance.Config.ModeConfigs)
            {
                if (kp.Key == GameConfigDataManager.Instance.Config.GameModeOrder[0])
                {
                    List<LevelScoreData> scoreDataList = LevelScoreDataManager.Instance.LoadModeScores(kp.Key, Settings.GameSettings.Instance.levelSettings.GameDifficulty, kp.Value.VehicleType);
                    if (scoreDataList != null)
                    {
                        foreach (LevelScoreData scoreData in scoreDataList)
                        {
                            if (scoreData.LevelState != LevelState.Locked && scoreData.StarCount > 0)
                            {
                                levelPassed = levelPassed + 1;
                            }
                        }
                    }
                }
            }

            // LEVEL_PASSED_TO_SHOW_CP defaults to 0, so with no remote value any count, including
            // zero, passes the gate.
            if (levelPassed >= PluginManagerUtil.GetRemoteParameterInt("LEVEL_PASSED_TO_SHOW_CP", 0))
            {
                if (elementState)
                {
                    this.gameObject.SetActive(stateWithMoreGames);
                }
                else
                {
                    this.gameObject.SetActive(!stateWithMoreGames);
                }
            }
            else
            {
                this.gameObject.SetActive(false);
            }
        }
    }
}
