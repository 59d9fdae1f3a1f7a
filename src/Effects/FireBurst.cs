using UnityEngine;

namespace TheGrimm.Effects;

/// <summary>
/// A burst of fire where a fire spear or a fireball hits: an explosion that hurts each creature in
/// its reach with explosion damage, with a fire-coloured light.
/// </summary>
public class FireBurst : Explosion
{
    public static readonly Color FireColor = new(1f, 0.45f, 0.1f);

    public FireBurst(Room room, PhysicalObject sourceObject, Vector2 pos, Creature killTagHolder)
        : base(room, sourceObject, pos, 6, 80f, 3f, 0.6f, 60f, 0f, killTagHolder, 0.5f, 0f, 0f)
    {
    }

    public override void Update(bool eu)
    {
        if (frame == 0)
        {
            room.AddObject(new ExplosionLight(pos, 160f, 1f, 6, FireColor));
            room.PlaySound(SoundID.Firecracker_Bang, pos);
        }
        base.Update(eu);
    }
}
