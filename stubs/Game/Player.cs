// Stand-in for the game (Rain World): the player (a tick of input, movement, jumping, grabbing,
// swallowing, crafting and throwing), its input source, and its graphics with sprites 0 to 11.
using System;
using RWCustom;
using UnityEngine;

/// <summary>The controllers: the host sets what each player holds this tick.</summary>
public static class RWInput
{
    public static Player.InputPackage[] next = new Player.InputPackage[4];
    public static Player.InputPackage PlayerInput(int playerNumber) => next[playerNumber];
}

public class Player : Creature
{
    public struct InputPackage
    {
        public int x, y;
        public bool jmp, pckp, thrw;
    }

    public enum AnimationIndex { None, HangFromBeam, SurfaceSwim, LedgeCrawl, ClimbOnBeam, AntlerClimb, VineGrab, ZeroGPoleGrab, HangUnderVerticalBeam }
    public enum BodyModeIndex { Default, Stand, Crouch, Crawl, CorridorClimb, ClimbIntoShortCut, WallClimb, Swimming, ZeroG, ClimbingOnBeam }
    public enum ObjectGrabability { CantGrab, OneHand, BigOneHand, TwoHands, Drag }

    public class AbstractOnBackStick : AbstractPhysicalObject.AbstractObjectStick
    {
        public AbstractOnBackStick(AbstractPhysicalObject player, AbstractPhysicalObject item) : base(player, item) { }
    }

    public class SlugOnBack
    {
        public Player slugcat;
        public bool HasASlug => slugcat != null;
        public void SlugToBack(Player player) => slugcat = player;
    }

    public InputPackage[] input = new InputPackage[2];
    public SlugcatStats slugcatStats;
    public int playerNumber, foodInStomach;
    public int canJump, wantToJump, flipDirection = 1, noPickUpOnRelease, swallowAndRegurgitateCounter, dangerGraspTime;
    public AnimationIndex animation;
    public BodyModeIndex bodyMode;
    public bool standing, craftingObject;
    public float aerobicLevel;
    public Grasp dangerGrasp;
    public AbstractPhysicalObject objectInStomach;
    public PhysicalObject pickUpCandidate;
    public SlugOnBack slugOnBack;

    public Player(AbstractCreature abstractCreature, World world) : base(abstractCreature, world)
    {
        slugcatStats = world.game.session.characterStats;
        bodyChunks = new[] { new BodyChunk(this, 9f, 0.35f), new BodyChunk(this, 8f, 0.35f) };
        grasps = new Grasp[2];
    }

    public bool isRivulet => slugcatStats.name == SlugcatStats.Name.Rivulet;
    public int FoodInStomach => foodInStomach;
    public int MaxFoodInStomach => slugcatStats.maxFood;
    public Vector2 DangerPos => mainBodyChunk.pos;
    public float EffectiveRoomGravity => room.gravity;
    /// <summary>
    /// Always 0 in this stub, so the player never counts as under water, unlike the game's player,
    /// which works this out from the room's water level.
    /// </summary>
    public float Submersion => 0f;
    public bool CanPutSlugToBack => slugOnBack != null && !slugOnBack.HasASlug;

    public void SubtractFood(int sub) => foodInStomach = Math.Max(0, foodInStomach - sub);
    public void AerobicIncrease(float f) => aerobicLevel = Mathf.Min(1f, aerobicLevel + f / 9f);
    /// <summary>
    /// Always false in this stub, unlike the game's player, which decides from the candidate
    /// whether it may go on the back.
    /// </summary>
    public bool CanIPutDeadSlugOnBack(Player pickUpCandidate) => false;
    /// <summary>
    /// Always white in this stub, unlike the game's player, which returns its own body colour.
    /// </summary>
    public Color ShortCutColor() => Color.white;

    public override void InitiateGraphicsModule() => graphicsModule ??= new PlayerGraphics(this);
    public override void GraphicsModuleUpdated(bool actuallyViewed, bool eu) { }

