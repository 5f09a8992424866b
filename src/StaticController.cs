/// <summary>
/// Marks whether a unit is static (prop "is_static"): a static monster gets no HUD.
/// </summary>
public class StaticController : XObjectBehaviour
{
	public bool isStatic
	{
		get
		{
			PropController prop = GetComponent<PropController>();
			return prop != null && prop.GetBool("is_static");
		}
	}
}
