using System.Linq;
using Example;
using Xunit;

namespace Tests
{
    public class MovementTests
    {
        /// <summary>Jumps from the floor and waits until the player is airborne with canJump run out.</summary>
        private static Host Airborne() => Script.Start("TheGrimm", "", "", "", "jmp", "", "", "", "", "");

        [Fact]
        public void FlightStartsInTheAirMovesWithTheInputAndStopsOnLanding()
        {
            var host = Airborne().Play("jmp x=1");
            Assert.True(host.Get<bool>("isFlying"));
            float x = host.player.mainBodyChunk.pos.x;
            host.Repeat("x=1", 8);
            Assert.True(host.player.mainBodyChunk.pos.x > x + 20);
            Assert.True(host.player.gravity < 0.9f && host.player.airFriction < 0.999f);

            host.Until("y=-1", h => h.player.canJump > 0).Play("", "");
            Assert.False(host.Get<bool>("isFlying"));
            Assert.Equal(0.9f, host.player.gravity);

            // The tick that ends flight on landing walks once, no further than a plain slugcat's step.
            float Step(Host h) => h.Play("x=1").player.bodyChunks[1].vel.x;
            Assert.True(Step(Airborne().Play("jmp").Until("y=-1", h => h.player.canJump > 0)) < Step(Script.Start("White", "", "", "")));
        }

        [Fact]
        public void FlightIsBlockedAfterHangingFromABeamAndWhileHoldingDown()
        {
            var host = Airborne();
            host.player.animation = Player.AnimationIndex.HangFromBeam;
            host.Play("");
            host.player.animation = Player.AnimationIndex.None;
            host.Play("jmp");
            Assert.False(host.Get<bool>("isFlying"));

            Assert.False(Airborne().Play("jmp y=-1").Get<bool>("isFlying"));
        }

        [Fact]
        public void ACrouchJumpHeldPast60TicksRisesHigherThanAPlainJump()
        {
            float Peak(Host h) => Enumerable.Range(0, 40).Select(_ => h.Play("").player.mainBodyChunk.pos.y).Max();
            float plain = Peak(Script.Start("TheGrimm", "", "", "jmp"));

            var host = Script.Start("TheGrimm", "", "").Repeat("y=-1 jmp", 62);
            // The charged body squats: the body sprite is drawn below the body.
            Assert.True(host.Sprites()[0].y < host.player.bodyChunks[0].pos.y - 2f);
            Assert.True(Peak(host) > plain + 100f);
        }
    }
}
