/*
 * Replaces and extends a player's sprites with a custom tail texture, a timed death-effect sprite
 * and two mesh wings, and animates them every frame. The constructor reshapes the tail.
 * InitSprites appends the extra sprites after the existing ones and records where they start, and
 * AddToContainer places everything from that start onward. Update advances tick-based state: the
 * death-effect frame, the flutter timer and the wing angle ranges. DrawSprites reads that state
 * together with timeStacker to position and layer the wings. Each entry point finds its paired
 * player module through PlayerHooks.modules and returns quietly if the graphics object is gone or
 * has no module, and the wing vectors and angle ranges are static, so all instances share them.
 */
using System;
using UnityEngine;
using RWCustom;
using System.Runtime.CompilerServices;

namespace TheGrimm.Hooks;

/// <summary>
/// Per-instance state covers the death animation, the squat scale and the sprite start index; the
/// wing geometry is static and is written and read within a single DrawSprites call.
/// </summary>
public class PlayerGraphicsModule
{
    public PlayerGraphicsModule(PlayerGraphics self)
    {
        // Held weakly so this module does not keep the graphics object alive; every method that
        // needs it returns early once the target is gone.
        playerRef = new(self);

        // Both branches build the same four-segment chain, each segment linked to the one before;
        // the pup build passes smaller second arguments (1.5, 0.75, 1.5, 1 against 2, 1, 2, 2).
        if (self.RenderAsPup)
        {
            self.tail[0] = new TailSegment(self, 5f, 1.5f, null, 0.85f, 1f, 1f, true);
            self.tail[1] = new TailSegment(self, 7f, 0.75f, self.tail[0], 0.85f, 1f, 0.5f, true);
            self.tail[2] = new TailSegment(self, 5f, 1.5f, self.tail[1], 0.85f, 1f, 0.5f, true);
            self.tail[3] = new TailSegment(self, 1f, 1f, self.tail[2], 0.85f, 1f, 0.5f, true);
        }
        else
        {
            self.tail[0] = new TailSegment(self, 5f, 2f, null, 0.85f, 1f, 1f, true);
            self.tail[1] = new TailSegment(self, 7f, 1f, self.tail[0], 0.85f, 1f, 0.5f, true);
            self.tail[2] = new TailSegment(self, 5f, 2f, self.tail[1], 0.85f, 1f, 0.5f, true);
            self.tail[3] = new TailSegment(self, 1f, 2f, self.tail[2], 0.85f, 1f, 0.5f, true);
        }
    }

