/*
 * Stand-in for the ex2D sprite library: sprite text (exSpriteFont) laid out with fixed-width
 * characters, and bordered sprites (exSpriteBorder). Nothing is drawn; the text's size is handed
 * to the object's renderer so its bounds follow the text.
 */
using System.Collections.Generic;
using UnityEngine;

public class exPlane : MonoBehaviour
{
    public Color color = Color.white;
    public float width = 1f;
    public float height = 1f;
}

[RequireComponent(typeof(MeshRenderer))]
public class exSpriteFont : exPlane
{
    public string text = "";
    public bool useMultiline;
    public Vector2 scale = new Vector2(1f, 1f);
    public Color topColor = Color.white;
    public Color botColor = Color.white;
    /// <summary>Advance of one character and height of one line, before scale.</summary>
    public float charWidth = 20f;
    public float lineHeight = 32f;
    List<Rect> charRects = new List<Rect>();

    /// <summary>Lays the text out again: one rectangle per character, lines broken at '\n' when multiline.</summary>
    public void Commit()
    {
        charRects = new List<Rect>();
        float x = 0f, y = 0f, widest = 0f;
        foreach (char ch in text ?? "")
        {
            if (ch == '\n' && useMultiline) { charRects.Add(new Rect(x, y, 0f, lineHeight * scale.y)); x = 0f; y -= lineHeight * scale.y; continue; }
            charRects.Add(new Rect(x, y, charWidth * scale.x, lineHeight * scale.y));
            x += charWidth * scale.x;
            widest = Mathf.Max(widest, x);
        }
        width = widest;
        height = -y + lineHeight * scale.y;
        GetComponent<Renderer>().size = new Vector3(width, height, 0f);
    }

    public Rect GetCharRect(int index) { return charRects[index]; }

    public MeshFilter meshFilter { get { return GetComponent<MeshFilter>() ?? gameObject.AddComponent<MeshFilter>(); } }
    /// <summary>Rebuilds the text's mesh from its current text.</summary>
    public void UpdateMesh(Mesh mesh) { Commit(); }

    void Awake() { Commit(); }
}

public class exSpriteBorder : exPlane { }
