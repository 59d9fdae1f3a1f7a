// The host: plays the game's part around the plug-in. It loads mod/plugins/*.dll as BepInEx does,
// calls RainWorld.OnModsInit, starts a story session with the player in a room with a camera, and
// plays one tick per input line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx;
using UnityEngine;

namespace Example
{
    public class Host
    {
        /// <summary>
        /// Shared by every Host in the process. Once it is set, LoadMods returns it at once, so
        /// plug-ins are loaded and OnModsInit runs only on the first call.
        /// </summary>
        private static RainWorld rainWorld;
        /// <summary>
        /// Holds the assembly loaded last by LoadMods. Module looks up the plug-in's types in it
        /// and gives null while it is unset.
        /// </summary>
        private static Assembly plugin;
        /// <summary>
        /// Counts the Debug.lines already handed out by TakeLog, so each call returns only newer
        /// lines.
        /// </summary>
        private int logRead;

        public readonly RainWorldGame game;
        public readonly Room room;
        public readonly RoomCamera camera;
        public readonly Player player;
        public readonly OverseerGraphics guide;
        /// <summary>
        /// Null until a line holds "+creature", and each "+creature" replaces it. The word "grab"
        /// acts through this creature, so it needs an earlier "+creature".
        /// </summary>
        public Creature creature;

        /// <summary>The mod folder: the nearest "mod" folder above the program.</summary>
        public static string ModFolder
        {
            get
            {
                // Walks up from the program's base directory through each parent. The first
                // directory whose "mod" subfolder holds modinfo.json wins. For example, starting
                // at bin/Debug it checks bin/Debug/mod, then bin/mod, and so on. Reaching the root
                // with no match throws.
                for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
                    if (File.Exists(Path.Combine(dir.FullName, "mod", "modinfo.json"))) return Path.Combine(dir.FullName, "mod");
                throw new DirectoryNotFoundException("No mod folder above " + AppDomain.CurrentDomain.BaseDirectory);
            }
        }

        /// <summary>Creates each plug-in class and calls its OnEnable, then RainWorld.OnModsInit; once a process.</summary>
        public static RainWorld LoadMods()
        {
            if (rainWorld != null) return rainWorld;
            // Added before OnModsInit runs below, since that is when the plug-in loads its atlases
            // by relative path.
            Futile.atlasManager.searchPaths.Add(ModFolder);
            rainWorld = new RainWorld();
            foreach (var dll in Directory.GetFiles(Path.Combine(ModFolder, "plugins"), "*.dll"))
            {
                plugin = Assembly.LoadFrom(dll);
                // Only classes that derive from BaseUnityPlugin and carry BepInPlugin count.
                // Private constructors and a private OnEnable are allowed. When a type has no
                // OnEnable, the null-conditional call skips the whole call, so the type is not
                // even instantiated.
                foreach (var type in plugin.GetTypes().Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && t.GetCustomAttribute<BepInPlugin>() != null))
                    type.GetMethod("OnEnable", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(Activator.CreateInstance(type, true), null);
            }
            // Runs after every plug-in's OnEnable, so the OnModsInit hooks they attach are in
            // place and run now.
            rainWorld.OnModsInit();
            return rainWorld;
        }

        public Host(string slugcat)
        {
            // LoadMods comes first, so the plug-in's hooks are attached before any game object
            // below is built.
            game = new RainWorldGame(LoadMods(), new SlugcatStats.Name(slugcat));
            var abstractRoom = new AbstractRoom(0);
            game.world.abstractRooms.Add(abstractRoom);
            // The abstract room is added to the world before the room is realized, so
            // WorldCoordinate room index 0 resolves to it.
            room = new Room(game, game.world, abstractRoom);
            camera = new RoomCamera(game, room);
            game.cameras = new[] { camera };
            // Room index 0 matches the AbstractRoom(0) made above. PlaceInRoom then puts every
            // body chunk at the middle of that tile.
            var abstractPlayer = new AbstractCreature(game.world, new WorldCoordinate(0, 25, 0, -1), game.GetNewID());
            abstractRoom.AddEntity(abstractPlayer);
            player = new Player(abstractPlayer, game.world);
            player.PlaceInRoom(room);
            // The overseer is never placed in the room, so it never updates. Only its graphics are
            // kept, for the guide colour in State.
            var overseer = new Overseer(new AbstractCreature(game.world, abstractPlayer.pos, game.GetNewID()), game.world) { PlayerGuide = true };
            guide = new OverseerGraphics(overseer);
        }

