/*
 * One answer option of a quiz. init shows the button with its text and sends clicks back to the
 * caller with this component, or hides the button when the text is empty. setSelect tints the
 * button to mark selection, and setNum shows a numbered badge.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;

public class ShowVictorinaAnswer : MonoBehaviour
{
    public TMP_Text text;
    public Button btn;
    public int num;
    public bool selected;
    public int selectedNum;
    public TMP_Text NumText;
    public void init(string _text, int _num, Action<ShowVictorinaAnswer> onClick)
    {
        selected = false;
        // An empty text hides the option and leaves num and the label at their previous values.
        if (BaseUtils.isStringEmpty(_text))
        {
            btn.gameObject.SetActive(false);
        }
        else
        {
            num = _num;
            text.text = _text;

            btn.gameObject.SetActive(true);

            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(() =>
            {
                onClick(this);
            });
        }

        // The badge (NumText's parent) is hidden on every init until setNum passes a positive
        // number.
        if (NumText != null)
            NumText.transform.parent.gameObject.SetActive(false);
    }

    public void setSelect(bool flag)
    {
        if (flag)
        {
            // Uses the button's own pressed and normal colours as the selected and unselected
            // tint; the button needs an Image component.
            btn.GetComponent<Image>().color = btn.colors.pressedColor;
        }
        else
        {
            btn.GetComponent<Image>().color = btn.colors.normalColor;
        }
    }

    public void setNum(int _select_num)
    {        
        selectedNum = _select_num;
        if (NumText != null)
        {  
            NumText.text = selectedNum.ToString();
            // Zero or a negative number hides the badge.
            NumText.transform.parent.gameObject.SetActive(selectedNum > 0);
        }
    }
}