    /// <summary>A tick: input, UpdateMSC, movement, grabbing, throwing, then the body's physics.</summary>
    public override void Update(bool eu)
    {
        input[1] = input[0];
        input[0] = Consious ? RWInput.PlayerInput(playerNumber) : default;
        if (input[0].x != 0) flipDirection = input[0].x;
        if (input[0].jmp && !input[1].jmp) wantToJump = 5;
        else if (wantToJump > 0) wantToJump--;
        dangerGraspTime = dangerGrasp == null ? 0 : dangerGraspTime + 1;
        if (dangerGraspTime > 60 && !dead) Die();

        UpdateMSC();
        MovementUpdate(eu);
        pickUpCandidate = PickupCandidate(8f);
        GrabUpdate(eu);
        if (input[0].thrw && !input[1].thrw)
            for (int i = 0; i < 2; i++)
                if (grasps[i]?.grabbed is Weapon)
                {
                    ThrowObject(i, eu);
                    break;
                }

        base.Update(eu);
        BodyChunk body = bodyChunks[0], hips = bodyChunks[1];
        if (hips.onFloor && (bodyMode == BodyModeIndex.Stand || bodyMode == BodyModeIndex.Crouch))
        {
            body.pos = hips.pos + new Vector2(0, standing ? 17f : 10f);
            body.vel.y = 0;
        }
        else
        {
            Vector2 dir = body.pos - hips.pos;
            float dist = dir.magnitude;
            if (dist > 0) { Vector2 fix = dir / dist * (dist - 17f) * 0.5f; body.pos -= fix; hips.pos += fix; }
        }
        if (body.onFloor || hips.onFloor) canJump = 5;
        else if (canJump > 0) canJump--;
        for (int i = 0; i < 2; i++)
            grasps[i]?.grabbed.firstChunk.MoveFromOutsideMyUpdate(eu, graphicsModule is PlayerGraphics pg ? pg.hands[i].pos : mainBodyChunk.pos);
        abstractCreature.pos = room.GetWorldCoordinate(mainBodyChunk.pos);
    }

    /// <summary>What the downloadable content adds to a tick; nothing here.</summary>
    public virtual void UpdateMSC() { }

    /// <summary>On the floor: stands or crouches (y=-1), walks, and jumps on a jump press unless crouched.</summary>
    public virtual void MovementUpdate(bool eu)
    {
        if (canJump > 0 && Consious)
        {
            bool crouch = input[0].y < 0;
            bodyMode = crouch ? BodyModeIndex.Crouch : BodyModeIndex.Stand;
            standing = !crouch;
            animation = AnimationIndex.None;
            bodyChunks[0].vel.x += input[0].x * 1.5f;
            bodyChunks[1].vel.x += input[0].x * 1.5f;
            if (wantToJump > 0 && !crouch) Jump();
        }
        else
        {
            bodyMode = BodyModeIndex.Default;
            standing = false;
        }
    }

    public virtual void Jump()
    {
        bodyChunks[0].vel.y = 8f;
        bodyChunks[1].vel.y = 7f;
        canJump = 0;
        wantToJump = 0;
        standing = false;
        bodyMode = BodyModeIndex.Default;
    }

    public override void Die() => base.Die();

    /// <summary>
    /// Holding pick-up: crafts (local 1), swallows a held object (local 6 is its grasp, -1 for none) or
    /// brings the stomach's object up, each after 40 ticks. A new press grabs the pick-up candidate.
    /// </summary>
    public virtual void GrabUpdate(bool eu)
    {
        int freeHand = FreeHand();
        bool craft = false;
        bool regurgitate = false;
        int limit = 40;
        int i;
        AbstractPhysicalObject stomach = objectInStomach;
        int swallow = -1;
        if (input[0].pckp)
        {
            if (ModManager.MSC && craftingObject)
                craft = true;
            for (i = 0; i < 2 && !craft && stomach == null; i++)
                if (grasps[i]?.grabbed is Rock)
                    swallow = i;
            regurgitate = !craft && swallow == -1 && stomach != null && freeHand != -1;
            if (craft || swallow > -1 || regurgitate)
            {
                swallowAndRegurgitateCounter++;
                if (swallowAndRegurgitateCounter > limit)
                {
                    swallowAndRegurgitateCounter = 0;
                    if (craft) SpitUpCraftedObject();
                    else if (swallow > -1) SwallowObject(swallow);
                    else Regurgitate();
                }
            }
            else
                swallowAndRegurgitateCounter = 0;
        }
        else
            swallowAndRegurgitateCounter = 0;

        if (input[0].pckp && !input[1].pckp && pickUpCandidate != null)
        {
            if (Grabability(pickUpCandidate) == ObjectGrabability.TwoHands)
                for (i = 0; i < 2; i++)
                    if (grasps[i] != null) ReleaseGrasp(i);
            freeHand = FreeHand();
            if (freeHand == -1 || Grabability(pickUpCandidate) == ObjectGrabability.CantGrab)
                return;
            if (pickUpCandidate is PlayerCarryableItem item)
                item.PickedUp(this);
            else
                room.PlaySound(SoundID.Slugcat_Pick_Up_Creature, pickUpCandidate.firstChunk, false, 1f, 1f);
            SlugcatGrab(pickUpCandidate, freeHand);
            noPickUpOnRelease = 20;
        }
    }

    /// <summary>No crafting recipes exist without the downloadable content: nothing is spat up.</summary>
    public virtual void SpitUpCraftedObject() { }

