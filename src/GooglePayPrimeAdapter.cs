// Stand-in for Google Play billing behind pay_platform "google-play-talvavel" (kept in src because it
// implements the game's IPayAdapter): a purchase answers unpaid unless a test sets paid.
using System.Collections;

public class GooglePayPrimeAdapter : IPayAdapter
{
    private static GooglePayPrimeAdapter s_instance = new GooglePayPrimeAdapter();
    public static GooglePayPrimeAdapter instance
    {
        get { return s_instance; }
    }

    // Only a test sets this; then a purchase completes and the order is polled.
    public static bool paid = false;

    public IEnumerator StartPay(JsonTree req)
    {
        yield return null;
        yield return JsonTree.Create("error", paid ? "ok" : "purchase_unpaid");
    }
}
