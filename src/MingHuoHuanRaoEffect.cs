/*
 * A damage-generating effect that attaches extra effects on its first update after each start. It
 * attaches every configured attach_effect_id to each living enemy found along a line from the
 * effect's position, then defers to the base damage update on every frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class MingHuoHuanRaoEffect : DamageGenerateEffect
{
    bool dizzy = false;

    public MingHuoHuanRaoEffect(JsonTree prop) : base(prop)
    {
    }

    public override bool Start()
    {
        // Resetting the flag lets a restarted effect attach its effects again.
        this.dizzy = false;
        return base.Start();
    }

    public override void Update()
    {
        if (dizzy == false)
        {
            dizzy = true;
            // Enemies are chosen relative to the master's camp, and the first two entries of
            // m_range are passed as the line arguments.
            List<GameObject> list = GlobalManager.instance.FindXObjectsByLineMode(this.m_master.GetCombatController().camp, TARGET_CAMP.ENEMY, this.pos, this.m_range [0], this.m_range [1]);

            var attachEffectID = this.m_prop.GetStringList("attach_effect_id");
            for (var i = 0; i < attachEffectID.Count; i++)
            {
                var id = attachEffectID[i];
                for (var j = 0; j < list.Count; j++)
                {
                    var go = list[j];
                    if (!GameObjectEx.IsNullOrDead(go))
                    {
                        EffectBuilder.AddXObjectEffect(
                            this.m_attacker, 
                            go,
                            id,
                            m_skillProp,
                            m_camp, 
                            m_attackerID,
                            m_attackerUID,
                            m_attackerNakedNcp,
                            m_attackerEcp,
                            m_attackerEcpPercent,
                            m_attackerLevel,
                            false);
                    }
                }
            }
        }

        base.Update();
    }
}
