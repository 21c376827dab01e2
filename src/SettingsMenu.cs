/*
 * Builds the Spectate+ options page from BepInEx config entries and keeps its controls in step
 * with them. Each control helper creates a widget whose callback writes the config value. It also
 * registers a refresher closure that copies the value back into the widget. ResetDefaults restores
 * every entry and then runs those refreshers. Rebinding takes two steps: a key button arms a
 * pending rebind, then HandleRebind reads this frame's key presses, captures a key or Escape, and
 * restores the label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using TMPro;
using UnboundLib.Utils.UI;
using UnityEngine;
using UnityEngine.UI;

namespace SpectatePlus
{
    /// <summary>Options menu (ESC -> Options in-game) for toggles, sliders and keybinds.</summary>
    internal static class SettingsMenu
    {
        /// <summary>
        /// Font sizes passed to MenuHandler for each kind of row.
        /// </summary>
        private const int HeaderSize = 45;
        private const int ToggleSize = 40;
        private const int SliderSize = 30;
        private const int ButtonSize = 35;

        /// <summary>
        /// Every KeyCode except None, Escape and the two main mouse buttons. Escape is reserved for
        /// cancelling, and leaving out those mouse buttons means a click in the menu is never taken
        /// as the new key. Distinct drops any repeated values Enum.GetValues returns.
        /// </summary>
        private static readonly KeyCode[] s_bindableKeys = ((KeyCode[])Enum.GetValues(typeof(KeyCode)))
            .Where(k => k != KeyCode.None &&
                        k != KeyCode.Mouse0 && k != KeyCode.Mouse1 &&
                        k != KeyCode.Escape)
            .Distinct()
            .ToArray();

        /// <summary>
        /// One closure per control, writing the current config value back into its widget. The list
        /// is cleared on each Build so closures from an earlier menu do not pile up.
        /// </summary>
        private static readonly List<Action> s_refreshers = new List<Action>();

        /// <summary>
        /// Non-null while a key button is waiting for a key. The label and prefix are kept so the
        /// button text can be restored afterwards.
        /// </summary>
        private static ConfigEntry<KeyCode> s_pendingRebind;
        private static TextMeshProUGUI s_pendingLabel;
        private static string s_pendingLabelPrefix;

        internal static void Build(GameObject menu)
        {
            s_refreshers.Clear();

            MenuHandler.CreateText("Spectate+", menu, out _, 60);
            MenuHandler.CreateText("Better spectating on big maps", menu, out _, 25, false, Color.gray);
            Blank(menu);

            Header(menu, "General");
            Toggle(menu, SpectatePlus.Enabled, "Enable Spectate+");
            Toggle(menu, SpectatePlus.ShowHud, "Show spectator hint bar");
            Toggle(menu, SpectatePlus.ControllerSupport, "Controller support");
            Toggle(menu, SpectatePlus.IgnoreBotsCamera, "Camera ignores bots while alive");
            Blank(menu);

            Header(menu, "Edge panning");
            Toggle(menu, SpectatePlus.EdgePanEnabled, "Pan with mouse at screen edge");
            Slider(menu, SpectatePlus.EdgePanSpeed, "Pan speed", 0.25f, 5f);
            PercentSlider(menu, SpectatePlus.EdgePanMargin, "Edge size (% of screen)", 1, 20);
            Blank(menu);

            Header(menu, "Zoom");
            Toggle(menu, SpectatePlus.ScrollZoomEnabled, "Scroll wheel zoom");
            Slider(menu, SpectatePlus.ScrollZoomSpeed, "Scroll zoom speed", 0.25f, 3f);
            Slider(menu, SpectatePlus.FollowZoom, "Follow camera size (1 = normal view)", 0.5f, 3f);
            Blank(menu);

            Header(menu, "Keybinds (click, then press a key)");
            KeyButton(menu, SpectatePlus.FollowPrevKey, "Follow previous player");
            KeyButton(menu, SpectatePlus.FollowNextKey, "Follow next player");
            KeyButton(menu, SpectatePlus.OverviewKey, "Full map / unfollow");
            Blank(menu);

            MenuHandler.CreateButton("Reset to defaults", menu, ResetDefaults, ButtonSize,
                false, new Color(1f, 0.55f, 0.55f));
            Blank(menu);
            MenuHandler.CreateText("Made by Alex Example", menu, out _, 20, false, Color.gray);
        }

        private static void Header(GameObject menu, string text)
        {
            MenuHandler.CreateText(text, menu, out _, HeaderSize, false, new Color(0.55f, 0.85f, 1f));
        }

        private static void Blank(GameObject menu)
        {
            // A single-space text row acts as vertical spacing.
            MenuHandler.CreateText(" ", menu, out _, 15, true);
        }

        private static void Toggle(GameObject menu, ConfigEntry<bool> entry, string label)
        {
            GameObject toggle = MenuHandler.CreateToggle(entry.Value, label, menu,
                value => { entry.Value = value; }, ToggleSize);
            Toggle uiToggle = toggle.GetComponent<Toggle>();
            // The null check uses Unity's overloaded equality, so a toggle destroyed along with an
            // old menu is skipped.
            s_refreshers.Add(() => { if (uiToggle != null) uiToggle.isOn = entry.Value; });
        }

        private static void Slider(GameObject menu, ConfigEntry<float> entry, string label, float min, float max)
        {
            // Values are rounded to two decimals before saving, so a drag to 1.234 stores 1.23.
            MenuHandler.CreateSlider(label, menu, SliderSize, min, max, entry.Value,
                value => { entry.Value = (float)Math.Round(value, 2); }, out Slider slider);
            s_refreshers.Add(() => { if (slider != null) slider.value = entry.Value; });
        }

        private static void PercentSlider(GameObject menu, ConfigEntry<float> entry, string label, int min, int max)
        {
            // The config holds a fraction while the slider shows whole percent: 0.05 appears as 5,
            // and moving the slider to 12 stores 0.12.
            MenuHandler.CreateSlider(label, menu, SliderSize, min, max, Mathf.Round(entry.Value * 100f),
                value => { entry.Value = value / 100f; }, out Slider slider, true);
            s_refreshers.Add(() => { if (slider != null) slider.value = Mathf.Round(entry.Value * 100f); });
        }

        private static void KeyButton(GameObject menu, ConfigEntry<KeyCode> entry, string label)
        {
            // Declared before the button exists because the click lambda captures it. It is
            // assigned once CreateButton returns, so by the time a click runs the lambda it holds
            // the label.
            TextMeshProUGUI text = null;
            string prefix = label + ": ";
            GameObject button = MenuHandler.CreateButton(prefix + entry.Value, menu, () =>
            {
                // A click first cancels any other pending rebind and restores that button's text,
                // so only one key waits at a time.
                CancelRebind();
                s_pendingRebind = entry;
                s_pendingLabel = text;
                s_pendingLabelPrefix = prefix;
                if (text != null) text.text = prefix + "press a key...";
            }, ButtonSize);
            text = button.GetComponentInChildren<TextMeshProUGUI>();
            s_refreshers.Add(() => { if (text != null) text.text = prefix + entry.Value; });
        }

        /// <summary>
        /// Cancels a pending rebind before overwriting the keys, then pushes every default back
        /// into the widgets. A refresher that throws is ignored so the rest still run.
        /// </summary>
        private static void ResetDefaults()
        {
            CancelRebind();
            SpectatePlus.Enabled.Value = (bool)SpectatePlus.Enabled.DefaultValue;
            SpectatePlus.ShowHud.Value = (bool)SpectatePlus.ShowHud.DefaultValue;
            SpectatePlus.ControllerSupport.Value = (bool)SpectatePlus.ControllerSupport.DefaultValue;
            SpectatePlus.IgnoreBotsCamera.Value = (bool)SpectatePlus.IgnoreBotsCamera.DefaultValue;
            SpectatePlus.EdgePanEnabled.Value = (bool)SpectatePlus.EdgePanEnabled.DefaultValue;
            SpectatePlus.EdgePanSpeed.Value = (float)SpectatePlus.EdgePanSpeed.DefaultValue;
            SpectatePlus.EdgePanMargin.Value = (float)SpectatePlus.EdgePanMargin.DefaultValue;
            SpectatePlus.ScrollZoomEnabled.Value = (bool)SpectatePlus.ScrollZoomEnabled.DefaultValue;
            SpectatePlus.ScrollZoomSpeed.Value = (float)SpectatePlus.ScrollZoomSpeed.DefaultValue;
            SpectatePlus.FollowZoom.Value = (float)SpectatePlus.FollowZoom.DefaultValue;
            SpectatePlus.FollowPrevKey.Value = (KeyCode)SpectatePlus.FollowPrevKey.DefaultValue;
            SpectatePlus.FollowNextKey.Value = (KeyCode)SpectatePlus.FollowNextKey.DefaultValue;
            SpectatePlus.OverviewKey.Value = (KeyCode)SpectatePlus.OverviewKey.DefaultValue;

            foreach (Action refresh in s_refreshers)
            {
                try { refresh(); } catch { }
            }
        }

        private static void CancelRebind()
        {
            // The label is reset to the entry's current value, which after a successful capture is
            // the new key.
            if (s_pendingRebind != null && s_pendingLabel != null)
            {
                s_pendingLabel.text = s_pendingLabelPrefix + s_pendingRebind.Value;
            }
            // The prefix is left as is; it is only read while a rebind is pending.
            s_pendingRebind = null;
            s_pendingLabel = null;
        }

        /// <summary>Returns true while a key rebind is pending.</summary>
        internal static bool HandleRebind()
        {
            if (s_pendingRebind == null)
            {
                return false;
            }

            // Escape cancels and keeps the old key. A null label also cancels, since no button is
            // left to show the result. Both paths still return true for this frame.
            if (Input.GetKeyDown(KeyCode.Escape) || s_pendingLabel == null)
            {
                CancelRebind();
                return true;
            }

            // Keys are checked in enum order and the first one pressed this frame is taken. If
            // none is pressed, the rebind stays pending and the method still returns true.
            foreach (KeyCode key in s_bindableKeys)
            {
                if (Input.GetKeyDown(key))
                {
                    s_pendingRebind.Value = key;
                    CancelRebind();
                    break;
                }
            }
            return true;
        }
    }
}
