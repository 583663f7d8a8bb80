// Stand-in for Object.Instantiate: a deep copy of an object, its children and their components. As in
// Unity, serialized fields are copied, references inside the copied tree point at the copies, runtime
// listeners are not copied, and the copies get Awake once the whole tree is built.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    static class Cloner
    {
        internal static Object clone(Object original, Transform parent)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var source = original is GameObject g ? g : ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var copy = copyTree(source, map);
            foreach (var pair in map.ToArray())
                if (pair.Key is Component c && !(c is Transform)) copyFields(c, (Component)pair.Value, map);
            var before = new HashSet<MonoBehaviour>();
            copy._active = false;
            EngineLoop.roots.Add(copy);
            if (parent != null) copy.transform.SetParent(parent, false);
            copy._active = source._active;
            if (copy.activeInHierarchy) EngineLoop.activationChanged(copy, before);
            return map[original];
        }

        static GameObject copyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, false) { _active = src._active, placeholderDepth = src.placeholderDepth, tag = src.tag, layer = src.layer };
            go.isAsset = false;
            map[src] = go;
            map[src.transform] = go.transform;
            copyTransform(src.transform, go.transform);
            foreach (var c in src.components)
                if (!(c is Transform) && !c.destroyed)
                {
                    var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                    nc.attach(go);
                    go.components.Add(nc);
                    map[c] = nc;
                    if (c is Behaviour b) ((Behaviour)nc).enabledRaw = b.enabled;
                }
            foreach (var child in src.transform.children)
            {
                var cc = copyTree(child.gameObject, map);
                cc.transform.setParentRaw(go.transform);
            }
            return go;
        }

        static void copyTransform(Transform a, Transform b)
        {
            b.localPosition = a.localPosition;
            b.localScale = a.localScale;
            b.localRotation = a.localRotation;
            b.localEulerAngles = a.localEulerAngles;
            if (a is RectTransform ra && b is RectTransform rb)
            {
                rb.sizeDelta = ra.sizeDelta;
                rb.anchoredPosition = ra.anchoredPosition;
                rb.anchorMin = ra.anchorMin;
                rb.anchorMax = ra.anchorMax;
                rb.pivot = ra.pivot;
            }
        }

        // The engine's own components keep all their state; a script keeps its serialized fields.
        static bool isEngineType(Type t) { return t.Assembly == typeof(Object).Assembly || t.Assembly.GetName().Name == "Plugins"; }

        static IEnumerable<FieldInfo> copiedFields(Type type)
        {
            if (!isEngineType(type)) return Placeholder.serializedFields(type);
            var res = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                res.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !f.IsNotSerialized && !f.IsInitOnly));
            return res;
        }

        static void copyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            foreach (var f in copiedFields(src.GetType()))
                f.SetValue(dst, copyValue(f.GetValue(src), f.FieldType, map, 0));
        }

        static object copyValue(object v, Type declared, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) return v;
            // The copy is a new empty event, so no listener carries over. Unity keeps the
            // persistent listeners set in the Inspector.
            if (v is Events.UnityEventBase) return Activator.CreateInstance(t);
            if (depth > 8) return v;
            if (v is Array arr)
            {
                var na = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) na.SetValue(copyValue(arr.GetValue(i), t.GetElementType(), map, depth + 1), i);
                return na;
            }
            if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var item in list) nl.Add(copyValue(item, null, map, depth + 1));
                return nl;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(Type.EmptyTypes) != null && !(v is Delegate))
            {
                var nv = Activator.CreateInstance(t);
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.IsNotSerialized && !f.IsInitOnly) f.SetValue(nv, copyValue(f.GetValue(v), f.FieldType, map, depth + 1));
                return nv;
            }
            return v;
        }
    }
}
