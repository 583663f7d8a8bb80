using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Assets.Scripts.Utility;
using Newtonsoft.Json;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// Shared helpers: lenient number parsing, dates and Unix timestamps, JSON and query strings, and
/// the local cache files.
/// Cache names (SaveData, LoadData, DeleteData, FileExists, DirExists, DeleteFile, DeleteDirectory)
/// are relative to Application.persistentDataPath, with or without a leading '/': "/plans/7" and
/// "plans/7" are the same file. A name that already starts with persistentDataPath (as FullFileName
/// gives) is used as it is.
/// </summary>
public static class BaseUtils
{
    private static ExternalScripts.Logger log = ExternalScripts.LogContext.getLogger(typeof(BaseUtils));

    private const string DATE_FORMAT = "dd.MM.yyyy HH:mm";
    private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    // Day first, as the server and the cache files write dates.
    private static readonly string[] dateFormats = new string[] {
        "dd-MM-yyyy", "dd.MM.yyyy", "dd-MM-yyyy HH:mm", "dd.MM.yyyy HH:mm", "dd.MM.yyyy H:mm:ss",
        "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd HH:mm:ss"
    };
    // Base64 of the gzip header, the start of every text SaveData wrote zipped.
    private const string ZIP_MARK = "H4sI";

    #region strings and numbers

    public static bool isStringEmpty(string val)
    {
        return string.IsNullOrWhiteSpace(val);
    }

