/*
 * Switches a renderer between a normal and a disabled material. The normal material needs every
 * level of gameMode to be unlocked, or itemID (or an item it depends on) to be bought. The check
 * runs on Awake, on each enable, once after application initialization, and whenever the device
 * performance class changes. A purchase event first compares the purchased ID with itemID. The
 * object is never deactivated here; only its material changes.
 */
using UnityEngine;
using Performance;
using ParkingGame.Scoring;
using System.Collections.Generic;

public class ShowElementWithCarrerCompleted : MonoBehaviour
{
    public IAP.IAPItemID itemID;
    public bool stateWithIAP;
    public GameMode gameMode;
    public bool xmlControlled = false;
    List<LevelScoreData> CurrentModeScoreData;

    public Material dissabledMaterial;
    public Material normalMaterial;
    public DevicePerformanceClass performanceClass;

    protected void Awake()
    {
        IAP.StoreManager.Instance.InAppPurchuaseSuccess += HandleStoreManagerInstanceInAppPurchuaseSuccess;
        DevicePerformance.Instance.PerformanceClassChanged += HandlePerformanceClassChanged;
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

    private void HandlePerformanceClassChanged()
    {
        SetState(StoreCheck());
    }

    protected void OnEnable()
    {
        SetState(StoreCheck());
    }

    protected void OnDestroy()
    {
        if (IAP.StoreManager.Instance != null)
        {
            IAP.StoreManager.Instance.InAppPurchuaseSuccess -= HandleStoreManagerInstanceInAppPurchuaseSuccess;
        }
        ApplicationInitialization.InitializedEvent -= Init;
        DevicePerformance.Instance.PerformanceClassChanged -= HandlePerformanceClassChanged;
    }

    void Init()
    {
        ApplicationInitialization.InitializedEvent -= Init;

        SetState(StoreCheck());
    }

    /// <summary>
    /// True always puts normalMaterial back. False applies dissabledMaterial only when the device's
    /// PerformanceClass ranks above performanceClass, and otherwise leaves whatever material is
    /// already set.
    /// </summary>
    protected void SetState(bool inAppState)
    {
        if (inAppState)
        {
            gameObject.GetComponent<Renderer>().material = normalMaterial;
        }
        else
        {
            if (DevicePerformance.Instance.PerformanceClass > performanceClass)
            {
                gameObject.GetComponent<Renderer>().material = dissabledMaterial;
            }
        }
    }

    /// <summary>
    /// Scores are always loaded for Normal difficulty and Car0, whatever the player's settings.
    /// promotionCheck stays true only if no level is Locked, so an empty score list also counts as
    /// completed. For example, levels Unlocked, Unlocked, Locked give false, and the result then
    /// rests on the purchase check.
    /// </summary>
    protected bool StoreCheck()
    {
        this.CurrentModeScoreData = LevelScoreDataManager.Instance.LoadModeScores(this.gameMode, GameDifficulty.Normal, VehicleType.Car0);

        bool promotionCheck = true;
        for (int i = 0; i < this.CurrentModeScoreData.Count; i++)
        {
            if (this.CurrentModeScoreData[i].LevelState == LevelState.Locked)
            {
                promotionCheck = false;
            }
        }

        return promotionCheck || IAP.StoreManager.Instance.ItemOrDependenciesPurchaseCheck(itemID, xmlControlled);
    }

    /// <summary>
    /// Enum.Parse throws if purchasedID names no IAPItemID value. A purchase unrelated to itemID
    /// falls back to the full check, so a completed career or an owned item keeps its material.
    /// </summary>
    void HandleStoreManagerInstanceInAppPurchuaseSuccess(string purchasedID)
    {
        bool active = itemID.ToString() == purchasedID;
        if (!active)
        {
            IAP.IAPItemID iapItemIDType = (IAP.IAPItemID)System.Enum.Parse(typeof(IAP.IAPItemID), purchasedID);
            active = IAP.StoreManager.Instance.ItemDependencyCheck(itemID, iapItemIDType);
        }

        SetState(active || StoreCheck());
    }
}
