/*
 * Shows or hides an object according to whether an in-app item, or an item it depends on, has been
 * bought. StoreCheck is virtual, so subclasses can widen the condition; it runs on Awake, on each
 * enable and once after initialization. Purchase events only ever switch the element to its
 * purchased state and never back.
 */
using UnityEngine;

public class ShowElementWithIAP : MonoBehaviour
{
    public IAP.IAPItemID itemID;
    public bool stateWithIAP;
    /// <summary>
    /// Passed straight to StoreManager's purchase check along with itemID.
    /// </summary>
    public bool xmlControlled = false;

    protected virtual void Awake()
    {
        IAP.StoreManager.Instance.InAppPurchuaseSuccess += HandleStoreManagerInstanceInAppPurchuaseSuccess;
        if (ApplicationInitialization.IsInitialized)
        {
            Init();
        }
        else
        {
            SetState(StoreCheck());
            ApplicationInitialization.InitializedEvent += Init;
        }
    }

    protected void OnEnable()
    {
        SetState(StoreCheck());
    }

    protected virtual void OnDestroy()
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

        SetState(StoreCheck());
    }

    protected void SetState(bool inAppState)
    {
        if (inAppState)
        {
            this.gameObject.SetActive(stateWithIAP);
        }
        else
        {
            this.gameObject.SetActive(!stateWithIAP);
        }
    }

    protected virtual bool StoreCheck()
    {
        return IAP.StoreManager.Instance.ItemOrDependenciesPurchaseCheck(itemID, xmlControlled);
    }

    /// <summary>
    /// A purchase matches when its ID equals itemID by name, or when StoreManager reports itemID as
    /// depending on the purchased item. Enum.Parse throws when purchasedID is not an IAPItemID
    /// name. A non-matching purchase leaves the current state untouched.
    /// </summary>
    void HandleStoreManagerInstanceInAppPurchuaseSuccess(string purchasedID)
    {
        bool active = itemID.ToString() == purchasedID;
        if (!active)
        {
            IAP.IAPItemID iapItemIDType = (IAP.IAPItemID)System.Enum.Parse(typeof(IAP.IAPItemID), purchasedID);
            active = IAP.StoreManager.Instance.ItemDependencyCheck(itemID, iapItemIDType);
        }
        if (active)
        {
            SetState(true);
        }
    }
}
