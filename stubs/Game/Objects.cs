// Stand-in for the game (Rain World): room objects, abstract objects and their save strings,
// body chunk physics, weapons that are thrown and hit, creatures that are hurt and die, and the
// short-lived effects that explosions and shocks add to a room.
using System;
using System.Collections.Generic;
using System.Globalization;
using RWCustom;
using UnityEngine;

public class UpdatableAndDeletable
{
    public Room room;
    public bool slatedForDeletetion;
    public virtual void Update(bool eu) { }
    public virtual void Destroy() => slatedForDeletetion = true;
    public void RemoveFromRoom() => room?.RemoveObject(this);
}

public class AbstractWorldEntity
{
    public World world;
    public WorldCoordinate pos;
    public EntityID ID;
    public AbstractRoom Room => world.GetAbstractRoom(pos);
}

public class AbstractPhysicalObject : AbstractWorldEntity
{
    public class AbstractObjectType : ExtEnum<AbstractObjectType>
    {
        public static readonly AbstractObjectType Creature = new("Creature", true);
        public static readonly AbstractObjectType Rock = new("Rock", true);
        public static readonly AbstractObjectType Spear = new("Spear", true);
        public AbstractObjectType(string value, bool register = false) : base(value, register) { }
    }

    public class AbstractObjectStick
    {
        public AbstractPhysicalObject A, B;
        public AbstractObjectStick(AbstractPhysicalObject A, AbstractPhysicalObject B)
        {
            this.A = A;
            this.B = B;
            A.stuckObjects.Add(this);
            B.stuckObjects.Add(this);
        }
        public void Deactivate()
        {
            A.stuckObjects.Remove(this);
            B.stuckObjects.Remove(this);
        }
    }

    public AbstractObjectType type;
    public PhysicalObject realizedObject;
    public List<AbstractObjectStick> stuckObjects = new();
    public string[] unrecognizedAttributes;

    public AbstractPhysicalObject(World world, AbstractObjectType type, PhysicalObject realizedObject, WorldCoordinate pos, EntityID ID)
    {
        this.world = world;
        this.type = type;
        this.realizedObject = realizedObject;
        this.pos = pos;
        this.ID = ID;
    }

    public virtual void Realize()
    {
        if (realizedObject != null) return;
        if (type == AbstractObjectType.Spear) realizedObject = new Spear(this, world);
        else if (type == AbstractObjectType.Rock) realizedObject = new Rock(this, world);
    }

    public void RealizeInRoom()
    {
        Realize();
        realizedObject?.PlaceInRoom(Room.realizedRoom);
    }
}

public class AbstractSpear : AbstractPhysicalObject
{
    public bool explosive, electric, needle;
    public int electricCharge, stuckInWallCycles;
    public float hue;

    public AbstractSpear(World world, Spear realizedObject, WorldCoordinate pos, EntityID ID, bool explosive)
        : base(world, AbstractObjectType.Spear, realizedObject, pos, ID)
    {
        this.explosive = explosive;
    }

    public AbstractSpear(World world, Spear realizedObject, WorldCoordinate pos, EntityID ID, bool explosive, float hue)
        : base(world, AbstractObjectType.Spear, realizedObject, pos, ID)
    {
        this.explosive = explosive;
        this.hue = hue;
    }

    public AbstractSpear(World world, Spear realizedObject, WorldCoordinate pos, EntityID ID, bool explosive, bool electric)
        : base(world, AbstractObjectType.Spear, realizedObject, pos, ID)
    {
        this.explosive = explosive;
        this.electric = electric;
        if (electric) electricCharge = 3;
    }

    /// <summary>The save string: ID, type, position, then the spear's fields 3 to 8.</summary>
    public override string ToString()
    {
        string text = string.Format(CultureInfo.InvariantCulture, "{0}<oA>{1}<oA>{2}<oA>{3}<oA>{4}<oA>{5}<oA>{6}<oA>{7}<oA>{8}",
            ID, type, pos.SaveToString(), stuckInWallCycles, explosive ? "1" : "0", hue, electric ? "1" : "0", electricCharge, needle ? "1" : "0");
        text = SaveState.SetCustomData(this, text);
        return text;
    }
}

