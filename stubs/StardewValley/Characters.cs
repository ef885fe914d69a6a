// Stand-in for the game's characters: Character, NPC, Farmer (with its tool swing, stamina and
// damage) and Monster. The members that the mod patches keep the game's parameter names.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Netcode;
using StardewValley.Monsters;
using StardewValley.Network;

namespace StardewValley
{
    public enum Gender { Male, Female, Undefined }

    public class Character
    {
        public string Name;
        public NetPosition position = new();
        public GameLocation currentLocation;
        public int FacingDirection = 2;

        public Vector2 Position { get => position.Value; set => position.Value = value; }

        /// <summary>The standing tile, under the centre of the bounding box.</summary>
        public Vector2 Tile => new Vector2((int)(Position.X + 32) / 64, (int)(Position.Y + 32) / 64);

        public Rectangle GetBoundingBox() => new Rectangle((int)Position.X, (int)Position.Y, 64, 64);

        /// <summary>0 up, 1 right, 2 down, 3 left, by the larger distance.</summary>
        public int getGeneralDirectionTowards(Vector2 target)
        {
            float dx = target.X - Position.X, dy = target.Y - Position.Y;
            if (Math.Abs(dx) > Math.Abs(dy))
                return dx > 0 ? 1 : 3;
            return dy > 0 ? 2 : 0;
        }
    }

    public class NPC : Character
    {
        public Gender Gender;
        public bool IsVillager = true;
        public string textAboveHead;

        public void showTextAboveHead(string text) => textAboveHead = text;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void receiveGift(Object o, Farmer giver, bool updateGiftLimitInfo = true, float friendshipChangeMultiplier = 1, bool showResponse = true)
        {
            if (!giver.friendshipData.TryGetValue(Name, out var friendship))
                giver.friendshipData[Name] = friendship = new Friendship();
            friendship.Points += (int)(20 * friendshipChangeMultiplier);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual bool checkAction(Farmer who, GameLocation l)
        {
            Game1.DrawDialogue(new Dialogue(this, "", $"Hi, {who.Name}."));
            return true;
        }
    }

    public class Friendship
    {
        public int Points;
    }

    public class Farmer : Character
    {
        public List<Item> Items = new();
        public float Stamina = 270;
        public int MaxStamina = 270;
        public int health = 100;
        public bool canMove = true;
        public bool temporarilyInvincible;
        public int temporaryInvincibilityTimer;
        public Character mount;
        public Vector2 lastClick;
        public NetField<int> toolPower = new();
        public NetStringDictionary<Friendship> friendshipData = new();
        public HashSet<string> mailReceived = new();
        private int _currentToolIndex;
        private int _swingTicks = -1;
        private bool _swingEnding;

        public Farmer() { Name = "Farmer"; }

        public int CurrentToolIndex
        {
            get => _currentToolIndex;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => _currentToolIndex = value;
        }

        public Tool CurrentTool => _currentToolIndex >= 0 && _currentToolIndex < Items.Count ? Items[_currentToolIndex] as Tool : null;
        public bool UsingTool { get; set; }
        public bool CanMove => canMove;

        public bool isRidingHorse() => mount != null;
        public bool hasOrWillReceiveMail(string id) => mailReceived.Contains(id);

        /// <summary>Pixels at the centre of lastClick's tile when it is next to the farmer, else of the faced tile.</summary>
        public Vector2 GetToolLocation()
        {
            var click = new Vector2((int)(lastClick.X / 64), (int)(lastClick.Y / 64));
            if (Math.Max(Math.Abs(click.X - Tile.X), Math.Abs(click.Y - Tile.Y)) == 1)
                return click * 64 + new Vector2(32);
            var faced = Tile + FacingDirection switch { 0 => new Vector2(0, -1), 1 => new Vector2(1, 0), 2 => new Vector2(0, 1), _ => new Vector2(-1, 0) };
            return faced * 64 + new Vector2(32);
        }

        /// <summary>Starts a swing: the farmer stops, and the tool lands on the next tick.</summary>
        public void BeginUsingTool()
        {
            if (UsingTool || CurrentTool == null)
                return;
            UsingTool = true;
            canMove = false;
            _swingEnding = false;
            _swingTicks = 1;
            CurrentTool.lastUser = this;
        }

        /// <summary>Lets the swing end once it has landed.</summary>
        public void EndUsingTool() => _swingEnding = true;

        internal void Update()
        {
            if (temporaryInvincibilityTimer > 0 && (temporaryInvincibilityTimer -= 16) <= 0)
                temporarilyInvincible = false;
            if (_swingTicks > 0 && --_swingTicks == 0)
                useTool(this);
            if (_swingTicks == 0 && _swingEnding)
            {
                _swingTicks = -1;
                UsingTool = false;
                canMove = true;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void useTool(Farmer who)
        {
            var location = who.GetToolLocation();
            who.CurrentTool?.DoFunction(who.currentLocation, (int)location.X, (int)location.Y, who.toolPower.Value, who);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MovePositionImpl(int direction, float movementSpeedX, float movementSpeedY, GameTime time, xTile.Dimensions.Rectangle viewport)
        {
            if (!CanMove)
                return;
            FacingDirection = direction;
            Position += new Vector2(movementSpeedX, movementSpeedY);
        }

        /// <summary>A hit makes the farmer invincible for a second; a hit while invincible does nothing.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void takeDamage(int damage, bool overrideParry, Monster damager)
        {
            if (temporarilyInvincible)
                return;
            health -= damage;
            temporarilyInvincible = true;
            temporaryInvincibilityTimer = 1000;
        }
    }
}

namespace StardewValley.Monsters
{
    public class Monster : NPC
    {
        public int Health;

        public Monster() { IsVillager = false; }
    }
}
