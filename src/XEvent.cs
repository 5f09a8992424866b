// An event as EventController hands it to listeners: its name, who sent it, and its parameters.
public class XEvent
{
	public static readonly XEvent Empty = new XEvent(string.Empty, string.Empty, JsonTree.Empty);

	public XEvent(string name, string sender, JsonTree ps)
	{
		this.name = name;
		this.sender = sender;
		this.ps = ps;
	}

	// args are key/value pairs for ps, e.g. Create("on_hit", "userdata", u, "target", go).
	public static XEvent Create(string name, params object[] args)
	{
		return new XEvent(name, string.Empty, JsonTree.Create(args));
	}

	public string name { get; private set; }

	public string sender { get; private set; }

	public JsonTree ps { get; private set; }
}
