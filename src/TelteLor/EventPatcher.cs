/*
 * Hooks game methods with Harmony and re-exposes them as static Action events. The constructor
 * patches NPC gifting and interaction, farmer tool use, tool-slot changes, movement and damage
 * taken, and the location's monster-damage method. Each patch method builds an argument struct
 * from the original call's parameters and invokes the matching event, doing nothing when no
 * handler is attached. Damage reporting uses prefix/postfix pairs: the prefix records state in
 * static fields before the original runs, and the postfix compares against it afterwards.
 */
using Microsoft.Xna.Framework;
using StardewValley;
using StardewValley.Monsters;
using System;
using System.Collections.Generic;
using System.Reflection;
using xTile.Dimensions;
using HarmonyLib;
using Game1 = StardewValley.Game1;
using Object = StardewValley.Object;
using Rectangle = Microsoft.Xna.Framework.Rectangle;


namespace TelteLor
{
    public class EventPatcher
    {
		/// <summary>
		/// Harmony binds patch parameters by name, so each patch method's parameter names must
		/// match the original's, with __instance for the target object. An unresolvable original or
		/// patch method makes the constructor throw at that point.
		/// </summary>
		public EventPatcher(string modID)
		{
			var harmony = new Harmony(modID);

			harmony.Patch(
				original: RequireMethod<NPC>(nameof(NPC.receiveGift)),
				postfix: GetHarmonyMethod(nameof(After_ReceiveGift))
			);

			harmony.Patch(
				original: RequireMethod<NPC>(nameof(NPC.checkAction)),
				postfix: GetHarmonyMethod(nameof(After_NPCAction))
			);

			harmony.Patch(
				original: RequireMethod<NPC>(nameof(NPC.checkAction)),
				prefix: GetHarmonyMethod(nameof(Pre_NPCAction))
			);

			harmony.Patch(
				original: RequireMethod<Farmer>(nameof(Farmer.useTool)),
				prefix: GetHarmonyMethod(nameof(Before_UseTool))
			);

			// A property setter is a method named set_ plus the property name, so this patches the
			// CurrentToolIndex setter that takes an int.
			harmony.Patch(
				original: RequireMethod<Farmer>($"set_{nameof(Farmer.CurrentToolIndex)}", parameters: new[] { typeof(int) }),
				postfix: GetHarmonyMethod(nameof(After_IndexChange))
			);

			harmony.Patch(
				original: RequireMethod<Farmer>(nameof(Farmer.MovePositionImpl)),
				postfix: GetHarmonyMethod(nameof(After_Move))
			);

			harmony.Patch(
				original: RequireMethod<Farmer>(nameof(Farmer.takeDamage)),
				prefix: GetHarmonyMethod(nameof(Before_FarmerTakeDamage))
			);

			harmony.Patch(
				original: RequireMethod<Farmer>(nameof(Farmer.takeDamage)),
				postfix: GetHarmonyMethod(nameof(After_FarmerTakeDamage))
			);

			// The explicit parameter type list picks one damageMonster overload, and the postfix
			// below uses the same list so both wrap the same method.
			harmony.Patch(
				original: RequireMethod<GameLocation>(name: nameof(GameLocation.damageMonster), parameters: new[]
				{
					typeof(Rectangle), typeof(int), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(float),
					typeof(float), typeof(bool), typeof(Farmer), typeof(bool)
				}),
				prefix: GetHarmonyMethod(nameof(Before_DamageMonster))
			);
			harmony.Patch(
				original: RequireMethod<GameLocation>(name: nameof(GameLocation.damageMonster), parameters: new[]
				{
					typeof(Rectangle), typeof(int), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(float),
					typeof(float), typeof(bool), typeof(Farmer), typeof(bool)
				}),
				postfix: GetHarmonyMethod(nameof(After_DamageMonster))
			);
		}

		private static void After_ReceiveGift(NPC __instance, Object o, Farmer giver, bool updateGiftLimitInfo = true,
			float friendshipChangeMultiplier = 1, bool showResponse = true)
		{
			onAfterGiftGiven?.Invoke(new EventArgsGiftGiven(giver, __instance, o));
		}

		private static void After_NPCAction(NPC __instance, Farmer who, GameLocation l)
		{
			onAfterNPCAction?.Invoke(new EventArgsNPCAction(__instance, who, l));
		}

		private static void Pre_NPCAction(NPC __instance, Farmer who, GameLocation l)
		{
			onPreNPCAction?.Invoke(new EventArgsNPCAction(__instance, who, l));
		}

		private static void After_IndexChange(Farmer __instance, int value)
		{
			// A value of -1 is filtered out, so handlers never receive that index.
			if (value != -1)
				onAfterToolIndexChange?.Invoke(new EventArgsToolIndexChange(__instance, value));
		}

