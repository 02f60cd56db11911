using Sirenix.OdinInspector;
using System;
using System.IO;
using UnityEngine;
using Directory = System.IO.Directory;
#if UNITY_EDITOR
using UnityEditor;
#endif

[Serializable]
public class StringStringDictionary
{
    public string key, value;
}

[Serializable]
public class StringStringDictionaryArray
{
    public StringStringDictionary[] items;
}

/// <summary>
/// Small helpers shared by the scripts.
/// </summary>
public static class Get
{
    public static bool IsNotNullOrEmpty(string value)
    {
        return !string.IsNullOrEmpty(value);
    }

    /// <summary>
    /// Drops the entries that are null or destroyed.
    /// </summary>
    public static void RemoveNullEntries<T>(System.Collections.Generic.List<T> list) where T : UnityEngine.Object
    {
        list.RemoveAll(entry => entry == null);
    }

    /// <summary>
    /// RRGGBBAA, so the alpha is kept.
    /// </summary>
    public static string ColorToHex(Color color)
    {
        Color32 c = color;
        return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a);
    }

    /// <summary>
    /// Reads what ColorToHex writes; without the last two digits the alpha is FF.
    /// </summary>
    public static Color HexToColor(string hex)
    {
        if (hex.Length == 6)
            hex += "FF";
        Func<int, byte> channel = i => Convert.ToByte(hex.Substring(i * 2, 2), 16);
        return new Color32(channel(0), channel(1), channel(2), channel(3));
    }
}
