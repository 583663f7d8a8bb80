// The backend stand-in's start: Server [--port 8080] [--seed FILE] [--socket 9000]. It listens on 127.0.0.1 until
// stopped; each line typed on its console goes to the clients signed in to the chat socket stand-in.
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
            int socketPort = 9000;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i]);
                else if (args[i] == "--seed") seed = Path.GetFullPath(args[++i]);
                else if (args[i] == "--socket") socketPort = int.Parse(args[++i]);
            }
            var backend = new Backend(port, seed).start();
            Console.WriteLine("Server listening on http://localhost:" + port + "/");
            var socket = new ChatSocket(socketPort).start();
            Console.WriteLine("Chat socket listening on 127.0.0.1:" + socketPort);
            string line;
            while ((line = Console.ReadLine()) != null) socket.send(line);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
