/*
 * Lets a player carry up to two spears on their back and move them between back and hands by
 * holding pick-up. Update runs each frame: it counts how long pick-up is held and, once the count
 * passes 20, calls SpearToHand or SpearToBack. GraphicsModuleUpdated then places and turns each
 * stored spear against the body or the drawn sprite positions. The spears array and the
 * abstractSticks array share slot indices. FreeIndex and OccIndex choose the lowest empty or
 * filled slot, and DropSpear empties every slot at once.
 */
using System;
using RWCustom;
using TheGrimm.Hooks;
using UnityEngine;

namespace TheGrimm.Abilities
{
    public class SpearsOnBack
    {
        /// <summary>
        /// The player whose back and hands the spears move between, taken from the PlayerModule in
        /// the constructor.
        /// </summary>
        public Player owner;

        /// <summary>
        /// Two back slots; null marks an empty slot, and abstractSticks uses the same index for the
        /// link that ties that spear to the player.
        /// </summary>
        public Spear[] spears = new Spear[2];

        public Player.AbstractOnBackStick[] abstractSticks = new Player.AbstractOnBackStick[2];

        public bool increment;

        /// <summary>
        /// Frames pick-up has been held while a transfer is possible; a transfer fires at 21, and
        /// the back animation also reads it to spin the spear from 13 on.
        /// </summary>
        public int counter;

        /// <summary>
        /// Side lean from -1 to 1, eased toward a target each graphics update; it scales the
        /// sideways offset of the spears and how far they tilt.
        /// </summary>
        public float flip;

        /// <summary>
        /// Set after each transfer and cleared only once pick-up is released, so one press moves at
        /// most one spear.
        /// </summary>
        public bool interactionLocked;

        public SpearsOnBack(PlayerModule owner)
        {
            this.owner = owner.player;
        }

        public void Update(bool eu)
        {
            // The count advances when a back spear can come forward (a slot is filled and neither
            // hand holds a spear) or when a held spear can be stored (a slot is free and a hand
            // holds a spear).
            if (owner.input[0].pckp && !interactionLocked && !PlayerHooks.CanBeCrafted(owner) && 
                (!(OccIndex() == -1 || owner.grasps[0]?.grabbed is Spear || owner.grasps[1]?.grabbed is Spear) || (FreeIndex() != -1 && (owner.grasps[1]?.grabbed is Spear || owner.grasps[0]?.grabbed is Spear))))
            {
                counter ++;
                // Drawing from the back wins over storing, and only while no hand holds a spear.
                if (OccIndex() != -1 && !(owner.grasps[0]?.grabbed is Spear) && !(owner.grasps[1]?.grabbed is Spear) && counter > 20)
                {
                    SpearToHand(eu);
                    counter = 0;
                }
                else if (FreeIndex() != -1 && counter > 20)
                {
                    for (int i = 0 ; i <2 ; i++)
                    {
                        if (owner.grasps[i] != null && owner.grasps[i].grabbed is Spear)
                        {
                            // Nudges the head chunk 2 units away from the held spear before it is
                            // stored.
                            owner.bodyChunks[0].pos += Custom.DirVec(owner.grasps[i].grabbed.firstChunk.pos, owner.bodyChunks[0].pos) * 2f;
                            SpearToBack(owner.grasps[i].grabbed as Spear);
                            counter = 0;
                            break;
                        }
                    }
                }
            }
            else
            {
                counter = 0;
            }
            if (!owner.input[0].pckp)
            {
                interactionLocked = false;
            }
            increment = false;
        }
        
