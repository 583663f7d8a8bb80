/*
 * Sizes the cells of a GridLayoutGroup so that cntWidth columns and/or cntHeigt rows fill the
 * measured width and height. With setScale it leaves the cell size alone and scales the children
 * instead. Start sizes once from the parent; Update compares the measured size and counts with the
 * stored ones and calls refresh on any change. Because _curCntWidth and _curCntHeight start at 1,
 * any count other than 1 (including the default cntHeigt of 0) triggers refresh on the first
 * frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Show.UI {
    public class AutoSizeGrid : MonoBehaviour {
        private GridLayoutGroup gridlayout;
        public float minWidth;
        public float cntWidth = 1f;
        public bool baseScreenWidth;
        public float cntHeigt;
        public bool aspectRatio;
        public bool parentHeight;
        public bool getParentSize = true;

        public bool setScale = false;
        public Vector2 childScale = Vector2.one;

        private RectTransform current;
        private RectTransform parent;
        private float curWidth, curHeight;

        private float _curCntWidth = 1f;
        private float _curCntHeight = 1f;
        
        void Start() {
            if (gridlayout == null) {
                gridlayout = gameObject.GetComponent<GridLayoutGroup>();
            }
            parent = gameObject.transform.parent.GetComponent<RectTransform>();
            current = gameObject.transform.GetComponent<RectTransform>();

            // The width is at least minWidth, but baseScreenWidth replaces it with Screen.width
            // regardless.
            curWidth = Mathf.Max(minWidth, parent.rect.width);
            if (baseScreenWidth) {
                curWidth = Screen.width;
            }
            curHeight = parent.rect.height;

            float newWidth = gridlayout.cellSize.x;
            // A column count of 0 or less keeps the current cell width. Example: width 1000,
            // spacing 10, padding 20 on each side and 3 columns give (1000 - 20 - 40) / 3 ≈ 313.3.
            if (cntWidth > 0) {
                newWidth = (curWidth - gridlayout.spacing.x * (cntWidth - 1) - gridlayout.padding.left - gridlayout.padding.right) / cntWidth;
            }

            float newHeight = gridlayout.cellSize.y;
            // aspectRatio keeps the cell's proportions: a 200 by 100 cell widened to 313.3 becomes
            // about 156.7 high.
            if (aspectRatio) {
                newHeight = (gridlayout.cellSize.y * newWidth) / gridlayout.cellSize.x;
            }
            // A row count overrides the height, and with aspectRatio the width is then derived
            // back from that height.
            if (cntHeigt > 0) {
                newHeight = (curHeight - gridlayout.spacing.y * (cntHeigt - 1) - gridlayout.padding.top - gridlayout.padding.bottom) / cntHeigt;
                if (aspectRatio) {
                    newWidth = (gridlayout.cellSize.x * newHeight) / gridlayout.cellSize.y;
                }
            }

            // In Start the scale is only stored; children receive it in refresh through
            // ResizeAllChild.
            if (setScale) {
                if (newWidth > 0 && newHeight > 0) {
                    childScale = new Vector2(newWidth / gridlayout.cellSize.x, newHeight / gridlayout.cellSize.y);
                }
            } else {
                if (gridlayout != null) {
                    gridlayout.cellSize = new Vector2(newWidth, newHeight);
                }
            }
        }
        
        void Update() {


            // getParentSize chooses whether the parent's rect or this object's own rect is
            // measured.
            if (getParentSize) {
                if (Mathf.Max(minWidth, parent.rect.width) != curWidth || parent.rect.height != curHeight || _curCntWidth != cntWidth || _curCntHeight != cntHeigt) {
                    refresh();
                }
            } else {
                if (Mathf.Max(minWidth, current.rect.width) != curWidth || current.rect.height != curHeight || _curCntWidth != cntWidth || _curCntHeight != cntHeigt) {
                    refresh();
                }
            }
        }

        private void refresh() {
            if (getParentSize) {
                curWidth = Mathf.Max(minWidth, parent.rect.width);
                curHeight = parent.rect.height;
            } else {
                curWidth = Mathf.Max(minWidth, current.rect.width);
                curHeight = current.rect.height;
            }
            if (baseScreenWidth) {
                curWidth = Screen.width;
            }

            float newWidth = gridlayout.cellSize.x;
            if (cntWidth > 0) {
                newWidth = (curWidth - gridlayout.spacing.x * (cntWidth - 1) - gridlayout.padding.left - gridlayout.padding.right) / cntWidth;
            }

            float newHeight = gridlayout.cellSize.y;
            if (aspectRatio) {
                newHeight = (gridlayout.cellSize.y * newWidth) / gridlayout.cellSize.x;
            }
            if (cntHeigt > 0) {
                newHeight = (curHeight - gridlayout.spacing.y * (cntHeigt - 1) - gridlayout.padding.top - gridlayout.padding.bottom) / cntHeigt;
                if (aspectRatio) {
                    newWidth = (gridlayout.cellSize.x * newHeight) / gridlayout.cellSize.y;
                }
            }
            // parentHeight makes each cell as tall as the measured height, after the row and ratio
            // rules.
            if (parentHeight) {
                newHeight = curHeight;
            }

            // Both sides are capped at 5000 units.
            if (newWidth > 5000f) {
                newWidth = 5000f;
            }

            if (newHeight > 5000f) {
                newHeight = 5000f;
            }

            if (setScale) {
                if (newWidth > 0 && newHeight > 0) {
                    // The scale is the new size relative to the grid's unchanged cell size, e.g.
                    // 313.3 / 200 ≈ 1.57; it is applied only when both sides are positive.
                    childScale = new Vector2(newWidth / gridlayout.cellSize.x, newHeight / gridlayout.cellSize.y);
                    ResizeAllChild();
                }
            } else {
                if (gridlayout != null) {
                    gridlayout.cellSize = new Vector2(newWidth, newHeight);
                }
            }
            // The stored counts let Update notice later edits to cntWidth or cntHeigt.
            _curCntWidth = cntWidth;
            _curCntHeight = cntHeigt;
        }

        private void ResizeAllChild() {
            for (int i = 0; i < gameObject.transform.childCount; i++) {
                var child = gameObject.transform.GetChild(i).GetComponent<RectTransform>();
                if (child != null) {
                    child.localScale = childScale;
                }
            }
        }
    }
}
