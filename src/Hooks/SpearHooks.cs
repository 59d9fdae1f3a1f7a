/*
 * Tracks a fire flag per AbstractSpear in a weak table so fire spears survive realization and
 * saving. Constructor hooks give each new spear a false entry, and SetFire and RemoveFire flip it.
 * The Realize hook builds a FireSpear for flagged spears. Two IL patches write the flag into the
 * spear's save string and read it back on load. OnModsInit must run first, since every hook reads
 * the table it creates.
 */
using System;
using MonoMod;
using MonoMod.RuntimeDetour;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using TheGrimm.Objects;
using System.Runtime.CompilerServices;
using TheGrimm.Effects;
using MonoMod.Cil;
using On;
using Mono.Cecil.Cil;
using System.Globalization;

namespace TheGrimm.Hooks
{
    static class SpearHooks
    {
        /// <summary>
        /// Weak keys, so an entry goes away with its spear and the table keeps no spear alive.
        /// </summary>
        private static ConditionalWeakTable<AbstractSpear, Data> datas;
        private class Data
        {
            public bool isFire = false;
        }
        public static void OnModsInit()
        {


            datas = new ConditionalWeakTable<AbstractSpear, Data>();
            On.AbstractPhysicalObject.Realize += AbstractPhysicalObject_Realize;
            On.AbstractSpear.ctor_World_Spear_WorldCoordinate_EntityID_bool += AbstractSpear_ctor_World_Spear_WorldCoordinate_EntityID_bool;
            On.AbstractSpear.ctor_World_Spear_WorldCoordinate_EntityID_bool_float += AbstractSpear_ctor_World_Spear_WorldCoordinate_EntityID_bool_float;
            On.AbstractSpear.ctor_World_Spear_WorldCoordinate_EntityID_bool_bool += AbstractSpear_ctor_World_Spear_WorldCoordinate_EntityID_bool_bool;
            IL.AbstractSpear.ToString += AbstractSpear_ToStringIL;
            IL.SaveState.AbstractPhysicalObjectFromString += SaveState_AbstractPhysicalObjectFromStringIL;
            Plugin.Log("Spear Hooks Loaded!");
        }

        /// <summary>
        /// An object that is already realized is left as it is. A spear whose entry is flagged as
        /// fire becomes a FireSpear without calling the original; every other object is realized
        /// normally.
        /// </summary>
        private static void AbstractPhysicalObject_Realize(On.AbstractPhysicalObject.orig_Realize orig, AbstractPhysicalObject self)
        {
            if (self.realizedObject != null) return;
            if (self.type == AbstractPhysicalObject.AbstractObjectType.Spear)
            {
                if (datas.TryGetValue(self as AbstractSpear, out var data))
                {
                    if (data.isFire)
                    {
                        self.realizedObject = new FireSpear(self, self.world);
                        return;
                    }
                }
            }

            orig(self);
        }
        /// <summary>
        /// Inserts code on the load path just after the needle field is read and the field index
        /// local is set to 9.
        /// </summary>
        private static void SaveState_AbstractPhysicalObjectFromStringIL(ILContext il)
        {
            try
            {
                var c = new ILCursor(il);
                c.GotoNext(MoveType.After,
                    i => i.MatchStfld<AbstractSpear>("needle"),
                    i => i.MatchLdcI4(9),
                    i => i.MatchStloc(6)
                    );
                // Passes the split fields (local 0), the object built so far (local 5) and that
                // index (local 6) to the delegate, whose result is stored back into local 5.
                c.Emit(OpCodes.Ldloc_0);
                c.Emit(OpCodes.Ldloc_S, (byte)5);
                c.Emit(OpCodes.Ldloc_S, (byte)6);
                c.EmitDelegate((string[] text, AbstractPhysicalObject apo, int index) =>
                {
                    if (apo is AbstractSpear spear)
                    {
                        // Scans every remaining field, so the last match decides the flag.
                        for (int i = index; i < text.Length; i++)
                        {
                            // A later field "1F" or "0F" sets the flag, and only "1F" means
                            // fire. The entry already exists here because the constructor hooks
                            // added it.
                            if ((text[i] == "1F" || text[i] == "0F") && datas.TryGetValue(spear, out var data))
                            {
                                data.isFire = text[i] == "1F";
                            }
                        }
                    }
                    return apo;
                });
                c.Emit(OpCodes.Stloc_S, (byte)5);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

        }

        /// <summary>
        /// Adds the flag to the save string before the SetCustomData call appends its part.
        /// </summary>
        private static void AbstractSpear_ToStringIL(ILContext il)
        {
            try
            {
                var c = new ILCursor(il);
                // Custom thing
                c.GotoNext(MoveType.Before,
                 i => i.MatchLdarg(0),
                 i => i.MatchLdloc(0),
                 i => i.MatchCall<SaveState>("SetCustomData")
                 );
                c.Emit(OpCodes.Ldarg_0);
                c.Emit(OpCodes.Ldloc_0);
                c.EmitDelegate((AbstractSpear spear, string text) =>
                {

                    if (datas.TryGetValue(spear, out var data))
                    {
                        // Example: a fire spear gains "<oA>1F" and any other tracked spear
                        // "<oA>0F", while untracked spears are written unchanged. Invariant
                        // culture keeps the text the same in any locale.
                        text += string.Format(CultureInfo.InvariantCulture, "<oA>{0}F", data.isFire ? "1" : "0");
                    }

                    return text;


                });
                // Storing back into local 0 lets the original SetCustomData call use the extended
                // string.
                c.Emit(OpCodes.Stloc_0);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Each constructor detour runs the original first and then makes sure an entry exists.
        /// </summary>
        private static void AbstractSpear_ctor_World_Spear_WorldCoordinate_EntityID_bool(On.AbstractSpear.orig_ctor_World_Spear_WorldCoordinate_EntityID_bool orig, AbstractSpear self, World world, Spear realizedObject, WorldCoordinate pos, EntityID ID, bool explosive)
        {
            orig(self, world, realizedObject, pos, ID, explosive);
            TryAdd(self);
        }
        private static void AbstractSpear_ctor_World_Spear_WorldCoordinate_EntityID_bool_bool(On.AbstractSpear.orig_ctor_World_Spear_WorldCoordinate_EntityID_bool_bool orig, AbstractSpear self, World world, Spear realizedObject, WorldCoordinate pos, EntityID ID, bool explosive, bool electric)
        {
            orig(self, world, realizedObject, pos, ID, explosive, electric);
            TryAdd(self);
        }
        private static void AbstractSpear_ctor_World_Spear_WorldCoordinate_EntityID_bool_float(On.AbstractSpear.orig_ctor_World_Spear_WorldCoordinate_EntityID_bool_float orig, AbstractSpear self, World world, Spear realizedObject, WorldCoordinate pos, EntityID ID, bool explosive, float hue)
        {
            orig(self, world, realizedObject, pos, ID, explosive, hue);
            TryAdd(self);
        }

        /// <summary>
        /// Adds a false entry only when none exists, so a flag that was already set is kept.
        /// </summary>
        private static void TryAdd(AbstractSpear spear)
        {
            if (!datas.TryGetValue(spear, out var data)) datas.Add(spear, new Data() { isFire = false });
        }
        /// <summary>
        /// GetOrCreateValue creates a missing entry, so these also work on spears that have no
        /// entry yet.
        /// </summary>
        public static void SetFire(this AbstractSpear spear) => datas.GetOrCreateValue(spear).isFire = true;
        public static void RemoveFire(this AbstractSpear spear) => datas.GetOrCreateValue(spear).isFire = false;
    }
}
