// Stand-in for the game (Rain World): the game, its session, the world, one open room with a floor
// and walls, the camera that draws the room's objects, save strings, and RWCustom's maths.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class ExtEnum<T> where T : ExtEnum<T>
{
    public static readonly List<string> values = new();
    public readonly string value;
    public ExtEnum(string value, bool register = false)
    {
        this.value = value;
        if (register && !values.Contains(value)) values.Add(value);
    }
    public override string ToString() => value;
    public override bool Equals(object obj) => obj is T other && other.value == value;
    public override int GetHashCode() => value.GetHashCode();
    public static bool operator ==(ExtEnum<T> a, ExtEnum<T> b) => a?.value == b?.value;
    public static bool operator !=(ExtEnum<T> a, ExtEnum<T> b) => !(a == b);
}

public enum SoundID
{
    Bomb_Explode, Zapper_Zap, Slugcat_Switch_Hands_Init, Slugcat_Pick_Up_Creature, Slugcat_Pick_Up_Misc_Inanimate,
    Slugcat_Pick_Up_Spear, Slugcat_Stash_Spear_On_Back, Slugcat_Swallow_Item, Slugcat_Regurgitate_Item,
    Slugcat_Throw_Spear, Spear_Stick_In_Creature, Rock_Hit_Creature, Firecracker_Bang
}

public class ModManager
{
    public static bool MSC, CoopAvailable;
}

public class SlugcatStats
{
    public class Name : ExtEnum<Name>
    {
        public static readonly Name Rivulet = new("Rivulet", true);
        public Name(string value, bool register = false) : base(value, register) { }
    }
    public Name name;
    /// <summary>
    /// Fixed at 7 for every slugcat in this stub, whatever the name, unlike the game's stats, which
    /// give each slugcat its own food limit.
    /// </summary>
    public int maxFood = 7;
    public SlugcatStats(Name name) { this.name = name; }
}

public class RainWorld : MonoBehaviour
{
    /// <summary>Called by the host once the mods are enabled.</summary>
    public void OnModsInit() { }
}

public class GameSession
{
    public RainWorldGame game;
    public SlugcatStats characterStats;
}

public class StoryGameSession : GameSession
{
    public StoryGameSession(SlugcatStats.Name saveStateNumber, RainWorldGame game)
    {
        this.game = game;
        characterStats = new SlugcatStats(saveStateNumber);
    }
}

public class RainWorldGame
{
    public RainWorld rainWorld;
    public GameSession session;
    public World world;
    public RoomCamera[] cameras = new RoomCamera[0];
    private int nextID;

    public RainWorldGame(RainWorld rainWorld, SlugcatStats.Name character)
    {
        this.rainWorld = rainWorld;
        session = new StoryGameSession(character, this);
        world = new World(this);
    }

    public EntityID GetNewID() => new(-1, ++nextID);

    /// <summary>One tick: every room updates, then every camera draws.</summary>
    public void Update()
    {
        foreach (var abstractRoom in world.abstractRooms)
            abstractRoom.realizedRoom?.Update();
        foreach (var camera in cameras)
            camera.DrawUpdate();
    }
}

public class World
{
    public RainWorldGame game;
    public List<AbstractRoom> abstractRooms = new();
    public World(RainWorldGame game) { this.game = game; }
    public AbstractRoom GetAbstractRoom(WorldCoordinate pos) => pos.room >= 0 && pos.room < abstractRooms.Count ? abstractRooms[pos.room] : null;
}

public struct EntityID
{
    public int spawner, number;
    public EntityID(int spawner, int number) { this.spawner = spawner; this.number = number; }
    public override string ToString() => "ID." + spawner + "." + number;
    public static EntityID FromString(string s)
    {
        var parts = s.Split('.');
        return new EntityID(int.Parse(parts[1]), int.Parse(parts[2]));
    }
}

public struct WorldCoordinate
{
    public int room, x, y, abstractNode;
    public WorldCoordinate(int room, int x, int y, int abstractNode) { this.room = room; this.x = x; this.y = y; this.abstractNode = abstractNode; }
    public string SaveToString() => room + "." + x + "." + y + "." + abstractNode;
    public static WorldCoordinate FromString(string s)
    {
        var p = s.Split('.');
        return new WorldCoordinate(int.Parse(p[0]), int.Parse(p[1]), int.Parse(p[2]), int.Parse(p[3]));
    }
}

