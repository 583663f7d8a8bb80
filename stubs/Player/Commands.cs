// Stand-in for the host's part of the engine: it builds the scene the way the engine would load it, and
// carries out the typed commands (show, click, type, toggle, select, key, file, camera, wait, quit).
// The Player program and the tests run the same commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    public class Commands
    {
        public readonly string rootType;
        public GameObject root { get; private set; }
        // Game time until which commands wait (the wait command).
        public float waitUntil;
        public bool quit;

        public Commands(string rootType)
        {
            this.rootType = rootType;
            UnityEngine.SceneManagement.SceneManager.loader = index => build();
        }

        /// <summary>One object carrying the root component, its serialized fields filled; the scene's
        /// top objects (the root's children) get the screen's size, as canvases do.</summary>
        public GameObject build()
        {
            var type = Assembly.Load("App").GetType(rootType) ?? Assembly.Load("Plugins").GetType(rootType)
                ?? throw new ArgumentException("no such root type: " + rootType);
            // The prefabs' fixed sets of rows that the scripts fill by position: a materials panel's folder for
            // each material category (AllTypes.CATEGORY_DISC), the programme documents' links (data.json "oop").
            foreach (var panel in new[] { "ShowContentChatPanel", "ShowContentBookPanel" }) Placeholder.setRows(panel + ".groupList", 5);
            Placeholder.setRows("WindowDranovioPdf.plans", 6);
            // The prefab of a task panel's rows.
            Placeholder.setText("ShowTaskPanel.taskPrefab", "Objects/Task");
            // The date picker's wheels: the last of their steps (hours 0-23, minutes 0-55 by 5).
            Placeholder.setNumber("WindowSelectDay.hoursCnt", 23);
            Placeholder.setNumber("WindowSelectDay.minCnt", 11);
            // The news editor's choice of widget: toggles named after the widgets' prefabs (Objects/News1, News2).
            Placeholder.setChildren("WindowEditNews.btnWidget", typeof(Toggle), "1", "2");
            root = Placeholder.createRoot(type);
            // The scene's sound player, which no script holds in a field (they reach it as SoundController.Instance).
            var sound = Assembly.Load("App").GetType("SoundController");
            if (sound != null) Placeholder.createRoot(sound);
            // The scene's QR scanner, which no script holds in a field either (they call SimpleBarcodeScanner's statics).
            var scanner = Assembly.Load("App").GetType("SimpleBarcodeScanner");
            if (scanner != null) Placeholder.createRoot(scanner);
            foreach (Transform child in root.transform)
                ((RectTransform)child).sizeDelta = new Vector2(Screen.width, Screen.height);
            return root;
        }

        /// <summary>The names from the scene's root down, joined by '/'; among active siblings of the same
        /// name, the k-th carries [k] (rows made from one prefab).</summary>
        public static string pathOf(GameObject go)
        {
            var names = new List<string>();
            for (var t = go.transform; t != null; t = t.parent)
            {
                var name = t.name;
                if (t.parent != null)
                {
                    var same = t.parent.Cast<Transform>().Where(c => c.gameObject.activeSelf && c.name == name).ToList();
                    if (same.Count > 1) name += "[" + (same.IndexOf(t) + 1) + "]";
                }
                names.Add(name);
            }
            names.Reverse();
            return string.Join("/", names);
        }

        static IEnumerable<GameObject> activeObjects()
        {
            foreach (var r in EngineLoop.roots.ToArray())
                foreach (var go in walk(r)) yield return go;
        }

        static IEnumerable<GameObject> walk(GameObject go)
        {
            if (!go || !go.activeSelf) yield break;
            yield return go;
            foreach (Transform child in go.transform)
                foreach (var g in walk(child.gameObject)) yield return g;
        }

        /// <summary>The active object whose path is PATH or ends with "/PATH"; it must be the only one.</summary>
        public GameObject find(string path)
        {
            var found = activeObjects().Where(go => { var p = pathOf(go); return p == path || p.EndsWith("/" + path); }).ToList();
            if (found.Count == 1) return found[0];
            if (found.Count == 0) throw new CommandException("no active object at " + path);
            throw new CommandException("more than one object at " + path + ": " + string.Join(", ", found.Take(5).Select(pathOf)));
        }

        /// <summary>Runs one command line and gives what the Player prints for it.</summary>
        public string run(string line)
        {
            line = line.Trim();
            if (line == "") return "";
            var parts = line.Split(new[] { ' ' }, 3);
            var cmd = parts[0];
            var arg = parts.Length > 1 ? parts[1] : "";
            var rest = parts.Length > 2 ? parts[2] : "";
            try
            {
                switch (cmd)
                {
                    case "show": return show();
                    // The whole rest of the line: a name may hold a space (the calendar's "Day 14").
                    case "click": return click(find(line.Substring(5).Trim()));
                    case "type": return type(find(arg), rest);
                    case "toggle": return toggle(find(arg), rest == "on");
                    case "select": return select(find(arg), int.Parse(rest));
                    case "key":
                        EngineLoop.pressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true));
                        return "";
                    case "file":
                        SFB.StandaloneFileBrowser.answer(line.Substring(5).Trim());
                        return "";
                    case "camera":
                        Camera.seenImage = line.Substring(7).Trim();
                        return "";
                    case "wait":
                        waitUntil = Time.time + float.Parse(arg, CultureInfo.InvariantCulture);
                        return "";
                    case "quit":
                        quit = true;
                        return "";
                    default: return "unknown command: " + cmd;
                }
            }
            catch (CommandException e) { return e.Message; }
            catch (FormatException) { return "bad argument: " + line; }
            catch (ArgumentException e) { return e.Message; }
        }

        string click(GameObject go)
        {
            var handlers = go.GetComponents<IPointerClickHandler>();
            if (handlers.Length == 0) throw new CommandException(pathOf(go) + " does not take a click");
            var selectable = go.GetComponents<Selectable>().FirstOrDefault();
            if (selectable != null && !selectable.interactable) return pathOf(go) + " is not interactable";
            var data = new PointerEventData(EventSystem.current) { pointerPress = go };
            foreach (var h in handlers) EngineLoop.guard(() => h.OnPointerClick(data));
            return "";
        }

        string type(GameObject go, string text)
        {
            var tmp = go.GetComponents<TMP_InputField>().FirstOrDefault();
            var input = go.GetComponents<InputField>().FirstOrDefault();
            if (tmp == null && input == null) throw new CommandException(pathOf(go) + " is not an input field");
            if (tmp != null)
            {
                if (tmp.readOnly || !tmp.interactable) return pathOf(go) + " is read-only";
                EngineLoop.guard(() => { tmp.Select(); tmp.text = text; tmp.onEndEdit.Invoke(tmp.text); });
            }
            else
            {
                if (input.readOnly || !input.interactable) return pathOf(go) + " is read-only";
                EngineLoop.guard(() => { input.Select(); input.text = text; input.onEndEdit.Invoke(input.text); });
            }
            return "";
        }

        string toggle(GameObject go, bool on)
        {
            var t = go.GetComponents<Toggle>().FirstOrDefault() ?? throw new CommandException(pathOf(go) + " is not a toggle");
            if (!t.interactable) return pathOf(go) + " is not interactable";
            EngineLoop.guard(() => t.isOn = on);
            return "";
        }

        string select(GameObject go, int index)
        {
            var d = go.GetComponents<TMP_Dropdown>().FirstOrDefault() ?? throw new CommandException(pathOf(go) + " is not a dropdown");
            if (index < 0 || index >= d.options.Count) return "no option " + index + " in " + pathOf(go);
            EngineLoop.guard(() => d.value = index);
            return "";
        }

        /// <summary>Every active object with something a person would see: texts, input values, toggles,
        /// dropdown choices, buttons (marked, with whether they are interactable), charts.</summary>
        public string show()
        {
            var sb = new StringBuilder();
            foreach (var go in activeObjects())
            {
                var seen = new List<string>();
                foreach (var c in go.GetComponents<Component>())
                {
                    if (c is Behaviour b && !b.enabled) continue;
                    var s = describe(c);
                    if (s != null) seen.Add(s);
                }
                if (seen.Count > 0) sb.Append(pathOf(go)).Append(' ').Append(string.Join(" ", seen)).Append('\n');
            }
            return sb.ToString().TrimEnd('\n');
        }

        static string quote(string s) { return "\"" + s.Replace("\n", "\\n") + "\""; }

        static string describe(Component c)
        {
            switch (c)
            {
                case TMP_Text t: return t.text == "" ? null : quote(t.text);
                case Text t: return t.text == "" ? null : quote(t.text);
                case TMP_InputField i: return "[input" + (i.readOnly ? ", read-only" : "") + "] " + quote(i.text);
                case InputField i: return "[input" + (i.readOnly ? ", read-only" : "") + "] " + quote(i.text);
                case Toggle t: return "[toggle " + (t.isOn ? "on" : "off") + (t.interactable ? "" : ", not interactable") + "]";
                case TMP_Dropdown d:
                    return "[dropdown " + d.value + ": " + (d.value < d.options.Count ? quote(d.options[d.value].text) : "\"\"") + " of "
                        + string.Join(", ", d.options.Select(o => quote(o.text))) + "]";
                case Button btn: return btn.interactable ? "[button]" : "[button, not interactable]";
                case XCharts.Runtime.BaseChart chart:
                    return "[chart " + quote(chart.titleText) + (chart.xAxisData.Count > 0 ? " x: " + string.Join(", ", chart.xAxisData) : "")
                        + "; " + string.Join("; ", chart.series.Select(s => s.ToString())) + "]";
                default: return null;
            }
        }
    }

    public class CommandException : Exception
    {
        public CommandException(string message) : base(message) { }
    }
}
