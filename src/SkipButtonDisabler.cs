/*
 * Sets a skip element's active state from whether the level after the current one is unlocked.
 * This is re-evaluated when GameManager finishes a game or reloads level data, both of which call
 * the same handler.
 */
using UnityEngine;
using ParkingGame;
using ParkingGame.Gameplay;


public class SkipButtonDisabler : MonoBehaviour
{
    public bool state = false;

    void Awake()
    {
        GameManager.Instance.GameFinished += HandleLevelDataReloaded;
        GameManager.Instance.LevelDataReloaded += HandleLevelDataReloaded;
    }

    void OnDestroy()
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.LevelDataReloaded -= HandleLevelDataReloaded;
            GameManager.Instance.GameFinished -= HandleLevelDataReloaded;
        }
    }
    /// <summary>
    /// An unlocked next level gives state and a locked one !state. On the last level the element
    /// also gets state. For example, LevelIndex 4 with 5 scores makes index 5 out of range.
    /// </summary>
    void HandleLevelDataReloaded()
    {
        int currentLevel = GameManager.Instance.LevelIndex;
        if (currentLevel + 1 < GameManager.Instance.CurrentModeScoreData.Count)
        {
            if (GameManager.Instance.CurrentModeScoreData[currentLevel + 1].LevelState != ParkingGame.Scoring.LevelState.Locked)
            {
                this.gameObject.SetActive(state);
            }
            else
            {
                this.gameObject.SetActive(!state);
            }
        }
        else
            this.gameObject.SetActive(state);
    }
}
