/*
 * Extends the flying-collider attack so that each flying copy triggers an area explosion at its
 * target position once it reports finish. CreateFlyFx mirrors the base version, except that the
 * finish branch calls Explode after decrementing the counter. Hits before finish still go through
 * the camp-filtered callback from StartAttack. Explode finds objects around the position, deals
 * one damage call per configured depth value, and adds each listed effect to every object found.
 */
using UnityEngine;
using System.Collections.Generic;

// 碰撞飞行爆炸攻击特效

public class FlyColliderExplodeAttackController : FlyColliderAttackController
{
	public FlyColliderExplodeAttackController()
	{
		m_isCanBroken = true;
	}
	
	protected override void CreateFlyFx (string fxID, Vector3 pos, object userdata, CsCallbackFunc cb)
    {
        if (IsAttackerDead())
            return;

        JsonTree fxCfg = ConfigManager.GetConfig("fx", fxID);
		if (fxCfg == null)
        {
			GlobalManager.LogException(new System.Exception("unknown fx ,id:" + fxID));
			return;
		}

		// The type string is compared here because IsFlyColliderFx is private to the base class.
		if (fxCfg.GetString("type") == "fly_collider")
        {
			JsonTree skillProp = attackCxt.skillProp;
			int flyCount = skillProp.GetInt("execute_count");
			flyCount = flyCount <= 0 ? 1 : flyCount;
			float executeDelay = skillProp.GetFloat("execute_delay");
				
			for (int i = 0; i < flyCount; i++)
            {			
				DelayCall(i * executeDelay, delegate (XEvent xe) 
                {
					m_waitForFxFinishCallbackCount ++;
					
					JsonTree fxData = JsonTree.AllocateJsonTree();
					fxData.SetString("fx_id", fxID);
					fxData.SetObject("sender", attackCxt.attacker);
					fxData.SetObject("src_object", attackCxt.attacker);
					fxData.SetObject("tgt_pos", pos);
					fxData.SetObject("userdata", userdata);
					
					fxData.SetEventCallback("on_hit", delegate(XEvent e)
                    {
						if(e.ps.GetBool("finish"))
                        {																
							m_waitForFxFinishCallbackCount --;

							// The explosion is centred on the position passed in, not on a hit
							// point, and each copy explodes separately; execute_count 3 gives
							// three explosions at the same spot.
							Explode(pos);
						}
						else
                        {
							cb(e);
						}
					});

					ObjectBuilder.CreateFxEffect(fxData);				
				});
			}
		}
        else
        {
			JsonTree fxData = JsonTree.AllocateJsonTree();
			fxData.SetString("fx_id", fxID);
			fxData.SetObject("sender", attackCxt.attacker);
			fxData.SetObject("src_object", attackCxt.attacker);
			fxData.SetObject("tgt_pos", pos);
			fxData.SetObject("userdata", userdata);
			ObjectBuilder.CreateFxEffect(fxData);
		}
	}

	private void Explode(Vector3 pos)
    {
		JsonTree skillProp = attackCxt.skillProp;
		// "fly_collider_explode_radius" must hold at least two entries, because indexes 0 and 1
		// are both passed to FindXObjectsByLineMode.
		List<int> flyColliderExplodeRadius = skillProp.GetIntList("fly_collider_explode_radius");		
		TARGET_CAMP flyColliderExplodeCamp = skillProp.GetEnum<TARGET_CAMP>("fly_collider_explode_camp");
		
		List<GameObject> targetList = GlobalManager.instance.FindXObjectsByLineMode(attackCxt.camp, flyColliderExplodeCamp,pos,flyColliderExplodeRadius[0],flyColliderExplodeRadius[1]);
		List<float> depthList             = attackCxt.skillProp.GetFloatList("fly_collider_explode_depth");
		
		foreach(GameObject target in targetList)
        {
			// Each depth value is a separate DoDamage call, so depths [1.0, 0.5] apply two damage
			// calls to every target found.
			foreach(float depth in depthList)
            {
                CombatController.DoDamage(target, DamageObject.GetDamageContext(attackCxt), depth);
			}
			
			// Every found target receives every effect id in the list.
			List<string> effectList = skillProp.GetStringList("fly_collider_explode_effect_ids");
			foreach(string effectID in effectList)
            {
				AddEffect(target, effectID);
			}
		}
	}
}
