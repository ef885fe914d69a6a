using StardewModdingAPI.Events;
using StardewValley;

namespace TelteLor
{
    /// <summary>
    /// Seconds on the game's clock, for cool-downs and effects; never read from the wall clock.
    /// </summary>
    public static class Time
    {
        /// <summary>Game time at the last tick.</summary>
        public static float time { get; private set; }
        /// <summary>Game time between the last two rendered-world frames.</summary>
        public static float daltaTimeRenderedWorld { get; private set; }

        private static float _lastRenderedWorld;

        public static void Setup()
        {
            time = _lastRenderedWorld = Now();
        }

        public static void TickedUpdate(object sender, UpdateTickedEventArgs e)
        {
            time = Now();
        }

        public static void RenderedWorldUpdate(object sender, RenderedWorldEventArgs e)
        {
            var now = Now();
            daltaTimeRenderedWorld = now - _lastRenderedWorld;
            _lastRenderedWorld = now;
        }

        private static float Now() => (float)Game1.currentGameTime.TotalGameTime.TotalSeconds;
    }
}
