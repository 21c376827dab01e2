/*
 * Answers three questions about a Player: whether the local client owns it through its view,
 * whether it is alive and active, and whether it is a bot. Bot detection first tries an IsBot flag
 * read by reflection from the RoundsWithBots extension types. It then falls back to scanning for
 * components whose type name starts with PlayerAI, and it remembers positive answers per instance
 * ID. IsLocalHuman combines ownership with the bot check.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace SpectatePlus
{
    /// <summary>
    /// Shared helpers for reasoning about Player objects: ownership, aliveness and whether
    /// a player is a controllable human or a bot (e.g. RoundsWithBots AI).
    /// </summary>
    internal static class PlayerUtil
    {
        /// <summary>
        /// Set on the first HasRwbBotFlag call, so the type lookup happens once. If the types are
        /// absent at that point, the flag check returns false from then on.
        /// </summary>
        private static bool s_rwbLookedUp;
        private static MethodInfo s_rwbGetData;
        private static PropertyInfo s_rwbIsBot;

        internal static bool IsMine(Player p) => p != null && p.data != null && p.data.view != null && p.data.view.IsMine;

        /// <summary>
        /// A player counts as alive only if it is not marked dead and its GameObject is active in
        /// the hierarchy.
        /// </summary>
        internal static bool IsAlive(Player p) => p != null && p.data != null && !p.data.dead && p.gameObject.activeInHierarchy;

        internal static bool IsLocalHuman(Player p) => IsMine(p) && !IsBot(p);

        internal static bool IsBot(Player p)
        {
            if (p == null || p.data == null)
            {
                return false;
            }

            int id = p.GetInstanceID();
            // Only positive results are cached, so a player whose bot markers appear later
            // is still detected on a later call.
            if (s_botCache.TryGetValue(id, out bool cached) && cached)
            {
                return true;
            }

            // The reflection check runs first. The component scan runs only if that check is
            // false, and it walks every MonoBehaviour under the player, inactive ones included.
            bool isBot = HasRwbBotFlag(p) || HasAiComponent(p);
            if (isBot)
            {
                s_botCache[id] = true;
            }

            return isBot;
        }

        private static bool HasAiComponent(Player p)
        {
            // Matching on a name prefix means any class named PlayerAI, or starting with it,
            // counts regardless of which assembly defines it.
            foreach (MonoBehaviour behaviour in p.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (behaviour != null && behaviour.GetType().Name.StartsWith("PlayerAI", StringComparison.Ordinal))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool HasRwbBotFlag(Player p)
        {
            if (!s_rwbLookedUp)
            {
                s_rwbLookedUp = true;
                Type ext = AccessTools.TypeByName("RoundsWithBots.Extensions.CharacterDataExtension");
                s_rwbGetData = ext != null ? AccessTools.Method(ext, "GetAdditionalData") : null;
                Type data = AccessTools.TypeByName("RoundsWithBots.Extensions.CharacterDataAdditionalData");
                s_rwbIsBot = data != null ? AccessTools.Property(data, "IsBot") : null;
            }

            if (s_rwbGetData == null || s_rwbIsBot == null)
            {
                return false;
            }

            try
            {
                // GetAdditionalData is called as a static extension with the player's
                // CharacterData. A null result means not a bot.
                object additionalData = s_rwbGetData.Invoke(null, new object[] { p.data });
                return additionalData != null && (bool)s_rwbIsBot.GetValue(additionalData, null);
            }
            catch
            {
                // Any invocation or cast failure is read as not a bot.
                return false;
            }
        }

        /// <summary>
        /// Keyed by Unity instance ID. Entries are only ever set to true, so a missing key and
        /// false mean the same thing.
        /// </summary>
        private static readonly Dictionary<int, bool> s_botCache = new Dictionary<int, bool>();
    }
}