public class AbstractRoom
{
    public int index;
    public Room realizedRoom;
    public List<AbstractWorldEntity> entities = new();
    public AbstractRoom(int index) { this.index = index; }
    public void AddEntity(AbstractWorldEntity ent)
    {
        if (!entities.Contains(ent)) entities.Add(ent);
        ent.pos.room = index;
    }
    public void RemoveEntity(AbstractWorldEntity ent) => entities.Remove(ent);
}

/// <summary>An open room: a floor at y = 0 and walls at x = 0 and x = width.</summary>
public class Room
{
    public const float TileSize = 20f;
    public RainWorldGame game;
    public World world;
    public AbstractRoom abstractRoom;
    public float gravity = 1f, width = 1000f;
    public List<UpdatableAndDeletable> updateList = new();
    public List<PhysicalObject>[] physicalObjects = { new(), new(), new() };
    /// <summary>The sounds played, by name (nothing is played); whoever reads them clears them.</summary>
    public List<string> sounds = new();
    public float screenShake;

    public Room(RainWorldGame game, World world, AbstractRoom abstractRoom)
    {
        this.game = game;
        this.world = world;
        this.abstractRoom = abstractRoom;
        abstractRoom.realizedRoom = this;
    }

    public void AddObject(UpdatableAndDeletable obj)
    {
        if (updateList.Contains(obj)) return;
        updateList.Add(obj);
        obj.room = this;
        if (obj is PhysicalObject po)
        {
            // Every physical object goes into layer 0 in this stub, so layers 1 and 2 stay empty,
            // unlike the game, which files an object under its own collision layer.
            physicalObjects[0].Add(po);
            po.InitiateGraphicsModule();
        }
    }

    public void RemoveObject(UpdatableAndDeletable obj)
    {
        updateList.Remove(obj);
        if (obj is PhysicalObject po) physicalObjects[0].Remove(po);
        if (obj.room == this) obj.room = null;
    }

    public void Update()
    {
        screenShake = 0;
        foreach (var obj in updateList.ToArray())
        {
            if (obj.slatedForDeletetion || obj.room != this) continue;
            obj.Update(true);
            if (obj is PhysicalObject po && po.graphicsModule != null && !obj.slatedForDeletetion)
            {
                po.graphicsModule.Update();
                po.GraphicsModuleUpdated(true, true);
            }
        }
        foreach (var obj in updateList.ToArray())
            if (obj.slatedForDeletetion) RemoveObject(obj);
    }

    public WorldCoordinate GetWorldCoordinate(Vector2 pos) => new(abstractRoom.index, (int)(pos.x / TileSize), (int)(pos.y / TileSize), -1);
    public Vector2 MiddleOfTile(WorldCoordinate pos) => new((pos.x + 0.5f) * TileSize, (pos.y + 0.5f) * TileSize);
    /// <summary>
    /// Always true in this stub, unlike the game's room, which checks the terrain between the two
    /// points.
    /// </summary>
    public bool VisualContact(Vector2 a, Vector2 b) => true;
    public void ScreenMovement(Vector2? pos, Vector2 bump, float shake) => screenShake = Mathf.Max(screenShake, shake);
    public void PlaySound(SoundID id, Vector2 pos) => sounds.Add(id.ToString());
    public void PlaySound(SoundID id, Vector2 pos, float vol, float pitch) => sounds.Add(id.ToString());
    public void PlaySound(SoundID id, BodyChunk chunk) => sounds.Add(id.ToString());
    public void PlaySound(SoundID id, BodyChunk chunk, bool loop, float vol, float pitch) => sounds.Add(id.ToString());
}

public interface IDrawable
{
    void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam);
    void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos);
    void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContainer);
}

/// <summary>Keeps a sprite leaser for each drawable thing in its room and draws them each tick.</summary>
public class RoomCamera
{
    public class SpriteLeaser
    {
        public IDrawable drawableObject;
        public FSprite[] sprites;
        public SpriteLeaser(IDrawable obj, RoomCamera rCam)
        {
            drawableObject = obj;
            obj.InitiateSprites(this, rCam);
        }
        public void CleanSpritesAndRemove()
        {
            foreach (var sprite in sprites) sprite.RemoveFromContainer();
        }
    }

    public RainWorldGame game;
    public Room room;
    public Vector2 pos;
    public List<SpriteLeaser> spriteLeasers = new();
    private readonly Dictionary<string, FContainer> containers = new();

