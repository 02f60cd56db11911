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
