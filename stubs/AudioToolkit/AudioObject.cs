// Stands in for the Audio Toolkit plug-in's AudioObject: one playing sound, counting down the time
// until its clip ends (on real time, as sound is not slowed by the time scale).
using UnityEngine;

public class AudioObject
{
    internal readonly string audioID;
    private readonly float length;
    private readonly bool loop;
    private readonly float startTime;
    private bool stopped;

    internal AudioObject(string audioID, float length, bool loop)
    {
        this.audioID = audioID;
        this.length = length;
        this.loop = loop;
        startTime = Time.unscaledTime;
    }

    /// <summary>Seconds left until the sound ends (0 once it has ended or was stopped).</summary>
    public float timeUntilEnd
    {
        get
        {
            if (stopped || loop)
            {
                return stopped ? 0f : float.PositiveInfinity;
            }
            return Mathf.Max(0f, length - (Time.unscaledTime - startTime));
        }
    }

    internal bool IsPlaying
    {
        get { return !stopped && (loop || timeUntilEnd > 0f); }
    }

    internal void Stop()
    {
        stopped = true;
    }
}
