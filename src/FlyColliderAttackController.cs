/*
 * Runs a skill attack whose effects come from the skill's "execute_fx" config, and hands objects
 * hit by "fly_collider" effects to DoExecute. StartAttack stops early if the attacker is dead.
 * Otherwise it calls the base StartAttack and then PlayFx, passing a hit callback that filters the
 * hit object by the skill's target camp. PlayFx schedules each configured effect with DelayCall at
 * positions chosen by its target type. CreateFlyFx builds the effect data, launching several
 * copies of a flying effect and counting them in m_waitForFxFinishCallbackCount until each one
 * reports finish.
 */
using UnityEngine;
using System.Collections.Generic;

// 碰撞飞行特效

public class FlyColliderAttackController : AttackController
{
	public FlyColliderAttackController()
	{
		m_isCanBroken = true;
	}

	public override void StartAttack()
	{
        JsonTree skillProp = attackCxt.skillProp;
        string executeType = skillProp.GetString("execute_type");
        JsonTree attackerNakedNcp = attackCxt.attackerNakedNcp;
        List<GameObject> targets = attackCxt.targets;
        GameObject attacker = attackCxt.attacker;
        TARGET_CAMP targetCamp = skillProp.GetEnum<TARGET_CAMP>("target_camp");

        // The dead-attacker check comes before base.StartAttack, so nothing at all is started for
        // a dead attacker.
        if (IsAttackerDead())
            return;

		base.StartAttack();

		// This callback runs for every non-finish "on_hit" event of a flying effect; the hit
		// object arrives in the event's "target" parameter.
		PlayFx(delegate(XEvent e)
        {
			GameObject trigerObject = e.ps.GetObject("target") as GameObject;
			if (trigerObject != null)
            {
				string camp = trigerObject.GetCombatController().camp;
				// ENEMY drops hits on the attacker's own camp and MY_TREAM drops hits on any other
				// camp; any other camp value lets every hit object through to DoExecute.
				if (targetCamp == TARGET_CAMP.ENEMY)
                {
					if (camp == attackCxt.camp)
                    {
						return;
					}
				}
				if (targetCamp == TARGET_CAMP.MY_TREAM)
                {
					if (camp != attackCxt.camp)
                    {
						return;
					}
				}
				DoExecute(trigerObject);
			}
		});
	}
	
