// Stand-in for the Android runtime permission plug-in (Permissions). This platform has no runtime
// permissions: every permission is held from the start, so a check answers "granted" and asking does nothing.
public static class Permissions
{
    public static void CheckPermission(string permission, PermissionAskListener listener)
    {
        if (listener != null && listener.OnGranted != null)
        {
            listener.OnGranted();
        }
    }

    public static void AskForPermission(string permission)
    {
    }
}
