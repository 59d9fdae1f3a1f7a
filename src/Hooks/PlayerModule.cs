/*
 * Keeps per-player state and behaviour behind a weak reference to the player, so each method first
 * checks that the player still exists and otherwise does nothing or returns false or null. Update
 * shares state with Jump. It drives the spike ability, which uses a press latch and a 160-step
 * cooldown, and the charged jump, whose counter Update builds while jump is held and Jump spends
 * as extra upward speed. Update also turns any danger grasp into an explosion and a forced
 * release. CanBeCrafted and SpitUpCraftedObject swap a held spear for a new fire-flagged spear at
 * the cost of one food pip. GrabUpdate and PickupCandidate replace the pick-up choice so a spear
 * can go straight onto the back.
 */
using BepInEx;
using MonoMod.Utils;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using RWCustom;
using UnityEngine;
using TheGrimm.Abilities;
using TheGrimm.Objects;
using Debug = UnityEngine.Debug;

namespace TheGrimm.Hooks
{
    public class PlayerModule
    {
		public int preventGrabs;

		// Jump and Drag
		public bool isFlying;
		/// <summary>
		/// Set to -1 by StopFlight and to 0 by InitiateFlight; nothing in this class advances it.
		/// </summary>
		public int flightTime;
		/// <summary>
		/// Fixed in the constructor to 0.05, 12 and 30 for this and the next two fields.
		/// </summary>
		public readonly float acceleration;
		public readonly float wingSpeed;
		public readonly float upFlightTime;
		public int preventFlight;
		/// <summary>
		/// Base sprite index for the wings; WingSprite adds the side to it.
		/// </summary>
		public int wingSprite;
		/// <summary>
		/// when you hit the ground, how long your flutters last
		/// </summary>
		public float flutterTimeAdd;

		/// <summary>
		/// Determines whether the wings are fully spread out or at an angle
		/// </summary>
		public bool spreadWings;
		/// <summary>
		/// When you stop flying, whether you fold up your wings
		/// </summary>
		public bool foldUpWings;
		public float ax = 0;
		public float ay = 0;
		/// <summary>
		/// How long you should be able to hold the jump button
		/// </summary>
		public int superJumpCounter;
		/// <summary>
		/// Set to 60 in the constructor; Update fires the charged jump only once superJumpCounter
		/// has reached it.
		/// </summary>
		public int superJumpTime;

		/// <summary>
		/// Counts how many times PreventDie has run for this player.
		/// </summary>
		public int dieCount = 0;

		/// <summary>
		/// Determines whether you should try to input the ability
		/// </summary>
		private bool spikePressed;
		/// <summary>
		/// Cooldown shared by Update and Jump: it is set to 160 when spikes spawn and lowered by
		/// one per Update, so a new spawn needs 160 Update calls.
		/// </summary>
		private int spikeCdCounter = 0;
		/// <summary>
		/// The value -1 tells a stopped flight apart from one that has just begun at 0.
		/// </summary>
		public void StopFlight()
		{
			flightTime = -1;
			isFlying = false;
		}
		/// <summary>
		/// Works on the module passed in rather than on this instance. Holding down cancels the
		/// start; otherwise the player is put in default body mode with no animation, and a pending
		/// jump is cleared before flight starts at time 0.
		/// </summary>
		public void InitiateFlight(Player self, PlayerModule module)
		{

			if (self.input[0].y < 0)
			{
				return;
			}

			self.bodyMode = Player.BodyModeIndex.Default;
			self.animation = Player.AnimationIndex.None;
			self.wantToJump = 0;

			module.flightTime = 0;
			module.isFlying = true;
		}
		/// <summary>
		/// Flight can continue only when preventFlight is 0, canJump is not positive, and the
		/// player is conscious and not stunned. The player must also be in none of the listed
		/// crawling, climbing, swimming or hanging modes and animations.
		/// </summary>
		public bool CanSustainFlight(Player self, PlayerModule module)
		{
			return module.preventFlight == 0 && self.canJump <= 0 && self.Consious && !self.Stunned && self.bodyMode != Player.BodyModeIndex.Crawl && self.bodyMode != Player.BodyModeIndex.CorridorClimb
				&& self.bodyMode != Player.BodyModeIndex.ClimbIntoShortCut && self.bodyMode != Player.BodyModeIndex.WallClimb && self.bodyMode != Player.BodyModeIndex.Swimming && self.animation != Player.AnimationIndex.HangFromBeam
				&& self.animation != Player.AnimationIndex.ClimbOnBeam && self.animation != Player.AnimationIndex.AntlerClimb && self.animation != Player.AnimationIndex.VineGrab
				&& self.animation != Player.AnimationIndex.ZeroGPoleGrab && self.animation != Player.AnimationIndex.HangUnderVerticalBeam;
		}

