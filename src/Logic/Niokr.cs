/*
 * Fetches a user's Niokr records through Queries.get1cNiokr, parses them from XML and fills a UI
 * container with one prefab per record. The response's "xml" field holds an envelope whose
 * "m:return" element carries a second XML document as text, and each "EL" element in it becomes a
 * Niokr built from its attributes. The list overload does the rendering alone and can be called
 * with an already parsed list.
 */
using ExternalScripts;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

namespace Logic {
    public class Niokr {
        public string form;
        public string type;
        public string name;
        public string year;
        public string points;
        public string points_period;

        public static void showNiokr(string uid, Transform niokrContent, System.Action<List<Niokr>> callback) {
            List<Niokr> niokrs = new List<Niokr>();

            // The error handler does nothing, so on failure the container keeps its content and
            // callback is not called.
            Queries.get1cNiokr(uid.ToString(), data => {
                // Passes the response to the user model before the XML is parsed.
                Main.User.update(data, false);

                string niokrXmlStr = "";
                var reader = new XmlTextReader(new StringReader((string)data["xml"]));
                // With XmlResolver null, external references in the XML are not fetched.
                reader.XmlResolver = null;
                while (reader.Read()) {
                    if (reader.Name == "m:return") {
                        // Only the first "m:return" element is used; if none is found the list
                        // stays empty and the container is still cleared.
                        niokrXmlStr = reader.ReadString();
                        break;
                    }
                }
                if (niokrXmlStr != "") {
                    reader = new XmlTextReader(new StringReader(niokrXmlStr));
                    reader.XmlResolver = null;
                    while (reader.Read()) {
                        if (reader.Name == "EL") {
                            // GetAttribute returns null for a missing attribute, so absent fields
                            // stay null.
                            niokrs.Add(new Niokr {
                                form = reader.GetAttribute("FORM"),
                                type = reader.GetAttribute("TYPE"),
                                name = reader.GetAttribute("NAME"),
                                year = reader.GetAttribute("YEAR"),
                                points = reader.GetAttribute("POINTS"),
                                points_period = reader.GetAttribute("POINTS_PERIOD"),
                            });
                        }
                    }
                }
                showNiokr(niokrs, niokrContent);
                if (callback != null) callback(niokrs);
            }, data => {
                // error
            });
        }

        public static void showNiokr(List<Niokr> niokrs, Transform niokrContent) {
            // Returns quietly when the container is null or destroyed, as can happen when the
            // reply arrives after the UI has gone.
            if (BaseUtils.IsNullOrDestroyed(niokrContent)) return;
            // Clearing first means repeated calls replace the rows rather than append to them.
            BaseUtils.RemoveAllChildren(niokrContent);
            foreach (var niokr in niokrs) {
                Base.AssetManager.getPrefab("Objects/Niokr", niokrContent).GetComponent<ShowNiokr>().init(niokr);
            }
        }

        public static Dictionary<string, List<Niokr>> NiokrList = new Dictionary<string, List<Niokr>>();
    }
}
