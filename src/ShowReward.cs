/*
 * Shows a prize drop by splitting its prize string on '#': the first piece becomes the header and
 * the rest becomes the body text, and the image URL is built from the drop's img name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Logic;
using Logic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShowReward : MonoBehaviour
{
    public ImageStreaming img;
    public TMP_Text header;
    public TMP_Text text;

    public void init(UserPrizeDrop reward)
    {
        if (reward == null)
            return;

        // For example, "Title#a#b" gives the header "Title" and the text "a b"; with no '#' the
        // text is empty.
        List<string> spl = reward.prize.Split("#").ToList();
        if (header != null)
            header.text = spl[0];
        spl.RemoveAt(0);
        if (text != null)
            text.text = string.Join(" ", spl.ToArray());
        if (img != null)
        {
            img.setUrl = Settings.assetUrl(false) + AllTypes.IMG_REWARD_LOGO + "/" + reward.img + ".png";
        }
    }
}
