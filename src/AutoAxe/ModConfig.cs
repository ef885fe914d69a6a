/*
 * Holds the player's settings, with their defaults in the field initializers; a new instance is
 * what the menu's reset produces, and SMAPI writes these public fields to the config file on save.
 * Six switches start on, including enable, usingMark, effectOnTwig and staminaNotification, and
 * the rest start off.
 */
using StardewModdingAPI;

namespace AutoAxe
{
    public sealed class ModConfig
    {

        public bool enable = true;
        public bool autoSwitch = false;
        public bool useCustomRange = false;
        public int range = 2;

        public bool usingMark = true;
        public bool switchToolKeepMark = false;

        public bool effectOnTwig = true;

        public bool effectOnTree = false;
        public bool effectOnTreeSeed = false;
        public bool effectOnTreeOnlyMature = true;
        public bool effectOnTreeIgnoreFarm = true;


        public bool effectOnStump = false;
        public bool effectOnLog = false;

        public bool useCustomEfficiency = false;
        public int efficiency = 1;


        public int retainStamina = 10;
        public bool staminaNotification = true;

        public SButton toggleHotkey = SButton.None;
        public SButton markNearestTileKey = SButton.None;

        public int MarkNearestTileRange = 3;

    }
}