public class AbstractCreature : AbstractPhysicalObject
{
    public bool tentacleImmune;
    public Creature realizedCreature => realizedObject as Creature;
    public AbstractCreature(World world, WorldCoordinate pos, EntityID ID) : base(world, AbstractObjectType.Creature, null, pos, ID) { }
}

public class BodyChunk
{
    public PhysicalObject owner;
    public Vector2 pos, lastPos, vel;
    public float rad, mass;
    public bool onFloor;
    public BodyChunk(PhysicalObject owner, float rad, float mass) { this.owner = owner; this.rad = rad; this.mass = mass; }
    public void HardSetPosition(Vector2 p) { pos = lastPos = p; vel = default; }
    public void MoveFromOutsideMyUpdate(bool eu, Vector2 p) { lastPos = pos; pos = p; }
}

public class PhysicalObject : UpdatableAndDeletable
{
    public class Appendage
    {
        public class Pos { }
    }

    public AbstractPhysicalObject abstractPhysicalObject;
    public BodyChunk[] bodyChunks;
    public GraphicsModule graphicsModule;
    public List<Creature.Grasp> grabbedBy = new();
    public float gravity = 0.9f, airFriction = 0.999f, surfaceFriction = 0.6f;

    public PhysicalObject(AbstractPhysicalObject abstractPhysicalObject) { this.abstractPhysicalObject = abstractPhysicalObject; }

    public BodyChunk firstChunk => bodyChunks[0];

    public void PlaceInRoom(Room placeRoom)
    {
        placeRoom.AddObject(this);
        foreach (var chunk in bodyChunks) chunk.HardSetPosition(placeRoom.MiddleOfTile(abstractPhysicalObject.pos));
    }

    public virtual void InitiateGraphicsModule() { }
    public virtual void GraphicsModuleUpdated(bool actuallyViewed, bool eu) { }

    /// <summary>Falls with gravity, slows with air friction, stops on the floor and the walls.</summary>
    public override void Update(bool eu)
    {
        if (grabbedBy.Count > 0) return;
        foreach (var chunk in bodyChunks)
        {
            chunk.lastPos = chunk.pos;
            chunk.vel.y -= gravity * room.gravity;
            chunk.vel *= airFriction;
            chunk.pos += chunk.vel;
            // The floor is a flat line at y = 0 and the walls sit at x = 0 and room.width in this
            // stub. In the game, chunks collide with the room's tile terrain instead.
            chunk.onFloor = chunk.pos.y <= chunk.rad;
            if (chunk.onFloor)
            {
                chunk.pos.y = chunk.rad;
                chunk.vel.y = Mathf.Max(chunk.vel.y, 0);
                chunk.vel.x *= surfaceFriction;
            }
            if (chunk.pos.x < chunk.rad || chunk.pos.x > room.width - chunk.rad)
            {
                chunk.pos.x = Mathf.Clamp(chunk.pos.x, chunk.rad, room.width - chunk.rad);
                chunk.vel.x = 0;
            }
        }
    }
}

public class GraphicsModule : IDrawable
{
    public PhysicalObject owner;
    public GraphicsModule(PhysicalObject ow) { owner = ow; }
    public virtual void Update() { }
    public virtual void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam) => sLeaser.sprites = new FSprite[0];
    public virtual void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos) { }
    public virtual void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContainer) { }

    public void BringSpritesToFront()
    {
        foreach (var camera in owner.room.game.cameras)
            foreach (var leaser in camera.spriteLeasers)
                if (leaser.drawableObject == this)
                    foreach (var sprite in leaser.sprites)
                        sprite.container?.AddChild(sprite);
    }
}

public interface IPlayerEdible
{
    bool Edible { get; }
}