		/// <summary>
		/// Sprite index of one wing: with wingSprite 12, side 0 gives 12 and side 1 gives 13.
		/// </summary>
		public int WingSprite(int side)
		{
			return wingSprite + side;
		}
		/// <summary>
		/// Weak, so the module does not keep a removed player alive; each method bails out when the
		/// target is gone.
		/// </summary>
		private System.WeakReference<Player> playerRef;
		private SpearsOnBack onBack;
		/// <summary>
		/// Marks the player's abstract creature tentacle-immune and creates the spear-on-back
		/// holder, which receives this module.
		/// </summary>
		public PlayerModule(Player player)
        {
			playerRef = new(player);
			player.abstractCreature.tentacleImmune = true;
			acceleration = 0.05f;
			wingSpeed = 12f;
			upFlightTime = 30f;
			onBack = new SpearsOnBack(this);
			superJumpTime = 60;
		}
        /// <summary>
        /// Order matters here. The back holder updates first, a danger grasp is resolved before
        /// input is read, and the cooldown drops after the spike check, so a spawn on this call
        /// leaves it at 159.
        /// </summary>
        public void Update()
        {
			if (!playerRef.TryGetTarget(out Player player)) return;
			onBack.Update(false);
			// A grab by a dangerous creature never holds: PreventDie sets off the blast at the
			// player, then the grabber is made to let go and the grasp is cleared.
			if (player.dangerGrasp != null)
			{
				PreventDie();
				player.dangerGrasp.grabber.ReleaseGrasp(player.dangerGrasp.graspUsed);
				player.dangerGrasp = null;
			}
			if (player.room != null)
			{
				// Spikes need a jump request together with the pick-up button and a cooldown of 0.
				// spikePressed latches so one press spawns at most one set, placed 20 units above
				// DangerPos.
				if (player.wantToJump > 0 && player.input[0].pckp)
				{

					if (!spikePressed)
					{

						if (spikeCdCounter == 0)
						{
							spikeCdCounter = 160;
							player.room.AddObject(new Spikes(player, player.room, player.DangerPos + new Vector2(0, 20)));
						}
						spikePressed = true;
					}

				}
			}
            // The latch reopens as soon as either the jump request or the pick-up button is let
            // go.
            if (player.wantToJump <= 0 || !player.input[0].pckp)
            {
				spikePressed = false;
            }

			if (spikeCdCounter > 0) spikeCdCounter--;
			// While jump is held with canJump above 0, the counter grows up to superJumpTime + 1
			// (61). Letting go with the counter at least superJumpTime, while canJump is still
			// positive, calls player.Jump. Any other case, such as letting go early or losing
			// canJump, resets the counter to 0.
			if (player.input[0].jmp && player.canJump > 0)
			{
				if (superJumpCounter <= superJumpTime)
				{
					superJumpCounter++;
				}
			}
			else if (!player.input[0].jmp && superJumpCounter >= superJumpTime && player.canJump > 0)
			{
				player.Jump();
			}
            else
            {
				superJumpCounter = 0;
            }
		}
		/// <summary>
		/// Runs the same spike check as Update, sharing its latch and cooldown. The stored charge
		/// then adds half the counter to the first chunk's upward speed and 1 to the second, and
		/// the counter drops by one; a counter of 61 adds 30.5.
		/// </summary>
		public void Jump()
        {
			if(!playerRef.TryGetTarget(out Player player)) return;
			if (player.input[0].pckp)
			{

				if (!spikePressed)
				{

					if (spikeCdCounter == 0)
					{
						spikeCdCounter = 160;
						player.room.AddObject(new Spikes(player, player.room, player.DangerPos + new Vector2(0, 20)));
					}
					spikePressed = true;
				}

			}
			if (superJumpCounter > 0)
			{
				player.bodyChunks[0].vel.y += .5f * superJumpCounter;
				player.bodyChunks[1].vel.y += 1f;
				superJumpCounter--;

			}
		}
		/// <summary>
		/// Counts the save and lets the graphics module run its own PreventDie when one is
		/// registered for this player's graphics. It then fills the room at DangerPos with an
		/// explosion, red and white lights, spikes, a shock wave, screen shake and a bomb sound.
		/// </summary>
		public void PreventDie()
        {
			if(!playerRef.TryGetTarget(out Player self)) return;
			dieCount++;
				if (PlayerGraphicsHooks.modules.TryGetValue(self.graphicsModule as PlayerGraphics, out PlayerGraphicsModule module))
				{
					module.PreventDie();
				}

				self.room.AddObject(new Explosion(self.room, self, self.DangerPos, 10, 200f, 6.2f, 2f, 280f, 0f, self, 0.7f, 0f, 1f));
				self.room.AddObject(new Explosion.ExplosionLight(self.DangerPos, 280f, 1f, 7, Color.red));
				self.room.AddObject(new Explosion.ExplosionLight(self.DangerPos, 230f, 1f, 3, Color.white));
				self.room.AddObject(new ExplosionSpikes(self.room, self.DangerPos, 14, 30f, 9f, 7f, 170f, Color.red));
				self.room.AddObject(new ShockWave(self.DangerPos, 330f, 0.045f, 5, false));
				self.room.ScreenMovement(self.DangerPos, default, 1.3f);
				self.room.PlaySound(SoundID.Bomb_Explode, self.DangerPos);
            Plugin.Log("Prevent Die!");
        }

