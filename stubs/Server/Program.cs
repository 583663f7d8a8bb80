// The backend stand-in's start: Server [--port 8080] [--seed FILE]. It listens on 127.0.0.1 until stopped.
using System;
using System.IO;
using System.Threading;

namespace Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 8080;
            string seed = null;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i]);
                else if (args[i] == "--seed") seed = Path.GetFullPath(args[++i]);
            }
            var backend = new Backend(port, seed).start();
            Console.WriteLine("Server listening on http://localhost:" + port + "/");
            string line;
            while ((line = Console.ReadLine()) != null) { }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
