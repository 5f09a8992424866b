// Stand-in for the Facebook social service behind social_system.provider "quavenor" (kept in src
// because it implements the game's ISocialSystem): share and invite are not supported.
using System.Collections;

public class SocialFacebookQuavenor : ISocialSystem
{
    private static SocialFacebookQuavenor s_instance = new SocialFacebookQuavenor();
    public static SocialFacebookQuavenor instance
    {
        get { return s_instance; }
    }

    public IEnumerator StartInitSocial(JsonTree ps)
    {
        yield return null;
    }

    public IEnumerator Share(JsonTree info)
    {
        yield break;
    }

    public IEnumerator Invite()
    {
        yield break;
    }

    public bool IsSupportShare()
    {
        return false;
    }

    public bool IsSupportInvite()
    {
        return false;
    }
}