		/// <summary>
		/// A player short of full food cannot craft while holding anything edible. Otherwise
		/// crafting needs at least one food pip plus a spear that is neither explosive nor a
		/// FireSpear in the main hand. An off-hand spear counts only when the main hand is empty
		/// and nothing is stored in the stomach.
		/// </summary>
		public bool CanBeCrafted(Player self)
        {
			if(self.FoodInStomach != self.MaxFoodInStomach)
            {
				foreach (var item in self.grasps)
				{
					if((item?.grabbed as IPlayerEdible)?.Edible ?? false)
                    {
						return false;
                    }
				}
            }
            if (self.FoodInStomach > 0)
            {
				var grasps = self.grasps;
				// Only a spear in the main hand qualifies; explosive and fire spears do not. An
				// electric spear qualifies too: a charged one shocks instead of changing.
				if (grasps[0]?.grabbed is Spear spear1 && !spear1.abstractSpear.explosive && spear1 is not FireSpear)
				{
					return true;
				}
				else if(grasps[0] == null)
                {
					if(grasps[1]?.grabbed is Spear spear && !spear.abstractSpear.explosive && spear is not FireSpear)
                    {
						return self.objectInStomach == null;
                    }
                }

            }
			return false;
        }

		/// <summary>
		/// Acts on the first grasp, main hand first, that holds a non-explosive spear.
		/// </summary>
		public bool SpitUpCraftedObject()
		{
			if (!playerRef.TryGetTarget(out Player self)) return false;
			for (int i = 0; i < self.grasps.Length; i++)
			{
				if(self.grasps[i] != null)
				{
					AbstractPhysicalObject apo = self.grasps[i].grabbed.abstractPhysicalObject;
					if (apo.type == AbstractPhysicalObject.AbstractObjectType.Spear && apo is AbstractSpear spear && !spear.explosive)
					{
						// A charged electric spear is not changed. Instead the player gets a
						// flash, a zap sound, an underwater shock when more than half submerged,
						// and a 200-step stun, and true is returned with no food spent.
						if(spear.electric && spear.electricCharge > 0)
                        {
							self.room.AddObject(new ZapCoil.ZapFlash(self.firstChunk.pos, 10f));
							self.room.PlaySound(SoundID.Zapper_Zap, self.firstChunk.pos, 1f, 1.5f + UnityEngine.Random.value * 1.5f);
							if (self.Submersion > 0.5f)
							{
								self.room.AddObject(new UnderwaterShock(self.room, null, self.firstChunk.pos, 10, 800f, 2f, self, new Color(0.8f, 0.8f, 1f)));
							}
							self.Stun(200);
							self.room.AddObject(new CreatureSpasmer(self, false, 200));
							return true;
						}
						self.ReleaseGrasp(i);
						spear.realizedObject.RemoveFromRoom();
						self.room.abstractRoom.RemoveEntity(apo);
						// The new spear is built with the two-bool constructor, which SpearHooks
						// tags. It is flagged as fire before it is realized, so realizing yields a
						// FireSpear.
						AbstractSpear fireSpear = new(self.room.world, null, self.abstractCreature.pos, self.room.game.GetNewID(), false, false);
						fireSpear.SetFire();
						self.room.abstractRoom.AddEntity(fireSpear);
						fireSpear.RealizeInRoom();
						// If no hand is free, the fire spear stays loose in the room.
						if (self.FreeHand() != -1)
						{
							self.SlugcatGrab(fireSpear.realizedObject, self.FreeHand());
						}
						// Food is spent even when the new spear could not be grabbed.
						self.SubtractFood(1);
						return true;
					}
				}
			}
			return false;
        }

