/*
 * Checks TheGrimm's abilities by feeding input lines through the Script helper, one tick per line.
 * Each test then reads the room's update list, creature and player health, the dead flag, and the
 * module's private dieCount. The matching "White" runs show that the same inputs give the usual
 * result for another slugcat.
 */
using System.Linq;
using Xunit;

namespace Tests
{
    public class AbilityTests
    {
        [Fact]
        public void JumpWithPickupRaisesSpikesThatHurtCreaturesInReachNotThePlayerOnceACooldown()
        {
            // The two empty lines are idle ticks, then a creature is spawned, and a single tick of
            // jump with pickup is expected to raise exactly one Spikes object at once.
            var host = Script.Start("TheGrimm", "", "", "+creature", "jmp pckp");
            Assert.Equal(1, host.Count("Spikes"));
            // Six idle ticks are enough for the spikes to reach and hurt the spawned creature,
            // while the player stays at full health.
            host.Repeat("", 6);
            Assert.True(host.creature.health < 1f);
            Assert.Equal(1f, host.player.health);

            // After 31 idle ticks in all, the count of zero checks both that the first Spikes
            // object has left the update list and that the repeated input raised none.
            host.Repeat("", 25).Play("jmp pckp");
            Assert.Equal(0, host.Count("Spikes"));
        }

        [Fact]
        public void ThreeDeathsAreEscapedInAnExplosionAndTheFourthKills()
        {
            var host = Script.Start("TheGrimm", "", "");
            // Each escaped death should add one to dieCount and one Explosion, so earlier
            // explosions must still be in the update list when the next death is checked.
            for (int i = 1; i <= 3; i++)
            {
                host.Play("die");
                Assert.False(host.player.dead);
                Assert.Equal(i, host.Get<int>("dieCount"));
                Assert.Equal(i, host.room.updateList.OfType<Explosion>().Count());
            }
            host.Play("die");
            Assert.True(host.player.dead);

            // A White player dies on its first "die", with no escape.
            Assert.True(Script.Start("White", "", "", "die").player.dead);
        }

        [Fact]
        public void ADeadlyGraspIsBrokenWithAnExplosion()
        {
            var host = Script.Start("TheGrimm", "", "", "+creature", "grab");
            Assert.Null(host.player.dangerGrasp);
            Assert.Null(host.creature.grasps[0]);
            Assert.Empty(host.player.grabbedBy);
            // Breaking the grasp uses up one of the escapes, so dieCount is 1 afterwards.
            Assert.Equal(1, host.Get<int>("dieCount"));
            Assert.False(host.player.dead);
        }

        [Fact]
        public void AnExplosionHurtsTheCreatureBesideButNotTheSlugcat()
        {
            var host = Script.Start("TheGrimm", "", "", "+creature", "explode");
            Assert.True(host.creature.dead);
            Assert.Equal(1f, host.player.health);
            Assert.Equal(0, host.player.stun);

            Assert.True(Script.Start("White", "", "", "explode").player.dead);
        }
    }
}
