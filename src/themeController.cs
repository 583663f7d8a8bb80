/*
 * Holds hex codes for the themed colours and, on Awake, parses them into the static realColors
 * table that theme components look up by "<theme>_<role>" keys. Each role has a light and a dark
 * code, and the string table pairs those keys with the codes. Because both tables are static, one
 * parse serves every component, but readers that run before Awake find realColors empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class ThemeController : MonoBehaviour {

    /// <summary>
    /// Codes are six hex digits without the leading "#", which Awake adds before parsing.
    /// </summary>
    public static string _light_panel_gray = "DFE6E9";
    public static string _dark_panel_gray = "3C3C3C";

    public static string _light_panel_white = "FFFFFF";
    public static string _dark_panel_white = "000000";

    public static string _light_panel_dark = "000000";
    public static string _dark_panel_dark = "FFFFFF";

    public static string _light_panel_blue = "EDFAFF";
    public static string _dark_panel_blue = "EDFAFF";

    public static string _light_panel_yellow= "FFFFE8";
    public static string _dark_panel_yellow= "FFFFE8";

    public static string _light_btn_gray = "B2BEC3";
    public static string _dark_btn_gray = "636E72";

    public static string _light_btn_ok = "409F38";
    public static string _dark_btn_ok = "409F38";

    public static string _light_btn_cancel = "FFFFFF";
    public static string _dark_btn_cancel = "3C3C3C";

    public static string _light_btn_info = "318CE7";
    public static string _dark_btn_info = "318CE7";

    public static string _light_btn_warning = "E28E18";
    public static string _dark_btn_warning = "E28E18";

    public static string _light_btn_alert = "A41F00";
    public static string _dark_btn_alert = "A41F00";


    public static string _light_back = "FFFFFF";
    public static string _dark_back = "000000";

    public static string _light_input = "FFFFFF";
    public static string _dark_input = "575757";

    public static string _light_text_dark = "000000";
    public static string _dark_text_dark = "FFFFFF";

    public static string _light_text_gray = "7B7B7B";
    public static string _dark_text_gray = "C8C8C8";

    /// <summary>
    /// Built once when the type initializes, copying the string values current at that moment;
    /// reassigning a field later does not change this table. Keys must equal a theme name plus "_"
    /// plus an element's tag.
    /// </summary>
    public static Dictionary<string, string> colors = new Dictionary<string, string>()
    {
        {"light_panel_gray", _light_panel_gray},
        {"dark_panel_gray", _dark_panel_gray},
        {"light_panel_dark", _light_panel_dark},
        {"dark_panel_dark", _dark_panel_dark},
        {"light_panel_white", _light_panel_white},
        {"dark_panel_white", _dark_panel_white},
        {"light_panel_blue", _light_panel_blue},
        {"dark_panel_blue", _dark_panel_blue},
        {"light_panel_yellow", _light_panel_yellow},
        {"dark_panel_yellow", _dark_panel_yellow},
        {"light_btn_gray", _light_btn_gray},
        {"dark_btn_gray", _dark_btn_gray},
        {"light_btn_ok", _light_btn_ok},
        {"dark_btn_ok", _dark_btn_ok},
        {"light_btn_cancel", _light_btn_cancel},
        {"dark_btn_cancel", _dark_btn_cancel},
        {"light_btn_info", _light_btn_info},
        {"dark_btn_info", _dark_btn_info},
        {"light_btn_warning", _light_btn_warning},
        {"dark_btn_warning", _dark_btn_warning},
        {"light_btn_alert", _light_btn_alert},
        {"dark_btn_alert", _dark_btn_alert},
        {"light_back", _light_back},
        {"dark_back", _dark_back},
        {"light_input", _light_input},
        {"dark_input", _dark_input},
        {"light_text_dark", _light_text_dark},
        {"dark_text_dark", _dark_text_dark},
        {"light_text_gray", _light_text_gray},
        {"dark_text_gray", _dark_text_gray}
    };
    /// <summary>
    /// Parsed colours, filled only by Awake and empty until then.
    /// </summary>
    public static Dictionary<string, Color> realColors = new Dictionary<string, Color>();
    void Awake () {
        // Clearing first keeps Add from throwing on keys already present when another
        // ThemeController instance or a reload runs Awake again.
        realColors.Clear();
        foreach(KeyValuePair<string, string> entry in colors)
        {
            Color color = Color.white;
            // Codes that fail to parse are left out, so lookups must check ContainsKey before
            // indexing.
            if(ColorUtility.TryParseHtmlString("#" + entry.Value,out color))
            {
                realColors.Add(entry.Key, color);
            }
        }
	}
}
