// Kind of a skill ("skill_type"); 0 is a skill that was not configured.
public enum SKILL_TYPE
{
	GENERAL_SKILL = 1,
	ACTIVE_SKILL = 2,
	AUTO_SKILL = 3,
	STATE_SKILL = 4,
}

// Whether a skill is physical or magical ("skill_attr"; same numbers as DAMAGE_TYPE).
public enum SKILL_ATTRIBUTE
{
	PHYSICAL = 1,
	MAGICAL = 2,
}

// State of a skill object: ready, or cooling down.
public enum SKILL_STATE
{
	IDLE,
	CD,
}
