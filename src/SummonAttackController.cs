/*
 * Runs a summoning attack. StartAttack stops at once if the attacker is dead, otherwise calls the
 * base StartAttack and PlayFx. After summon_delay it creates one monster per spot, and for most
 * target types it first fills the spots from live targets' positions. CreateSummonMonster builds
 * the monster's properties by scaling the attacker's hp and naked numeric properties by
 * summon_prop_percent (default 0.1) and giving it each configured skill at the skill's level. Its
 * callback attaches a controller chosen by summon_type, reports the summon, adds the monster to
 * the master player's formation and registers a die listener. PlayFx schedules each configured
 * visual effect by its target type.
 */
using UnityEngine;

public class SummonAttackController : AttackController
{
    public SummonAttackController()
    {
        m_isCanBroken = true;
    }

    public override void StartAttack()
    {

        // Checking here means nothing starts, not even the base attack or effects, for a dead
        // attacker.
        if (IsAttackerDead())
        {
            return;
        }

        //技能属性
        var skillProp = attackCxt.skillProp;

        var executeType = skillProp.GetString("execute_type");

        //攻击者属性
        var nakedProp = attackCxt.attackerNakedNcp;

        //攻击目标
        var targets = attackCxt.targets;

        var spots = attackCxt.spots;

        var targetType = skillProp.GetEnum<TARGET_TYPE>("target_type");

        base.StartAttack();

        PlayFx();

        var attacker = attackCxt.attacker;
        var propCtlr = attacker.GetPropController();

        float summonDelay = skillProp.GetFloat("summon_delay");
        float prop = skillProp.GetFloat("summon_prop_percent", 0.1f);
        var summonType = skillProp.GetString("summon_type");

        DelayCall(summonDelay, e =>
                  {
                      // The attacker may die during the delay, so it is checked again before
                      // anything is summoned.
                      if (IsAttackerDead())
                          return;

                      var masterPlayer = GlobalManager.instance.currentBattleState.GetMasterPlayer(attacker);

                      var summonMonsterID = skillProp.GetString("summon_monster_id");

                      // Only these two target types arrive with spots already chosen. For every
                      // other type, spots is asserted to be empty and is filled with the positions
                      // of targets that are present and active.
                      if (targetType != TARGET_TYPE.RANDOM_SPOT_AROUND_MYSELF &&
                          targetType != TARGET_TYPE.RANGE_SPOTS)
                      {
                          GlobalManager.Assert(spots.Count == 0);
                          foreach (var target in targets)
                          {
                              if (!target.IsNullOrNotActivate())
                              {
                                  spots.Add(target.GetPosition());
                              }
                          }
                      }

                      foreach (var summonPos in spots)
                      {
                          // One monster is created per spot. For example, three active targets
                          // give three summons at their positions.
                          CreateSummonMonster(masterPlayer, attacker, summonPos, summonMonsterID, (go) =>
                          {
                              // Creation can hand back null, and in that case nothing is attached
                              // or registered.
                              if (go == null)
                              {
                                  return;
                              }

                              // The type is read from the skill's summon_type, not from the
                              // monster's object config.
                              if (summonType == "shenlingjian")
                              {
                                  go.CheckAddComponent<TotemController>().Init(attacker, skillProp);

                              }
                              else if (summonType == "normal")
                              {
                                  var smc = go.CheckAddComponent<SummonMonsterController>();
                                  smc.Init(attacker, skillProp);
                                  go.GetBehaviorController().Alert();
                              }
                              else
                              {
                                  // An unknown type is logged and returns before reporting and
                                  // registration, so the created object never joins the formation.
                                  GlobalManager.LogException(new System.Exception("unknown summon type"));
                                  return;
                              }

                              // The new monster's uid is reported together with the attacker's UID
                              // and the skill id.
                              var uid = go.GetPropController().GetString("uid");
                              CombatVerifyMgr.instance.PushCombatSummonSkill(attackCxt.attackerUID, skillProp.GetString("id"), uid);



                              //inject to battle system
                              masterPlayer.GetFormationController().AddHero(go);
                              // Registers the battle state's OnDie handler for the monster's die
                              // event.
                              go.GetEventController().SetEventListener("die", null, GlobalManager.instance.currentBattleState.OnDie);

                          });
                      }
                  });
    }