        /// <summary>The plug-in's module of a player, or null: read for the state line only.</summary>
        public static object Module(Player player)
        {
            // Reaches PlayerHooks.modules by reflection. The table is null if no plug-in was
            // loaded, or if the type or field is not found.
            var table = plugin?.GetType("TheGrimm.Hooks.PlayerHooks")?.GetField("modules")?.GetValue(null);
            var args = new object[] { player, null };
            // TryGetValue's out argument is written back into args[1]. That slot is returned when
            // the player has an entry and null otherwise.
            return table != null && (bool)table.GetType().GetMethod("TryGetValue").Invoke(table, args) ? args[1] : null;
        }

        /// <summary>
        /// GetField with no binding flags finds public fields only, and the value is cast straight
        /// to T.
        /// </summary>
        public static T Field<T>(object obj, string name) => (T)obj.GetType().GetField(name).GetValue(obj);

        public List<string> TakeLog()
        {
            // Skips what earlier calls returned, then moves logRead to the current count. Lines
            // logged between the two steps would be counted without being returned.
            var lines = Debug.lines.Skip(logRead).ToList();
            logRead = Debug.lines.Count;
            return lines;
        }

        private void Add(AbstractPhysicalObject apo)
        {
            // The entity is added to the abstract room first, because RealizeInRoom finds its room
            // through the entity's position.
            room.abstractRoom.AddEntity(apo);
            apo.RealizeInRoom();
            // Overrides the tile-middle position that PlaceInRoom gave, so new objects appear at
            // the player's body.
            apo.realizedObject.firstChunk.HardSetPosition(player.mainBodyChunk.pos);
        }

        /// <summary>Applies a line's events, then plays one tick with its input. Returns what the line prints.</summary>
        public List<string> Tick(string line)
        {
            var output = new List<string>();
            var input = new Player.InputPackage();
            // A null separator splits on any whitespace. Empty entries are dropped, so a blank
            // line plays a tick with no input.
            var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            var world = game.world;
            // Every object this line creates gets the player's current tile as its abstract
            // position.
            var here = room.GetWorldCoordinate(player.mainBodyChunk.pos);
            for (int i = 0; i < words.Length; i++)
            {
                string word = words[i], value = word.Contains("=") ? word.Substring(word.IndexOf('=') + 1) : null;
                // A word with "=" is matched on its prefix, "=" included. For example, "x=-1"
                // matches case "x=" with value "-1". A word without "=" must match a case in full.
                switch (value == null ? word : word.Substring(0, word.IndexOf('=') + 1))
                {
                    case "jmp": input.jmp = true; break;
                    case "pckp": input.pckp = true; break;
                    case "thrw": input.thrw = true; break;
                    case "x=": input.x = int.Parse(value); break;
                    case "y=": input.y = int.Parse(value); break;
                    case "food=": player.foodInStomach = int.Parse(value); break;
                    // Parsing uses the invariant culture, so "0.5" reads the same under any
                    // locale.
                    case "gravity=": room.gravity = float.Parse(value, CultureInfo.InvariantCulture); break;
                    case "+spear": Add(new AbstractSpear(world, null, here, game.GetNewID(), false)); break;
                    case "+electric": Add(new AbstractSpear(world, null, here, game.GetNewID(), false, true)); break;
                    case "+rock": Add(new AbstractPhysicalObject(world, AbstractPhysicalObject.AbstractObjectType.Rock, null, here, game.GetNewID())); break;
                    case "+creature":
                        var abstractCreature = new AbstractCreature(world, here, game.GetNewID());
                        room.abstractRoom.AddEntity(abstractCreature);
                        creature = new Creature(abstractCreature, world);
                        creature.PlaceInRoom(room);
                        // The creature is put 40 units ahead of the player, on the side the player
                        // faces.
                        creature.firstChunk.HardSetPosition(player.mainBodyChunk.pos + new Vector2(player.flipDirection * 40f, 0));
                        break;
                    case "die": player.Die(); break;
                    // Grasp 0 is used. Because the grabber is not a player, Creature.Grab also
                    // records the grasp as the player's dangerGrasp.
                    case "grab": creature.Grab(player, 0); break;
                    // Centred on the player's own main chunk, with lifeTime 10, radius 200, force
                    // 6.2, damage 2 and stun 280. At distance 0 the intensity is full, so the
                    // player takes the whole damage.
                    case "explode": room.AddObject(new Explosion(room, null, player.mainBodyChunk.pos, 10, 200f, 6.2f, 2f, 280f, 0f, null, 0.7f, 0f, 1f)); break;
                    case "save":
                        // Each spear's text is its save string, as built by
                        // AbstractSpear.ToString.
                        foreach (var entity in room.abstractRoom.entities.OfType<AbstractSpear>())
                            output.Add("saved: " + entity);
                        break;
                    case "load":
                        // The rest of the line is joined back with single spaces and read as one
                        // save string.
                        var loaded = SaveState.AbstractPhysicalObjectFromString(world, string.Join(" ", words.Skip(i + 1)));
                        room.abstractRoom.AddEntity(loaded);
                        loaded.RealizeInRoom();
                        output.Add("loaded: " + loaded.realizedObject?.GetType().Name);
                        // Ends the word loop, so words after "load" are never read as events. The
                        // tick still runs.
                        i = words.Length;
                        break;
                    // Throws before the tick is played. Events earlier on the same line have
                    // already taken effect.
                    default: throw new ArgumentException("Unknown word: " + word);
                }
            }
            // Puts this line's input in slot 0 for the coming update. Every Tick writes the slot
            // again, with default input when the line sets none.
            RWInput.next[0] = input;
            game.Update();
            return output;
        }

