/*
 * Scrolls a block of exSpriteFont lines upward and fades each line by where it sits against a
 * visible box centred on this object. Start hooks the menu open and close events, collects the
 * lines in top-to-bottom order and parks the parent below the box. Opening the window named
 * "Credits" resets and starts the roll, and closing any window stops it and resets it. While the
 * roll is playing, Update rebuilds the box, moves the parent and recomputes every alpha, and the
 * roll stops once the lowest line has passed the top edge.
 */
using ParkingGame;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Credits : MonoBehaviour
{
    public Transform parent;
    /// <summary>
    /// Replaced in InitCredits and sorted highest first, so the last entry is the lowest line, and
    /// that line's exit ends the roll.
    /// </summary>
    List<exSpriteFont> lines = new List<exSpriteFont>();
    public float creditsSpeed = 10f;
    /// <summary>
    /// Height of the fade band inside the top and bottom edges; with zero, a line in the band is
    /// made fully transparent.
    /// </summary>
    public float hidingDistance;
    public Vector2 visibleArea;
    /// <summary>
    /// Rebuilt at the start of every Update from this transform's position and visibleArea, whether
    /// or not the roll is playing.
    /// </summary>
    Bounds bounds;
    bool isPlaying;

    private void Start()
    {
        MenuManager.Instance.MenuOpened += HandleMenuManagerInstanceMenuOpened;
        MenuManager.Instance.MenuClosed += HandleMenuManagerInstanceMenuClosed;

        InitCredits();
        ResetPosition();
        UpdateCreditsColor();
    }

    private void OnDestroy()
    {
        MenuManager.Instance.MenuOpened -= HandleMenuManagerInstanceMenuOpened;
        MenuManager.Instance.MenuClosed -= HandleMenuManagerInstanceMenuClosed;
    }

    private void HandleMenuManagerInstanceMenuClosed(MenuWindow obj)
    {
        StopCredits();
        ResetPosition();
        UpdateCreditsColor();
    }

    void InitCredits()
    {
        lines = GetComponentsInChildren<exSpriteFont>().ToList();
        // Negating y sorts in descending height: lines at y 5, 0 and -5 end up in that order.
        lines = lines.OrderBy((x) => -x.transform.position.y).ToList();
    }

    private void HandleMenuManagerInstanceMenuOpened(MenuWindow obj)
    {
        if (obj.name == "Credits")
        {
            StartCredits();
        }
    }

    void StartCredits()
    {
        Debug.Log("STARTING CREDITS ROLL");
        ResetPosition();
        isPlaying = true;
    }

    void ResetPosition()
    {
        if (gameObject && parent != null)
        {
            // Puts the parent half the visible height below its local origin, so visibleArea.y =
            // 10 gives (0, -5), while the existing z is kept.
            Vector3 originPos = -Vector3.up * visibleArea.y / 2;
            originPos.z = parent.transform.localPosition.z;
            parent.transform.localPosition = originPos;
        }
    }

    void StopCredits()
    {
        isPlaying = false;
    }

    void Update()
    {
        // The Vector2 size becomes a box with zero depth, centred on this object's world position.
        bounds = new Bounds(transform.position, visibleArea);
        if (isPlaying)
        {
            MoveCredits();
            UpdateCreditsColor();
        }
    }

    public void OnDrawGizmos()
    {
        ParkingGame.Util.DrawBounds(bounds, Color.red);
    }

    void MoveCredits()
    {
        // Moves creditsSpeed units per second upward in the parent's local space, independent of
        // frame rate.
        parent.transform.localPosition = parent.transform.localPosition + Vector3.up * Time.deltaTime * creditsSpeed;
    }

    void UpdateCreditsColor()
    {
        for (int i = 0; i < lines.Count; i++)
        {
            if (lines[i] != null)
            {
                // Branches go from top to bottom: the line's top edge is past the box top, so it
                // is hidden, and reaching this with the last index stops the roll.
                if ((lines[i].transform.position.y + lines[i].GetComponent<Renderer>().bounds.extents.y) > (bounds.max.y))
                {
                    SetTextAlpha(lines[i], 0);
                    if (i == (lines.Count - 1))
                    {
                        StopCredits();
                    }
                }
                else if ((lines[i].transform.position.y + lines[i].GetComponent<Renderer>().bounds.extents.y) > (bounds.max.y - hidingDistance))
                {
                    // delta is how far the top edge still is below the box top: with a top at 10,
                    // a band of 2 and a line top at 9.5, the alpha is 0.5 / 2 = 0.25.
                    float delta = Mathf.Abs(lines[i].transform.position.y + lines[i].GetComponent<Renderer>().bounds.extents.y - bounds.max.y);
                    if (hidingDistance == 0)
                    {
                        SetTextAlpha(lines[i], 0);
                    }
                    else
                    {
                        SetTextAlpha(lines[i], delta / hidingDistance);
                    }
                }
                else if ((lines[i].transform.position.y - lines[i].GetComponent<Renderer>().bounds.extents.y) > (bounds.min.y + hidingDistance))
                {
                    SetTextAlpha(lines[i], 1);
                }
                else if ((lines[i].transform.position.y - lines[i].GetComponent<Renderer>().bounds.extents.y) > (bounds.min.y))
                {
                    // The bottom edge lies inside the lower band, so the alpha grows as the line
                    // rises: a bottom 0.5 above the box bottom with a band of 2 gives 0.25.
                    float delta = Mathf.Abs(lines[i].transform.position.y - lines[i].GetComponent<Renderer>().bounds.extents.y - bounds.min.y);
                    if (hidingDistance == 0)
                    {
                        SetTextAlpha(lines[i], 0);
                    }
                    else
                    {
                        SetTextAlpha(lines[i], delta / hidingDistance);
                    }
                }
                else
                {
                    // The line is still entirely below the box.
                    SetTextAlpha(lines[i], 0);
                }
            }
        }
    }

    /// <summary>
    /// Only the alpha of the top and bottom gradient colours is changed, and each one is written
    /// only when it differs, so the RGB stays as authored.
    /// </summary>
    void SetTextAlpha(exSpriteFont font, float alpha)
    {
        Color col = font.topColor;
        if (col.a != alpha)
        {
            col.a = alpha;
            font.topColor = col;
        }

        col = font.botColor;
        if (col.a != alpha)
        {
            col.a = alpha;
            font.botColor = col;
        }
    }
}
