// The start: as the slugcat named on the command line, plays one tick per line of standard input
// (lines starting with # are skipped) and prints the state after each tick.
using System;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var host = new Host(args.Length > 0 ? args[0] : "TheGrimm");
            foreach (var line in host.TakeLog()) Console.WriteLine("log: " + line);
            string input;
            int tick = 0;
            while ((input = Console.ReadLine()) != null)
            {
                if (input.TrimStart().StartsWith("#")) continue;
                foreach (var output in host.Tick(input)) Console.WriteLine(output);
                Console.WriteLine(++tick + ": " + host.State());
            }
            return 0;
        }
    }
}
