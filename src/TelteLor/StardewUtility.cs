/*
 * Collects game-facing helpers: dropping items, finding villagers and the ones the farmer has met,
 * reading NPC gift tastes, looking up object data, reading weather, and converting positions to
 * tiles. The friend helpers build on each other: GetAllNPC collects villagers, GetAllFriends keeps
 * those with a friendship entry, and GetAnyFriend and GetAnyFriends pick from that. Object
 * instances are cached per item id and shared between callers.
 */
using Microsoft.Xna.Framework;
using StardewValley;
using StardewValley.Network;
using TelteLor.Expansion;
using System.Collections.Generic;

namespace TelteLor
{
    internal static class StardewUtility
    {
        /// <summary>
        /// Filled on demand by GetSObjectFromItemID and never cleared. The same instance is handed
        /// to every caller, so a change made by one caller is seen by all.
        /// </summary>
        private static Dictionary<string, Object> sobjects = new Dictionary<string, Object>();
        /// <summary>
        /// 给角色掉落物体
        /// </summary>
        /// <param name="who"></param>
        /// <param name="item"></param>
        /// <param name="stack"></param>
        /// <param name="quality"></param>
        /// <returns></returns>
        public static Object DropItem(Character who, string item, int stack, int quality)
        {
            // Drops at the character's current position in the character's current location.
            return DropItem(who.position, who.currentLocation, item, stack, quality);
        }
        /// <summary>
        /// 给玩家掉落物体
        /// </summary>
        /// <param name="item"></param>
        /// <param name="stack"></param>
        /// <param name="quality"></param>
        /// <returns></returns>
        public static Object DropItem(string item, int stack, int quality)
        {
            return DropItem(Game1.player.position, Game1.player.currentLocation, item, stack, quality);
        }
        /// <summary>
        /// 掉落物体方法
        /// </summary>
        /// <param name="position"></param>
        /// <param name="location"></param>
        /// <param name="item"></param>
        /// <param name="stack"></param>
        /// <param name="quality"></param>
        /// <returns></returns>
        public static Object DropItem(NetPosition position, GameLocation location, string item, int stack, int quality)
        {
            // The object is built with the given stack and quality, then spawned as debris at the
            // position. The same object is returned so the caller can inspect it.
            var @object = new Object(item, stack, false, -1, quality);
            Game1.createItemDebris(@object, position.Get(), -1, location, -1, false);
            return @object;
        }
        /// <summary>
        /// 玩家是否有关系
        /// </summary>
        /// <param name="farmer"></param>
        /// <param name="numOfFriends"></param>
        /// <returns></returns>
        public static bool HasFriends(Farmer farmer, int numOfFriends = 1)
        {
            // Every entry in friendshipData counts, whatever its points. The default of 1 asks
            // whether the farmer has any entry at all.
            return farmer.friendshipData.Count() >= numOfFriends;
        }
        /// <summary>
        /// 获得几个随机的关系NPC
        /// </summary>
        /// <param name="farmer"></param>
        /// <param name="without"></param>
        /// <returns></returns>
        public static List<NPC> GetAnyFriends(Farmer farmer, int numOfFriends = 2, params string[] without)
        {
            // Picks without repeats, because each chosen NPC is removed from the working list. The
            // result is shorter than requested when there are too few friends, and empty when
            // numOfFriends is 0 or less.
            var allFriends = GetAllFriends(farmer, without);
            var result = new List<NPC>();
            while (numOfFriends > 0)
            {
                if (allFriends.Count == 0) break;
                result.Add(allFriends.GetRandomOneAndRemove());
                numOfFriends--;
            }
            return result;
        }
        /// <summary>
        /// 物品栏是否有该物品
        /// </summary>
        /// <param name="farmer"></param>
        /// <param name="itemID"></param>
        /// <returns></returns>
        public static bool HasItemInInventory(Farmer farmer, string itemID)
        {
            // Empty slots are null and are skipped. The check matches on the unqualified ItemId
            // and reports presence only, not quantity.
            foreach (var item in farmer.Items)
            {
                if (item == null)
                    continue;
                if (item.ItemId == itemID)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// 鼠标在游戏内的瓦块坐标
        /// </summary>
        /// <returns></returns>
        public static Vector2 GetMouseTile()
        {
            // The pixel sums are ints, so dividing by tileSize truncates: viewport X 100 plus
            // mouse X 60 gives 160 / 64 = tile 2.
            return new Vector2((Game1.viewport.X + Game1.getOldMouseX()) / Game1.tileSize, (Game1.viewport.Y + Game1.getOldMouseY()) / Game1.tileSize);
        }
        /// <summary>
        /// 替换文本的性别标签
        /// </summary>
        /// <param name="data"></param>
        /// <param name="who"></param>
        /// <returns></returns>
        public static string TextGenderHandle(string data, NPC who)
        {
            // Replaces tags such as "[he/she]" with the text before the slash, or with the text
            // after it when the NPC is female. For example, "Hi [he/she]!" for a female NPC: open
            // is 3, slash is 6 and close is 10, so "she" replaces the tag, giving "Hi she!". A
            // slash before any '[' is ignored.
            var start = 0;
            var open = -1;
            var slash = -1;
            var close = -1;
            while (start < data.Length)
            {
                if (data[start] == '[' && open == -1)
                {
                    open = start;
                }
                if (data[start] == '/' && slash == -1)
                {
                    if (open != -1)
                    {
                        slash = start;
                    }
                }
                if (data[start] == ']' && close == -1)
                {
                    if (slash != -1)
                    {
                        close = start;
                        // 开始替换
                        var boy = data.Substring(open + 1, slash - open - 1);
                        var girl = data.Substring(slash + 1, close - slash - 1);
                        // Only Gender.Female takes the second word; every other gender value takes
                        // the first.
                        var word = who.Gender == Gender.Female ? girl : boy;
                        data = data.Substring(0, open) + word + data.Substring(close + 1);
                        // The next loop pass starts right after the inserted text, because
                        // continue skips the increment. This way the inserted text is not scanned
                        // again for a tag start.
                        start = open + word.Length;
                        open = slash = close = -1;
                        continue;
                    }
                    // A bracketed word with no '/' closes here and is not a tag.
                    open = -1;
                }
                start++;
            }
            return data;
        }
        /// <summary>
        /// 通过名字获得NPC实例
        /// </summary>
        /// <param name="name"></param>
        /// <param name="npc"></param>
        /// <returns></returns>
        public static bool TryGetNPCFromName(string name, out NPC npc)
        {
            // The villager list is rebuilt on every call and scanned in order; the first NPC whose
            // Name matches exactly, including case, wins.
            foreach (var asset in GetAllNPC())
            {
                if (asset.Name == name)
                {
                    npc = asset;
                    return true;
                }
            }
            npc = null;
            return false;
        }
        public static List<NPC> GetNPCListFromNames(IEnumerable<string> names)
        {
            var list = new List<NPC>();
            // Names with no matching villager are dropped. The order of names is kept, and
            // duplicate names give duplicate entries.
            foreach (var item in names)
            {
                if (TryGetNPCFromName(item, out var npc))
                {
                    list.Add(npc);
                }
            }
            return list;
        }
        /// <summary>
        /// 获得一个随机的关系NPC
        /// </summary>
        /// <param name="farmer"></param>
        /// <param name="without"></param>
        /// <returns></returns>
        public static NPC GetAnyFriend(Farmer farmer, params string[] without)
        {
            // Returns null when the farmer knows none of the villagers left after the exclusions.
            var list = GetAllFriends(farmer, without);
            return list.Count > 0 ? list.GetRandomOne() : null;
        }
        /// <summary>
        /// 获取所有村民的列表
        /// </summary>
        /// <param name="without"></param>
        /// <returns></returns>
        public static List<NPC> GetAllNPC(params string[] without)
        {
            var npcList = new List<NPC>();
            // Returning true from the callback keeps the iteration going, so the early return for
            // an excluded name only skips that NPC. Contains stops the same instance from being
            // added twice.
            Utility.ForEachCharacter((npc) =>
            {
                if (npc != null && !npcList.Contains(npc) && npc.IsVillager)
                {
                    foreach (var w in without)
                    {
                        if (w == npc.Name)
                        {
                            return true;
                        }
                    }
                    npcList.Add(npc);
                }
                return true;
            });
            return npcList;
        }
        /// <summary>
        /// 获取所有关系的村民的列表
        /// </summary>
        /// <param name="without"></param>
        /// <returns></returns>
        public static List<NPC> GetAllFriends(Farmer farmer, params string[] without)
        {
            var list = new List<NPC>();
            foreach (var npc in GetAllNPC(without))
            {
                // A villager counts as a friend when the farmer has a friendship entry under its
                // Name.
                if (farmer.friendshipData.ContainsKey(npc.Name))
                {
                    list.Add(npc);
                }
            }
            return list;
        }
        /// <summary>
        /// 根据口味获取物品
        /// </summary>
        /// <param name="npc"></param>
        /// <param name="taste"></param>
        /// <param name="ls"></param>
        /// <returns></returns>
        public static bool TryGetItemIDListFromTaste(NPC npc, GiftTaste taste, out List<string> ls)
        {
            // The list is always assigned, even when empty, so out callers get a usable list
            // either way.
            ls = GetItemIDListFromTaste(npc, taste);
            return ls.Count > 0;
        }


        public static List<string> GetItemIDListFromTaste(NPC npc, GiftTaste taste)
        {
            var list = new List<string>();
            string data;
            // NPCs with no gift-taste entry yield an empty list.
            if (!Game1.NPCGiftTastes.ContainsKey(npc.Name))
            {
                return list;
            }
            data = Game1.NPCGiftTastes[npc.Name];

            if (taste == GiftTaste.Love)
            {
                // The entry is split on '/', and the code takes field 1 for Love, 3 for Like, 5
                // for Dislike, 7 for Hate and 9 for Natural, each being a space-separated id list.
                list.AddRange(data.Split('/')[1].Split(' '));
            }
            if (taste == GiftTaste.Like)
            {
                list.AddRange(data.Split('/')[3].Split(' '));
            }
            if (taste == GiftTaste.Natural)
            {
                list.AddRange(data.Split('/')[9].Split(' '));
            }
            if (taste == GiftTaste.Dislike)
            {
                list.AddRange(data.Split('/')[5].Split(' '));
            }
            if (taste == GiftTaste.Hate)
            {
                list.AddRange(data.Split('/')[7].Split(' '));
            }

            // Keeps only ids found in Game1.objectData, so blank pieces from extra spaces and any
            // other id not in that table are removed. The i-- after RemoveAt re-checks the element
            // that moves into slot i.
            for (var i = 0; i < list.Count; i++)
            {
                if (!GameHasObject(list[i]))
                {
                    list.RemoveAt(i);
                    i--;
                }
            }

            return list;
        }
        /// <summary>
        /// 根据ItemID 获取对应的Sobject
        /// </summary>
        /// <param name="itemID"></param>
        /// <returns></returns>
        public static Object GetSObjectFromItemID(string itemID)
        {
            // The first request for an id builds a one-item object. Later requests return that
            // cached instance.
            if (!sobjects.ContainsKey(itemID))
            {
                sobjects[itemID] = new StardewValley.Object(itemID, 1);
            }
            return sobjects[itemID];
        }


        public static bool GameHasObject(string itemID)
        {
            // Looks up the id in the game's object data table, so only plain object ids are
            // recognised.
            return Game1.objectData.ContainsKey(itemID);
        }
        /// <summary>
        /// 获得物品ID的物品名称
        /// </summary>
        /// <param name="itemID"></param>
        /// <returns></returns>
        public static string GetObjectDisplayName(string itemID)
        {
            // Reads the name straight from the data table without building an object. An unknown
            // id such as "999" returns "err:999".
            if (GameHasObject(itemID))
            {
                return Game1.objectData[itemID].DisplayName;
            }
            return "err:" + itemID;
        }
        /// <summary>
        /// 今天的天气
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        public static Weather GetTodayWeather(GameLocation location)
        {
            // Weather is read for the location's context, so locations in different contexts can
            // report different weather.
            var netWorldState = Game1.netWorldState.Value;
            LocationWeather weather = netWorldState.GetWeatherForLocation(location.GetLocationContextId());
            // Checked in a fixed order and the first match wins. Green rain and storms also set
            // the raining flag, so plain rain is only reported without them.
            if (weather.IsRaining && !weather.IsGreenRain && !weather.IsLightning)
            {
                return Weather.Rain;
            }
            if (weather.IsGreenRain)
            {
                return Weather.GreenRain;
            }
            if (weather.IsSnowing)
            {
                return Weather.Snow;
            }
            if (weather.IsLightning)
            {
                return Weather.Lightning;
            }
            // Debris weather is only reported when none of the checks above matched; anything left
            // over counts as sunny.
            if (weather.IsDebrisWeather)
            {
                return Weather.Windy;
            }
            return Weather.Sunny;
        }
        /// <summary>
        /// 获得范围内的xy瓦块
        /// </summary>
        /// <param name="tileLocation"></param>
        /// <param name="range"></param>
        /// <returns></returns>
        public static List<Vector2> GetTilesByRange(Vector2 tileLocation, int range)
        {
            // Range 0 returns the game's own adjacent-tile list. A positive range returns the full
            // square around the tile minus the centre: range 1 gives 8 tiles and range 2 gives 24.
            // A negative range gives an empty list.
            if (range == 0)
            {
                return Utility.getAdjacentTileLocations(tileLocation);
            }
            else if (range > 0)
            {
                var list = new List<Vector2>();
                for (var x = (int)tileLocation.X - range; x <= tileLocation.X + range; x++)
                {
                    for (var y = (int)tileLocation.Y - range; y <= tileLocation.Y + range; y++)
                    {
                        if (x != (int)tileLocation.X || y != (int)tileLocation.Y)
                        {
                            list.Add(new Vector2(x, y));
                        }
                    }
                }
                return list;
            }
            return new List<Vector2>();
        }
        /// <summary>
        /// 玩家所在的瓦块
        /// </summary>
        /// <param name="who"></param>
        /// <returns></returns>
        public static Vector2 GetFarmerTile(Farmer who)
        {
            // Uses the centre of the bounding box rather than the sprite position, truncated to
            // whole tiles. For example, a box at X 100 with width 48 has its centre at 124, which
            // is tile 1.
            var boundingBox = who.GetBoundingBox();
            var center = new Vector2(boundingBox.X + boundingBox.Width / 2, boundingBox.Y + boundingBox.Height / 2);
            return new Vector2((int)(center.X / Game1.tileSize), (int)(center.Y / Game1.tileSize));
        }

        public static Vector2 GetFarmerToolLocation(Farmer who)
        {
            // GetToolLocation is in pixels; dividing by tileSize and truncating gives the tile the
            // tool is aimed at.
            var toolLocation = who.GetToolLocation();
            return new Vector2((int)(toolLocation.X / Game1.tileSize), (int)(toolLocation.Y / Game1.tileSize));
        }

        /// <summary>
        /// 工具栏上第一个该类型的工具
        /// </summary>
        /// <param name="who"></param>
        /// <param name="index">its slot, or -1 when there is none</param>
        /// <returns></returns>
        public static T GetFirstToolFormToolBar<T>(Farmer who, out int index) where T : Tool
        {
            // The toolbar is the first 12 slots of the inventory.
            for (var i = 0; i < 12 && i < who.Items.Count; i++)
            {
                // The type test also matches subclasses of T, so asking for a base tool type
                // returns the first tool derived from it.
                if (who.Items[i] is T tool)
                {
                    index = i;
                    return tool;
                }
            }
            index = -1;
            return null;
        }

        public static bool IsLeoMoved()
        {
            // Checks the main player, so the answer is the same for every player. The check also
            // counts mail that is queued but not yet received.
            return Game1.MasterPlayer.hasOrWillReceiveMail("leoMoved");
        }
        /// <summary>
        /// 人物所在的瓦块
        /// </summary>
        /// <param name="who"></param>
        /// <returns></returns>
        public static Vector2 GetCharterTile(Character who)
        {
            // The same centre-of-bounding-box rule as GetFarmerTile, applied to any character.
            var boundingBox = who.GetBoundingBox();
            var center = new Vector2(boundingBox.X + boundingBox.Width / 2, boundingBox.Y + boundingBox.Height / 2);
            return new Vector2((int)(center.X / Game1.tileSize), (int)(center.Y / Game1.tileSize));
        }
    }
}
