// Stand-in for Google Play billing behind pay_platform "google-play-talvavel" (kept in src because it
// implements the game's IPayAdapter): a purchase answers unpaid.
using System.Collections;

public class GooglePayPrimeAdapter : IPayAdapter
{
    private static GooglePayPrimeAdapter s_instance = new GooglePayPrimeAdapter();
    public static GooglePayPrimeAdapter instance
    {
        get { return s_instance; }
    }

    public IEnumerator StartPay(JsonTree req)
    {
        yield return null;
        yield return JsonTree.Create("error", "purchase_unpaid");
    }
}
