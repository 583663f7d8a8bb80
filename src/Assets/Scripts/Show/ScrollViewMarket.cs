/*
 * Scroll view listing MarketItem cells through FancyScrollView: Initialize links scroller movement
 * to UpdatePosition, and UpdateData loads the items and sets the scroller's total count to match.
 */
using Assets.Scripts.Logic;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI.Extensions;

namespace Assets.Scripts.Show {
    class ScrollViewMarket : FancyScrollView<MarketItem> {
        [SerializeField] 
        private Scroller scroller = default;
        [SerializeField] 
        private GameObject cellPrefab = default;
        protected override GameObject CellPrefab => cellPrefab;

        protected override void Initialize() {
            base.Initialize();
            scroller.OnValueChanged(UpdatePosition);
        }

        public void UpdateData(IList<MarketItem> items) {
            UpdateContents(items);
            scroller.SetTotalCount(items.Count);
        }
    }
}
