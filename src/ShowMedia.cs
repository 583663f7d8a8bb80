/*
 * Binds a button so that a click opens the given media url in the media viewer window, with an
 * empty close callback.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SimpleJSON;

using Base;

public class ShowMedia : MonoBehaviour
{

    public Button btnClick;

    public void init( string _url)
    {
        if( btnClick != null)
        {
            btnClick.onClick.RemoveAllListeners();
            btnClick.onClick.AddListener( ()=>
            {
                WindowViewMedia.show( _url, ()=>{}, "WindowViewMedia");
            });
        }
    }
}
