/*
 * End-screen button that reads the garage's current vehicle, asks ShowCurrencyPopupAtEndScreen for
 * the following one and, if there is one, opens the end-screen unlock pop-up for it.
 */
using IAP;
using UnityEngine;

public class OpenCurrencyEndScreenMenu : ButtonCommand
{
    VehicleType currentVehicle;
    VehicleType nextVehicle;
    IAPItemID iapID;

    protected override void HandleButtonUp(Button button)
    {
        base.HandleButtonUp(button);
        currentVehicle = Garage.GarageConfigDataManager.Instance.Config.CurrentVehicleType;
        if (ShowCurrencyPopupAtEndScreen.TryGetNextVehicle(currentVehicle, out nextVehicle)) 
        {
            CurrencyMenus.OpenEndScreen(nextVehicle);
        }
    }
}
