/*
 * Sets this object's size to a fraction of its parent's rect, with each side first raised to its
 * minimum, and raises OnUpdate after each resize. E.g. a parent 800 wide with pWidth 0.5 gives a
 * width of 400. Update repeats this whenever the parent's rect no longer matches the stored size.
 */
using UnityEngine;

namespace Assets.Scripts.Show.UI {
    public class SetPercentSize : MonoBehaviour {
        public float pWidth = 1;
        public float minWidth;
        public float pHeight = 1;
        public float minHeight;

        public delegate void UpdateDelegate();
        public event UpdateDelegate OnUpdate;

        private RectTransform current ;
        private RectTransform parent;
        private float curWidth, curHeight;
        
        [ExecuteInEditMode]
        void Start() {
            parent = gameObject.transform.parent.GetComponent<RectTransform>();
            current = gameObject.transform.GetComponent<RectTransform>();
            curWidth = Mathf.Max(minWidth, parent.rect.width);
            curHeight = Mathf.Max(minHeight, parent.rect.height);
            current.sizeDelta = new Vector2(curWidth * pWidth, curHeight * pHeight);
            // The canvas layout is forced before OnUpdate so listeners see the new size.
            Canvas.ForceUpdateCanvases();
            OnUpdate?.Invoke();
        }

        [ExecuteInEditMode]
        void Update() {
            if (parent.rect.width != curWidth || parent.rect.height != curHeight) {
                curWidth = Mathf.Max(minWidth, parent.rect.width); 
                curHeight = Mathf.Max(minHeight, parent.rect.height);
                current.sizeDelta = new Vector2(curWidth * pWidth, curHeight * pHeight);
                OnUpdate?.Invoke();
            }
        }
    }
}
