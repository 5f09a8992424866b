/*
 * Makes an action skill usable once each time HP crosses into the configured range. The
 * "property_change.hp" listener sets conditionOK only on entry, and boundaryConditonOk records
 * being inside, so staying inside does not allow another cast. Leaving the range clears
 * boundaryConditonOk. Start clears conditionOK, so each entry allows one cast. Example with type
 * -1, percent 0.3 and max HP 1000: HP 250 allows a cast, 200 adds nothing, 400 leaves the range,
 * and 290 allows a cast again.
 */
using UnityEngine;

/*
不断检测hp当前情况，是否符合释放条件。然后即可释放

hp_condition_type : 1  当前血量高于 hp_condition_percent 
hp_condition_type : -1 当前血量低于 hp_condition_percent 

*/
public class HpConditionActionSkillObject : ActionSkillObject
{

    bool conditionOK = false;

    public HpConditionActionSkillObject(CombatController ctrl, string skillID) : base(ctrl, skillID)
	{
        conditionOK = false;
        boundaryConditonOk = false;
        gameObject.GetEventController().SetEventListener("property_change.hp", null, (e)=>
            {
                float condition = skillProp.GetFloat("hp_condition_type");
                float condition_percent = skillProp.GetFloat("hp_condition_percent");

                int max_hp = gameObject.GetCombatController().GetMaxHP();
                int hp = gameObject.GetCombatController().GetHP();
                float current_percent = (float)hp / (float)max_hp;
                if (condition == 1f)
                {
                    if (current_percent > condition_percent)
                    {
                        if (boundaryConditonOk == false)
                        {
                            boundaryConditonOk = true;
                            conditionOK = true;
                        }
                    }
                    else
                    {
                        boundaryConditonOk = false;
                    }
                }
                else if (condition == -1f)
                {
                    if (current_percent < condition_percent)
                    {
                        if (boundaryConditonOk == false)
                        {
                            boundaryConditonOk = true;
                            conditionOK = true;
                        }
                    }
                    else
                    {
                        boundaryConditonOk = false;
                    }
                }
                else
                {
                    // Any other condition type allows a cast on every HP change, without tracking
                    // the boundary.
                    conditionOK = true;
                }
            }
        );
	}   

    public override bool Start(Vector3 refPos)
    {
        conditionOK = false;
        return base.Start(refPos);
    }

    public override bool IsCanUse()
    {
        // Every base check must pass before the HP condition flag is considered.
        if (base.IsCanUse() == false)
            return false;
        if (conditionOK == false)
            return false;
        return true;
    }

    bool boundaryConditonOk;

}
