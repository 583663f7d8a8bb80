/*
 * Shows one news entry in a list. init wires the buttons and the image to the entry, then onUpdate
 * copies its header, text and position into the labels. The click lambdas read the news field, so
 * a later init points them at the new entry.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SimpleJSON;
using Base;

using Assets.Scripts.Logic;
using Logic;


public class ShowNews : MonoBehaviour {

    protected NewsData news;

    public TMP_Text Header;
	public TMP_Text Text;
	public TMP_Text Pos;
	public Button  clickWindow;
	public Button  clickNews;
    public Button editNews;

    public GameObject btnLink;

    public ImageStreaming image;

	public void init( NewsData _news){

		news = _news;

        // Only admins see the edit button.
        editNews.gameObject.SetActive(Main.User.isAdmin);
        editNews.onClick.RemoveAllListeners();
        editNews.onClick.AddListener(()=>
        {
            WindowEditNews.show(news);
        });

		if( clickNews != null)
		{
			clickNews.onClick.RemoveAllListeners();
            // An entry with a url opens that url outside the app and shows the link marker.
            // Otherwise the click opens the news window and the marker is hidden. clickWindow
            // always opens the window, whether or not there is a url.
            if(news.url != null && news.url != "") {
                clickNews.onClick.AddListener( delegate() { 
                    Application.OpenURL(news.url);
                });
                btnLink.SetActive(true);
            }
            else {
                clickNews.onClick.AddListener(()=>
                {
                    WindowShowNews.show(news);
                });
                btnLink.SetActive(false);
            }
		}

		if( clickWindow != null)
		{
			clickWindow.onClick.RemoveAllListeners();
			clickWindow.onClick.AddListener(()=>
			{
				WindowShowNews.show(news);
			});
		}

		if( image != null)
		{
			image.url = Queries.getMediaUrl( "", "content", "news", news.id);
		}

        onUpdate();
	}

    public void onUpdate()
    {
        if (Header != null)
        {
            Header.text = news.header;
        }

        if (Text != null)
        {
            Text.text = news.text;
        }

        if (Pos != null)
        {
            Pos.text = news.pos;
        }
    }
}
