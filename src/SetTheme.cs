/*
 * Recolours groups of Image, TextMeshPro and legacy Text components every frame, in edit mode as
 * well as play mode. Each group takes its dark colour when Settings.theme is "dark" and its light
 * colour otherwise. Each ThemeObject pairs two colours with the components that share them, so one
 * entry covers every element of a given role. The colours are written each frame whether or not
 * the theme changed, so they override colours set elsewhere on those components.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[ExecuteAlways]
public class SetTheme : MonoBehaviour
{
    [System.Serializable]
    public struct ThemeObject {
        public Color lightColor;
        public Color darkColor;
        public List<Image> images;
        public List<TMP_Text> textpros;
        public List<Text> texts;
    }
    public List<ThemeObject> themeObject;

    void Start()
    {
    }

    void Update()
    {
        // Null lists or slots, including destroyed components that Unity compares equal to null,
        // are skipped rather than throwing.
        if (themeObject != null)
        {
            foreach (ThemeObject theme in themeObject) {
                if (theme.images != null)
                {
                    foreach (Image img in theme.images)
                    {
                        if (img != null)
                        {
                            // Any value other than "dark", including null or an unknown theme
                            // name, falls back to the light colour.
                            if (Settings.theme == "dark") {
                                img.color = theme.darkColor;
                            } else {
                                img.color = theme.lightColor;
                            }
                        }
                    }
                }
                if (theme.textpros != null)
                {
                    foreach (TMP_Text text in theme.textpros)
                    {
                        if (text != null)
                        {
                            if (Settings.theme == "dark") {
                                text.color = theme.darkColor;
                            } else {
                                text.color = theme.lightColor;
                            }
                        }
                    }
                }
                if (theme.texts != null)
                {
                    foreach (Text text in theme.texts)
                    {
                        if (text != null)
                        {
                            if (Settings.theme == "dark") {
                                text.color = theme.darkColor;
                            } else {
                                text.color = theme.lightColor;
                            }
                        }
                    }
                }
            }
        }
    }
}
