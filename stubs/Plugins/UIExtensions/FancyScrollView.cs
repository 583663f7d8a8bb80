// Stand-in for the FancyScrollView base of Unity UI Extensions: keeps the items and the scroll position a subclass gives it; no cells are built or drawn.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.UI.Extensions
{
    public abstract class FancyScrollView<TItemData> : MonoBehaviour
    {
        [System.NonSerialized] bool initialized;
        /// <summary>The items from the last UpdateContents.</summary>
        [System.NonSerialized] protected IList<TItemData> ItemsSource = new List<TItemData>();
        [System.NonSerialized] float currentPosition;

        /// <summary>The prefab a cell would be made from (kept for subclasses; cells are not built).</summary>
        protected abstract GameObject CellPrefab { get; }

        public IList<TItemData> Items { get { return ItemsSource; } }
        public float Position { get { return currentPosition; } }

        /// <summary>Called once, before the first contents are set.</summary>
        protected virtual void Initialize() { }

        protected void UpdateContents(IList<TItemData> itemsSource)
        {
            if (!initialized) { initialized = true; Initialize(); }
            ItemsSource = itemsSource ?? new List<TItemData>();
        }

        protected void UpdatePosition(float position) { currentPosition = position; }
    }
}
