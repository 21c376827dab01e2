/*
 * Connects the spectate camera to the MapsExt camera handler when those types are loaded, finding
 * everything by name through reflection. TryPatch resolves GetCurrentCustomMap and UpdateTargets
 * and attaches a Harmony postfix. After that, every UpdateTargets call ends in
 * UpdateTargetsPostfix, which either deactivates SpectateController or lets it rewrite the
 * handler's target position and size. TryGetMapInfo, called from the postfix, reads the current
 * map's size and viewport height in pixels and converts them to world units.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace SpectatePlus
{
    /// <summary>
    /// Optional integration with MapsExtended: reads the current map's bounds via reflection
    /// (no hard reference, so MapsExtended stays optional) and patches its CameraHandler.UpdateTargets
    /// so the spectate controller can override the camera target position and size.
    /// </summary>
    internal static class MapsExtBridge
    {
        internal const string MapsExtendedGuid = "io.olavim.rounds.mapsextended";

        // MapsExtended stores map sizes in pixels; Rounds uses world units at 0.037037037 units per pixel.
        private const float UnitRatio = 0.037037037f;

        /// <summary>
        /// Filled by TryPatch. TryGetMapInfo invokes it with a null-conditional, so before a
        /// successful lookup the call yields null and map info reads as unavailable.
        /// </summary>
        private static MethodInfo s_getCurrentCustomMap;
        /// <summary>
        /// These three are resolved lazily from the runtime types of the first map and settings
        /// objects read, then reused for every later map.
        /// </summary>
        private static PropertyInfo s_settingsProp;
        private static PropertyInfo s_mapSizeProp;
        private static PropertyInfo s_viewportHeightProp;

        /// <summary>
        /// Returns false and patches nothing if either type or either method cannot be found by
        /// name. Returns true only after the postfix is attached to UpdateTargets.
        /// </summary>
        internal static bool TryPatch(Harmony harmony)
        {
            Type cameraHandler = AccessTools.TypeByName("MapsExt.CameraHandler");
            Type mapManagerExtensions = AccessTools.TypeByName("MapsExt.MapManagerExtensions");
            if (cameraHandler == null || mapManagerExtensions == null)
            {
                return false;
            }

            s_getCurrentCustomMap = AccessTools.Method(mapManagerExtensions, "GetCurrentCustomMap");
            MethodInfo updateTargets = AccessTools.Method(cameraHandler, "UpdateTargets");
            if (s_getCurrentCustomMap == null || updateTargets == null)
            {
                return false;
            }

            harmony.Patch(updateTargets,
                postfix: new HarmonyMethod(typeof(MapsExtBridge), nameof(UpdateTargetsPostfix)));
            SpectatePlus.Log.LogInfo("Patched MapsExtended CameraHandler.UpdateTargets");
            return true;
        }

        // Harmony injects the handler's private fields by name; the ref parameters let the
        // postfix write the new target position and size back into those fields.
        private static void UpdateTargetsPostfix(ref Vector2 ____targetPosition, ref float ____targetSize,
            bool ____isPickPhase, bool ____playersHaveSpawned)
        {
            SpectateController controller = SpectateController.Instance;
            if (controller == null)
            {
                return;
            }

            // The controller is turned off, and the handler's own targets are left untouched, when
            // the feature is disabled, during the pick phase, before players spawn, or when no
            // positive map size is available. The map lookup runs last, only when the other checks
            // pass.
            if (!SpectatePlus.Enabled.Value || ____isPickPhase || !____playersHaveSpawned
                || !TryGetMapInfo(out Vector2 mapSize, out float viewportHeight))
            {
                controller.Deactivate();
                return;
            }

            // This runs after the original UpdateTargets, so whatever Apply writes through these
            // refs replaces the targets that method just computed.
            controller.Apply(ref ____targetPosition, ref ____targetSize, mapSize, viewportHeight);
        }

        internal static bool TryGetMapInfo(out Vector2 mapSizeWorld, out float viewportHeightWorld)
        {
            // Outputs start at zero, so every early return hands back zeros.
            mapSizeWorld = Vector2.zero;
            viewportHeightWorld = 0f;

            try
            {
                if (MapManager.instance == null || MapManager.instance.currentMap == null)
                {
                    return false;
                }

                // GetCurrentCustomMap is invoked as a static method with the MapManager instance
                // as its only argument.
                object customMap = s_getCurrentCustomMap?.Invoke(null, new object[] { MapManager.instance });
                if (customMap == null)
                {
                    return false;
                }

                s_settingsProp ??= AccessTools.Property(customMap.GetType(), "Settings");
                object settings = s_settingsProp?.GetValue(customMap, null);
                if (settings == null)
                {
                    return false;
                }

                if (s_mapSizeProp == null)
                {
                    s_mapSizeProp = AccessTools.Property(settings.GetType(), "MapSize");
                    s_viewportHeightProp = AccessTools.Property(settings.GetType(), "ViewportHeight");
                }

                var mapSizePixels = (Vector2)s_mapSizeProp.GetValue(settings, null);
                // Convert.ToSingle accepts whatever numeric type ViewportHeight has.
                float viewportHeightPixels = Convert.ToSingle(s_viewportHeightProp.GetValue(settings, null));

                // For example, a 1080-pixel height times 0.037037037 gives about 40 world units.
                mapSizeWorld = mapSizePixels * UnitRatio;
                viewportHeightWorld = viewportHeightPixels * UnitRatio;
                // Succeeds only when width, height and viewport height are all positive after
                // conversion. A zero or negative setting returns false with the converted values
                // still in the outputs.
                return mapSizeWorld.x > 0f && mapSizeWorld.y > 0f && viewportHeightWorld > 0f;
            }
            catch (Exception exception)
            {
                // Any reflection or cast failure, such as a MapSize value that is not a Vector2,
                // is logged and treated as no map info.
                SpectatePlus.Log.LogError($"Failed to read map settings: {exception}");
                return false;
            }
        }
    }
}
