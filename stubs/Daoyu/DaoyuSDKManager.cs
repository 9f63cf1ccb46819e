// Stand-in for the Daoyu SDK manager (user id, store prices of the value packs, community UI). No user is
// logged in and the store's prices never arrive: userid stays null, the price list stays empty.
using System.Collections.Generic;

public class DaoyuSDKManager
{
    private static readonly DaoyuSDKManager instance = new DaoyuSDKManager();

    public static DaoyuSDKManager Instance
    {
        get { return instance; }
    }

    public string userid;

    public bool productPriceInited;

    public Dictionary<string, int> m_ValuePackDic = new Dictionary<string, int>();

    public static void ShowDaoyuUI()
    {
    }
}
