/*
 * Shows or hides an object by comparing the player's count of one game item with requiredCount.
 * The count is read after initialization, and on each enable once initialized. It is also read
 * whenever StoreManager reports that item bought or used; events for other items are ignored.
 */
using UnityEngine;
using IAP;

public class ShowElementWithGameItemCount : MonoBehaviour
{
    public GameItemID itemID;
    public int requiredCount = 1;
    // should the element be active when item count is at least [requiredCount], or when it is lower?
    public bool stateWithRequiredCount = true;

    void Awake()
    {
        StoreManager.Instance.GameItemPurchased += HandleGameItemCountChange;
        StoreManager.Instance.GameItemUsed += HandleGameItemCountChange;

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
        StoreManager.Instance.GameItemPurchased -= HandleGameItemCountChange;
        StoreManager.Instance.GameItemUsed -= HandleGameItemCountChange;
    }

    void Init()
    {
        ApplicationInitialization.InitializedEvent -= Init;

        SetState();
    }

    /// <summary>
    /// The parameter shadows the field, so this.itemID is needed to compare against the configured
    /// item.
    /// </summary>
    void HandleGameItemCountChange(GameItemID itemID)
    {
        if (itemID == this.itemID)
        {
            SetState();
        }
    }

    /// <summary>
    /// With requiredCount 1, a count of 0 gives false and so !stateWithRequiredCount. A count of 1
    /// or more gives stateWithRequiredCount.
    /// </summary>
    void SetState()
    {
        SetState(StoreManager.Instance.GetGameItemCount(itemID) >= requiredCount);
    }

    void SetState(bool elementState)
    {
        if (elementState)
        {
            this.gameObject.SetActive(stateWithRequiredCount);
        }
        else
        {
            this.gameObject.SetActive(!stateWithRequiredCount);
        }
    }
}
