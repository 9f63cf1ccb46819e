// Stand-in for the GHome SDK's GHomeManager, which tells the game when a user id arrives after a login.
// There is no login here, so the callback is kept and never called.
using System;

public class GHomeManager
{
    private static readonly GHomeManager instance = new GHomeManager();

    public static GHomeManager Instance
    {
        get { return instance; }
    }

    public Action SetUseridCallback;
}
