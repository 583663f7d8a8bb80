// Stand-in for the chat socket server that the socket test client (src/Client/Client.cs) signs in
// to: a TcpListener on 127.0.0.1 (port 9000, or the Server's --socket option). A client signs in with JSON
// {"username", "key"}: one with a name is answered {"status": "authorized"} and from then on gets each line
// typed on the Server's console; one without is answered {"status": "unauthorized"} and let go.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace Server
{
    public class ChatSocket : IDisposable
    {
        public readonly int port;
        readonly TcpListener listener;
        readonly List<NetworkStream> signedIn = new List<NetworkStream>();
        /// <summary>Where the sign-ins are told (the Server's console).</summary>
        public Action<string> print = Console.WriteLine;

        public ChatSocket(int port)
        {
            this.port = port;
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public ChatSocket start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); }
                    catch (Exception) { break; }
                    ThreadPool.QueueUserWorkItem(_ => signIn(client));
                }
            }) { IsBackground = true }.Start();
            return this;
        }

        // Reads until the sign-in parses as JSON, then answers it.
        void signIn(TcpClient client)
        {
            var stream = client.GetStream();
            var text = new StringBuilder();
            var buffer = new byte[4096];
            JsonObject signin = null;
            try
            {
                while (signin == null)
                {
                    int n = stream.Read(buffer, 0, buffer.Length);
                    if (n == 0) { client.Close(); return; }
                    text.Append(Encoding.UTF8.GetString(buffer, 0, n));
                    try { signin = JsonNode.Parse(text.ToString()) as JsonObject ?? new JsonObject(); }
                    catch (System.Text.Json.JsonException) { }
                }
                var name = (string)signin["username"] ?? "";
                if (name == "")
                {
                    write(stream, new JsonObject { ["status"] = "unauthorized" }.ToJsonString());
                    client.Close();
                    return;
                }
                lock (signedIn)
                {
                    write(stream, new JsonObject { ["status"] = "authorized" }.ToJsonString());
                    signedIn.Add(stream);
                }
                print("Socket: " + name + " signed in");
            }
            catch (Exception) { client.Close(); }
        }

        static void write(NetworkStream stream, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>Sends a line to every signed-in client; one that has gone is dropped.</summary>
        public void send(string line)
        {
            lock (signedIn)
                foreach (var s in signedIn.ToArray())
                {
                    try { write(s, line); }
                    catch (Exception) { signedIn.Remove(s); }
                }
        }

        public void Dispose()
        {
            listener.Stop();
            lock (signedIn)
            {
                foreach (var s in signedIn) s.Close();
                signedIn.Clear();
            }
        }
    }
}
