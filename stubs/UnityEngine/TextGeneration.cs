// Stand-in for the Unity engine: members reached by the play and home scripts (trigger colliders,
// text measuring). Nothing is drawn: text sizes are the same plain estimate that Text.preferredWidth
// and Text.preferredHeight give (half the font size per character, one font size per line).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Collider2D
    {
        /// <summary>A trigger collider reports touches and overlaps but does not push.</summary>
        public bool isTrigger { get; set; }
    }

    /// <summary>The settings a text is laid out with: font, size, spacing, wrapping and the box it must fit.</summary>
    public partial struct TextGenerationSettings
    {
        public Font font;
        public Color color;
        public int fontSize;
        public float lineSpacing;
        public bool richText;
        public float scaleFactor;
        public FontStyle fontStyle;
        public TextAnchor textAnchor;
        public bool resizeTextForBestFit;
        public int resizeTextMinSize;
        public int resizeTextMaxSize;
        public bool updateBounds;
        public VerticalWrapMode verticalOverflow;
        public HorizontalWrapMode horizontalOverflow;
        /// <summary>The box size; a zero axis is unbounded.</summary>
        public Vector2 generationExtents;
        public Vector2 pivot;
        public bool generateOutOfBounds;
    }

    /// <summary>Measures text laid out with given settings.</summary>
    public partial class TextGenerator
    {
        public TextGenerator() { }
        public TextGenerator(int initialCapacity) { }

        static float Scale(TextGenerationSettings settings)
        {
            return settings.scaleFactor > 0f ? settings.scaleFactor : 1f;
        }

        static float CharWidth(TextGenerationSettings settings)
        {
            return settings.fontSize * 0.5f;
        }

        /// <summary>Width of the longest line when nothing wraps.</summary>
        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            if (string.IsNullOrEmpty(str)) return 0f;
            int longest = 0;
            foreach (string line in str.Split('\n'))
            {
                longest = Math.Max(longest, line.Length);
            }
            return longest * CharWidth(settings) * Scale(settings);
        }

        /// <summary>
        /// Height of the text: each line of the text takes one font size times the line spacing, and a
        /// line wider than the box (when it wraps and the box has a width) takes as many lines as it needs.
        /// </summary>
        public float GetPreferredHeight(string str, TextGenerationSettings settings)
        {
            if (string.IsNullOrEmpty(str)) return 0f;
            float spacing = settings.lineSpacing > 0f ? settings.lineSpacing : 1f;
            float boxWidth = settings.generationExtents.x;
            bool wraps = settings.horizontalOverflow == HorizontalWrapMode.Wrap && boxWidth > 0f;
            int lines = 0;
            foreach (string line in str.Split('\n'))
            {
                float width = line.Length * CharWidth(settings);
                if (wraps && width > boxWidth)
                {
                    lines += Mathf.CeilToInt(width / boxWidth);
                }
                else
                {
                    lines += 1;
                }
            }
            return lines * settings.fontSize * spacing * Scale(settings);
        }
    }
}

namespace UnityEngine.UI
{
    public partial class Text
    {
        TextGenerator textGenerator;

        /// <summary>The generator that measured this text's last layout.</summary>
        public TextGenerator cachedTextGenerator
        {
            get
            {
                if (textGenerator == null) textGenerator = new TextGenerator();
                return textGenerator;
            }
        }

        /// <summary>This text's own settings, for a box of the given size.</summary>
        public TextGenerationSettings GetGenerationSettings(Vector2 extents)
        {
            return new TextGenerationSettings
            {
                font = font,
                color = color,
                fontSize = fontSize,
                lineSpacing = lineSpacing,
                richText = supportRichText,
                scaleFactor = 1f,
                fontStyle = fontStyle,
                textAnchor = alignment,
                resizeTextForBestFit = resizeTextForBestFit,
                resizeTextMinSize = resizeTextMinSize,
                resizeTextMaxSize = resizeTextMaxSize,
                updateBounds = false,
                verticalOverflow = verticalOverflow,
                horizontalOverflow = horizontalOverflow,
                generationExtents = extents,
                pivot = rectTransform != null ? rectTransform.pivot : new Vector2(0.5f, 0.5f),
                generateOutOfBounds = true,
            };
        }
    }
}
