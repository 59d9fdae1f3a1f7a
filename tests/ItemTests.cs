/*
 * Checks TheGrimm's crafting. Holding pickup with food turns a plain spear into a fire spear and a
 * swallowed rock into a fireball, and an electric spear shocks the holder instead. The tests also
 * save and load fire spears, and check that thrown fire weapons burn creatures. Food counts and
 * the object counts in the update list show what each craft used and made.
 */
using System.Linq;
using Example;
using Xunit;

namespace Tests
{
    public class ItemTests
    {
        /// <summary>
        /// Spawns the item with two food, then one pickup tick, so that the callers' Until loops
        /// can keep holding pickup.
        /// </summary>
        private static Host Craft(string item) => Script.Start("TheGrimm", "", "", item + " food=2", "pckp");

        [Fact]
        public void APlainSpearHeldWithFoodIsCraftedIntoAFireSpearForOneFood()
        {
            // Crafting costs one of the two food.
            var host = Craft("+spear").Until("pckp", h => h.Hand(0) == "FireSpear", 60);
            Assert.Equal(1, host.player.FoodInStomach);
            // Exactly one spear remains, so the plain spear is replaced by the fire spear rather
            // than joined by it.
            Assert.Single(host.room.physicalObjects[0].OfType<Spear>());
        }

        [Fact]
        public void AChargedElectricSpearShocksAndStays()
        {
            // A charged electric spear is not crafted: it stays a Spear, keeps its charge, uses no
            // food and makes a single ZapFlash.
            var host = Craft("+electric").Until("pckp", h => h.player.stun > 0, 60);
            Assert.Equal("Spear", host.Hand(0));
            Assert.True(((Spear)host.player.grasps[0].grabbed).abstractSpear.electric);
            Assert.Equal(2, host.player.FoodInStomach);
            Assert.Equal(1, host.Count("ZapFlash"));
        }

        [Fact]
        public void AFireSpearIsSavedAndLoadedAsAFireSpearAndAPlainOneAsAPlainSpear()
        {
            // Tick returns the lines logged during that tick, and the save line should end in the
            // marker "1F" for a fire spear and "0F" for a plain one.
            string fire = Craft("+spear").Until("pckp", h => h.Hand(0) == "FireSpear", 60).Tick("save").Single();
            string plain = Script.Start("TheGrimm", "", "", "+spear").Tick("save").Single();
            Assert.EndsWith("<oA>1F", fire);
            Assert.EndsWith("<oA>0F", plain);

            var host = Script.Start("TheGrimm", "");
            // The "saved: " prefix is cut off so that the bare data is passed to load.
            Assert.Equal("loaded: FireSpear", host.Tick("load " + fire.Substring("saved: ".Length)).Single());
            Assert.Equal("loaded: Spear", host.Tick("load " + plain.Substring("saved: ".Length)).Single());
        }

        [Fact]
        public void AThrownFireSpearBurnsWhatIsBesideTheCreatureItHits()
        {
            // Spawns a target and a second creature beside it, throws at the target, checks the
            // target died, and returns the second creature, since host.creature is the one spawned
            // last.
            Creature Beside(Host h)
            {
                var hit = h.Play("+creature").creature;
                h.Play("+creature", "thrw", "", "", "");
                Assert.True(hit.dead);
                return h.creature;
            }
            Assert.True(Beside(Craft("+spear").Until("pckp", h => h.Hand(0) == "FireSpear", 60)).health < 1f);
            // A plain spear kills the target but leaves the creature beside it unhurt.
            Assert.Equal(1f, Beside(Script.Start("TheGrimm", "", "", "+spear", "pckp")).health);
        }

        [Fact]
        public void ARockSwallowedWithFoodBecomesAFireballThatBurstsWhenThrown()
        {
            // With one food, holding pickup swallows the rock and turns it into a GrimmFireBall,
            // which uses up the food.
            var host = Script.Start("TheGrimm", "", "", "+rock food=1", "pckp").Until("pckp", h => h.player.objectInStomach != null);
            Assert.Equal("GrimmFireBall", host.player.objectInStomach.type.value);
            Assert.Equal(0, host.player.FoodInStomach);

            // Holding pickup again brings the fireball up into hand 0, and the throw should remove
            // it and leave a single FireBurst.
            host.Play("").Until("pckp", h => h.Hand(0) == "FireBall").Play("", "+creature", "thrw", "", "");
            Assert.True(host.creature.health < 1f);
            Assert.Equal(0, host.Count("FireBall"));
            Assert.Equal(1, host.Count("FireBurst"));

            // Without food the swallowed rock stays a Rock.
            var hungry = Script.Start("TheGrimm", "", "", "+rock", "pckp").Until("pckp", h => h.player.objectInStomach != null);
            Assert.Equal("Rock", hungry.player.objectInStomach.type.value);
        }
    }
}
