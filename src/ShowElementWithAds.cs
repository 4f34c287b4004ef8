/*
 * Keeps a game object's active state in line with whether ads are shown. AdManager.ShowAdsCheck is
 * read on Awake, on each enable, once after application initialization, and after every successful
 * in-app purchase. stateWithAds decides which answer means active.
 */
using UnityEngine;

public class ShowElementWithAds : MonoBehaviour
{
    // should the element be active when ads are on, or of?
    public bool stateWithAds = false;

    /// <summary>
    /// The purchase handler is attached before the initialization check, so a purchase at any time
    /// re-evaluates. Until initialization, the current ad check is applied once, and Init
    /// re-applies it later.
    /// </summary>
    void Awake()
    {
        IAP.StoreManager.Instance.InAppPurchuaseSuccess += HandleStoreManagerInstanceInAppPurchuaseSuccess;
        if (ApplicationInitialization.IsInitialized)
        {
            Init();
        }
        else
        {
            SetState(AdManager.ShowAdsCheck());
            ApplicationInitialization.InitializedEvent += Init;
        }
    }

    void OnEnable()
    {
        SetState(AdManager.ShowAdsCheck());
    }

    void OnDestroy()
    {
        if (IAP.StoreManager.Instance != null)
        {
            IAP.StoreManager.Instance.InAppPurchuaseSuccess -= HandleStoreManagerInstanceInAppPurchuaseSuccess;
        }
        ApplicationInitialization.InitializedEvent -= Init;
    }

    void Init()
    {
        ApplicationInitialization.InitializedEvent -= Init;

        SetState(AdManager.ShowAdsCheck());
    }

    /// <summary>
    /// True from ShowAdsCheck gives stateWithAds and false gives its opposite. With stateWithAds
    /// false, the element shows only once ads are off.
    /// </summary>
    void SetState(bool inAppState)
    {
        if (inAppState)
        {
            this.gameObject.SetActive(stateWithAds);
        }
        else
        {
            this.gameObject.SetActive(!stateWithAds);
        }
    }

    void HandleStoreManagerInstanceInAppPurchuaseSuccess(string itemID)
    {
        SetState(AdManager.ShowAdsCheck());
    }
}
