/*
 * Attaches a PlayerGraphicsModule to the graphics of each player that PlayerHooks has given a
 * module. It then forwards the game's sprite setup, drawing, container changes and updates to that
 * module. Only the constructor hook adds modules, so OnModsInit must run before any PlayerGraphics
 * is built. Every hook calls the game's original first and the module after it, so the module
 * sees, and can change, what the game has just set up. Graphics without a module pass through
 * untouched.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace TheGrimm.Hooks;

static class PlayerGraphicsHooks
{
    /// <summary>
    /// Weak keys, so a module never keeps its PlayerGraphics alive and is dropped along with it.
    /// </summary>
    public static ConditionalWeakTable<PlayerGraphics, PlayerGraphicsModule> modules;

    public static void OnModsInit()
    {
        // Created before the hooks are attached, because every hook reads it.
        modules = new ConditionalWeakTable<PlayerGraphics, PlayerGraphicsModule>();
        On.PlayerGraphics.ctor += PlayerGraphics_ctor;
        On.PlayerGraphics.InitiateSprites += PlayerGraphics_InitiateSprites;
        On.PlayerGraphics.DrawSprites += PlayerGraphics_DrawSprites;
        On.PlayerGraphics.AddToContainer += PlayerGraphics_AddToContainer;
        On.PlayerGraphics.Update += PlayerGraphics_Update;
        Plugin.Log("PlayerGraphics Hooks Loaded");
    }

    private static void PlayerGraphics_ctor(On.PlayerGraphics.orig_ctor orig, PlayerGraphics self, PhysicalObject ow)
    {
        // Runs the original first, so the graphics are fully built before a module is made from
        // them. The TryGetValue guard matters because ConditionalWeakTable.Add throws on a key
        // already present.
        orig(self, ow);
        // Only a player that has a PlayerModule gets the graphics module.
        if (self.player != null && PlayerHooks.modules.TryGetValue(self.player, out _) && !modules.TryGetValue(self, out _))
            modules.Add(self, new(self));
    }

    private static void PlayerGraphics_InitiateSprites(On.PlayerGraphics.orig_InitiateSprites orig, PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
    {
        // The module runs after the original, so it works on the sprite array the game has just
        // built.
        orig(self, sLeaser, rCam);
        if (modules.TryGetValue(self, out var module))
            module.InitSprites(sLeaser, rCam);
    }

    private static void PlayerGraphics_DrawSprites(On.PlayerGraphics.orig_DrawSprites orig, PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
    {
        orig(self, sLeaser, rCam, timeStacker, camPos);
        if (modules.TryGetValue(self, out var module))
            module.DrawSprites(sLeaser, rCam, timeStacker, camPos);
    }

    private static void PlayerGraphics_AddToContainer(On.PlayerGraphics.orig_AddToContainer orig, PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContainer)
    {
        orig(self, sLeaser, rCam, newContainer);
        if (modules.TryGetValue(self, out var module))
            module.AddToContainer(sLeaser, rCam, newContainer);
    }

    private static void PlayerGraphics_Update(On.PlayerGraphics.orig_Update orig, PlayerGraphics self)
    {
        orig(self);
        if (modules.TryGetValue(self, out var module))
            module.Update();
    }
}
