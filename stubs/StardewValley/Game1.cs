// Stand-in for the game's Game1, its clock, Utility, dialogues, menus and game data: the plain
// state that the host ticks and reads, and that the mod reads and changes.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using StardewValley.GameData;
using StardewValley.Menus;
using StardewValley.Network;
using xTile.Layers;

namespace StardewValley
{
    public static class Game1
    {
        public const int tileSize = 64;
        public static Farmer player = new Farmer();
        public static Farmer MasterPlayer => player;
        public static GameLocation currentLocation;
        public static List<GameLocation> locations = new();
        public static IClickableMenu activeClickableMenu;
        public static xTile.Dimensions.Rectangle viewport = new(0, 0, 1280, 720);
        public static Point mouse;
        public static GraphicsDeviceManager graphics;
        public static SpriteBatch spriteBatch;
        public static LocalizedContentManager content = new();
        public static GameTime currentGameTime = new();
        public static string currentSeason = "spring";
        public static ulong uniqueIDForThisGame = 1;
        public static Dictionary<string, string> NPCGiftTastes = new();
        public static Dictionary<string, ObjectData> objectData = new();
        public static Netcode.NetField<NetWorldState> netWorldState = new(new NetWorldState());
        public static List<string> globalMessages = new();
        public static List<string> sounds = new();

        /// <summary>One tick of the game: the clock moves on a frame, due delayed actions run, a due swing lands.</summary>
        public static void Tick()
        {
            var frame = TimeSpan.FromSeconds(1 / 60.0);
            currentGameTime = new GameTime(currentGameTime.TotalGameTime + frame, frame);
            DelayedAction.Update();
            player.Update();
        }

        public static int getOldMouseX() => mouse.X;
        public static int getOldMouseY() => mouse.Y;

        /// <summary>
        /// Only appends the message to globalMessages; the game shows it on screen as a HUD
        /// message.
        /// </summary>
        public static void showGlobalMessage(string message) => globalMessages.Add(message);
        /// <summary>
        /// Only records the cue name in sounds; the game plays the sound.
        /// </summary>
        public static void playSound(string cueName) => sounds.Add(cueName);
        public static void DrawDialogue(Dialogue dialogue) => activeClickableMenu = new DialogueBox(dialogue.dialogueText) { speaker = dialogue.speaker };
        public static void drawObjectDialogue(string dialogue) => activeClickableMenu = new DialogueBox(dialogue);

        public static string GetSaveGameName(bool set_value = true) => $"{player.Name}_{uniqueIDForThisGame}";

        /// <summary>
        /// Here direction, groundLevel and flopFish are ignored, so the debris just lies at
        /// pixelOrigin, whereas the game flings it out.
        /// </summary>
        public static Debris createItemDebris(Item item, Vector2 pixelOrigin, int direction, GameLocation location = null, int groundLevel = -1, bool flopFish = false)
        {
            var debris = new Debris { item = item, position = pixelOrigin };
            (location ?? currentLocation).debris.Add(debris);
            return debris;
        }

        public static Vector2 GlobalToLocal(xTile.Dimensions.Rectangle viewport, Vector2 globalPosition)
            => new Vector2(globalPosition.X - viewport.X, globalPosition.Y - viewport.Y);

        public static Rectangle getSourceRectForStandardTileSheet(Texture2D tileSheet, int tilePosition, int width = -1, int height = -1)
        {
            width = width == -1 ? 64 : width;
            height = height == -1 ? 64 : height;
            int columns = tileSheet.Width / width;
            return new Rectangle(tilePosition % columns * width, tilePosition / columns * height, width, height);
        }
    }

    /// <summary>Loads the game's images, PNG files under Content/ beside the game.</summary>
    public class LocalizedContentManager
    {
        /// <summary>
        /// Any T other than a texture fails the cast, and no .xnb asset or language variant is
        /// loaded, unlike the game's content manager.
        /// </summary>
        public T Load<T>(string assetName)
        {
            var path = Path.Combine(AppContext.BaseDirectory, "Content", assetName.Replace('\\', '/') + ".png");
            return (T)(object)Texture2D.FromFile(Game1.graphics.GraphicsDevice, path);
        }
    }

    public class DelayedAction
    {
        private static List<(TimeSpan due, Action action)> _actions = new();

        /// <summary>Runs the function on the first tick at least delay milliseconds from now.</summary>
        public static void functionAfterDelay(Action func, int delay)
        {
            _actions.Add((Game1.currentGameTime.TotalGameTime + TimeSpan.FromMilliseconds(delay), func));
        }

        internal static void Update()
        {
            var due = _actions.FindAll(a => a.due <= Game1.currentGameTime.TotalGameTime);
            _actions.RemoveAll(a => a.due <= Game1.currentGameTime.TotalGameTime);
            foreach (var a in due)
                a.action();
        }
    }

    public static class Utility
    {
        public static List<Vector2> getAdjacentTileLocations(Vector2 tileLocation) => new()
        {
            tileLocation + new Vector2(0, -1), tileLocation + new Vector2(1, 0),
            tileLocation + new Vector2(0, 1), tileLocation + new Vector2(-1, 0)
        };

        /// <summary>Whether the pixel point lies within tileRadius tiles of the farmer's tile.</summary>
        public static bool withinRadiusOfPlayer(int x, int y, int tileRadius, Farmer f)
        {
            var tile = f.Tile;
            return Math.Abs(x / 64 - tile.X) <= tileRadius && Math.Abs(y / 64 - tile.Y) <= tileRadius;
        }

        public static void ForEachCharacter(Func<NPC, bool> action)
        {
            foreach (var location in Game1.locations)
                foreach (var npc in location.characters)
                    if (!action(npc))
                        return;
        }
    }

    public class Dialogue
    {
        public NPC speaker;
        public string dialogueText;

        public Dialogue(NPC speaker, string translationKey, string dialogueText)
        {
            this.speaker = speaker;
            this.dialogueText = dialogueText;
        }
    }

    public class Response
    {
        public string responseKey, responseText;

        public Response(string responseKey, string responseText)
        {
            this.responseKey = responseKey;
            this.responseText = responseText;
        }
    }

    public class Debris
    {
        public Item item;
        public Vector2 position;
    }
}

namespace StardewValley.Menus
{
    public class IClickableMenu
    {
    }

    public class DialogueBox : IClickableMenu
    {
        public string text;
        public NPC speaker;
        public Response[] responses;
        public Action<Farmer, string> onAnswer;

        public DialogueBox(string text) { this.text = text; }

        /// <summary>The player picks an answer: the question's callback runs and the box closes.</summary>
        public void Answer(string responseKey)
        {
            Game1.activeClickableMenu = null;
            onAnswer?.Invoke(Game1.player, responseKey);
        }
    }
}

namespace StardewValley.GameData
{
    public class ObjectData
    {
        public string Name;
        public string DisplayName;
    }
}

namespace StardewValley.Extensions
{
    public static class MapExtensions
    {
        public static Layer RequireLayer(this xTile.Map map, string layerId)
            => map.GetLayer(layerId) ?? throw new KeyNotFoundException($"The map has no layer {layerId}.");
    }
}
