using TheGrimm.Effects;

namespace TheGrimm.Objects.FireBall;

/// <summary>A ball of fire thrown like a rock: it bursts into fire on what it hits, creature or wall, and is gone.</summary>
public class FireBall : Rock
{
    public FireBall(AbstractPhysicalObject abstractPhysicalObject, World world) : base(abstractPhysicalObject, world)
    {
        color = FireBurst.FireColor;
    }

    public override bool HitSomething(Creature creature, BodyChunk chunk, bool eu)
    {
        Burst();
        return true;
    }

    public override void HitWall() => Burst();

    private void Burst()
    {
        room.AddObject(new FireBurst(room, this, firstChunk.pos, thrownBy));
        room.abstractRoom.RemoveEntity(abstractPhysicalObject);
        Destroy();
    }
}
