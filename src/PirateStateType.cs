/// <summary>
/// Kind of pirate visit held in PirateState.Type: Init, None, Waiting or Active.
/// </summary>
public enum PirateStateType
{
    Init,
    None,
    Waiting,
    Active
}
