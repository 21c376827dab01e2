/*
 * Draws a centred bar at the top of the screen with IMGUI, holding a "SPECTATING" header with the
 * followed player's name (or "Full Map") and a row of key hints matched to the current mode.
 * Update fades the opacity toward shown or hidden and eases the accent colour toward the target
 * player's colour. OnGUI first measures every row, then draws with every colour multiplied by that
 * opacity. Rounded shapes come from small generated textures, cached once per radius and stretched
 * with nine-slice borders. While fading out after spectating ends, the last shown target keeps the
 * text steady.
 */
using System.Collections.Generic;
using System.Linq;
using UnboundLib.Extensions;
using UnityEngine;

namespace SpectatePlus
{
    /// <summary>
    /// Top-of-screen hint bar drawn with the legacy IMGUI (no asset bundle needed).
    /// Fades in while the camera is in post-death spectate mode.
    /// </summary>
    public class SpectateHud : MonoBehaviour
    {
        private static readonly Color CardColor = new Color(0.06f, 0.07f, 0.10f, 0.86f);
        private static readonly Color CardBorder = new Color(1f, 1f, 1f, 0.09f);
        private static readonly Color LabelColor = new Color(0.62f, 0.67f, 0.78f, 1f);
        private static readonly Color HintColor = new Color(0.8f, 0.83f, 0.9f, 1f);
        private static readonly Color KeyFill = new Color(1f, 1f, 1f, 0.12f);
        private static readonly Color KeyBorder = new Color(1f, 1f, 1f, 0.22f);
        private static readonly Color OverviewAccent = new Color(0.45f, 0.78f, 1f, 1f);

        private readonly Dictionary<int, GUIStyle> _roundedStyles = new Dictionary<int, GUIStyle>();
        private GUIStyle _labelStyle, _nameStyle, _hintStyle, _keyStyle;
        /// <summary>
        /// Negative so the first OnGUI always builds the styles.
        /// </summary>
        private float _builtForScale = -1f;
        private float _alpha;
        private Color _accent = OverviewAccent;
        private Player _shownTarget;

        private void Update()
        {
            bool show = SpectateController.Instance != null && SpectateController.Instance.IsActive && SpectatePlus.ShowHud.Value;
            // Moves at 5 per second, so a full fade takes 0.2 seconds of unscaled time.
            _alpha = Mathf.MoveTowards(_alpha, show ? 1f : 0f, Time.unscaledDeltaTime * 5f);

            if (show)
            {
                Player target = SpectateController.Instance.FollowTarget;
                _shownTarget = target;
                Color wanted = target != null ? PlayerColor(target) : OverviewAccent;
                // A per-frame lerp of about ten times the frame time, so the accent eases toward
                // the target colour rather than snapping.
                _accent = Color.Lerp(_accent, wanted, Time.unscaledDeltaTime * 10f);
            }
        }

