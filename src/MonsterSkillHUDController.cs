/// <summary>
/// HUD of an elite or boss monster (champion, boss, king).
/// </summary>
public class MonsterSkillHUDController : MonsterHUDController
{
}
