/*
 * Carries attacker data into damage calculation and carries the results back out. DamageContext
 * snapshots an attacker's uid, id, level and camp, its n_cp, e_cp and e_cp_p property subtrees,
 * and the skill's properties. DamageObject reads that snapshot for each hit. DamageCalContext is a
 * pooled, mutable working result that the damage routines fill in. DamageCalResult is the value
 * copy handed back to callers, so the pooled context can be freed.
 */
using UnityEngine;

public struct DamageContext
{
    public string attackerID;
    public string attackerUID;
    public GameObject attacker; //攻击者
    public int attackerLevel; //攻击者等级
    public JsonTree attackerNcp; //攻击者裸装属性
    public JsonTree attackerEcp; //攻击者技能装备属性
    public JsonTree attackerEcpPercent; //攻击者技能装备百分比属性
    public JsonTree skillProp; //技能自身属性
    public DAMAGE_TYPE damageType; //伤害类型
    public string camp;//攻击者camp
    /// <summary>
    /// A value of -1 means no fixed damage; DamageObject uses this value in place of the formulas
    /// only when it is greater than zero.
    /// </summary>
    public int directDmgValue;

    public void Init(GameObject attacker, DAMAGE_TYPE dmgType, JsonTree skillProp, int directDmgValue = -1)
    {
        // The attacker must be alive here, since its property controller is read immediately
        // below.
        GlobalManager.Assert(!attacker.IsNullOrDead());
        var attackerPsCtrl = attacker.GetPropController();
        attackerUID = attackerPsCtrl.GetString("uid");
        attackerID = attackerPsCtrl.GetString("id");
        this.attacker =  attacker;
        attackerLevel = attackerPsCtrl.GetInt("level");
        attackerNcp = attackerPsCtrl.GetSubJsonTree("n_cp");
        camp = attackerPsCtrl.GetString("camp");
        damageType = dmgType;

        attackerEcp = attackerPsCtrl.GetSubJsonTree("e_cp");
        attackerEcpPercent = attackerPsCtrl.GetSubJsonTree("e_cp_p");

        this.skillProp =  skillProp;

        this.directDmgValue = directDmgValue;
    }
}

public class DamageCalContext : IResetable
{
    public float value;
    public DMG_RESULT type;
    public DAMAGE_TYPE damageType;

    /// <summary>
    /// Sets all three fields directly, without taking an object from the pool.
    /// </summary>
    public DamageCalContext( float val, DMG_RESULT type, DAMAGE_TYPE damageType )
    {
        this.value = val;
        this.type = type;
        this.damageType = damageType;
    }

    public DamageCalContext()
    {
        Reset();
    }


    /// <summary>
    /// Shared pool: contexts taken with Allocate go back with Free, and Reset restores zero damage,
    /// NORMAL and NONE.
    /// </summary>
    static SimplePool<DamageCalContext> s_pool = new SimplePool<DamageCalContext>();
    public static DamageCalContext Allocate()
    {
        DamageCalContext cxt = s_pool.Allocate();
        return cxt;
    }

    public static void Free(DamageCalContext cxt)
    {
        s_pool.Free(cxt);
    }

    public void Reset()
    {
        value = 0f;
        type = DMG_RESULT.NORMAL;
        damageType = DAMAGE_TYPE.NONE;
    }
}
public struct DamageCalResult
{
    public float value;
    public DMG_RESULT type;
    public DAMAGE_TYPE damageType;

    public DamageCalResult(float val, DMG_RESULT type, DAMAGE_TYPE damageType)
    {
        this.value = val;
        this.type = type;
        this.damageType = damageType;
    }

    /// <summary>
    /// Copies the three fields out, so the result stays valid after the context is returned with
    /// Free.
    /// </summary>
    public DamageCalResult(DamageCalContext cxt)
    {
        value = cxt.value;
        type = cxt.type;
        damageType = cxt.damageType;
    }

    /// <summary>
    /// Returned by DamageObject.DoDamage when the target is null, dead or isWudi.
    /// </summary>
    public static DamageCalResult EMPTY = new DamageCalResult(0f,DMG_RESULT.NORMAL, DAMAGE_TYPE.NONE);
}
