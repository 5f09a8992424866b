// Ids unique on this client: a random prefix chosen at start, then a counter ("k3f9a2_17").
public static class LocalUIDGenerator
{
	static readonly string s_prefix = System.Guid.NewGuid().ToString("N").Substring(0, 6);
	static int s_next = 0;

	public static string NextUID()
	{
		return s_prefix + "_" + (++s_next);
	}
}
