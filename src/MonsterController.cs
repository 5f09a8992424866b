/// <summary>
/// Behaviour controller of a monster (newbie monsters use the plain BehaviorController).
/// </summary>
public class MonsterController : BehaviorController
{
}
