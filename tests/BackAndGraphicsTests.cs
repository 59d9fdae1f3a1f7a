/*
 * Checks two things: the long pickup press that moves spears between the hands and the back, and
 * the sprites the TheGrimm graphics module draws. Sprites are found by index in the player's
 * sprite leaser: 0 body, 2 tail, 3 head, 10 red colour, 12 death effect and 13 a wing mesh. Wing
 * state is read from vertex spacing. A reflection call reaches the module's rotation helper.
 */
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class BackAndGraphicsTests
    {
        /// <summary>
        /// Counts weapons in layer 0 of the room's physical objects whose mode is OnBack.
        /// </summary>
        private static int OnBack(Host h) => h.room.physicalObjects[0].OfType<Weapon>().Count(w => w.mode == Weapon.Mode.OnBack);

        [Fact]
        public void HoldingPickupStashesASpearOnTheBackAndDrawsItAgain()
        {
            // One tick of pickup and then 21 more make a 22-tick hold, and the stash must finish
            // within it.
            var host = Script.Start("TheGrimm", "", "", "+spear", "pckp").Repeat("pckp", 21);
            Assert.Equal(1, OnBack(host));
            Assert.Null(host.Hand(0));

            // The empty line releases pickup, so the next hold starts a new press that draws the
            // spear back into hand 0.
            host.Play("").Repeat("pckp", 21);
            Assert.Equal(0, OnBack(host));
            Assert.Equal("Spear", host.Hand(0));

            // With both hands full, a spear picked up goes straight to the back.
            host.Play("", "+rock", "pckp", "", "+spear", "pckp");
            // Both hands are checked in order: the drawn spear stays in hand 0 and the rock in
            // hand 1.
            Assert.Equal(new[] { "Spear", "Rock" }, new[] { host.Hand(0), host.Hand(1) });
            Assert.Equal(1, OnBack(host));
        }

        [Fact]
        public void ASpearInTheSecondHandIsStashedRatherThanAnotherDrawn()
        {
            // After the throw leaves a spear held, the long press is expected to stash that spear
            // instead of drawing the one on the back, which gives two spears on the back and empty
            // hands.
            var host = Script.Start("TheGrimm", "", "", "+spear", "pckp").Repeat("pckp", 21)
                .Play("", "+rock", "pckp", "", "+spear", "pckp", "", "thrw").Repeat("pckp", 21);
            Assert.Equal(2, OnBack(host));
            Assert.Null(host.Hand(0));
            Assert.Null(host.Hand(1));
        }

        [Fact]
        public void TheSlugcatDrawsItsOwnBodyRedLightAndWingsThatOpenInFlightAndFoldOnLanding()
        {
            // A wing counts as open when vertices 0 and 2 of mesh 13 are more than one unit apart,
            // so a folded wing keeps them within one unit.
            bool Open(Host h) => Vector2.Distance(((TriangleMesh)h.Sprites()[13]).vertices[0], ((TriangleMesh)h.Sprites()[13]).vertices[2]) > 1f;
            var host = Script.Start("TheGrimm", "", "", "", "jmp", "", "", "", "", "");
            var sprites = host.Sprites();
            Assert.Equal("TheGrimmBodyA", sprites[0].element.name);
            Assert.Equal("GrimmTail", sprites[2].element.name);
            Assert.Equal("TheGrimmHeadA0", sprites[3].element.name);
            Assert.Equal(Color.red, sprites[10].color);
            Assert.Equal(Color.red, ((PlayerGraphics)host.player.graphicsModule).lightSource.color);
            Assert.False(Open(host));

            // A jump followed by holding right keeps the slugcat airborne for the open check.
            host.Play("jmp x=1", "x=1", "x=1");
            Assert.True(Open(host));
            // Holding down until canJump is positive means the slugcat has landed, and 20 more
            // ticks give the wings time to fold.
            host.Until("y=-1", h => h.player.canJump > 0).Repeat("", 20);
            Assert.False(Open(host));

            Assert.Equal("BodyA", Script.Start("White", "").Sprites()[0].element.name);
        }

        [Fact]
        public void TheDeathEffectRunsItsFramesAndHides()
        {
            // Forty idle ticks let the start settle, so the death sprite is expected to be hidden
            // before "die".
            var host = Script.Start("TheGrimm", "", "").Repeat("", 40);
            var death = host.Sprites()[12];
            Assert.False(death.isVisible);
            host.Play("die");
            Assert.True(death.isVisible);
            Assert.Equal("GrimmDeathEffect1", death.element.name);
            // Fifteen ticks move the effect from frame 1 to frame 6, and 20 more end it.
            host.Repeat("", 15);
            Assert.Equal("GrimmDeathEffect6", death.element.name);
            host.Repeat("", 20);
            Assert.False(death.isVisible);
        }

        [Fact]
        public void ShortcutAndGuideColoursAreRedAndRivuletIsTrueForThisSlugcatOnly()
        {
            var grimm = Script.Start("TheGrimm", "");
            Assert.Equal(Color.red, grimm.player.ShortCutColor());
            Assert.Equal(Color.red, grimm.guide.MainColor);
            Assert.True(grimm.player.isRivulet);

            var other = Script.Start("White", "");
            Assert.NotEqual(Color.red, other.player.ShortCutColor());
            Assert.NotEqual(Color.red, other.guide.MainColor);
            Assert.False(other.player.isRivulet);
        }

        [Fact]
        public void VectorRotationIsAStandardRotation()
        {
            // The module's assembly is found from the runtime type of the player's module, because
            // the static VectorRotation method is looked up by name there.
            var rotate = Host.Module(Script.Start("TheGrimm", "").player).GetType().Assembly
                .GetType("TheGrimm.Hooks.PlayerGraphicsModule").GetMethod("VectorRotation");
            // Turning (1, 0) by π/2 to (0, -1) shows a clockwise turn: x' = x cos a + y sin a = 0
            // and y' = -x sin a + y cos a = -1.
            var turned = (Vector2)rotate.Invoke(null, new object[] { new Vector2(1f, 0f), Mathf.PI / 2f });
            // Four decimal places are compared because the float cosine of π/2 is not exactly
            // zero.
            Assert.Equal(0f, turned.x, 4);
            Assert.Equal(-1f, turned.y, 4);
        }
    }
}