        private void OnGUI()
        {
            SpectateController ctrl = SpectateController.Instance;
            if (_alpha <= 0.001f || ctrl == null) return;

            // Scale relative to a 1080-pixel-high screen, clamped to 0.6–2.5; 720p gives about
            // 0.67.
            float s = Mathf.Clamp(Screen.height / 1080f, 0.6f, 2.5f);
            BuildStyles(s);

            // After deactivation the remembered target is used, so the name doesn't switch to
            // "Full Map" during the fade-out.
            Player target = ctrl.IsActive ? ctrl.FollowTarget : _shownTarget;
            string status = "SPECTATING";
            string name = target != null ? SpectateController.DisplayName(target) : "Full Map";

            List<(string[] keys, string hint)> groups = new List<(string[] keys, string hint)>();
            string prevKey = KeyLabel(SpectatePlus.FollowPrevKey.Value), nextKey = KeyLabel(SpectatePlus.FollowNextKey.Value);
            if (target != null)
            {
                groups.Add((new[] { prevKey, nextKey }, "Switch"));
                groups.Add((new[] { KeyLabel(SpectatePlus.OverviewKey.Value) }, "Full map"));
            }
            else
            {
                groups.Add((new[] { prevKey, nextKey }, "Follow player"));
                if (SpectatePlus.EdgePanEnabled.Value)
                    groups.Add((null, "Mouse to edge to pan"));
            }
            if (SpectatePlus.ScrollZoomEnabled.Value)
                groups.Add((new[] { "Scroll" }, "Zoom"));

            float keyPadX = 8f * s, keyH = 24f * s, keyGap = 4f * s, keyTextGap = 7f * s, groupGap = 20f * s;
            float pad = 22f * s, gap = 8f * s;

            Vector2 statusSize = _labelStyle.CalcSize(new GUIContent(status));
            Vector2 nameSize = _nameStyle.CalcSize(new GUIContent(name));
            // The 12·s spacer, the dot width (gap, 8·s) and the 7·s spacer match the advances used
            // when drawing the header below, so the row centres exactly.
            float headRow = statusSize.x + 12f * s /*dot*/ + gap + 7f * s + nameSize.x;
            float headerH = Mathf.Max(statusSize.y, nameSize.y);

            float hintsWidth = 0f;
            for (int g = 0; g < groups.Count; g++)
            {
                hintsWidth += GroupWidth(groups[g], keyPadX, keyGap, keyTextGap, s);
                if (g > 0) hintsWidth += groupGap;
            }

            float barW = Mathf.Max(headRow, hintsWidth) + pad * 2f;
            // Top padding 12·s, the header, 9·s, the key row and 19·s at the bottom, which leaves
            // room for the accent underline.
            float barH = 12f * s + headerH + 9f * s + keyH + 19f * s;
            // Starts 12·s higher and eases down; at half opacity EaseOut gives 0.75, so the offset
            // is −3·s.
            float slide = (1f - EaseOut(_alpha)) * -12f * s;
            Rect bar = new Rect(Mathf.Round((Screen.width - barW) * 0.5f), Mathf.Round(22f * s + slide), Mathf.Round(barW), Mathf.Round(barH));
            // GUI.color is global IMGUI state; it is restored at the end so later GUI code isn't
            // tinted.
            Color oldC = GUI.color;

            float radius = 14f * s;
            DrawRounded(bar, radius, CardBorder);
            // The fill is inset by one pixel with a one-pixel-smaller radius over the border
            // shape, leaving a one-pixel outline.
            DrawRounded(Inset(bar, 1f), radius - 1f, CardColor);
            float underlineH = Mathf.Max(2f, 3f * s);
            // Inset horizontally by the corner radius so the underline stays on the straight part
            // of the bottom edge.
            Rect underline = new Rect(bar.x + radius, bar.yMax - underlineH - 1f, bar.width - radius * 2f, underlineH);
            DrawRounded(underline, underlineH * 0.5f, new Color(_accent.r, _accent.g, _accent.b, 0.85f));

            float hx = bar.x + (bar.width - headRow) * 0.5f;
            float hy = bar.y + 12f * s;
            DrawText(new Rect(hx, hy + (headerH - statusSize.y) * 0.5f, statusSize.x, statusSize.y), status, _labelStyle, LabelColor);
            hx += statusSize.x + 12f * s;
            DrawRounded(new Rect(hx, hy + (headerH - 8f * s) * 0.5f, 8f * s, 8f * s), 8f * s * 0.5f, _accent);
            hx += 8f * s + 7f * s;
            DrawText(new Rect(hx, hy + (headerH - nameSize.y) * 0.5f, nameSize.x, nameSize.y), name, _nameStyle, Color.Lerp(Color.white, _accent, 0.35f));

            float hintsY = bar.y + 12f * s + headerH + 9f * s;
            // The x cursor advances exactly as GroupWidth measures, so the hint row ends up
            // centred.
            float x = bar.x + (bar.width - hintsWidth) * 0.5f;
            for (int gi = 0; gi < groups.Count; gi++)
            {
                if (gi > 0)
                {
                    float dotSize = 3f * s;
                    // A small separator dot centred in the gap between groups.
                    DrawRounded(new Rect(x + (groupGap - dotSize) * 0.5f, hintsY + (keyH - dotSize) * 0.5f, dotSize, dotSize), dotSize * 0.5f, new Color(1f, 1f, 1f, 0.25f));
                    x += groupGap;
                }
                var group = groups[gi];
                if (group.keys != null)
                {
                    foreach (string key in group.keys)
                    {
                        Vector2 kSize = _keyStyle.CalcSize(new GUIContent(key));
                        // Key boxes are at least as wide as they are tall, so single-character
                        // keys are square.
                        float kw = Mathf.Max(keyH, kSize.x + keyPadX * 2f);
                        Rect kr = new Rect(x, hintsY, kw, keyH);
                        DrawRounded(kr, 5f * s, KeyBorder);
                        DrawRounded(Inset(kr, 1f), 4f * s, KeyFill);
                        DrawText(kr, key, _keyStyle, Color.white);
                        x += kw + keyGap;
                    }
                    // Replaces the last key's trailing gap with the wider gap before the hint
                    // text.
                    x += keyTextGap - keyGap;
                }
                Vector2 hSize = _hintStyle.CalcSize(new GUIContent(group.hint));
                DrawText(new Rect(x, hintsY + (keyH - hSize.y) * 0.5f, hSize.x, hSize.y), group.hint, _hintStyle, HintColor);
                x += hSize.x;
            }

            GUI.color = oldC;
        }

