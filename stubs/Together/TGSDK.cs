// Stand-in for the Yomob ad SDK (namespace Together, class TGSDK). There is no ad network here: preloading
// fails, no ad is ever ready, and an ad asked for anyway fails to show.
using System;

namespace Together
{
    public static class TGSDK
    {
        public static Action<string> PreloadAdSuccessCallback;
        public static Action<string> PreloadAdFailedCallback;
        public static Action<string> AwardVideoLoadedCallback;
        public static Action<string> InterstitialVideoLoadedCallback;
        public static Action<string> InterstitialLoadedCallback;
        public static Action<string, string> AdShowSuccessCallback;
        public static Action<string, string, string> AdShowFailedCallback;
        public static Action<string, string, bool> AdCloseCallback;
        public static Action<string, string> AdClickCallback;

        private const string NoNetwork = "no ad network connection";

        private static string appId;

        public static void Initialize(string appId)
        {
            TGSDK.appId = appId;
        }

        public static void PreloadAd()
        {
            if (PreloadAdFailedCallback != null)
            {
                PreloadAdFailedCallback(NoNetwork);
            }
        }

        public static bool CouldShowAd(string sceneId)
        {
            return false;
        }

        public static void ShowAd(string sceneId)
        {
            if (AdShowFailedCallback != null)
            {
                AdShowFailedCallback(sceneId, string.Empty, appId == null ? "SDK not initialized" : NoNetwork);
            }
        }
    }
}
