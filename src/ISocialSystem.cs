using System.Collections;

// A social system (share/invite): UserPlatformMgr picks one by serverConfig.social_system.provider.
public interface ISocialSystem
{
    IEnumerator StartInitSocial(JsonTree ps);
    IEnumerator Share(JsonTree info);
    IEnumerator Invite();
    bool IsSupportShare();
    bool IsSupportInvite();
}
