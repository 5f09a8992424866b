// Values of the server protocol.
public static class Protocol
{
	public const string COMBAT_RESULT_SUCCESS = "success";
	public const string COMBAT_RESULT_FAIL = "fail";
}
