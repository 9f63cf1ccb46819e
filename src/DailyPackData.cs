using System;

/// <summary>
/// The daily value pack generated for the current day (ValuePackDailyData), saved as JSON.
/// </summary>
[Serializable]
public class DailyPackData
{
    public int seed;
    public int packType;

    public int gemAmount;

    public string resourceOneId;
    public int resourceOneAmount;
    public string resourceTwoId;
    public int resourceTwoAmount;

    public int itemType;
    public int itemAmount;
}
