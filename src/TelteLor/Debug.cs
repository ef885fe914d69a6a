/*
 * Routes log messages of three severities through one replaceable delegate. It also offers two
 * inspection helpers that work on the tile returned by StardewUtility.GetFarmerToolLocation for
 * the player. Each helper marks that tile with SpriteRenderer.DrawTile, logs what it finds there
 * as warnings and returns it, or returns null when the player has no location or nothing is on the
 * tile.
 */
using Microsoft.Xna.Framework;
using StardewModdingAPI;
using StardewValley;
using StardewValley.TerrainFeatures;
using System;
using Object = StardewValley.Object;


namespace TelteLor
{
    internal static class Debug
    {
        /// <summary>
        /// The host sets this before logging can produce output. While it is null, every log call
        /// returns silently because of the null-conditional invoke.
        /// </summary>
        public static Action<string, LogLevel> onLogInvoke;

        /// <summary>use it on normal messages</summary>
        public static void Log(object message, LogLevel logLevel = LogLevel.Debug)
        {
            onLogInvoke?.Invoke(message.ToString(), logLevel);
        }

        /// <summary>use it on serious messages</summary>
        public static void LogWarring(object message)
        {
            onLogInvoke?.Invoke(message.ToString(), LogLevel.Warn);
        }
        /// <summary>use it on fatal messages</summary>
        public static void LogError(object message)
        {
            onLogInvoke?.Invoke(message.ToString(), LogLevel.Error);
        }

        public static Object GetObjectInfo()
        {
            var location = Game1.player.currentLocation;
            if (location == null)
                return null;
            Vector2 tile = StardewUtility.GetFarmerToolLocation(Game1.player);
            SpriteRenderer.DrawTile(tile, 1, 1, 0);
            // Looks the tile up as a key in the location's Objects dictionary, so only an object
            // placed exactly on that tile is found.
            if (location.Objects.ContainsKey(tile))
            {
                Debug.LogWarring(location.Objects[tile].Name);
                Debug.LogWarring(location.Objects[tile].GetType());
                return location.Objects[tile];
            }
            return null;
        }

        public static ResourceClump GetClumpInfo()
        {
            var location = Game1.player.currentLocation;
            if (location == null)
                return null;
            Vector2 tile = StardewUtility.GetFarmerToolLocation(Game1.player);
            SpriteRenderer.DrawTile(tile, 1, 1, 0);
            // Resource clumps can cover several tiles, so each clump is asked whether it occupies
            // the tile, and the first match in list order is returned.
            foreach (var clump in location.resourceClumps)
            {
                if (clump.occupiesTile((int)tile.X, (int)tile.Y))
                {
                    Debug.LogWarring(clump.parentSheetIndex.Value);
                    return clump;
                }
            }
            return null;
        }
    }
}
