/*
 * Holds one live event's schedule as serialized strings and turns them into UTC dates and an enum
 * state on demand. Each getter re-parses its source string on every read and overwrites the
 * matching cached field.
 */
using System;
using UnityEngine;
using DriftwoodIsland;
using DriftwoodIsland.Data;

[Serializable]
public class LiveEventSetting {
    public const string timeFormat = "dd/MM/yyyy HH:mm:ss";

    public string start;
    public string end;
    public string name;
    public string state;

    public string durationTease;
    public string durationEvent;

	public bool manualDisable;
	public bool manualEnable;

    public string teaseLocationId;
    public string unlockLocationId;

    public LiveEventSetting() {}

    DateTime startDate;
    DateTime teaseDate;
    DateTime endDate;

    public DateTime StartDate {
        get {
            // Parses start in timeFormat as UTC and converts the result to a UTC-kind value; a
            // parse failure does not throw.
            DateTime.TryParseExact(start, timeFormat, null, System.Globalization.DateTimeStyles.AssumeUniversal, out startDate);
            startDate = startDate.ToUniversalTime();
            return startDate;
        }
    }

    public DateTime EndDate {
        get {
            DateTime.TryParseExact(end, timeFormat, null, System.Globalization.DateTimeStyles.AssumeUniversal, out endDate);
            endDate = endDate.ToUniversalTime();
            return endDate;
        }
    }

    public DateTime TeaseDate {
        get {
            double durationTeaseDecimal;
            Double.TryParse(durationTease, out durationTeaseDecimal);

            // The tease begins durationTease seconds before StartDate; e.g. 86400 puts it one day
            // earlier, and an unparsable duration reads as 0.
            TimeSpan span = TimeSpan.FromSeconds(durationTeaseDecimal);
            teaseDate = StartDate - span;
            return teaseDate;
        }
    }

    public DateTime EndDateNew {
        get {
            double durationEventDecimal;
            Double.TryParse(durationEvent, out durationEventDecimal);

            // Adds durationEvent seconds to the startDate field, which only the StartDate getter
            // fills, so StartDate must be read first; the result also overwrites the endDate
            // field.
            TimeSpan span = TimeSpan.FromSeconds(durationEventDecimal);
            endDate = startDate + span;
            return endDate;
        }
    }

    public LiveEventState State {
        get {
            // Case-insensitive enum parse of state: empty gives the enum's zero value, and an
            // unknown name throws.
            LiveEventState state_ = 0;
            if (!string.IsNullOrEmpty(state)) {
                state_ = (LiveEventState) Enum.Parse(typeof(LiveEventState), state, true);
            }
            return state_;
        }
    }
}
