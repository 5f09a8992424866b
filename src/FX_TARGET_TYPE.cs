// Where a skill's fx plays ("target_type" of a skill fx entry).
public enum FX_TARGET_TYPE
{
	TARGET = 1,
	TARGET_POINT = 2,
	SELF = 3,
	AREA_FRONT = 4,
	AREA_CENTER = 5,
	AREA_FAR = 6,
	AREA_SELECTED_POINT = 7,
}

// Bone an fx attaches to.
public enum ATTACH_POINT
{
}
