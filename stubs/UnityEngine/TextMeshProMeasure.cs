// Stand-in for the Unity engine: TextMeshPro measuring that the chat and feed screens use to size
// their bubbles. No glyphs are measured: a character is half the font size wide and a line is the
// font size high, as the other text estimates of this stand-in.
using System;

namespace TMPro
{
    using UnityEngine;

    public abstract partial class TMP_Text
    {
        /// <summary>Whether the text is drawn by an orthographic camera; kept as set.</summary>
        public bool isOrthographic { get; set; }

        /// <summary>The size the text would take when wrapped at width (no wrapping when width is 0 or less).</summary>
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            float charWidth = fontSize * 0.5f;
            int perLine = (width > 0 && charWidth > 0) ? Math.Max(1, (int)(width / charWidth)) : int.MaxValue;
            int longest = 0;
            int lines = 0;
            foreach (string paragraph in (text ?? string.Empty).Split('\n'))
            {
                longest = Math.Max(longest, paragraph.Length);
                lines += paragraph.Length == 0 ? 1 : (paragraph.Length + perLine - 1) / perLine;
            }
            float w = longest * charWidth;
            if (width > 0 && w > width)
            {
                w = width;
            }
            return new Vector2(w, lines * fontSize);
        }
    }
}
