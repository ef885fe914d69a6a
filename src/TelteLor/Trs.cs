using System;
using System.Collections.Generic;
using StardewModdingAPI;
using StardewModdingAPI.Events;

namespace TelteLor
{
    /// <summary>
    /// Texts of the current language. Keys that other mods supply for this mod take the place of
    /// the mod's own translations, and are gathered again when the language changes.
    /// </summary>
    public static class Trs
    {
        private static Func<ITranslationHelper> _translation;
        private static Dictionary<string, string> _otherModTexts = new Dictionary<string, string>();

        public static void Setup(Func<ITranslationHelper> translation)
        {
            _translation = translation;
            _otherModTexts = FileUtility.LoadOtherModI18n(translation().Locale);
        }

        public static string Get(string key)
        {
            if (_otherModTexts.TryGetValue(key, out var text))
            {
                return text;
            }
            return _translation().Get(key).ToString();
        }

        public static void OnLocalChange(object sender, LocaleChangedEventArgs e)
        {
            _otherModTexts = FileUtility.LoadOtherModI18n(e.NewLocale);
        }
    }
}
