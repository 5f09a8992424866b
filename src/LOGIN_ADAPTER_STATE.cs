/// <summary>
/// State of a login adapter; StartLogin answers state_error while NOT_INITED.
/// </summary>
public enum LOGIN_ADAPTER_STATE
{
    NOT_INITED,
    READY,
}