        /// <summary>
        /// Formats with one decimal in the invariant culture; for example, 0.333 gives "0.3".
        /// </summary>
        private static string F(float f) => f.ToString("F1", CultureInfo.InvariantCulture);

        /// <summary>What the jobs change, on one line.</summary>
        public string State()
        {
            // When there is no module, "flying" reads false and "deathsEscaped" reads 0.
            var module = Module(player);
            var parts = new List<string>
            {
                "pos=" + player.mainBodyChunk.pos, "vel=" + player.mainBodyChunk.vel,
                "flying=" + (module != null && Field<bool>(module, "isFlying")), "canJump=" + player.canJump,
                "food=" + player.FoodInStomach, "dead=" + player.dead, "stun=" + player.stun,
                "hands=[" + string.Join(",", player.grasps.Select(g => g?.grabbed.GetType().Name ?? "-")) + "]",
                "stomach=" + (player.objectInStomach?.type.value ?? "-"),
                "back=" + room.physicalObjects[0].OfType<Weapon>().Count(w => w.mode == Weapon.Mode.OnBack),
                "deathsEscaped=" + (module == null ? 0 : Field<int>(module, "dieCount")),
                "room=[" + string.Join(",", room.updateList.Where(o => o != player).Select(o => o.GetType().Name + (o is Creature c ? "(hp " + F(c.health) + (c.dead ? " dead" : "") + ")" : ""))) + "]",
                "sounds=[" + string.Join(",", room.sounds) + "]",
                "shortcut=" + player.ShortCutColor(), "guide=" + guide.MainColor, "rivulet=" + player.isRivulet,
            };
            // Finds the sprite leaser that draws the player's graphics module. The sprite parts
            // are left out when no camera draws it.
            var sprites = camera.spriteLeasers.FirstOrDefault(l => l.drawableObject == player.graphicsModule)?.sprites;
            if (sprites != null)
            {
                parts.Add("sprites=[" + string.Join(",", sprites.Take(10).Select(s => s.element.name)) + "]");
                // Assumes at least 11 sprites. Sprite 11 is not printed, and sprites from 13 on
                // are the wings.
                parts.Add("light=" + sprites[10].color);
                for (int i = 13; i < sprites.Length; i++)
                {
                    // Each sprite from index 13 is cast to TriangleMesh, and wing numbering starts
                    // at 0. A wing counts as open when vertices 0 and 2 are more than 1 unit
                    // apart.
                    var wing = (TriangleMesh)sprites[i];
                    parts.Add("wing" + (i - 13) + "=" + (Vector2.Distance(wing.vertices[0], wing.vertices[2]) > 1f ? "open" : "folded") + "[" + string.Join(" ", wing.vertices.Select(v => v.ToString())) + "]");
                }
                if (sprites.Length > 12) parts.Add("death=" + sprites[12].element.name + (sprites[12].isVisible ? " shown" : " hidden"));
            }
            // Clears the room's sounds and drains the log, so each state line shows only what
            // happened since the previous call.
            room.sounds.Clear();
            var log = TakeLog();
            if (log.Count > 0) parts.Add("log=[" + string.Join(" | ", log) + "]");
            return string.Join(" ", parts);
        }
    }
}
