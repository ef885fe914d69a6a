/*
 * Uses Harmony to put a prefix on ResourceClump.performUseAction that can stop the game's handling
 * of stumps and hollow logs when the held tool is an axe. SetupPatcher must run after
 * ThisMod.instance is set, because the Harmony id is that mod's manifest UniqueID. Both lookup
 * helpers throw InvalidOperationException when a method is not found, so setup fails at once
 * instead of patching nothing.
 */
using System;
using System.Reflection;
using HarmonyLib;
using StardewModdingAPI;
using StardewValley.TerrainFeatures;
using StardewValley.Tools;
using StardewValley;
using Microsoft.Xna.Framework;

namespace AutoAxe
{
    internal static class Patcher
    {
        private static Harmony _harmony;

        public static void SetupPatcher()
        {
            _harmony = new Harmony(ThisMod.instance.ModManifest.UniqueID);

            _harmony.Patch(
                original: RequireMethod<ResourceClump>(nameof(ResourceClump.performUseAction)),
                prefix: GetHarmonyMethod(nameof(performUseAction))
            );
        }

        /// <summary>
        /// Harmony prefix: returning false skips the game's own use action, returning true lets it
        /// run. A stump is blocked from axe upgrade level 1 and a hollow log from level 2.
        /// </summary>
        public static bool performUseAction(ResourceClump __instance, Vector2 tileLocation)
        {
            // Any other tool, or no tool at all, falls through to true and the game acts as usual.
            if (Game1.player.CurrentTool is Axe ax)
            {
                // For example, an axe at upgrade level 0 on a stump reaches the final return true,
                // while level 1 or higher returns false.
                if (__instance.parentSheetIndex.Value == ResourceClump.stumpIndex && ax.UpgradeLevel >= 1)
                {
                    return false;
                }
                else if (__instance.parentSheetIndex.Value == ResourceClump.hollowLogIndex && ax.UpgradeLevel >= 2)
                {
                    return false;
                }
            }
            return true;
        }

        private static MethodInfo RequireMethod<TTarget>(string name, Type[] parameters = null, Type[] generics = null)
        {
            return AccessTools.Method(typeof(TTarget), name, parameters, generics)
                ?? throw new InvalidOperationException($"Can't find method {name} to patch.");
        }

        /// <summary>
        /// The prefix is found by name on Patcher itself, so the nameof passed in must match a
        /// method here; priority, before and after are set only when supplied.
        /// </summary>
        private static HarmonyMethod GetHarmonyMethod(string name, int? priority = null, string before = null, string after = null)
        {
            HarmonyMethod method = new HarmonyMethod(
                AccessTools.Method(typeof(Patcher), name)
                ?? throw new InvalidOperationException($"Can't find patcher method {name}.")
            );

            if (priority.HasValue)
            {
                method.priority = priority.Value;
            }
            if (before != null)
            {
                method.before = new[] { before };
            }
            if (after != null)
            {
                method.after = new[] { after };
            }
            return method;
        }
    }
}
