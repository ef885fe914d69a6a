/*
 * Registers the mod's settings with Generic Mod Config Menu so they can be edited in game.
 * Register supplies the reset and save callbacks, then each Add call appends one menu row in call
 * order, grouped under the section titles added between them. Every getter and setter lambda reads
 * mod.config at the moment it runs rather than a copy taken here, so after a reset swaps in a new
 * ModConfig the menu works on the new object. Label and tooltip text is also produced by lambdas
 * calling Trs.Get, so it is looked up each time the menu asks for it.
 */
using System;
using TelteLor;


namespace AutoAxe
{
    internal static class GMCMHandle
    {
        /// <summary>
        /// Expects api to be a live Generic Mod Config Menu instance and mod to already hold a
        /// loaded config; it only builds the menu and leaves mod.config untouched until the player
        /// edits a value.
        /// </summary>
        public static void Handle(IGenericModConfigMenuApi api, ThisMod mod)
        {
            // Register is called before any option so the rows below attach to this mod's
            // manifest. Reset builds a new ModConfig, so defaults come from its field
            // initializers, and save writes whatever object mod.config holds at that moment
            // through SMAPI's WriteConfig.
            api.Register(
                mod: mod.ModManifest,
                reset: () => mod.config = new(),
                save: () => mod.Helper.WriteConfig(mod.config)
            );

            // Section titles only group rows visually; moving one changes the layout, not which
            // field an option edits.
            api.AddSectionTitle(mod.ModManifest, () => Trs.Get("GMCM.SectionTitle.AutoAxe"));

            api.AddBoolOption(
                mod.ModManifest,
                getValue: () => mod.config.enable,
                setValue: value => mod.config.enable = value,
                name: () => Trs.Get("GMCM.Enable"),
                tooltip: () => Trs.Get("GMCM.Enable.Desc")
            );

            // Keybinds use SButton fields; the default SButton.None leaves the toggle unbound
            // until the player picks a key.
            api.AddKeybind(
                mod.ModManifest,
                getValue: () => mod.config.toggleHotkey,
                setValue: value => mod.config.toggleHotkey = value,
                name: () => Trs.Get("GMCM.ToggleHotkey"),
                tooltip: () => Trs.Get("GMCM.ToggleHotkey.Desc")
            );

            api.AddSectionTitle(mod.ModManifest, () => Trs.Get("GMCM.SectionTitle.Detect"));

            // Each bool option is a getter and setter pair on one field; if the two named
            // different fields the menu would show one value and save another, so keep both in
            // step when editing.
            api.AddBoolOption(
                mod.ModManifest,
                getValue: () => mod.config.autoSwitch,
                setValue: value => mod.config.autoSwitch = value,
                name: () => Trs.Get("GMCM.AutoSwitch"),
                tooltip: () => Trs.Get("GMCM.AutoSwitch.Desc")
            );

            api.AddBoolOption(
                mod.ModManifest,
                getValue: () => mod.config.usingMark,
                setValue: value => mod.config.usingMark = value,
                name: () => Trs.Get("GMCM.UsingMark"),
                tooltip: () => Trs.Get("GMCM.UsingMark.Desc")
            );

            api.AddBoolOption(
                mod.ModManifest,
                getValue: () => mod.config.switchToolKeepMark,
                setValue: value => mod.config.switchToolKeepMark = value,
                name: () => Trs.Get("GMCM.KeepMark"),
                tooltip: () => Trs.Get("GMCM.KeepMark.Desc")
            );

            api.AddBoolOption(
                mod.ModManifest,
                getValue: () => mod.config.effectOnTwig,
                setValue: value => mod.config.effectOnTwig = value,
                name: () => Trs.Get("GMCM.EffectOnTwig"),
                tooltip: () => Trs.Get("GMCM.effectOnTwig.Desc")
            );

            api.AddBoolOption(
                mod.ModManifest,
                getValue: () => mod.config.effectOnTree,
                setValue: value => mod.config.effectOnTree = value,
                name: () => Trs.Get("GMCM.EffectOnTree"),
                tooltip: () => Trs.Get("GMCM.EffectOnTree.Desc")
            );

            api.AddBoolOption(
                mod.ModManifest,
                getValue: () => mod.config.effectOnTreeSeed,
                setValue: value => mod.config.effectOnTreeSeed = value,
                name: () => Trs.Get("GMCM.EffectOnTreeSeed"),
                tooltip: () => Trs.Get("GMCM.EffectOnTreeSeed.Desc")
            );

            api.AddBoolOption(
                mod.ModManifest,
                getValue: () => mod.config.effectOnTreeOnlyMature,
                setValue: value => mod.config.effectOnTreeOnlyMature = value,
                name: () => Trs.Get("GMCM.EffectOnTree.OnlyMature"),
                tooltip: () => Trs.Get("GMCM.EffectOnTree.OnlyMature.Desc")
            );

            api.AddBoolOption(
                mod.ModManifest,
                getValue: () => mod.config.effectOnTreeIgnoreFarm,
                setValue: value => mod.config.effectOnTreeIgnoreFarm = value,
                name: () => Trs.Get("GMCM.EffectOnTree.IgnoreFarm"),
                tooltip: () => Trs.Get("GMCM.EffectOnTree.IgnoreFarm.Desc")
            );

            api.AddBoolOption(
                mod.ModManifest,
                getValue: () => mod.config.effectOnStump,
                setValue: value => mod.config.effectOnStump = value,
                name: () => Trs.Get("GMCM.EffectOnStump"),
                tooltip: () => Trs.Get("GMCM.EffectOnStump.Desc")
            );

            api.AddBoolOption(
                mod.ModManifest,
                getValue: () => mod.config.effectOnLog,
                setValue: value => mod.config.effectOnLog = value,
                name: () => Trs.Get("GMCM.EffectOnLog"),
                tooltip: () => Trs.Get("GMCM.EffectOnLog.Desc")
            );

            // The menu limits retainStamina to 0 through 99, starting from the default of 10; the
            // limit applies only to edits made here, not to values typed into the config file by
            // hand.
            api.AddNumberOption(
                mod.ModManifest,
                getValue: () => mod.config.retainStamina,
                setValue: value => mod.config.retainStamina = value,
                name: () => Trs.Get("GMCM.RetainStamina"),
                tooltip: () => Trs.Get("GMCM.RetainStamina.Desc"),
                min: 0,
                max: 99
            );

            api.AddBoolOption(
                mod.ModManifest,
                getValue: () => mod.config.staminaNotification,
                setValue: value => mod.config.staminaNotification = value,
                name: () => Trs.Get("GMCM.StaminaNotification"),
                tooltip: () => Trs.Get("GMCM.StaminaNotification.Desc")
            );

            api.AddSectionTitle(mod.ModManifest, () => Trs.Get("GMCM.SectionTitle.Modification"));

            api.AddBoolOption(
                mod.ModManifest,
                getValue: () => mod.config.useCustomRange,
                setValue: value => mod.config.useCustomRange = value,
                name: () => Trs.Get("GMCM.CustomRange"),
                tooltip: () => Trs.Get("GMCM.CustomRange.Desc")
            );

            // Range is offered as 1 through 4 with default 2 and sits right after the
            // useCustomRange switch it is paired with by name.
            api.AddNumberOption(
                mod.ModManifest,
                getValue: () => mod.config.range,
                setValue: value => mod.config.range = value,
                name: () => Trs.Get("GMCM.Range"),
                tooltip: () => Trs.Get("GMCM.Range.Desc"),
                min: 1,
                max: 4
            );

            api.AddBoolOption(
                mod.ModManifest,
                getValue: () => mod.config.useCustomEfficiency,
                setValue: value => mod.config.useCustomEfficiency = value,
                name: () => Trs.Get("GMCM.CustomEfficiency"),
                tooltip: () => Trs.Get("GMCM.CustomEfficiency.Desc")
            );

            // Efficiency is limited to 1 through 10 here, starting at 1, and follows the
            // useCustomEfficiency switch in the same way.
            api.AddNumberOption(
                mod.ModManifest,
                getValue: () => mod.config.efficiency,
                setValue: value => mod.config.efficiency = value,
                name: () => Trs.Get("GMCM.Efficiency"),
                tooltip: () => Trs.Get("GMCM.Efficiency.Desc"),
                min: 1,
                max: 10
            );

            api.AddSectionTitle(mod.ModManifest, () => Trs.Get("GMCM.SectionTitle.ControllerCompatibility"));

            // Bound to markNearestTileKey, which also defaults to SButton.None.
            api.AddKeybind(
                mod.ModManifest,
                getValue: () => mod.config.markNearestTileKey,
                setValue: value => mod.config.markNearestTileKey = value,
                name: () => Trs.Get("GMCM.MarkHotkey"),
                tooltip: () => Trs.Get("GMCM.MarkHotkey.Desc")
            );

            // Unlike the other rows this one passes no tooltip; the range is limited to 1 through
            // 10 and the field starts at 3.
            api.AddNumberOption(
                mod.ModManifest,
                getValue: () => mod.config.MarkNearestTileRange,
                setValue: value => mod.config.MarkNearestTileRange = value,
                name: () => Trs.Get("GMCM.MarkHotkey.Range"),
                min: 1,
                max: 10
            );
        }
    }

}
