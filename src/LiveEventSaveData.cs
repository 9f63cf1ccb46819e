/*
 * Serializable progress flags for one live event, plus a list of string key-value pairs. SetValue
 * replaces any entry with the same id, GetValue looks one up, and ToString prints the flags
 * followed by each pair.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class LiveEventSaveData
{
    public bool IsTeased = false;
    public bool IsShownOnTease = false;
    public bool IsStarted = false;
    public bool IsShownOnStarted = false;
    public bool IsActive = false;
    public bool IsCompleted = false;
    public bool IsEnded = false;

    /// <summary>
    /// Created lazily by both accessors, so it can be null after deserialization until first used.
    /// </summary>
    public List<LiveEventCustomData> CustomValues;

    public void SetValue(string id, string value)
    {
        if (CustomValues == null)
        {
            CustomValues = new List<LiveEventCustomData>();
        }

        // Removing every entry with this id before adding keeps ids unique, so GetValue finds the
        // latest value.
        if (!string.IsNullOrEmpty(CustomValues.Find(x => x.Id == id).Id))
        {
            CustomValues.RemoveAll(x => id == x.Id);
        }

        CustomValues.Add(new LiveEventCustomData()
        {
            Id = id,
            Value = value
        });
    }

    public string GetValue(string id)
    {
        if (CustomValues == null)
        {
            CustomValues = new List<LiveEventCustomData>();
        }

        return CustomValues.Find(x => x.Id == id).Value;
    }

    public override string ToString()
    {
        string ret = string.Format(
            "Teased: {0}\nShown on Tease: {1}\nStarted: {2}\nShown on Started: {3}\nActive: {4}\nCompleted: {5}\nEnded: {6}\n",
            IsTeased,
            IsShownOnTease,
            IsStarted,
            IsShownOnStarted,
            IsActive,
            IsCompleted,
            IsEnded
        );

        // With no custom list, only the flags are printed.
        if (CustomValues == null)
        {
            return ret;
        }

        foreach (LiveEventCustomData data in CustomValues)
        {
            ret += data.Id + " : " + data.Value + "\n";
        }

        return ret;
    }
}
