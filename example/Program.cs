// The start: does the host's part. It lays out the game folder with the mod's build output,
// installs the config-menu stand-in, loads the mod through the loader's stand-in, runs a real
// MonoGame window and plays a short session, printing what happens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GenericModConfigMenu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using StardewModdingAPI;
using StardewModdingAPI.Events;
using StardewValley;
using StardewValley.TerrainFeatures;
using StardewValley.Tools;

internal class Program : Game
{
    private readonly List<(int frames, Action step)> _script = new();
    private IModEvents _events;
    private HashSet<string> _things;
    private int _frame, _sounds, _messages;
    private string _saveFile;
    // Depth is clamped, not clipped, as the mod draws its markers at layer depth -1.
    private readonly RasterizerState _rasterizer = new() { CullMode = CullMode.None, DepthClipEnable = false };

    private static void Main()
    {
        using var game = new Program();
        game.Run();
    }

    private Program()
    {
        Game1.graphics = new GraphicsDeviceManager(this) { PreferredBackBufferWidth = 1280, PreferredBackBufferHeight = 720 };
    }

    protected override void LoadContent()
    {
        Game1.spriteBatch = new SpriteBatch(GraphicsDevice);
        // The game folder is this program's folder; the loader reads Mods/<folder> from it.
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        var build = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../src/bin/AutoAxe"));
        foreach (var file in Directory.GetFiles(build, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine("Mods/AutoAxe", Path.GetRelativePath(build, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target, true);
        }
        ConfigMenu.Install();
        var mod = ModLoader.Load("Mods/AutoAxe");
        _events = mod.Helper.Events;
        _events.GameLoop.RaiseGameLaunched();
        Console.WriteLine($"Loaded {mod.ModManifest.Name} {mod.ModManifest.Version}; config menu lists {ConfigMenu.Menus[mod.ModManifest.UniqueID].Options.Count} options.");

        // A small save: twigs, trees at several growth stages, a stump and a hollow log.
        var forest = new GameLocation("Forest", 20, 11);
        foreach (var tile in new[] { new Vector2(4, 4), new Vector2(6, 6), new Vector2(8, 4) })
            forest.Objects[tile] = new StardewValley.Object("294", 1);
        forest.terrainFeatures[new Vector2(11, 4)] = new Tree(5);
        forest.terrainFeatures[new Vector2(12, 6)] = new Tree(5);
        forest.terrainFeatures[new Vector2(13, 4)] = new Tree(2);
        forest.terrainFeatures[new Vector2(14, 6)] = new Tree(0);
        forest.resourceClumps.Add(new ResourceClump(ResourceClump.stumpIndex, new Vector2(16, 3)));
        forest.resourceClumps.Add(new ResourceClump(ResourceClump.hollowLogIndex, new Vector2(16, 7)));
        Game1.locations.Add(Game1.currentLocation = forest);
        var farmer = Game1.player;
        farmer.currentLocation = forest;
        farmer.Position = new Vector2(2, 5) * 64;
        farmer.Items.AddRange(new Item[] { new Pickaxe(), new Axe { UpgradeLevel = 1 } });
        _events.GameLoop.RaiseSaveLoaded();
        _things = Things();

        Step(1, "selects the copper axe", () => farmer.CurrentToolIndex = 1);
        Step(300, "walks right past the twigs and trees", () => farmer.MovePositionImpl(1, 4, 0, Game1.currentGameTime, Game1.viewport));
        Step(180, "walks back", () => farmer.MovePositionImpl(3, -4, 0, Game1.currentGameTime, Game1.viewport));
        Step(1, "presses the right button on tile (10, 3)", () => Press(10, 3));
        Step(8, "drags to tile (17, 6)", () => { Game1.mouse = new Point(17 * 64 + 32, 6 * 64 + 32); _events.Input.RaiseCursorMoved(); });
        Step(1, "releases the right button", () => _events.Input.RaiseButtonReleased(SButton.MouseRight));
        Step(60, "waits", () => { });
        Step(300, "walks right past the marks", () => farmer.MovePositionImpl(1, 4, 0, Game1.currentGameTime, Game1.viewport));
        Step(1, "saves", () => { _events.GameLoop.RaiseSaved(); _saveFile = $"Mods/AutoAxe/Saves/{Game1.GetSaveGameName()}.json"; });
    }

    private void Step(int frames, string what, Action step)
    {
        _script.Add((frames, () => { if (_frame == 0) Console.WriteLine($"The farmer {what}."); step(); }));
    }

    private void Press(int x, int y)
    {
        Game1.mouse = new Point(x * 64 + 32, y * 64 + 32);
        _events.Input.RaiseButtonPressed(SButton.MouseRight);
    }

    /// <summary>What stands to be chopped, by kind and tile.</summary>
    private static HashSet<string> Things()
    {
        var location = Game1.currentLocation;
        return location.Objects.Select(o => $"twig {o.Key}")
            .Concat(location.terrainFeatures.Select(t => $"tree (stage {((Tree)t.Value).growthStage.Value}) {t.Key}"))
            .Concat(location.resourceClumps.Select(c => $"{(c.parentSheetIndex.Value == ResourceClump.stumpIndex ? "stump" : "hollow log")} {c.Tile}"))
            .ToHashSet();
    }

    protected override void Update(GameTime gameTime)
    {
        Game1.Tick();
        if (_script.Count == 0)
        {
            Console.WriteLine($"Save file {_saveFile}: {(File.Exists(_saveFile) ? "written" : "missing")}.");
            Exit();
            return;
        }
        _script[0].step();
        _events.GameLoop.RaiseUpdateTicked();
        var things = Things();
        foreach (var gone in _things.Except(things))
            Console.WriteLine($"  chopped: {gone}; stamina {Game1.player.Stamina}");
        _things = things;
        foreach (var message in Game1.globalMessages.Skip(_messages))
            Console.WriteLine($"  message: {message}");
        foreach (var sound in Game1.sounds.Skip(_sounds))
            Console.WriteLine($"  sound: {sound}");
        _messages = Game1.globalMessages.Count;
        _sounds = Game1.sounds.Count;
        if (++_frame == _script[0].frames)
        {
            _script.RemoveAt(0);
            _frame = 0;
        }
    }

    protected override void Draw(GameTime gameTime)
    {
        GraphicsDevice.Clear(Color.Black);
        Game1.spriteBatch.Begin(rasterizerState: _rasterizer);
        _events.Display.RaiseRenderedWorld();
        Game1.spriteBatch.End();
    }
}
