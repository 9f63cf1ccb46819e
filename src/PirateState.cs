/// <summary>
/// The pirates' visit as PirateManager calculates it from its data and settings.
/// </summary>
public struct PirateState
{
    /// <summary>
    /// Init is the first member, so a default-constructed state starts out with Type Init.
    /// </summary>
    public PirateStateType Type;
    public PirateData Data;
    public PirateSettings Settings;
}
