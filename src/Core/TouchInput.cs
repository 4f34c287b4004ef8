/*
 * Touch input: DragObserver reads the screen's touches each frame through its camera and tells the
 * ObserverCollider under a new touch when it goes down, and the same collider when that finger
 * lifts or is cancelled; a finger that lifts after dragging further than dragDistance cancels.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObserverTouch
{
    public int fingerId;
    public Vector2 position;
}

public delegate void ObserverColliderTouchEventHandler(ObserverTouch touch);

public class ObserverCollider : MonoBehaviour
{
    public event ObserverColliderTouchEventHandler TouchDown;
    public event ObserverColliderTouchEventHandler TouchUp;
    public event ObserverColliderTouchEventHandler TouchCancel;

    /// <summary>
    /// Tests only the x and y of the point against the collider's world bounds, so depth never
    /// matters. Without a Collider the bounds have zero size at the object's position, and only
    /// that exact point matches.
    /// </summary>
    public bool Contains(Vector3 worldPoint)
    {
        Collider collider = GetComponent<Collider>();
        Bounds bounds = collider != null ? collider.bounds : new Bounds(transform.position, Vector3.zero);
        return worldPoint.x >= bounds.min.x && worldPoint.x <= bounds.max.x && worldPoint.y >= bounds.min.y && worldPoint.y <= bounds.max.y;
    }

    /// <summary>
    /// Each of these raises its event only when something has subscribed to it.
    /// </summary>
    public void OnTouchDown(ObserverTouch touch) { if (TouchDown != null) TouchDown(touch); }
    public void OnTouchUp(ObserverTouch touch) { if (TouchUp != null) TouchUp(touch); }
    public void OnTouchCancel(ObserverTouch touch) { if (TouchCancel != null) TouchCancel(touch); }
}

public class DragObserver : MonoBehaviour
{
    private static DragObserver instance;

    /// <summary>
    /// SceneSingleton.Get finds the scene's DragObserver or creates one on first use.
    /// </summary>
    public static DragObserver Instance { get { return SceneSingleton.Get(ref instance); } }

    public Camera cam;
    /// <summary>Screen pixels a finger may move before its release is a drag, not a tap.</summary>
    public float dragDistance = 20f;
    /// <summary>
    /// held maps a finger id to the collider it went down on, and starts maps the id to its first
    /// screen position. A new touch with the same id overwrites both.
    /// </summary>
    private readonly Dictionary<int, ObserverCollider> held = new Dictionary<int, ObserverCollider>();
    private readonly Dictionary<int, Vector2> starts = new Dictionary<int, Vector2>();

    /// <summary>
    /// Falls back to Camera.main when no camera is assigned.
    /// </summary>
    public Camera Cam { get { return cam != null ? cam : Camera.main; } }

    private void Update()
    {
        foreach (Touch touch in Input.touches)
        {
            ObserverTouch observerTouch = new ObserverTouch { fingerId = touch.fingerId, position = touch.position };
            ObserverCollider collider;
            // Moved and Stationary phases are ignored, so a press is judged only by where it began
            // and where it ended.
            if (touch.phase == TouchPhase.Began)
            {
                Vector3 point = Cam.ScreenToWorldPoint(touch.position);
                // The first collider whose bounds contain the point takes the finger, in
                // FindObjectsOfType order, and the others get nothing. If no collider contains the
                // point, the finger never enters held and its end raises no event.
                foreach (ObserverCollider candidate in FindObjectsOfType<ObserverCollider>())
                {
                    if (candidate.Contains(point))
                    {
                        held[touch.fingerId] = candidate;
                        starts[touch.fingerId] = touch.position;
                        candidate.OnTouchDown(observerTouch);
                        break;
                    }
                }
            }
            else if ((touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) && held.TryGetValue(touch.fingerId, out collider))
            {
                // The finger is removed before the handler runs, so a handler sees it as already
                // released.
                held.Remove(touch.fingerId);
                // The straight-line distance from start to end decides the event. With
                // dragDistance 20 and a start at (100,100), an end at (112,116) is exactly 20 and
                // raises TouchUp, while (100,121) is 21 and raises TouchCancel. A Canceled phase
                // always raises TouchCancel.
                if (touch.phase == TouchPhase.Ended && (touch.position - starts[touch.fingerId]).magnitude <= dragDistance) collider.OnTouchUp(observerTouch);
                else collider.OnTouchCancel(observerTouch);
            }
        }
    }
}

namespace ParkingGame.Waypoints
{
    using System;

    public class Waypoint : MonoBehaviour
    {
        /// <summary>
        /// The position in drive order, compared with ActiveWaypointIndex in Visit.
        /// </summary>
        public int index;
    }

    /// <summary>The level's waypoints, to be driven through in order.</summary>
    public class WaypointManager : MonoBehaviour
    {
        private static WaypointManager instance;
        /// <summary>
        /// Uses the instance cached in Awake, otherwise searches the scene. This gives null when
        /// the scene has no WaypointManager.
        /// </summary>
        public static WaypointManager Instance { get { return instance != null ? instance : (instance = FindObjectOfType<WaypointManager>()); } }

        public List<Waypoint> Waypoints = new List<Waypoint>();

        /// <summary>Raised with the waypoint and whether it was the one due.</summary>
        public event Action<Waypoint, bool> WaypointVisited;

        public int Count { get { return Waypoints.Count; } }
        /// <summary>
        /// The index of the waypoint now due. It starts at 0 and only Visit raises it.
        /// </summary>
        public int ActiveWaypointIndex { get; private set; }
        /// <summary>
        /// Becomes true once the index passes the last waypoint, and is true at once when the list
        /// is empty.
        /// </summary>
        public bool VisitedAll { get { return ActiveWaypointIndex >= Waypoints.Count; } }

        private void Awake()
        {
            instance = this;
        }

        /// <summary>Starts the drive again from the first waypoint.</summary>
        public void ResetWaypoints()
        {
            ActiveWaypointIndex = 0;
        }

        public void Visit(Waypoint waypoint)
        {
            // Only the due waypoint advances the drive. With ActiveWaypointIndex 2, visiting index
            // 2 sets it to 3 and reports true, while visiting 1, or 2 again later, reports false
            // and changes nothing. The event is raised either way.
            bool due = waypoint.index == ActiveWaypointIndex;
            if (due)
            {
                ActiveWaypointIndex++;
            }
            if (WaypointVisited != null) WaypointVisited(waypoint, due);
        }
    }

    /// <summary>A box drawn around an area of the level.</summary>
    public class WaypointVisual : MonoBehaviour
    {
        public bool Enabled { get { return gameObject.activeSelf; } set { gameObject.SetActive(value); } }
        public Vector3 Size { get { return transform.localScale; } set { transform.localScale = value; } }
        public Vector3 Position { get { return transform.position; } set { transform.position = value; } }
    }

    /// <summary>A frame outline of the parking place.</summary>
    public class FrameVisual : MonoBehaviour
    {
        public Vector3 Size { get { return transform.localScale; } set { transform.localScale = value; } }
    }
}

namespace ParkingGame.Cameras
{
    using System;

    public enum RelativeCameraPosition { Back, Front, Left, Right, Top }

    public enum CameraType { Outside, Cabin }

    public class CameraSettingsManager : MonoBehaviour
    {
        public static CameraSettingsManager Instance { get; private set; }

        public event Action<RelativeCameraPosition, CameraType> CameraPositionChanged;
        public event Action<RelativeCameraPosition> ExternalCameraPositionSet;

        public RelativeCameraPosition CurrentCameraPosition { get; private set; }
        public CameraType CurrentCameraType { get; private set; }
        /// <summary>
        /// Changing this raises no event.
        /// </summary>
        public bool IsInFreeMode { get; set; }

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Both setters raise CameraPositionChanged with the full current pair, so a listener never
        /// has to keep the other half itself.
        /// </summary>
        public void SetCameraPosition(RelativeCameraPosition position)
        {
            CurrentCameraPosition = position;
            if (CameraPositionChanged != null) CameraPositionChanged(position, CurrentCameraType);
        }

        public void SetCameraType(CameraType type)
        {
            CurrentCameraType = type;
            if (CameraPositionChanged != null) CameraPositionChanged(CurrentCameraPosition, type);
        }

        /// <summary>A position set from outside the camera menu, e.g. by a level script.</summary>
        public void SetCameraPositionExternally(RelativeCameraPosition position)
        {
            // Changes the same stored position but raises only ExternalCameraPositionSet, never
            // CameraPositionChanged.
            CurrentCameraPosition = position;
            if (ExternalCameraPositionSet != null) ExternalCameraPositionSet(position);
        }
    }

    /// <summary>Turns the camera around its target, by the player's drag or directly.</summary>
    public class CameraFreeMove : MonoBehaviour
    {
        public static CameraFreeMove Instance { get; private set; }

        public event Action CameraMoved;

        public float Yaw { get; private set; }
        public float Pitch { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Adds the arguments to the stored angles as deltas, then builds the rotation from the
        /// totals with no roll. For example, with Yaw 30 and Pitch 0, a call with (10, -5) leaves
        /// Yaw 40 and Pitch -5. Calls made here directly do not raise CameraMoved.
        /// </summary>
        public void AngleCameraDirectly(float yaw, float pitch)
        {
            Yaw += yaw;
            Pitch += pitch;
            transform.rotation = Quaternion.Euler(Pitch, Yaw, 0f);
        }

        /// <summary>The player drags the camera round.</summary>
        public void MoveByPlayer(float yaw, float pitch)
        {
            // Same turn as a direct one, plus CameraMoved, so listeners can tell a player's drag
            // apart from a set made by code.
            AngleCameraDirectly(yaw, pitch);
            if (CameraMoved != null) CameraMoved();
        }
    }
}

namespace Gameplay.Level
{
}
