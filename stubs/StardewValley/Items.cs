// Stand-in for the game's items: Item, Object and the tools, with the axe that chops what
// stands on a tile.
using Microsoft.Xna.Framework;
using StardewValley.TerrainFeatures;

namespace StardewValley
{
    public class Item
    {
        public string ItemId;
        public int Stack = 1;

        public string Name => Game1.objectData.TryGetValue(ItemId ?? "", out var data) ? data.Name : ItemId;

        /// <summary>From Game1.objectData; an ID that the game doesn't know throws.</summary>
        public virtual string DisplayName => Game1.objectData[ItemId].DisplayName;
    }

    public class Object : Item
    {
        public int Quality;

        public Object(string itemId, int initialStack, bool isRecipe = false, int price = -1, int quality = 0)
        {
            ItemId = itemId;
            Stack = initialStack;
            Quality = quality;
        }

        public bool IsTwig() => ItemId == "294" || ItemId == "295";
    }

    public class Tool : Item
    {
        public string BaseName;
        public int UpgradeLevel;
        public bool IsEfficient;
        internal Farmer lastUser;

        public override string DisplayName => BaseName;

        public virtual void DoFunction(GameLocation location, int x, int y, int power, Farmer who)
        {
        }
    }

    public class Pickaxe : Tool
    {
        public Pickaxe() { BaseName = "Pickaxe"; }
    }
}

namespace StardewValley.Tools
{
    public class Axe : Tool
    {
        public Axe() { BaseName = "Axe"; }

        /// <summary>
        /// Hits the tile at pixels x, y: a twig goes, a tree loses health (a seed goes at once), so
        /// does a fruit tree or a giant crop, a destroyable bush over the tile goes, a stump (level 1
        /// or more) or a hollow log (level 2 or more) loses health; a hit costs the user stamina
        /// unless the axe is efficient.
        /// </summary>
        public override void DoFunction(GameLocation location, int x, int y, int power, Farmer who)
        {
            var tile = new Vector2(x / 64, y / 64);
            float damage = UpgradeLevel + 1;
            if (location.Objects.TryGetValue(tile, out var obj) && obj.IsTwig())
                location.Objects.Remove(tile);
            else if (location.terrainFeatures.TryGetValue(tile, out var feature) && feature is Tree tree)
            {
                tree.health.Value -= damage;
                if (tree.growthStage.Value == 0 || tree.health.Value <= 0)
                    location.terrainFeatures.Remove(tile);
            }
            else if (feature is FruitTree fruitTree)
            {
                if ((fruitTree.health.Value -= damage) <= 0)
                    location.terrainFeatures.Remove(tile);
            }
            else if (feature is GiantCrop crop)
            {
                if ((crop.health.Value -= damage) <= 0)
                    location.terrainFeatures.Remove(tile);
            }
            else if (location.largeTerrainFeatures.Find(f => f is Bush destroyable && destroyable.isDestroyable() && f.getBoundingBox().Contains(x, y)) is { } bush)
                location.largeTerrainFeatures.Remove(bush);
            else
            {
                var clump = location.resourceClumps.Find(c => c.occupiesTile((int)tile.X, (int)tile.Y));
                int level = clump?.parentSheetIndex.Value == ResourceClump.stumpIndex ? 1 : 2;
                if (clump != null && UpgradeLevel >= level && (clump.health.Value -= damage) <= 0)
                    location.resourceClumps.Remove(clump);
            }
            if (!IsEfficient)
                lastUser.Stamina -= 2;
        }
    }
}
