/*
 * Summoned totem that casts its own skills. "summon_skills" maps a summoner skill ID to a totem
 * skill entry. Entries with is_auto_use false are force-cast when the summoner fires "use_skill"
 * with that ID. Entries with is_auto_use true are tried on every update once out of cooldown. Init
 * registers the summoner listener and then hands over to the base Init. A null or dead summoner
 * ends the totem at once.
 */
using UnityEngine;

public class TotemController : SummonMonsterController 
{
	//cache
	JsonTree m_monsterSkills;

	public TotemController() : base()
	{

	}

	//overrite
	public override void Init(GameObject summoner, JsonTree skillProp)
	{
        if (summoner == null || GameObjectEx.IsDead(summoner))
		{
			OnDeath();
			return;
		}

		m_monsterSkills = skillProp.GetSubJsonTree("summon_skills");

		summoner.GetEventController().SetEventListener("use_skill", this, (e)=>{
			//check state
			if(m_state == STATE.DEATH)	return;
			string skill = e.ps.GetString("skill_id");
			JsonTree monster_skill = m_monsterSkills.GetSubJsonTree(skill);
			// Summoner skills with no matching entry are ignored.
			if(monster_skill != null)
			{
				if(monster_skill.GetBool("is_auto_use") == false)
				{
					this.gameObject.GetCombatController().ForceUseSkill(monster_skill.GetString("skill_id"));
				}
			}
		});

		base.Init(summoner, skillProp);
	}

	protected override void SmartUpdate ()
	{
		// Checked before base.SmartUpdate, so a dead totem skips both the expiry check and skill
		// selection.
		if(m_state == STATE.DEATH)
			return;

		base.SmartUpdate();
		SelectSkill();
	}

	private void SelectSkill()
	{
		foreach(var kv in m_monsterSkills)
		{
			JsonTree skillData = kv.Value as JsonTree;
			if(skillData.GetBool("is_auto_use") == false)
				continue;

			string skillID = skillData.GetString("skill_id");
			// Each auto skill must be an ActionSkillObject for its cooldown to be checked.
			ActionSkillObject skillObj = gameObject.GetCombatController().GetSkillObject(skillID) as ActionSkillObject;
            if (skillObj.IsInCD())
				continue;

			// Every auto skill that is out of cooldown is used on each update.
			gameObject.GetCombatController().UseSkill(skillID);
		}
	}
}
