using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using GenericModConfigMenu;
using Microsoft.Xna.Framework;
using StardewModdingAPI;
using StardewModdingAPI.Events;
using StardewValley;
using StardewValley.Tools;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The host's part for the tests: one game folder, the config menu installed and the mod loaded
/// once from Mods/AutoAxe through the loader (the patches are process-wide).
/// </summary>
public static class Host
{
    public static readonly Mod Mod;
    public static readonly ModMenu Menu;
    public static readonly Dictionary<string, object> ValuesAtLoad;
    public static IModEvents Events => ModLoader.Events;

    /// <summary>Loads the mod before any test runs, so that the tests' references to it find it.</summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Load() => System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Host).TypeHandle);

    static Host()
    {
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        if (Directory.Exists("Mods"))
            Directory.Delete("Mods", true);
        var build = Path.GetFullPath("../../../../src/bin/AutoAxe");
        foreach (var file in Directory.GetFiles(build, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine("Mods/AutoAxe", Path.GetRelativePath(build, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
        File.WriteAllText("Mods/AutoAxe/config.json", "{ \"range\": 3 }");
        ConfigMenu.Install();
        Mod = ModLoader.Load("Mods/AutoAxe");
        Events.GameLoop.RaiseGameLaunched();
        Menu = ConfigMenu.Menus[Mod.ModManifest.UniqueID];
        ValuesAtLoad = Menu.Options.ToDictionary(o => o.Name(), o => o.GetValue());
        Events.GameLoop.RaiseSaveLoaded();
    }

    /// <summary>A new game on the menu's defaults: an empty location, the farmer at (10, 10) holding a copper axe.</summary>
    public static Farmer NewGame(GameLocation location = null, params (string option, object value)[] options)
    {
        Menu.Reset();
        foreach (var (option, value) in options)
            Menu.Find(option).SetValue(value);
        location ??= new GameLocation("Forest", 30, 30);
        Game1.locations.Clear();
        Game1.locations.Add(Game1.currentLocation = location);
        Game1.activeClickableMenu = null;
        Game1.globalMessages.Clear();
        Game1.sounds.Clear();
        var farmer = Game1.player = new Farmer { currentLocation = location, Position = new Vector2(10, 10) * 64 };
        farmer.Items.AddRange(new Item[] { new Pickaxe(), new Axe { UpgradeLevel = 1 } });
        farmer.CurrentToolIndex = 1;
        Tick(70);
        Walk(farmer, 0);
        return farmer;
    }

    public static void Tick(int ticks = 1)
    {
        for (int i = 0; i < ticks; i++)
        {
            Game1.Tick();
            Events.GameLoop.RaiseUpdateTicked();
        }
    }

    /// <summary>One move of the farmer to the right, then ticks enough for a swing and its queued hits to land.</summary>
    public static void Walk(Farmer farmer, float pixels = 4)
    {
        farmer.MovePositionImpl(1, pixels, 0, Game1.currentGameTime, Game1.viewport);
        Tick(10);
    }

    public static void Click(SButton button, int x, int y, int toX = -1, int toY = -1)
    {
        Game1.mouse = new Point(x * 64 + 32, y * 64 + 32);
        Events.Input.RaiseButtonPressed(button);
        if (toX >= 0)
        {
            Game1.mouse = new Point(toX * 64 + 32, toY * 64 + 32);
            Events.Input.RaiseCursorMoved();
        }
        Events.Input.RaiseButtonReleased(button);
        Tick();
    }

    /// <summary>Whether the mod has a marker on the tile.</summary>
    public static bool Marked(int x, int y)
    {
        var aims = (System.Collections.IDictionary)Internal("TelteLor.SpriteRenderer").GetField("aims", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        return aims.Contains("Axe") && ((System.Collections.IDictionary)aims["Axe"]).Contains($"{x},{y}");
    }

    public static Type Internal(string name) => Mod.GetType().Assembly.GetType(name);

    /// <summary>Calls a static method of one of the mod's internal classes.</summary>
    public static object Call(string type, string method, params object[] args)
    {
        try
        {
            return Internal(type).GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, args.Select(a => a.GetType()).ToArray(), null).Invoke(null, args);
        }
        catch (TargetInvocationException e)
        {
            throw e.InnerException;
        }
    }
}
