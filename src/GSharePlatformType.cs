/// <summary>
/// The platform a share button shares to.
/// </summary>
public enum GSharePlatformType
{
}
