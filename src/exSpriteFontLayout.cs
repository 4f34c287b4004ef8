/*
 * Word-wraps text shown by an ex2D sprite font to MaxWidth by inserting line breaks, and records
 * how many rows that produced. It also offers a shrunken scale when rows exceed maxRows. Start
 * captures the font's starting x scale, so it must run before SetFontScale gives a useful result.
 * Start also turns multiline on so the inserted breaks take effect.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[ExecuteInEditMode, DisallowMultipleComponent]
public class exSpriteFontLayout : MonoBehaviour
{
    public exSpriteFont SpriteFont;
    public float initialScale = 0;
    public int maxRows;

    public float MaxWidth = 400.0f;
    public float MaxHeight = 150.0f;

    /// <summary>
    /// check how many line sperated by \n exist on spriteFont
    /// </summary>
    private int rows = 0;
    public int Rows
    {
        get { return rows; }
    }

    void Start()
    {
        if (SpriteFont == null)
        {
            SpriteFont = GetComponent<exSpriteFont>();
        }

        if (SpriteFont.useMultiline == false)
            SpriteFont.useMultiline = true;

        initialScale = SpriteFont.scale.x;
    }

    public string text
    {
        get
        {
            return SpriteFont.text;
        }
        set
        {
            SetText(value);
        }
    }
    public void SetText(string aText)
    {
        SetText(aText, false);
    }

    /// <summary>
    /// The raw text is committed first so GetCharRect returns per-character rectangles. recIndex
    /// walks those rectangles in order across all words, counting each re-added space as one
    /// character.
    /// </summary>
    public void SetText(string aText, bool changeScale)
    {
        SpriteFont.text = aText;
        SpriteFont.Commit();

        float width = 0.0f;
        int recIndex = 0;

        string line = string.Empty;
        string[] words = aText.Split(' ');
        List<string> lines = new List<string>();
        for (int i = 0; i < words.Length; ++i)
        {
            string word = words[i];
            float wordWidth = 0.0f;
            if (i < words.Length - 1) word += " ";

            for (int j = 0; j < word.Length; j++)
            {
                wordWidth += SpriteFont.GetCharRect(recIndex).width;
                recIndex++;
            }
                
            // A word that would push a started line past MaxWidth starts a new line. For example,
            // with MaxWidth 400 and word widths 150, 200 and 100, the first two share a 350-wide
            // line and the third begins the second line.
            if (width + wordWidth > MaxWidth && line.Length > 0)
            {
                lines.Add(line);
                line = string.Empty;
                width = 0.0f;
            }

            line += word;
            width += wordWidth;

            // The last word gets no trailing space, and its line is flushed here so no text is
            // lost after the loop.
            if (i == words.Length - 1)
            {
                lines.Add(line);
            }
        }
      
        // Rows is the count after wrapping. Lines are joined with \n, with none after the last.
        rows = lines.Count;
        string addedRows = string.Empty;
        for (int i = 0; i < lines.Count; i++)
        {
            string item = i == lines.Count - 1 ? lines[i] : lines[i] + "\n";
            addedRows += item;
        }

        SpriteFont.text = addedRows;
        SpriteFont.Commit();
    }

    /// <summary>
    /// Only returns the scale and does not apply it. For example, initialScale 1, maxRows 2 and 4
    /// rows give 0.5 on both axes. At or under maxRows the initial scale comes back unchanged.
    /// </summary>
    public Vector2 SetFontScale()
    {
        if(rows > maxRows)
        {
            float scale = initialScale * maxRows / rows;
            return new Vector2(scale, scale);
        }
        else
        {
            return new Vector2(initialScale, initialScale);
        }
    }
}
