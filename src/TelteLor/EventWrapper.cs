/*
 * Argument structs for the static events raised by EventPatcher, one per event kind, each filled
 * from the patched method's parameters. Most expose read-only properties set through internal
 * constructors, so only this assembly creates them. The take-damage args instead use plain public
 * fields, filled with an object initializer.
 */
using Microsoft.Xna.Framework;
using StardewValley;
using StardewValley.Monsters;
using System;
using System.Diagnostics;
using Object = StardewValley.Object;

namespace TelteLor
{
    public struct EventArgsGiftGiven
    {
        internal EventArgsGiftGiven(Farmer giver, NPC npc, Object o)
        {
            this.Giver = giver;
            this.Npc = npc;
            this.Gift = o;
        }
        public NPC Npc { get; }
        public Object Gift { get; }
        public Farmer Giver { get; }
    }

    public struct EventArgsNPCAction
    {
        internal EventArgsNPCAction(NPC npc, Farmer giver, GameLocation l)
        {
            this.Who = giver;
            this.Npc = npc;
            this.Location = l;
        }
        public NPC Npc { get; }
        public Farmer Who { get; }
        public GameLocation Location { get; }
    }
    public struct EventArgsToolIndexChange
    {
        internal EventArgsToolIndexChange(Farmer who, int index)
        {
            this.index = index;
            this.who = who;
        }
        public int index { get; }
        public Farmer who { get;  }
    }

    public struct EventArgsFarmerRun
    {
        internal EventArgsFarmerRun(int direction, float movementSpeedX, float movementSpeedY, GameTime time,
		xTile.Dimensions.Rectangle viewport)
        {
            this.direction = direction;
			this.movementSpeedX = movementSpeedX;
			this.movementSpeedY = movementSpeedY;
			this.time = time;
			this.viewport = viewport;
        }
        int direction { get; }
		float movementSpeedX { get; }
		float movementSpeedY { get; }
		GameTime time { get; }
		xTile.Dimensions.Rectangle viewport { get; }
	}

    public struct EventArgsFarmerTakeDamage
    {
        public Farmer farmer;
        public int damage;
        public bool overrideParry;
        public Monster damager;
    }

    public struct EventArgsMonsterDamage
    {
        /// <summary>
        /// Shared by all instances. EventPatcher advances it after each damageMonster call, and the
        /// constructor copies its current value into hitID, so args built during the same call
        /// carry the same hitID.
        /// </summary>
        public static int autoID = 0;

        public readonly Farmer farmer { get => _farmer; }
        public readonly Monster monster { get => _monster; }
        
        /// <summary>
        /// These are mutable public fields. Because the struct is passed by value, a handler that
        /// changes them alters only its own copy.
        /// </summary>
        public int damage;
        public int hitID;

        /// <summary>
        /// The backing fields are hidden in the debugger, so only the read-only farmer and monster
        /// properties show.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly Farmer _farmer;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly Monster _monster;

        internal EventArgsMonsterDamage(Farmer farmer, Monster monster, int damage)
        {
            _farmer = farmer;
            _monster = monster;
            this.damage = damage;
            hitID = autoID;
        }
    }
}
