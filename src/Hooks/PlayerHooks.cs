/*
 * Attaches extra state to players of the mod's slugcat and sends the game's Player events through
 * it. Player_ctor creates a PlayerModule only when the slugcat name matches and stores it in a
 * weak table. Every other hook looks the player up there and either forwards to the module or
 * falls back to the original method. IL hooks insert delegates into SwallowObject and GrabUpdate.
 * Flight is split between the UpdateMSC and MovementUpdate hooks, which read and write the same
 * module fields (isFlying, flightTime, ax, ay, preventFlight).
 */
using System;
using System.Runtime.CompilerServices;
using MonoMod.Cil;
using UnityEngine;
using Mono.Cecil.Cil;
using System.Reflection;
using TheGrimm.Objects.FireBall;
using RWCustom;
using MonoMod.RuntimeDetour;
using System.Runtime.InteropServices;

namespace TheGrimm.Hooks;

static class PlayerHooks
{
    /// <summary>
    /// Keyed weakly by Player, so an entry lasts only as long as its player. Entries are added only
    /// in Player_ctor.
    /// </summary>
    public static ConditionalWeakTable<Player, PlayerModule> modules;

    public static void OnModsInit()
    {
        // The table has to exist before the hooks below are subscribed, because every hook reads
        // it.
        modules = new ConditionalWeakTable<Player, PlayerModule>();
        On.Player.ctor += Player_ctor;
        On.Player.Update += Player_Update;
        On.Player.Die += Player_Die;
        On.Player.SpitUpCraftedObject += Player_SpitUpCraftedObject;

        On.Player.GraphicsModuleUpdated += Player_GraphicsModuleUpdated;
        On.Player.PickupCandidate += Player_PickupCandidate;
        On.Creature.Violence += Creature_Violence;
        On.Player.ShortCutColor += Player_ShortCutColor;
        On.Player.Jump += Player_Jump;
        On.Player.UpdateMSC += Player_Fly;
        On.Player.MovementUpdate += Player_MovementUpdate;
        IL.Player.SwallowObject += Player_SwallowObjectIL;
        IL.Player.GrabUpdate += Player_GrabUpdate_CraftIL;
        // Both IL hooks edit GrabUpdate, and each one finds its own instruction pattern
        // independently.
        IL.Player.GrabUpdate += Player_GrabUpdate_BackIL;
        
        // Detours the getter of isRivulet. PlayerIsRivulet is found by name through reflection, so
        // it must stay public and static with this (orig, self) signature.
        new Hook(typeof(Player).GetProperty("isRivulet", BindingFlags.Public | BindingFlags.Instance)!.GetGetMethod(), typeof(PlayerHooks).GetMethod("PlayerIsRivulet", BindingFlags.Public | BindingFlags.Static));

        Plugin.Log("Player Hooks Loaded");
    }

    private static void Player_Jump(On.Player.orig_Jump orig, Player self)
    {
        // The original jump runs first, so the module's jump logic works on the result of the
        // vanilla jump.
        orig(self);
        if (modules.TryGetValue(self, out var module))
            module.Jump();
    }

    private static Color Player_ShortCutColor(On.Player.orig_ShortCutColor orig, Player self)
    {
        if (self.slugcatStats.name == Plugin.SlugName)
            return Color.red;
        return orig(self);
    }

    public static bool PlayerIsRivulet(Func<Player, bool> orig, Player self)
    {
        if (self.slugcatStats.name == Plugin.SlugName)
            return true;
        return orig(self);
    } //Better hook for this since I didn't like On hook version

    private static void Creature_Violence(On.Creature.orig_Violence orig, Creature self, BodyChunk source, Vector2? directionAndMomentum, BodyChunk hitChunk, PhysicalObject.Appendage.Pos hitAppendage, Creature.DamageType type, float damage, float stunBonus)
    {
        // For a player with a module, the whole Violence call is skipped on explosion damage, so
        // no damage and no stun are applied.
        if (self is Player player && modules.TryGetValue(player, out var module) && type == Creature.DamageType.Explosion)
            return;
        orig(self, source, directionAndMomentum, hitChunk, hitAppendage, type, damage, stunBonus);
    }

    private static void Player_Update(On.Player.orig_Update orig, Player self, bool eu)
    {
        orig(self, eu);

        if (modules.TryGetValue(self, out var module))
            module.Update();
    }

