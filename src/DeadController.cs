/// <summary>
/// Death handling of a unit (heroes and monsters).
/// </summary>
public class DeadController : XObjectBehaviour
{
}
