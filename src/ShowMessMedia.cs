/*
 * Shows an image attached to a chat message as a square of the given width. A click hands this
 * object to the media viewer, and the viewer's close callback puts it back and restores its
 * layout.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Base;

using Assets.Scripts.Logic;
using Logic;

public class ShowMessMedia : MonoBehaviour
{
	public ImageStreaming image;
	public Button btnClick;

	ChatMess mess;
	Transform parent;
	public void init( ChatMess _mess, float width)
	{
		mess = _mess;
		image.url = Queries.getMediaUrl( mess.media, "media", "img", _mess.id);
		image.GetComponent<RectTransform>().sizeDelta = new Vector2( width, width);

		RectTransform rect = gameObject.GetComponent<RectTransform>();

		if( btnClick != null)
		{
			btnClick.onClick.RemoveAllListeners();
			btnClick.onClick.AddListener( ()=>
			{
				btnClick.targetGraphic.raycastTarget = false;
				// The parent is saved at click time so the close callback can restore it, together
				// with click handling and the sliced image type.
				parent = gameObject.transform.parent;
				WindowViewMedia.show( gameObject, ()=>
				{
					gameObject.transform.SetParent( parent);
					btnClick.targetGraphic.raycastTarget = true;
					rect.offsetMin = Vector2.zero;
					rect.offsetMax = Vector2.zero;
					image.resize();
					image.setTypeFilled( Image.Type.Sliced);
				}, "WindowViewMedia");
				rect.offsetMin = Vector2.zero;
				rect.offsetMax = Vector2.zero;
				image.resize();
				image.setTypeFilled( Image.Type.Simple);
			});
		}
	}
}
