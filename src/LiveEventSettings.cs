/*
 * JSON root holding the list of live event settings.
 */
using System.Collections.Generic;

[System.Serializable]
public class LiveEventsSettings
{
    public List<LiveEventSetting> events;
}
