/*
 * Button for one emoji sprite in a TextMeshPro sprite asset.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ShowEmojiButton : MonoBehaviour
{
    public TMP_Text emoji;
    public Button btnEmoji;
    uint index = 0;
        
    public void init(uint _index, Action<string> onClick)
    {
        index = _index;
        // Uses the TextMeshPro sprite tag, so index 5 is shown as "<sprite=5>".
        emoji.text = "<sprite="+index+">";

        btnEmoji.onClick.RemoveAllListeners();
        // The callback gets the tag text rather than the index, ready to be put into a message.
        btnEmoji.onClick.AddListener(()=>{onClick(emoji.text);});
    }
}
