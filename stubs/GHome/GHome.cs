// Stand-in for the GHome sign-in and cloud-save SDK (static class GHome). There is no account service here:
// the player is never logged in, so nothing is uploaded or downloaded and no report is sent.
using System;

public static class GHome
{
    public static void Logout(Action<string> callback)
    {
        if (callback != null)
        {
            callback("{\"code\":-1,\"message\":\"not logged in\"}");
        }
    }

    public static void DownloadSavedata(string localPath)
    {
    }

    public static void UploadSavedata(string localPath)
    {
    }

    public static void ReportDataLevelUp()
    {
    }
}
