/*
 * Serves as the BepInEx entry point. OnEnable only hooks RainWorld.OnModsInit. When the game calls
 * that, the plug-in runs the original, then, once only, loads its atlases and attaches the player,
 * spear, session and graphics hooks.
 */
using BepInEx;
using TheGrimm.Hooks;
using UnityEngine;

namespace TheGrimm;

[BepInPlugin(MOD_ID, "The Grimm", "0.1.0")]
class Plugin : BaseUnityPlugin
{
    private const string MOD_ID = "thegrimm";

    /// <summary>
    /// This slugcat's name, registered with the game. Its value prefixes the body elements of its atlas.
    /// </summary>
    public static readonly SlugcatStats.Name SlugName = new("TheGrimm", true);

    private bool isInit;

    public void OnEnable()
    {
        On.RainWorld.OnModsInit += RainWorld_OnModsInit;
    }

    private void RainWorld_OnModsInit(On.RainWorld.orig_OnModsInit orig, RainWorld self)
    {
        orig(self);
        // A second OnModsInit call would attach every hook twice.
        if (isInit) return;
        isInit = true;

        Futile.atlasManager.LoadAtlas("atlas/grimm");
        // Set before PlayerGraphicsHooks attaches, so graphics modules made later find the wing
        // image.
        PlayerGraphicsModule.wingAtlas = Futile.atlasManager.LoadImage("atlas/grimm-wing");

        PlayerHooks.OnModsInit();
        SpearHooks.OnModsInit();
        SessionHooks.OnModsInit();
        PlayerGraphicsHooks.OnModsInit();
    }

    public static void Log(string message) => Debug.Log("[TheGrimm] " + message);
}