	private void PlayFx(CsCallbackFunc cb)
    {
		JsonTree skillProp = attackCxt.skillProp;
		JsonTree executeFx = skillProp.GetSubJsonTree("execute_fx");

		List<GameObject> targets = attackCxt.targets;
		GameObject attacker = attackCxt.attacker;
		List<Vector3> spots = attackCxt.spots;
		
		// Each child of "execute_fx" is one effect entry holding its id, begin_time, interval and
		// target_type.
		foreach (var kvp in executeFx)
        {
			string fxID;

			JsonTree node = kvp.Value as JsonTree;

            fxID = node.GetString("id");

            // The config is looked up once per entry so the TARGET case can decide between a
            // flying effect and one attached to the target's avatar.
            JsonTree fxCfg = ConfigManager.GetConfig("fx", fxID);

            float beginTime = node.GetFloat("begin_time");
			float interval = node.GetFloat("interval");

			FX_TARGET_TYPE targetType = node.GetEnum<FX_TARGET_TYPE>("target_type");
			switch (targetType)
            {
				case FX_TARGET_TYPE.TARGET: // fx_pos == target_pos
					// Targets are staggered, with target i firing at beginTime + interval * i;
					// begin 0.2 and interval 0.1 fire the third target (i = 2) at 0.4.
					for (int i = 0; i < targets.Count; i ++)
                    {
						// Declaring target inside the loop gives each delayed closure its own
						// element rather than the shared loop index.
						GameObject target = targets[i];
						DelayCall(beginTime + interval * i, delegate (XEvent e) 
                        {
							if (!target.IsNullOrNotActivate())
                            {
                                if (IsFlyColliderFx(fxCfg))
                                {
                                    // The position is read when the delayed call fires, so the
                                    // effect follows a target that moved in the meantime.
                                    CreateFlyFx(fxID, target.GetPosition(), null, cb);
                                }
                                else
                                {
                                    // A non-flying effect is attached to the target's avatar only
                                    // while the target is alive.
                                    if (!target.IsDead()) target.GetAvatarController().AddFX(attacker, fxID);
                                }
							}
						});
					}
					break;
				
			case FX_TARGET_TYPE.TARGET_POINT: // fx_pos = target_pos,fx_dir = forwardDir
					for(int i = 0; i < targets.Count; i++)
                    {
						GameObject target = targets[i];					
						DelayCall(beginTime + interval * i, delegate(XEvent e)
                        {
							if (!target.IsNullOrNotActivate())
                            {
                                // TARGET_POINT always goes through CreateFlyFx, which itself
                                // chooses a flying or a plain effect from the config type.
                                CreateFlyFx(fxID, target.GetPosition(), null, cb);
							}
						});
					}
					break;

				case FX_TARGET_TYPE.AREA_FRONT:
				case FX_TARGET_TYPE.AREA_CENTER:
				case FX_TARGET_TYPE.AREA_FAR:
					{
						// Area types spawn a single effect at the precomputed area point at
						// beginTime, without using the interval.
						Vector3 pos;
						if (targetType == FX_TARGET_TYPE.AREA_FRONT)
                        {
							pos = attackCxt.areaFront;
						}
						else if (targetType == FX_TARGET_TYPE.AREA_CENTER)
                        {
							pos = attackCxt.areaCenter;
						}
						else
                        {
							pos = attackCxt.areaFar;
						}

						DelayCall(beginTime, delegate (XEvent e) 
                        {							
                            CreateFlyFx(fxID, pos, null, cb);
						});
					}
					break;

				case FX_TARGET_TYPE.AREA_SELECTED_POINT:
					// Selected spots are staggered the same way as targets, with spot i firing at
					// beginTime + interval * i.
					for(int i = 0; i < spots.Count; i++)
                    {
						Vector3 spot = spots[i];
						DelayCall(beginTime + interval * i, delegate(XEvent e) 
                        {						
                            CreateFlyFx(fxID, spot, null, cb);
						});
					}
					break;

				case FX_TARGET_TYPE.SELF:
					// SELF attaches the effect to the attacker's avatar and never uses the hit
					// callback; target types with no case here produce no effect.
					DelayCall(beginTime, delegate(XEvent e)
                    {
						if (attacker != null && !attacker.IsDead())
                        {
							attacker.GetAvatarController().AddFX(attacker, fxID);
						}
					});
					break;
			}
		}
	}

	/// <summary>
	/// The dead-attacker check repeats here because this method runs from delayed calls that can
	/// fire after the attacker dies; an unknown fx id is logged and skipped.
	/// </summary>
	protected virtual void CreateFlyFx (string fxID,Vector3 pos,object userdata, CsCallbackFunc cb)
    {
        if (IsAttackerDead())
            return;
        
        JsonTree fxCfg = ConfigManager.GetConfig("fx", fxID);
		if (fxCfg == null)
        {
			GlobalManager.LogException(new System.Exception("unknown fx ,id:" + fxID));
			return;
		}

        if (IsFlyColliderFx(fxCfg))
        {
			JsonTree skillProp = attackCxt.skillProp;
			int flyCount = skillProp.GetInt("execute_count");
			// An execute_count of zero or less becomes 1, and copy i starts at i * execute_delay;
			// count 3 with delay 0.15 starts copies at 0, 0.15 and 0.3.
			flyCount = flyCount <= 0 ? 1 : flyCount;
			float executeDelay = skillProp.GetFloat("execute_delay");
				
			for (int i = 0; i < flyCount; i++)
            {			
				DelayCall(i * executeDelay, delegate(XEvent xe) 
                {
					// The counter rises only when a copy actually spawns and falls when its
					// "on_hit" reports finish; every other "on_hit" event goes to cb.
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
			// A non-flying effect is spawned once, with no hit callback and no counting.
			JsonTree fxData = JsonTree.AllocateJsonTree();
			fxData.SetString("fx_id", fxID);
			fxData.SetObject("sender", attackCxt.attacker);
			fxData.SetObject("src_object", attackCxt.attacker);
			fxData.SetObject("tgt_pos", pos);
			fxData.SetObject("userdata", userdata);
			ObjectBuilder.CreateFxEffect(fxData);
		}
	}
	
	/// <summary>
	/// A missing config is logged and treated as not flying.
	/// </summary>
	private bool IsFlyColliderFx(JsonTree fxCfg)
    {
        if (fxCfg == null)
        {
            GlobalManager.LogException(new System.Exception("unknown fx config"));
            return false;
        }
        
        return fxCfg.GetString("type") == "fly_collider";
	}
}
