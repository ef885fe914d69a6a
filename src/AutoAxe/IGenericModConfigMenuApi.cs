using System;
using StardewModdingAPI;

namespace AutoAxe
{
    /// <summary>
    /// This mod's copy of the config menu's API, with the members that GMCMHandle calls; the loader
    /// maps it onto the menu's own API object.
    /// </summary>
    public interface IGenericModConfigMenuApi
    {
        void Register(IManifest mod, Action reset, Action save);

        void AddSectionTitle(IManifest mod, Func<string> text);

        void AddBoolOption(IManifest mod, Func<bool> getValue, Action<bool> setValue, Func<string> name, Func<string> tooltip = null);

        void AddKeybind(IManifest mod, Func<SButton> getValue, Action<SButton> setValue, Func<string> name, Func<string> tooltip = null);

        void AddNumberOption(IManifest mod, Func<int> getValue, Action<int> setValue, Func<string> name, Func<string> tooltip = null, int? min = null, int? max = null);
    }
}
