/*
 * Expands into the effects listed under attach_effect_id. Start does nothing. The first Update
 * adds each listed effect to the master, using this effect's captured attacker data and skill
 * config, and then stops itself. The returned UIDs are not kept, so the added effects run on their
 * own.
 */
using UnityEngine;
using System.Collections.Generic;

/// [COMPOSITE_EFFECT]
///@file  CompositeEffect.cs
///@brief  CompositeEffect
///

public class CompositeEffect : XObjectEffect
{
    /// <summary>
    /// 这是一个用于初始化的effect。
    /// 首先即将自己删除
    /// 然后再Add几个子effect
    /// </summary>
    /// <param name="prop"></param>
    public CompositeEffect(JsonTree prop)
        : base(prop)
    { }

    public override bool Start()
    {
        return true;
    }

	public override void Update ()
	{
		base.Update();
 		//遍历 attach_effect_id 
        List<string> efic_id = m_prop.GetStringList("attach_effect_id");
        foreach (string id in efic_id)
        {
            string uid = EffectBuilder.AddXObjectEffect(m_attacker, m_master, id, m_skillProp, m_camp,m_attackerID,m_attackerUID,m_attackerNakedNcp,m_attackerEcp,m_attackerEcpPercent,m_attackerLevel, true);
        }

		//结束自己，并且删除了，自己，防止后面行为
        Stop();//会加入list中由控制器负责stop.但是删除之后在下一帧还会有更新，造成出错
	}

}
