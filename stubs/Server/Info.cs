// Part of the backend stand-in (see Backend.cs).
// The tables of the info reply (at login and start) and of the poll (getnewchat): each area adds a part
// that puts its tables into the reply, all that the caller may see, or only what changed since the last poll.
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Server
{
    public static class Info
    {
        public delegate void Part(Call call, JsonObject reply, long since);
        static readonly List<Part> parts = new List<Part>();

        public static void add(Part part) { parts.Add(part); }

        /// <summary>Everything (full) or the changes since the caller's last poll; either way the poll restarts from now.</summary>
        public static JsonObject reply(Call call, bool full)
        {
            var reply = new JsonObject();
            var id = call.myId;
            // A full reply takes every row, the seed's too (rows never changed have no version: 0).
            long since = full || !call.db.polled.ContainsKey(id) ? -1 : call.db.polled[id];
            call.db.polled[id] = call.db.ver;
            foreach (var p in parts) p(call, reply, since);
            return reply;
        }
    }
}
