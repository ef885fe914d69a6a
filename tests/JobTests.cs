/*
 * Runs the AutoAxe mod end to end through Host. Each test starts a fresh game with NewGame and
 * places twigs, trees, monsters or files. It then drives the mod by moving the farmer, clicking,
 * pressing hotkeys, ticking the clock or raising SMAPI events. Finally it checks the game state,
 * menus, messages, sounds, files or drawn pixels that result. The mod is loaded once for the whole
 * run, so the tests run one after another and share Game1's static state, which NewGame resets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using AutoAxe;
using HarmonyLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using StardewModdingAPI;
using StardewValley;
using StardewValley.Menus;
using StardewValley.Monsters;
using StardewValley.TerrainFeatures;
using TelteLor;
using Xunit;
using Object = StardewValley.Object;
using static Host;

/// <summary>One short test a job, each from the event, key, move or call that starts it.</summary>
public class JobTests
{
    [Fact]
    public void Load_ReadsConfigAndAppliesThePatches()
    {
        // Host wrote only range 3 into config.json before loading, so Range reads 3 at load while
        // Efficiency keeps the value the mod loaded without it.
        Assert.Equal(3, ValuesAtLoad["Range"]);
        Assert.Equal(1, ValuesAtLoad["Efficiency"]);
        // Harmony lists every method patched in the process, and a property setter appears under
        // its accessor name, hence set_CurrentToolIndex.
        var patched = Harmony.GetAllPatchedMethods().Select(m => $"{m.DeclaringType.Name}.{m.Name}").ToList();
        foreach (var method in new[] { "NPC.receiveGift", "NPC.checkAction", "Farmer.useTool", "Farmer.set_CurrentToolIndex", "Farmer.MovePositionImpl", "Farmer.takeDamage", "GameLocation.damageMonster", "ResourceClump.performUseAction" })
            Assert.Contains(method, patched);
    }

    [Fact]
    public void ChopWhileWalking_SwingsAtATwigNextToTheFarmer()
    {
        // NewGame leaves the farmer on tile (10, 10) with the copper axe in slot 1, so a twig at
        // (11, 10) is the tile straight to the right.
        var farmer = NewGame();
        farmer.currentLocation.Objects[new Vector2(11, 10)] = new Object("294", 1);
        // Called without Walk's ten ticks, so the asserts show that the swing starts inside the
        // move itself, facing right (direction 1), before any tick.
        farmer.MovePositionImpl(1, 4, 0, Game1.currentGameTime, Game1.viewport);
        Assert.True(farmer.UsingTool);
        Assert.Equal(1, farmer.FacingDirection);
        Tick();
        Assert.Empty(farmer.currentLocation.Objects);
        Assert.Equal(268, farmer.Stamina);
    }

    [Fact]
    public void StaminaReserve_NoSwingAtTheReserveAndTheMessageOnce()
    {
        var farmer = NewGame();
        farmer.currentLocation.Objects[new Vector2(11, 10)] = new Object("294", 1);
        // At 27 stamina no swing starts on either walk, and the tired message appears once
        // although the condition held on both moves.
        farmer.Stamina = 27;
        Walk(farmer);
        Walk(farmer);
        Assert.Single(farmer.currentLocation.Objects);
        Assert.Equal(new[] { "Too tired to chop." }, Game1.globalMessages);
    }

    [Fact]
    public void AutoSwitch_SelectsTheAxeWhenSomethingIsInReach()
    {
        var farmer = NewGame(null, ("Auto switch", true));
        // With the pickaxe back in hand and nothing choppable in reach, slot 0 stays selected;
        // only once the twig is beside the farmer does the mod switch to the axe in slot 1.
        farmer.CurrentToolIndex = 0;
        Walk(farmer);
        Assert.Equal(0, farmer.CurrentToolIndex);
        farmer.currentLocation.Objects[new Vector2(11, 10)] = new Object("294", 1);
        Walk(farmer);
        Assert.Equal(1, farmer.CurrentToolIndex);
    }

    [Fact]
    public void MarkByDragging_MarksTheRectangleAndChopsItWhileWalking()
    {
        var farmer = NewGame();
        var trees = farmer.currentLocation.terrainFeatures;
        trees[new Vector2(12, 9)] = new Tree(5);
        trees[new Vector2(12, 11)] = new Tree(5);
        trees[new Vector2(14, 10)] = new Tree(5);
        // Pressing on (12, 9), dragging to (13, 11) and releasing marks the two trees inside that
        // rectangle; (14, 10) lies outside it.
        Click(SButton.MouseRight, 12, 9, 13, 11);
        Assert.Equal("glug", Game1.sounds.Last());
        Assert.True(Marked(12, 9) && Marked(12, 11));
        Assert.False(Marked(14, 10));
        // From (11, 10) both marked trees are diagonal neighbours. A Tree starts at 10 health and
        // the copper axe (UpgradeLevel 1) deals 2 a hit, so each tree needs 5 hits, 10 in all.
        // Twelve zero-pixel walks of 10 ticks each leave room for that.
        farmer.Position = new Vector2(11, 10) * 64;
        for (int i = 0; i < 12; i++)
            Walk(farmer, 0);
        Assert.Equal(new[] { new Vector2(14, 10) }, trees.Keys);
    }

    [Fact]
    public void MarkNearest_MarksTheNearestAndItsNeighboursThenUnmarks()
    {
        var farmer = NewGame(null, ("Mark nearest hotkey", SButton.K));
        var trees = farmer.currentLocation.terrainFeatures;
        trees[new Vector2(13, 10)] = new Tree(5);
        trees[new Vector2(15, 10)] = new Tree(5);
        trees[new Vector2(16, 10)] = new Tree(5);
        Click(SButton.K, 0, 0);
        Assert.True(Marked(13, 10) && Marked(15, 10));
        Assert.False(Marked(16, 10));
        Assert.Equal("glug", Game1.sounds.Last());
        // A second press of the same hotkey removes the marks the first one set.
        Click(SButton.K, 0, 0);
        Assert.False(Marked(13, 10) || Marked(15, 10));
    }

    [Fact]
    public void Toggle_TurnsTheModOffAndOnWithAMessage()
    {
        var farmer = NewGame(null, ("Toggle hotkey", SButton.T));
        farmer.currentLocation.Objects[new Vector2(11, 10)] = new Object("294", 1);
        // Each press flips the mod and reports the new state; while it is off, walking past the
        // twig leaves it standing.
        Click(SButton.T, 0, 0);
        Assert.Equal("Auto Axe off", Game1.globalMessages.Last());
        Walk(farmer);
        Assert.Single(farmer.currentLocation.Objects);
        Click(SButton.T, 0, 0);
        Assert.Equal("Auto Axe on", Game1.globalMessages.Last());
    }

    [Fact]
    public void ConfigMenu_ListsSavesResetsAndTheModFollowsIt()
    {
        NewGame();
        Assert.Equal(new[] { "Auto Axe", "Targets", "Range and efficiency", "Controller" }, Menu.Options.Select(o => o.Section()).Distinct());
        Assert.Equal(20, Menu.Options.Count);
        // SMAPI returns a "no translation" text for a missing key, so this checks that every name
        // and tooltip has a real text.
        Assert.All(Menu.Options, o => Assert.DoesNotContain("no translation", o.Name() + o.Tooltip?.Invoke()));
        var range = Menu.Find("Range");
        range.SetValue(9);
        // Save writes config.json, and the file then holds 4 rather than the 9 that was set.
        Menu.Save();
        Assert.Equal(4, JsonConvertRange());
        Menu.Reset();
        Assert.Equal(2, range.GetValue());
        // NewGame resets the menu again before switching Twigs off; the twig left standing shows
        // that the mod follows the changed option.
        var farmer = NewGame(null, ("Twigs", false));
        farmer.currentLocation.Objects[new Vector2(11, 10)] = new Object("294", 1);
        Walk(farmer);
        Assert.Single(farmer.currentLocation.Objects);
    }

    /// <summary>
    /// Reads range straight from config.json, bypassing the menu.
    /// </summary>
    private static int JsonConvertRange() => Newtonsoft.Json.JsonConvert.DeserializeObject<ModConfig>(File.ReadAllText("Mods/AutoAxe/config.json")).range;

    [Fact]
    public void ClumpRightClick_BlockedForAStumpWithACopperAxe()
    {
        var farmer = NewGame();
        var stump = new ResourceClump(ResourceClump.stumpIndex, new Vector2(12, 10));
        // With the copper axe held, the patched performUseAction returns false and no stump
        // dialogue opens. With the pickaxe in slot 0, the original body runs and opens it.
        Assert.False(stump.performUseAction(stump.Tile));
        Assert.Null(Game1.activeClickableMenu);
        farmer.CurrentToolIndex = 0;
        Assert.True(stump.performUseAction(stump.Tile));
        Assert.NotNull(Game1.activeClickableMenu);
    }

    [Fact]
    public void PerSaveData_LoadedAndWrittenBackOnSave()
    {
        NewGame();
        // The save name joins the farmer's name and uniqueIDForThisGame, so each game ID has its
        // own file under Saves.
        var file = $"Mods/AutoAxe/Saves/{Game1.GetSaveGameName()}.json";
        Directory.CreateDirectory("Mods/AutoAxe/Saves");
        File.WriteAllText(file, "{ \"dataList\": [ { \"key\": \"wood\", \"point\": 3 } ] }");
        Events.GameLoop.RaiseSaveLoaded();
        // The file is deleted before Saved, so the file checked afterwards must have been
        // rewritten from what SaveLoaded read (wood 3).
        File.Delete(file);
        Events.GameLoop.RaiseSaved();
        Assert.Equal(3, Newtonsoft.Json.JsonConvert.DeserializeObject<ModSave>(File.ReadAllText(file)).GetValue("wood"));

        // A second game ID has no file, so its data starts empty and the first game's wood does
        // not carry over. The ID goes back to 1 so that later tests get the usual save name.
        Game1.uniqueIDForThisGame = 2;
        var other = $"Mods/AutoAxe/Saves/{Game1.GetSaveGameName()}.json";
        Events.GameLoop.RaiseSaveLoaded();
        Events.GameLoop.RaiseSaved();
        Game1.uniqueIDForThisGame = 1;
        Assert.Empty(Newtonsoft.Json.JsonConvert.DeserializeObject<ModSave>(File.ReadAllText(other)).dataList);
    }

    [Fact]
    public void Texts_OtherModsKeysTakePlaceAndFollowTheLanguage()
    {
        NewGame();
        Directory.CreateDirectory("Mods/Other/AutoAxe/i18n");
        File.WriteAllText("Mods/Other/AutoAxe/i18n/fr.json", "{ \"GMCM.Enable\": \"Activer\" }");
        // The game runs from another folder than the one that holds Mods.
        Directory.SetCurrentDirectory(Directory.CreateDirectory("Game").FullName);
        try
        {
            // In French the option takes the other mod's "Activer", and Trees, a key that file
            // does not give, still has a name the menu can find.
            Events.Content.RaiseLocaleChanged("fr");
            Assert.NotNull(Menu.Find("Activer"));
            Assert.NotNull(Menu.Find("Trees"));
            Events.Content.RaiseLocaleChanged("en");
            Assert.NotNull(Menu.Find("Enable"));
        }
        finally
        {
            // Restored before the delete because Mods/Other is relative to the test folder, and
            // later tests use that folder as their current one.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            Directory.Delete("Mods/Other", true);
        }
    }

    /// <summary>
    /// Comes from the C library, so this needs a Unix-like system; it sets SDL's video driver for
    /// the process before the Game exists.
    /// </summary>
    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    /// <summary>Draws a world frame as the game does, on a device with no display, and reads it back.</summary>
    private static Color Pixel(int x, int y)
    {
        // The device is built once per run: an offscreen Game, a GraphicsDeviceManager, and one
        // frame so that the GraphicsDevice is created, then a shared SpriteBatch.
        if (Game1.graphics == null)
        {
            setenv("SDL_VIDEODRIVER", "offscreen", 1);
            var game = new Game();
            Game1.graphics = new GraphicsDeviceManager(game);
            game.RunOneFrame();
            Game1.spriteBatch = new SpriteBatch(game.GraphicsDevice);
        }
        var device = Game1.graphics.GraphicsDevice;
        // Sized like the viewport, whose origin is (0, 0), so the tests can read tile pixel
        // positions such as x * 64 + 32 directly.
        using var target = new RenderTarget2D(device, 1280, 720);
        device.SetRenderTarget(target);
        device.Clear(Color.Black);
        Game1.spriteBatch.Begin(rasterizerState: new RasterizerState { DepthClipEnable = false });
        Events.Display.RaiseRenderedWorld();
        Game1.spriteBatch.End();
        device.SetRenderTarget(null);
        var pixel = new Color[1];
        target.GetData(0, new Rectangle(x, y, 1, 1), pixel, 0, 1);
        return pixel[0];
    }

    [Fact]
    public void Overlays_MarkersShrinkInAndTheOutlineFades()
    {
        var farmer = NewGame();
        farmer.currentLocation.terrainFeatures[new Vector2(12, 10)] = new Tree(5);
        // Marking tree (12, 10) by dragging to (13, 10); right after, the centre of tile 13 is mid
        // grey, and a point 40 pixels right of the tree's centre, 8 pixels into tile 13, is lit.
        Click(SButton.MouseRight, 12, 10, 13, 10);
        Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1f), Pixel(13 * 64 + 32, 10 * 64 + 32), new ColorClose());
        Assert.NotEqual(Color.Black, Pixel(12 * 64 + 32 + 40, 10 * 64 + 32));
        Tick();
        // One tick later the mod's frame time is one 60th of a second and its clock equals the
        // game's total seconds.
        Pixel(0, 0);
        Assert.Equal(1 / 60f, Time.daltaTimeRenderedWorld, 3);
        Assert.Equal((float)Game1.currentGameTime.TotalGameTime.TotalSeconds, Time.time);
        // Forty more ticks, two thirds of a second at 60 ticks a second: both earlier pixels are
        // black again, while the tree tile's centre now shows a colour.
        Tick(40);
        Pixel(0, 0);
        Assert.Equal(Color.Black, Pixel(13 * 64 + 32, 10 * 64 + 32));
        Assert.Equal(Color.Black, Pixel(12 * 64 + 32 + 40, 10 * 64 + 32));
        Assert.Equal(new Color(204, 77, 38), Pixel(12 * 64 + 32, 10 * 64 + 32), new ColorClose());
    }

    private class ColorClose : IEqualityComparer<Color>
    {
        /// <summary>
        /// Channels may differ by up to 2 and alpha is ignored; the constant hash does no harm
        /// because the asserts only call Equals.
        /// </summary>
        public bool Equals(Color a, Color b) => Math.Abs(a.R - b.R) < 3 && Math.Abs(a.G - b.G) < 3 && Math.Abs(a.B - b.B) < 3;
        public int GetHashCode(Color c) => 0;
    }

    [Fact]
    public void GameEvents_RaisedForModCode()
    {
        var farmer = NewGame();
        var location = farmer.currentLocation;
        var seen = new List<string>();
        var npc = new NPC { Name = "Abigail" };
        // These static handlers stay subscribed after this test; each records its event as text so
        // that the whole order is checked in one assert.
        EventPatcher.onAfterGiftGiven += e => seen.Add($"gift {e.Npc.Name} {e.Gift.ItemId} {e.Giver.Name}");
        EventPatcher.onPreNPCAction += e => seen.Add($"before {e.Npc.Name}");
        EventPatcher.onAfterNPCAction += e => seen.Add($"after {e.Npc.Name}");
        EventPatcher.onAfterToolIndexChange += e => seen.Add($"slot {e.index}");
        EventPatcher.onFarmerMove += e => seen.Add("move");
        EventPatcher.onUseTool += who => seen.Add($"tool {who.Name}");
        EventPatcher.onAfterFarmerTakeDamage += e => seen.Add($"hurt {e.damage}");
        var hitIDs = new List<int>();
        EventPatcher.onAfterMonsterDamage += e => { seen.Add($"hit {e.damage}"); hitIDs.Add(e.hitID); };
        EventPatcher.onAfterMonsterSlay += e => seen.Add($"slain {e.monster.Name}");
        npc.receiveGift(new Object("72", 1), farmer);
        npc.checkAction(farmer, location);
        // Only "slot 0" is recorded, so the change to -1 raises no event.
        farmer.CurrentToolIndex = 0;
        farmer.CurrentToolIndex = -1;
        farmer.MovePositionImpl(1, 0, 0, Game1.currentGameTime, Game1.viewport);
        Farmer.useTool(farmer);
        // Two hits of 5 leave just one "hurt 5" in the list.
        farmer.takeDamage(5, false, null);
        farmer.takeDamage(5, false, null);
        // Both monsters stand inside the area. The first call hits each for 5, killing the Bat (3
        // health) and leaving the Slime at 5. The second call finds only the Slime and hits it for
        // 2.
        location.characters.Add(new Monster { Name = "Slime", Health = 10, Position = new Vector2(12, 10) * 64 });
        location.characters.Add(new Monster { Name = "Bat", Health = 3, Position = new Vector2(12, 10) * 64 });
        location.damageMonster(new Rectangle(12 * 64, 10 * 64, 64, 64), 5, 5, false, 0, 0, 0, 1, false, farmer, false);
        location.damageMonster(new Rectangle(12 * 64, 10 * 64, 64, 64), 2, 2, false, 0, 0, 0, 1, false, farmer, false);
        Assert.Equal(new[] { "gift Abigail 72 Farmer", "before Abigail", "after Abigail", "slot 0", "move", "tool Farmer", "hurt 5", "hit 5", "hit 5", "slain Bat", "hit 2" }, seen);
        // Both hits from one damageMonster call share an ID, and the next call gets a new one.
        Assert.Equal(hitIDs[0], hitIDs[1]);
        Assert.NotEqual(hitIDs[1], hitIDs[2]);
    }

    [Fact]
    public void QueuedDialogues_PlayOnePerTickWhileNoMenuIsOpen()
    {
        NewGame();
        var npc = new NPC { Name = "Abigail" };
        string answer = null;
        var acted = false;
        DialogueEvent.AddGlobalMessage("Hello");
        DialogueEvent.AddQuestion(npc, "Chop?", new Dictionary<string, string> { ["yes"] = "Yes" }, (who, key) => answer = $"{who.Name} {key}");
        DialogueEvent.AddDialogue(npc, "Hi there.");
        DialogueEvent.AddObjectDialogue("A stump.");
        DialogueEvent.AddBubble(npc, "Hi");
        DialogueEvent.AddAction(() => acted = true);
        // One queued item plays per tick while no menu is open: the message on tick 1, the
        // question box on tick 2, and nothing on tick 3 because the box is still open.
        Tick();
        Assert.Equal("Hello", Game1.globalMessages.Last());
        Tick();
        var question = Assert.IsType<DialogueBox>(Game1.activeClickableMenu);
        Tick();
        Assert.Same(question, Game1.activeClickableMenu);
        question.Answer("yes");
        Assert.Equal("Abigail yes", answer);
        Tick();
        Assert.Same(npc, ((DialogueBox)Game1.activeClickableMenu).speaker);
        // Menus are closed by hand so the queue can go on; Tick(2) then gives the bubble and the
        // action one tick each.
        Game1.activeClickableMenu = null;
        Tick();
        Assert.Equal("A stump.", ((DialogueBox)Game1.activeClickableMenu).text);
        Game1.activeClickableMenu = null;
        Tick(2);
        Assert.Equal("Hi", npc.textAboveHead);
        Assert.True(acted);
    }

    [Fact]
    public void HelperLibrary_DropsItemsFindsToolsAndSavesJson()
    {
        var farmer = NewGame();
        // Gives ID 388 object data, whose Name is Wood, before an item is made from that ID.
        Game1.objectData["388"] = new StardewValley.GameData.ObjectData { Name = "Wood", DisplayName = "Wood" };
        var dropped = (Object)Call("TelteLor.StardewUtility", "DropItem", "388", 5, 0);
        Assert.Same(dropped, farmer.currentLocation.debris.Single().item);
        // The method writes its second argument back into args, which shows the axe's slot as 1.
        var args = new object[] { farmer, 0 };
        Assert.Same(farmer.Items[1], Internal("TelteLor.StardewUtility").GetMethod("GetFirstToolFormToolBar").MakeGenericMethod(typeof(StardewValley.Tools.Axe)).Invoke(null, args));
        Assert.Equal(1, args[1]);
        Assert.Equal(new Vector2(10, 10), Call("TelteLor.StardewUtility", "GetFarmerTile", farmer));
        // Writes a.txt under Data; LoadJsonFiles then reads back the one file it finds there.
        FileUtility.SaveToJson(new ModSave(), "Data", "a.txt");
        Assert.Single(FileUtility.LoadJsonFiles<ModSave>("Data"));
        Assert.Equal(3, Mathf.Clamp(5, 1, 3));
    }
}
