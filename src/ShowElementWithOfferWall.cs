/*
 * Shows or hides an object according to StoreManager's offer-wall availability, with
 * stateWithOfferWall choosing which answer means active. Besides initialization and enabling, it
 * re-checks on every ApplicationInitialization.Refresh event. That subscription stays in place
 * from Awake until the object is destroyed.
 */
using UnityEngine;

public class ShowElementWithOfferWall : MonoBehaviour
{
    // should the element be active when the offer wall is available, or when it is not?
    public bool stateWithOfferWall = true;

    void Awake()
    {
        ApplicationInitialization.Refresh += SetState;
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
        ApplicationInitialization.Refresh -= SetState;
    }

    void Init()
    {
        ApplicationInitialization.InitializedEvent -= Init;

        SetState();
    }

    void SetState()
    {
        SetState(IAP.StoreManager.Instance.IsOfferWallAvailable());
    }

    /// <summary>
    /// With stateWithOfferWall true, an unavailable wall deactivates the element, so the default
    /// setting hides it until the store reports a wall.
    /// </summary>
    void SetState(bool wallEnabled)
    {
        if (wallEnabled)
        {
            this.gameObject.SetActive(stateWithOfferWall);
        }
        else
        {
            this.gameObject.SetActive(!stateWithOfferWall);
        }
    }
}
