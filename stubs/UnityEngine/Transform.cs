// Stand-in for Unity's Transform and RectTransform: parent, children, sibling order and the values the
// scripts set; positions are kept, not laid out (a RectTransform's rect comes from its size and anchors).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform _parent;

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Quaternion rotation { get { return localRotation; } set { localRotation = value; } }
        /// <summary>
        /// localEulerAngles is stored apart from localRotation, unlike Unity, where both describe
        /// the same rotation.
        /// </summary>
        public Vector3 localEulerAngles { get; set; }
        public Vector3 eulerAngles { get { return localEulerAngles; } set { localEulerAngles = value; } }
        public bool hasChanged { get; set; }

        public Vector3 position
        {
            // Adds up local positions along the parent chain and ignores parent rotation and
            // scale, which Unity's world position applies.
            get { return _parent == null ? localPosition : _parent.position + localPosition; }
            set { localPosition = _parent == null ? value : value - _parent.position; }
        }
        /// <summary>
        /// Parent scales are not multiplied in, unlike Unity.
        /// </summary>
        public Vector3 lossyScale { get { return localScale; } }

        public Transform parent { get { return _parent; } set { SetParent(value); } }
        public Transform root { get { var t = this; while (t._parent != null) t = t._parent; return t; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        public void SetParent(Transform p) { SetParent(p, true); }
        /// <summary>
        /// worldPositionStays is ignored and localPosition is kept, so the world position moves
        /// with the new parent. By default Unity keeps the world position instead.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == _parent) return;
            var go = gameObject;
            var before = EngineLoop.activeBehaviours(go);
            if (_parent != null) _parent.children.Remove(this);
            else EngineLoop.roots.Remove(go);
            _parent = p;
            if (p != null) p.children.Add(this);
            else if (!go.isAsset) EngineLoop.roots.Add(go);
            EngineLoop.activationChanged(go, before);
        }

        internal void setParentRaw(Transform p)
        {
            _parent = p;
            p.children.Add(this);
        }

        public int GetSiblingIndex() { return _parent == null ? 0 : _parent.children.IndexOf(this); }
        public void SetSiblingIndex(int index)
        {
            if (_parent == null) return;
            _parent.children.Remove(this);
            _parent.children.Insert(Mathf.Clamp(index, 0, _parent.children.Count), this);
        }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public void DetachChildren() { foreach (var c in children.ToArray()) c.SetParent(null); }
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t._parent) if (t == p) return true; return false; }

        // A name, or a path of names joined by '/', among the children.
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.children.FirstOrDefault(c => !c.destroyed && c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public void Translate(Vector3 v) { localPosition += v; }
        public void Rotate(Vector3 eulers) { localEulerAngles += eulers; }

        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public enum Edge { Left, Right, Top, Bottom }

        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 anchoredPosition { get; set; }
        public Vector3 anchoredPosition3D { get { return anchoredPosition; } set { anchoredPosition = value; } }
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }

        Vector2 parentSize { get { return parent is RectTransform p ? p.rect.size : Vector2.zero; } }

        public Rect rect
        {
            get
            {
                var ps = parentSize;
                var size = new Vector2(sizeDelta.x + (anchorMax.x - anchorMin.x) * ps.x, sizeDelta.y + (anchorMax.y - anchorMin.y) * ps.y);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var ps = parentSize;
            if (axis == Axis.Horizontal) sizeDelta = new Vector2(size - (anchorMax.x - anchorMin.x) * ps.x, sizeDelta.y);
            else sizeDelta = new Vector2(sizeDelta.x, size - (anchorMax.y - anchorMin.y) * ps.y);
        }
        /// <summary>
        /// The inset is ignored and only the size is set, unlike Unity, which also anchors to the
        /// edge and applies the inset.
        /// </summary>
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            SetSizeWithCurrentAnchors(edge == Edge.Left || edge == Edge.Right ? Axis.Horizontal : Axis.Vertical, size);
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            var r = rect;
            var p = position;
            corners[0] = new Vector3(p.x + r.xMin, p.y + r.yMin, p.z);
            corners[1] = new Vector3(p.x + r.xMin, p.y + r.yMax, p.z);
            corners[2] = new Vector3(p.x + r.xMax, p.y + r.yMax, p.z);
            corners[3] = new Vector3(p.x + r.xMax, p.y + r.yMin, p.z);
        }
        public void ForceUpdateRectTransforms() { }
    }
}
