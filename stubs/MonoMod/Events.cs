// Stand-in for the hook events that MonoMod generates for the game: one event a hooked method.
// On.T.M += hook wraps T.M (hook gets orig, self and the arguments); IL.T.M += manipulator rewrites its IL.
using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using UnityEngine;

namespace On
{
    public static class Player
    {
        public delegate void orig_ctor(global::Player self, AbstractCreature abstractCreature, World world);
        public delegate void hook_ctor(orig_ctor orig, global::Player self, AbstractCreature abstractCreature, World world);
        public static event hook_ctor ctor { add => HookEndpoint.On<global::Player>("ctor", value); remove => HookEndpoint.Off<global::Player>("ctor", value); }
        public delegate void orig_Update(global::Player self, bool eu);
        public delegate void hook_Update(orig_Update orig, global::Player self, bool eu);
        public static event hook_Update Update { add => HookEndpoint.On<global::Player>("Update", value); remove => HookEndpoint.Off<global::Player>("Update", value); }
        public delegate void orig_Die(global::Player self);
        public delegate void hook_Die(orig_Die orig, global::Player self);
        public static event hook_Die Die { add => HookEndpoint.On<global::Player>("Die", value); remove => HookEndpoint.Off<global::Player>("Die", value); }
        public delegate void orig_SpitUpCraftedObject(global::Player self);
        public delegate void hook_SpitUpCraftedObject(orig_SpitUpCraftedObject orig, global::Player self);
        public static event hook_SpitUpCraftedObject SpitUpCraftedObject { add => HookEndpoint.On<global::Player>("SpitUpCraftedObject", value); remove => HookEndpoint.Off<global::Player>("SpitUpCraftedObject", value); }
        public delegate void orig_GraphicsModuleUpdated(global::Player self, bool actuallyViewed, bool eu);
        public delegate void hook_GraphicsModuleUpdated(orig_GraphicsModuleUpdated orig, global::Player self, bool actuallyViewed, bool eu);
        public static event hook_GraphicsModuleUpdated GraphicsModuleUpdated { add => HookEndpoint.On<global::Player>("GraphicsModuleUpdated", value); remove => HookEndpoint.Off<global::Player>("GraphicsModuleUpdated", value); }
        public delegate PhysicalObject orig_PickupCandidate(global::Player self, float favorSpears);
        public delegate PhysicalObject hook_PickupCandidate(orig_PickupCandidate orig, global::Player self, float favorSpears);
        public static event hook_PickupCandidate PickupCandidate { add => HookEndpoint.On<global::Player>("PickupCandidate", value); remove => HookEndpoint.Off<global::Player>("PickupCandidate", value); }
        public delegate Color orig_ShortCutColor(global::Player self);
        public delegate Color hook_ShortCutColor(orig_ShortCutColor orig, global::Player self);
        public static event hook_ShortCutColor ShortCutColor { add => HookEndpoint.On<global::Player>("ShortCutColor", value); remove => HookEndpoint.Off<global::Player>("ShortCutColor", value); }
        public delegate void orig_Jump(global::Player self);
        public delegate void hook_Jump(orig_Jump orig, global::Player self);
        public static event hook_Jump Jump { add => HookEndpoint.On<global::Player>("Jump", value); remove => HookEndpoint.Off<global::Player>("Jump", value); }
        public delegate void orig_UpdateMSC(global::Player self);
        public delegate void hook_UpdateMSC(orig_UpdateMSC orig, global::Player self);
        public static event hook_UpdateMSC UpdateMSC { add => HookEndpoint.On<global::Player>("UpdateMSC", value); remove => HookEndpoint.Off<global::Player>("UpdateMSC", value); }
        public delegate void orig_MovementUpdate(global::Player self, bool eu);
        public delegate void hook_MovementUpdate(orig_MovementUpdate orig, global::Player self, bool eu);
        public static event hook_MovementUpdate MovementUpdate { add => HookEndpoint.On<global::Player>("MovementUpdate", value); remove => HookEndpoint.Off<global::Player>("MovementUpdate", value); }
    }
    public static class Creature
    {
        public delegate void orig_Violence(global::Creature self, BodyChunk source, Vector2? directionAndMomentum, BodyChunk hitChunk, PhysicalObject.Appendage.Pos hitAppendage, global::Creature.DamageType type, float damage, float stunBonus);
        public delegate void hook_Violence(orig_Violence orig, global::Creature self, BodyChunk source, Vector2? directionAndMomentum, BodyChunk hitChunk, PhysicalObject.Appendage.Pos hitAppendage, global::Creature.DamageType type, float damage, float stunBonus);
        public static event hook_Violence Violence { add => HookEndpoint.On<global::Creature>("Violence", value); remove => HookEndpoint.Off<global::Creature>("Violence", value); }
    }
    public static class AbstractPhysicalObject
    {
        public delegate void orig_Realize(global::AbstractPhysicalObject self);
        public delegate void hook_Realize(orig_Realize orig, global::AbstractPhysicalObject self);
        public static event hook_Realize Realize { add => HookEndpoint.On<global::AbstractPhysicalObject>("Realize", value); remove => HookEndpoint.Off<global::AbstractPhysicalObject>("Realize", value); }
    }
    public static class AbstractSpear
    {
        public delegate void orig_ctor_World_Spear_WorldCoordinate_EntityID_bool(global::AbstractSpear self, World world, Spear realizedObject, WorldCoordinate pos, EntityID ID, bool explosive);
        public delegate void hook_ctor_World_Spear_WorldCoordinate_EntityID_bool(orig_ctor_World_Spear_WorldCoordinate_EntityID_bool orig, global::AbstractSpear self, World world, Spear realizedObject, WorldCoordinate pos, EntityID ID, bool explosive);
        public static event hook_ctor_World_Spear_WorldCoordinate_EntityID_bool ctor_World_Spear_WorldCoordinate_EntityID_bool { add => HookEndpoint.On<global::AbstractSpear>("ctor", value); remove => HookEndpoint.Off<global::AbstractSpear>("ctor", value); }
        public delegate void orig_ctor_World_Spear_WorldCoordinate_EntityID_bool_float(global::AbstractSpear self, World world, Spear realizedObject, WorldCoordinate pos, EntityID ID, bool explosive, float hue);
        public delegate void hook_ctor_World_Spear_WorldCoordinate_EntityID_bool_float(orig_ctor_World_Spear_WorldCoordinate_EntityID_bool_float orig, global::AbstractSpear self, World world, Spear realizedObject, WorldCoordinate pos, EntityID ID, bool explosive, float hue);
        public static event hook_ctor_World_Spear_WorldCoordinate_EntityID_bool_float ctor_World_Spear_WorldCoordinate_EntityID_bool_float { add => HookEndpoint.On<global::AbstractSpear>("ctor", value); remove => HookEndpoint.Off<global::AbstractSpear>("ctor", value); }
        public delegate void orig_ctor_World_Spear_WorldCoordinate_EntityID_bool_bool(global::AbstractSpear self, World world, Spear realizedObject, WorldCoordinate pos, EntityID ID, bool explosive, bool electric);
        public delegate void hook_ctor_World_Spear_WorldCoordinate_EntityID_bool_bool(orig_ctor_World_Spear_WorldCoordinate_EntityID_bool_bool orig, global::AbstractSpear self, World world, Spear realizedObject, WorldCoordinate pos, EntityID ID, bool explosive, bool electric);
        public static event hook_ctor_World_Spear_WorldCoordinate_EntityID_bool_bool ctor_World_Spear_WorldCoordinate_EntityID_bool_bool { add => HookEndpoint.On<global::AbstractSpear>("ctor", value); remove => HookEndpoint.Off<global::AbstractSpear>("ctor", value); }
    }
    public static class PlayerGraphics
    {
        public delegate void orig_ctor(global::PlayerGraphics self, PhysicalObject ow);
        public delegate void hook_ctor(orig_ctor orig, global::PlayerGraphics self, PhysicalObject ow);
        public static event hook_ctor ctor { add => HookEndpoint.On<global::PlayerGraphics>("ctor", value); remove => HookEndpoint.Off<global::PlayerGraphics>("ctor", value); }
        public delegate void orig_InitiateSprites(global::PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam);
        public delegate void hook_InitiateSprites(orig_InitiateSprites orig, global::PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam);
        public static event hook_InitiateSprites InitiateSprites { add => HookEndpoint.On<global::PlayerGraphics>("InitiateSprites", value); remove => HookEndpoint.Off<global::PlayerGraphics>("InitiateSprites", value); }
        public delegate void orig_DrawSprites(global::PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos);
        public delegate void hook_DrawSprites(orig_DrawSprites orig, global::PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos);
        public static event hook_DrawSprites DrawSprites { add => HookEndpoint.On<global::PlayerGraphics>("DrawSprites", value); remove => HookEndpoint.Off<global::PlayerGraphics>("DrawSprites", value); }
        public delegate void orig_AddToContainer(global::PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContainer);
        public delegate void hook_AddToContainer(orig_AddToContainer orig, global::PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContainer);
        public static event hook_AddToContainer AddToContainer { add => HookEndpoint.On<global::PlayerGraphics>("AddToContainer", value); remove => HookEndpoint.Off<global::PlayerGraphics>("AddToContainer", value); }
        public delegate void orig_Update(global::PlayerGraphics self);
        public delegate void hook_Update(orig_Update orig, global::PlayerGraphics self);
        public static event hook_Update Update { add => HookEndpoint.On<global::PlayerGraphics>("Update", value); remove => HookEndpoint.Off<global::PlayerGraphics>("Update", value); }
    }
    public static class RainWorld
    {
        public delegate void orig_OnModsInit(global::RainWorld self);
        public delegate void hook_OnModsInit(orig_OnModsInit orig, global::RainWorld self);
        public static event hook_OnModsInit OnModsInit { add => HookEndpoint.On<global::RainWorld>("OnModsInit", value); remove => HookEndpoint.Off<global::RainWorld>("OnModsInit", value); }
    }
}

namespace IL
{
    public static class Player
    {
        public static event ILContext.Manipulator SwallowObject { add => HookEndpoint.IL<global::Player>("SwallowObject", value); remove => HookEndpoint.IL<global::Player>("SwallowObject", value, false); }
        public static event ILContext.Manipulator GrabUpdate { add => HookEndpoint.IL<global::Player>("GrabUpdate", value); remove => HookEndpoint.IL<global::Player>("GrabUpdate", value, false); }
    }
    public static class AbstractSpear
    {
        public static new event ILContext.Manipulator ToString { add => HookEndpoint.IL<global::AbstractSpear>("ToString", value); remove => HookEndpoint.IL<global::AbstractSpear>("ToString", value, false); }
    }
    public static class SaveState
    {
        public static event ILContext.Manipulator AbstractPhysicalObjectFromString { add => HookEndpoint.IL<global::SaveState>("AbstractPhysicalObjectFromString", value); remove => HookEndpoint.IL<global::SaveState>("AbstractPhysicalObjectFromString", value, false); }
    }
}
