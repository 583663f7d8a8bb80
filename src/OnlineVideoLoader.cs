using UnityEngine;

/// <summary>
/// Video of the media viewer. There is no video player in this build: the url that the viewer
/// sets is handed to the system's player (Application.OpenURL) when the video is shown.
/// </summary>
public class OnlineVideoLoader : MonoBehaviour
{
    public string url = "";

    void Start()
    {
        play();
    }

    public void play()
    {
        if (!string.IsNullOrEmpty(url))
            Application.OpenURL(url);
    }
}
