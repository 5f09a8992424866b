/*
 * Base for all skills. The constructor finds the caster's controllers through the combat
 * controller's game object and fetches the skill prop. It adds empty "e_cp" and "e_cp_p" subtrees
 * to the prop, then starts one effect per "skill_effect_id" entry. Those effects are kept in
 * m_effects under a local UID, so RemoveEffect can stop them. When the prop is missing, the
 * constructor returns early, leaving skillProp null and no effects started. Start, End, Update and
 * IsCanUse are defaults for subclasses: no-ops, or true.
 */
using System.Collections.Generic;
using UnityEngine;

public class SkillObject : XPauseable
{
    public JsonTree skillProp { get; private set; }

    /// <summary>
    /// Maps a local UID to an effect started by AddEffect.
    /// </summary>
    protected System.Collections.Generic.Dictionary<string, XEffect> m_effects;

    protected CombatController m_combatCtrl;
	protected PropController m_propCtrl;
	protected BehaviorController m_behaviorCtrl;
	protected EventController m_eventCtrl;
    protected ActiveSkillController m_activeSkillCtrl;
    protected AvatarController m_avatarCtrl;

	protected string m_skillID{get;set;}
	protected GameObject gameObject{get;set;}

	public SkillObject(CombatController ctrl, string skillID)
	{
        m_effects = new Dictionary<string, XEffect>();

		m_skillID = skillID;
		m_combatCtrl = ctrl;
		gameObject = ctrl.gameObject;

		m_propCtrl = gameObject.GetPropController();
		m_behaviorCtrl = gameObject.GetBehaviorController();
        m_activeSkillCtrl = gameObject.GetActiveSkillController();
        m_eventCtrl = gameObject.GetEventController();
        m_avatarCtrl = gameObject.GetAvatarController();

		JsonTree prop = m_combatCtrl.GetSkillProp(skillID);
		if(prop == null)
		{
			Debug.LogError("fail to find skill prop " + skillID);
			return;
		}

		skillProp = prop;

		//N menber properties
		JsonTree ecp = new JsonTree();
		JsonTree ecp_percent = new JsonTree();
        // Empty "e_cp" and "e_cp_p" subtrees are set on the prop returned by GetSkillProp.
        skillProp.SetSubJsonTree("e_cp", ecp);
        skillProp.SetSubJsonTree("e_cp_p", ecp_percent);
		

		//Skill effect list
		List<string> effect_list = skillProp.GetStringList("skill_effect_id");
		if(effect_list != null)
		{
			foreach(string effect_id in effect_list)
			{
				AddEffect(gameObject, m_skillID, skillProp.GetInt("level", 1), effect_id);
			}
		}
	}

    public string AddEffect(GameObject sender, string belongSkillID, int skillLevel, string effectID)
    {
        JsonTree sender_ps = JsonTree.Create();
        sender_ps.SetObject("sender", sender);
        sender_ps.SetString("belong_skill_id", belongSkillID);
        sender_ps.SetObject("prop", skillProp);
        sender_ps.SetInt("level", skillLevel);
        sender_ps.SetString("effect_id", effectID);
        XEffect effect = EffectBuilder.CreateSkillEffect(sender_ps);
        // The UID comes from LocalUIDGenerator. The effect is started directly and not added to
        // any EffectController here.
        string uid = LocalUIDGenerator.NextUID();
        m_effects[uid] = effect;
        effect.Start();
        return uid;
    }

    public void RemoveEffect(string effect_uid)
    {
        XEffect effect;
        // An unknown UID is ignored.
        if (m_effects.TryGetValue(effect_uid, out effect))
        {
            effect.Stop();
            m_effects.Remove(effect_uid);
        }
    }

	public virtual bool Start (Vector3 refPos)
	{
		return true;
	}

    protected virtual void End()
    {
    }

	public virtual void Update ()
	{}

	public virtual bool IsCanUse()
	{
		return true;
	}

    public bool IsShouldBeFreeze()
    {
        return CombatFreezeController.IsShouldBeFreeze(gameObject, m_skillID);
    }
}
