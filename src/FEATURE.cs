// Feature names for FeatureController.IsFeatureOpen.
public static class FEATURE
{
	public const string TWM = "twm";
}
