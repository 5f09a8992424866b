// Guide states under the names the UI uses; the guide itself is GuideManager.
public static class XGuideMgr
{
	public static class STATE
	{
		// A guide is running and not finished yet.
		public const GuideManager.STATE NOT_FINISHED = GuideManager.STATE.IN_GUIDE;
	}
}
