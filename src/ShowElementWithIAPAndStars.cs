/*
 * Extends the IAP visibility check so an item also counts as available once the player holds
 * enough stars, and reacts to items unlocked with stars.
 */
using UnityEngine;
using IAP;

public class ShowElementWithIAPAndStars : ShowElementWithIAP
{
    protected override void Awake()
    {
        StoreManager.Instance.ItemUnlockedWithStars += HandleItemUnlockedWithStars;
        base.Awake();
    }

    protected override void OnDestroy()
    {
        if (StoreManager.Instance != null)
        {
            StoreManager.Instance.ItemUnlockedWithStars -= HandleItemUnlockedWithStars;
        }
        base.OnDestroy();
    }

    /// <summary>
    /// An unrelated unlock falls back to the full check, so a bought or affordable item keeps its
    /// state.
    /// </summary>
    void HandleItemUnlockedWithStars(IAPItemID item)
    {
        bool active = item == itemID;
        if (!active)
        {
            active = StoreManager.Instance.ItemDependencyCheck(itemID, item);
        }

        SetState(active || StoreCheck());
    }

    /// <summary>
    /// A negative required star count means stars cannot unlock the item. For example, required 10
    /// with 12 stars held gives true even without a purchase.
    /// </summary>
    protected override bool StoreCheck()
    {
        int star = StoreManager.Instance.GetRequiredStarCount(itemID);
        if (star >= 0)
        {
            return base.StoreCheck() || StoreManager.Instance.GetCurencyStarCount() >= star;
        }
        else
        {
            return base.StoreCheck();
        }
    }
}
