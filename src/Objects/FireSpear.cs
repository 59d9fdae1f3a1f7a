using TheGrimm.Effects;

namespace TheGrimm.Objects;

/// <summary>A spear on fire: drawn in the fire's colour, it burns what it hits.</summary>
public class FireSpear : Spear
{
    public FireSpear(AbstractPhysicalObject abstractPhysicalObject, World world) : base(abstractPhysicalObject, world)
    {
        color = FireBurst.FireColor;
    }

    public override bool HitSomething(Creature creature, BodyChunk chunk, bool eu)
    {
        room.AddObject(new FireBurst(room, this, firstChunk.pos, thrownBy));
        return base.HitSomething(creature, chunk, eu);
    }
}
