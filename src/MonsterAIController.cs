/// <summary>
/// AI of a monster.
/// </summary>
public class MonsterAIController : XObjectBehaviour
{
}
