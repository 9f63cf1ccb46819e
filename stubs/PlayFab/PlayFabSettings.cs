// Stand-in for the PlayFab SDK's PlayFabSettings: the title settings the game sets before it signs in.
namespace PlayFab
{
    public static class PlayFabSettings
    {
        public static string TitleId;
    }
}