        public void GraphicsModuleUpdated(bool actuallyViewed, bool eu)
        {
            for (int i = 0;i < 2; i++)
            {
                if (spears[i] == null)
                    continue;
                // A spear that was deleted or grabbed by anything else loses its back link and its
                // slot.
                if (spears[i].slatedForDeletetion || spears[i].grabbedBy.Count > 0)
                {
                    if (abstractSticks[i] != null)
                    {
                        abstractSticks[i].Deactivate();
                        
                    }
                    spears[i] = null;
                    return;
                }
                Vector2 upper = owner.mainBodyChunk.pos;
                Vector2 lower = owner.bodyChunks[1].pos;
                // With player graphics present, the drawn torso and head positions replace the raw
                // body chunks, and the upper point sits 20% of the way toward the head.
                if (owner.graphicsModule is PlayerGraphics pg)
                {
                    upper = Vector2.Lerp(pg.drawPositions[0, 0], pg.head.pos, 0.2f);
                    lower = pg.drawPositions[1, 0];
                }
                Vector2 direction = Custom.DirVec(lower, upper);
                if(owner.Consious && owner.bodyMode != Player.BodyModeIndex.ZeroG && owner.EffectiveRoomGravity > 0f)
                {
                    if (owner.bodyMode == Player.BodyModeIndex.Default && owner.animation == Player.AnimationIndex.None && owner.standing && owner.bodyChunks[1].pos.y < owner.bodyChunks[0].pos.y - 6f)
                    {
                        this.flip = Custom.LerpAndTick(this.flip, owner.input[0].x * 0.3f, 0.05f, 0.02f);
                    }
                    else if (owner.bodyMode == Player.BodyModeIndex.Stand && owner.input[0].x != 0)
                    {
                        this.flip = Custom.LerpAndTick(this.flip, owner.input[0].x, 0.02f, 0.1f);
                    }
                    else
                    {
                        this.flip = Custom.LerpAndTick(this.flip, owner.flipDirection * Mathf.Abs(direction.x), 0.15f, 0.16666667f);
                    }
                    // spinDirection stays 0 when both hands are full, so the rotation below then
                    // just follows the body axis.
                    if (this.counter > 12 && !this.interactionLocked && owner.input[0].x != 0 && owner.standing)
                    {
                        float spinDirection = 0f;
                        for (int hand = 0; hand < owner.grasps.Length; hand++)
                        {
                            if (owner.grasps[hand] == null)
                            {
                                spinDirection = ((hand == 0) ? -1f : 1f);
                                break;
                            }
                        }
                        // While pick-up is held past 12 frames with a direction pressed, the spear
                        // spins with the counter. At counter 16 with spinDirection of 1 it is turned
                        // 180 degrees from the body axis. spinDirection is -1 when the first hand is
                        // empty and 1 when only the second is, so the spin direction depends on which
                        // hand is free.
                        spears[i].setRotation = Custom.DegToVec(Custom.AimFromOneVectorToAnother(lower, upper) + Custom.LerpMap(this.counter, 12f, 20f, 0f, 360f * spinDirection));
                    }
                    else
                    {
                        // The spear leans off the body axis by a perpendicular term of 0.9 × (1 −
                        // |flip|): with flip 0 the lean is greatest, and with flip ±1 the spear
                        // lies along the body.
                        spears[i].setRotation = (direction - Custom.PerpendicularVector(direction) * 0.9f * (1f - Mathf.Abs(this.flip))).normalized;
                    }
                    // The overlap flag follows the body pointing downward (direction.y below
                    // -0.1), except while climbing on a beam.
                    spears[i].ChangeOverlap(direction.y < -0.1f && owner.bodyMode != Player.BodyModeIndex.ClimbingOnBeam);
                }
                else
                {
                    this.flip = Custom.LerpAndTick(this.flip, 0f, 0.15f, 0.14285715f);
                    spears[i].setRotation = direction - Custom.PerpendicularVector(direction) * 0.9f;
                    spears[i].ChangeOverlap(false);
                }
                // The body axis angle is clamped to ±22.5 degrees and taken as an absolute value,
                // so tilt runs from 0 to 22.5.
                float tilt = Mathf.Abs(Mathf.Clamp(Custom.AimFromOneVectorToAnother(new Vector2(0f, 0f), (upper - lower).normalized), -22.5f, 22.5f));
                // The spear sits 60% of the way from lower to upper and is shifted sideways by
                // (7.5 ∓ 0.25) × flip × InverseLerp(22.5, 0, tilt). Upright with flip 1, slot 0
                // sits 7.25 and slot 1 sits 7.75 units out. At a tilt of 22.5 or more, both sit on
                // the axis.
                spears[i].firstChunk.MoveFromOutsideMyUpdate(eu, Vector2.Lerp(lower, upper, 0.6f) -
                                                                     Custom.PerpendicularVector(lower, upper) * (7.5f + ( i  == 0 ? -0.25f : 0.25f)) * 
                                                                     this.flip * Mathf.InverseLerp(22.5f, 0f, tilt));
                // Matching the body velocity and zeroing spin keeps the spear from drifting
                // between frames.
                spears[i].firstChunk.vel = owner.mainBodyChunk.vel;
                spears[i].rotationSpeed = 0f;
            }
        }
        /// <summary>
        /// Moves the spear from the lowest filled slot into the lowest empty hand. It does nothing
        /// when no slot is filled, when no hand is free, or when any held object is BigOneHand or
        /// heavier.
        /// </summary>
        public void SpearToHand(bool eu)
        {
            int slot = OccIndex();
            if (slot == -1)
                return;
            for (int j = 0; j < 2; j++)
            {
                if (owner.grasps[j] != null && owner.Grabability(owner.grasps[j].grabbed) >= Player.ObjectGrabability.BigOneHand)
                {
                    return;
                }
            }
            int hand = -1;
            for (int l = 0; l < 2 && hand == -1; l++)
            {
                if (owner.grasps[l] == null)
                {
                    hand = l;
                }
            }
            if (hand != -1)
            {
                // The spear is placed at the drawn hand before the grab, when hand graphics exist.
                if (owner.graphicsModule is PlayerGraphics pg)
                    spears[slot].firstChunk.MoveFromOutsideMyUpdate(eu, pg.hands[hand].pos);
                owner.SlugcatGrab(spears[slot], hand);
                spears[slot] = null;
                interactionLocked = true;
                // 20 frames of noPickUpOnRelease keep the player from picking something up when
                // pick-up is released.
                owner.noPickUpOnRelease = 20;
                owner.room.PlaySound(SoundID.Slugcat_Pick_Up_Spear, owner.mainBodyChunk);
                if (abstractSticks[slot] != null)
                {
                    abstractSticks[slot].Deactivate();
                    abstractSticks[slot] = null;
                }
            }
        }
        /// <summary>
        /// Stores the given spear in the lowest free back slot, freeing whichever hand held it. It
        /// returns early when both slots are full.
        /// </summary>
        public void SpearToBack(Spear spear)
        {
            int slot = FreeIndex();
            if (slot == -1)
                return;
            for (int j = 0; j < 2; j++)
            {
                if (owner.grasps[j] != null && owner.grasps[j].grabbed == spear)
                {
                    owner.ReleaseGrasp(j);
                    break;
                }
            }
            spears[slot] = spear;
            spears[slot].ChangeMode(Weapon.Mode.OnBack);
            interactionLocked = true;
            owner.noPickUpOnRelease = 20;
            owner.room.PlaySound(SoundID.Slugcat_Stash_Spear_On_Back, owner.mainBodyChunk);
            // Any leftover link in the slot is deactivated before a new stick ties the player's
            // and the spear's abstract objects together.
            if (abstractSticks[slot] != null)
                abstractSticks[slot].Deactivate();
            abstractSticks[slot] = new Player.AbstractOnBackStick(owner.abstractPhysicalObject, spear.abstractPhysicalObject);
        }
        /// <summary>
        /// Returns the lowest empty slot, or -1. With spears[0] null and spears[1] set, it returns
        /// 0, while OccIndex returns 1.
        /// </summary>
        public int FreeIndex()
        {
            for (int i = 0; i < 2; i++)
                if (spears[i] == null)
                    return i;
            return -1;
        }

        public int OccIndex()
        {
            for (int i = 0; i < 2; i++)
                if (spears[i] != null)
                    return i;
            return -1;
        }

        /// <summary>
        /// Releases every stored spear as a free weapon, moving at the body's velocity plus a
        /// random direction scaled by up to 3. It expects each filled slot to hold a stick, as
        /// SpearToBack creates.
        /// </summary>
        public void DropSpear()
        {
            for (int i = 0;i < spears.Length; i++)
            {
                if (spears[i] != null)
                {
                    spears[i].firstChunk.vel = owner.mainBodyChunk.vel + Custom.RNV()  * 3f * UnityEngine.Random.value;
                    spears[i].ChangeMode(Weapon.Mode.Free);
                    spears[i] = null;
                    
                    abstractSticks[i].Deactivate();
                    abstractSticks[i] = null;
                }
            }
        }
    }
}