    public virtual void SwallowObject(int grasp)
    {
        if (grasp < 0 || grasps[grasp] == null) return;
        AbstractPhysicalObject obj = grasps[grasp].grabbed.abstractPhysicalObject;
        objectInStomach = obj;
        ReleaseGrasp(grasp);
        obj.realizedObject.RemoveFromRoom();
        objectInStomach.Room.RemoveEntity(objectInStomach);
        objectInStomach = obj;
        room.PlaySound(SoundID.Slugcat_Swallow_Item, mainBodyChunk);
    }

    public virtual void Regurgitate()
    {
        if (objectInStomach == null) return;
        objectInStomach.pos = abstractCreature.pos;
        room.abstractRoom.AddEntity(objectInStomach);
        objectInStomach.RealizeInRoom();
        objectInStomach.realizedObject.firstChunk.HardSetPosition(mainBodyChunk.pos);
        if (FreeHand() != -1) SlugcatGrab(objectInStomach.realizedObject, FreeHand());
        objectInStomach = null;
        room.PlaySound(SoundID.Slugcat_Regurgitate_Item, mainBodyChunk);
    }

    public void ThrowObject(int grasp, bool eu)
    {
        var weapon = (Weapon)grasps[grasp].grabbed;
        ReleaseGrasp(grasp);
        weapon.firstChunk.HardSetPosition((bodyChunks[0].pos + bodyChunks[1].pos) / 2f + new Vector2(flipDirection * 10f, 0));
        weapon.Thrown(this, new Vector2(flipDirection, 0));
        room.PlaySound(SoundID.Slugcat_Throw_Spear, mainBodyChunk);
    }

    public int FreeHand()
    {
        for (int i = 0; i < grasps.Length; i++)
            if (grasps[i] == null) return i;
        return -1;
    }

    public ObjectGrabability Grabability(PhysicalObject obj) =>
        obj is Creature && obj is not Fly ? ObjectGrabability.TwoHands : obj is PlayerCarryableItem or Fly ? ObjectGrabability.OneHand : ObjectGrabability.CantGrab;

    public bool CanIPickThisUp(PhysicalObject obj) =>
        obj is PlayerCarryableItem && obj.grabbedBy.Count == 0 && !(obj is Weapon weapon && weapon.mode != Weapon.Mode.Free);

    public void SlugcatGrab(PhysicalObject obj, int graspUsed)
    {
        if (obj is Weapon weapon) weapon.ChangeMode(Weapon.Mode.Carried);
        Grab(obj, graspUsed);
    }

    public override void ReleaseGrasp(int grasp)
    {
        if (grasps[grasp]?.grabbed is Weapon weapon && weapon.mode == Weapon.Mode.Carried) weapon.ChangeMode(Weapon.Mode.Free);
        base.ReleaseGrasp(grasp);
    }

    /// <summary>The closest item within reach.</summary>
    public virtual PhysicalObject PickupCandidate(float favorSpears)
    {
        PhysicalObject best = null;
        for (int i = 0; i < room.physicalObjects[0].Count; i++)
        {
            PhysicalObject obj = room.physicalObjects[0][i];
            if (CanIPickThisUp(obj) && Custom.DistLess(mainBodyChunk.pos, obj.firstChunk.pos, obj.firstChunk.rad + 40f)
                && (best == null || Vector2.Distance(mainBodyChunk.pos, obj.firstChunk.pos) < Vector2.Distance(mainBodyChunk.pos, best.firstChunk.pos)))
                best = obj;
        }
        return best;
    }
}

public class BodyPart
{
    public Vector2 pos, lastPos;
}

public class SlugcatHand : BodyPart { }

public class TailSegment : BodyPart
{
    public float rad, connectionRad;
    public TailSegment connectedSegment;
    /// <summary>
    /// The last four arguments are ignored in this stub, unlike the game's tail segments, which use
    /// them for their friction and their pull on the previous segment.
    /// </summary>
    public TailSegment(GraphicsModule ow, float rad, float connectionRad, TailSegment connectedSegment, float surfaceFric, float airFriction, float affectPrevious, bool pullInPreviousPosition)
    {
        this.rad = rad;
        this.connectionRad = connectionRad;
        this.connectedSegment = connectedSegment;
    }
}

public class LightSource
{
    public Vector2 pos;
    public Color color;
    public LightSource(Vector2 initPos, bool environmentalLight, Color color, UpdatableAndDeletable tiedToObject) { pos = initPos; this.color = color; }
}

/// <summary>
/// Sprites: 0 body, 1 hips, 2 tail mesh, 3 head, 4 legs, 5 and 6 arms, 7 and 8 terrain hands,
/// 9 face, 10 light, 11 mark.
/// </summary>
public class PlayerGraphics : GraphicsModule
{
    public Player player;
    public TailSegment[] tail = new TailSegment[4];
    public SlugcatHand[] hands = { new(), new() };
    public BodyPart head = new();
    public Vector2[,] drawPositions = new Vector2[2, 2];
    public LightSource lightSource;

