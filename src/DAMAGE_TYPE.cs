// Damage type of a skill or effect ("damage_type"; also read from "skill_attr", so PHYSICAL_ATTACK
// and MAGICAL_ATTACK share their numbers with SKILL_ATTRIBUTE). Stored as its number in the
// combat record sent to the server.
public enum DAMAGE_TYPE
{
	NONE = 0,
	PHYSICAL_ATTACK = 1,
	MAGICAL_ATTACK = 2,
	HEAL = 3,
	PHYSICAL_AND_HEAL = 4,
	MAGICAL_AND_HEAL = 5,
}

// How a hit landed.
public enum DMG_RESULT
{
	NORMAL,
	CRITICAL,
	MISS,
}

// Unit of a numeric effect value ("unit"); unset is an absolute value.
public enum UNIT
{
	PERCENT = 1,
}
