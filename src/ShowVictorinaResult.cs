/*
 * Shows one result line as the key, a dash and the value, with the message below.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Base;

public class ShowVictorinaResult : MonoBehaviour {
	public TMP_Text Mess;

    public void init(string _key, string _val, string _mess) {
        Mess.text = _key + " - " + _val + "\n" + _mess;
	}
}