    public PlayerGraphics(PhysicalObject ow) : base(ow)
    {
        player = ow as Player;
        for (int i = 0; i < tail.Length; i++)
            tail[i] = new TailSegment(this, 6f - i, 7f, i == 0 ? null : tail[i - 1], 0.85f, 1f, 0.5f, true);
        lightSource = new LightSource(player.mainBodyChunk.pos, false, Color.white, player);
    }

    /// <summary>
    /// Always false in this stub, unlike the game's player graphics, which report whether the
    /// player is drawn as a pup.
    /// </summary>
    public bool RenderAsPup => false;

    public override void Update()
    {
        for (int i = 0; i < 2; i++)
        {
            drawPositions[i, 1] = drawPositions[i, 0];
            drawPositions[i, 0] = player.bodyChunks[i].pos;
            hands[i].lastPos = hands[i].pos;
            hands[i].pos = drawPositions[0, 0] + new Vector2(i == 0 ? -8f : 8f, -6f);
        }
        head.pos = drawPositions[0, 0] + Custom.DirVec(drawPositions[1, 0], drawPositions[0, 0]) * 5f;
        Vector2 prev = drawPositions[1, 0];
        foreach (var segment in tail)
        {
            segment.lastPos = segment.pos;
            segment.pos = prev + Custom.DirVec(prev, segment.pos + new Vector2(0, -1f)) * segment.connectionRad;
            prev = segment.pos;
        }
        lightSource.pos = player.mainBodyChunk.pos;
    }

    public override void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
    {
        sLeaser.sprites = new FSprite[12];
        var tris = new TriangleMesh.Triangle[tail.Length * 2];
        for (int k = 0; k < tail.Length; k++)
        {
            tris[2 * k] = new(2 * k, 2 * k + 1, 2 * k + 2);
            tris[2 * k + 1] = new(2 * k + 1, 2 * k + 2, 2 * k + 3);
        }
        sLeaser.sprites[0] = new FSprite("BodyA");
        sLeaser.sprites[1] = new FSprite("HipsA");
        sLeaser.sprites[2] = new TriangleMesh("Futile_White", tris, false);
        sLeaser.sprites[3] = new FSprite("HeadA0");
        sLeaser.sprites[4] = new FSprite("LegsA0");
        sLeaser.sprites[5] = new FSprite("PlayerArm0");
        sLeaser.sprites[6] = new FSprite("PlayerArm0");
        sLeaser.sprites[7] = new FSprite("OnTopOfTerrainHand");
        sLeaser.sprites[8] = new FSprite("OnTopOfTerrainHand");
        sLeaser.sprites[9] = new FSprite("FaceA0");
        sLeaser.sprites[10] = new FSprite("Futile_White");
        sLeaser.sprites[11] = new FSprite("pixel");
        AddToContainer(sLeaser, rCam, null);
    }

    public override void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContainer)
    {
        newContainer ??= rCam.ReturnFContainer("Midground");
        foreach (var sprite in sLeaser.sprites)
            newContainer.AddChild(sprite);
    }

    public override void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
    {
        Vector2 body = Vector2.Lerp(drawPositions[0, 1], drawPositions[0, 0], timeStacker) - camPos;
        Vector2 hips = Vector2.Lerp(drawPositions[1, 1], drawPositions[1, 0], timeStacker) - camPos;
        sLeaser.sprites[0].SetPosition(body);
        sLeaser.sprites[1].SetPosition(hips);
        sLeaser.sprites[3].SetPosition(head.pos - camPos);
        sLeaser.sprites[4].SetPosition(hips + new Vector2(0, -5f));
        for (int i = 0; i < 2; i++)
        {
            sLeaser.sprites[5 + i].SetPosition(hands[i].pos - camPos);
            sLeaser.sprites[7 + i].SetPosition(hands[i].pos - camPos);
        }
        sLeaser.sprites[9].SetPosition(head.pos - camPos);
        sLeaser.sprites[10].SetPosition(head.pos - camPos);
        sLeaser.sprites[11].SetPosition(head.pos - camPos + new Vector2(0, 10f));
        var mesh = (TriangleMesh)sLeaser.sprites[2];
        Vector2 prev = hips;
        for (int k = 0; k <= tail.Length; k++)
        {
            Vector2 p = k == 0 ? hips : tail[k - 1].pos - camPos;
            Vector2 perp = Custom.PerpendicularVector(p - prev) * (k == 0 ? 4f : tail[k - 1].rad);
            mesh.MoveVertice(2 * k, p - perp);
            mesh.MoveVertice(2 * k + 1, p + perp);
            prev = p;
        }
    }
}