		/// <summary>
		/// Determines whether you can place a spear on your back
		/// </summary>
		/// 
		/// <returns>True if you can place it on the back, false otherwise</returns>
		public bool CanPutToBack(Player self)
		{
			// Needs a free back slot; when MSC or co-op is available, the player must also not
			// already carry a slug on the back.
			return onBack.FreeIndex() != -1 && (!(ModManager.MSC || ModManager.CoopAvailable) || self.slugOnBack == null || !self.slugOnBack.HasASlug);
		}
		/// <summary>
		/// Replaces the pick-up action and returns true whenever the player exists.
		/// </summary>
		public bool GrabUpdate()
        {
			if (!playerRef.TryGetTarget(out Player self)) return false;
			// A spear goes straight onto the back when both hands are full and a slot is free.
			if (self.pickUpCandidate is Spear candidate && CanPutToBack(self) && self.grasps[0] != null && self.grasps[1] != null)
            {
				Plugin.Log("obj straight to back");
				self.room.PlaySound(SoundID.Slugcat_Switch_Hands_Init, self.mainBodyChunk);
				onBack.SpearToBack(candidate);
			}
			else
            {
				// A player or pup goes onto the back, a dead one only if allowed. This happens
				// when one hand holds a player or something rated above BigOneHand while the other
				// hand is empty, or whenever the player is crawling.
				if (self.CanPutSlugToBack && self.pickUpCandidate is Player player && (!player.dead || self.CanIPutDeadSlugOnBack(player)) && (((self.grasps[0] != null && (self.Grabability(self.grasps[0].grabbed) > Player.ObjectGrabability.BigOneHand || self.grasps[0].grabbed is Player)) || (self.grasps[1] != null && (self.Grabability(self.grasps[1].grabbed) > Player.ObjectGrabability.BigOneHand || self.grasps[1].grabbed is Player))) && (self.grasps[0] == null || self.grasps[1] == null) || self.bodyMode == Player.BodyModeIndex.Crawl))
				{
					Plugin.Log("slugpup/player straight to back");
					self.room.PlaySound(SoundID.Slugcat_Switch_Hands_Init, self.mainBodyChunk);
					self.slugOnBack.SlugToBack(self.pickUpCandidate as Player);
				}
                else
                {
					// freeHands runs from 0 to 2, so freeHands < 4 is always true. Any two-handed
					// candidate therefore empties both hands.
					int freeHands = 0;

					for (int i = 0; i < 2; i++)
					{
						if (self.grasps[i] == null)
						{
							freeHands++;
						}
					}
					if (self.Grabability(self.pickUpCandidate) == Player.ObjectGrabability.TwoHands && freeHands < 4)
					{
						for (int j = 0; j < 2; j++)
						{
							if (self.grasps[j] != null)
							{
								self.ReleaseGrasp(j);
							}
						}
					}
					else if (freeHands == 0)
					{
						// Both hands are full here, so the first held Fly is dropped to make room;
						// if none is held, the next loop finds no empty hand and nothing is picked
						// up.
						for (int k = 0; k < 2; k++)
						{
							if (self.grasps[k] != null && self.grasps[k].grabbed is Fly)
							{
								self.ReleaseGrasp(k);
								break;
							}
						}
					}
					// The candidate goes into the first empty hand, main hand first.
					for (int l = 0; l < 2; l++)
					{
						if (self.grasps[l] == null)
						{
							if (self.pickUpCandidate is Creature)
							{
								self.room.PlaySound(SoundID.Slugcat_Pick_Up_Creature, self.pickUpCandidate.firstChunk, false, 1f, 1f);
							}
							else if (self.pickUpCandidate is PlayerCarryableItem)
							{
								// Runs from the end so each index stays valid if a release removes
								// its entry. Each current holder is told of the theft when it is
								// in the same room, and it is made to release in either case.
								for (int m = self.pickUpCandidate.grabbedBy.Count - 1; m >= 0; m--)
								{
									if (self.pickUpCandidate.grabbedBy[m].grabber.room == self.pickUpCandidate.grabbedBy[m].grabbed.room)
									{
										self.pickUpCandidate.grabbedBy[m].grabber.GrabbedObjectSnatched(self.pickUpCandidate.grabbedBy[m].grabbed, self);
									}
									else
									{
										Debug.Log("Item theft room mismatch? " + self.pickUpCandidate.grabbedBy[m].grabbed.abstractPhysicalObject);
									}
									self.pickUpCandidate.grabbedBy[m].grabber.ReleaseGrasp(self.pickUpCandidate.grabbedBy[m].graspUsed);
								}
								(self.pickUpCandidate as PlayerCarryableItem).PickedUp(self);
							}
							else
							{
								self.room.PlaySound(SoundID.Slugcat_Pick_Up_Misc_Inanimate, self.pickUpCandidate.firstChunk, false, 1f, 1f);
							}
							self.SlugcatGrab(self.pickUpCandidate, l);
							// Objects rated Drag or lower have their sprites brought to the front.
							if (self.pickUpCandidate.graphicsModule != null && self.Grabability(self.pickUpCandidate) <= Player.ObjectGrabability.Drag)
							{
								self.pickUpCandidate.graphicsModule.BringSpritesToFront();
							}
							break;
						}
					}
				}
			}
			return true;
		}
		/// <summary>
		/// Forwards graphics updates to the back holder.
		/// </summary>
		public void GraphicsModuleUpdated(bool actuallyViewed, bool eu)
        {
			onBack?.GraphicsModuleUpdated(actuallyViewed, eu);
        }

