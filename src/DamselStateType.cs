/// <summary>
/// The kind of state held in DamselState.Type, numbered 0 to 3.
/// </summary>
public enum DamselStateType
{
    None,
    Waiting,
    Active,
    Reset
}