public class PlayerCarryableItem : PhysicalObject
{
    public int forbiddenToPlayer;
    public Color color = Color.white;
    public PlayerCarryableItem(AbstractPhysicalObject abstractPhysicalObject) : base(abstractPhysicalObject) { }
    public virtual void PickedUp(Creature upPicker) => room.PlaySound(this is Spear ? SoundID.Slugcat_Pick_Up_Spear : SoundID.Slugcat_Pick_Up_Misc_Inanimate, firstChunk);
}

/// <summary>A thrown weapon flies straight until it hits a creature in its path or a wall.</summary>
public class Weapon : PlayerCarryableItem, IDrawable
{
    public enum Mode { Free, Thrown, Carried, OnBack }
    public Mode mode;
    public Creature thrownBy;
    public Vector2? setRotation;
    public float rotationSpeed;
    public bool overlap;
    private readonly string element;

    public Weapon(AbstractPhysicalObject abstractPhysicalObject, World world, string element) : base(abstractPhysicalObject)
    {
        this.element = element;
        bodyChunks = new[] { new BodyChunk(this, 5f, 0.07f) };
    }

    public virtual void ChangeMode(Mode newMode) => mode = newMode;
    public void ChangeOverlap(bool newOverlap) => overlap = newOverlap;

    public virtual void Thrown(Creature thrower, Vector2 throwDir)
    {
        thrownBy = thrower;
        ChangeMode(Mode.Thrown);
        firstChunk.vel = throwDir * 30f;
    }

    public override void Update(bool eu)
    {
        if (mode == Mode.OnBack) return;
        if (mode != Mode.Thrown)
        {
            base.Update(eu);
            return;
        }
        firstChunk.lastPos = firstChunk.pos;
        firstChunk.pos += firstChunk.vel;
        foreach (var obj in room.physicalObjects[0].ToArray())
            if (obj is Creature creature && creature != thrownBy && !creature.dead)
                foreach (var chunk in creature.bodyChunks)
                    if (DistToSegment(chunk.pos, firstChunk.lastPos, firstChunk.pos) < chunk.rad + firstChunk.rad && HitSomething(creature, chunk, eu))
                        return;
        if (firstChunk.pos.x < 0 || firstChunk.pos.x > room.width || firstChunk.pos.y < 0)
        {
            firstChunk.pos.x = Mathf.Clamp(firstChunk.pos.x, 0, room.width);
            HitWall();
        }
    }

    private static float DistToSegment(Vector2 p, Vector2 a, Vector2 b)
    {
        Vector2 ab = b - a;
        float t = Vector2.Dot(ab, ab) > 0 ? Mathf.Clamp01(Vector2.Dot(p - a, ab) / Vector2.Dot(ab, ab)) : 0;
        return Vector2.Distance(p, a + ab * t);
    }

    public virtual bool HitSomething(Creature creature, BodyChunk chunk, bool eu)
    {
        ChangeMode(Mode.Free);
        firstChunk.vel *= -0.2f;
        return true;
    }

    public virtual void HitWall()
    {
        ChangeMode(Mode.Free);
        firstChunk.vel = default;
    }

    public void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
    {
        sLeaser.sprites = new[] { new FSprite(element) };
        AddToContainer(sLeaser, rCam, null);
    }

    public void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
    {
        sLeaser.sprites[0].SetPosition(Vector2.Lerp(firstChunk.lastPos, firstChunk.pos, timeStacker) - camPos);
        sLeaser.sprites[0].color = color;
    }

    public void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContainer) =>
        (newContainer ?? rCam.ReturnFContainer("Items")).AddChild(sLeaser.sprites[0]);
}

public class Spear : Weapon
{
    public Spear(AbstractPhysicalObject abstractPhysicalObject, World world) : base(abstractPhysicalObject, world, "SmallSpear") { }
    public AbstractSpear abstractSpear => abstractPhysicalObject as AbstractSpear;

    public override bool HitSomething(Creature creature, BodyChunk chunk, bool eu)
    {
        creature.Violence(firstChunk, firstChunk.vel * firstChunk.mass, chunk, null, Creature.DamageType.Stab, 1f, 20f);
        room.PlaySound(SoundID.Spear_Stick_In_Creature, firstChunk);
        return base.HitSomething(creature, chunk, eu);
    }
}

