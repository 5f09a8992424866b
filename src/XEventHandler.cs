// Callback taking the event that ended something, e.g. the "on_over" callback of a battle.
public delegate void XEventHandler(XEvent e);

public static class XEventHandlerEx
{
	// Calls the handler if there is one.
	public static void OnCall(this XEventHandler handler, XEvent e)
	{
		if (handler != null)
		{
			handler(e);
		}
	}
}
