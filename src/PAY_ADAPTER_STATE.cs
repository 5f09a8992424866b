/// <summary>
/// State of a pay adapter; StartPay answers state_error until StartInitLogin sets READY.
/// </summary>
public enum PAY_ADAPTER_STATE
{
    NOT_INITED,
    READY,
}
