/// <summary>
/// Place of a unit on the battle grid (heroes and monsters).
/// </summary>
public class GridController : XObjectBehaviour
{
}
