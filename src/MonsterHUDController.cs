/// <summary>
/// HUD of a monster; elite and newbie monster HUDs derive from it.
/// </summary>
public class MonsterHUDController : XUIBehaviour
{
}
