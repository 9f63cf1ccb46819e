// Stand-in for the local notifications plug-in (static class Notifications). This platform has no
// notification service: Init finds none, so IsInited stays false, and there is nothing to schedule,
// cancel or clear.
public static class Notifications
{
    public static bool IsInited { get; private set; }

    public static void Init()
    {
        IsInited = false;
    }

    public static void RegisterNotifications()
    {
    }

    public static void CancelAllLocalNotifications()
    {
    }

    public static void ClearAllNotifications()
    {
    }
}
