/*
 * Queues three kinds of world overlays: target markers keyed by group and key, fading tile
 * highlights, and frame-timed sprite animations. Callers fill these static collections through
 * DrawTile, DrawAnimate and SetAim. OnRenderedWorld draws the queued overlays every frame, so it
 * must be subscribed to the RenderedWorld event for anything to appear. Tiles and animations
 * advance by Time.daltaTimeRenderedWorld and drop themselves when finished. Aims stay until they
 * are removed or cleared.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using StardewModdingAPI.Events;
using StardewValley;
using System.Collections.Generic;

namespace TelteLor
{
    internal static class SpriteRenderer
    {
        /// <summary>
        /// Holds at most one entry per tile position, which DrawTile enforces.
        /// </summary>
        private static List<Tile> tiles = new List<Tile>();
        /// <summary>
        /// 画tile特效
        /// </summary>
        /// <param name="tile"></param>
        public static void DrawTile(Vector2 tile, float duration = 2f, float alpha = 1f, int tileIndex = 0)
        {
            // A tile already in the list is refreshed in place, restarting its fade with the new
            // settings, instead of adding a second overlay. This works because Tile is a class, so
            // changing the element changes the list entry.
            for (var i = 0; i < tiles.Count; i++)
            {
                var existing = tiles[i];
                if (existing.position == tile)
                {
                    existing.time = existing.duration = duration;
                    existing.alpha = alpha;
                    existing.girdIndex = tileIndex;
                    return;
                }
            }
            tiles.Add(new Tile(duration, tile, alpha, tileIndex));
        }

        public static void ClearTiles()
        {
            tiles.Clear();
        }
        private static List<Animate> animates = new List<Animate>();
        /// <summary>
        /// 播放动画
        /// </summary>
        /// <param name="tile"></param>
        /// <param name="size"></param>
        /// <param name="file"></param>
        /// <param name="frames"></param>
        public static void DrawAnimate(Vector2 tile, Vector2 size, string file, List<float> frames)
        {
            // The size is in pixels and is converted to tiles so the animation is centred. For a
            // 128x128 sprite with 64-pixel tiles, the start moves one tile left and up. With the
            // extra 32-pixel offset added when drawing, the sprite's centre lands on the tile's
            // centre.
            tile.X -= (size.X / 2) / Game1.tileSize;
            tile.Y -= (size.Y / 2) / Game1.tileSize;
            // A missing texture only logs a warning and queues nothing.
            if (TextureAssets.TryGet(file, out var texture))
            {
                animates.Add(new Animate(tile, size, texture, frames));
            }
            else
            {
                Debug.LogWarring($"{TextureAssets.GetTexturePathFullName(file)} is missing.");
            }
        }
        // group -> key -> aim
        static Dictionary<string, Dictionary<string, Aim>> aims = new Dictionary<string, Dictionary<string, Aim>>();
        /// <summary>
        /// The group maps to keys, and each key maps to one marker, so calling SetAim again with
        /// the same group and key replaces the marker.
        /// </summary>
        public static void SetAim(string group, string key, Vector2 tile) => SetAim(group, key, tile, Color.White);
        public static void SetAim(string group, string key, Vector2 tile, Color color)
        {
            if (!aims.ContainsKey(group))
            {
                aims[group] = new Dictionary<string, Aim>();
            }
            // Recording the current time restarts the marker's shrink effect in Aim.GetScale every
            // time it is set.
            aims[group][key] = new Aim
            {
                tile = tile,
                color = color,
                drawTime = Time.time
            };
        }

        public static void RemoveAim(string group, string key)
        {
            // An unknown group is created empty instead of being skipped, so the group exists
            // after this call.
            if (!aims.ContainsKey(group))
            {
                aims[group] = new Dictionary<string, Aim>();
            }
            if (aims[group].ContainsKey(key))
            {
                aims[group].Remove(key);
            }
        }

        public static void ClearAim(string group)
        {
            if (!aims.ContainsKey(group))
            {
                aims[group] = new Dictionary<string, Aim>();
            }
            aims[group].Clear();
        }

        // 每帧画在屏幕上的
        public static void OnRenderedWorld(object sender, RenderedWorldEventArgs e)
        {
            // 准心
            foreach (var group in aims.Values)
            {
                // The texture is looked up for each marker. If it is missing, every marker is
                // silently skipped. Markers are drawn at the tile centre with a 32-pixel origin,
                // so scaling grows and shrinks around that centre.
                foreach (var aim in group.Values)
                {
                    if (TextureAssets.TryGet("UI/Aim", out var texture))
                    {
                        Game1.spriteBatch.Draw(texture, Game1.GlobalToLocal(Game1.viewport, aim.tile * Game1.tileSize + new Vector2(32f, 32f)),
                            Game1.getSourceRectForStandardTileSheet(texture, 0, -1, -1), aim.color, 0f, new Vector2(32f, 32f), aim.GetScale(), SpriteEffects.None, -1f);
                    }
                }
            }

            // tiles
            for (var i = 0; i < tiles.Count; i++)
            {
                var tile = tiles[i];
                var texture = TextureAssets.BuildingPlacementTiles;
                // The fade is linear from alpha down to 0 and applied to all four channels. For
                // example, duration 2, time 1 and alpha 1 give 0.5.
                var percent = (tile.time / tile.duration) * tile.alpha;
                var c = new Color(percent, percent, percent, percent);
                Game1.spriteBatch.Draw(texture, Game1.GlobalToLocal(Game1.viewport, tile.position * Game1.tileSize),
                    Game1.getSourceRectForStandardTileSheet(texture, tile.girdIndex, -1, -1), c, 0f, Vector2.Zero, 1F, SpriteEffects.None, 0.999f);
                // Time is reduced after drawing, so a new tile shows at full strength for one
                // frame. RemoveAt followed by i-- keeps the loop from skipping the element that
                // slides into slot i.
                tile.time -= Time.daltaTimeRenderedWorld;
                if (tile.time <= 0)
                {
                    tiles.RemoveAt(i);
                    i--;
                }
            }

            // 动画
            for (var i = 0; i < animates.Count; i++)
            {
                var animate = animates[i];
                Game1.spriteBatch.Draw(animate.texture, Game1.GlobalToLocal(Game1.viewport, animate.position * Game1.tileSize) + new Vector2(32f, 32f),
                    Game1.getSourceRectForStandardTileSheet(animate.texture, animate.GetFrame(), (int)animate.size.X, (int)animate.size.Y), Color.White, 0f, Vector2.Zero, 1F, SpriteEffects.None, 0.999f);
                // Time is advanced before the frame check, so an animation is removed in the same
                // pass in which it runs past its last frame.
                animate.time += Time.daltaTimeRenderedWorld;
                if (animate.GetFrame() == -1)
                {
                    animates.RemoveAt(i);
                    i--;
                }
            }
        }
        /// <summary>
        /// 放置目标显示 传统的计时器
        /// </summary>
        internal struct Aim
        {
            /// <summary>
            /// Tile coordinates; the pixel position is worked out when drawing.
            /// </summary>
            public Vector2 tile;
            public Color color;
            public float drawTime;
            public float GetScale()
            {
                // Growth is three times the elapsed time, capped at 1, so the scale falls from 1.5
                // to 1 over one third of a time unit. For example, 0.1 elapsed gives progress 0.3
                // and scale 1.35.
                float progress = Mathf.Min((Time.time - drawTime) * 3f, 1f);
                return 1f + 0.5f * (1f - progress);
            }
        }
        /// <summary>
        /// 放置位置显示 和原作差不太多 变成和原始放置特效一样的渐现渐隐
        /// </summary>
        internal class Tile
        {
            public float duration;
            /// <summary>
            /// Counts down from duration to 0 and drives the fade in OnRenderedWorld.
            /// </summary>
            public float time;
            public Vector2 position;
            public int girdIndex;
            public float alpha;

            public Tile(float duration, Vector2 position, float alpha, int index)
            {
                this.time = duration;
                this.duration = duration;
                this.position = position;
                this.alpha = alpha;
                this.girdIndex = index;
            }
        }
        /// <summary>
        /// 动画
        /// </summary>
        internal class Animate
        {
            public Vector2 position;
            public Texture2D texture;
            /// <summary>
            /// Length of each frame in the same time units as Time.daltaTimeRenderedWorld; the list
            /// index is the frame index on the sheet.
            /// </summary>
            public List<float> frames;
            public Vector2 size;

            /// <summary>
            /// Elapsed time, starting at 0 and increased each rendered frame.
            /// </summary>
            public float time;

            public Animate(Vector2 position, Vector2 size, Texture2D texture, List<float> frames)
            {
                this.position = position;
                this.size = size;
                this.texture = texture;
                this.frames = frames;
            }

            /// <summary>
            /// Walks the running total of frame lengths to find the frame holding the current time.
            /// With frames [0.1, 0.2], time 0.15 gives frame 1, and time 0.3 gives -1, which marks
            /// the animation as finished.
            /// </summary>
            public int GetFrame()
            {
                float total = 0;
                for (var i = 0; i < frames.Count; i++)
                {
                    if (time >= total && time < total + frames[i])
                    {
                        return i;
                    }
                    total += frames[i];
                }
                return -1;
            }
        }
    }
}
