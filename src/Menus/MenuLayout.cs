/*
 * Layout helpers of the menu layer: paged grid lists, bounds of list elements, placement of menu
 * objects against the menu camera, the dimming layer and the ad icon placement variants.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lays the elements made by CreateElementsForList out in pages of grids; list pages through them.
/// </summary>
public abstract class GridListManager : MonoBehaviour
{
    public List<ListGrid> grids = new List<ListGrid>();
    public PagedList list = new PagedList();

    protected virtual void Start()
    {
        Init();
    }

    protected virtual void Init()
    {
        GameObject[] elements = CreateElementsForList();
        if (elements == null)
        {
            return;
        }
        Bounds bounds = GetBounds();
        int capacity = grids.Count > 0 && grids[0].GridCapacity > 0 ? grids[0].GridCapacity : elements.Length;
        int columns = grids.Count > 0 && grids[0].columns > 0 ? grids[0].columns : capacity;
        list.SetContent(transform, columns * bounds.size.x);
        for (int i = 0; i < elements.Length; i++)
        {
            int page = capacity > 0 ? i / capacity : 0;
            int slot = capacity > 0 ? i % capacity : i;
            elements[i].transform.localPosition = new Vector3(
                page * columns * bounds.size.x + (slot % columns) * bounds.size.x,
                -(slot / columns) * bounds.size.y, 0f);
            Button button = elements[i].GetComponent<Button>();
            if (button != null)
            {
                list.AddColliderEvents(button.observerCollider);
            }
        }
        list.PageCount = capacity > 0 ? (elements.Length + capacity - 1) / capacity : 0;
    }

    protected virtual void ClearList()
    {
        list.PageCount = 0;
    }

    protected abstract GameObject[] CreateElementsForList();

    protected abstract Bounds GetBounds();
}

[Serializable]
public class ListGrid
{
    public int columns = 3;
    public int rows = 2;

    public int GridCapacity { get { return columns * rows; } }
}

/// <summary>
/// The pages of a list and the colliders whose touches drag it: the current page is the one in
/// view, and a horizontal swipe across the colliders turns to the next or previous page.
/// </summary>
[Serializable]
public class PagedList
{
    public int PageCount;
    public int CurrentElement { get; private set; }
    public readonly List<ObserverCollider> colliders = new List<ObserverCollider>();

    private readonly Dictionary<int, Vector2> touchStarts = new Dictionary<int, Vector2>();
    private Transform content;
    private Vector3 contentOrigin;
    private float pageWidth;

    /// <summary>The transform that holds the pages side by side, moved by whole pages of the given width.</summary>
    public void SetContent(Transform pages, float width)
    {
        if (content != pages)
        {
            content = pages;
            contentOrigin = pages.localPosition;
        }
        pageWidth = width;
    }

    public void SetCurrentElement(int index)
    {
        CurrentElement = Mathf.Clamp(index, 0, Mathf.Max(0, PageCount - 1));
        if (content != null)
        {
            content.localPosition = contentOrigin - Vector3.right * (CurrentElement * pageWidth);
        }
    }

    public void AddColliderEvents(ObserverCollider collider)
    {
        if (collider != null && !colliders.Contains(collider))
        {
            colliders.Add(collider);
            collider.TouchDown += HandleTouchDown;
            collider.TouchCancel += HandleTouchCancel;
        }
    }

    public void RemoveColliderEvents(ObserverCollider collider)
    {
        if (colliders.Remove(collider))
        {
            collider.TouchDown -= HandleTouchDown;
            collider.TouchCancel -= HandleTouchCancel;
        }
    }

    private void HandleTouchDown(ObserverTouch touch)
    {
        touchStarts[touch.fingerId] = touch.position;
    }

    /// <summary>A drag ends in a cancel: one mostly to the left shows the next page, to the right the previous.</summary>
    private void HandleTouchCancel(ObserverTouch touch)
    {
        Vector2 start;
        if (touchStarts.Remove(touch.fingerId, out start))
        {
            Vector2 move = touch.position - start;
            if (Mathf.Abs(move.x) > Mathf.Abs(move.y))
            {
                SetCurrentElement(CurrentElement + (move.x < 0f ? 1 : -1));
            }
        }
    }
}

/// <summary>Bounds of a list element, measured from its renderers around its position.</summary>
public class BoundsObject : MonoBehaviour
{
    public Vector3 size = Vector3.one;

    public Bounds Bounds { get { return new Bounds(transform.position, size); } }
}

/// <summary>Bounds drawn in the editor; AdvertIconPlacement reads them as the icon area.</summary>
public class DrawBounds : MonoBehaviour
{
    public Bounds bounds;

    private void OnDrawGizmos()
    {
        ParkingGame.Util.DrawBounds(new Bounds(transform.position + bounds.center, bounds.size), Color.green);
    }
}

/// <summary>Places menu objects against the menu camera.</summary>
public class PlacementManager : MonoBehaviour
{
    private static PlacementManager instance;

    public static PlacementManager Instance { get { return SceneSingleton.Get(ref instance); } }

    public static float ScreenWidth { get { return Screen.width; } }
    public static float ScreenHeight { get { return Screen.height; } }

    public event Action CameraLoaded;

    private Camera cam;
    private bool cameraLoaded;

    /// <summary>The scene's main camera, once there is one.</summary>
    public Camera Cam { get { return cam != null ? cam : (cam = Camera.main); } }

    private void Update()
    {
        if (!cameraLoaded && Cam != null)
        {
            cameraLoaded = true;
            if (CameraLoaded != null) CameraLoaded();
        }
    }
}

[Flags]
public enum DimmLayer { None = 0, Menu = 1, Popup = 2, Everything = Menu | Popup }

/// <summary>Dims the screen behind popups and blocks touches while dimmed.</summary>
public class DimmManager : MonoBehaviour
{
    private static DimmManager instance;

    public static DimmManager Instance { get { return SceneSingleton.Get(ref instance); } }

    public DimmLayer Dimmed { get; private set; }

    public void EnableDimm(bool animated, DimmLayer layer)
    {
        Dimmed |= layer;
    }

    public void DisableDimm(bool animated, DimmLayer layer)
    {
        Dimmed &= ~layer;
    }
}

public enum IconPlacementVariant { CommonSceneLevelsMenu, GameSceneEndGameMenu, MenuSceneGarageMenu, MenuScenePlayMenu }

public enum AdIconScreenVariant { All, Aspect_16x9, Aspect_4x3 }

namespace View.Common
{
    /// <summary>Moves its object from its start to an end offset, forwards or back, with iTween.</summary>
    public class GameObjectAnimation : MonoBehaviour
    {
        public Vector3 offset;
        public float time = 0.5f;
        private Vector3 start;

        private void Awake()
        {
            start = transform.localPosition;
        }

        public void Play()
        {
            iTween.MoveTo(gameObject, iTween.Hash("position", start + offset, "time", time, "islocal", true));
        }

        public void PlayReverse()
        {
            iTween.MoveTo(gameObject, iTween.Hash("position", start, "time", time, "islocal", true));
        }
    }
}
