/*
 * Serializable temple progress record; currentStage starts at -1, and ToString summarizes the
 * stage and both flags.
 */
using System;

[Serializable]
public class TempleData
{
    public int currentStage = -1;

    public int productionsUnlocked;
    public int timeStamp;
    public bool isInitialized;
    public bool isCompleted;

    public override string ToString()
    {
        return String.Format("Stage: {0}, initiated: {1}, completed: {2}", currentStage, isInitialized, isCompleted);
    }

}
