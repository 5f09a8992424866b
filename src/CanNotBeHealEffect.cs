/*
 * Sets the master's can_not_be_heal property flag while the effect runs and clears it on stop,
 * after the base stop has run.
 */
using UnityEngine;

/// [CANT_BE_HEAL_EFFECT]
/// 标记NPC不能被治疗
///@file  CanNotBeHealEffect.cs
///@brief  标记NPC不能被治疗
///
public class CanNotBeHealEffect : XObjectEffect
{
    public CanNotBeHealEffect(JsonTree prop)
        : base(prop)
    {

    }

    public override bool Start()
    {
        base.Start();
        m_master.GetPropController().SetBool("can_not_be_heal", true, true);

        return true;
    }

    public override void Stop()
    {
        base.Stop();
        m_master.GetPropController().SetBool("can_not_be_heal", false, true);
    }

}
