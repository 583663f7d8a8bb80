/*
 * Holds inspector references to a button and its TextMeshPro label.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class myButton : MonoBehaviour
{

    public Button btn;
    public TMP_Text text;

   
}
