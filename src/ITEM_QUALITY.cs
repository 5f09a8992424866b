// Item qualities as the item config writes them ("quality").
public static class ITEM_QUALITY
{
	public const string PURPLE4 = "4";
	public const string ORANGE6 = "6";
	public const string RED8 = "8";
}
