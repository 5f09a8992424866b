// Outcome of a grid search (FindGridResult.result).
public enum FIND_GRID_RESULT
{
	FOUND,
	REACH,
	ALREADY = REACH,	// a mover already on its cell: GridManager answers REACH, MoveController reads ALREADY
	NO_SPACE,
}
