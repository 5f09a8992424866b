/*
 * Builds effect objects from a JsonTree parameter bag by choosing a factory by the bag's
 * "effect_type" string. The static constructor fills the type-to-factory table once, before any
 * member is used. CreateEffect attaches the "effect" config entry as the bag's prototype, requires
 * a "master" GameObject, and then dispatches through the table. The AddXObjectEffect overloads
 * build that bag from attack data, call CreateEffect and pass the result to the target's effect
 * controller. IsBufEffect and IsBatiImmunityEffect classify effect ids from config and recurse
 * into composite effects.
 */
using System;
using System.Collections.Generic;


using UnityEngine;

using UnityObject = UnityEngine.Object;

public class EffectBuilder
{
    // effect creation functions
    private static Dictionary<string, CreateEffectMethod> s_createFuncs;

    static EffectBuilder()
    {
        s_createFuncs = new Dictionary<string, CreateEffectMethod>();
        s_createFuncs["LeanBack"] = CreateBehaviorEffect;
        s_createFuncs["LeanBackAndDizzy"] = CreateBehaviorEffect;
        s_createFuncs["HitBack"] = CreateBehaviorEffect;
        s_createFuncs["Dizzy"] = CreateBehaviorEffect;
        s_createFuncs["Bounce"] = CreateBehaviorEffect;
		s_createFuncs ["Frozen"] = CreateBehaviorEffect;
		s_createFuncs ["Charge"] = CreateBehaviorEffect;
		s_createFuncs ["Hidden"] = CreateBehaviorEffect;
		s_createFuncs ["HitFly"] = CreateBehaviorEffect;
		s_createFuncs ["Nightmare"] = CreateBehaviorEffect;
		s_createFuncs ["TongXinYiTi"] = CreateBehaviorEffect;

        s_createFuncs["Kill_Percent"] = (JsonTree ps) => { return new KillPercentEffect(ps);};
        s_createFuncs["StealNumeric"] = (JsonTree ps) => { return new StealNumericEffect(ps);};
        s_createFuncs["ObjectNumeric"] = (JsonTree ps) => {return new ObjectNumericEffect(ps);};
        s_createFuncs["Curse"] = (JsonTree ps) => { return new CurseEffect(ps);};
        s_createFuncs["Heal"] = (JsonTree ps) => { return new HealEffect(ps);};
        s_createFuncs["Scale"] = (JsonTree ps) => { return new ScaleEffect(ps);};
        s_createFuncs["DamageDecrease"] = (JsonTree ps) => { return new DamageDecreaseEffect(ps);};
        s_createFuncs["DamagePercentDecrease"] = (JsonTree ps) => { return new DamagePercentDecreaseEffect(ps);};
        s_createFuncs["DamageGenerator"] = (JsonTree ps) => { return new DamageGenerateEffect(ps); };
        s_createFuncs["ForbidSkill"] = (JsonTree ps) => {return new ForbidSkillEffect(ps);};
        s_createFuncs["Thorn"] = (JsonTree ps) => {return new ThornEffect(ps);};
		s_createFuncs["MoNengYongDong"] = (JsonTree ps) => {return new MoNengYongDongEffect(ps);};
        s_createFuncs["Teleport"] = (JsonTree ps) => {return new TeleportEffect(ps);};
        s_createFuncs["NoMove"] = (JsonTree ps) => { return new NoMoveEffect(ps); };
        s_createFuncs["DamageToHp"] = (JsonTree ps) => { return new DamageToHpEffect(ps); };
		s_createFuncs["CanNotBeHeal"] = (JsonTree ps) => {return new CanNotBeHealEffect(ps);};
		s_createFuncs["ChangeSkillProp"] = (JsonTree ps) => {return new ChangeSkillPropEffect(ps);};
		s_createFuncs["AddSkillNumeric"] = (JsonTree ps) => {return new AddSkillNumericEffect(ps);};
		s_createFuncs["Composite"] = (JsonTree ps) => {return new CompositeEffect(ps);};
		s_createFuncs["Reflect"] = (JsonTree ps) => {return new ReflectEffect(ps);};
		s_createFuncs["Bati"] = (JsonTree ps) => {return new BatiEffect(ps);};
		s_createFuncs["Wudi"] = (JsonTree ps) => {return new WudiEffect(ps);};
        s_createFuncs["ZhuiLuoJiaSuo"] = (JsonTree ps) => { return new ZhuiLuoJiaSuoEffect(ps); };
        s_createFuncs["ZengHenZhiDun"] = (JsonTree ps) => { return new ZengHenZhiDunEffect(ps); };
        s_createFuncs["TakeSoul"] = (JsonTree ps) => { return new TakeSoulEffect(ps); };
        s_createFuncs["MingHuoHuanRao"] = (JsonTree ps) => { return new MingHuoHuanRaoEffect(ps); };
    }

