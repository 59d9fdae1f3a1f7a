/*
 * Turns the player-guide overseer red in story sessions played as this mod's slugcat by detouring
 * the public MainColor getter of OverseerGraphics; OnModsInit installs the hook.
 */
using System;
using MonoMod;
using MonoMod.RuntimeDetour;
using System.Reflection;
using UnityEngine;

namespace TheGrimm.Hooks
{
    internal static class SessionHooks
    {
        public static void OnModsInit()
        {
            new Hook(typeof(OverseerGraphics).GetProperty("MainColor", BindingFlags.Instance | BindingFlags.Public).GetGetMethod(), typeof(SessionHooks).GetMethod("OverseerGraphics_MainColor_get", BindingFlags.Public | BindingFlags.Static));
            Plugin.Log("Session Hook Loaded");
        }


        /// <summary>
        /// Receives the original getter and falls back to it for every other overseer.
        /// </summary>
        public static Color OverseerGraphics_MainColor_get(Func<OverseerGraphics, Color> orig, OverseerGraphics self)
        {
            if(self.overseer.PlayerGuide && self.overseer.abstractCreature.world.game.session is StoryGameSession session && session.characterStats.name == Plugin.SlugName)
            {
                return Color.red;
            }
            return orig(self);
        }
    }
}