        /// <summary>
        /// Must mirror the drawing loop in OnGUI; any change to spacing there has to be made here
        /// too.
        /// </summary>
        private float GroupWidth((string[] keys, string hint) group, float keyPadX, float keyGap, float keyTextGap, float s)
        {
            float w = 0f;
            float keyMin = 24f * s;
            if (group.keys != null)
            {
                foreach (string key in group.keys)
                    w += Mathf.Max(keyMin, _keyStyle.CalcSize(new GUIContent(key)).x + keyPadX * 2f) + keyGap;
                w += keyTextGap - keyGap;
            }
            return w + _hintStyle.CalcSize(new GUIContent(group.hint)).x;
        }

        private void DrawText(Rect r, string text, GUIStyle style, Color color)
        {
            // Styles are built with white text, so this tint supplies the whole colour and the
            // fade.
            GUI.color = new Color(color.r, color.g, color.b, color.a * _alpha);
            GUI.Label(r, text, style);
        }

        private void DrawRounded(Rect r, float radius, Color color)
        {
            // OnGUI runs for layout and input events too; GUIStyle.Draw only paints during
            // Repaint, so other passes are skipped.
            if (Event.current.type != EventType.Repaint) return;
            // Rounding and clamping to 1–64 pixels bounds how many cached textures exist and how
            // large each can be.
            int radiusPx = Mathf.Clamp(Mathf.RoundToInt(radius), 1, 64);
            GUI.color = new Color(color.r, color.g, color.b, color.a * _alpha);
            RoundedStyle(radiusPx).Draw(r, false, false, false, false);
        }

