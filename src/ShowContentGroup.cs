/*
 * Collapsible section that holds content cards. A header button toggles the content container, and
 * resize sets how many grid cells fit across the screen.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Assets.Scripts.Show.UI;

using Logic;

public class ShowContentGroup : MonoBehaviour
{
    public TMP_Text title;
    public GameObject content;
    public AutoSizeGrid sizeGrid;
    public Button onClick;

    void Start()
    {
        onClick.onClick.RemoveAllListeners();
        onClick.onClick.AddListener(switchContent);
        
        resize();
    }
    
    /// <summary>
    /// On standalone and in the editor, the column count follows the canvas shape: portrait gives
    /// 2, and landscape gives twice the width-to-height ratio, so 1920 by 1080 gives about 3.56.
    /// All other builds always use 2.
    /// </summary>
    public void resize()
    {
        if (sizeGrid == null)
        {
            return;
        }
        
        if (Main.BUILD_STANDALONE || Main.BUILD_UNITY_EDITOR)
        {
            if (Main.Hud.HudCanvasRect.rect.height > Main.Hud.HudCanvasRect.rect.width)
            {
                sizeGrid.cntWidth = 2f;
            }
            else
            {
                sizeGrid.cntWidth = (Main.Hud.HudCanvasRect.rect.width / Main.Hud.HudCanvasRect.rect.height) * 2f;
            }
        }
        else
        {
            sizeGrid.cntWidth = 2f;
        }
    }

    /// <summary>
    /// Flips the container's visibility each time the header is tapped.
    /// </summary>
    public void switchContent()
    {
        content.gameObject.SetActive(!content.gameObject.active);
    }
}
