// Stand-in for the config-menu mod (Generic Mod Config Menu): keeps each mod's options in order
// under their section titles, and lets the host read them, set them as a player would, reset
// and save.
using System;
using System.Collections.Generic;
using StardewModdingAPI;

namespace GenericModConfigMenu
{
    public class ConfigMenu
    {
        public const string UniqueID = "spacechase0.GenericModConfigMenu";
        public static readonly Dictionary<string, ModMenu> Menus = new();

        /// <summary>Installs the config menu with the loader, so that other mods can ask for its API.</summary>
        public static void Install() => ModLoader.AddMod(new Manifest { Name = "Generic Mod Config Menu", UniqueID = UniqueID }, new ConfigMenu());

        public void Register(IManifest mod, Action reset, Action save) => Menus[mod.UniqueID] = new ModMenu { reset = reset, save = save };

        public void AddSectionTitle(IManifest mod, Func<string> text) => Menus[mod.UniqueID].section = text;

        public void AddBoolOption(IManifest mod, Func<bool> getValue, Action<bool> setValue, Func<string> name, Func<string> tooltip)
            => Add(mod, name, tooltip, () => getValue(), v => setValue((bool)v), null, null);

        public void AddKeybind(IManifest mod, Func<SButton> getValue, Action<SButton> setValue, Func<string> name, Func<string> tooltip)
            => Add(mod, name, tooltip, () => getValue(), v => setValue((SButton)v), null, null);

        public void AddNumberOption(IManifest mod, Func<int> getValue, Action<int> setValue, Func<string> name, Func<string> tooltip, int? min, int? max)
            => Add(mod, name, tooltip, () => getValue(), v => setValue((int)v), min, max);

        private static void Add(IManifest mod, Func<string> name, Func<string> tooltip, Func<object> get, Action<object> set, int? min, int? max)
        {
            var menu = Menus[mod.UniqueID];
            menu.Options.Add(new Option { Section = menu.section, Name = name, Tooltip = tooltip, GetValue = get, set = set, Min = min, Max = max });
        }
    }

    public class ModMenu
    {
        internal Action reset, save;
        internal Func<string> section;
        public readonly List<Option> Options = new();

        public void Reset() => reset();
        public void Save() => save();
        public Option Find(string name) => Options.Find(o => o.Name() == name);
    }

    public class Option
    {
        internal Action<object> set;
        public Func<string> Section, Name, Tooltip;
        public Func<object> GetValue;
        public int? Min, Max;

        /// <summary>As a player sets it: a number stays within the option's min and max, as the slider keeps it.</summary>
        public void SetValue(object value)
        {
            if (value is int number)
                value = Math.Clamp(number, Min ?? number, Max ?? number);
            set(value);
        }
    }
}
