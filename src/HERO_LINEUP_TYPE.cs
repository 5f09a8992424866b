// Line of a hero in the formation (from its formation row).
public enum HERO_LINEUP_TYPE
{
	FRONT,
	MIDDLE,
	BACK,
}

// Hero quality as the hero data numbers it ("quality").
public enum HERO_QUALITY
{
}
