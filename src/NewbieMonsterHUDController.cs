/// <summary>
/// HUD of a monster of the newbie guide battle.
/// </summary>
public class NewbieMonsterHUDController : MonsterHUDController
{
}
