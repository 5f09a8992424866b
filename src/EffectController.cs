/*
 * Holds the timed effects on one game object and decides whether a new effect lands. AddEffect
 * builds or receives an XEffect, rolls its hit chance and immunity checks, and queues it in
 * m_addEffects. SmartUpdate later moves queued effects into m_effects, starts them, updates
 * running ones and drops those that reached STOPPED. Stopping an effect never removes it directly,
 * so removal waits for the next update pass. A combat-freeze listener registered in OnStart pauses
 * or resumes the controller and each active effect together.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EffectController : XObjectBehaviour
{
    /// <summary>
    /// Active effects keyed by uid. Only __UpdateStateImmediately fills it, so an accepted effect
    /// appears here from the next update pass on.
    /// </summary>
    private Dictionary<string, XEffect> m_effects = new Dictionary<string, XEffect>();
    /// <summary>
    /// Accepted effects waiting to be started. RemoveAllEffect clears them unstarted when
    /// includeAdding is true.
    /// </summary>
    private List<XEffect> m_addEffects = new List<XEffect>();

	protected override void OnStart()
	{
		base.OnStart();

        // Each freeze event re-evaluates the controller and every active effect, so the same
        // listener both pauses them and later resumes them.
        CombatFreezeController.instance.SetListener(this, delegate(XEvent xe)
        {
            if (CombatFreezeController.IsShouldBeFreeze(this.gameObject, null))
            {
                this.Pause();
            }
            else
            {
                this.Resume();
            }


            foreach (var item in this.m_effects)
            {
                var effect = item.Value;
                if (effect.IsShouldBePause())
                {
                    effect.Pause();
                }
                else
                {
                    effect.Resume();
                }
            }
        }
        );

        this.StartSmartUpdate();
	}

    public bool CanTriggerEffect(string effect_id, GameObject source, GameObject target)
    {
        return true;
    }

    public string AddEffect(GameObject source, JsonTree skillProp, string effect_id)
    {
        return this.AddEffect(source, skillProp, JsonTree.Create("effect_id", effect_id));
    }

    /// <summary>
    /// Fills effect_prop with the sender, skill id and level, the master, and the attacker's camp,
    /// level and combat tables before EffectBuilder builds the effect. The source must be non-null,
    /// as the assert and the controller lookups require.
    /// </summary>
    public string AddEffect(GameObject source, JsonTree skillProp, JsonTree effect_prop)
    {
        GlobalManager.Assert(source != null);
        var atkerProp = source.GetPropController();
        var atkerCombatCtrl = source.GetCombatController();
        effect_prop.SetObject("sender", source);
        effect_prop.SetString("belong_skill_id", skillProp.GetString("id"));
        effect_prop.SetInt("level", skillProp.GetInt("level"));
        effect_prop.SetObject("master", this.gameObject);
        effect_prop.SetSubJsonTree("skill_prop", skillProp);

        // attacker
        effect_prop.SetString("camp", atkerProp.GetString("camp"));
        effect_prop.SetSubJsonTree("attacker_naked_ncp", atkerCombatCtrl.GetNakedCp());
        effect_prop.SetInt("attacker_level", atkerProp.GetInt("level"));
        effect_prop.SetSubJsonTree("effect_ecp", atkerCombatCtrl.GetEcp());
        effect_prop.SetSubJsonTree("effect_ecp_p", atkerCombatCtrl.GetEcpPercent());    // ecp_p

        var effect = EffectBuilder.CreateEffect(effect_prop);

        return this.AddEffect(effect);
    }

    /// <summary>
    /// Returns the effect uid when the effect is accepted, or an empty string when it is null,
    /// misses or is blocked by immunity. The hit rate is effect level over master level: effect
    /// level 30 against a level-40 master gives 0.75, and a random draw of 0.8 then rejects it
    /// because 0.75 &lt; 0.8.
    /// </summary>
    public string AddEffect(XEffect effect)
    {
        if (effect == null)
        {
            return string.Empty;
        }

        //// 基础命中，增加效果等级与Master等级相比率，概率让状态命中失效，被命中效果的命中率
        var formula = ConfigManager.formula;
        var pc = this.gameObject.GetPropController();
        var bc = this.gameObject.GetBehaviorController();

        int level = pc.GetInt("level");
        float factor = formula.GetFloat("effect_hit_rate_factor");

        float hitRate = effect.effect_level / (float)level;

        // Some hits are forced: flagged effects, effects the master sent to itself, and masters
        // whose level is below effect_hit_rate_factor (for example factor 10 and level 5) always
        // land.
        if (effect.mustBeHit || effect.sender == this.gameObject || (float)level < factor)
        {
            hitRate = 1f;
        }

        if (hitRate == 0f || hitRate < GlobalManager.combatRandom.value)
        {
            return string.Empty;
        }


        // Bati blocks only the effects EffectBuilder lists as bati-immune. Wudi blocks every
        // effect that isn't a buf. Both show a flow text instead of the effect.
        if (bc.isBati && EffectBuilder.IsBatiImmunityEffect(effect.effectID))
        {
            this.gameObject.GetAvatarController().FlowTextByID("flow_bati", string.Empty);
            return string.Empty;
        }

        if (bc.isWudi && EffectBuilder.IsBufEffect(effect.effectID) == false)
        {
            this.gameObject.GetAvatarController().FlowTextByID("flow_wudi", string.Empty);
            return string.Empty;
        }

        this.m_addEffects.Add(effect);

        return effect.uid;
    }

    /// <summary>
    /// Only stops the effect; its dictionary entry is removed on the next update pass. Effects
    /// still queued in m_addEffects aren't found here.
    /// </summary>
    public void RemoveEffect(string effect_uid)
    {
        if (string.IsNullOrEmpty(effect_uid))
        {
            return;
        }

        XEffect effect;
        if (this.m_effects.TryGetValue(effect_uid, out effect))
        {
            effect.Stop();
        }
    }

    public void RemoveAllEffect()
    {
        this.RemoveAllEffect(true);
    }

    /// <summary>
    /// Running effects are stopped and swept on the next pass. With includeAdding false, queued
    /// effects survive and start on the next update.
    /// </summary>
    public void RemoveAllEffect(bool includeAdding)
    {
        if (this.m_effects != null)
        {
            foreach (var item in this.m_effects)
            {
                var effect = item.Value;
                effect.Stop();
            }
        }

        if (includeAdding)
        {
            this.m_addEffects.Clear();
        }
    }

    /// <summary>
    /// Yields running effects and stopped ones not yet swept alike, since both stay in m_effects
    /// until the next update.
    /// </summary>
    public IEnumerator<XEffect> GetEnumerator()
    {
        foreach (var item in this.m_effects)
        {
            yield return item.Value;
        }
    }

    public int GetEffectCount()
    {
        return this.m_effects.Count;
    }

    // effect count with effectid
    public int GetEffectCount(string effectid)
    {
        int count = 0;
        foreach (var item in this.m_effects)
        {
            if (effectid == item.Value.effectID)
            {
                count++;
            }
        }
        return count;
    }

    public XEffect GetEffect(string uid)
    {
        XEffect effect = null;
        if (this.m_effects.TryGetValue(uid, out effect))
        {
            return effect;
        }

        return null;
    }

    protected override void SmartUpdate()
    {
        this.__UpdateStateImmediately();
    }

    /// <summary>
    /// Starts the queued effects first, walking from the last queued to the first, then updates
    /// every effect not yet STOPPED. Dictionary.Add throws if a queued uid is already present.
    /// </summary>
    public void __UpdateStateImmediately()
    {
        List<string> need_remove = null;

        int i;
        for (i = this.m_addEffects.Count - 1; i >= 0; --i)
        {
            var effect = this.m_addEffects[i];
            this.m_effects.Add(effect.uid, effect);
            effect.Start();
        }

        if (this.m_addEffects.Count > 0)
        {
            this.m_addEffects.Clear();
        }

        // Stopped keys are gathered and removed after the loop because a Dictionary can't be
        // changed while it is enumerated. An effect that stops inside its Update in this loop is
        // removed one pass later.
        foreach (var item in this.m_effects)
        {
            var effect = item.Value;
            if (effect.state == XEffect.STATE.STOPPED)
            {
                if (need_remove == null)
                {
                    need_remove = new List<string>();
                }
                need_remove.Add(item.Key);
            }
            else
            {
                effect.Update();
            }
        }

        if (need_remove != null)
        {
            foreach (var item in need_remove)
            {
                this.m_effects.Remove(item);
            }
        }
    }

    /// <summary>
    /// Base Pause runs only on a real change of state, and Resume below does the same, so repeated
    /// freeze events have no extra effect.
    /// </summary>
    public override void Pause()
    {
        if (this.IsPaused())
        {
            return;
        }
        base.Pause();
    }

    public override void Resume()
    {
        if (this.IsPaused() == false)
        {
            return;
        }

        base.Resume();
    }

}
