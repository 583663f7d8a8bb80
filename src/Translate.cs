/*
 * Holds string tables per language code and looks up display text by a lowercased key. Tables come
 * either from a JSON node whose entries carry id, ru and en fields, or from a resource text file
 * of key|text lines. Each load replaces the whole table for its language. Lookups fall back to the
 * key itself, an empty string or an asterisk marker when a text is missing.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using System;
using ExternalScripts;
using Logger = ExternalScripts.Logger;
using System.Text.RegularExpressions;

public class Translate
{
    private static Logger log = ExternalScripts.LogContext.getLogger(typeof(Translate));

    static public void initTexts(JSONNode data)
    {
        var ru = new Dictionary<string, string>();
        var en = new Dictionary<string, string>();

        foreach (var x in data)
        {
            try
            {
                // Ids are stored as given while lookups lowercase the key, so only lowercase ids
                // can be found. A repeated or missing id makes ru.Add throw before en.Add, so that
                // entry is logged and skipped in both tables.
                var node = data[x.Key];
                ru.Add((string)node["id"], (string)node["ru"]);
                en.Add((string)node["id"], (string)node["en"]);

            }
            catch
            {
                log.warning("Error translate : " + x.Key);
            }

        }

        langs.Remove("ru");
        langs.Add("ru", ru);

        langs.Remove("en");
        langs.Add("en", en);

    }

    static public void initFromFiles()
    {
        var src = "Data/lang/data_"; 
        
        string textLang = "ru";
                
        TextAsset dataAsset = Resources.Load(src + textLang) as TextAsset;
        // Each line must be key|text with exactly one bar, so empty lines and texts containing a
        // bar are logged and skipped. Example: "hello|Hi<br>there" stores key hello with "Hi", a
        // newline and "there".
        string[] dataSets = dataAsset.text.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
        var data = new Dictionary<string, string>();

        foreach (var x in dataSets)
        {
            try
            {
                string[] words = x.Split('|');
                if (words.Length == 2)
                {
                    string text = Regex.Replace(words[1], "<br>", "\n");                    
                    data.Add(words[0], text);
                }
                else
                {
                    log.warning("Error parse : " + x);
                }
            }
            catch
            {
                log.warning("Error translate : " + x);
                continue;
            }
        }

        langs.Remove(textLang);
        langs.Add(textLang, data);
    }

    static public string getText(string val, bool maybenull = false)
    {
        if (val == null)
        {
            return (maybenull ? "" : "**");
        }

        // Example: getText("Hello") looks up hello in the Settings.LANG table; on a miss it
        // returns "Hello", or "" when maybenull is set.
        var key = val.ToLower();

        if (langs.ContainsKey(Settings.LANG) && langs[Settings.LANG].ContainsKey(key))
        {
            return langs[Settings.LANG][key];
        }
        return (maybenull ? "" : val);
    }

    static public string getTextByLang(string val, string lang)
    {
        if (val == null)
        {
            return "**";
        }

        val = val.ToLower();

        if (langs.ContainsKey(lang) && langs[lang].ContainsKey(val))
        {
            return langs[lang][val];
        }
        // Unlike getText, a miss here returns the lowercased key prefixed with two asterisks.
        return "**" + val;
    }

    static public string getText(string val, string t1, string t2 = "")
    {
        return Translate.getText(val).Replace("@1", t1).Replace("@2", t2);
    }

    
    public static string setLang(string lang)
    {
        // Maps two locale forms to short codes and returns the code if it has a loaded table,
        // otherwise en, even when no en table is loaded.
        if (lang == "ru_RU") lang = "ru";
        if (lang == "en_EN") lang = "en";

        if (langs.ContainsKey(lang))
        {
            return lang;
        }

        return "en";
    }


    static public Dictionary<string, Dictionary<string, string>> langs = new Dictionary<string, Dictionary<string, string>>();

}
