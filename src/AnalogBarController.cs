/*
 * Turns a tracked touch into an on-screen analog value and feeds it to AnalogInputHelper
 * components that it adds to itself. It also scales red and green bar transforms to show either
 * that value or the vehicle's speed. The touch is converted to world space by the observer camera
 * and clamped to a range symmetric around the lever's start position. That position maps to 0..1
 * for vertical and heli, or to -1..1 for horizontal, and the output eases towards it each frame.
 * Near the default value, a dead zone snaps the lever to centre and sends zero. GameManager events
 * reset the control when a vehicle loads and stop it when the game ends or the end animation
 * starts.
 */
using ParkingGame.Gameplay;
using UnityEngine;

public class AnalogBarController : MonoBehaviour {
    /// <summary>
    /// vertical drives throttle and brakes, horizontal drives steering, and heli drives throttle
    /// only.
    /// </summary>
    public enum AnalogBarControllerType {
        vertical,
        horizontal,
        heli
    }

    public AnalogBarControllerType type;
    /// <summary>
    /// Marks the lever's maximum position; the range reaches the same distance past the start
    /// position on the other side.
    /// </summary>
    public Transform leverTrans;
    public Transform leverTrans_MAX;
    public Transform barRedParent;
    public Transform barGreenParent;
    /// <summary>
    /// When true, the vertical and heli bars show vehicle velocity instead of the lever value.
    /// </summary>
    public bool showRigidVelocityOnBars = false;

    /// <summary>
    /// Created in Awake: two helpers (throttle, brakes) for vertical, one for the other types.
    /// </summary>
    private AnalogInputHelper[] inputHelpers;

    private bool touchDown = false;
    private bool initialized = false;
    private bool rigidIsSet = false;
    private Camera observerCamera;
    private Vector3 leverTargetPos;
    private Vector3 leverDefaultLocalPosition;
    private float clampLeverValueMin;
    private float clampLeverValueMax;
    private float graduation;
    /// <summary>
    /// Holds -1 when no touch is being tracked.
    /// </summary>
    private int currentTouchFingerId;
    private bool steeringEnabled = true;


    [HideInInspector]
    public Rigidbody rigid;

    /// <summary>
    /// Current output, eased towards targetValue in UpdateLeverValue.
    /// </summary>
    public float value;
    private float targetValue;

    // The speed at which the slider changes its value
    public float sensitivity = 4.0f;

    // Factor to sync velocity on the slider
    public float velocityOnBarFactor = 0.15f;

    // The value it will snap back to on touch release
    private float defaultValue;

    // Target size of the bars the slider will control
    private Vector3 barRedTargetScale;
    /// <summary>
    /// Scale vectors that SetInput changes on one axis; in Awake they hold the empty-bar scale.
    /// </summary>
    private Vector3 barGreenTargetScale;
    /// <summary>
    /// Width of the dead zone, measured as the distance between targetValue and defaultValue.
    /// </summary>
    public float deadZone = 0.075f;
    private bool ignoreDeadZone;
    private bool keyPressed;

    Vector3 tempHandleVector;
    /// <summary>
    /// Recomputed only while a touch is held, so after release SetInput keeps using the result from
    /// the last touched frame.
    /// </summary>
    private bool isDeadZone;

