using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using StardewValley;

namespace TelteLor
{
    /// <summary>
    /// Images, each loaded once: the mod's own PNG files under assets/ and the game's placement
    /// tile sheet.
    /// </summary>
    internal static class TextureAssets
    {
        private static Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();
        private static Texture2D buildingPlacementTiles;

        public static Texture2D BuildingPlacementTiles => buildingPlacementTiles ??= Game1.content.Load<Texture2D>("LooseSprites\\buildingPlacementTiles");

        /// <summary>
        /// e.g. "UI/Aim" gives &lt;mod folder&gt;/assets/UI/Aim.png.
        /// </summary>
        public static string GetTexturePathFullName(string file)
        {
            return Path.Combine(Path.GetDirectoryName(typeof(TextureAssets).Assembly.Location), "assets", file + ".png");
        }

        public static bool TryGet(string file, out Texture2D texture)
        {
            if (!textures.TryGetValue(file, out texture))
            {
                var path = GetTexturePathFullName(file);
                if (!File.Exists(path))
                {
                    return false;
                }
                texture = textures[file] = Texture2D.FromFile(Game1.graphics.GraphicsDevice, path);
            }
            return true;
        }
    }
}
