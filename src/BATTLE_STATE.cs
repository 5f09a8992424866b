// Phase of a battle (BattleState.battleState).
public enum BATTLE_STATE
{
	IDLE,
	START,
	END,
}
