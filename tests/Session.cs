using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using SpectatePlus.Example;
using Xunit;

// The game's singletons, the engine's objects and the plug-in's settings are static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SpectatePlus.Tests
{
    /// <summary>Runs the example's host, as the start does, and reads what it prints.</summary>
    internal static class Session
    {
        internal const string World = "map 3240 2160 1080;player 0 human 0 0;player 1 remote 30 10 Ann;player 2 remote -20 -5 Bob;player 3 bot 10 0;mouse 960 540";

        /// <summary>A new host runs the world, then the commands, each split at ';'.</summary>
        internal static string[] Run(string commands, string world = World)
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            // One process runs many game sessions here: the last one's camera patch goes first.
            new Harmony(SpectatePlus.ModId).UnpatchAll(SpectatePlus.ModId);
            try
            {
                var host = new Host();
                foreach (string command in (world + ";" + commands).Split(';'))
                {
                    host.Run(command);
                }
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        }

        internal static string Camera(string commands, string world = World) => Run(commands, world).Last(l => l.StartsWith("camera "));

        internal static string Hud(string commands, string world = World) => Run(commands, world).Last(l => l.StartsWith("hud: "));
    }
}
