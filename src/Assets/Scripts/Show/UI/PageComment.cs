/*
 * Keeps a marker (trans) at a point stored relative to the parent's size, so it stays on the same
 * spot when the parent resizes. A left click stores the click position divided by the parent's
 * width and height, and Update repositions the marker whenever the parent's size changes.
 */
using Logic;
using Paroxe.PdfRenderer;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Show.UI {
    public class PageComment : MonoBehaviour, IPointerClickHandler {
        public RectTransform trans;
        public RectTransform parent;
        public PDFViewer pdf;

        public Vector2 lastPos = Vector2.zero;
        private Vector2 lastSize;
        

        void Start() {

        }

        // Update is called once per frame
        void Update() {
            if (parent.rect.width != lastSize.x || parent.rect.height != lastSize.y) {
                lastSize = new Vector2(parent.rect.width, parent.rect.height);
                refresh(null, 0f, 0f);
            }
        }

        public void OnPointerClick(PointerEventData eventData) {
            if (eventData.button == PointerEventData.InputButton.Left) {                
                Vector2 localPoint = Vector2.zero;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(gameObject.GetComponent<RectTransform>(), Input.mousePosition, Camera.main, out localPoint);

                // E.g. a click at local (100, -50) on a 400 by 200 parent stores (0.25, -0.25);
                // after the parent grows to 800 by 400 the marker moves to (200, -100).
                lastPos = new Vector2(localPoint.x / parent.rect.width, localPoint.y / parent.rect.height);
                refresh(null, 0f, 0f);
            }
        }

        /// <summary>
        /// The arguments are not used; the callers here pass null and zeros.
        /// </summary>
        void refresh(PDFViewer sender, float oldZoom, float newZoom) {
            trans.localPosition = new Vector3((lastPos.x * parent.rect.width), (lastPos.y * parent.rect.height));
        }


    }
}
