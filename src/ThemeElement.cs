/*
 * Colours one UI element from the shared ThemeController.realColors table, keyed by the current
 * theme and the GameObject's tag, and recolours only when Settings.theme changes. Start picks the
 * text components when the tag contains "text" and an Image otherwise, then applies the colour at
 * once. ExecuteAlways makes this run in the editor too.
 */
using System;
using Logic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[ExecuteAlways]
public class ThemeElement : MonoBehaviour
{
    public bool showLog;
    public bool setAlpha;
    public float darkAlpha = 2;
    /// <summary>
    /// Last applied theme; starting empty makes the first Update apply colours unless
    /// Settings.theme is itself empty.
    /// </summary>
    string curTheme = "";

    private TMP_Text obj_TMP_text;
    private Text obj_text;
    private Image obj_Image;

    // Use this for initialization
    void Start()
    {
        if (gameObject.tag.IndexOf("text") > -1)
        {
            obj_TMP_text = gameObject.GetComponent<TMP_Text>();
            obj_text = gameObject.GetComponent<Text>();
        }
        else
        {
            obj_Image = gameObject.GetComponent<Image>();
        }
        Update();
    }

    /// <summary>
    /// Update is called once per frame
    /// </summary>
    void Update()
    {
        if (curTheme != Settings.theme)
        {
            // Recorded before the lookup, so a missing key is not retried until the theme changes
            // again.
            curTheme = Settings.theme;

            // E.g. theme "dark" and tag "text_gray" give the key "dark_text_gray".
            var colKey = curTheme + "_" + gameObject.tag;

            if (ThemeController.realColors.ContainsKey(colKey))
            {
                // With setAlpha, the colour and darkAlpha go through AllTypes.getAlphaTheme
                // instead of being used as is.
                if (setAlpha)
                {
                    if (!ThemeController.realColors.ContainsKey(colKey))
                        colKey = "light_panel_white";

                    if (obj_TMP_text != null)
                        obj_TMP_text.color = AllTypes.getAlphaTheme(ThemeController.realColors[colKey], darkAlpha);
                    if (obj_text != null)
                        obj_text.color = AllTypes.getAlphaTheme(ThemeController.realColors[colKey], darkAlpha);
                    if (obj_Image != null)
                        obj_Image.color = AllTypes.getAlphaTheme(ThemeController.realColors[colKey], darkAlpha);
                }
                else
                {
                    if (obj_TMP_text != null)
                        obj_TMP_text.color = ThemeController.realColors[colKey];
                    if (obj_text != null)
                        obj_text.color = ThemeController.realColors[colKey];
                    if (obj_Image != null)
                        obj_Image.color = ThemeController.realColors[colKey];
                }
            }
        }
    }
}
