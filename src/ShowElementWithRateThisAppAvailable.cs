/*
 * Shows or hides an object by a rate-this-app availability flag, waiting for application
 * initialization before the first check and re-checking on each enable afterwards. The
 * availability value is fixed to false in SetState, so the element ends up active exactly when
 * stateWithRateThisApp is false.
 */
using UnityEngine;

public class ShowElementWithRateThisAppAvailable : MonoBehaviour
{
    // should the element be active when rating the app is available, or when it is not?
    public bool stateWithRateThisApp = true;

    /// <summary>
    /// The plugin events are detached again in OnDestroy so their callbacks never reach a destroyed
    /// component.
    /// </summary>
    void Awake()
    {
        PluginManager.RateThisAppSuccessEvent += HandleRateThisAppSuccessEvent;
        PluginManager.RateThisAppFailEvent += HandleRateThisAppFailEvent;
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
        PluginManager.RateThisAppSuccessEvent -= HandleRateThisAppSuccessEvent;
        PluginManager.RateThisAppFailEvent -= HandleRateThisAppFailEvent;
        ApplicationInitialization.InitializedEvent -= Init;
    }

    void Init()
    {
        ApplicationInitialization.InitializedEvent -= Init;

        SetState();
    }

    void SetState()
    {
        bool rateThisAppAvailable = false;

        SetState(rateThisAppAvailable);
    }

    /// <summary>
    /// True selects stateWithRateThisApp and false its opposite.
    /// </summary>
    void SetState(bool elementState)
    {
        if (elementState)
        {
            this.gameObject.SetActive(stateWithRateThisApp);
        }
        else
        {
            this.gameObject.SetActive(!stateWithRateThisApp);
        }
    }

    void HandleRateThisAppFailEvent()
    {

    }

    void HandleRateThisAppSuccessEvent()
    {

    }
}
