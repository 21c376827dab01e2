// Stand-in for UnboundLib, the ROUNDS modding library: the mod, credit and menu registrations
// (printed as they come, menus kept for the host to open), the options-menu widgets and
// Player.colorID().
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UnboundLib
{
    public class ModMenu
    {
        public string Name { get; set; }
        public Action<GameObject> Build { get; set; }
        public bool ShowInPauseMenu { get; set; }
    }

    public static class Unbound
    {
        /// <summary>The registered option menus, which the Options screen lists.</summary>
        public static List<ModMenu> Menus { get; } = new List<ModMenu>();

        public static void RegisterClientSideMod(string modId)
        {
            Console.WriteLine($"Unbound: client-side mod {modId}");
        }

        public static void RegisterCredits(string modName, string[] credits, string[] linkTexts, string[] linkUrls)
        {
            Console.WriteLine($"Unbound: credits {modName}: {string.Join(", ", credits)}; links: {string.Join(", ", linkTexts)} {string.Join(", ", linkUrls)}");
        }

        /// <summary>
        /// Only the name, the builder and the pause-menu flag are kept here: buttonAction, which
        /// UnboundLib calls when the menu's button is clicked, is never called, and parentForMenu
        /// is ignored.
        /// </summary>
        public static void RegisterMenu(string name, Action buttonAction, Action<GameObject> guiAction, GameObject parentForMenu, bool showInPauseMenu)
        {
            Menus.Add(new ModMenu { Name = name, Build = guiAction, ShowInPauseMenu = showInPauseMenu });
            Console.WriteLine($"Unbound: menu {name}{(showInPauseMenu ? ", in the pause menu too" : "")}");
        }
    }
}

namespace UnboundLib.Extensions
{
    public static class PlayerExtensions
    {
        // The player's skin colour index follows its ID.
        public static int colorID(this Player player) => player.playerID;
    }
}

namespace UnboundLib.Utils.UI
{
    /// <summary>Each widget is a child object of the menu with its text and its control.</summary>
    public static class MenuHandler
    {
        public static GameObject CreateText(string text, GameObject parent, out TextMeshProUGUI uGUI, int fontSize = 60,
            bool forceUpper = true, Color? color = null)
        {
            return Widget(text, parent, out uGUI);
        }

        public static GameObject CreateToggle(bool value, string text, GameObject parent, Action<bool> onValueChangedAction, int fontSize = 60)
        {
            GameObject widget = Widget(text, parent, out _);
            Toggle toggle = widget.AddComponent<Toggle>();
            toggle.isOn = value;
            toggle.onValueChanged = onValueChangedAction;
            return widget;
        }

        public static GameObject CreateSlider(string text, GameObject parent, int fontSize, float minValue, float maxValue, float defaultValue,
            Action<float> onValueChangedAction, out Slider slider, bool wholeNumbers = false)
        {
            GameObject widget = Widget(text, parent, out _);
            slider = widget.AddComponent<Slider>();
            slider.minValue = minValue;
            slider.maxValue = maxValue;
            slider.wholeNumbers = wholeNumbers;
            slider.value = defaultValue;
            slider.onValueChanged = onValueChangedAction;
            return widget;
        }

        public static GameObject CreateButton(string text, GameObject parent, Action onClickAction, int fontSize = 60,
            bool forceUpper = true, Color? color = null)
        {
            GameObject widget = Widget(text, parent, out _);
            widget.AddComponent<Button>().onClick = onClickAction;
            return widget;
        }

        private static GameObject Widget(string text, GameObject parent, out TextMeshProUGUI label)
        {
            var widget = new GameObject(text);
            widget.transform.SetParent(parent.transform);
            label = widget.AddComponent<TextMeshProUGUI>();
            label.text = text;
            return widget;
        }
    }
}