    /// <summary>
    /// Whole number from text, "12.7" giving 12; empty or unreadable text gives 0.
    /// </summary>
    public static int toInt(this string val)
    {
        int result;
        if (val != null && int.TryParse(val.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
            return result;
        double d = toDouble(val);
        return (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, Math.Truncate(d)));
    }

    /// <summary>
    /// Number from text with either '.' or ',' as the decimal mark; empty or unreadable text gives 0.
    /// </summary>
    public static float toFloat(this string val)
    {
        return (float)toDouble(val);
    }

    private static double toDouble(string val)
    {
        double result;
        if (val != null && double.TryParse(val.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            return result;
        return 0;
    }

    /// <summary>
    /// Cleans a typed mark: only digits and one decimal mark are kept (a lone "+" stays as it is).
    /// normalize turns ',' into '.'; final also finishes the number, so "05" gives "5", ",5" gives
    /// "0.5" and "4." gives "4".
    /// </summary>
    public static string checkBall(string val, bool normalize, bool final)
    {
        if (val == null)
            return "";
        val = val.Trim();
        if (val == Logic.AllTypes.BALL_PLUS)
            return val;

        StringBuilder sb = new StringBuilder();
        bool mark = false;
        foreach (char c in val)
        {
            if (char.IsDigit(c))
            {
                sb.Append(c);
            }
            else if ((c == '.' || c == ',') && !mark)
            {
                mark = true;
                sb.Append(normalize ? '.' : c);
            }
        }
        string result = sb.ToString();
        if (!final || result == "")
            return result;

        double d;
        if (!double.TryParse(result.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
            return "";
        return d.ToString("0.##", CultureInfo.InvariantCulture);
    }

    public static string GetMD5Hash(string input)
    {
        using (MD5 md5 = MD5.Create())
        {
            byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input ?? ""));
            StringBuilder sb = new StringBuilder();
            foreach (byte b in hash)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }

    #endregion

    #region dates

    /// <summary>
    /// Unix seconds to the local date and time.
    /// </summary>
    public static DateTime TimestampToDate(long timestamp)
    {
        return epoch.AddSeconds(timestamp).ToLocalTime();
    }

    /// <summary>
    /// Unix seconds of a date; a date that is not marked UTC is taken as local time.
    /// </summary>
    public static int DateToTimestamp(DateTime date)
    {
        if (date.Kind != DateTimeKind.Utc)
            date = date.ToUniversalTime();
        double seconds = Math.Floor((date - epoch).TotalSeconds);
        return (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, seconds));
    }

    /// <summary>
    /// An empty format gives "dd.MM.yyyy HH:mm".
    /// </summary>
    public static string DateTimeToString(DateTime date, string format)
    {
        if (isStringEmpty(format))
            format = DATE_FORMAT;
        return date.ToString(format);
    }

    public static string DateTimeToString(long timestamp, string format)
    {
        return DateTimeToString(TimestampToDate(timestamp), format);
    }

    public static string TimeToString(long timestamp, string format = DATE_FORMAT)
    {
        return DateTimeToString(TimestampToDate(timestamp), format);
    }

    /// <summary>
    /// A duration in seconds as "mm:ss", "HH:mm:ss" from an hour on, and "N д. HH:mm:ss" from a day
    /// on; a negative duration shows as "00:00".
    /// </summary>
    public static string DeltaTimeToString(long seconds)
    {
        if (seconds < 0)
            seconds = 0;
        long days = seconds / 86400;
        long hours = seconds % 86400 / 3600;
        string time = (seconds % 3600 / 60).ToString("00") + ":" + (seconds % 60).ToString("00");
        if (hours > 0 || days > 0)
            time = hours.ToString("00") + ":" + time;
        if (days > 0)
            time = days.ToString() + " д. " + time;
        return time;
    }

    /// <summary>
    /// Reads a date written day first ("dd-MM-yyyy", "dd.MM.yyyy") or as ISO 8601. time, when given,
    /// sets the time of day from its first "H:mm" or "H.mm", so "08:30-10:00" gives 8:30.
    /// Unreadable dates give default(DateTime).
    /// </summary>
    public static DateTime TimeFromString(string date, string time)
    {
        DateTime result;
        if (isStringEmpty(date))
            return default(DateTime);
        date = date.Trim();
        if (!DateTime.TryParseExact(date, dateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out result)
            && !DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out result)
            && !DateTime.TryParse(date, CultureInfo.CurrentCulture, DateTimeStyles.None, out result))
            return default(DateTime);

        if (!isStringEmpty(time))
        {
            Match m = Regex.Match(time, @"(\d{1,2})[:.](\d{2})");
            if (m.Success)
                result = result.Date.AddHours(int.Parse(m.Groups[1].Value)).AddMinutes(int.Parse(m.Groups[2].Value));
        }
        return result;
    }

    #endregion

    #region json and query strings

    /// <summary>
    /// A JSON object of string values, e.g. {"name":"Ann","mess":"hi"}.
    /// </summary>
    public static string DictionaryToJson(Dictionary<string, string> dict)
    {
        JSONObject result = new JSONObject();
        foreach (KeyValuePair<string, string> pair in dict)
            result[pair.Key] = pair.Value;
        return result.ToString();
    }

    /// <summary>
    /// A JSON array of string values; items that are JSON text themselves stay strings, to be
    /// parsed again after reading.
    /// </summary>
    public static string ArrayToJson(string[] items)
    {
        JSONArray result = new JSONArray();
        foreach (string item in items)
            result.Add(item);
        return result.ToString();
    }

    /// <summary>
    /// "key=value&amp;key2=value2" with escaped keys and values, after url and '?' when url is not
    /// empty.
    /// </summary>
    public static string GetQueryString(string url, Dictionary<string, string> pars)
    {
        List<string> parts = new List<string>();
        foreach (KeyValuePair<string, string> pair in pars)
            parts.Add(Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value ?? ""));
        string query = string.Join("&", parts);
        if (isStringEmpty(url))
            return query;
        return url + (url.Contains("?") ? "&" : "?") + query;
    }

    /// <summary>
    /// The reverse of GetQueryString; anything up to a '?' is skipped and a repeated key keeps its
    /// last value.
    /// </summary>
    public static Dictionary<string, string> ParseQueryString(string query)
    {
        Dictionary<string, string> result = new Dictionary<string, string>();
        if (isStringEmpty(query))
            return result;
        int q = query.IndexOf('?');
        if (q >= 0)
            query = query.Substring(q + 1);
        foreach (string part in query.Split('&'))
        {
            if (part == "")
                continue;
            int eq = part.IndexOf('=');
            string key = eq >= 0 ? part.Substring(0, eq) : part;
            string val = eq >= 0 ? part.Substring(eq + 1) : "";
            result[Uri.UnescapeDataString(key.Replace('+', ' '))] = Uri.UnescapeDataString(val.Replace('+', ' '));
        }
        return result;
    }

    #endregion

    #region local files

    private static string dataPath(string name)
    {
        string root = Application.persistentDataPath;
        if (name.StartsWith(root))
            return name;
        return root + "/" + name.TrimStart('/', '\\');
    }

    /// <summary>
    /// Writes text as it is. zip stores it gzip-packed (LoadData unpacks it); verbose logs the write.
    /// </summary>
    public static void SaveData(string data, string name, bool zip = false, bool verbose = false)
    {
        string path = dataPath(name);
        try
        {
            string dir = Path.GetDirectoryName(path);
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            File.WriteAllText(path, zip ? GZip.GZipCompressString(data) : (data ?? ""));
            if (verbose)
                log.info("saved " + path);
        }
        catch (Exception e)
        {
            log.error("SaveData " + path + ": " + e.Message);
        }
    }

    /// <summary>
    /// Writes the node's JSON text.
    /// </summary>
    public static void SaveData(JSONNode data, string name, bool zip = false, bool verbose = false)
    {
        SaveData(data == null ? "" : data.ToString(), name, zip, verbose);
    }

    /// <summary>
    /// Writes a value as JSON: a node as its JSON text, anything else serialized, so a string is
    /// written quoted and reads back as a JSON string node.
    /// </summary>
    public static void SaveData(object data, string name, bool zip = false, bool verbose = false)
    {
        JSONNode node = data as JSONNode;
        if (node != null)
            SaveData(node, name, zip, verbose);
        else
            SaveData(JsonConvert.SerializeObject(data), name, zip, verbose);
    }

    /// <summary>
    /// The text SaveData wrote, or "" when there is no such file.
    /// </summary>
    public static string LoadData(string name)
    {
        string path = dataPath(name);
        if (!File.Exists(path))
            return "";
        try
        {
            string data = File.ReadAllText(path);
            if (data.StartsWith(ZIP_MARK))
                data = GZip.GZipDecompressString(data);
            return data;
        }
        catch (Exception e)
        {
            log.error("LoadData " + path + ": " + e.Message);
            return "";
        }
    }

    /// <summary>
    /// Removes a saved file, or the whole folder when the name is a folder.
    /// </summary>
    public static void DeleteData(string name)
    {
        string path = dataPath(name);
        if (File.Exists(path))
            File.Delete(path);
        else if (Directory.Exists(path))
            Directory.Delete(path, true);
    }

    /// <summary>
    /// notEmpty also requires the file to hold something.
    /// </summary>
    public static bool FileExists(string name, bool notEmpty = false)
    {
        string path = dataPath(name);
        if (!File.Exists(path))
            return false;
        return !notEmpty || new FileInfo(path).Length > 0;
    }

    public static bool DirExists(string name)
    {
        return Directory.Exists(dataPath(name));
    }

    public static void DeleteFile(string name)
    {
        string path = dataPath(name);
        if (File.Exists(path))
            File.Delete(path);
    }

    public static void DeleteDirectory(string name)
    {
        string path = dataPath(name);
        if (Directory.Exists(path))
            Directory.Delete(path, true);
    }

    /// <summary>
    /// Size in bytes of a file anywhere on disk (the path is used as it is), 0 when missing.
    /// </summary>
    public static long FileSize(string path)
    {
        if (!File.Exists(path))
            return 0;
        return new FileInfo(path).Length;
    }

    /// <summary>
    /// The full path of a cache name, e.g. ("media/news_5", ".png") gives
    /// persistentDataPath + "/media/news_5.png".
    /// </summary>
    public static string FullFileName(string name, string ext)
    {
        return dataPath(name + ext);
    }

    #endregion

    #region engine objects

    /// <summary>
    /// Destroys every child; as with any Destroy they go at the end of the frame.
    /// </summary>
    public static void RemoveAllChildren(this Transform parent)
    {
        if (parent == null)
            return;
        for (int i = parent.childCount - 1; i >= 0; i--)
            UnityEngine.Object.Destroy(parent.GetChild(i).gameObject);
    }

    /// <summary>
    /// True for null and for an engine object that has been destroyed.
    /// </summary>
    public static bool IsNullOrDestroyed(object obj)
    {
        if (obj == null)
            return true;
        UnityEngine.Object uobj = obj as UnityEngine.Object;
        return !ReferenceEquals(uobj, null) && uobj == null;
    }

    /// <summary>
    /// Windows 7 or 8 (NT 6.x).
    /// </summary>
    public static bool isOldWindows()
    {
        string os = SystemInfo.operatingSystem;
        if (os == null || os.IndexOf("Windows") < 0)
            return false;
        return os.Contains("Windows 7") || os.Contains("Windows 8") || os.Contains("NT 6.");
    }

    #endregion
}
