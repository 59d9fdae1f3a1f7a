/*
 * Builds a short-lived hazard that a player leaves in a room. Each tick it grows, checks every
 * creature in every layer against its current reach, and stabs each one at most once. It draws as
 * one red pixel sprite scaled to that reach and destroys itself once its life is over.
 */
using System.Collections.Generic;
using RWCustom;
using UnityEngine;

namespace TheGrimm.Objects;

/// <summary>
/// Spikes that rise at a point and, for their short life, hurt each creature in reach other than
/// their owner once; then they are gone.
/// </summary>
public class Spikes : UpdatableAndDeletable, IDrawable
{
    /// <summary>
    /// age is incremented before the check, so it acts on ticks 1 to 20 and is destroyed on tick
    /// 21.
    /// </summary>
    private const int lifeTime = 20;
    private const float reach = 60f;
    private readonly Player owner;
    private readonly Vector2 pos;
    /// <summary>
    /// Creatures already stabbed; checking this list keeps each one to a single hit.
    /// </summary>
    private readonly List<Creature> hurt = new();
    private int age;

    public Spikes(Player owner, Room room, Vector2 pos)
    {
        this.owner = owner;
        this.room = room;
        this.pos = pos;
    }

    /// <summary>Rises to full reach over its first 5 ticks.</summary>
    private float Height => reach * Mathf.Min(1f, age / 5f);

    public override void Update(bool eu)
    {
        if (++age > lifeTime)
        {
            Destroy();
            return;
        }
        foreach (var layer in room.physicalObjects)
            foreach (var obj in layer.ToArray())
            {
                if (obj is not Creature creature || creature == owner || hurt.Contains(creature)) continue;
                foreach (var chunk in creature.bodyChunks)
                    if (Custom.DistLess(chunk.pos, pos, Height + chunk.rad))
                    {
                        hurt.Add(creature);
                        // Pushes the chunk away from the spike point with strength 8, using damage
                        // 0.8 and a stun bonus of 30.
                        creature.Violence(null, Custom.DirVec(pos, chunk.pos) * 8f, chunk, null, Creature.DamageType.Stab, 0.8f, 30f);
                        break;
                    }
            }
    }

    public void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
    {
        sLeaser.sprites = new FSprite[] { new("pixel") { color = Color.red } };
        AddToContainer(sLeaser, rCam, null);
    }

    public void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
    {
        sLeaser.sprites[0].SetPosition(pos - camPos);
        sLeaser.sprites[0].scale = Height;
    }

    public void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContainer)
    {
        (newContainer ?? rCam.ReturnFContainer("Midground")).AddChild(sLeaser.sprites[0]);
    }
}
