// Receives the answers of SYLoginMgr (the game's own account service).
public interface ISyPlatformListener
{
    void OnLoginReturn(string error, string userID, string token);
    void OnPayReturn(string userID, string error);
}
