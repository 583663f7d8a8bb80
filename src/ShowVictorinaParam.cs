/*
 * Editor row for one quiz parameter. init fills the key, key text, value and message inputs and
 * makes the delete button hand this row back to the caller, who does the removal.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShowVictorinaParam : MonoBehaviour
{
    public TMP_InputField Key;
    public TMP_InputField KeyText;
    public TMP_InputField Val;
    public TMP_InputField Mess;
    public Button btnDel;

    public void init(string _key, string _ktext, string _val, string _mess, System.Action<ShowVictorinaParam> onDelete)
    {
        Key.text = _key;
        Val.text = _val;
        KeyText.text = _ktext;
        Mess.text = _mess;

        // Clearing first keeps a reused row from calling onDelete more than once per click.
        btnDel.onClick.RemoveAllListeners();
        btnDel.onClick.AddListener(() =>
        {
            onDelete(this);
        });
    }
}
