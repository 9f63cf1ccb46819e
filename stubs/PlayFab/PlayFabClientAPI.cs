// Stand-in for the PlayFab SDK's PlayFabClientAPI. There is no connection to the PlayFab service here,
// so every call answers at once through its error callback, as the SDK does when the service can't be reached.
using System;
using PlayFab.ClientModels;

namespace PlayFab
{
    public static class PlayFabClientAPI
    {
        /// <summary>
        /// The SDK throws here when no title ID is set; this stub checks nothing and never reads
        /// the request.
        /// </summary>
        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Fail("/Client/LoginWithCustomID", errorCallback);
        }

        /// <summary>
        /// The SDK throws when no player is logged in; here the callback gets the error either way.
        /// </summary>
        public static void UnlinkCustomID(UnlinkCustomIDRequest request, Action<UnlinkCustomIDResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Fail("/Client/UnlinkCustomID", errorCallback);
        }

        public static void GetUserInventory(GetUserInventoryRequest request, Action<GetUserInventoryResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Fail("/Client/GetUserInventory", errorCallback);
        }

        public static void GetCatalogItems(GetCatalogItemsRequest request, Action<GetCatalogItemsResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Fail("/Client/GetCatalogItems", errorCallback);
        }

        public static void ConsumeItem(ConsumeItemRequest request, Action<ConsumeItemResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Fail("/Client/ConsumeItem", errorCallback);
        }

        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Fail("/Client/GetUserData", errorCallback);
        }

        public static void GetTime(GetTimeRequest request, Action<GetTimeResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Fail("/Client/GetTime", errorCallback);
        }

        private static void Fail(string endpoint, Action<PlayFabError> errorCallback)
        {
            if (errorCallback != null)
            {
                errorCallback(new PlayFabError
                {
                    ApiEndpoint = endpoint,
                    ErrorMessage = "Cannot reach the PlayFab service: no network connection"
                });
            }
        }
    }
}
