/// <summary>
/// The damsel event as DamselManager calculates it from its data and settings.
/// </summary>
public struct DamselState
{
    public DamselStateType Type;
    public DamselData Data;
    public DamselSettings Settings;
    public DamselCommonSettings Common;
}
