// Stand-in for the prefabs and scenes, which are not written: a placeholder object grows the components
// the scripts ask of it, and each serialized field of a component on it (a Component or GameObject type)
// gets a child object named after the field, built the same way, down to a fixed depth.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace UnityEngine
{
    public static class Placeholder
    {
        public const int maxDepth = 4;

        // Abstract types that the scripts ask for, and the component that stands for each.
        static readonly Dictionary<Type, Type> concrete = new Dictionary<Type, Type>
        {
            { typeof(TMPro.TMP_Text), typeof(TMPro.TextMeshProUGUI) },
            { typeof(UI.Graphic), typeof(UI.Image) },
            { typeof(UI.MaskableGraphic), typeof(UI.Image) },
            { typeof(UI.Selectable), typeof(UI.Button) },
        };

        public static void setConcrete(Type asked, Type given) { concrete[asked] = given; }

        /// <summary>A new placeholder object, in the scene unless it is an asset (a prefab loaded by Resources).</summary>
        public static GameObject create(string name, Transform parent, int depth, bool asset = false)
        {
            var go = new GameObject(name, !asset) { placeholderDepth = depth };
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>Builds a component of the given type for a scene root, with its serialized fields filled.</summary>
        public static GameObject createRoot(Type type)
        {
            var go = create(type.Name, null, 0);
            go.AddComponent(type);
            return go;
        }

        internal static Component grow(GameObject go, Type type)
        {
            if (go.placeholderDepth < 0 || go.destroyed) return null;
            if (concrete.TryGetValue(type, out var c)) type = c;
            // A prefab's own script: a row named N carries the class ShowN when that class is a kind of the one asked
            // for (the list's row "ChatVacancy" is a ShowChatVacancy, asked for as a ShowChat).
            var own = type.Assembly.GetType("Show" + go.name);
            if (own != null && type.IsAssignableFrom(own) && !own.IsAbstract) type = own;
            if (type.IsAbstract || type.IsInterface || !typeof(Component).IsAssignableFrom(type)) return null;
            return go.AddComponent(type);
        }

        internal static IEnumerable<FieldInfo> serializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsNotSerialized && !f.IsInitOnly)
                        yield return f;
        }

        static readonly Dictionary<short, OpCode> opcodes = typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static)
            .Select(f => (OpCode)f.GetValue(null)).ToDictionary(o => o.Value);
        static readonly Dictionary<Assembly, HashSet<FieldInfo>> selfFilled = new Dictionary<Assembly, HashSet<FieldInfo>>();
        /// <summary>Fields whose parent the scripts show or hide (x.transform.parent.gameObject): in the prefab that
        /// parent is an object of its own (a badge, a row), so a placeholder puts the field's object in a holder.</summary>
        static readonly HashSet<FieldInfo> inHolder = new HashSet<FieldInfo>();
        /// <summary>Lists of buttons whose elements the scripts give clicks by index (list[i].onClick): in the prefab
        /// they are a row of buttons (the rating stars), so a placeholder gives such a list rowSize buttons, each a
        /// child named after the field (the Player tells them apart as name[k]).</summary>
        static readonly HashSet<FieldInfo> buttonRows = new HashSet<FieldInfo>();
        public const int rowSize = 5;
        /// <summary>Lists that a prefab holds as a fixed set of rows, which the scripts fill or show by position (a
        /// panel's folders, a window's links), by "Type.field": a placeholder gives such a list that many rows, each a
        /// child named after the field. The host that loads the prefabs tells their sizes (setRows).</summary>
        static readonly Dictionary<string, int> prefabRows = new Dictionary<string, int>();

        public static void setRows(string field, int count) { prefabRows[field] = count; }
        /// <summary>Texts that a prefab holds in a serialized string field (the prefab of a panel's rows), by
        /// "Type.field"; the host that loads the prefabs tells them (setText). Other strings are empty.</summary>
        static readonly Dictionary<string, string> prefabTexts = new Dictionary<string, string>();

        public static void setText(string field, string text) { prefabTexts[field] = text; }
        /// <summary>Numbers that a prefab sets in a serialized float field (the steps of a picker's wheel), by
        /// "Type.field"; the host that loads the prefabs tells them (setNumber). Other numbers keep the script's own.</summary>
        static readonly Dictionary<string, float> prefabNumbers = new Dictionary<string, float>();

        public static void setNumber(string field, float number) { prefabNumbers[field] = number; }
        /// <summary>Children that a prefab holds under a serialized field's object, by "Type.field": their names and the
        /// component each carries (the toggles of a radio group); the host that loads the prefabs tells them (setChildren).</summary>
        static readonly Dictionary<string, Tuple<Type, string[]>> prefabChildren = new Dictionary<string, Tuple<Type, string[]>>();

        public static void setChildren(string field, Type type, params string[] names) { prefabChildren[field] = Tuple.Create(type, names); }

        /// <summary>The fields that the scripts fill themselves with an object they get or make (x = ...GetComponent,
        /// AddComponent, Instantiate) or are handed (x = an argument, e.g. the selected row): the scene leaves those
        /// empty, so a placeholder does too.</summary>
        static HashSet<FieldInfo> filledByScripts(Assembly asm)
        {
            if (selfFilled.TryGetValue(asm, out var set)) return set;
            set = new HashSet<FieldInfo>();
            foreach (var type in asm.GetTypes())
                foreach (var m in type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Cast<MethodBase>().Concat(type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)))
                {
                    byte[] il;
                    try { il = m.GetMethodBody()?.GetILAsByteArray(); } catch (Exception) { il = null; }
                    if (il == null) continue;
                    string lastCall = null, chain = "";
                    var prev = OpCodes.Nop;
                    FieldInfo loaded = null, list = null;
                    for (int i = 0; i < il.Length;)
                    {
                        short code = il[i] == 0xFE ? (short)(0xFE00 | il[i + 1]) : il[i];
                        if (!opcodes.TryGetValue(code, out var op)) break;
                        int at = i + op.Size;
                        int token = at + 4 <= il.Length ? BitConverter.ToInt32(il, at) : 0;
                        if (op == OpCodes.Ldfld) { try { loaded = m.Module.ResolveField(token); } catch (Exception) { loaded = null; } chain = ""; }
                        if (op == OpCodes.Ldfld && loaded != null && loaded.FieldType == typeof(List<UI.Button>)) list = loaded;
                        else if (op != OpCodes.Ldfld && op != OpCodes.Call && op != OpCodes.Callvirt) loaded = null;
                        if (op == OpCodes.Call || op == OpCodes.Callvirt)
                        {
                            var before = lastCall;
                            try { lastCall = m.Module.ResolveMethod(token, type.IsGenericType ? type.GetGenericArguments() : null, null).Name; }
                            catch (Exception) { lastCall = null; }
                            if (list != null && before == "get_Item" && lastCall == "get_onClick") buttonRows.Add(list);
                            chain += "." + lastCall;
                            if (loaded != null && (chain == ".get_transform.get_parent.get_gameObject" || chain == ".get_gameObject.get_transform.get_parent.get_gameObject")) inHolder.Add(loaded);
                        }
                        else if (op == OpCodes.Stfld && lastCall != null && (lastCall.StartsWith("GetComponent") || lastCall == "AddComponent" || lastCall == "Instantiate"))
                        {
                            try { set.Add(m.Module.ResolveField(token)); } catch (Exception) { }
                        }
                        else if (op == OpCodes.Stfld && (prev == OpCodes.Ldarg_1 || prev == OpCodes.Ldarg_2 || prev == OpCodes.Ldarg_3 || prev == OpCodes.Ldarg_S))
                        {
                            try { var f = m.Module.ResolveField(token); if (typeof(Component).IsAssignableFrom(f.FieldType)) set.Add(f); } catch (Exception) { }
                        }
                        else if (op != OpCodes.Castclass && op != OpCodes.Isinst && op != OpCodes.Dup) lastCall = null;
                        prev = op;
                        i = at + operandSize(op, il, at);
                    }
                }
            return selfFilled[asm] = set;
        }

        static int operandSize(OpCode op, byte[] il, int at)
        {
            switch (op.OperandType)
            {
                case OperandType.InlineNone: return 0;
                case OperandType.ShortInlineBrTarget: case OperandType.ShortInlineI: case OperandType.ShortInlineVar: return 1;
                case OperandType.InlineVar: return 2;
                case OperandType.InlineI8: case OperandType.InlineR: return 8;
                case OperandType.InlineSwitch: return 4 + 4 * BitConverter.ToInt32(il, at);
                default: return 4;
            }
        }

        internal static void fillFields(Component comp, int depth)
        {
            var scripts = filledByScripts(comp.GetType().Assembly);
            foreach (var f in serializedFields(comp.GetType()))
            {
                if (scripts.Contains(f)) continue;
                var ft = f.FieldType;
                if (ft == typeof(float) && prefabNumbers.TryGetValue(f.DeclaringType.Name + "." + f.Name, out var number)) { f.SetValue(comp, number); continue; }
                var value = f.GetValue(comp);
                if (value != null && !(value is Object o && !o)) continue;
                if (ft == typeof(string)) f.SetValue(comp, prefabTexts.TryGetValue(f.DeclaringType.Name + "." + f.Name, out var text) ? text : "");
                else if (ft.IsArray) f.SetValue(comp, Array.CreateInstance(ft.GetElementType(), 0));
                else if (buttonRows.Contains(f) && depth < maxDepth)
                    f.SetValue(comp, Enumerable.Range(0, rowSize).Select(k => create(f.Name, comp.transform, depth + 1).GetComponent<UI.Button>()).ToList());
                else if (prefabRows.TryGetValue(f.DeclaringType.Name + "." + f.Name, out var rows) && depth < maxDepth && typeof(IList).IsAssignableFrom(ft) && ft.IsGenericType)
                {
                    var list = (IList)Activator.CreateInstance(ft);
                    for (int k = 0; k < rows; k++) list.Add(create(f.Name, comp.transform, depth + 1).GetComponent(ft.GetGenericArguments()[0]));
                    f.SetValue(comp, list);
                }
                else if (typeof(IList).IsAssignableFrom(ft) && ft.IsGenericType && !ft.IsAbstract) f.SetValue(comp, Activator.CreateInstance(ft));
                else if (ft == typeof(Sprite) || ft == typeof(Texture2D) || ft == typeof(Texture) || ft == typeof(AudioClip)) f.SetValue(comp, Activator.CreateInstance(ft, true));
                // Other art (assets such as a TMP_SpriteAsset) is missing too: a blank one stands in.
                else if (typeof(Object).IsAssignableFrom(ft) && ft != typeof(GameObject) && !typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && ft.GetConstructor(Type.EmptyTypes) != null)
                    f.SetValue(comp, Activator.CreateInstance(ft));
                else if (typeof(Events.UnityEventBase).IsAssignableFrom(ft) && !ft.IsAbstract) f.SetValue(comp, Activator.CreateInstance(ft));
                else if (depth < maxDepth && (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft)))
                {
                    var t = concrete.TryGetValue(ft, out var cc) ? cc : ft;
                    if (t.IsAbstract) continue;
                    var child = create(f.Name, inHolder.Contains(f) ? create(f.Name + "Holder", comp.transform, depth + 1).transform : comp.transform, depth + 1);
                    if (prefabChildren.TryGetValue(f.DeclaringType.Name + "." + f.Name, out var kids))
                        foreach (var name in kids.Item2) create(name, child.transform, depth + 2).AddComponent(kids.Item1);
                    if (t == typeof(GameObject)) f.SetValue(comp, child);
                    else f.SetValue(comp, child.GetComponent(t));
                }
            }
        }
    }
}
