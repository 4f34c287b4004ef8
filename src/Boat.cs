/*
 * Vehicle whose steering sensitivity and reverse setting are forwarded to the BoatController on
 * the same GameObject, which is fetched lazily and cached.
 */
using UnityEngine;

public class Boat : Vehicle
{
    private BoatController boatController;
    public BoatController BoatController { get { if (boatController == null) boatController = GetComponent<BoatController>(); return boatController; } }

    public override float SteeringSensitivity
    {
        get { if (BoatController) { return BoatController.steerSensivity; } else { return base.SteeringSensitivity; } }
        // Writes the base value as well, so the base still holds the setting if no BoatController
        // is found.
        set { base.SteeringSensitivity = value; if (BoatController) { boatController.steerSensivity = value; } }
    }

    public override bool ManualReverse { get { return !BoatController.autoReverse; } set { BoatController.autoReverse = !value; } }
}
