// Stand-in for the Scroller of Unity UI Extensions' FancyScrollView: holds the item count and position and reports position changes; no dragging.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.UI.Extensions
{
    public class Scroller : MonoBehaviour
    {
        [NonSerialized] List<Action<float>> onValueChanged = new List<Action<float>>();
        [SerializeField] int totalCount;
        [SerializeField] float position;

        public int TotalCount { get { return totalCount; } }

        /// <summary>Setting it clamps to the items and tells the listeners.</summary>
        public float Position
        {
            get { return position; }
            set
            {
                position = Mathf.Clamp(value, 0, Mathf.Max(0, totalCount - 1));
                foreach (var cb in onValueChanged.ToArray()) cb(position);
            }
        }

        public void OnValueChanged(Action<float> callback) { onValueChanged.Add(callback); }

        public void SetTotalCount(int totalCount)
        {
            this.totalCount = totalCount;
            Position = position;
        }
    }
}
