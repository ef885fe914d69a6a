/*
 * Returns display names of randomly chosen game objects and fixed lists of object ids grouped by
 * gift level, plus a list of easy items that grows with the current season. Every list property
 * builds a new list on each access, so callers may change what they get back without affecting
 * later calls. The random pickers create a throwaway object only to read its localized display
 * name.
 */
using TelteLor.Expansion;
using StardewValley;
using System.Collections.Generic;

namespace TelteLor
{
    public class ItemList
    {
        /// <summary>
        /// 获取随机垃圾名称
        /// </summary>
        /// <returns></returns>
        public static string GetJunk()
        {
            // One id is drawn with the GetRandomOne extension. Object resolves to
            // StardewValley.Object because System is not imported in this file. Any exception
            // while building the object yields a fixed error string instead of propagating.
            string id = new List<string> { "172", "171", "874", "684", "368" }.GetRandomOne();
            try
            {
                Object obj = new Object(id, 1);
                return obj.DisplayName;
            }
            catch
            {
                return "err:GeSmashable";
            }
        }
        /// <summary>
        /// 获取随机可破坏物品名称
        /// </summary>
        /// <returns></returns>
        public static string GetSmashable()
        {
            // Same pattern as GetJunk: a random id from its own list, turned into a one-item
            // object only to read the display name.
            string id = new List<string> { "535", "536", "537", "749", "275", "791" }.GetRandomOne();
            try
            {
                Object obj = new Object(id, 1);
                return obj.DisplayName;
            }
            catch
            {
                return "err:GeSmashable";
            }
        }
        public static string GetDirtyWord()
        {
            // Same pattern again, drawing from a longer id list and returning a distinct error
            // string on failure.
            string id = new List<string> { "136", "723", "766", "874", "160", "155", "170", "172", "684", "682", "789", "308", "203", "143", "113", "288", "368", "589", "800" }.GetRandomOne();
            try
            {
                Object obj = new Object(id, 1);
                return obj.DisplayName;
            }
            catch
            {
                return "err:GetDirtyWord";
            }
        }
        // 喜欢礼物
        public static List<string> giftsLv3
        {
            // The level number does not follow preference order: per the comments on these
            // properties, Lv2 holds the loved items and Lv3 the liked ones. Each access allocates
            // a new list.
            get => new List<string> { "106", "108", "124", "158", "161", "197", "201", "206", "212", "213", "221", "222", "230", "232", "235", "236", "253", "266", "276", "303", "307", "308", "348", "349", "351", "394", "426", "428", "438", "440", "459", "539", "543", "547", "553", "562", "565", "578", "595", "604", "606", "607", "608", "609", "610", "611", "648", "649", "731", "732", "787", "800", "445", "265", "832", "851", "852", "873", "904", "906", "907", }; ///Like
        }
        // 爱你
        public static List<string> giftsLv2
        {
            get => new List<string> { "60", "62", "64", "70", "128", "140", "143", "149", "155", "165", "184", "186", "190", "195", "196", "199", "200", "202", "203", "204", "205", "208", "209", "210", "214", "215", "218", "220", "223", "224", "225", "226", "228", "231", "233", "234", "237", "238", "239", "240", "241", "242", "243", "250", "251", "252", "254", "257", "274", "280", "281", "300", "306", "335", "336", "344", "346", "350", "392", "395", "397", "400", "414", "422", "424", "436", "444", "457", "537", "538", "541", "545", "546", "548", "549", "550", "551", "554", "557", "559", "560", "561", "563", "564", "566", "567", "570", "572", "573", "575", "577", "376", "605", "612", "618", "651", "636", "637", "698", "699", "707", "715", "724", "725", "727", "730", "728", "729", "733", "773", "795", "799", "814", "269", "91", "834", "836", "838", "903", "905", "921", }; ///Love
        }
        // 一般
        public static List<string> giftsLv1
        {
            // Neutral gift ids. Like the other gift levels, this list is rebuilt on every access.
            get => new List<string> { "16", "20", "66", "68", "82", "84", "86", "88", "90", "130", "136", "137", "138", "139", "141", "144", "146", "148", "150", "151", "154", "164", "176", "174", "180", "182", "192", "198", "207", "211", "216", "219", "227", "229", "244", "245", "246", "247", "248", "256", "258", "259", "264", "270", "272", "278", "282", "283", "284", "286", "287", "288", "297", "334", "338", "340", "342", "372", "386", "393", "396", "398", "402", "406", "408", "412", "416", "418", "419", "420", "421", "423", "442", "447", "456", "535", "536", "540", "542", "544", "552", "555", "556", "558", "568", "569", "576", "593", "597", "613", "614", "634", "635", "638", "700", "701", "702", "704", "705", "706", "708", "716", "717", "718", "720", "721", "726", "734", "769", "796", "798", "815", "267", "292", "829", "830", "837", "848", "874", };
        }
        /// <summary>
        /// 简单的物品
        /// </summary>
        public static List<string> easyItems
        {
            get
            {
                // The base list is always returned. Seasonal ids are only added once a save is
                // loaded.
                var ls = new List<string> { "309", "310", "310", "245", "246", "247", "423", "419", "382", "378", "380", "684", "766", "770", "771", "388", "390", "92", "93", "167", "403", "368", "286", "370", "465" };
                // Before a world is loaded, Game1.currentSeason is not consulted, so only the base
                // items are offered.
                if (Context.IsWorldReady)
                {
                    // The season is compared to lower-case names, and at most one of these four
                    // blocks matches, so only one seasonal set is appended.
                    if (Game1.currentSeason == "spring")
                    {
                        ls.AddRange(new List<string> { "16", "18", "20", "22", "399" }); ///春
                    }
                    if (Game1.currentSeason == "summer")
                    {
                        ls.AddRange(new List<string> { "398", "396", "402", }); ///夏
                    }
                    if (Game1.currentSeason == "fall")
                    {
                        ls.AddRange(new List<string> { "404", "406", "408", "410" });///秋
                    }
                    if (Game1.currentSeason == "winter")
                    {
                        ls.AddRange(new List<string> { "412", "414", "416", "418", "283" });///冬
                    }
                }
                return ls;
            }
        }
    }
}