    // Use this for initialization
    private void Awake() {
        // Subscribed in Awake and removed in OnDestroy when GameManager still exists.
        GameManager.Instance.VehicleLoaded += HandleVehicleLoaded;
        GameManager.Instance.GameFinished += HandleGameFinished;
        GameManager.Instance.EndGameAnimationStarted += HandleAnimationStarted;

        switch (type) {
            case AnalogBarControllerType.vertical:

                // Add two analog inputs
                inputHelpers = new AnalogInputHelper[2];

                for (int i = 0; i < inputHelpers.Length; i++)
                    inputHelpers[i] = gameObject.AddComponent<AnalogInputHelper>();

                // Setup the new analog inputs
                inputHelpers[0].name = "Throttle";
                inputHelpers[1].name = "Brakes";

                // Set the target size of the bars of this slider
                barRedTargetScale = new Vector3(1, 0, 1);
                barGreenTargetScale = new Vector3(1, 0, 1);

                // Set default value
                defaultValue = 0.5f;

                break;
            case AnalogBarControllerType.horizontal:
                // Add one analog input
                inputHelpers = new AnalogInputHelper[1];

                for (int i = 0; i < inputHelpers.Length; i++)
                    inputHelpers[i] = gameObject.AddComponent<AnalogInputHelper>();

                // Setup the new analog input
                inputHelpers[0].name = "Steer";

                // Set the target size of the bars of this slider
                barRedTargetScale = new Vector3(0, 1, 1);
                barGreenTargetScale = new Vector3(0, 1, 1);

                // Set default value
                defaultValue = 0.0f;

                break;
            case AnalogBarControllerType.heli:
                // Add one analog input
                inputHelpers = new AnalogInputHelper[1];

                for (int i = 0; i < inputHelpers.Length; i++)
                    inputHelpers[i] = gameObject.AddComponent<AnalogInputHelper>();

                // Setup the new analog input
                inputHelpers[0].name = "Throttle";

                // Set the target size of the bars of this slider
                barRedTargetScale = new Vector3(1, 0, 1);
                barGreenTargetScale = new Vector3(1, 0, 1);

                // Set default value
                defaultValue = 0.5f;

                break;
        }

        // Needs an ObserverCollider on the same GameObject; a cancelled touch is handled the same
        // way as a release.
        ObserverCollider colli = GetComponent<ObserverCollider>();
        colli.TouchDown += new ObserverColliderTouchEventHandler(OnTouchDown);
        colli.TouchUp += new ObserverColliderTouchEventHandler(OnTouchUp);
        colli.TouchCancel += new ObserverColliderTouchEventHandler(OnTouchUp);
        // Camera used to map touch screen positions to world space for the lever.
        observerCamera = DragObserver.Instance.Cam;

        // The bars start empty.
        barRedParent.localScale = barRedTargetScale;
        barGreenParent.localScale = barGreenTargetScale;
    }

