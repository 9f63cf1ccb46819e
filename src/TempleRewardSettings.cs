using System;

/// <summary>
/// One coral reward of the temple isle: it fills at AmountPerSecond up to MaxAmount; id keys its last collection.
/// </summary>
[Serializable]
public struct TempleRewardSettings
{
    public string id;
    public float MaxAmount;
    public float AmountPerSecond;
}