    /// <summary>
    /// Needs a "prop" subtree and logs and returns null without one. Unlike CreateEffect, a config
    /// entry that is found replaces any existing prototype. The type is never consulted, so the
    /// result is always a SkillNumericEffect.
    /// </summary>
    public static XEffect CreateSkillEffect(JsonTree ps)
    {
        string eid = ps.GetString("effect_id");
        JsonTree prop = ps.GetSubJsonTree("prop");
        if (prop == null)
        {
            Debug.LogError("create effect failed effect_id" + eid);
            return null;
        }
        JsonTree cfg = ConfigManager.GetConfig("effect", eid);
        if(cfg != null)
        {
            ps.prototype = cfg;
        }
        return new SkillNumericEffect(ps);
    }

    /// <summary>
    /// Shared factory for every behavior-style type. It returns null when the bag has no GameObject
    /// under "master".
    /// </summary>
    private static XEffect CreateBehaviorEffect(JsonTree ps)
    {
        string eid = ps.GetString("effect_id");
        GameObject master = ps.GetObject("master") as GameObject;
        if (master == null)
        {
            Debug.LogError("create effect failed effect_id " + eid);
            return null;
        }
        return new BehavoirEffect(ps);
    }


    /// <summary>
    /// Returns null in two cases: the master is missing, or the type has no registered factory.
    /// Both cases are logged, and the AddXObjectEffect callers still pass that null on to
    /// AddEffect.
    /// </summary>
    public static XEffect CreateEffect(JsonTree ps)
    {
        XEffect new_eff = null;

        {
            string effid = ps.GetString("effect_id");
            // Only fills the prototype when the caller has not already set one, so a preset
            // prototype takes precedence over the config lookup.
            if(ps.prototype == null)
            {
                ps.prototype = ConfigManager.GetConfig("effect", effid);
            }
        }

        GameObject master = ps.GetObject("master") as GameObject;
        if (master == null)
        {
            Debug.LogError("create effect master is null");
            return null;
        }

        string type = ps.GetString("effect_type");
        // Lookup is exact and case-sensitive. For example, "heal" finds no factory and reaches the
        // error branch, while "Heal" builds a HealEffect.
        if (s_createFuncs.ContainsKey(type))
        {
            CreateEffectMethod constructor = s_createFuncs[type];
            new_eff = constructor(ps);
        }
        else
        {
            Debug.LogError("unknown effect type, effect id :" + ps.GetString("effect_id"));
        }
        return new_eff;
    }

    /// <summary>
    /// ObjectNumeric effects count as buffs when buff_type is 1. Other non-composite types use the
    /// buf_type value in the effect_buf_type table.
    /// </summary>
    public static bool IsBufEffect(string effectID)
    {
        JsonTree effCfg = ConfigManager.GetConfig("effect", effectID);
        string type = effCfg.GetString("effect_type");
        if (type == "ObjectNumeric")
        {
            return effCfg.GetInt("buff_type") == 1;
        }
        else if (type == "Composite")
        {
            // A composite is a buff only if every attached effect is one, so an empty list yields
            // true. For ["a","b"] where "b" is not a buff, the loop returns false at "b".
            List<string> list = effCfg.GetStringList("attach_effect_id");
            foreach (var subid in list)
            {
                if (!IsBufEffect(subid))
                    return false;
            }
            return true;
        }
        var tree = ConfigManager.GetConfig("effect_buf_type");
        var sub = tree.GetSubJsonTree(type);
        if(sub != null)
        {
            return sub.GetString("buf_type") == "buf";
        }
        // An unregistered type is reported but not thrown, and is then treated as not a buff.
        GlobalManager.LogException(new System.Exception("unknown effect type :" + type + " effect id:" + effectID));

        return false;
    }