		private static void After_Move(Farmer __instance, int direction, float movementSpeedX, float movementSpeedY,
			GameTime time, xTile.Dimensions.Rectangle viewport)
		{
			// Only movement of the local player raises the event; other farmers are ignored.
			if (__instance != Game1.player)
				return;
			onFarmerMove?.Invoke(new EventArgsFarmerRun(direction, movementSpeedX, movementSpeedY, time, viewport));
		}

		private static void Before_UseTool(Farmer who)
		{
			onUseTool?.Invoke(who);
		}

		/// <summary>
		/// Records whether the player was already invincible when takeDamage began. The postfix
		/// reads it to raise no event for calls made during that state.
		/// </summary>
		private static bool _isFarmerTemporarilyInvincible;
		private static void Before_FarmerTakeDamage(Farmer __instance, int damage, bool overrideParry,
			Monster damager)
		{
			if (__instance != Game1.player)
				return;
			_isFarmerTemporarilyInvincible = __instance.temporarilyInvincible;
		}

		private static void After_FarmerTakeDamage(Farmer __instance, int damage, bool overrideParry,
			Monster damager)
		{
			if (__instance != Game1.player || _isFarmerTemporarilyInvincible)
				return;
			onAfterFarmerTakeDamage?.Invoke(
				new EventArgsFarmerTakeDamage()
				{
					farmer = __instance, damage = damage, overrideParry = overrideParry, damager = damager
				});
		}

		/// <summary>
		/// Holds the health of each monster in the attacker's location, captured just before
		/// damageMonster and emptied after each call.
		/// </summary>
		private static Dictionary<Monster, int> _monsters = new Dictionary<Monster, int>();
		private static void Before_DamageMonster(Rectangle areaOfEffect, int minDamage, int maxDamage, bool isBomb,
			float knockBackModifier, int addedPrecision, float critChance, float critMultiplier,
			bool triggerMonsterInvincibleTimer, Farmer who, bool isProjectile)
		{
			for (int i = 0; i < who.currentLocation.characters.Count; i++)
			{
				if (who.currentLocation.characters[i] is Monster monster)
				{
					_monsters[monster] = monster.Health;
				}
			}
		}

		private static void After_DamageMonster(Rectangle areaOfEffect, int minDamage, int maxDamage, bool isBomb,
			float knockBackModifier, int addedPrecision, float critChance, float critMultiplier,
			bool triggerMonsterInvincibleTimer, Farmer who, bool isProjectile)
		{
			foreach (Monster monster in _monsters.Keys)
			{
				// Health lost during the call is the damage: a monster at 30 before and 18 after
				// gives damage 12. Monsters whose health did not change raise nothing.
				if (_monsters[monster] == monster.Health)
					continue;

				EventArgsMonsterDamage args = new EventArgsMonsterDamage(who, monster, _monsters[monster] - monster.Health);
				onAfterMonsterDamage?.Invoke(args);

				// A damaged monster no longer in the location's characters is treated as slain.
				// The same args, with the same hitID, then go to both events.
				if (!who.currentLocation.characters.Contains(monster))
				{
					onAfterMonsterSlay?.Invoke(args);
				}
			}
			// Advanced once per damageMonster call, after all of that call's events. Every monster
			// hit by one call therefore shares a hitID, and the next call gets a new one.
			EventArgsMonsterDamage.autoID++;
			_monsters.Clear();
		}

		#region Utility

		private MethodInfo RequireMethod<TTarget>(string name, Type[] parameters = null, Type[] generics = null)
		{
			return
				AccessTools.Method(typeof(TTarget), name, parameters, generics)
				?? throw new InvalidOperationException($"Can't find method {name} to patch.");
		}

		private HarmonyMethod GetHarmonyMethod(string name, int? priority = null, string before = null, string after = null)
		{
			// Finds the patch method by name on this class, then applies only the ordering options
			// passed, leaving Harmony's defaults for the rest.
			HarmonyMethod method = new HarmonyMethod(
				AccessTools.Method(GetType(), name)
				?? throw new InvalidOperationException($"Can't find patcher method {name}.")
			);

			if (priority != null)
				method.priority = priority.Value;
			if (before != null)
				method.before = new[] { before };
			if (after != null)
				method.after = new[] { after };
			return method;
		}
		#endregion

		#region Public Events

		/// <summary>
		/// These events are static, so handlers should be attached with += to avoid replacing
		/// handlers other code has added.
		/// </summary>
		public static Action<EventArgsGiftGiven> onAfterGiftGiven;
		public static Action<EventArgsNPCAction> onAfterNPCAction;
		public static Action<EventArgsNPCAction> onPreNPCAction;
		public static Action<EventArgsToolIndexChange> onAfterToolIndexChange;
		public static Action<EventArgsFarmerRun> onFarmerMove;
		public static Action<EventArgsMonsterDamage> onAfterMonsterSlay;
		public static Action<EventArgsMonsterDamage> onAfterMonsterDamage;
		public static Action<EventArgsFarmerTakeDamage> onAfterFarmerTakeDamage;
		public static Action<Farmer> onUseTool;
		#endregion
	}
}