    private static void Player_ctor(On.Player.orig_ctor orig, Player self, AbstractCreature abstractCreature, World world)
    {
        orig(self, abstractCreature, world);

        // The lookup guard keeps Add from throwing if the constructor hook runs twice for the same
        // instance.
        if (!modules.TryGetValue(self, out _) && self.slugcatStats.name == Plugin.SlugName)
            modules.Add(self, new(self));
    }

    private static void Player_SpitUpCraftedObject(On.Player.orig_SpitUpCraftedObject orig, Player self)
    {
        // The module returns true when it has handled the spit itself. A false result falls
        // through to the original.
        if (modules.TryGetValue(self, out var module))
            if (module.SpitUpCraftedObject())
                return;
        orig(self);
    }

    private static void Player_SwallowObjectIL(ILContext il)
    {
        try
        {
            var cursor = new ILCursor(il);
            // The inserted code sits after the get_Room call and leaves the Room value on the
            // stack. It reads local 0 as an AbstractPhysicalObject and stores the delegate's
            // result back into it, so the original code that follows sees the replacement.
            cursor.GotoNext(MoveType.After,
                i => i.MatchLdarg(0),
                i => i.MatchLdfld<Player>("objectInStomach"),
                i => i.MatchCallvirt<AbstractWorldEntity>("get_Room")
            );
            cursor.Emit(OpCodes.Ldarg_0);
            cursor.Emit(OpCodes.Ldloc_0);
            cursor.EmitDelegate((Player player, AbstractPhysicalObject obj) =>
            {
                if (modules.TryGetValue(player, out _))
                {
                    // This needs at least one food pip. A Rock swallowed with 2 food becomes a
                    // fire ball and leaves 1. Any other case returns the object unchanged.
                    if (player.FoodInStomach > 0)
                    {
                        if (obj.type == AbstractPhysicalObject.AbstractObjectType.Rock)
                        {
                            // The new fire ball is placed at the main body chunk's world
                            // coordinate and gets a fresh ID.
                            obj = new AbstractFireBall(player.room.world, null, player.room.GetWorldCoordinate(player.mainBodyChunk.pos), player.room.game.GetNewID());
                            player.SubtractFood(1);
                        }
                    }
                }
                return obj;
            });
            cursor.Emit(OpCodes.Stloc_0);
        }
        catch (Exception except)
        {
            Debug.LogException(except);
        }
    }

    private static void Player_GrabUpdate_CraftIL(ILContext il)
    {
        try
        {
            var cursor = new ILCursor(il);
            // Matches the pickup-input test followed by the MSC test. GotoPrev then steps back to
            // just after that first Brfalse, so the inserted code runs only when pckp is set,
            // before the MSC check.
            cursor.GotoNext(MoveType.After,
                i => i.MatchLdelema<Player.InputPackage>(),
                i => i.MatchLdfld<Player.InputPackage>("pckp"),
                i => i.OpCode == OpCodes.Brfalse,
                i => i.MatchLdsfld<ModManager>("MSC"),
                i => i.OpCode == OpCodes.Brfalse_S
            );
            cursor.GotoPrev(MoveType.After,
                i => i.OpCode == OpCodes.Brfalse
            );
            var label = cursor.DefineLabel();
            cursor.Emit(OpCodes.Ldarg_0);
            // craftingObject is overwritten on every pass, so it is false for other slugcats.
            cursor.EmitDelegate((Player player) => player.craftingObject = player.slugcatStats.name == Plugin.SlugName && player.CanBeCrafted());
            cursor.Emit(OpCodes.Brfalse, label);
            // When crafting is possible, local 1 is set to 1 and local 6 to -1. These indices are
            // tied to GrabUpdate's local layout.
            cursor.Emit(OpCodes.Ldc_I4_1);
            cursor.Emit(OpCodes.Stloc_1);
            cursor.Emit(OpCodes.Ldc_I4_M1);
            cursor.Emit(OpCodes.Stloc_S, (byte)6);
            cursor.MarkLabel(label);
        }
        catch (Exception except)
        {
            Debug.LogException(except);
        }
    }
    /// <summary>
    /// Returns false for any player without a module.
    /// </summary>
    public static bool CanBeCrafted(this Player player)
    {
        if (modules.TryGetValue(player, out var module))
            return module.CanBeCrafted(player);
        return false;
    }

