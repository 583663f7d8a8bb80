// Stand-in for the prefabs and scenes, which are not written: a placeholder object grows the components
// the scripts ask of it, and each serialized field of a component on it (a Component or GameObject type)
// gets a child object named after the field, built the same way, down to a fixed depth.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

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

        internal static void fillFields(Component comp, int depth)
        {
            foreach (var f in serializedFields(comp.GetType()))
            {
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
