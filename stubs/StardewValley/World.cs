// Stand-in for the game's locations and what stands in them: objects, terrain features, bushes,
// resource clumps, characters and a map with layers.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using StardewValley.Menus;
using StardewValley.Monsters;
using StardewValley.TerrainFeatures;

namespace StardewValley
{
    public class GameLocation
    {
        public delegate void afterQuestionBehavior(Farmer who, string whichAnswer);

        public string Name;
        public string locationContextId = "Default";
        public xTile.Map Map = new();
        public Dictionary<Vector2, Object> Objects = new();
        public Dictionary<Vector2, TerrainFeature> terrainFeatures = new();
        public List<LargeTerrainFeature> largeTerrainFeatures = new();
        public List<ResourceClump> resourceClumps = new();
        public List<NPC> characters = new();
        public List<Debris> debris = new();

        /// <summary>
        /// Gives the location an empty map with only Back, Buildings and Paths layers of the given
        /// size; the game loads a location's map from its map asset.
        /// </summary>
        public GameLocation(string name, int width, int height)
        {
            Name = name;
            foreach (var layer in new[] { "Back", "Buildings", "Paths" })
                Map.Layers.Add(new xTile.Layers.Layer(layer, width, height));
        }

        public string GetLocationContextId() => locationContextId;

        public int getTileIndexAt(int x, int y, string layer) => Map.GetLayer(layer)?.Tiles[x, y]?.TileIndex ?? -1;

        public void createQuestionDialogue(string question, Response[] answerChoices, afterQuestionBehavior afterDialogueBehavior, NPC speaker = null)
        {
            Game1.activeClickableMenu = new DialogueBox(question) { speaker = speaker, responses = answerChoices, onAnswer = (who, answer) => afterDialogueBehavior(who, answer) };
        }

        /// <summary>Takes minDamage from each monster in the area; one at no health leaves the location.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool damageMonster(Rectangle areaOfEffect, int minDamage, int maxDamage, bool isBomb, float knockBackModifier, int addedPrecision, float critChance, float critMultiplier, bool triggerMonsterInvincibleTimer, Farmer who, bool isProjectile = false)
        {
            bool hit = false;
            // maxDamage, knockback, crit, precision and the bomb and projectile flags are ignored
            // here, so each hit is exactly minDamage, with no randomness or knockback as in the
            // game.
            foreach (var monster in characters.FindAll(c => c is Monster && c.GetBoundingBox().Intersects(areaOfEffect)))
            {
                hit = true;
                if ((((Monster)monster).Health -= minDamage) <= 0)
                    characters.Remove(monster);
            }
            return hit;
        }
    }

    public class Farm : GameLocation
    {
        public Farm(string name, int width, int height) : base(name, width, height) { }
    }
}

namespace StardewValley.Locations
{
    public class Town : GameLocation
    {
        public Town(string name, int width, int height) : base(name, width, height) { }
    }
}

namespace StardewValley.TerrainFeatures
{
    public class TerrainFeature
    {
    }

    public class Tree : TerrainFeature
    {
        public const int treeStage = 5;
        public Netcode.NetField<float> health = new(10);
        public Netcode.NetField<bool> tapped = new();
        public Netcode.NetField<int> growthStage = new();

        public Tree(int growthStage) { this.growthStage.Value = growthStage; }
    }

    public class FruitTree : TerrainFeature
    {
        public Netcode.NetField<float> health = new(10);
    }

    public class GiantCrop : TerrainFeature
    {
        public Netcode.NetField<float> health = new(3);
    }

    public class LargeTerrainFeature : TerrainFeature
    {
        public Vector2 Tile;

        public Rectangle getBoundingBox() => new Rectangle((int)Tile.X * 64, (int)Tile.Y * 64, 64, 64);
    }

    public class Bush : LargeTerrainFeature
    {
        public const int smallBush = 0, mediumBush = 1, largeBush = 2, greenTeaBush = 3;
        public Netcode.NetField<int> size = new();

        public Bush(Vector2 tile, int size) { Tile = tile; this.size.Value = size; }

        public bool isDestroyable() => size.Value != largeBush;
    }

    public class ResourceClump : TerrainFeature
    {
        public const int stumpIndex = 600, hollowLogIndex = 602;
        public Netcode.NetField<int> parentSheetIndex = new();
        public Netcode.NetField<float> health = new(4);
        public Vector2 Tile;
        public int width = 2, height = 2;

        public ResourceClump(int parentSheetIndex, Vector2 tile) { this.parentSheetIndex.Value = parentSheetIndex; Tile = tile; }

        public bool occupiesTile(int x, int y) => x >= Tile.X && x < Tile.X + width && y >= Tile.Y && y < Tile.Y + height;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool performUseAction(Vector2 tileLocation)
        {
            Game1.drawObjectDialogue(parentSheetIndex.Value == stumpIndex ? "A large stump." : "A large hollow log.");
            return true;
        }
    }
}
