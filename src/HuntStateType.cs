/// <summary>
/// Which of four states a hunt is in: None, Waiting, Active or Over.
/// </summary>
public enum HuntStateType
{
    None,
    Waiting,
    Active,
    Over
}
