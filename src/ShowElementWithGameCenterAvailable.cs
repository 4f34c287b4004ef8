/*
 * Activates or deactivates a game object according to LeaderboardManager's leaderboard
 * availability, with stateWithGameCenter choosing which answer means active. Before application
 * initialization, Awake only subscribes Init, which unsubscribes itself and applies the state
 * once.
 */
using UnityEngine;

public class ShowElementWithGameCenterAvailable : MonoBehaviour
{
    // should the element be active when leaderboards are available, or when they are not?
    public bool stateWithGameCenter = true;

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
        // we need to check this as a first time run tutorial will hit this point twice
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

    /// <summary>
    /// Availability is read fresh each time, so re-enabling the object picks up changes made while
    /// it was inactive.
    /// </summary>
    void SetState()
    {
        SetState(LeaderboardManager.Instance.IsLeaderboardsAvailable());
    }

    void SetState(bool elementState)
    {
        if (elementState)
        {
            this.gameObject.SetActive(stateWithGameCenter);
        }
        else
        {
            this.gameObject.SetActive(!stateWithGameCenter);
        }
    }
}
