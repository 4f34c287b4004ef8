/*
 * Shows or hides an object depending on whether a level follows the current one in the active game
 * mode. It re-evaluates each time GameManager reports a level loaded, so nothing is set before the
 * first LevelLoaded event.
 */
using UnityEngine;
using ParkingGame.Gameplay;

public class ShowElementWithNextLevelAvailable : MonoBehaviour
{
    public bool stateWithNextLevelAvailable = false;

    void Awake()
    {
        GameManager.Instance.LevelLoaded += HandleLevelLoaded;
    }

    void OnDestroy()
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.LevelLoaded -= HandleLevelLoaded;
        }
    }

    void HandleLevelLoaded()
    {
        SetState();
    }

    void Init()
    {
        SetState();
    }

    void SetState()
    {
        SetState(NextLevelExists());
    }

    /// <summary>
    /// A local copy of the current mode is passed by ref, so GetNextLevelName can change it without
    /// touching the settings. A null or empty name means no next level.
    /// </summary>
    private bool NextLevelExists()
    {
        GameMode tmpGameMode = Settings.GameSettings.Instance.levelSettings.GameMode;
        return !string.IsNullOrEmpty(GameManager.Instance.GetNextLevelName(ref tmpGameMode, GameManager.Instance.LevelIndex));
    }

    void SetState(bool conditionMet)
    {
        if (conditionMet)
        {
            this.gameObject.SetActive(stateWithNextLevelAvailable);
        }
        else
        {
            this.gameObject.SetActive(!stateWithNextLevelAvailable);
        }
    }
}
