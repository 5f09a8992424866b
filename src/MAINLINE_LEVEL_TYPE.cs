// "type" of a mainline level; 0 is a normal level.
public enum MAINLINE_LEVEL_TYPE
{
	Boss = 1,
	Treasure = 2,
}
