using System;

/// <summary>
/// Saved progress of the damsel event (DamselManager).
/// </summary>
[Serializable]
public class DamselData
{
    public double startTime;
    public int currentStage;

    public bool isInitiated;
    public bool isTeased;
    public bool isStarted;
    public bool isCompleted;
    public bool isShownCastle;
    public bool isShownQuarries;
    public bool seenOutro;
}