    private static void Player_GrabUpdate_BackIL(ILContext il)
    {
        var cursor = new ILCursor(il);
        try
        {
            // The insertion point is on the fall-through path of the Brfalse, where
            // pickUpCandidate is not null.
            cursor.GotoNext(MoveType.After,
                i => i.MatchLdarg(0),
                i => i.MatchLdfld<Player>("pickUpCandidate"),
                i => i.OpCode == OpCodes.Brfalse
            );
            cursor.Emit(OpCodes.Ldarg_0);
            cursor.EmitDelegate((Player self) =>
            {
                if (modules.TryGetValue(self, out var module))
                    return module.GrabUpdate();
                return false;
            });
            var label = cursor.DefineLabel();
            // When module.GrabUpdate returns true, Ret leaves GrabUpdate at once and skips the
            // rest of the method.
            cursor.Emit(OpCodes.Brfalse, label);
            cursor.Emit(OpCodes.Ret);
            cursor.MarkLabel(label);
        }
        catch (Exception except)
        {
            Debug.LogException(except);
        }
    }

    private static PhysicalObject Player_PickupCandidate(On.Player.orig_PickupCandidate orig, Player self, float favorSpears)
    {
        // For module players, the module chooses the pickup and the vanilla selection never runs.
        if (modules.TryGetValue(self, out var module))
            return module.PickupCandidate(favorSpears);
        return orig(self, favorSpears);
    }

    private static void Player_GraphicsModuleUpdated(On.Player.orig_GraphicsModuleUpdated orig, Player self, bool actuallyViewed, bool eu)
    {
        orig(self, actuallyViewed, eu);

        if (modules.TryGetValue(self, out var module))
            module.GraphicsModuleUpdated(actuallyViewed, eu);
    }

    private static void Player_Die(On.Player.orig_Die orig, Player self)
    {
        if (modules.TryGetValue(self, out var module))
        {
            // Death is blocked while dieCount is below 3. For example, a count of 2 calls
            // PreventDie, while a count of 3 lets the real death happen.
            if (module.dieCount < 3)
                module.PreventDie();
            else
                orig(self);
        }
        else
            orig(self);
    }
    
    #region Flight
    private const float normalGravity = 0.9f;
    private const float normalAirFriction = 0.999f;
    private const float flightAirFriction = 0.7f;
    /// <summary>
    /// The number of flight ticks it takes for gravity and air friction to blend fully from their
    /// normal values to their flight values.
    /// </summary>
    private const float flightKickinDuration = 6;

    #region Misc

