using System.Collections;

// A login platform: UserPlatformMgr picks one by serverConfig.login_platform.
// Each method runs as a coroutine; StartLogin yields a JsonTree {error, userID, token, ...},
// where error "event_mode" means the result comes later by the "third_party_login_on_success" event.
public interface ILoginAdapter
{
    IEnumerator StartInitLogin(JsonTree ps);
    IEnumerator StartLogin(JsonTree req);
    IEnumerator StartLogout();
    IEnumerator StartExitGame();
}