    public void InitSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam) 
    {
        // Sprites are appended rather than put into existing slots, so the vanilla sprite indices
        // stay unchanged; the first appended index becomes startIndex, which DeathSprite and
        // AddToContainer rely on.
        if (!playerRef.TryGetTarget(out PlayerGraphics playerGraphics) || !PlayerHooks.modules.TryGetValue(playerGraphics.player, out var playerModule)) return;   
        // タイル
        sLeaser.sprites[2].element = Futile.atlasManager.GetElementWithName("GrimmTail");

        // 死亡エフェクト
        startIndex = sLeaser.sprites.Length;
        // Growing the array by one makes DeathSprite equal to the old length: a leaser with 12
        // sprites gets the effect at index 12 and the wings at 13 and 14.
        Array.Resize(ref sLeaser.sprites, startIndex + 1);
        sLeaser.sprites[DeathSprite] = new FSprite("GrimmDeathEffect1", true) { isVisible = false, scale = 2f };

        // 羽根
        playerModule.wingSprite = sLeaser.sprites.Length;
        // Two slots follow, one per wing, addressed through WingSprite(0) and WingSprite(1).
        Array.Resize(ref sLeaser.sprites, playerModule.wingSprite + 2);

        for (int i = 0; i < 2; i++)
        {
            // The six vertices form a strip of two columns: triangle (0,1,5) plus a fan around
            // vertex 1 that runs through 2, 3 and 4 and back to 5.
            TriangleMesh.Triangle[] wingTris = new TriangleMesh.Triangle[]
            {
                new(0, 1, 5),
                new(1, 2, 3),
                new(1, 3, 4),
                new(1, 4, 5)
            };

            TriangleMesh wing = new("atlas/grimm-wing", wingTris, true, true);

            // Vertices 0, 2, 3 and 5 take the texture's corners, and 1 and 4 sit halfway along its
            // top and bottom edges, so the image is split down the middle where the wing bends.
            wing.UVvertices[0] = wing.element.uvTopLeft;
            wing.UVvertices[2] = wing.element.uvTopRight;
            wing.UVvertices[3] = wing.element.uvBottomRight;
            wing.UVvertices[5] = wing.element.uvBottomLeft;
            wing.UVvertices[1] = Vector2.Lerp(wing.UVvertices[0], wing.UVvertices[2], 0.5f);
            wing.UVvertices[4] = Vector2.Lerp(wing.UVvertices[3], wing.UVvertices[5], 0.5f);

            // 設置
            sLeaser.sprites[playerModule.WingSprite(i)] = wing;
        }
        // Called only after the death sprite and both wings exist, so adding from startIndex
        // reaches all three new sprites.
        playerGraphics.AddToContainer(sLeaser, rCam, null);
    }

    // 翼描写のメインスクリプト
    public void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
    {
        // Runs once per rendered frame; timeStacker blends the previous and current tick so motion
        // between updates stays smooth.
        if (!playerRef.TryGetTarget(out PlayerGraphics playerGraphics) || !PlayerHooks.modules.TryGetValue(playerGraphics.player, out var playerModule)) return;

        #region 仮
        // Tail UVs are rebuilt each frame: vertex i takes column i/2 and row i%2 inside the tail
        // element's UV rectangle, so with 8 vertices vertex 5 gets x = 2/4 = 0.5 and y = 1, the
        // middle of the top edge.
        sLeaser.sprites[10].color = sLeaser.sprites[11].color = Color.red;
        TriangleMesh tail = (sLeaser.sprites[2] as TriangleMesh);
        for (int i = tail.vertices.Length - 1; i >= 0; i--)
        {
            float value = (i / 2) / (float)(tail.vertices.Length / 2);
            Vector2 uv = new(value, i % 2);
            uv.x = Mathf.Lerp(tail.element.uvBottomLeft.x, tail.element.uvTopRight.x, uv.x);
            uv.y = Mathf.Lerp(tail.element.uvBottomLeft.y, tail.element.uvTopRight.y, uv.y);
            tail.UVvertices[i] = uv;
        }
        foreach (var item in sLeaser.sprites)
        {
            // Matching sprites are switched to the element named by the slugcat name followed by
            // the current name, with HeadC and HeadD mapped to HeadA and HeadB so those variants
            // reuse the A and B art.
            if (item.element.name.StartsWith("PlayerArm") || item.element.name.StartsWith("Body") || item.element.name.StartsWith("Face") || item.element.name.StartsWith("Head") || item.element.name.StartsWith("Hips") || item.element.name.StartsWith("Leg") || item.element.name.StartsWith("OnTopOfTerrainHand"))
            {
                item.element = Futile.atlasManager.GetElementWithName((Plugin.SlugName.value + item.element.name).Replace("HeadC", "HeadA").Replace("HeadD", "HeadB"));
            }
        }
        #endregion

        // 死亡エフェクト
        if (frame == -1)
        {
            // A frame of -1 means no effect is playing; Update and PreventDie are the only code
            // that changes it.
            sLeaser.sprites[DeathSprite].isVisible = false;
        }
        else
        {
            sLeaser.sprites[DeathSprite].isVisible = true;
            sLeaser.sprites[DeathSprite].SetPosition(effectPos - camPos);
            // The name is compared first so the atlas lookup is skipped on frames where the
            // animation has not advanced, since each frame is held for three updates.
            if (sLeaser.sprites[DeathSprite].element.name != string.Format("GrimmDeathEffect{0}", frame)) sLeaser.sprites[DeathSprite].element = Futile.atlasManager.GetElementWithName(string.Format("GrimmDeathEffect{0}", frame));
        }

        // 体の回転
        Vector2 frontPos = Vector2.Lerp(playerGraphics.player.bodyChunks[0].lastPos, playerGraphics.player.bodyChunks[0].pos, timeStacker);
        // dif points from the rear chunk to the front chunk and is scaled to wingWidth (20). Atan2
        // takes x before y, so the angle is measured from straight up and grows toward +x: upright
        // gives 0, and a body lying toward +x gives about 1.571.
        Vector2 rearPos = Vector2.Lerp(playerGraphics.player.bodyChunks[1].lastPos, playerGraphics.player.bodyChunks[1].pos, timeStacker);
        Vector2 dif = wingWidth * (frontPos - rearPos).normalized;
        float bodyRotation = Mathf.Atan2(dif.x, dif.y);
        float wingLift = 3f; // 起動時のジャンプを補正する値を高くしました、飛行になれば関係なくなります
        
        if (playerModule.isFlying)
        {
            WingLevel(playerModule, sLeaser, bodyRotation);
        }
        else //体が取っ手を中心に回転するか羽が取っ手を中心に回転する描写
        {
            // Within 42 degrees of upright the angle is negated and multiplied by 2.5 before
            // layering, so 0.5 rad becomes -1.25, which lands in WingLevel's -1.6 to -0.3 band and
            // brings wing 1 in front of sprite 9. Past 42 degrees the sign is kept, so 0.8 rad
            // becomes 2.0 and both wings go in front.
            if (Mathf.Abs(bodyRotation) < (42f * Mathf.Deg2Rad))
            {
                WingLevel(playerModule, sLeaser, -bodyRotation * 2.5f);
            }
            else
            {
                WingLevel(playerModule, sLeaser, bodyRotation * 2.5f);
            }
        }

        // This comes after WingLevel so that sprites 5 and 6 end up in front of wing 1 and wing 0,
        // whatever order WingLevel chose.
        sLeaser.sprites[5].MoveInFrontOfOtherNode(sLeaser.sprites[playerModule.WingSprite(1)]);
        sLeaser.sprites[6].MoveInFrontOfOtherNode(sLeaser.sprites[playerModule.WingSprite(0)]);

        // 持ち運び中の物体を表示制御
        for (int i = 0; i < 2; i++)
        {
            if (playerGraphics.player.grasps[i] != null)
            {
                PhysicalObject physicalObject = playerGraphics.player.grasps[i].grabbed;
                // The held object is used directly when it is drawable, otherwise its graphics
                // module is used; a null module skips that object.
                IDrawable? drawable = physicalObject is IDrawable ? (physicalObject as IDrawable) : physicalObject.graphicsModule;
                if (drawable != null)
                {
                    // Only the first camera's leasers are searched; every sprite of the held
                    // object is hidden while flying and shown again otherwise.
                    foreach (var item in playerGraphics.player.room.game.cameras[0].spriteLeasers)
                    {
                        if (item.drawableObject == drawable)
                        {
                            foreach (var sprite in item.sprites)
                            {
                                if (playerModule.isFlying) sprite.isVisible = false;
                                else sprite.isVisible = true;
                            }
                        }
                    }
                }
            }
        }

        // 羽の描写
        // 展開中
        for (int i = 0; i < 2; i++)
        {
            if (playerModule.isFlying)
            {
                // angle blends the flutter timer's share of upFlightTime, times π, between this
                // tick and the next, with the next tick capped at upFlightTime; angle2 does the
                // same with flightTime. angle2 later serves as a Vector2.Lerp factor, which clamps
                // at 1, so once it passes 1 the wing stays fully spread.
                float angle = Mathf.Lerp(playerModule.flutterTimeAdd / playerModule.upFlightTime * Mathf.PI, Mathf.Min(playerModule.flutterTimeAdd + 1f, playerModule.upFlightTime) / playerModule.upFlightTime * Mathf.PI, timeStacker);
                float angle2 = Mathf.Lerp(playerModule.flightTime / playerModule.upFlightTime * Mathf.PI, Mathf.Min(playerModule.flightTime + 1, playerModule.upFlightTime) / playerModule.upFlightTime * Mathf.PI, timeStacker);
                // |cos| keeps the blend factor within 0 to 1; with the 40/0 range an angle of 0
                // gives |cos 0.5| ≈ 0.878 and an inner opening of 40·(1−0.878) ≈ 4.9 degrees. The
                // outer arm uses a phase of 0.1 instead, so the two halves move slightly out of
                // step.
                flutterRotation = Mathf.Cos(angle + 0.5f);
                flutterRotation = Mathf.Abs(flutterRotation);
                innerRotation = Mathf.Deg2Rad * Mathf.Lerp(innerRotationMin, innerRotationMax, flutterRotation);

                flutterRotation = Mathf.Cos(angle + 0.1f);
                flutterRotation = Mathf.Abs(flutterRotation);
                outerRotation = Mathf.Deg2Rad * Mathf.Lerp(outerRotationMin, outerRotationMax, flutterRotation);

                // Writes the shared innerWing and outerWing that the vertex placement below reads,
                // so it must run first for each wing.
                WingAnimation(playerModule, dif, bodyRotation, innerRotation, outerRotation, i);

                TriangleMesh wing = sLeaser.sprites[playerModule.WingSprite(i)] as TriangleMesh;

                // 後々の計算で使う関係上体の中心に関する点から動かすことは変えちゃだめ
                wing.MoveVertice(0, sLeaser.sprites[0].GetPosition() + wingLift * Vector2.up);
                // Order matters, because each vertex is built from ones already placed this frame,
                // 5 before 4 and 4 before 3. Vertex 5 slides back along the body axis by angle2,
                // and vertices 4 and 3 move from the leading edge toward the trailing edge by the
                // same factor.
                wing.MoveVertice(5, Vector2.Lerp(wing.vertices[0], wing.vertices[0] - dif + wingLift * Vector2.up, angle2));
                wing.MoveVertice(1, wing.vertices[0] + 1.2f * innerWing);
                wing.MoveVertice(2, wing.vertices[1] + 0.8f * outerWing);
                wing.MoveVertice(4, Vector2.Lerp(wing.vertices[1], wing.vertices[5] + outerWing, angle2));
                wing.MoveVertice(3, Vector2.Lerp(wing.vertices[2], wing.vertices[4] + 1.2f * innerWing, angle2));

                // 持たせるときの制御
                if (i == 0) playerGraphics.hands[1].pos = wing.vertices[1] + camPos;
                else playerGraphics.hands[0].pos = wing.vertices[1] + camPos;

                // This sits inside the per-wing loop, so sprite 4 is raised twice per frame,
                // 8·|sin bodyRotation| in total.
                sLeaser.sprites[4].SetPosition(sLeaser.sprites[4].GetPosition().x, sLeaser.sprites[4].GetPosition().y + 4 * Mathf.Abs(Mathf.Sin(bodyRotation)));
            }
            else// 普通時
            {
                // While closing, the next-tick value is the timer minus one, floored at 0, which
                // follows the countdown in Update.
                float angle = Mathf.Lerp(playerModule.flutterTimeAdd / playerModule.upFlightTime * Mathf.PI, Mathf.Max(playerModule.flutterTimeAdd - 1, 0) / playerModule.upFlightTime * Mathf.PI, timeStacker);
                flutterRotation = Mathf.Cos(angle + 0.5f);
                flutterRotation = Mathf.Abs(flutterRotation);
                innerRotation = Mathf.Deg2Rad * Mathf.Lerp(innerRotationMin, innerRotationMax, flutterRotation);

                flutterRotation = Mathf.Cos(angle + 0.2f);
                flutterRotation = Mathf.Abs(flutterRotation);
                outerRotation = Mathf.Deg2Rad * Mathf.Lerp(outerRotationMin, outerRotationMax, flutterRotation);

                WingAnimation(playerModule, dif, bodyRotation, innerRotation, outerRotation, i);

                TriangleMesh wing = sLeaser.sprites[playerModule.WingSprite(i)] as TriangleMesh;

                // 後々の計算で使う関係上体の中心に関する点から動かすことは変えちゃだめ
                wing.MoveVertice(0, sLeaser.sprites[0].GetPosition() + wingLift * Vector2.up);
                // Every vertex is lerped from vertex 0 by angle, so at angle 0 the wing collapses
                // onto a single point and is not seen; Vector2.Lerp clamps its factor, so any
                // angle of 1 or more leaves the wing fully open.
                wing.MoveVertice(5, Vector2.Lerp(wing.vertices[0], wing.vertices[0] - dif + wingLift * Vector2.up, angle));
                wing.MoveVertice(1, Vector2.Lerp(wing.vertices[0], wing.vertices[0] + 1.2f * innerWing, angle));
                wing.MoveVertice(2, Vector2.Lerp(wing.vertices[0], wing.vertices[1] + 0.8f * outerWing, angle));
                wing.MoveVertice(4, Vector2.Lerp(wing.vertices[0], wing.vertices[5] + outerWing, angle));
                wing.MoveVertice(3, Vector2.Lerp(wing.vertices[0], wing.vertices[4] + 1.2f * innerWing, angle));

                // Hands are pinned to the wing only while it is at least partly open.
                if (angle > 0)
                {
                    // 持たせるときの制御
                    if (i == 0) playerGraphics.hands[1].pos = wing.vertices[1] + camPos;
                    else playerGraphics.hands[0].pos = wing.vertices[1] + camPos;
                }
            }
        }
        // つぁげ中ならば
        if (playerModule.superJumpCounter >= playerModule.superJumpTime)
        {
            if (!isScale)
            {
                // squatScale tracks how many ticks the counter is past superJumpTime: 1 tick past
                // at timeStacker 0.95 gives 1.95, which is above 1.9 and latches isScale, after
                // which the scale stays at 2 and sprite 3's drop is capped at 3.5.
                squatScale = Mathf.Lerp(playerModule.superJumpCounter - playerModule.superJumpTime, playerModule.superJumpCounter - playerModule.superJumpTime + 1, timeStacker);
                if (squatScale > 1.9f) isScale = true;
            }
            else
            {
                squatScale = 2f;
            }
            // Each sprite is lowered by its own multiple of squatScale, with sprite 3 moving the
            // most.
            sLeaser.sprites[0].y -= 1.25f * squatScale;
            sLeaser.sprites[1].y -= 1.25f * squatScale;
            sLeaser.sprites[3].y -= 1.75f * squatScale;
            sLeaser.sprites[5].y -= 1.0f * squatScale;
            sLeaser.sprites[6].y -= 1.0f * squatScale;
            sLeaser.sprites[7].y -= 1.0f * squatScale;
            sLeaser.sprites[8].y -= 1.0f * squatScale;
            sLeaser.sprites[9].y -= 1.25f * squatScale;
        }
        else
        {
            // Cleared as soon as the counter falls below superJumpTime, so the next charge scales
            // up from the start again.
            isScale = false;
        }
    }

    // 翼LONG LEGS
    #region LONG LEGS
    public static FAtlas wingAtlas;
    #endregion

    #region 羽の値
    /// <summary>
    /// Scratch vectors that WingAnimation writes and DrawSprites reads straight afterwards; because
    /// they are static, every wing of every player overwrites them.
    /// </summary>
    private static Vector2 innerWing;                       //羽の内側
    private static Vector2 outerWing;                       //羽の外側
    private static float wingLength = 25f;                  //羽の長さ基準
    private static float wingWidth = 20f;                   //羽の幅算出用基準
    /// <summary>
    /// Inside WingAnimation these names are shadowed by its parameters, so that method never writes
    /// these fields; DrawSprites fills them and passes them in.
    /// </summary>
    private static float innerRotation;                     //開く角度 内
    private static float outerRotation;                     //開く角度 外
    /// <summary>
    /// Update rewrites these four when flight starts: -20/0 in low gravity, 40/0 otherwise. Lerping
    /// from Min to Max means a blend factor of 1 gives 0 degrees, the open pose.
    /// </summary>
    private static float innerRotationMin = 40;             //開く角度 最小内
    private static float innerRotationMax = 0;              //開く角度 最大内
    private static float outerRotationMin = 40;             //開く角度 最小外
    private static float outerRotationMax = 0;              //開く角度 最大外

    /// <summary>
    /// Holds |cos| of the flutter phase only between the inner and outer angle calculations.
    /// </summary>
    private static float flutterRotation;

    private float squatScale;
    private bool isScale;
    #endregion

    // 死亡時のアニメーション
    private int frame = -1;
    /// <summary>
    /// PreventDie starts at frame 1 with the counter at 3. Each Update counts down and, on reaching
    /// 0, reloads 3 and advances the frame, so frames 1 to 10 each last three updates and the
    /// effect returns to -1 after 30 updates.
    /// </summary>
    private int frameCounter;
    private Vector2 effectPos;
    private const int FrameMax = 10;
    // その辺
    private System.WeakReference<PlayerGraphics> playerRef;
    /// <summary>
    /// Stays at int.MaxValue until InitSprites runs, which makes AddToContainer add nothing before
    /// the extra sprites exist.
    /// </summary>
    private int startIndex = int.MaxValue;
    public int DeathSprite => startIndex;

    public void Update() 
    {
        // Runs once per game tick, and its counters feed the interpolation in DrawSprites.
        if (!playerRef.TryGetTarget(out PlayerGraphics playerGraphics) || !PlayerHooks.modules.TryGetValue(playerGraphics.player, out var playerModule)) return;
        // 光源
        if (playerGraphics.lightSource != null) playerGraphics.lightSource.color = Color.red;
        // 死亡エフェクト
        if (frame != -1)
        {
            if (frameCounter > 0) frameCounter--;
            if (frameCounter == 0)
            {
                frameCounter = 3;
                frame++;
                if (frame > FrameMax) frame = -1;
            }
        }
        // 重力減少下で開いているか
        if (playerModule.isFlying)
        {
            // 開く動作のフレームが0ならば (少しでも開く動作のコードを通して欲しい、そのため一つ前のif文が入っていない)
            if (playerModule.flightTime == 0)
            {
                // flightTime is not advanced here; while it is 0 the flutter timer is reset and
                // the angle range is chosen for the current gravity.
                playerModule.flutterTimeAdd = 0;

                // 初期の開く動作(重力低下)
                if (playerGraphics.player.room.gravity <= 0.5f)
                {
                    // 外・内 ともに 閉/開 どちらも一致した値　開いたとき0、閉じた状態を正とする角度にしました
                    innerRotationMin = -20;
                    innerRotationMax = 0;

                    outerRotationMin = -20;
                    outerRotationMax = 0;
                }
                // 初期の開く動作(重力増加)
                else
                {
                    innerRotationMin = 40f;
                    innerRotationMax = 0;

                    outerRotationMin = 40f;
                    outerRotationMax = 0;
                }
            }
            // 滑空動作
            else if (playerGraphics.player.room.gravity <= 0.5 && playerGraphics.player.Consious && !playerGraphics.player.Stunned)
            {
                // In low gravity, with the player conscious and not stunned, the timer cycles from
                // 0 to upFlightTime−1 for a repeating flap.
                playerModule.flutterTimeAdd++;
                if (playerModule.flutterTimeAdd >= playerModule.upFlightTime)
                {
                    playerModule.flutterTimeAdd = 0;
                }
            }
            // 滑空動作に遷移する前のアレ
            else
            {
                // Otherwise the timer counts up only until flightTime passes upFlightTime, and
                // then holds.
                if (playerModule.flightTime <= playerModule.upFlightTime)
                {
                    playerModule.flutterTimeAdd++;
                }
            }
        }
        else
        {
            if (playerModule.flutterTimeAdd > 0)
            {
                // Counting down by two closes the wing twice as fast as it opened; an odd value
                // passes through -1 for one update before the reset branch zeroes both timers.
                playerModule.flutterTimeAdd -= 2;
            }
            else
            {
                playerModule.flightTime = 0;
                playerModule.flutterTimeAdd = 0;
            }
        }
    }

    public void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContainer)
    {
        // Only sprites from startIndex onward are placed here, into Midground when no container is
        // given.
        if (sLeaser.sprites.Length > startIndex)
        {
            newContainer ??= rCam.ReturnFContainer("Midground");
            for (int i = startIndex; i < sLeaser.sprites.Length; i++)
            {
                newContainer.AddChild(sLeaser.sprites[i]);
            }
        }
    }

    public void PreventDie()
    {
        if (!playerRef.TryGetTarget(out PlayerGraphics playerGraphics)) return;
        // The effect is anchored at the player's first draw position at this moment; DrawSprites
        // only subtracts camPos, so the effect stays put while the player moves.
        frame = 1;
        frameCounter = 3;
        effectPos = playerGraphics.drawPositions[0, 0];
    }

    

    // 翼の動きを定義 角度計算など
    public static void WingAnimation(PlayerModule playerModule, Vector2 dif, float bodyRotation, float innerRotation, float outerRotation, int i)
    {
        // 翼の横の角度の算出
        if (!playerModule.isFlying)
        {
            // 真後ろ付けの勇者
            outerRotation = Mathf.Lerp(outerRotation, outerRotation + (bodyRotation / 3), Mathf.Abs(1 - Mathf.Cos(bodyRotation)));
        }

        // The inner arm is 20 long (0.8·25) and the outer arm 25, each pointing at its opening
        // angle minus bodyRotation, measured from +x. When not flying, the blend above first
        // shifts the outer angle by up to a third of bodyRotation, weighted by 1−cos, which is 0
        // upright and 1 at 90 degrees.
        innerWing = 0.8f * wingLength * new Vector2(Mathf.Cos(innerRotation - bodyRotation), Mathf.Sin(innerRotation - bodyRotation));
        outerWing = 1f * wingLength * new Vector2(Mathf.Cos(outerRotation - bodyRotation), Mathf.Sin(outerRotation - bodyRotation));

        // For wing 1, 2(v·d)d − v reflects v across the body axis d, so the second wing mirrors
        // the first.
        innerWing = i == 0 ? innerWing : (2 * Vector2.Dot(innerWing, dif.normalized) * dif.normalized) - innerWing;
        outerWing = i == 0 ? outerWing : (2 * Vector2.Dot(outerWing, dif.normalized) * dif.normalized) - outerWing;
        // tiltedRotation reaches the full inner angle once |sin bodyRotation| is 0.5 (30 degrees),
        // because Mathf.Lerp clamps its factor. fold is 0 when tiltedRotation is 0 and 1 from 90
        // degrees on; the inner arm is blended toward its mirror image by fold and the outer arm
        // by half of it.
        innerRotation = Mathf.Atan2(innerWing.x, innerWing.y);
        float tiltedRotation = Mathf.Lerp(0, innerRotation, 2 * Mathf.Abs(Mathf.Sin(bodyRotation)));
        float fold = Mathf.Lerp(1, 0, Mathf.Cos(tiltedRotation));
        innerWing = Vector2.Lerp(innerWing, (2 * Vector2.Dot(innerWing, dif.normalized) * dif.normalized) - innerWing, fold);
        outerWing = Vector2.Lerp(outerWing, (2 * Vector2.Dot(outerWing, dif.normalized) * dif.normalized) - outerWing, 0.5f * fold);

        // 上下方向をYに
        innerWing = VectorRotation(innerWing, -bodyRotation / 2);
        // Like the inner arm above, the outer arm is turned by half the body angle; a negative
        // argument to VectorRotation turns counterclockwise.
        outerWing = VectorRotation(outerWing, -bodyRotation / 2);
        if (playerModule.isFlying)
        {
            // In flight the outer arm folds onto the inner arm as the body tilts, completely at 90
            // degrees.
            outerWing = Vector2.Lerp(outerWing, innerWing, Mathf.Abs(Mathf.Sin(bodyRotation)));
        }
        // 上下反転　左右
        if (Mathf.Abs(bodyRotation) > 105 * Mathf.Deg2Rad)
        {
            // Past 105 degrees wing 1 is reflected again, which undoes the earlier mirror. Both
            // arms are then scaled by |cos 2·bodyRotation| between half and full length, since
            // sin(2b−π/2) = −cos 2b: about 0.93 at 105 degrees, 0.5 at 135 and full length at 180.
            innerWing = i == 0 ? innerWing : (2 * Vector2.Dot(innerWing, dif.normalized) * dif.normalized) - innerWing;
            outerWing = i == 0 ? outerWing : (2 * Vector2.Dot(outerWing, dif.normalized) * dif.normalized) - outerWing;
            innerWing = Vector2.Lerp(0.5f * innerWing, innerWing, Mathf.Abs(Mathf.Sin((bodyRotation * 2) - (Mathf.PI / 2))));
            outerWing = Vector2.Lerp(0.5f * outerWing, outerWing, Mathf.Abs(Mathf.Sin((bodyRotation * 2) - (Mathf.PI / 2))));
        }
    }

    /// <summary>
    /// Sets layering only. The thresholds ±1.6 rad (about 92 degrees) and ±0.3 rad (about 17
    /// degrees) split the angle into bands: beyond ±1.6 both wings go in front of sprite 9, from
    /// -1.6 to -0.3 only wing 1 does, from 0.3 to 1.6 only wing 0 does, and near zero both wings
    /// are sent behind sprite 0.
    /// </summary>
    public static void WingLevel(PlayerModule playerModule, RoomCamera.SpriteLeaser sLeaser, float bodyRotation)
    {
        // 体の傾きによって重なる順番を決定
        // 前を向いている時は
        if (bodyRotation < -1.6)
        {
            sLeaser.sprites[playerModule.WingSprite(1)].MoveInFrontOfOtherNode(sLeaser.sprites[9]); // 杖
            sLeaser.sprites[playerModule.WingSprite(1)].MoveInFrontOfOtherNode(sLeaser.sprites[playerModule.WingSprite(1)]);
            for (int i = 0; i < 2; i++)
            {
                sLeaser.sprites[playerModule.WingSprite(i)].MoveInFrontOfOtherNode(sLeaser.sprites[9]); // 杖
                sLeaser.sprites[playerModule.WingSprite(i)].MoveInFrontOfOtherNode(sLeaser.sprites[playerModule.WingSprite(i)]);
            }
        }
        else if (bodyRotation > 1.6)
        {
            sLeaser.sprites[playerModule.WingSprite(1)].MoveInFrontOfOtherNode(sLeaser.sprites[9]); // 杖
            sLeaser.sprites[playerModule.WingSprite(1)].MoveInFrontOfOtherNode(sLeaser.sprites[playerModule.WingSprite(1)]);
            for (int i = 0; i < 2; i++)
            {
                sLeaser.sprites[playerModule.WingSprite(i)].MoveInFrontOfOtherNode(sLeaser.sprites[9]); // 杖
                sLeaser.sprites[playerModule.WingSprite(i)].MoveInFrontOfOtherNode(sLeaser.sprites[playerModule.WingSprite(i)]);
            }
        }
        // 右を向いている時は
        else if (bodyRotation < -0.3)
        {
            sLeaser.sprites[playerModule.WingSprite(1)].MoveInFrontOfOtherNode(sLeaser.sprites[9]);
            sLeaser.sprites[playerModule.WingSprite(1)].MoveInFrontOfOtherNode(sLeaser.sprites[playerModule.WingSprite(1)]);
            sLeaser.sprites[playerModule.WingSprite(1)].MoveInFrontOfOtherNode(sLeaser.sprites[playerModule.WingSprite(1)]);
        }
        // 左を向いている時は
        else if (bodyRotation > 0.3)
        {
            sLeaser.sprites[playerModule.WingSprite(0)].MoveInFrontOfOtherNode(sLeaser.sprites[9]);
            sLeaser.sprites[playerModule.WingSprite(0)].MoveInFrontOfOtherNode(sLeaser.sprites[playerModule.WingSprite(0)]);
            sLeaser.sprites[playerModule.WingSprite(0)].MoveInFrontOfOtherNode(sLeaser.sprites[playerModule.WingSprite(0)]);
        }
        // 左右を向いている時は
        else
        {
            for (int i = 0; i < 2; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    // Wing 1 is moved last, so it sits directly behind sprite 0 with wing 0 behind
                    // it.
                    sLeaser.sprites[playerModule.WingSprite(i)].MoveBehindOtherNode(sLeaser.sprites[0]);
                }
            }
        }
    }

    // 回転中の点の座標を求める式　中身は回転行列
    // 点を回転させる時に使う計算
    public static Vector2 VectorRotation(Vector2 vector, float rotation)
    {
        // The matrix [cos sin; −sin cos] turns clockwise for a positive angle, so (1,0) rotated by
        // π/2 gives (0,−1).
        Vector2 v = default;
        v.x = (vector.x * Mathf.Cos(rotation)) + (vector.y * Mathf.Sin(rotation));
        v.y = -vector.x * Mathf.Sin(rotation) + (vector.y * Mathf.Cos(rotation));
        return v;
    }
}
