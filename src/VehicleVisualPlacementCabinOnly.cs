/*
 * Builds this object's parking target once the game manager has a vehicle: a root holding a tagged
 * cab trigger, an optional looping pointer, an optional stretchable area, and either a fixed
 * finish marker or a frame outline 2.5 units ahead. Setup runs at once in Awake if a vehicle
 * already exists, otherwise on the vehicle-loaded event. Waypoint visits show the area and down
 * arrow once every waypoint is visited, and reveal the finish marker near the last waypoints.
 * Level loads hide these again.
 */
using ParkingGame;
using ParkingGame.Gameplay;
using ParkingGame.Waypoints;
using UnityEngine;

public class VehicleVisualPlacementCabinOnly : MonoBehaviour {
    public string cabinTag = "TruckPlacement";

    public string trailerTag = "TrailerPlacement";

    [HideInInspector]
    public GameObject pointerArrow;
    public GameObject pointer;       

    public FrameVisual frame;
    public WaypointVisual stretchableArea;
    public GameObject arrowDown;


    [HideInInspector]
    public GameObject cabOutline;
    [HideInInspector]
    public GameObject[] trailerOutlines;
    [HideInInspector]
    public GameObject vehiclePlacement;

    private WaypointVisual stretchableAreaInstance;

    public bool useFixedFinishMarker;
    public GameObject fixedFinishMarker;
    private GameObject tmpFinishMarker;

    public Vector3 placementColliderScale = Vector3.one;

    private float defaultOutlineWidth = 0.5f;

    private void Awake() {
        // LevelLoaded gets two handlers here, ResetVisuals and HandleLevelLoaded, and both run on
        // each load.
        GameManager.Instance.LevelLoaded += ResetVisuals;
        if (GameManager.Instance.Vehicle != null) {
            SetupPlacement();
        }
        else {
            GameManager.Instance.VehicleLoaded += SetupPlacement;
        }
        WaypointManager.Instance.WaypointVisited += HandleWaypointVisited;
        GameManager.Instance.LevelLoaded += HandleLevelLoaded;
        if (GameStateRecorder.Instance != null) GameStateRecorder.Instance.StateChanged += handleRecordingStateChanged;
    }

    /// <summary>
    /// Removes each handler added in Awake. The null checks skip managers that no longer exist.
    /// </summary>
    private void OnDestroy() {
        if (GameManager.Instance != null) {
            GameManager.Instance.VehicleLoaded -= SetupPlacement;
            GameManager.Instance.LevelLoaded -= ResetVisuals;
        }
        if (WaypointManager.Instance != null) {
            WaypointManager.Instance.WaypointVisited -= HandleWaypointVisited;
        }
        if (GameManager.Instance != null) {
            GameManager.Instance.LevelLoaded -= HandleLevelLoaded;
        }
        if (GameStateRecorder.Instance != null) GameStateRecorder.Instance.StateChanged -= handleRecordingStateChanged;
    }

    private void HandleLevelLoaded() {
        if (stretchableAreaInstance != null) {
            stretchableAreaInstance.Enabled = false;
        }
    }

    private void HandleWaypointVisited(Waypoint waypoint, bool result) {
        if (stretchableAreaInstance != null && WaypointManager.Instance.VisitedAll) {
            stretchableAreaInstance.Enabled = true;
            if (arrowDown != null) arrowDown.SetActive(true);
        }

        // With 5 waypoints, visiting index 3 or 4 reveals the marker, whatever the visit result.
        if (waypoint.index >= WaypointManager.Instance.Waypoints.Count-2 && tmpFinishMarker != null) {
            tmpFinishMarker.SetActive(true);
        }
    }

    private void ResetVisuals() {
        if (arrowDown != null) {
            arrowDown.SetActive(false);
        }

        // Lists of more than 3 waypoints show the marker from the second-to-last active index,
        // shorter ones from the last. With 5 waypoints the marker is shown when the active index
        // is at least 3.
        if (WaypointManager.Instance.Waypoints.Count > 3) {
            setActiveFinishMarkerDependOnXwaypointsBack(2);
        } else {
            setActiveFinishMarkerDependOnXwaypointsBack(1);
        }
    }

