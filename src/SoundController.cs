/*
 * Plays one-shot sound effects through a single AudioSource, reached through the static Instance
 * that Awake sets. A request is dropped when the device is muted or the sound setting is off;
 * these checks run when the request is made, not after the delay. Otherwise the clip plays after
 * the given delay, unless a clip with the same name played less than 0.2 seconds earlier.
 */
using UnityEngine;
using System.Collections.Generic;
using ExternalScripts;
using Utils = ExternalScripts.Utils;
using Paroxe.PdfRenderer;


public class SoundController : MonoBehaviour
{

    public static SoundController Instance { get; private set; }
    public AudioClip newMess;
    public AudioListener audioListener;
    public AudioSource audioSource;
    private Dictionary<string, float> audioClips;

    void Awake()
    {

        Instance = this;
        audioClips = new Dictionary<string, float>();
    }

    /// <summary>
    /// Разрешаем дорожку воспроизвести
    /// </summary>
    /// <param name="clipname"></param>
    /// <returns>дорожка может быть проиграна</returns>
    bool clipAvailable(string clipname)
    {
        // Example: a clip first played at 1.0 s is refused at 1.15 s but allowed at 1.25 s; a
        // refused call leaves the stored time unchanged.
        if (audioClips.ContainsKey(clipname)
        && Time.time - audioClips[clipname] < 0.2) // если игралась меньше 0.2 сек назад
            return false; // то запрещаем

        audioClips[clipname] = Time.time; // запоминаем время проигрывания
        return true; // и разрешаем
    }

    #region play
    public void playSound(AudioClip clip, float delay = 0)
    {
        if (AudioSettings.Mobile.muteState) return;
        if (!Settings.SOUND)return;

        Utils.wait(delay).Then((data) =>
        {   
            if (clip != null)
                if (clipAvailable(clip.name))
                    audioSource.PlayOneShot(clip);
        });


    }

    #endregion


    public void setAudioListenerEnableDisable(bool val)
    {
        audioListener.enabled = val;
    }

}
