/*
 * On Start, finds the light (the assigned one, else one on this object) and records its original
 * shadow bias. On the lowest graphics tier it sets the bias to a fixed value. It also subscribes
 * to level loads when vehicle-specific settings exist, and each load restores the original bias
 * before applying the matching vehicle's value.
 */
using ParkingGame.Gameplay;
using Settings;
using UnityEngine;

public class ChangeShadowBiasVehicleDepending : MonoBehaviour
{
    public Light myLight;
    private float startBiasValue;
    public CarSettingBiasValue[] settings;
    private bool loadCarSettings;
    public float valueToSetOnStart = 1.2f;


    void Start()
    {
        if (myLight == null)
        {
            myLight = GetComponent<Light>();
        }
            
        if (myLight == null)
        {
            Debug.LogError("NO LIGHT TO CONTROL");
            enabled = false;
            return;
        }

        startBiasValue = myLight.shadowBias;

        if (Graphics.activeTier == UnityEngine.Rendering.GraphicsTier.Tier1) {
            SetShadowBias(valueToSetOnStart);
            if (settings != null && settings.Length > 0) {  
                loadCarSettings = true;
            }
        }
        // The subscription happens only on Tier1 with a non-empty settings array, so on other
        // tiers the bias is never changed after Start.
        if (ParkingGame.Gameplay.GameManager.Instance != null && loadCarSettings) {
            ParkingGame.Gameplay.GameManager.Instance.LevelLoaded += Instance_LevelLoaded;
        }
    }

    private void OnDestroy()
    {
        if (ParkingGame.Gameplay.GameManager.Instance != null)
        {
            ParkingGame.Gameplay.GameManager.Instance.LevelLoaded -= Instance_LevelLoaded;
        }
    }

    void SetShadowBias(float biasValue)
    {
        myLight.shadowBias = biasValue;
    }

    private void Instance_LevelLoaded()
    {
        SetShadowBias(startBiasValue);

        // The first entry whose vehicle type matches wins. With no match the original bias
        // recorded in Start stays.
        for (int i = 0; i < settings.Length; i++) {
            if (GameSettings.Instance.levelSettings.VehicleType == settings[i].carSetting) {
                SetShadowBias(settings[i].biasValue);
                break;
            }
        }
    }
}
