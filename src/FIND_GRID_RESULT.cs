// Outcome of a grid search (FindGridResult.result).
public enum FIND_GRID_RESULT
{
	FOUND,
	REACH,
	ALREADY,
	NO_SPACE,
}