    private void handleRecordingStateChanged(GameStateRecorder.RecorderState state) {
        if (state == GameStateRecorder.RecorderState.Recording) {
            if (WaypointManager.Instance.Waypoints.Count > 3) {
                setActiveFinishMarkerDependOnXwaypointsBack(2);
            } else {
                setActiveFinishMarkerDependOnXwaypointsBack(1);
            }
        }
    }
    
    //Setting the marker to active one or two waypoints before finishing
    private void setActiveFinishMarkerDependOnXwaypointsBack(int x) {
        if (tmpFinishMarker != null) {
            // Hides the marker again when the active index is earlier, so a reset level starts
            // without it.
            if (WaypointManager.Instance.ActiveWaypointIndex >= WaypointManager.Instance.Waypoints.Count-x) {
                tmpFinishMarker.SetActive(true);
            } else {
                tmpFinishMarker.SetActive(false);
            }
        }
    }

    private void SetupPlacement() {
        // Unsubscribing makes setup run once, whether it was called directly from Awake or by the
        // event.
        GameManager.Instance.VehicleLoaded -= SetupPlacement;
        VehicleSize targetVehicleSize = GameManager.Instance.VehicleSize;

        vehiclePlacement = new GameObject("VehiclePlacement");
        vehiclePlacement.transform.position = Vector3.zero;
        vehiclePlacement.transform.rotation = Quaternion.identity;

        cabOutline = new GameObject("CabOutline");
        cabOutline.transform.parent = vehiclePlacement.transform;
        trailerOutlines = null;

        //add arrow down to vehicle
        if (arrowDown != null) {
            // The prefab reference is replaced by its instance, a child of this object that stays
            // hidden until all waypoints are visited.
            arrowDown = (GameObject)Instantiate(arrowDown);
            arrowDown.transform.parent = transform;
            arrowDown.transform.localPosition = Vector3.zero;
            arrowDown.SetActive(false);
        }

        //get vehicles actual pivot to match the outline to
        cabOutline.transform.localPosition = GameManager.Instance.Vehicle.transform.localPosition;

        //create pointer
        pointerArrow = CreatePointer(targetVehicleSize.cabBounds.center, vehiclePlacement.transform);

        if (stretchableArea != null) {
            stretchableAreaInstance = (WaypointVisual)Instantiate(stretchableArea);
            stretchableAreaInstance.transform.parent = vehiclePlacement.transform;
            // Adds the outline width to each side of every axis, so a 2×3×6 cab gives a 3×4×7
            // area.
            stretchableAreaInstance.Size = targetVehicleSize.cabBounds.size + (Vector3.one * defaultOutlineWidth * 2);

            // The root is still at the origin with no rotation, so this just drops the cab centre
            // to ground height before everything is moved.
            Vector3 pos = vehiclePlacement.transform.InverseTransformPoint(targetVehicleSize.cabBounds.center);
            pos.y = 0f;
            pos = vehiclePlacement.transform.TransformPoint(pos);

            stretchableAreaInstance.Position = pos;
            stretchableAreaInstance.transform.localRotation = vehiclePlacement.transform.localRotation;
            stretchableAreaInstance.Enabled = false;
        }

        Vector3 cabLocalPos = cabOutline.transform.localPosition;
        cabLocalPos.y = 0f;
        cabOutline.transform.localPosition = cabLocalPos;

        // Each axis of the collider is scaled separately, so a 6-long cab with a z scale of 0.5
        // gets a 3-long trigger.
        Bounds cabCol = targetVehicleSize.cabBounds;
        cabCol.size = Vector3.Scale(targetVehicleSize.cabBounds.size, placementColliderScale);
        CreatePlacementTrigger(cabOutline, cabCol, cabinTag);

        // Everything is built around the origin first. Moving and parenting the root afterwards
        // carries every child into place relative to this object.
        vehiclePlacement.transform.position = transform.position;
        vehiclePlacement.transform.rotation = transform.rotation;
        vehiclePlacement.transform.parent = transform;

        // Only the fixed marker is stored in tmpFinishMarker, so the waypoint-driven show and hide
        // affects it but not the frame outline.
        if (useFixedFinishMarker && fixedFinishMarker != null) {
            CreateFixedFinishMarker(targetVehicleSize.cabBounds);
        }
        else {
            CreateOutline(targetVehicleSize.cabBounds);
        }

        if (pointerArrow != null) {
            // The pointer starts 0.8 of the cab's half-length behind its centre. For a 10-long cab
            // it runs from z−4 to z+4.
            MoveArrow(new Vector3(pointerArrow.transform.localPosition.x, 0f, pointerArrow.transform.localPosition.z - (targetVehicleSize.cabBounds.extents.z * 0.8f)), targetVehicleSize.cabBounds.size.z);
        }        
    }

