using TelteLor;
using StardewModdingAPI;
using StardewModdingAPI.Events;
using StardewModdingAPI.Utilities;
using StardewValley;

#nullable disable
/// <summary>
/// Entry point that wires shared helpers, config, Harmony patches and event handlers, and keeps
/// per-save data in a JSON file beside the mod.
/// </summary>
internal sealed class ThisMod : Mod
{

    /*********
    ** Public methods
    *********/
    #region api
    // gmcm
    public const string GMCMUniqueId = "spacechase0.GenericModConfigMenu";
    #endregion

    public ModConfig config;
    /// <summary>The mod entry point, called after the mod is first loaded.</summary>
    /// <param name="helper">Provides simplified APIs for writing mods.</param>
    public override void Entry(IModHelper helper)
    {
        // Set first so static code reached through the handlers below can find this instance.
        instance = this;
        FileUtility.Setup(helper);
        Time.Setup();
        // Routes the shared Debug logger into this mod's monitor; until this runs, Debug calls are
        // silently dropped.
        Debug.onLogInvoke = delegate (string s, LogLevel l)
        {
            Monitor.Log(s, l);
        };
        patcher = new EventPatcher(ModManifest.UniqueID);
        Trs.Setup(() => helper.Translation);
        config = this.Helper.ReadConfig<ModConfig>();
        helper.Events.Input.ButtonPressed += this.OnButtonPressed;
        helper.Events.GameLoop.Saved += this.OnSaved;
        helper.Events.GameLoop.SaveLoaded += this.OnSaveLoaded;
        helper.Events.Content.LocaleChanged += Trs.OnLocalChange;
        helper.Events.Display.RenderedWorld += SpriteRenderer.OnRenderedWorld;
        helper.Events.Display.RenderedWorld += Time.RenderedWorldUpdate;
        helper.Events.GameLoop.UpdateTicked += Time.TickedUpdate;
        // The save and the config are passed as factories so Processing always gets the current
        // objects, even after a later load or a menu reset replaces them.
        processing = new Processing(() => GetSave(), () => config);
        processing.SetupEvent(helper.Events);
        // The menu API is requested at launch, because other mods' APIs are not ready during
        // Entry.
        helper.Events.GameLoop.GameLaunched += delegate (object sender, GameLaunchedEventArgs e)
        {
            if (Helper.ModRegistry.IsLoaded(GMCMUniqueId))
            {
                var modInfo = Helper.ModRegistry.Get(GMCMUniqueId);
                var api = Helper.ModRegistry.GetApi<IGenericModConfigMenuApi>(GMCMUniqueId);
                GMCMHandle.Handle(api, this);
            }
        };
    }

    /*********
    ** Private methods
    *********/
    /// <summary>Raised after the player presses a button on the keyboard, controller, or mouse.</summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="e">The event data.</param>
    private void OnButtonPressed(object sender, ButtonPressedEventArgs e)
    {
        if (!Context.IsWorldReady)
            return;
        // Ctrl+F3 is detected here, but the branch does nothing yet.
        if (debugInfoKey.JustPressed())
        {
        }
    }

    private void OnSaved(object sender, SavedEventArgs e)
    {
        // Written on each in-game save, so the file follows the game's own save points.
        Helper.Data.WriteJsonFile(SaveFileName(), this.saveData);
    }

    private void OnSaveLoaded(object sender, SaveLoadedEventArgs e)
    {
        // Returns null when this save has no file yet; a fresh ModSave is created in that case.
        var result = Helper.Data.ReadJsonFile<ModSave>(SaveFileName());
        if (result != null)
            saveData = result;
        else
            saveData = new ModSave();
    }

    /// <summary>
    /// Creates the save data lazily, so callers never get null.
    /// </summary>
    private ModSave GetSave()
    {
        if (saveData == null)
            saveData = new ModSave();
        return saveData;
    }

    private string SaveFileName()
    {
        // Uses the save's name, so each save slot gets its own file under Saves.
        return $"Saves/{Game1.GetSaveGameName(true)}.json";
    }


    /*********
    ** Fields
    *********/
    public static ThisMod instance;
    private KeybindList debugInfoKey { get; set; } = KeybindList.Parse("LeftControl + F3");
    private ModSave saveData;
    private EventPatcher patcher;
    private Processing processing;
}
