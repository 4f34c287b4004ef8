/*
 * Shows or hides an object depending on whether any item in itemIDList, or anything one of them
 * depends on, has been bought. The check runs on Awake, on each enable and once after
 * initialization. A purchase event can only switch the element to its purchased state. An empty
 * list always yields the not-purchased state, !stateWithIAP.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Show element with consumable/non-consumable IAP.
/// </summary>
public class ShowElementWithIAPList : MonoBehaviour
{
    public List<IAP.IAPItemID> itemIDList = new List<IAP.IAPItemID>();
    public bool stateWithIAP;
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

    /// <summary>
    /// The loop stops at the first purchased item, so checkCount is only ever 0 or 1 and works as a
    /// found flag.
    /// </summary>
    protected virtual bool StoreCheck()
    {
        int checkCount = 0;
        for (int i = 0; i < itemIDList.Count; i++)
        {
            if (IAP.StoreManager.Instance.ItemOrDependenciesPurchaseCheck(itemIDList[i], xmlControlled))
            {
                checkCount++;
                break;
            }
        }

        if (checkCount > 0) return true;
        return false;
    }

    /// <summary>
    /// Matching goes in two passes. The first compares the purchase by name against every listed
    /// ID. Only if none matches does the second ask StoreManager whether any listed item depends on
    /// the parsed purchase. Enum.Parse throws for an ID that is not an IAPItemID name, and it runs
    /// only when the name pass fails.
    /// </summary>
    void HandleStoreManagerInstanceInAppPurchuaseSuccess(string purchasedID)
    {
        bool active = false;
        for (int i = 0; i < itemIDList.Count; i++)
        {
            if (itemIDList[i].ToString() == purchasedID)
            {
                active = true;
                break;
            }
        }

        if (!active)
        {
            IAP.IAPItemID iapItemIDType = (IAP.IAPItemID)System.Enum.Parse(typeof(IAP.IAPItemID), purchasedID);
            int checkCount = 0;
            for (int i = 0; i < itemIDList.Count; i++)
            {
                if (IAP.StoreManager.Instance.ItemDependencyCheck(itemIDList[i], iapItemIDType))
                {
                    checkCount++;
                    break;
                }
            }
            if (checkCount > 0)
            {
                active = true;
            }
            else
            {
                active = false;
            }
        }
        if (active)
        {
            SetState(true);
        }
    }
}
