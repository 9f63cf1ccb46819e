// Stand-in for the Daldetia payment SDK manager, which hands out orders and awards that were paid but not yet
// delivered. Nothing is ever paid through this store, so there is never anything to deliver.
public class DaldetiaSDKManager
{
    private static readonly DaldetiaSDKManager instance = new DaldetiaSDKManager();

    public static DaldetiaSDKManager Instance
    {
        get { return instance; }
    }

    public void PayUndeliveredOrder(bool showResult)
    {
    }

    public void PayUndeliveredAward()
    {
    }
}
