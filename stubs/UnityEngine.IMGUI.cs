// Stand-in for Unity's colours and immediate-mode GUI (GUI, GUIStyle, Event, Texture2D). There is
// no renderer: GUI.Label keeps the texts that a Repaint pass draws, so the host can show them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f);

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        public static void RGBToHSV(Color rgb, out float h, out float s, out float v)
        {
            float max = Math.Max(rgb.r, Math.Max(rgb.g, rgb.b));
            float delta = max - Math.Min(rgb.r, Math.Min(rgb.g, rgb.b));
            v = max;
            s = max > 0f ? delta / max : 0f;
            if (delta <= 0f)
            {
                h = 0f;
                return;
            }
            float sector = max == rgb.r ? (rgb.g - rgb.b) / delta : max == rgb.g ? 2f + (rgb.b - rgb.r) / delta : 4f + (rgb.r - rgb.g) / delta;
            h = (sector / 6f + 1f) % 1f;
        }

        public static Color HSVToRGB(float h, float s, float v)
        {
            // Each channel is v less the part of the saturation that its distance from the hue removes.
            float Channel(float n)
            {
                float k = (n + h * 6f) % 6f;
                return v - v * s * Mathf.Clamp01(Math.Min(k, 4f - k));
            }
            return new Color(Channel(5f), Channel(3f), Channel(1f));
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float yMax => y + height;
    }

    public class RectOffset
    {
        public int left, right, top, bottom;

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }
    }

    public enum FontStyle { Normal, Bold }

    public enum TextAnchor { MiddleLeft, MiddleCenter }

    public enum EventType { Layout, Repaint }

    public enum TextureFormat { RGBA32 }

    public enum TextureWrapMode { Repeat, Clamp }

    public enum FilterMode { Point, Bilinear }

    [Flags]
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public class Event
    {
        /// <summary>
        /// Here this is always the same object, whose type stays as it was last set; in Unity it is
        /// the event being processed, which changes with each OnGUI pass.
        /// </summary>
        public static Event current { get; } = new Event();

        public EventType type { get; set; }
    }

    public class Texture2D : Object
    {
        private Color[] _pixels;

        /// <summary>
        /// Only a pixel buffer is kept here: format and mipChain are ignored and, unlike Unity's
        /// Texture2D, no width or height can be read back.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            _pixels = new Color[width * height];
        }

        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }
        public HideFlags hideFlags { get; set; }

        public void SetPixels(Color[] colors) => _pixels = (Color[])colors.Clone();

        // Apply uploads the pixels to the graphics card, which this stand-in doesn't have.
        public void Apply()
        {
        }
    }

    public class GUIContent
    {
        public GUIContent(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
        public Texture2D background { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            padding = other.padding;
            margin = other.margin;
            border = other.border;
            normal.textColor = other.normal.textColor;
            normal.background = other.normal.background;
        }

        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public RectOffset padding { get; set; } = new RectOffset(0, 0, 0, 0);
        public RectOffset margin { get; set; } = new RectOffset(0, 0, 0, 0);
        public RectOffset border { get; set; } = new RectOffset(0, 0, 0, 0);
        public GUIStyleState normal { get; } = new GUIStyleState();

        /// <summary>An estimate with no font: an average glyph is 0.6 of the font size wide.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            // Size 0 means the skin's default font size.
            float size = fontSize > 0 ? fontSize : 13f;
            // With "abc" at size 20 and no padding, this gives 3 × 20 × 0.6 = 36 wide and 20 × 1.3
            // = 26 high; Unity measures the font's glyphs instead.
            return new Vector2(content.text.Length * size * 0.6f + padding.left + padding.right,
                size * 1.3f + padding.top + padding.bottom);
        }

        // Drawing the background is the renderer's work; there is none here.
        public void Draw(Rect position, bool isHover, bool isActive, bool on, bool hasKeyboardFocus)
        {
        }
    }

    public class GUISkin
    {
        public GUIStyle label { get; } = new GUIStyle();
    }

    public static class GUI
    {
        internal static readonly List<string> s_drawn = new List<string>();

        public static Color color { get; set; } = Color.white;
        public static GUISkin skin { get; } = new GUISkin();

        /// <summary>The texts that the last frame's Repaint pass drew, in order.</summary>
        public static IReadOnlyList<string> Drawn => s_drawn;

        /// <summary>
        /// Here a label is only recorded on a Repaint pass, and position and style are ignored;
        /// Unity draws the text there.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style)
        {
            if (Event.current.type == EventType.Repaint)
            {
                s_drawn.Add(text);
            }
        }
    }
}
