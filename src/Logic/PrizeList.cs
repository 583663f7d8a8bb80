/*
 * Keeps a client-side cache of a user's prizes and prize drops, merged in from JSON payloads.
 * update reads two tables from the same node. Prize entries are keyed by their "prize" string and
 * are either refreshed or added. Drop entries are keyed by integer id and are added, refreshed or
 * removed depending on their status, and each newly added drop opens a window. getPrize finds a
 * prize only if its stored key equals the MD5 hash of the given name, while getReward builds a
 * separate, uncached map from a third table.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using SimpleJSON;


namespace Logic
{
    public class PrizeList
    {

        /// <summary>
        /// Prizes keyed by the "prize" value of each payload entry.
        /// </summary>
        public Dictionary<string, Assets.Scripts.Logic.UserPrize> list;
        /// <summary>
        /// Drops keyed by id. An id enters only with status 0 and leaves when a later update
        /// reports status 1.
        /// </summary>
        public Dictionary<int, Assets.Scripts.Logic.UserPrizeDrop> drop;
        public PrizeList()
        {
            this.list = new Dictionary<string, Assets.Scripts.Logic.UserPrize>();
            this.drop = new Dictionary<int, Assets.Scripts.Logic.UserPrizeDrop>();
        }
        public void update(JSONNode data)
        {
            if (data != null && data[Model.PRIZE_TABLE] != null)
            {
                foreach (KeyValuePair<string, JSONNode> node in data[Model.PRIZE_TABLE])
                {
                    // Each entry is parsed in its own try block, so one bad entry is logged and
                    // skipped without stopping the rest.
                    try
                    {
                        if (node.Key != "")
                        {
                            string prizeKey = node.Value["prize"];
                            // An existing prize object is updated in place rather than replaced.
                            if (this.list.ContainsKey(prizeKey))
                            {
                                this.list[prizeKey].update(node.Value);
                            }
                            else
                            {
                                this.list.Add(prizeKey, new Assets.Scripts.Logic.UserPrize(node.Value));
                            }
                        }
                    }

                    catch
                    {
                        log.error("Error UserPrize : " + node.Key);
                    }
                }

            }
            if (data != null && data[Model.PRIZE_DROP_TABLE] != null)
            {
                foreach (KeyValuePair<string, JSONNode> node in data[Model.PRIZE_DROP_TABLE])
                {
                    try
                    {
                        if (node.Key != "")
                        {
                            int id = node.Value["id"];
                            int status = node.Value["status"];
                            if (this.drop.ContainsKey(id))
                            {
                                // For a known id, status 1 removes the drop and any other status
                                // refreshes it. For example, with id 7 cached, status 1 drops it
                                // and status 2 updates it.
                                if (status == 1)
                                {
                                    drop.Remove(id);
                                }
                                else
                                {
                                    drop[id].update(node.Value);
                                }
                            }
                            else
                            {
                                // An unknown id is added only when its status is 0, so any other
                                // status is ignored. Each new id shows the get-prize window once,
                                // as it is added.
                                if (status == 0)
                                {
                                    var item = new Assets.Scripts.Logic.UserPrizeDrop(node.Value);
                                    this.drop.Add(id, item);
                                    WindowGetPrize.show(item, null, "WindowGetPrize");
                                }
                            }
                        }
                    }

                    catch
                    {
                        log.error("Error UserPrize : " + node.Key);
                    }
                }
            }
        }

        /// <summary>
        /// The same hash must be used as the key in list for getPrize to find an entry.
        /// </summary>
        public static string getKeyPrize(string name)
        {
            return BaseUtils.GetMD5Hash(name);
        }
        /// <summary>
        /// Returns null when no cached prize has the hashed key.
        /// </summary>
        public Assets.Scripts.Logic.UserPrize getPrize(string name)
        {
            string prizeKey = getKeyPrize(name);
            if (list.ContainsKey(prizeKey))
            {
                return list[prizeKey];
            }
            return null;
        }

        /// <summary>
        /// Unlike update, this returns a fresh map and leaves this instance's state untouched. A
        /// repeated id in the table updates the entry created first instead of adding a second one.
        /// </summary>
        public static Dictionary<int, Assets.Scripts.Logic.UserPrizeDrop> getReward(JSONNode data)
        {
            var result = new Dictionary<int, Assets.Scripts.Logic.UserPrizeDrop>();
            if (data != null && data[Model.PRIZE_USER] != null)
            {
                foreach (KeyValuePair<string, JSONNode> node in data[Model.PRIZE_USER])
                {
                    try
                    {
                        if (node.Key != "")
                        {
                            int id = node.Value["id"];
                            int status = node.Value["status"];
                            if (result.ContainsKey(id))
                            {
                                result[id].update(node.Value);
                            }
                            else
                            {
                                result.Add(id, new Assets.Scripts.Logic.UserPrizeDrop(node.Value));
                            }
                        }
                    }

                    catch
                    {
                        log.error("Error UserReward: " + node.Key);
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// Logger used for per-entry parse failures, obtained under the Model type.
        /// </summary>
        static ExternalScripts.Logger log = ExternalScripts.LogContext.getLogger(typeof(Model));
    }
}
