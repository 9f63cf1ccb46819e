// Stand-in for the PlayFab SDK's PlayFabError: what an API call hands to its error callback.
namespace PlayFab
{
    public class PlayFabError
    {
        public string ApiEndpoint;
        public string ErrorMessage;

        public override string ToString()
        {
            return string.Format("PlayFab error on {0}: {1}", ApiEndpoint, ErrorMessage);
        }
    }
}
