// Stand-in for the Android runtime permission plug-in's PermissionAskListener: the callbacks of a permission
// check (ask the player first, granted, denied, denied for good).
using System;

public class PermissionAskListener
{
    public readonly Action OnShouldAsk;
    public readonly Action OnGranted;
    public readonly Action OnDenied;
    public readonly Action OnDeniedForever;

    public PermissionAskListener(Action onShouldAsk, Action onGranted, Action onDenied, Action onDeniedForever)
    {
        OnShouldAsk = onShouldAsk;
        OnGranted = onGranted;
        OnDenied = onDenied;
        OnDeniedForever = onDeniedForever;
    }
}
