#pragma warning disable 0649 // always null warning, as we are now saving with protobuf.

using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class LocalizationDataOld : ScriptableObject
{
    public int revision; // 1.01
    public string version_data = string.Empty;
    public string languageCode; // new, to distinguish major vs quest languages, which is currently mixed

    /// <summary>
    /// Not saved with the asset and has no initializer, so it is null after loading until assigned.
    /// </summary>
    [System.NonSerialized]
    public Dictionary<int, string> texts; // for fast lookup, but save size quotes.

    public List<int> keys = new List<int>();
    public List<string> values = new List<string>();

}
