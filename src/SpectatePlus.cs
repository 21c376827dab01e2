/*
 * Entry point of a BepInEx plugin for the game: on load it binds every setting into static config
 * entries, attaches the spectating controller and hint-bar components to its own GameObject, and
 * applies Harmony patches through MapsExtBridge. Awake must run first, because it fills the static
 * properties and entries that the rest of the mod reads. Start then registers the mod, its credits
 * and its settings menu with Unbound. If patching fails, only a warning is logged and the plugin
 * keeps running.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnboundLib;
using UnityEngine;
using UnityEngine.UI;

namespace SpectatePlus
{
    /// <summary>
    /// Unbound is a hard dependency, so the plugin does not load without it. MapsExtended is soft,
    /// so the plugin still loads when it is absent; the TryPatch result in Awake handles that case.
    /// </summary>
    [BepInDependency("com.willis.rounds.unbound", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency(MapsExtBridge.MapsExtendedGuid, BepInDependency.DependencyFlags.SoftDependency)]
    [BepInPlugin(ModId, ModName, Version)]
    [BepInProcess("Rounds.exe")]
    public class SpectatePlus : BaseUnityPlugin
    {
        /// <summary>
        /// ModId doubles as the Harmony instance id and as the id registered with Unbound as a
        /// client-side mod.
        /// </summary>
        public const string ModId = "com.exampleauthor.rounds.spectateplus";
        public const string ModName = "Spectate+";
        public const string Version = "1.0.0";
        public const string ModInitials = "EXA";

        /// <summary>
        /// Both are assigned at the start of Awake and stay null until then.
        /// </summary>
        internal static SpectatePlus Instance { get; private set; }
        internal static ManualLogSource Log { get; private set; }

        /// <summary>
        /// These static entries are null until Awake binds them, so any reader running earlier
        /// would get a null reference.
        /// </summary>
        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<bool> ShowHud;
        internal static ConfigEntry<bool> ControllerSupport;

        internal static ConfigEntry<bool> IgnoreBotsCamera;
        internal static ConfigEntry<bool> EdgePanEnabled;
        internal static ConfigEntry<float> EdgePanSpeed;
        internal static ConfigEntry<float> EdgePanMargin;
        internal static ConfigEntry<bool> ScrollZoomEnabled;
        internal static ConfigEntry<float> ScrollZoomSpeed;
        internal static ConfigEntry<float> FollowZoom;

        internal static ConfigEntry<KeyCode> FollowPrevKey;
        internal static ConfigEntry<KeyCode> FollowNextKey;
        internal static ConfigEntry<KeyCode> OverviewKey;

        private void Awake()
        {
            Instance = this;
            Log = Logger;

            Enabled = Config.Bind("General", "Enabled", true, "Turn Spectate+ on or off.");
            ShowHud = Config.Bind("General", "ShowHud", true, "Show the spectator hint bar at the top of the screen while dead.");
            ControllerSupport = Config.Bind("General", "ControllerSupport", true,
                "D-pad left/right = follow, D-pad down = full map, right stick = pan, bumpers = zoom.");
            IgnoreBotsCamera = Config.Bind("General", "IgnoreBotsCamera", true,
                "When you host bots, the camera follows only you while alive instead of zooming out to fit the bots too.");

            EdgePanEnabled = Config.Bind("Panning", "EdgePanEnabled", true, "Pan the camera by moving the mouse to the edge of the screen.");
            // AcceptableValueRange keeps values from the config file inside the given bounds, so
            // edge panning speed stays between 0.25 and 5.
            EdgePanSpeed = Config.Bind("Panning", "EdgePanSpeed", 1.5f,
                new ConfigDescription("How fast edge panning moves.", new AcceptableValueRange<float>(0.25f, 5f)));
            // Margin is a fraction of the screen's shorter side: at 0.04 on a 1080-pixel-high
            // screen, panning starts within about 43 pixels of the edge.
            EdgePanMargin = Config.Bind("Panning", "EdgePanMargin", 0.04f,
                new ConfigDescription("How close to the edge (fraction of screen) the mouse must be to pan.", new AcceptableValueRange<float>(0.01f, 0.2f)));

            ScrollZoomEnabled = Config.Bind("Zoom", "ScrollZoomEnabled", true, "Use the scroll wheel to zoom in and out while spectating.");
            ScrollZoomSpeed = Config.Bind("Zoom", "ScrollZoomSpeed", 1.0f,
                new ConfigDescription("How fast the scroll wheel zooms.", new AcceptableValueRange<float>(0.25f, 3f)));
            // For example, 1.25 makes the follow camera a quarter larger than the normal in-game
            // size, and 0.5 makes it half the normal size.
            FollowZoom = Config.Bind("Zoom", "FollowZoom", 1.25f,
                new ConfigDescription("Camera size when following a player, relative to the normal in-game camera (1 = same as when alive).", new AcceptableValueRange<float>(0.5f, 3f)));

            FollowPrevKey = Config.Bind("Keys", "FollowPrevious", KeyCode.A, "Follow the previous living player.");
            FollowNextKey = Config.Bind("Keys", "FollowNext", KeyCode.D, "Follow the next living player.");
            OverviewKey = Config.Bind("Keys", "FullMap", KeyCode.S, "Stop following and zoom out to the full map.");

            // Config is bound before these components are added, since Unity runs Awake on a newly
            // added component immediately on an active object. They live on the plugin's
            // GameObject and share its lifetime.
            gameObject.AddComponent<SpectateController>();
            gameObject.AddComponent<SpectateHud>();

            // When MapsExtended's handler is not found, TryPatch returns false. Only the warning
            // follows, and the components added above remain in place.
            if (!MapsExtBridge.TryPatch(new Harmony(ModId)))
            {
                Log.LogWarning("MapsExtended CameraHandler not found. Spectate+ only works on MapsExtended custom maps.");
            }
        }

        private void Start()
        {
            Unbound.RegisterClientSideMod(ModId);
            Unbound.RegisterCredits(ModName, new[] { ModInitials, "Built on MapsExtended by MapAuthor" },
                new[] { "Thunderstore" }, new[] { "https://thunderstore.io/c/rounds/p/ExampleAuthor/" });
            // The empty lambda means opening the menu does nothing extra; SettingsMenu.Build fills
            // in the menu's contents.
            Unbound.RegisterMenu(ModName, () => { }, SettingsMenu.Build, null, true);
        }
    }
}