    private void CreateFixedFinishMarker(Bounds bounds) {
        GameObject fm = (GameObject)Instantiate(fixedFinishMarker);
        fm.transform.localRotation = Quaternion.identity;
        fm.transform.localPosition = Vector3.zero;
        fm.transform.position = transform.position;
        fm.transform.rotation = transform.rotation;
        // The marker has no parent yet, so this moves it in world space 2.5 units along this
        // object's forward.
        fm.transform.localPosition += transform.forward * 2.5f;
        // A 2-wide, 6-long cab gives a 0.6 × 0.75 × 0.9 marker.
        Vector3 localScale = new Vector3(bounds.size.x * 0.3f, 0.75f, bounds.size.z * 0.15f);
        fm.transform.localScale = localScale;
        fm.transform.parent = transform;
        tmpFinishMarker = fm;

        if (tmpFinishMarker != null) {
            // The marker starts hidden until the waypoint checks reveal it.
            tmpFinishMarker.SetActive(false);
        }
    }

    private GameObject CreateOutline(Bounds bounds) {
        if (frame != null) {
            FrameVisual frameVisual = (FrameVisual)Instantiate(frame);
            frameVisual.transform.localRotation = Quaternion.identity;
            // The frame is 10% larger than the cab bounds on each axis.
            frameVisual.Size = (bounds.size * 1.1f);
            frameVisual.name = "OutlineFrame";
            frameVisual.transform.localPosition = Vector3.zero;
            frameVisual.transform.position = transform.position;
            frameVisual.transform.rotation = transform.rotation;
            frameVisual.transform.localPosition += transform.forward * 2.5f;
            frameVisual.transform.parent = transform;
            return frameVisual.gameObject;
        }
        return null;
    }

    private void CreatePlacementTrigger(GameObject outlineObject, Bounds outlineBounds, string outlineTag) {
        BoxCollider boxCollider = outlineObject.AddComponent<BoxCollider>();
        boxCollider.isTrigger = true;
        // An empty tag leaves the collider's existing tag unchanged.
        if (!string.IsNullOrEmpty(outlineTag)) {
            boxCollider.tag = outlineTag;
        }
        boxCollider.size = outlineBounds.size;
        // The collider centre is local to the outline object, so its world position is subtracted.
        // A bounds centre of (0,1,2) with the outline at (0,0,0.5) gives (0,1,1.5).
        boxCollider.center = outlineBounds.center-outlineObject.transform.position;
    }

    private GameObject CreatePointer(Vector3 position, Transform outlineParent) {
        if (pointer != null) {
            GameObject gameObject = (GameObject)Instantiate(pointer);
            gameObject.transform.parent = outlineParent;
            position.y = 0f;
            gameObject.transform.position = position;
            return gameObject;
        }

        // This branch returns null, which makes SetupPlacement skip the pointer animation.
        return pointer;
    }

    private void MoveArrow(Vector3 startingPos, float boxSize) {
        pointerArrow.transform.localPosition = startingPos;
        Vector3 endPos = new Vector3(startingPos.x, startingPos.y, startingPos.z + (boxSize * 0.8f));

        // Moves in the root's local space over 2 seconds. The loop type jumps back to the start
        // each cycle rather than reversing.
        iTween.MoveTo(pointerArrow, iTween.Hash("position", endPos, "islocal", true, "time", 2f, "looptype", iTween.LoopType.loop));
    }
}