    /// <summary>
    /// Classification mirrors IsBufEffect, except that composites and table types use different
    /// rules.
    /// </summary>
    public static bool IsBatiImmunityEffect(string effectID)
    {
        JsonTree effCfg = ConfigManager.GetConfig("effect", effectID);
        string type = effCfg.GetString("effect_type");
        if (type == "ObjectNumeric")
        {
            return effCfg.GetInt("buff_type") == 1;
        }
        else if (type == "Composite")
        {
            // Unlike IsBufEffect, one immune sub-effect is enough to make a composite immune, and
            // an empty list yields false.
            List<string> list = effCfg.GetStringList("attach_effect_id");
            foreach (var subid in list)
            {
                if (IsBatiImmunityEffect(subid))
                    return true;
            }
            return false;
        }
        var tree = ConfigManager.GetConfig("effect_buf_type");
        var sub = tree.GetSubJsonTree(type);
        if (sub != null)
        {
            // Reads the bati_immunity flag of the type's table entry.
            return sub.GetBool("bati_immunity");
        }
        GlobalManager.LogException(new System.Exception("unknown effect type :" + type + " effect id:" + effectID));

        return false;
    }

    /// <summary>
    /// Writes the keys that the XObjectEffect constructor reads back, taking them from the attack
    /// context. It also stores the context's target list under "targets". The string returned is
    /// whatever the target's effect controller returns for the new effect.
    /// </summary>
    public static string AddXObjectEffect(GameObject source, GameObject target, AttackContext attackCxt, string effectID)
    {
        JsonTree ps = new JsonTree();
        ps.SetObject("sender", source);
        ps.SetString("effect_id", effectID);
        ps.SetString("belong_skill_id", attackCxt.skillProp.GetString("id"));
        ps.SetInt("level", attackCxt.skillProp.GetInt("level"));
        ps.SetObject("master", target);
        ps.SetSubJsonTree("skill_prop", attackCxt.skillProp);
        ps.SetString("camp", attackCxt.camp);
        ps.SetString("attacker_uid", attackCxt.attackerUID);
        ps.SetString("attacker_id", attackCxt.attackerID);
        ps.SetSubJsonTree("attacker_naked_ncp", attackCxt.attackerNakedNcp);
        ps.SetInt("attacker_level", attackCxt.attackerLevel);
        ps.SetSubJsonTree("effect_ecp", attackCxt.effectEcp);
        ps.SetSubJsonTree("effect_ecp_p", attackCxt.effectEcpPercent);
        ps.SetObject("targets", attackCxt.targets);
        XEffect eff = EffectBuilder.CreateEffect(ps);
        return target.GetEffectController().AddEffect(eff);
    }

    /// <summary>
    /// Same bag as the other overload, but built from loose arguments. It sets no "targets" entry
    /// and adds "must_be_hit", which defaults to false.
    /// </summary>
    public static string AddXObjectEffect(GameObject source, GameObject target, string effectID, JsonTree skillProp, string camp, string attackerID, string attackerUID, JsonTree attackerNakedNcp, JsonTree effectEcp, JsonTree effectEcpPercent, int attackerLevel, bool mustBeHit = false)
    {
        JsonTree ps = new JsonTree();
        ps.SetObject("sender", source);
        ps.SetString("effect_id", effectID);
        ps.SetString("belong_skill_id", skillProp.GetString("id"));
        ps.SetInt("level", skillProp.GetInt("level"));
        ps.SetObject("master", target);
        ps.SetString("attacker_uid", attackerUID);
        ps.SetString("attacker_id", attackerID);
        ps.SetSubJsonTree("skill_prop", skillProp);
        ps.SetString("camp", camp);
        ps.SetSubJsonTree("attacker_naked_ncp", attackerNakedNcp);
        ps.SetInt("attacker_level", attackerLevel);
        ps.SetSubJsonTree("effect_ecp", effectEcp);
        ps.SetSubJsonTree("effect_ecp_p", effectEcpPercent);
        ps.SetBool("must_be_hit", mustBeHit);
        XEffect eff = EffectBuilder.CreateEffect(ps);
        return target.GetEffectController().AddEffect(eff);
    }
}
