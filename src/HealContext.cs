/*
 * Snapshots a healer's uid, id, level and camp, its n_cp, e_cp and e_cp_p property subtrees, and
 * the skill's properties, for HealObject to compute a heal from. It holds the DamageContext fields
 * without damage type or fixed value.
 */
using UnityEngine;

public struct HealContext
{
    public string attackerUID;
    public string attackerID;
    public GameObject attacker; //攻击者
    public int attackerLevel; //攻击者等级
    public JsonTree attackerNcp; //攻击者裸装属性
    public JsonTree attackerEcp; //攻击者技能装备属性
    public JsonTree attackerEcpPercent; //攻击者技能装备百分比属性
    public JsonTree skillProp; //技能自身属性
    public string camp; //阵营

    public void Init(GameObject attacker, JsonTree skillProp)
    {
        // The healer must be alive, since its property controller is read at once.
        GlobalManager.Assert(!attacker.IsNullOrDead());
        var attackerPsCtrl = attacker.GetPropController();
        attackerUID = attackerPsCtrl.GetString("uid");
        attackerID = attackerPsCtrl.GetString("id");
        this.attacker = attacker;
        attackerLevel = attackerPsCtrl.GetInt("level");
        attackerNcp = attackerPsCtrl.GetSubJsonTree("n_cp");
        camp = attackerPsCtrl.GetString("camp");

        attackerEcp = attackerPsCtrl.GetSubJsonTree("e_cp");
        attackerEcpPercent = attackerPsCtrl.GetSubJsonTree("e_cp_p");

        this.skillProp = skillProp;
    }
}