		/// <summary>
		/// Returns the eligible object with the lowest score, or null when none qualifies.
		/// </summary>
		public PhysicalObject PickupCandidate(float favorSpears)
        {
			if (!playerRef.TryGetTarget(out Player self)) return null;
			PhysicalObject physicalObject = null;
			float bestScore = float.MaxValue;
			for (int i = 0; i < self.room.physicalObjects.Length; i++)
			{
				for (int j = 0; j < self.room.physicalObjects[i].Count; j++)
				{
					PlayerCarryableItem playerCarryableItem = self.room.physicalObjects[i][j] as PlayerCarryableItem;
					// An eligible object is not forbidden to the player and lies within its radius
					// + 40 of the first chunk. It must also be within radius + 20 or in line of
					// sight, and pass CanIPickThisUp.
					if ((playerCarryableItem == null || playerCarryableItem.forbiddenToPlayer < 1) && Custom.DistLess(self.bodyChunks[0].pos, self.room.physicalObjects[i][j].bodyChunks[0].pos, self.room.physicalObjects[i][j].bodyChunks[0].rad + 40f) && (Custom.DistLess(self.bodyChunks[0].pos, self.room.physicalObjects[i][j].bodyChunks[0].pos, self.room.physicalObjects[i][j].bodyChunks[0].rad + 20f) || self.room.VisualContact(self.bodyChunks[0].pos, self.room.physicalObjects[i][j].bodyChunks[0].pos)) && self.CanIPickThisUp(self.room.physicalObjects[i][j]))
					{
						// The score starts as distance; spears lose favorSpears, and objects on
						// the side the player faces lose 10 more. Example: a spear 30 away in
						// front with favorSpears 15 scores 5 and beats a rock 12 away behind.
						float score = Vector2.Distance(self.bodyChunks[0].pos, self.room.physicalObjects[i][j].bodyChunks[0].pos);
						if (self.room.physicalObjects[i][j] is Spear)
						{
							score -= favorSpears;
						}
						// True when the object lies left and the player faces left, or lies right
						// and the player faces right.
						if (self.room.physicalObjects[i][j].bodyChunks[0].pos.x < self.bodyChunks[0].pos.x == self.flipDirection < 0)
						{
							score -= 10f;
						}
						// The comparison is strict, so on a tie the object found first keeps the
						// spot.
						if (score < bestScore)
						{
							physicalObject = self.room.physicalObjects[i][j];
							bestScore = score;
						}
					}
				}
			}
			return physicalObject;
		}

		/// <summary>
		/// Null once the player has been collected.
		/// </summary>
		public Player player
        {
			get
            {
				if (playerRef.TryGetTarget(out Player player)) return player;
				return null;
            }
        }
    
    }
}
