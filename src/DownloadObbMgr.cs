using System.Collections;

/// <summary>
/// Download of the Android expansion (.obb) file before the game loads. Only split Android store
/// builds have one; this build has none, so the check ends at once.
/// </summary>
public class DownloadObbMgr
{
	private static DownloadObbMgr s_instance = new DownloadObbMgr();

	public static DownloadObbMgr instance
	{
		get { return s_instance; }
	}

	public IEnumerator CheckDownloadObb()
	{
		yield break;
	}
}
