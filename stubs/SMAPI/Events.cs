// Stand-in for the mod loader's (SMAPI's) events, buttons and keybinds: the host raises each
// event, and the buttons that it presses are what KeybindList reads.
using System;
using System.Collections.Generic;
using System.Linq;

namespace StardewModdingAPI
{
    public enum SButton
    {
        None, MouseLeft, MouseRight, MouseMiddle, LeftControl, RightControl, LeftShift, LeftAlt, Space, Enter, Escape, Tab,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }
}

namespace StardewModdingAPI.Utilities
{
    public class KeybindList
    {
        private readonly SButton[][] _keybinds;

        private KeybindList(SButton[][] keybinds) { _keybinds = keybinds; }

        /// <summary>Keybinds split by ',', the buttons of one by '+', e.g. "LeftControl + F3".</summary>
        public static KeybindList Parse(string input) => new(input.Split(',')
            .Select(keybind => keybind.Split('+').Select(b => Enum.Parse<SButton>(b.Trim())).ToArray()).ToArray());

        /// <summary>Whether a keybind's buttons are all down and one of them was pressed this tick.</summary>
        public bool JustPressed() => _keybinds.Any(k => k.All(Events.InputEvents.down.Contains) && k.Any(Events.InputEvents.justPressed.Contains));
    }
}

namespace StardewModdingAPI.Events
{
    public interface IModEvents
    {
        InputEvents Input { get; }
        GameLoopEvents GameLoop { get; }
        ContentEvents Content { get; }
        DisplayEvents Display { get; }
    }

    internal class ModEvents : IModEvents
    {
        public InputEvents Input { get; } = new();
        public GameLoopEvents GameLoop { get; } = new();
        public ContentEvents Content { get; } = new();
        public DisplayEvents Display { get; } = new();
    }

    public class ButtonPressedEventArgs : EventArgs
    {
        public SButton Button { get; }

        public ButtonPressedEventArgs(SButton button) { Button = button; }
    }

    public class ButtonReleasedEventArgs : EventArgs
    {
        public SButton Button { get; }

        public ButtonReleasedEventArgs(SButton button) { Button = button; }
    }

    public class CursorMovedEventArgs : EventArgs { }
    public class GameLaunchedEventArgs : EventArgs { }
    public class SaveLoadedEventArgs : EventArgs { }
    public class SavedEventArgs : EventArgs { }
    public class UpdateTickedEventArgs : EventArgs { }
    public class RenderedWorldEventArgs : EventArgs { }

    public class LocaleChangedEventArgs : EventArgs
    {
        public string OldLocale { get; }
        public string NewLocale { get; }

        public LocaleChangedEventArgs(string oldLocale, string newLocale) { OldLocale = oldLocale; NewLocale = newLocale; }
    }

    public class InputEvents
    {
        internal static readonly HashSet<SButton> down = new(), justPressed = new();
        public event EventHandler<ButtonPressedEventArgs> ButtonPressed;
        public event EventHandler<ButtonReleasedEventArgs> ButtonReleased;
        public event EventHandler<CursorMovedEventArgs> CursorMoved;

        public void RaiseButtonPressed(SButton button)
        {
            down.Add(button);
            justPressed.Add(button);
            ButtonPressed?.Invoke(null, new ButtonPressedEventArgs(button));
        }

        public void RaiseButtonReleased(SButton button)
        {
            down.Remove(button);
            ButtonReleased?.Invoke(null, new ButtonReleasedEventArgs(button));
        }

        public void RaiseCursorMoved() => CursorMoved?.Invoke(null, new CursorMovedEventArgs());
    }

    public class GameLoopEvents
    {
        public event EventHandler<GameLaunchedEventArgs> GameLaunched;
        public event EventHandler<SaveLoadedEventArgs> SaveLoaded;
        public event EventHandler<SavedEventArgs> Saved;
        public event EventHandler<UpdateTickedEventArgs> UpdateTicked;

        public void RaiseGameLaunched() => GameLaunched?.Invoke(null, new GameLaunchedEventArgs());

        public void RaiseSaveLoaded()
        {
            Context.IsWorldReady = true;
            SaveLoaded?.Invoke(null, new SaveLoadedEventArgs());
        }

        public void RaiseSaved() => Saved?.Invoke(null, new SavedEventArgs());

        /// <summary>Ends the tick: the buttons pressed in it are no longer just pressed.</summary>
        public void RaiseUpdateTicked()
        {
            UpdateTicked?.Invoke(null, new UpdateTickedEventArgs());
            InputEvents.justPressed.Clear();
        }
    }

    public class ContentEvents
    {
        public event EventHandler<LocaleChangedEventArgs> LocaleChanged;

        public void RaiseLocaleChanged(string newLocale)
        {
            var oldLocale = ModLoader.Locale;
            ModLoader.Locale = newLocale;
            LocaleChanged?.Invoke(null, new LocaleChangedEventArgs(oldLocale, newLocale));
        }
    }

    public class DisplayEvents
    {
        public event EventHandler<RenderedWorldEventArgs> RenderedWorld;

        public void RaiseRenderedWorld() => RenderedWorld?.Invoke(null, new RenderedWorldEventArgs());
    }
}
