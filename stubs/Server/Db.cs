// The backend stand-in's tables, in memory: loaded from the seed file (tables of rows with an "id", kept
// keyed by id, as the app reads them), plus the uploaded files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace Server
{
    public class Db
    {
        public readonly JsonObject data;
        /// <summary>The app's configuration, served as data/data.json.</summary>
        public JsonObject config;
        public readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        readonly Backend backend;

        public Db(string seedFile, Backend backend)
        {
            this.backend = backend;
            var seed = JsonNode.Parse(File.ReadAllText(seedFile)).AsObject();
            data = new JsonObject();
            foreach (var pair in seed.ToList())
            {
                var value = pair.Value?.DeepClone();
                // A list of rows with ids becomes a table keyed by id.
                if (value is JsonArray rows && rows.All(r => r is JsonObject o && o["id"] != null))
                {
                    var t = new JsonObject();
                    foreach (var r in rows) t[r["id"].ToString()] = r.DeepClone();
                    value = t;
                }
                data[pair.Key] = value;
            }
        }

        /// <summary>Seconds the clock is moved forward (a test lets a short-lived code run out).</summary>
        public static long shift;

        public static long now() { return DateTimeOffset.UtcNow.ToUnixTimeSeconds() + shift; }

        // Every change of a row takes the next number, so a poll can send what changed after the last one.
        public long ver;
        public readonly Dictionary<int, long> polled = new Dictionary<int, long>();

        public JsonObject touch(JsonObject row)
        {
            row["ver"] = ++ver;
            return row;
        }

        public static long verOf(JsonObject row) { return row["ver"] == null ? 0 : (long)row["ver"]; }

        /// <summary>Rows as the app reads a table: an object keyed by id, each row shown through view.</summary>
        public static JsonObject keyed(IEnumerable<JsonObject> rows, Func<JsonObject, JsonObject> view = null)
        {
            var res = new JsonObject();
            foreach (var r in rows) res[r["id"].ToString()] = view != null ? view(r) : r.DeepClone();
            return res;
        }

        public void print(string line) { backend.print(line); }

        public JsonObject table(string name)
        {
            if (!(data[name] is JsonObject t)) data[name] = t = new JsonObject();
            return t;
        }

        public IEnumerable<JsonObject> rows(string name) { return table(name).Select(p => p.Value.AsObject()); }

        public JsonObject row(string name, object id)
        {
            return table(name)[id.ToString()] as JsonObject;
        }

        /// <summary>Adds a row with the next id of its table.</summary>
        public JsonObject insert(string name, JsonObject row)
        {
            var t = table(name);
            int id = t.Select(p => int.TryParse(p.Key, out var n) ? n : 0).DefaultIfEmpty(0).Max() + 1;
            row["id"] = id;
            t[id.ToString()] = row;
            return touch(row);
        }

        public void delete(string name, object id) { table(name).Remove(id.ToString()); }

        /// <summary>A part of the 1C directory (groups, people, schedule, grades, plans...).</summary>
        public JsonNode dir(string name) { return data["1c"]?[name]; }

        /// <summary>Keeps an uploaded file and gives the address it is served at.</summary>
        public string saveFile(string name, byte[] bytes)
        {
            var key = Guid.NewGuid().ToString("N").Substring(0, 8) + "_" + name;
            files[key] = bytes;
            return "files/" + Uri.EscapeDataString(key);
        }
    }
}
