// Kinds and lifetimes of actor objects built by ObjectBuilder.

// Monster kind from the object config; 0 (unset) is a plain monster.
public enum ACTOR_TYPE
{
	NPC = 1,
	NEWBIE_MONSTER = 2,
	PASS_MONSTER = 3,
	CHAMPION = 4,
	BOSS = 5,
	KING = 6,
	BOSSHUO = 7,
}

// Where an actor lives: SCENE under the scene root, the others under the global root;
// DELETE_ON_LOAD_SCENE ones are dropped when a level loads.
public enum ACTOR_LIFE
{
	SCENE,
	DELETE_ON_LOAD_SCENE,
	DONT_DELETE,
}

public enum ObjectType
{
	None,
}
