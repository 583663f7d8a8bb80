// The Player: the host that loads the scene and runs the frame loop (about 30 frames a second), reading
// one command a line from standard input. Usage: Player [--data DIR] [RootType]
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string rootType = "Logic.Main";
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length) Application.dataFolder = Path.GetFullPath(args[++i]);
                else rootType = args[i];
            }
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string l;
                while ((l = Console.ReadLine()) != null) lines.Add(l);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            var commands = new Commands(rootType);
            commands.build();
            const float step = 1f / 30f;
            var clock = Stopwatch.StartNew();
            long frames = 0;
            while (!commands.quit)
            {
                EngineLoop.Frame(step);
                frames++;
                while (Time.time >= commands.waitUntil && !commands.quit && lines.TryTake(out var line))
                {
                    var output = commands.run(line);
                    if (output != "") Console.WriteLine(output);
                    Console.Out.Flush();
                }
                if (lines.IsCompleted && Time.time >= commands.waitUntil) break;
                var ahead = frames * step * 1000 - clock.ElapsedMilliseconds;
                if (ahead > 0) Thread.Sleep((int)ahead);
            }
            EngineLoop.broadcast("OnApplicationQuit");
            return 0;
        }
    }
}