public class Rock : Weapon
{
    public Rock(AbstractPhysicalObject abstractPhysicalObject, World world) : base(abstractPhysicalObject, world, "Pebble1") { }

    public override bool HitSomething(Creature creature, BodyChunk chunk, bool eu)
    {
        creature.Violence(firstChunk, firstChunk.vel * firstChunk.mass, chunk, null, Creature.DamageType.Blunt, 0.01f, 45f);
        room.PlaySound(SoundID.Rock_Hit_Creature, firstChunk);
        return base.HitSomething(creature, chunk, eu);
    }
}

public class Creature : PhysicalObject
{
    public enum DamageType { Blunt, Stab, Bite, Explosion, Electric }

    public class Grasp
    {
        public Creature grabber;
        public PhysicalObject grabbed;
        public int graspUsed;
        public Grasp(Creature grabber, PhysicalObject grabbed, int graspUsed)
        {
            this.grabber = grabber;
            this.grabbed = grabbed;
            this.graspUsed = graspUsed;
        }
    }

    public Grasp[] grasps;
    public bool dead;
    public int stun;
    public float health = 1f;

    public Creature(AbstractCreature abstractCreature, World world) : base(abstractCreature)
    {
        bodyChunks = new[] { new BodyChunk(this, 10f, 0.5f) };
        grasps = new Grasp[1];
        abstractCreature.realizedObject = this;
    }

    public AbstractCreature abstractCreature => abstractPhysicalObject as AbstractCreature;
    public BodyChunk mainBodyChunk => bodyChunks[0];
    public bool Stunned => stun > 0;
    public bool Consious => !dead && stun == 0;

    public override void Update(bool eu)
    {
        if (stun > 0) stun--;
        base.Update(eu);
    }

    /// <summary>
    /// This stub takes damage off health as given and stuns for damage × 30 + stunBonus. The game
    /// first scales damage and stun by the creature template's resistances.
    /// </summary>
    public virtual void Violence(BodyChunk source, Vector2? directionAndMomentum, BodyChunk hitChunk, PhysicalObject.Appendage.Pos hitAppendage, DamageType type, float damage, float stunBonus)
    {
        if (directionAndMomentum.HasValue && hitChunk != null) hitChunk.vel += directionAndMomentum.Value / Mathf.Max(hitChunk.mass, 0.1f) * 0.1f;
        Stun((int)(damage * 30f + stunBonus));
        health -= damage;
        if (health <= 0f && !dead) Die();
    }

    public virtual void Die() => dead = true;
    public virtual void Stun(int st) => stun = Math.Max(stun, st);

    /// <summary>Takes hold of an object; a creature taking hold of a player means to kill it.</summary>
    public virtual bool Grab(PhysicalObject obj, int graspUsed)
    {
        if (grasps[graspUsed] != null) ReleaseGrasp(graspUsed);
        grasps[graspUsed] = new Grasp(this, obj, graspUsed);
        obj.grabbedBy.Add(grasps[graspUsed]);
        if (obj is Player player && !(this is Player)) player.dangerGrasp = grasps[graspUsed];
        return true;
    }

    public virtual void ReleaseGrasp(int grasp)
    {
        if (grasps[grasp] == null) return;
        grasps[grasp].grabbed.grabbedBy.Remove(grasps[grasp]);
        grasps[grasp] = null;
    }

    public virtual void GrabbedObjectSnatched(PhysicalObject grabbedObject, Creature thief) { }
}

public class Fly : Creature
{
    public Fly(AbstractCreature abstractCreature, World world) : base(abstractCreature, world) { }
}

public class Overseer : Creature
{
    public bool PlayerGuide;
    public Overseer(AbstractCreature abstractCreature, World world) : base(abstractCreature, world) { }
}

public class OverseerGraphics : GraphicsModule
{
    public OverseerGraphics(PhysicalObject ow) : base(ow) { }
    public Overseer overseer => owner as Overseer;
    public Color MainColor => new(0.45f, 0.9f, 0.95f);
}