    public static void Player_Fly(On.Player.orig_UpdateMSC orig, Player self)
    {
        orig(self);
        if(!modules.TryGetValue(self, out PlayerModule module) || self.slugcatStats.name != Plugin.SlugName)
        {
            return;
        }
        // The gravity target is reset to 0.3 on every tick and only rises later in a flight.
        float terminalVelocity = 0.3f;
        // Hanging from a beam or swimming at the surface sets preventFlight to 15. After that it
        // counts down by one per call.
        if(self.animation == Player.AnimationIndex.HangFromBeam || self.animation == Player.AnimationIndex.SurfaceSwim)
        {
            module.preventFlight = 15;
        }
        else if (module.preventFlight > 0)
        {
            module.preventFlight--;
        }
        if (module.isFlying)
        {
            module.flightTime++;
            // After half of upFlightTime, the gravity target rises by 0.05 per tick up to normal
            // gravity; with upFlightTime 20, at flightTime 14 it is 0.3 + 0.05 * 4 = 0.5.
            if (terminalVelocity < normalGravity && module.flightTime >= 0.5f * module.upFlightTime)
            {
                terminalVelocity = Mathf.Min(normalGravity, terminalVelocity + 0.05f * (module.flightTime - 0.5f * module.upFlightTime));

            }
            self.AerobicIncrease(0.08f);
            // The blend factor is flightTime / 6, and Mathf.Lerp clamps it to 1. At flightTime 3,
            // gravity is Lerp(0.9, 0.3, 0.5) = 0.6. From 6 onward it equals the target.
            self.gravity = Mathf.Lerp(normalGravity, terminalVelocity, module.flightTime / flightKickinDuration);
            self.airFriction = Mathf.Lerp(normalAirFriction, flightAirFriction, module.flightTime / flightKickinDuration);
            // ax grows by one acceleration step while it is at most 0.8, so it can overshoot 0.8
            // by up to one step. The same holds for ay below.
            if (self.input[0].x > 0 && module.ax <= 0.8f)
            {
                module.ax += module.acceleration;
            }
            else if (self.input[0].x < 0 && module.ax >= -0.8f)
            {
                module.ax -= module.acceleration;
            }
            else if (self.input[0].x == 0)
            {
                // With no horizontal input, ax moves by a quarter step. At ax 0, the subtract and
                // the add cancel out and leave 0.
                if (module.ax >= 0.0f) module.ax -= 0.25f * module.acceleration;
                if (module.ax <= 0.0f) module.ax += 0.25f * module.acceleration;
            }
            if (self.input[0].y > 0 && module.ay <= 0.8f)
            {
                module.ay += module.acceleration;
            }
            else if (self.input[0].y < 0 && module.ay >= -0.8f)
            {
                module.ay -= module.acceleration;
            }
            else if (self.input[0].y == 0)
            {
                if (module.ay >= 0.0f)
                {
                    module.ay -= module.acceleration;
                }
                if (module.ay <= 0.0f)
                {
                    module.ay += module.acceleration;
                }
            }
            // The first body chunk is pushed along ax. The second is pushed the other way at 15%,
            // which tilts the body.
            self.bodyChunks[0].vel.x += module.ax * module.wingSpeed;
            self.bodyChunks[1].vel.x -= module.ax * 0.15f * module.wingSpeed;
            // In rooms with gravity at or below 0.5, vertical input acts fully. Otherwise only
            // downward input applies ay, and with any other input chunk 1 gets just a 3% push.
            if (self.room.gravity <= 0.5)
            {
                self.bodyChunks[0].vel.y += module.ay * module.wingSpeed;
                self.bodyChunks[1].vel.y -= module.ay * 0.1f * module.wingSpeed;
            }
            else if (self.input[0].y < 0)
            {
                self.bodyChunks[0].vel.y += module.ay * module.wingSpeed;
                self.bodyChunks[1].vel.y -= module.ay * 0.1f * module.wingSpeed;
            }
            else
            {
                self.bodyChunks[1].vel.y += module.ay * 0.03f * module.wingSpeed;
            }
            
        }
        else
        {
            // Starting a flight needs a pending jump and CanSustainFlight to agree.
            if (self.wantToJump > 0 && module.CanSustainFlight(self, module))
            {
                module.InitiateFlight(self, module);
            }
            // While not flying, normal gravity and friction are restored every tick and the flight
            // velocity terms are cleared.
            self.airFriction = normalAirFriction;
            self.gravity = normalGravity;
            module.ax = 0.0f;
            module.ay = 0.0f;
        }
        // preventGrabs counts down here on every call for a module player, whether or not it is
        // flying.
        if (module.preventGrabs > 0)
        {
            module.preventGrabs--;
        }
    }
    public static void Player_MovementUpdate(On.Player.orig_MovementUpdate orig, Player self, bool eu)
    {
        if (modules.TryGetValue(self, out PlayerModule module) && self.slugcatStats.name == Plugin.SlugName && module.isFlying)
        {
            // Forcing the default body mode with no animation means orig runs its movement code as
            // if the player were not climbing or crawling.
            self.bodyMode = Player.BodyModeIndex.Default;
            self.animation = Player.AnimationIndex.None;
            orig(self, eu);
            if (!module.CanSustainFlight(self, module))
            {
                module.StopFlight();
            }
            else
            {
                // After orig, horizontal input sets the LedgeCrawl animation, and no horizontal
                // input clears the animation.
                if (self.input[0].x != 0)
                {
                    self.bodyMode = Player.BodyModeIndex.Default;
                    self.animation = Player.AnimationIndex.LedgeCrawl;
                }
                else
                {
                    self.bodyMode = Player.BodyModeIndex.Default;
                    self.animation = Player.AnimationIndex.None;
                }
            }
        }
        else
            orig(self, eu);
    }
    #endregion
    #endregion
}
