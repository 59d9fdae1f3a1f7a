/*
 * Abstract fireball: it carries its own registered object type and, when realized, builds a
 * FireBall only if no realized object is set yet.
 */
namespace TheGrimm.Objects.FireBall;

public class AbstractFireBall : AbstractPhysicalObject
{
    /// <summary>The fireball's own object type, registered with the game.</summary>
    public static readonly AbstractObjectType FireBallType = new("GrimmFireBall", true);

    public AbstractFireBall(World world, PhysicalObject realizedObject, WorldCoordinate pos, EntityID ID)
        : base(world, FireBallType, realizedObject, pos, ID)
    {
    }

    public override void Realize()
    {
        realizedObject ??= new FireBall(this, world);
    }
}
