/*
 * Exercises the mod's rules through the Host test harness. Each test builds a fresh game with
 * NewGame and a set of config options, then places twigs, trees, clumps or map tiles. It drives
 * frames with Walk, Tick or Click and asserts on what remains in the location, on stamina, on
 * marks, on tool slots or on logged text. Many private members are reached by reflection through
 * Internal and Call, so renaming them breaks these tests at run time rather than at compile time.
 * Tests that change static state such as Game1.viewport, Game1.currentSeason or the working
 * directory reset it before they end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AutoAxe;
using Microsoft.Xna.Framework;
using StardewModdingAPI;
using StardewValley;
using StardewValley.GameData;
using StardewValley.Locations;
using StardewValley.Monsters;
using StardewValley.TerrainFeatures;
using StardewValley.Tools;
using TelteLor;
using Xunit;
using static Host;
using Object = StardewValley.Object;

/// <summary>The rules, branches and error paths that the jobs rest on.</summary>
public class RuleTests
{
    /// <summary>
    /// Puts an Object with item id "294" on each given tile of the farmer's current location,
    /// replacing anything already stored under that tile key.
    /// </summary>
    private static void Twigs(Farmer farmer, params (int x, int y)[] tiles)
    {
        foreach (var (x, y) in tiles)
            farmer.currentLocation.Objects[new Vector2(x, y)] = new Object("294", 1);
    }

    /// <summary>
    /// Host.Walk has to be written out in full: inside this class a bare Walk(farmer, 0) binds to
    /// this private overload, which would recurse forever.
    /// </summary>
    private static void Walk(Farmer farmer, int times)
    {
        for (int i = 0; i < times; i++)
            Host.Walk(farmer, 0);
    }

    [Fact]
    public void RangeAndEfficiency_RangeOneIsTheToolTileAndHitsStopAtTheCap()
    {
        // Two walks with range 1 remove the twig at (11,10) and leave the one at (11,11), so range
        // 1 reaches only the tool tile.
        var farmer = NewGame(null, ("Custom range", true), ("Range", 1));
        Twigs(farmer, (11, 10), (11, 11));
        Walk(farmer, 2);
        Assert.Equal(new[] { new Vector2(11, 11) }, farmer.currentLocation.Objects.Keys);

        // Range 3 reaches all five twigs, but efficiency 3 caps one walk at three hits, so 5 − 3 =
        // 2 twigs are left.
        farmer = NewGame(null, ("Custom range", true), ("Range", 3), ("Custom efficiency", true), ("Efficiency", 3));
        Twigs(farmer, (11, 10), (12, 12), (8, 8), (12, 8), (8, 12));
        Walk(farmer, 1);
        Assert.Equal(2, farmer.currentLocation.Objects.Count);
        Assert.Equal(264, farmer.Stamina);
        // Reads the private lastUser of the static _fakeAxe held by Processing, which must be the
        // walking farmer after the hits.
        Assert.Same(farmer, typeof(Tool).GetField("lastUser", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Internal("Processing").GetField("_fakeAxe", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)));
    }

    [Fact]
    public void Trees_OnlyMatureNeverDeadTappedOrOnTheTownsDockAndPlaza()
    {
        // The two Paths tiles sit under the trees at (9,10) and (9,11), and per the assert both of
        // those trees survive.
        var town = new Town("Town", 30, 30);
        town.Map.GetLayer("Paths").Tiles[9, 10] = new xTile.Tiles.Tile(9);
        town.Map.GetLayer("Paths").Tiles[9, 11] = new xTile.Tiles.Tile(34);
        var farmer = NewGame(town, ("Trees", true));
        var trees = town.terrainFeatures;
        // Six trees go in and only the stage-5 tree at (11,9) is cut. The young one, the one at
        // health −100, the tapped one and the two on path tiles all stay, giving the count of 5.
        trees[new Vector2(11, 9)] = new Tree(5);
        trees[new Vector2(11, 10)] = new Tree(2);
        trees[new Vector2(11, 11)] = new Tree(5) { health = { Value = -100 } };
        trees[new Vector2(9, 9)] = new Tree(5) { tapped = { Value = true } };
        trees[new Vector2(9, 10)] = new Tree(5);
        trees[new Vector2(9, 11)] = new Tree(5);
        Walk(farmer, 8);
        Assert.Equal(5, trees.Count);
        Assert.False(trees.ContainsKey(new Vector2(11, 9)));

        // On a farm with tree seeds enabled, three walks remove the stage-0 tree at (11,10) while
        // the mature tree at (11,9) is still there.
        farmer = NewGame(new Farm("Farm", 30, 30), ("Trees", true), ("Tree seeds", true));
        farmer.currentLocation.terrainFeatures[new Vector2(11, 9)] = new Tree(5);
        farmer.currentLocation.terrainFeatures[new Vector2(11, 10)] = new Tree(0);
        Walk(farmer, 3);
        Assert.Equal(new[] { new Vector2(11, 9) }, farmer.currentLocation.terrainFeatures.Keys);
    }

    [Fact]
    public void StumpsAndLogs_ByTheAxesLevelAndNeverInTown()
    {
        // At the starting axe level, four walks clear the stump and leave the hollow log. Raising
        // UpgradeLevel to 2 lets four more walks clear the log too.
        var farmer = NewGame(null, ("Stumps", true), ("Hollow logs", true));
        var clumps = farmer.currentLocation.resourceClumps;
        clumps.Add(new ResourceClump(ResourceClump.stumpIndex, new Vector2(11, 9)));
        clumps.Add(new ResourceClump(ResourceClump.hollowLogIndex, new Vector2(8, 9)));
        Walk(farmer, 4);
        Assert.Equal(ResourceClump.hollowLogIndex, clumps.Single().parentSheetIndex.Value);
        farmer.CurrentTool.UpgradeLevel = 2;
        Walk(farmer, 4);
        Assert.Empty(clumps);

        // In a Town location the same stump survives four walks.
        farmer = NewGame(new Town("Town", 30, 30), ("Stumps", true));
        farmer.currentLocation.resourceClumps.Add(new ResourceClump(ResourceClump.stumpIndex, new Vector2(11, 9)));
        Walk(farmer, 4);
        Assert.Single(farmer.currentLocation.resourceClumps);
    }

    [Fact]
    public void Stamina_ABatchStopsBelowTheReserveAndTheMessageComesAgainAfterRecovery()
    {
        // Four twigs with efficiency 10, but at stamina 26 only one is hit before the batch stops,
        // leaving 3.
        var farmer = NewGame(null, ("Custom efficiency", true), ("Efficiency", 10));
        Twigs(farmer, (11, 10), (9, 9), (9, 11), (11, 11));
        // Moves the farmer directly and then ticks, rather than using Walk.
        farmer.MovePositionImpl(1, 0, 0, Game1.currentGameTime, Game1.viewport);
        farmer.Stamina = 26;
        Tick(10);
        Assert.Equal(3, farmer.currentLocation.Objects.Count);

        // Two walks at low stamina, one at full stamina, then one more at low stamina add exactly
        // two global messages. The message is not repeated while stamina stays short, but it shows
        // again after a recovery.
        farmer.Stamina = 20;
        Walk(farmer, 2);
        farmer.Stamina = 270;
        Walk(farmer, 1);
        farmer.Stamina = 20;
        Walk(farmer, 1);
        Assert.Equal(2, Game1.globalMessages.Count);
    }

    [Fact]
    public void AutoSwitch_NotWhileStaminaIsShortNorWithinASecondOfAHit()
    {
        // Slot 0 is held with a twig in front, and the switch to the axe in slot 1 is expected
        // only once every blocker has cleared.
        var farmer = NewGame(null, ("Auto switch", true));
        farmer.CurrentToolIndex = 0;
        Twigs(farmer, (11, 10));
        farmer.Stamina = 20;
        Walk(farmer, 1);
        Assert.Equal(0, farmer.CurrentToolIndex);
        farmer.Stamina = 270;
        // Taking damage blocks the switch on the very next walk.
        farmer.takeDamage(1, false, null);
        Walk(farmer, 1);
        Assert.Equal(0, farmer.CurrentToolIndex);
        // Sixty ticks pass the damage window. The monster is placed at tile (12,10) in pixels
        // (×64), and damageMonster over that tile's 64×64 rectangle counts as the farmer hitting
        // something, which blocks the switch again.
        Tick(60);
        farmer.currentLocation.characters.Add(new Monster { Health = 10, Position = new Vector2(12, 10) * 64 });
        farmer.currentLocation.damageMonster(new Rectangle(12 * 64, 10 * 64, 64, 64), 1, 1, false, 0, 0, 0, 1, false, farmer, false);
        Walk(farmer, 1);
        Assert.Equal(0, farmer.CurrentToolIndex);
        // After another sixty ticks the walk finally switches to slot 1.
        Tick(60);
        Walk(farmer, 1);
        Assert.Equal(1, farmer.CurrentToolIndex);
    }

    [Fact]
    public void Marks_WhatIsMarkable()
    {
        // Pressing the mark hotkey with nothing to mark plays the "cancel" sound.
        var farmer = NewGame(null, ("Mark nearest hotkey", SButton.K));
        Click(SButton.K, 0, 0);
        Assert.Equal("cancel", Game1.sounds.Last());
        var location = farmer.currentLocation;
        location.terrainFeatures[new Vector2(12, 8)] = new FruitTree();
        location.terrainFeatures[new Vector2(13, 8)] = new GiantCrop();
        location.largeTerrainFeatures.Add(new Bush(new Vector2(12, 9), Bush.smallBush));
        location.largeTerrainFeatures.Add(new Bush(new Vector2(13, 9), Bush.greenTeaBush));
        location.largeTerrainFeatures.Add(new Bush(new Vector2(14, 9), Bush.largeBush));
        location.resourceClumps.Add(new ResourceClump(ResourceClump.stumpIndex, new Vector2(12, 10)));
        location.resourceClumps.Add(new ResourceClump(ResourceClump.hollowLogIndex, new Vector2(14, 10)));
        Twigs(farmer, (12, 12), (13, 12));
        // Gives the twig at (13,12) a Buildings tile with a TreeStump property. Per the expected
        // list, that twig is not marked.
        location.Map.GetLayer("Buildings").Tiles[13, 12] = new xTile.Tiles.Tile(0) { TileIndexProperties = { ["TreeStump"] = "T" } };
        // Dragging from (12,8) to (15,12) marks the fruit tree, giant crop and small bush, plus
        // the 2×2 stump covering (12..13, 10..11) and the plain twig. The tea bush, large bush,
        // hollow log and the twig on the TreeStump tile stay unmarked.
        Click(SButton.MouseRight, 12, 8, 15, 12);
        // Scans x 12..15 and y 8..12 with x as the outer loop, which is why the expected tuples
        // are ordered by x first.
        var marked = Enumerable.Range(12, 4).SelectMany(x => Enumerable.Range(8, 5).Where(y => Marked(x, y)).Select(y => (x, y)));
        Assert.Equal(new[] { (12, 8), (12, 9), (12, 10), (12, 11), (12, 12), (13, 8), (13, 10), (13, 11) }, marked);

        // Restarting on the same location with Marks off means the same drag marks nothing.
        NewGame(location, ("Marks", false));
        Click(SButton.MouseRight, 12, 8, 15, 12);
        Assert.False(Marked(12, 8));
    }

    [Fact]
    public void Marks_RectangleUpLeftAndAClickOnTheOnlyMarkUnmarksIt()
    {
        var farmer = NewGame();
        foreach (var (x, y) in new[] { (12, 9), (13, 9), (12, 11), (13, 11) })
            farmer.currentLocation.terrainFeatures[new Vector2(x, y)] = new Tree(5);
        // The drag runs from lower right to upper left and still marks all four corner trees.
        Click(SButton.MouseRight, 13, 11, 12, 9);
        Assert.True(Marked(12, 9) && Marked(13, 9) && Marked(12, 11) && Marked(13, 11));
        // With four marks, clicking one of them keeps that tree marked and clears the rest.
        // Clicking it again when it is the only mark unmarks it.
        Click(SButton.MouseRight, 12, 9);
        Assert.True(Marked(12, 9));
        Assert.False(Marked(13, 11));
        Click(SButton.MouseRight, 12, 9);
        Assert.False(Marked(12, 9));
    }

    [Fact]
    public void Marks_DropOnLeavingWhenTheThingIsGoneAndOnSwitchingToolsUnlessKept()
    {
        // With Keep marks on, moving to slot 0 keeps the marks. The mark on the removed tree drops
        // on the next tick, and changing location drops every mark.
        var farmer = NewGame(null, ("Keep marks", true));
        var trees = farmer.currentLocation.terrainFeatures;
        trees[new Vector2(12, 9)] = new Tree(5);
        trees[new Vector2(13, 9)] = new Tree(5);
        Click(SButton.MouseRight, 12, 9, 13, 9);
        farmer.CurrentToolIndex = 0;
        Assert.True(Marked(12, 9));
        farmer.CurrentToolIndex = 1;
        trees.Remove(new Vector2(13, 9));
        Tick();
        Assert.True(Marked(12, 9));
        Assert.False(Marked(13, 9));
        farmer.currentLocation = new GameLocation("Mine", 30, 30);
        Tick();
        Assert.False(Marked(12, 9));

        // Without Keep marks, switching to slot 0 clears the mark.
        farmer = NewGame();
        farmer.currentLocation.terrainFeatures[new Vector2(12, 9)] = new Tree(5);
        Click(SButton.MouseRight, 12, 9);
        farmer.CurrentToolIndex = 0;
        Assert.False(Marked(12, 9));
    }

    [Fact]
    public void ClumpRightClick_AHollowLogIsBlockedFromASteelAxe()
    {
        var farmer = NewGame();
        var log = new ResourceClump(ResourceClump.hollowLogIndex, new Vector2(12, 10));
        // The hollow log's use action returns true at the starting level and false once
        // UpgradeLevel is 2.
        Assert.True(log.performUseAction(log.Tile));
        farmer.CurrentTool.UpgradeLevel = 2;
        Assert.False(log.performUseAction(log.Tile));
    }

    [Fact]
    public void ModSave_ClampsAtZeroMissingKeysGiveZeroSetValueAsGiven()
    {
        // ApplyChange clamps at zero: 3 then −5 gives 0, not −2. Reading the missing "stone"
        // returns 0 without adding an entry, so dataList holds only "wood". SetValue stores −2
        // unclamped.
        var save = new ModSave();
        save.ApplyChange("wood", 3);
        save.ApplyChange("wood", -5);
        Assert.Equal(0, save.GetValue("wood"));
        Assert.Equal(0, save.GetValue("stone"));
        Assert.Single(save.dataList);
        save.SetValue("stone", -2);
        Assert.Equal(-2, save.GetValue("stone"));
    }

    [Fact]
    public void Load_AMissingMethodToPatchStopsIt()
    {
        // RequireMethod is closed over ResourceClump and given a method name that the assert
        // expects it not to find.
        var require = Internal("AutoAxe.Patcher").GetMethod("RequireMethod", BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(typeof(ResourceClump));
        // Reflection wraps the thrown exception, so the InvalidOperationException is checked as
        // the inner exception.
        var e = Assert.Throws<TargetInvocationException>(() => require.Invoke(null, new object[] { "performUseActionNow", null, null }));
        Assert.IsType<InvalidOperationException>(e.InnerException);
    }

    /// <summary>What the mod logs to its monitor while the action runs.</summary>
    private static string Log(Action action)
    {
        // The mod's log lines are captured by redirecting Console.Out. The finally block restores
        // the original writer even when an assert inside the action fails.
        var output = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(output);
        }
        return log.ToString();
    }

    [Fact]
    public void FileUtility_OverrideOnlyWhenAskedAndBadFilesAreLogged()
    {
        NewGame();
        var first = new ModSave();
        first.SetValue("a", 1);
        FileUtility.SaveToJson(first, "Kept", "a.json");
        // Saving without the override flag leaves the first file as it was. Passing true replaces
        // it, so "a" reads back as 0.
        FileUtility.SaveToJson(new ModSave(), "Kept", "a.json");
        Assert.Equal(1, FileUtility.LoadJsonFiles<ModSave>("Kept").Single().GetValue("a"));
        FileUtility.SaveToJson(new ModSave(), "Kept", "a.json", true);
        Assert.Equal(0, FileUtility.LoadJsonFiles<ModSave>("Kept").Single().GetValue("a"));

        // An unparsable b.json is skipped with an error line, and the load still returns the
        // single good save.
        File.WriteAllText("Mods/AutoAxe/Kept/b.json", "{ broken");
        Assert.Contains("[Error AutoAxe]", Log(() => Assert.Single(FileUtility.LoadJsonFiles<ModSave>("Kept"))));
        // Another mod's Quests folder holds one valid file and one holding JSON null. Only the
        // valid one loads, and the null one is logged as a format error.
        Directory.CreateDirectory("Mods/Other/AutoAxe/Quests");
        File.WriteAllText("Mods/Other/AutoAxe/Quests/a.json", "{ \"dataList\": [] }");
        File.WriteAllText("Mods/Other/AutoAxe/Quests/b.json", "null");
        // The working directory is moved into a Game folder before the load. The finally block
        // moves it back and deletes the other mod's folder so later tests start from the base
        // layout.
        Directory.SetCurrentDirectory(Directory.CreateDirectory("Game").FullName);
        try
        {
            var log = Log(() => Assert.Single(FileUtility.LoadOtherModsData<ModSave>("Quests")));
            Assert.Contains("Other/AutoAxe/Quests/b.json format error.", log);
        }
        finally
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            Directory.Delete("Mods/Other", true);
        }
    }

    [Fact]
    public void Debug_ProbesLogWhatLiesOnTheToolTile()
    {
        var farmer = NewGame();
        // Gives id "294" the name Twig so that the first warn line reads "Twig".
        Game1.objectData["294"] = new ObjectData { Name = "Twig", DisplayName = "Twig" };
        Twigs(farmer, (11, 10));
        farmer.currentLocation.resourceClumps.Add(new ResourceClump(ResourceClump.stumpIndex, new Vector2(11, 10)));
        var log = Log(() =>
        {
            Assert.Equal("294", ((Object)Call("TelteLor.Debug", "GetObjectInfo")).ItemId);
            Assert.NotNull(Call("TelteLor.Debug", "GetClumpInfo"));
        });
        // Expects exactly three warn lines, in this order, from the two probes.
        Assert.Equal(new[] { "[Warn AutoAxe] Twig", "[Warn AutoAxe] StardewValley.Object", "[Warn AutoAxe] 600" }, log.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
    }

    [Fact]
    public void StardewUtility_GenderTagsAndTilesByRange()
    {
        // A female NPC takes the second option of each [a/b] tag, and a default NPC takes the
        // first. An unclosed "[" and a bracket without a slash are left as text.
        var she = new NPC { Gender = Gender.Female };
        Assert.Equal("she likes her axe", Call("TelteLor.StardewUtility", "TextGenderHandle", "[he/she] likes [his/her] axe", she));
        Assert.Equal("he said [no", Call("TelteLor.StardewUtility", "TextGenderHandle", "[he/she] said [no", new NPC()));
        Assert.Equal("[note] she left", Call("TelteLor.StardewUtility", "TextGenderHandle", "[note] [he/she] left", she));
        // Range 0 yields 4 tiles and range 2 yields 24, while a negative range yields none.
        Assert.Equal(4, ((List<Vector2>)Call("TelteLor.StardewUtility", "GetTilesByRange", Vector2.Zero, 0)).Count);
        Assert.Equal(24, ((List<Vector2>)Call("TelteLor.StardewUtility", "GetTilesByRange", Vector2.Zero, 2)).Count);
        Assert.Empty((List<Vector2>)Call("TelteLor.StardewUtility", "GetTilesByRange", Vector2.Zero, -1));
        // Mouse tile example: (1000 + 30) / 64 = 16.09 gives 16, and 70 / 64 gives 1, so the tile
        // is (16,1). The viewport is then set back to 0.
        Game1.viewport.X = 1000;
        Game1.mouse = new Point(30, 70);
        Assert.Equal(new Vector2(16, 1), Call("TelteLor.StardewUtility", "GetMouseTile"));
        Game1.viewport.X = 0;
    }

    [Fact]
    public void StardewUtility_GiftTastesKeepOnlyObjectsAndFriendsSkipExclusions()
    {
        var farmer = NewGame();
        Game1.objectData["66"] = new ObjectData { DisplayName = "Amethyst" };
        // Only "66" is returned from the love field: −5 and 999 have no entry in objectData. An
        // NPC with no taste entry gives an empty list.
        Game1.NPCGiftTastes["Abigail"] = "Hi/66 -5 999/Nice//Hm//Ugh//Ok/";
        var abigail = new NPC { Name = "Abigail" };
        Assert.Equal(new[] { "66" }, Call("TelteLor.StardewUtility", "GetItemIDListFromTaste", abigail, GiftTaste.Love));
        Assert.Empty((List<string>)Call("TelteLor.StardewUtility", "GetItemIDListFromTaste", new NPC { Name = "Sam" }, GiftTaste.Love));

        farmer.currentLocation.characters.AddRange(new[] { abigail, new NPC { Name = "Sam" }, new NPC { Name = "Alex" }, new Monster() });
        farmer.friendshipData["Abigail"] = new Friendship();
        farmer.friendshipData["Sam"] = new Friendship();
        // With no exclusions, the three NPCs are counted and the Monster is not.
        Assert.Equal(3, ((List<NPC>)Call("TelteLor.StardewUtility", "GetAllNPC", new object[] { new string[0] })).Count);
        // Alex has no friendship data and Sam is excluded, so only Abigail is returned.
        var friends = (List<NPC>)Internal("TelteLor.StardewUtility").GetMethod("GetAnyFriends").Invoke(null, new object[] { farmer, 5, new[] { "Sam" } });
        Assert.Equal(new[] { abigail }, friends);
    }

    [Fact]
    public void StardewUtility_WeatherInItsOrder()
    {
        var location = NewGame().currentLocation;
        var weather = Game1.netWorldState.Value.GetWeatherForLocation("Default");
        // When several flags are set, the order is shown here: rain wins over snow, lightning over
        // rain, and green rain over rain.
        weather.IsSnowing = weather.IsRaining = true;
        Assert.Equal(Weather.Rain, Call("TelteLor.StardewUtility", "GetTodayWeather", location));
        weather.IsRaining = false;
        Assert.Equal(Weather.Snow, Call("TelteLor.StardewUtility", "GetTodayWeather", location));
        weather.IsSnowing = false;
        Assert.Equal(Weather.Sunny, Call("TelteLor.StardewUtility", "GetTodayWeather", location));
        weather.IsRaining = weather.IsLightning = true;
        Assert.Equal(Weather.Lightning, Call("TelteLor.StardewUtility", "GetTodayWeather", location));
        weather.IsLightning = false;
        weather.IsGreenRain = true;
        Assert.Equal(Weather.GreenRain, Call("TelteLor.StardewUtility", "GetTodayWeather", location));
    }

    [Fact]
    public void ItemList_PlaceholdersForUnknownItemsAndSeasonalEasyItems()
    {
        NewGame();
        // With objectData empty, both getters return their "err:" placeholders. Once the six ids
        // are named "Geode", GetSmashable returns that name.
        Game1.objectData.Clear();
        Assert.Equal("err:GeSmashable", ItemList.GetSmashable());
        Assert.Equal("err:GetDirtyWord", ItemList.GetDirtyWord());
        foreach (var id in new[] { "535", "536", "537", "749", "275", "791" })
            Game1.objectData[id] = new ObjectData { DisplayName = "Geode" };
        Assert.Equal("Geode", ItemList.GetSmashable());
        // In fall easyItems contains "404" but not "16". The season is reset to spring afterwards.
        Game1.currentSeason = "fall";
        Assert.Contains("404", ItemList.easyItems);
        Assert.DoesNotContain("16", ItemList.easyItems);
        Game1.currentSeason = "spring";
    }
}