    public RoomCamera(RainWorldGame game, Room room)
    {
        this.game = game;
        this.room = room;
    }

    public FContainer ReturnFContainer(string layerName)
    {
        if (!containers.TryGetValue(layerName, out var container)) containers[layerName] = container = new FContainer();
        return container;
    }

    public void DrawUpdate()
    {
        var drawn = new List<IDrawable>();
        foreach (var obj in room.updateList)
        {
            var drawable = obj as IDrawable ?? (obj as PhysicalObject)?.graphicsModule;
            if (drawable != null && !obj.slatedForDeletetion) drawn.Add(drawable);
        }
        foreach (var leaser in spriteLeasers.ToArray())
            if (!drawn.Remove(leaser.drawableObject))
            {
                leaser.CleanSpritesAndRemove();
                spriteLeasers.Remove(leaser);
            }
        foreach (var drawable in drawn)
            spriteLeasers.Add(new SpriteLeaser(drawable, this));
        foreach (var leaser in spriteLeasers.ToArray())
            leaser.drawableObject.DrawSprites(leaser, this, 1f, pos);
    }
}

public class SaveState
{
    /// <summary>Appends the object's unrecognized attributes, kept from when it was loaded.</summary>
    public static string SetCustomData(AbstractPhysicalObject apo, string baseString)
    {
        if (apo.unrecognizedAttributes != null && apo.unrecognizedAttributes.Length > 0)
            baseString += "<oA>" + string.Join("<oA>", apo.unrecognizedAttributes);
        return baseString;
    }

    public static AbstractPhysicalObject AbstractPhysicalObjectFromString(World world, string objString)
    {
        string[] array = objString.Split(new[] { "<oA>" }, StringSplitOptions.None);
        EntityID id = EntityID.FromString(array[0]);
        var type = new AbstractPhysicalObject.AbstractObjectType(array[1], false);
        WorldCoordinate pos = WorldCoordinate.FromString(array[2]);
        int count = array.Length;
        AbstractPhysicalObject apo;
        int index;
        // Only spears have type-specific fields read in this stub, and every other type becomes a
        // plain object with the rest kept as unrecognized attributes, unlike the game's loader,
        // which builds many other object kinds from their own fields.
        if (type == AbstractPhysicalObject.AbstractObjectType.Spear)
        {
            var spear = new AbstractSpear(world, null, pos, id, array[4] == "1", float.Parse(array[5], CultureInfo.InvariantCulture));
            apo = spear;
            spear.stuckInWallCycles = int.Parse(array[3]);
            spear.electric = array[6] == "1";
            spear.electricCharge = int.Parse(array[7]);
            spear.needle = array[8] == "1";
            index = 9;
        }
        else
        {
            apo = new AbstractPhysicalObject(world, type, null, pos, id);
            index = 3;
        }
        if (index < count)
        {
            apo.unrecognizedAttributes = new string[count - index];
            Array.Copy(array, index, apo.unrecognizedAttributes, 0, count - index);
        }
        return apo;
    }
}

namespace RWCustom
{
    public static class Custom
    {
        public static bool DistLess(Vector2 a, Vector2 b, float dist) => (a - b).magnitude < dist;
        public static Vector2 DirVec(Vector2 from, Vector2 to) => (to - from).normalized;
        public static float AimFromOneVectorToAnother(Vector2 from, Vector2 to) => Mathf.Atan2(to.x - from.x, to.y - from.y) * Mathf.Rad2Deg;
        public static Vector2 DegToVec(float deg) => new(Mathf.Sin(deg * Mathf.Deg2Rad), Mathf.Cos(deg * Mathf.Deg2Rad));
        public static Vector2 PerpendicularVector(Vector2 v) { v = v.normalized; return new(-v.y, v.x); }
        public static Vector2 PerpendicularVector(Vector2 from, Vector2 to) => PerpendicularVector(to - from);
        public static float LerpMap(float val, float fromA, float fromB, float toA, float toB) => Mathf.Lerp(toA, toB, Mathf.InverseLerp(fromA, fromB, val));
        public static Vector2 RNV() => DegToVec(UnityEngine.Random.value * 360f);
        /// <summary>Lerps toward the target, then steps toward it by at most tick.</summary>
        public static float LerpAndTick(float from, float to, float lerp, float tick)
        {
            from = Mathf.Lerp(from, to, lerp);
            return from < to ? Mathf.Min(from + tick, to) : Mathf.Max(from - tick, to);
        }
    }
}
