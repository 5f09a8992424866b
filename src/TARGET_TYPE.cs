// How skills choose their targets (skill config numbers; 0 is unset).

// "target_type" of a skill.
public enum TARGET_TYPE
{
	RANGE_BASE_ON_TARGET = 1,
	RANGE_BASE_ON_MYSELF = 2,
	MYSELF = 3,
	MY_TREAM = 4,
	ALL_ENEMY = 5,
	RANDOM_SPOT_AROUND_MYSELF = 6,
	RANGE_SPOTS = 7,
}

// Which camp a search looks at; unset means enemies.
public enum TARGET_CAMP
{
	ENEMY = 0,
	MY_TREAM = 1,
	ENEMY_AND_SELF_TREAM = 2,
	CORPSE = 3,
}

// Which of the found objects are kept first; unset means random.
public enum TARGET_FILTER_TYPE
{
	RANDOM = 0,
	CLOSET = 1,
	FARTHEST = 2,
	MAX_HP = 3,
	MIN_HP = 4,
	MAX_MAX_HP = 5,
	MIN_MAX_HP = 6,
	MAX_ATTACK = 7,
	MAX_HP_PERCENT = 8,
	MIN_HP_PERCENT = 9,
	MAX_PHYSICAL_DEFENSE = 10,
	MIN_PHYSICAL_DEFENSE = 11,
	MAX_MAGICAL_DEFENSE = 12,
	MIN_MAGICAL_DEFENSE = 13,
	TREAM_ATTACKER_DIR_MAX_Z = 14,
}

// Which spot of the area a RANGE_SPOTS skill uses ("spot_filter_type").
public enum SPOT_FILTER_TYPE
{
	FRONT = 1,
	CENTER = 2,
	BACK = 3,
	RANDOM = 4,
}

// Where a skill teleports its caster ("teleport_target_type").
public enum TELEPORT_TARGET_PORT
{
	FRONT_SPOT = 1,
	CENTER_SPOT = 2,
	FAR_SPOT = 3,
	HERO_FRONT = 4,
	HERO_BACK = 5,
}
