/*
 * Exercises touch controls, rewind, camera pans, parking targets and boat steering by building
 * small scenes from code and stepping frames. Build, Child and Touch are shared helpers: Build
 * configures a component on an inactive object and activates it last, Child adds a positioned
 * child part, and Touch feeds one finger through Input.SetTouches and runs a frame.
 * SteerBarInAGame and ParkingLevelWithFourWaypoints reset the game and build scenes that several
 * tests share. The expected numbers rest on frames of 0.02 s, which the rewind test implies: ten
 * frames carry RecordTime from 0.31 to 0.51.
 */
using GameStateRecording;
using ParkingGame.Cameras;
using ParkingGame.Gameplay;
using ParkingGame.Waypoints;
using UnityEngine;
using Xunit;

public class DrivingTests
{
    /// <summary>
    /// The object stays inactive while the listed components are added and setUp fills in fields,
    /// and it is activated last, so the component is configured before its object turns on. setUp
    /// can rely on the earlier components, as the bars' use of BoxCollider does.
    /// </summary>
    static T Build<T>(string name, System.Action<T> setUp, params System.Type[] before) where T : Component
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        foreach (System.Type type in before) go.AddComponent(type);
        T component = go.AddComponent<T>();
        setUp(component);
        go.SetActive(true);
        return component;
    }

    static Transform Child(Transform parent, float x, float y)
    {
        // The child is parented before its local position is set, so the offset is relative to the
        // parent.
        Transform child = new GameObject("Part").transform;
        child.parent = parent;
        child.localPosition = new Vector3(x, y, 0f);
        return child;
    }

    static void Touch(Vector3 world, TouchPhase phase)
    {
        // The touch uses finger id 3 at the screen point of a world position found through
        // Camera.main, so a camera tagged MainCamera must exist. The following frame lets the
        // touch be read.
        Input.SetTouches(new Touch { fingerId = 3, position = Camera.main.WorldToScreenPoint(world), phase = phase });
        EngineHost.Frame();
    }

    static AnalogBarController SteerBarInAGame()
    {
        Game.Reset();
        // The tag lets Camera.main find this camera for Touch's world-to-screen conversion.
        new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
        new GameObject("Game", typeof(GameManager));
        // A horizontal bar centred at the origin: its collider is 4 wide, the lever rests at x 0
        // and its maximum is at x 2. The touches below are worked against this half range of 2.
        return Build<AnalogBarController>("SteerBar", bar =>
        {
            bar.type = AnalogBarController.AnalogBarControllerType.horizontal;
            bar.GetComponent<BoxCollider>().size = new Vector3(4f, 1f, 1f);
            bar.leverTrans = Child(bar.transform, 0f, 0f);
            bar.leverTrans_MAX = Child(bar.transform, 2f, 0f);
            bar.barRedParent = Child(bar.transform, 0f, -1f);
            bar.barGreenParent = Child(bar.transform, 0f, -1f);
        }, typeof(BoxCollider), typeof(ObserverCollider));
    }

    [Fact]
    public void ALeverFollowsTheTouchAndSpringsBackOnRelease()
    {
        AnalogBarController steer = SteerBarInAGame();
        // A second bar at x 5, laid out vertically: its collider is 4 tall and the lever's maximum
        // is 2 above its rest point. Its type is left at the default.
        AnalogBarController gas = Build<AnalogBarController>("GasBar", bar =>
        {
            bar.transform.position = new Vector3(5f, 0f, 0f);
            bar.GetComponent<BoxCollider>().size = new Vector3(1f, 4f, 1f);
            bar.leverTrans = Child(bar.transform, 0f, 0f);
            bar.leverTrans_MAX = Child(bar.transform, 0f, 2f);
            bar.barRedParent = Child(bar.transform, 1f, 0f);
            bar.barGreenParent = Child(bar.transform, 1f, 0f);
        }, typeof(BoxCollider), typeof(ObserverCollider));
        EngineHost.Frame();

        Touch(new Vector3(1f, 0f, 0f), TouchPhase.Began);
        // Moving to x 1.5 gives 1.5 / 2 = 0.75 steer, with the lever following to 1.5. The 0.2 in
        // y does not show in the expected values.
        Touch(new Vector3(1.5f, 0.2f, 0f), TouchPhase.Moved);
        // Two hundred frames give the lever time to settle before the values are checked.
        EngineHost.RunFrames(200);
        Assert.Equal(0.75f, PlayerInput.Instance.Steer, 3);
        Assert.Equal(1.5f, steer.leverTrans.position.x, 3);
        Touch(new Vector3(1.5f, 0.2f, 0f), TouchPhase.Ended);
        // After release, the lever is expected to spring back to 0 and the steer to return to 0.
        EngineHost.RunFrames(200);
        Assert.Equal(0f, PlayerInput.Instance.Steer, 3);
        Assert.Equal(0f, steer.leverTrans.position.x, 3);

        Touch(new Vector3(5f, 1f, 0f), TouchPhase.Began);
        EngineHost.RunFrames(200);
        // A touch 1 above the gas bar's centre gives 1 / 2 = 0.5 throttle. Moving to 1 below gives
        // 0 throttle, 0.5 brakes and the red bar scaled to 0.5 in y.
        Assert.Equal(0.5f, PlayerInput.Instance.Throttle, 3);
        Touch(new Vector3(5f, -1f, 0f), TouchPhase.Moved);
        EngineHost.RunFrames(200);
        Assert.Equal(0f, PlayerInput.Instance.Throttle, 3);
        Assert.Equal(0.5f, PlayerInput.Instance.Brakes, 3);
        Assert.Equal(0.5f, gas.barRedParent.localScale.y, 3);
    }

    [Fact]
    public void ALeverInsideTheDeadZoneSendsNothing()
    {
        AnalogBarController steer = SteerBarInAGame();
        EngineHost.Frame();

        // x 0.1 is 0.05 of the 2-unit half range, and the test expects no steer and the lever left
        // at 0.
        Touch(new Vector3(0.1f, 0f, 0f), TouchPhase.Began);
        EngineHost.RunFrames(100);
        Assert.Equal(0f, PlayerInput.Instance.Steer);
        Assert.Equal(0f, steer.leverTrans.position.x, 3);
    }

    [Fact]
    public void RewindSeeksAnimatorAndCarWashBackAndReplayResumes()
    {
        Game.Reset();
        GameStateRecorder recorder = new GameObject("Recorder", typeof(GameStateRecorder)).GetComponent<GameStateRecorder>();
        Animator gate = new GameObject("Gate", typeof(Animator), typeof(AnimatorStateRecorder)).GetComponent<Animator>();
        CarWash wash = new GameObject("Wash", typeof(CarWash)).GetComponent<CarWash>();
        CarWashCarController car = new GameObject("Car", typeof(Rigidbody), typeof(CarWashCarController), typeof(CarWashControllerStateRecorder)).GetComponent<CarWashCarController>();
        // The car starts Washing, and the gate animation plays before recording begins.
        car.currentCarWashState = CarWash.CarWashState.Washing;
        gate.Play("Open");
        EngineHost.Frame();
        // Each frame moves the car 0.02 in x, and the car wash state switches to Washed on the
        // 25th loop frame.
        for (int i = 1; i <= 50; i++)
        {
            car.transform.position = new Vector3(i * 0.02f, 0f, 0f);
            if (i == 25) car.currentCarWashState = CarWash.CarWashState.Washed;
            EngineHost.Frame();
        }

        recorder.StartRewind();
        Assert.True(car.GetComponent<Rigidbody>().isKinematic);
        // At time 0.31 the car is expected at x 0.29 and still Washing, on the car and the CarWash
        // alike. The gate's animation is expected near 0.3, checked to one decimal.
        recorder.SetFrame(0.31f);
        Assert.Equal(0.29f, car.transform.position.x, 3);
        Assert.Equal(CarWash.CarWashState.Washing, car.currentCarWashState);
        Assert.Equal(CarWash.CarWashState.Washing, wash.State);
        Assert.Equal(0.3f, gate.GetCurrentAnimatorStateInfo(0).normalizedTime, 1);

        // Stopping the rewind frees the body and returns to recording from the rewound time, so
        // ten frames lead from 0.31 to 0.51.
        recorder.StopRewind();
        Assert.False(car.GetComponent<Rigidbody>().isKinematic);
        Assert.Equal(GameStateRecorder.RecorderState.Recording, recorder.State);
        EngineHost.RunFrames(10);
        Assert.Equal(0.51f, recorder.RecordTime, 3);
        Assert.True(gate.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.45f);
        recorder.StartRewind();
        // The car stayed at 0.29 after the resume, and seeking to 0.49 expects 0.29 rather than
        // the larger x first recorded there. The frames recorded after resuming therefore replace
        // the old ones.
        recorder.SetFrame(0.49f);
        Assert.Equal(0.29f, car.transform.position.x, 3);
    }

    [Fact]
    public void ALevelRestartRecordsAnewFromTheStart()
    {
        Game.Reset();
        GameStateRecorder recorder = new GameObject("Recorder", typeof(GameStateRecorder)).GetComponent<GameStateRecorder>();
        new GameObject("Wash", typeof(CarWash));
        CarWashCarController car = new GameObject("Car", typeof(Rigidbody), typeof(CarWashCarController), typeof(CarWashControllerStateRecorder)).GetComponent<CarWashCarController>();
        car.currentCarWashState = CarWash.CarWashState.Washing;
        GameManager game = new GameObject("Game", typeof(GameManager)).GetComponent<GameManager>();
        for (int i = 1; i <= 30; i++)
        {
            // Thirty frames with x 1 to 30 are recorded before the restart, then ten with x -1 to
            // -10.
            car.transform.position = new Vector3(i, 0f, 0f);
            EngineHost.Frame();
        }

        game.RestartGame();
        for (int i = 1; i <= 10; i++)
        {
            car.transform.position = new Vector3(-i, 0f, 0f);
            EngineHost.Frame();
        }
        recorder.StartRewind();
        recorder.SetFrame(0.05f);
        // The expected -2.5, halfway between -2 and -3, can only come from frames after the
        // restart; none of the earlier positive positions can give it.
        Assert.Equal(-2.5f, car.transform.position.x, 2);
    }

    [Fact]
    public void TheCameraPanTurnsTheCameraUntilItEnds()
    {
        Game.Reset();
        new GameObject("Settings", typeof(CameraSettingsManager));
        CameraFreeMove freeMove = new GameObject("Camera", typeof(CameraFreeMove)).GetComponent<CameraFreeMove>();
        // The Waypoint serves only as a MonoBehaviour to hand to the animation.
        MonoBehaviour host = new GameObject("Host", typeof(Waypoint)).GetComponent<Waypoint>();
        CameraPanAnimation pan = new CameraPanAnimation(host, CameraPanAnimationType.Right);
        pan.Animate();
        EngineHost.RunFrames(10);
        // A rightward pan turns the yaw negative, reaching -19.8 after ten frames.
        Assert.Equal(-19.8f, freeMove.Yaw, 3);

        pan.EndAnimation();
        EngineHost.RunFrames(10);
        // Once the pan has ended, ten more frames leave the yaw unchanged, and the camera position
        // setting reads Back.
        Assert.Equal(-19.8f, freeMove.Yaw, 3);
        Assert.Equal(RelativeCameraPosition.Back, CameraSettingsManager.Instance.CurrentCameraPosition);
    }

    [Fact]
    public void ThePanStopsWhenThePlayerMovesTheCamera()
    {
        Game.Reset();
        new GameObject("Settings", typeof(CameraSettingsManager));
        CameraFreeMove freeMove = new GameObject("Camera", typeof(CameraFreeMove)).GetComponent<CameraFreeMove>();
        CameraPanAnimation pan = new CameraPanAnimation(freeMove, CameraPanAnimationType.Left);
        pan.Animate();
        EngineHost.RunFrames(5);
        // The player's move comes after five frames of a leftward pan, and the yaw five frames
        // later is expected at 11.8.
        freeMove.MoveByPlayer(1f, 0f);
        EngineHost.RunFrames(5);
        Assert.Equal(11.8f, freeMove.Yaw, 3);
    }

    /// <summary>
    /// Builds a parking level: a recorder, four waypoints indexed 0 to 3 in order, and a truck
    /// whose cab is 2 by 2 by 6 centred 1 above its origin. It also adds a GameManager and a target
    /// at (10, 0, 20) with a fixed finish marker, then runs one frame.
    /// </summary>
    static VehicleVisualPlacementCabinOnly ParkingLevelWithFourWaypoints(out WaypointManager waypoints)
    {
        Game.Reset();
        new GameObject("Recorder", typeof(GameStateRecorder));
        waypoints = new GameObject("Waypoints", typeof(WaypointManager)).GetComponent<WaypointManager>();
        for (int i = 0; i < 4; i++)
        {
            Waypoint waypoint = new GameObject("Waypoint", typeof(Waypoint)).GetComponent<Waypoint>();
            waypoint.index = i;
            waypoints.Waypoints.Add(waypoint);
        }
        GameObject vehicle = new GameObject("Truck", typeof(Vehicle), typeof(VehicleSize));
        vehicle.GetComponent<VehicleSize>().cabBounds = new Bounds(new Vector3(0f, 1f, 0f), new Vector3(2f, 2f, 6f));
        new GameObject("Game", typeof(GameManager));
        VehicleVisualPlacementCabinOnly target = Build<VehicleVisualPlacementCabinOnly>("Target", placement =>
        {
            placement.transform.position = new Vector3(10f, 0f, 20f);
            placement.useFixedFinishMarker = true;
            placement.fixedFinishMarker = new GameObject("Marker");
        });
        EngineHost.Frame();
        return target;
    }

    [Fact]
    public void TheParkingTargetIsPlacedForTheLoadedVehicle()
    {
        VehicleVisualPlacementCabinOnly target = ParkingLevelWithFourWaypoints(out WaypointManager waypoints);

        BoxCollider trigger = target.cabOutline.GetComponent<BoxCollider>();
        // The trigger takes the cab's 2 by 2 by 6 size and a tag made of the vehicle name Truck
        // plus Placement.
        Assert.Equal(new Vector3(2f, 2f, 6f), trigger.size);
        Assert.Equal("TruckPlacement", trigger.tag);
        Assert.Equal(new Vector3(10f, 0f, 20f), target.vehiclePlacement.transform.position);
        // The marker is expected as a clone under the target, 2.5 in z past the target's position,
        // and hidden at first.
        GameObject marker = target.transform.Find("Marker(Clone)").gameObject;
        Assert.Equal(new Vector3(10f, 0f, 22.5f), marker.transform.position);
        Assert.False(marker.activeSelf);

        waypoints.Visit(waypoints.Waypoints[0]);
        waypoints.Visit(waypoints.Waypoints[1]);
        // Visiting two of the four waypoints leaves the marker hidden, while a rewind started and
        // then stopped is expected to show it.
        Assert.False(marker.activeSelf);
        GameStateRecorder.Instance.StartRewind();
        GameStateRecorder.Instance.StopRewind();
        Assert.True(marker.activeSelf);
    }

    [Fact]
    public void ARestartedLevelStartsFromTheFirstWaypointWithoutTheFinishMarker()
    {
        VehicleVisualPlacementCabinOnly target = ParkingLevelWithFourWaypoints(out WaypointManager waypoints);
        GameObject marker = target.transform.Find("Marker(Clone)").gameObject;
        foreach (Waypoint waypoint in waypoints.Waypoints) waypoints.Visit(waypoint);
        // Visiting all four waypoints shows the marker, and a restart should return the active
        // index to 0 and hide the marker again.
        Assert.True(waypoints.VisitedAll && marker.activeSelf);

        GameManager.Instance.RestartGame();
        Assert.Equal(0, waypoints.ActiveWaypointIndex);
        Assert.False(marker.activeSelf);
    }

    [Fact]
    public void ABoatSteersWithItsSensitivity()
    {
        Game.Reset();
        InputControll wheel = new GameObject("Wheel", typeof(InputControll)).GetComponent<InputControll>();
        // The control is renamed Steer after creation and given a value of 1, and both boats are
        // expected to steer from it.
        wheel.name = "Steer";
        wheel.Value = 1f;
        Boat slow = new GameObject("Slow", typeof(BoatController), typeof(Boat)).GetComponent<Boat>();
        Boat quick = new GameObject("Quick", typeof(BoatController), typeof(Boat)).GetComponent<Boat>();
        quick.SteeringSensitivity = 2f;
        quick.ManualReverse = true;
        // After ten frames the controller should hold the copied sensitivity, with autoReverse the
        // opposite of ManualReverse. At sensitivity 2, the quick boat turns 18 degrees against the
        // slow boat's 9, twice as far.
        EngineHost.RunFrames(10);

        Assert.Equal(2f, quick.GetComponent<BoatController>().steerSensivity);
        Assert.False(quick.GetComponent<BoatController>().autoReverse);
        Assert.Equal(9f, slow.transform.eulerAngles.y, 2);
        Assert.Equal(18f, quick.transform.eulerAngles.y, 2);
    }
}
