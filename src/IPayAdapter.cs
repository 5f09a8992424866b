using System.Collections;

// A pay platform: UserPlatformMgr picks one by serverConfig.pay_platform after login.
// StartPay yields a JsonTree {error}: "ok" starts polling the order, "purchase_cancelled" ends quietly,
// "event_mode" means the result comes later by the "pay_on_success" event.
public interface IPayAdapter
{
    IEnumerator StartPay(JsonTree req);
}