    void OnDestroy()
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.VehicleLoaded -= HandleVehicleLoaded;
            GameManager.Instance.GameFinished -= HandleGameFinished;
            GameManager.Instance.EndGameAnimationStarted -= HandleAnimationStarted;
        }
    }

    private void HandleAnimationStarted()
    {
        // Stops all of Update, including the easing, so the lever value freezes where it is.
        steeringEnabled = false;
    }

    private void OnEnable() {
        ResetSlider();
    }

    void HandleGameFinished()
    {
        // Drops the tracked finger and disables the component; HandleVehicleLoaded enables it
        // again.
        currentTouchFingerId = -1;
        rigidIsSet = false;
        touchDown = false;
        enabled = false;
    }

    void HandleVehicleLoaded()
    {
        // The lever returns to its start only when Init has already recorded that position.
        if (initialized)
            leverTrans.localPosition = leverDefaultLocalPosition;

        ResetSlider();

        rigidIsSet = true;
        rigid = GameManager.Instance.Vehicle.GetComponent<Rigidbody>();
        enabled = true;

        // The z values are taken from the MAX marker, so the lever stays at the marker's depth.
        leverDefaultLocalPosition.z = leverTrans_MAX.localPosition.z;
        leverTargetPos.z = leverTrans_MAX.position.z;
    }

    void ResetSlider() {
        value = defaultValue;
        targetValue = value;

        steeringEnabled = true;

        SetInput();
    }

    // Initialize once
    void Init() {
        // Runs on the first touch and sets the symmetric range. For example, a start y of 0 and a
        // MAX y of 2 give min -2 and graduation 4.
        initialized = true;

        leverDefaultLocalPosition = leverTrans.localPosition;
        leverTargetPos = leverTrans.position;

        switch (type) {
            case AnalogBarControllerType.vertical:
                clampLeverValueMax = leverTrans_MAX.position.y;
                clampLeverValueMin = leverTargetPos.y - (clampLeverValueMax - leverTargetPos.y);
                break;
            case AnalogBarControllerType.horizontal:
                clampLeverValueMax = leverTrans_MAX.position.x;
                clampLeverValueMin = leverTargetPos.x - (clampLeverValueMax - leverTargetPos.x);
                break;
            case AnalogBarControllerType.heli:
                clampLeverValueMax = leverTrans_MAX.position.y;
                clampLeverValueMin = leverTargetPos.y - (clampLeverValueMax - leverTargetPos.y);
                break;
        }

        graduation = clampLeverValueMax - clampLeverValueMin;
    }

    void SetTargetValue() {
        switch (type) {
            case AnalogBarControllerType.vertical:
                // With the range above, a lever y of 1 gives (1 - (-2)) / 4 = 0.75.
                targetValue = (leverTargetPos.y - clampLeverValueMin) / graduation;
                break;
            case AnalogBarControllerType.horizontal:
                // Rescales 0..1 to -1..1, so the left end gives -1 and the start position gives 0.
                targetValue = ((leverTargetPos.x - clampLeverValueMin) / graduation) * 2 - 1;
                break;
            case AnalogBarControllerType.heli:
                targetValue = ((leverTargetPos.y - clampLeverValueMin) / graduation);
                break;
        }
    }

    void OnTouchDown(ObserverTouch obj) {
        UnityEngine.Debug.Log("TOUCH");

        if (!initialized)
            Init();

        touchDown = true;
        currentTouchFingerId = obj.fingerId;
    }

    void OnTouchUp(ObserverTouch obj) {
        touchDown = false;
        currentTouchFingerId = -1;
        // The lever springs back and the value eases back to its default.
        if (initialized)
            leverTrans.localPosition = leverDefaultLocalPosition;
        targetValue = defaultValue;
    }

    // Update is called once per frame
    void Update() {
        if (!steeringEnabled)
            return;

        if (touchDown) {
            // Follows only the finger that began the touch; if that finger is not among the
            // current touches, the lever keeps its last target.
            for (int i = 0; i < Input.touchCount; i++) {
                if (Input.touches[i].fingerId == currentTouchFingerId) {
                    switch (type) {
                        case AnalogBarControllerType.horizontal:
                            leverTargetPos.x = Mathf.Clamp(observerCamera.ScreenToWorldPoint(Input.touches[i].position).x, clampLeverValueMin, clampLeverValueMax);
                            break;
                        case AnalogBarControllerType.vertical:
                            leverTargetPos.y = Mathf.Clamp(observerCamera.ScreenToWorldPoint(Input.touches[i].position).y, clampLeverValueMin, clampLeverValueMax);
                            break;
                        case AnalogBarControllerType.heli:
                            leverTargetPos.y = Mathf.Clamp(observerCamera.ScreenToWorldPoint(Input.touches[i].position).y, clampLeverValueMin, clampLeverValueMax);
                            break;
                    }

                    break;
                }
            }

            // The lever follows the clamped touch first; if the result is inside the dead zone, it
            // is moved again to the midpoint.
            leverTrans.position = leverTargetPos;
            SetTargetValue();

            isDeadZone = CheckDeadZone();
            if (isDeadZone) {
                switch (type) {
                    case AnalogBarControllerType.horizontal:
                        targetValue = 0;
                        // The midpoint of the symmetric range is the lever's start position.
                        leverTargetPos.x = Mathf.Lerp(clampLeverValueMin, clampLeverValueMax, 0.5f);
                        break;
                    case AnalogBarControllerType.vertical:
                        targetValue = 0.5f;
                        leverTargetPos.y = Mathf.Lerp(clampLeverValueMin, clampLeverValueMax, 0.5f);
                        break;
                    case AnalogBarControllerType.heli:
                        targetValue = 0.5f;
                        leverTargetPos.y = Mathf.Lerp(clampLeverValueMin, clampLeverValueMax, 0.5f);
                        break;
                }

                leverTrans.position = leverTargetPos;
            }
        }

        UpdateLeverValue();
    }

    private void UpdateLeverValue() {
        // Eases by sensitivity × deltaTime of the gap each frame; with 4 at 60 fps, that is one
        // fifteenth of the gap. Within 0.005 it snaps exactly, and once settled SetInput stops
        // being called.
        if (Mathf.Abs(value - targetValue) > 0.005f) {
            value = Mathf.Lerp(value, targetValue, sensitivity * Time.deltaTime);
            SetInput();
        } else if (value != targetValue) {
            value = targetValue;
            SetInput();
        }

        if (rigidIsSet && showRigidVelocityOnBars && rigid) {
            if (type == AnalogBarControllerType.vertical || type == AnalogBarControllerType.heli) {
                // Forward speed times the factor, so 10 m/s × 0.15 = 1.5, which is clamped to a
                // full bar.
                UpdateRigidVelocityOnBars(Vector3.Dot(rigid.velocity, rigid.transform.forward) * velocityOnBarFactor);
            } else {
                UpdateRigidVelocityOnBars(PlayerInput.Instance.Steer);
            }
        }
    }

    /// <summary>
    /// True when the target is within deadZone of the default. For example, with default 0.5 and
    /// deadZone 0.075, a target of 0.55 is in the zone. Always false before Init.
    /// </summary>
    bool CheckDeadZone() {
        if (!initialized)
            return false;

        if (Mathf.Abs(targetValue - defaultValue) < deadZone) {
            return true;
        }

        return false;
    }

    void SetInput() {
        switch (type) {
            case AnalogBarControllerType.vertical:

                // When velocity display is on and no rigidbody is set yet, the BoatController's
                // rigidbody is used if one exists.
                if (!rigidIsSet && showRigidVelocityOnBars && BoatController.Instance != null) {
                    rigidIsSet = true;
                    rigid = BoatController.Instance.GetComponent<Rigidbody>();
                }

                // Below the midpoint the lever brakes: a value of 0.3 sends brake 0.4 and a red
                // bar of 0.4. Above it, a value of 0.8 sends throttle 0.6 and a green bar of 0.6.
                if (value < 0.5f) {
                    // Cap power on 0
                    // Brake
                    if (isDeadZone) {
                        inputHelpers[0].SetValue(0);
                        inputHelpers[1].SetValue(0);
                    } else {
                        inputHelpers[0].SetValue(0);
                        inputHelpers[1].SetValue(1 - value * 2);
                    }

                    if (!showRigidVelocityOnBars) {
                        barRedTargetScale.y = 1 - value * 2;
                        barGreenTargetScale.y = 0;

                        barRedParent.localScale = barRedTargetScale;
                        barGreenParent.localScale = barGreenTargetScale;
                    }
                } else {
                    // Gas
                    if (isDeadZone) {
                        inputHelpers[0].SetValue(0);
                        inputHelpers[1].SetValue(0);
                    } else {
                        inputHelpers[0].SetValue((value - 0.5f) * 2);
                        inputHelpers[1].SetValue(0);
                    }

                    if (!showRigidVelocityOnBars) {
                        barRedTargetScale.y = 0;
                        barGreenTargetScale.y = (value - 0.5f) * 2;

                        barRedParent.localScale = barRedTargetScale;
                        barGreenParent.localScale = barGreenTargetScale;
                    }
                }

                break;
            case AnalogBarControllerType.horizontal:
                // Steering gets the value unchanged in -1..1; the red bar shows left as -value and
                // the green bar shows right.
                if (isDeadZone)
                    inputHelpers[0].SetValue(0);
                else
                    inputHelpers[0].SetValue(value);

                if (value < 0) {
                    // Left
                    barGreenTargetScale.x = 0;
                    barRedTargetScale.x = -value;
                } else {
                    // Right
                    barGreenTargetScale.x = value;
                    barRedTargetScale.x = 0;
                }

                barRedParent.localScale = barRedTargetScale;
                barGreenParent.localScale = barGreenTargetScale;
                break;
            case AnalogBarControllerType.heli:

                if (!rigidIsSet && showRigidVelocityOnBars && BoatController.Instance != null) {
                    rigidIsSet = true;
                    rigid = BoatController.Instance.GetComponent<Rigidbody>();
                }

                // Below the midpoint, heli sends zero throttle in both branches; only the red bar
                // reflects the lever.
                if (value < 0.5f) {
                    // Cap power on 0
                    // Brake
                    if (isDeadZone)
                        inputHelpers[0].SetValue(0);
                    else
                        inputHelpers[0].SetValue(0);

                    if (!showRigidVelocityOnBars) {
                        barRedTargetScale.y = 1 - value * 2;
                        barGreenTargetScale.y = 0;

                        barRedParent.localScale = barRedTargetScale;
                        barGreenParent.localScale = barGreenTargetScale;
                    }
                } else {
                    // Gas
                    if (isDeadZone)
                        inputHelpers[0].SetValue(0);
                    else
                        inputHelpers[0].SetValue((value - 0.5f) * 2);

                    if (!showRigidVelocityOnBars) {
                        barRedTargetScale.y = 0;
                        barGreenTargetScale.y = (value - 0.5f) * 2;

                        barRedParent.localScale = barRedTargetScale;
                        barGreenParent.localScale = barGreenTargetScale;
                    }
                }

                break;
        }
    }

    // Controller bars use positive/negative, green/red when direction gets high/low values
    void UpdateRigidVelocityOnBars(float value) {
        // Clamped to -1..1 and drawn on the y axis: negative values fill red, positive values fill
        // green.
        value = Mathf.Clamp(value, -1, 1);

        if (value < 0) {
            barRedTargetScale.y = -value;
            barGreenTargetScale.y = 0;
        } else {
            barRedTargetScale.y = 0;
            barGreenTargetScale.y = value;
        }

        barRedParent.localScale = barRedTargetScale;
        barGreenParent.localScale = barGreenTargetScale;
    }
}
