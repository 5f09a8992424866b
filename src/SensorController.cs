/// <summary>
/// Senses of a unit (heroes and monsters).
/// </summary>
public class SensorController : XObjectBehaviour
{
}
