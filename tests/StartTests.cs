/*
 * Drives a Host example with input lines, one tick per line, and gives tests short ways to read
 * its state. The Host is reached through the module object, reflection on its fields, grasps, the
 * update list and the camera's sprite leasers. Parallel test runs are turned off because the tests
 * share static state such as the Debug line list. The start test checks that a TheGrimm player
 * gets its module, its immunity and its three extra sprites, and that a White player gets none of
 * these.
 */
using System;
using System.Linq;
using Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Plays input lines through the host example, as the start does.</summary>
    public static class Script
    {
        public static Host Start(string slugcat = "TheGrimm", params string[] lines) => Play(new Host(slugcat), lines);

        public static Host Play(this Host host, params string[] lines)
        {
            // Every line is one Tick in order, and an empty line is an idle tick.
            foreach (var line in lines) host.Tick(line);
            return host;
        }

        public static Host Repeat(this Host host, string line, int times) => host.Play(Enumerable.Repeat(line, times).ToArray());

        /// <summary>Plays the line until the condition holds; fails past the limit.</summary>
        public static Host Until(this Host host, string line, Func<Host, bool> condition, int limit = 100)
        {
            // The condition is checked before each tick, so a condition that already holds costs
            // no ticks, and the limit caps the number of ticks played.
            for (int i = 0; i < limit && !condition(host); i++) host.Tick(line);
            // The condition is checked once more after the loop, so reaching the limit fails the
            // test.
            Assert.True(condition(host), "Not reached within " + limit + " ticks");
            return host;
        }

        public static object Module(this Host host) => Host.Module(host.player);
        public static T Get<T>(this Host host, string field) => Host.Field<T>(host.Module(), field);
        /// <summary>
        /// Gives null for an empty grasp, otherwise the runtime type name of the held object.
        /// </summary>
        public static string Hand(this Host host, int i) => host.player.grasps[i]?.grabbed.GetType().Name;
        public static int Count(this Host host, string type) => host.room.updateList.Count(o => o.GetType().Name == type);
        /// <summary>
        /// Single throws unless exactly one leaser draws the player's graphics module.
        /// </summary>
        public static FSprite[] Sprites(this Host host) => host.camera.spriteLeasers.Single(l => l.drawableObject == host.player.graphicsModule).sprites;
    }

    public class StartTests
    {
        [Fact]
        public void PluginLoadsAndAPlayerOfSlugNameGetsItsModules()
        {
            var host = Script.Start("TheGrimm", "");
            Assert.NotNull(host.Module());
            Assert.True(host.player.abstractCreature.tentacleImmune);
            // The graphics module adds the death sprite and two wings after the 12 sprites.
            Assert.Equal(15, host.Sprites().Length);
            Assert.Contains(UnityEngine.Debug.lines, l => l.EndsWith("PlayerGraphics Hooks Loaded"));
            // No line may start with "Exception", which is the prefix LogException gives, so a
            // hook that caught an error fails the test.
            Assert.DoesNotContain(UnityEngine.Debug.lines, l => l.StartsWith("Exception"));

            var other = Script.Start("White", "");
            // A non-TheGrimm player gets no module.
            Assert.Null(other.Module());
            Assert.False(other.player.abstractCreature.tentacleImmune);
            Assert.Equal(12, other.Sprites().Length);
        }
    }
}