        private GUIStyle RoundedStyle(int radius)
        {
            // The null check on the background also catches a texture Unity has destroyed, through
            // its overloaded null comparison, and rebuilds it.
            if (_roundedStyles.TryGetValue(radius, out GUIStyle cached) && cached.normal.background != null)
                return cached;
            int size = radius * 2 + 2;
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, hideFlags = HideFlags.HideAndDontSave };
            Color[] pixels = new Color[size * size];
            float center = size * 0.5f;
            for (int py = 0; py < size; py++)
                for (int px = 0; px < size; px++)
                {
                    // Distance from each pixel centre to a one-pixel core square, so the corners
                    // become quarter circles of the given radius.
                    float dx = Mathf.Max(Mathf.Abs(px + 0.5f - center) - (center - radius), 0f);
                    float dy = Mathf.Max(Mathf.Abs(py + 0.5f - center) - (center - radius), 0f);
                    float dist = Mathf.Sqrt(dx * dx + dy * dy);
                    // Anti-aliases over about one pixel. Example: radius 4 (size 10) gives corner
                    // pixel (0,0) a distance of 4.95 and coverage 0, while pixel (5,0) has
                    // distance 3.5 and coverage 1.
                    float coverage = Mathf.Clamp01(radius - dist + 0.5f);
                    pixels[py * size + px] = new Color(1f, 1f, 1f, coverage);
                }
            tex.SetPixels(pixels);
            tex.Apply();
            // Borders of radius + 1 keep the corners unstretched when the texture is nine-sliced
            // to any rectangle size.
            cached = new GUIStyle { border = new RectOffset(radius + 1, radius + 1, radius + 1, radius + 1) };
            cached.normal.background = tex;
            _roundedStyles[radius] = cached;
            return cached;
        }

        private void BuildStyles(float s)
        {
            // Styles are rebuilt only when the screen scale changes.
            if (_labelStyle != null && Mathf.Approximately(s, _builtForScale)) return;
            _builtForScale = s;
            _labelStyle = new GUIStyle(GUI.skin.label) { fontSize = Mathf.RoundToInt(13f * s), fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleLeft, wordWrap = false, padding = new RectOffset(0, 0, 0, 0), margin = new RectOffset(0, 0, 0, 0) };
            _nameStyle = new GUIStyle(_labelStyle) { fontSize = Mathf.RoundToInt(13f * s) };
            _hintStyle = new GUIStyle(_labelStyle) { fontSize = Mathf.RoundToInt(15f * s), fontStyle = FontStyle.Normal };
            _keyStyle = new GUIStyle(_labelStyle) { fontSize = Mathf.RoundToInt(13f * s), alignment = TextAnchor.MiddleCenter };
            foreach (GUIStyle st in new[] { _labelStyle, _nameStyle, _hintStyle, _keyStyle })
                st.normal.textColor = Color.white;
        }

        private static Rect Inset(Rect r, float d) => new Rect(r.x + d, r.y + d, r.width - d * 2f, r.height - d * 2f);
        private static float EaseOut(float t) => 1f - (1f - t) * (1f - t);

        private static Color PlayerColor(Player p)
        {
            try
            {
                Color.RGBToHSV(PlayerSkinBank.GetPlayerSkinColors(p.colorID()).winText, out float h, out float sat, out float v);
                // Caps saturation and raises brightness to at least 0.85 so the accent stays
                // readable on the dark card.
                return Color.HSVToRGB(h, Mathf.Min(sat, 0.85f), Mathf.Max(v, 0.85f));
            }
            catch
            {
                // Any failure while looking up the skin colour falls back to the overview accent.
                return OverviewAccent;
            }
        }

        private static string KeyLabel(KeyCode key)
        {
            switch (key)
            {
                case KeyCode.LeftArrow: return "←";
                case KeyCode.RightArrow: return "→";
                case KeyCode.UpArrow: return "↑";
                case KeyCode.DownArrow: return "↓";
                case KeyCode.LeftShift: return "L-Shift";
                case KeyCode.RightShift: return "R-Shift";
                case KeyCode.LeftControl: return "L-Ctrl";
                case KeyCode.RightControl: return "R-Ctrl";
                case KeyCode.Mouse2: return "M3";
                case KeyCode.Mouse3: return "M4";
                case KeyCode.Mouse4: return "M5";
                case KeyCode.Mouse5: return "M6";
                case KeyCode.Mouse6: return "M7";
            }
            string s = key.ToString();
            // Example: Alpha1 becomes "1", and Keypad5 becomes "Num 5"; other keys keep their enum
            // name.
            if (s.StartsWith("Alpha")) return s.Substring(5);
            if (s.StartsWith("Keypad")) return "Num " + s.Substring(6);
            return s;
        }
    }
}
