using System;

/// <summary>
/// One custom value saved with a live event (LiveEventSaveData.CustomValues).
/// </summary>
[Serializable]
public struct LiveEventCustomData
{
    public string Id;
    public string Value;
}
