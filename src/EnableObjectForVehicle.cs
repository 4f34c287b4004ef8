/*
 * Sets its object's active state once, on Awake, from the selected vehicle. A listed vehicle gives
 * !disableForSelected and any other gives disableForSelected, so by default only listed vehicles
 * keep the object.
 */
using UnityEngine;

public class EnableObjectForVehicle : MonoBehaviour {

    public VehicleType[] vehicles;
    public bool disableForSelected = false;

    void Awake ()
    {
        bool objectEnable = CheckVehicle();
        this.gameObject.SetActive(objectEnable);
    }

    bool CheckVehicle()
    {
        foreach(VehicleType vehicle in vehicles)
        {
            if(Settings.GameSettings.Instance.levelSettings.VehicleType == vehicle)
            {
                return !disableForSelected;
            }
        }
        return disableForSelected;
    }

}
