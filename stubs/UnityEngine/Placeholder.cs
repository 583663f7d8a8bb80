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

        /// <summary>The fields that the scripts fill themselves with an object they get or make (x = ...GetComponent,
        /// AddComponent, Instantiate): the scene leaves those empty, so a placeholder does too.</summary>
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
                    string lastCall = null;
                    for (int i = 0; i < il.Length;)
                    {
                        short code = il[i] == 0xFE ? (short)(0xFE00 | il[i + 1]) : il[i];
                        if (!opcodes.TryGetValue(code, out var op)) break;
                        int at = i + op.Size;
                        int token = at + 4 <= il.Length ? BitConverter.ToInt32(il, at) : 0;
                        if (op == OpCodes.Call || op == OpCodes.Callvirt)
                        {
                            try { lastCall = m.Module.ResolveMethod(token, type.IsGenericType ? type.GetGenericArguments() : null, null).Name; }
                            catch (Exception) { lastCall = null; }
                        }
                        else if (op == OpCodes.Stfld && lastCall != null && (lastCall.StartsWith("GetComponent") || lastCall == "AddComponent" || lastCall == "Instantiate"))
                        {
                            try { set.Add(m.Module.ResolveField(token)); } catch (Exception) { }
                        }
                        else if (op != OpCodes.Castclass && op != OpCodes.Isinst && op != OpCodes.Dup) lastCall = null;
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
                var value = f.GetValue(comp);
                if (value != null && !(value is Object o && !o)) continue;
                if (ft == typeof(string)) f.SetValue(comp, "");
                else if (ft.IsArray) f.SetValue(comp, Array.CreateInstance(ft.GetElementType(), 0));
                else if (typeof(IList).IsAssignableFrom(ft) && ft.IsGenericType && !ft.IsAbstract) f.SetValue(comp, Activator.CreateInstance(ft));
                else if (ft == typeof(Sprite) || ft == typeof(Texture2D) || ft == typeof(Texture)) f.SetValue(comp, Activator.CreateInstance(ft, true));
                else if (typeof(Events.UnityEventBase).IsAssignableFrom(ft) && !ft.IsAbstract) f.SetValue(comp, Activator.CreateInstance(ft));
                else if (depth < maxDepth && (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft)))
                {
                    var t = concrete.TryGetValue(ft, out var cc) ? cc : ft;
                    if (t.IsAbstract) continue;
                    var child = create(f.Name, comp.transform, depth + 1);
                    if (t == typeof(GameObject)) f.SetValue(comp, child);
                    else f.SetValue(comp, child.GetComponent(t));
                }
            }
        }
    }
}