    /// <summary>
    /// Builds the property tree for a summoned monster and hands it to ObjectBuilder, which passes
    /// the created object to cb.
    /// </summary>
    void CreateSummonMonster(GameObject masterPlayer, GameObject summoner, Vector3 pos, string summonMonsterID, ObjectBuilder.XOBJECT_CREATE_CB cb)
    {
        var attacker = this.attackCxt.attacker;
        var propCtlr = attacker.GetPropController();

        //技能属性
        var skillProp = attackCxt.skillProp;
        float prop = skillProp.GetFloat("summon_prop_percent", 0.1f);

        var summonMonsterProp = ConfigManager.GetConfig("object", summonMonsterID);

        var summonType = summonMonsterProp.GetString("summon_type");

        //召唤等级应该与技能等级匹配

        var level = skillProp.GetInt("level");

        //召唤生物的属性-为施法者属性的0.1
        var summonProp = new JsonTree();
        {
            // The monster takes the attacker's level, while its skills (below) take the skill's
            // level.
            summonProp.SetInt("level", attackCxt.attackerLevel);
            // Hp is the attacker's current hp times the percent, converted to the nearest integer.
            // For example, 2000 hp at 0.1 gives 200.
            summonProp.SetInt("hp", System.Convert.ToInt32(propCtlr.GetInt("hp") * prop));

            var props = new JsonTree();

            // Copies the attacker's naked numeric properties and multiplies each one by the
            // percent, so an attack of 150 becomes 15.
            props.AddNumberic(this.attackCxt.attackerNakedNcp);
            props.EachMulNumber(prop);
            summonProp.SetSubJsonTree("n_cp", props);

            summonProp.SetString("camp", this.attackCxt.camp);
            summonProp.SetString("id", summonMonsterID);
            summonProp.SetBool("is_summon", true);
            summonProp.SetObject("summoner", summoner);

            var skillTree = new JsonTree();

            var summonSkillProp = summonMonsterProp.GetSubJsonTree("skill");
            // Only the keys of the monster's skill subtree are used. Each key becomes a usable
            // skill at the summoning skill's level, and the config values are ignored.
            foreach (var item in summonSkillProp)
            {
                skillTree.SetSubJsonTree(item.Key, JsonTree.Create(new object[]
            {
                "skill_id", item.Key,
                "level", level,
                "usable", true
            }));
            }

            summonProp.SetSubJsonTree("skill", skillTree);
        }

        // The monster is placed at pos and faces the same way as the attacker.
        ObjectBuilder.instance.CreateXObjectAndCallback(masterPlayer, summonProp, pos, attacker.GetOrientation(), cb);
    }

    /// <summary>
    /// For each execute_fx entry, schedules effects starting at begin_time, with per-item entries
    /// offset by interval times their index. This runs before the summon callback fills spots from
    /// targets, so AREA_SELECTED_POINT covers only spots present at start.
    /// </summary>
    void PlayFx()
    {
        var skillProp = attackCxt.skillProp;
        var targets = attackCxt.targets;
        var attacker = attackCxt.attacker;
        var executeFxConfig = skillProp.GetSubJsonTree("execute_fx");
        var spots = attackCxt.spots;

        //播放技能特效
        foreach (var fx in executeFxConfig)
        {
            var fxCfg = fx.Value as JsonTree;
            var fxID = fxCfg.GetString("id");
            float beginTime = fxCfg.GetFloat("begin_time");
            float interval = fxCfg.GetFloat("interval");
            var targetType = fxCfg.GetEnum<FX_TARGET_TYPE>("target_type");

            switch (targetType)
            {
                case FX_TARGET_TYPE.TARGET:
                    for (int i = 0; i < targets.Count; i++)
                    {
                        var target = targets[i];

                        // For example, begin 0.2 and interval 0.1 put the third target's effect at
                        // 0.4. The target is checked when the effect fires, not when it is
                        // scheduled.
                        DelayCall(beginTime + interval * i,
                                  e =>
                        {
                            if (target != null && !target.IsDead())
                            {
                                target.GetAvatarController().AddFX(attacker, fxID);
                            }
                        });
                    }

                    break;
                case FX_TARGET_TYPE.TARGET_POINT:
                    for (int i = 0; i < targets.Count; i++)
                    {
                        var target = targets[i];

                        DelayCall(beginTime + interval * i,
                                    e =>
                                  {
                                      // Unlike TARGET, this plays at the target's position even if
                                      // the target has died.
                                      if (target != null)
                                      {
                                          var args1 = JsonTree.AllocateJsonTree();
                                          args1.SetString("fx_id", fxID);
                                          args1.SetObject("src_pos", target.GetPosition());
                                          args1.SetObject("sender", attacker);
                                          ObjectBuilder.CreateFxEffect(args1);
                                      }
                                  });
                    }
                    break;
                case FX_TARGET_TYPE.AREA_FRONT:
                case FX_TARGET_TYPE.AREA_CENTER:
                case FX_TARGET_TYPE.AREA_FAR:
                    {
                        // The area point is chosen now from the attack context, and only the
                        // playing is delayed.
                        var pos = Vector3.zero;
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

                        DelayCall(beginTime,
                                  e =>
                        {
                            var args = JsonTree.AllocateJsonTree();
                            args.SetString("fx_id", fxID);
                            args.SetObject("src_pos", pos);
                            args.SetObject("sender", attacker);
                            ObjectBuilder.CreateFxEffect(args);
                        });
                        break;
                    }
                case FX_TARGET_TYPE.AREA_SELECTED_POINT:
                    for (int i = 0; i < spots.Count; i++)
                    {
                        var spot = spots[i];
                        DelayCall(beginTime + interval * i,
                        e =>
                        {
                            var args1 = JsonTree.AllocateJsonTree();
                            args1.SetString("fx_id", fxID);
                            args1.SetObject("src_pos", spot);
                            args1.SetObject("sender", attacker);
                            ObjectBuilder.CreateFxEffect(args1);
                        });
                    }
                    break;
                case FX_TARGET_TYPE.SELF:
                    DelayCall(beginTime,
                              e =>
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
}
