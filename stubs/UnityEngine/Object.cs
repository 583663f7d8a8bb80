// Stand-in for the Unity engine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour.
// It keeps the hierarchy, the components and their messages for real; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId = 1;
        readonly int id = nextId++;
        internal bool destroyed;
        string _name = "";

        public virtual string name { get { return _name; } set { _name = value; } }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() { return id; }
        public override int GetHashCode() { return id; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        static bool dead(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            if (dead(a) || dead(b)) return dead(a) && dead(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !dead(o); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (dead(obj)) return;
            EngineLoop.destroyLater(obj, t);
        }
        public static void DestroyImmediate(Object obj) { EngineLoop.destroyNow(obj); }
        /// <summary>
        /// This stub leaves the body empty, unlike Unity, where the target object survives a scene
        /// load.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.clone(original, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.clone(original, parent); }
        /// <summary>
        /// The stub ignores worldPositionStays, unlike Unity, where it decides whether the clone
        /// keeps its world position or its local position under the new parent.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Cloner.clone(original, parent); }
        /// <summary>
        /// The stub ignores the rotation and sets only the position, unlike Unity, which also gives
        /// the clone that rotation; the same holds for the overload with a parent.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var res = (T)Cloner.clone(original, null);
            transformOf(res).position = position;
            return res;
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var res = (T)Cloner.clone(original, parent);
            transformOf(res).position = position;
            return res;
        }
        public static Object Instantiate(Object original, Transform parent) { return Cloner.clone(original, parent); }

        static Transform transformOf(Object o) { return o is GameObject g ? g.transform : ((Component)o).transform; }

        public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var res = new List<T>();
            foreach (var root in EngineLoop.roots.ToArray())
                if (root.activeSelf) res.AddRange(root.GetComponentsInChildren<T>(false).Where(c => c != null));
            return res.ToArray();
        }
    }

    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, DontSave = 52 }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool _active = true;
        // A placeholder builds itself from what the scripts ask of it (see Placeholder).
        internal int placeholderDepth = -1;
        internal bool isAsset;
        readonly Transform _transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            // Every object here gets a RectTransform, unlike Unity, where an object outside a UI
            // gets a plain Transform.
            _transform = new RectTransform();
            _transform.attach(this);
            components.Add(_transform);
            if (inScene) EngineLoop.roots.Add(this);
            else isAsset = true;
        }

        public Transform transform { get { return _transform; } }
        public GameObject gameObject { get { return this; } }
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf { get { return _active; } }
        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || isAsset) return false;
                for (var t = _transform; t != null; t = t.parent)
                    if (!t.gameObject._active) return false;
                return _transform.root.gameObject.inScene;
            }
        }
        internal bool inScene { get { return !isAsset && EngineLoop.roots.Contains(this); } }
        public bool isStatic { get; set; }

        public void SetActive(bool value)
        {
            if (_active == value) return;
            var before = EngineLoop.activeBehaviours(this);
            _active = value;
            EngineLoop.activationChanged(this, before);
        }

        public bool CompareTag(string t) { return tag == t; }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (var c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            // Where Unity returns null for a missing component, this stub has a placeholder object
            // grow the component through Placeholder.grow; any other object still gives null.
            return Placeholder.grow(this, type);
        }
        public bool TryGetComponent<T>(out T component)
        {
            component = (T)(object)components.FirstOrDefault(c => c is T && !c.destroyed);
            return component != null;
        }
        public T[] GetComponents<T>() { return components.Where(c => !c.destroyed).OfType<T>().ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var found = GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
            // As in GetComponent, a placeholder object grows a missing component instead of giving
            // null as Unity does, but only when the object is active in the hierarchy or
            // includeInactive is set.
            if (found == null && (includeInactive || activeInHierarchy)) return (T)(object)Placeholder.grow(this, typeof(T));
            return found;
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var res = new List<T>();
            collect(this, includeInactive, res);
            return res.ToArray();
        }
        static void collect<T>(GameObject go, bool includeInactive, List<T> res)
        {
            if (go.destroyed || (!includeInactive && !go._active)) return;
            res.AddRange(go.components.Where(c => !c.destroyed).OfType<T>());
            foreach (var child in go._transform.children.ToArray()) collect(child.gameObject, includeInactive, res);
        }
        public T GetComponentInParent<T>()
        {
            for (var t = _transform; t != null; t = t.parent)
            {
                var c = t.gameObject.components.OfType<T>().FirstOrDefault();
                if (c != null) return c;
            }
            return default(T);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return _transform;
            var c = (Component)Activator.CreateInstance(type, true);
            c.attach(this);
            components.Add(c);
            if (placeholderDepth >= 0) Placeholder.fillFields(c, placeholderDepth);
            if (activeInHierarchy) EngineLoop.awaken(c);
            return c;
        }

        public void SendMessage(string methodName, object value = null)
        {
            foreach (var c in components.OfType<MonoBehaviour>().ToArray())
                EngineLoop.invoke(c, methodName, value == null ? new object[0] : new[] { value });
        }

        public static GameObject Find(string name)
        {
            foreach (var root in EngineLoop.roots.ToArray())
            {
                var found = find(root, name);
                if (found != null) return found;
            }
            return null;
        }
        static GameObject find(GameObject go, string name)
        {
            if (!go._active || go.destroyed) return null;
            // The stub matches only a whole name, unlike Unity, which also accepts a path with '/'
            // between the names.
            if (go.name == name) return go;
            foreach (var c in go._transform.children.ToArray())
            {
                var f = find(c.gameObject, name);
                if (f != null) return f;
            }
            return null;
        }
    }

    public class Component : Object
    {
        GameObject _gameObject;
        internal void attach(GameObject go) { _gameObject = go; }

        public GameObject gameObject { get { return _gameObject; } }
        public Transform transform { get { return _gameObject == null ? null : _gameObject.transform; } }
        public override string name { get { return _gameObject == null ? base.name : _gameObject.name; } set { if (_gameObject != null) _gameObject.name = value; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
        public bool TryGetComponent<T>(out T component) { return gameObject.TryGetComponent(out component); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
        public bool CompareTag(string t) { return gameObject.CompareTag(t); }
        public void SendMessage(string methodName, object value = null) { gameObject.SendMessage(methodName, value); }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        internal bool enabledRaw { set { _enabled = value; } }
        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (gameObject != null && gameObject.activeInHierarchy && this is MonoBehaviour mb)
                    EngineLoop.enableChanged(mb, value);
            }
        }
        public bool isActiveAndEnabled { get { return _enabled && gameObject != null && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started, enabledSent;
        public bool useGUILayout { get; set; } = true;

        public Coroutine StartCoroutine(IEnumerator routine) { return EngineLoop.startCoroutine(this, routine, null); }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = EngineLoop.findMethod(GetType(), methodName);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? new object[0] : new[] { value });
            return EngineLoop.startCoroutine(this, routine, methodName);
        }
        public void StopCoroutine(Coroutine routine) { EngineLoop.stopCoroutine(this, c => c == routine); }
        public void StopCoroutine(IEnumerator routine) { EngineLoop.stopCoroutine(this, c => c.root == routine); }
        public void StopCoroutine(string methodName) { EngineLoop.stopCoroutine(this, c => c.methodName == methodName); }
        public void StopAllCoroutines() { EngineLoop.stopCoroutine(this, c => true); }

        public void Invoke(string methodName, float time) { StartCoroutine(invokeLater(methodName, time, -1)); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { StartCoroutine(invokeLater(methodName, time, repeatRate)); }
        public void CancelInvoke() { EngineLoop.stopCoroutine(this, c => c.methodName != null && c.methodName.StartsWith("invoke:")); }
        public void CancelInvoke(string methodName) { EngineLoop.stopCoroutine(this, c => c.methodName == "invoke:" + methodName); }
        public bool IsInvoking(string methodName) { return EngineLoop.coroutines.Any(c => c.owner == this && c.methodName == "invoke:" + methodName); }
        IEnumerator invokeLater(string methodName, float time, float repeat)
        {
            EngineLoop.coroutines.Last().methodName = "invoke:" + methodName;
            yield return new WaitForSeconds(time);
            do
            {
                EngineLoop.invoke(this, methodName, new object[0]);
                if (repeat >= 0) yield return new WaitForSeconds(repeat);
            } while (repeat >= 0);
        }

        public static void print(object message) { Debug.Log(message); }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal bool done;
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }
}