/// <summary>A short-lived effect object that removes itself after its life time.</summary>
public class CosmeticSprite : UpdatableAndDeletable
{
    public Vector2 pos;
    public int lifeTime;
    public Color color;
    public override void Update(bool eu)
    {
        if (--lifeTime <= 0) Destroy();
    }
}

/// <summary>Hurts each creature in its reach once, through Violence with explosion damage.</summary>
public class Explosion : UpdatableAndDeletable
{
    public class ExplosionLight : CosmeticSprite
    {
        public ExplosionLight(Vector2 pos, float rad, float alpha, int lifeTime, Color lightColor) { this.pos = pos; this.lifeTime = lifeTime; color = lightColor; }
    }

    public PhysicalObject sourceObject;
    public Vector2 pos;
    public float rad, force, damage, stun, minStun;
    public int lifeTime, frame;

    /// <summary>
    /// This stub ignores deafen, killTagHolder, killTagHolderDmgFactor and backgroundNoise. The
    /// game uses them to deafen nearby players and give kill credit to killTagHolder.
    /// </summary>
    public Explosion(Room room, PhysicalObject sourceObject, Vector2 pos, int lifeTime, float rad, float force, float damage, float stun, float deafen, Creature killTagHolder, float killTagHolderDmgFactor, float minStun, float backgroundNoise)
    {
        this.room = room;
        this.sourceObject = sourceObject;
        this.pos = pos;
        this.lifeTime = lifeTime;
        this.rad = rad;
        this.force = force;
        this.damage = damage;
        this.stun = stun;
        this.minStun = minStun;
    }

    public override void Update(bool eu)
    {
        if (frame++ == 0)
            foreach (var obj in room.physicalObjects[0].ToArray())
            {
                if (obj is not Creature creature) continue;
                BodyChunk closest = null;
                foreach (var chunk in creature.bodyChunks)
                    if (closest == null || Vector2.Distance(chunk.pos, pos) < Vector2.Distance(closest.pos, pos)) closest = chunk;
                float dist = Vector2.Distance(closest.pos, pos);
                if (dist > rad) continue;
                float intensity = Mathf.InverseLerp(rad, rad * 0.25f, dist);
                creature.Violence(null, Custom.DirVec(pos, closest.pos) * force * intensity, closest, null, Creature.DamageType.Explosion, damage * intensity, Mathf.Max(stun * intensity, minStun));
            }
        if (frame > lifeTime) Destroy();
    }
}

public class ExplosionSpikes : CosmeticSprite
{
    public ExplosionSpikes(Room room, Vector2 pos, int spikes, float innerRad, float lifeTime, float width, float length, Color color) { this.pos = pos; this.lifeTime = (int)lifeTime; this.color = color; }
}

public class ShockWave : CosmeticSprite
{
    public ShockWave(Vector2 pos, float size, float intensity, int lifeTime, bool highLayer = false) { this.pos = pos; this.lifeTime = lifeTime; }
}

public class ZapCoil
{
    public class ZapFlash : CosmeticSprite
    {
        public ZapFlash(Vector2 pos, float size) { this.pos = pos; lifeTime = 4; }
    }
}

public class UnderwaterShock : CosmeticSprite
{
    /// <summary>
    /// rad and damage are ignored in this stub, so it hurts nothing. In the game, it harms
    /// creatures in the water within rad.
    /// </summary>
    public UnderwaterShock(Room room, Creature self, Vector2 pos, int lifeTime, float rad, float damage, Creature killTagHolder, Color color) { this.pos = pos; this.lifeTime = lifeTime; this.color = color; }
}

/// <summary>Makes a creature twitch for a while: keeps it stunned.</summary>
public class CreatureSpasmer : UpdatableAndDeletable
{
    private readonly Creature crit;
    private int duration;
    public CreatureSpasmer(Creature crit, bool allowDead, int duration) { this.crit = crit; this.duration = duration; }
    public override void Update(bool eu)
    {
        crit.Stun(2);
        if (--duration <= 0) Destroy();
    }
}
