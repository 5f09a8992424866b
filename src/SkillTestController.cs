/*
 * Plays scripted skill scenarios inside a combat-test battle and checks their outcomes with
 * XSmartBehaviour.Assert. Test first enters the battle through the base class, then runs three
 * checks in order. The first feeds chosen grid rows to XSkillExecuteState.WrapRefPos. The other
 * two spawn hero "125" for the main combat actor and an enemy for the b player, then drive the
 * active skill through its controllers. Each spawn waits on the ObjectBuilder coroutine before the
 * object is placed or used, so every step must stay inside the yielding coroutine chain.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SkillTestController : TestControllerBase
{
    [ContextMenu("Test")]
    void __Test()
    {
        StartCoroutine(Test());
    }

    public override IEnumerator Test()
    {
        // Must finish before the other steps, since they use the grid, the b player and the battle
        // actors that the battle start sets up.
        yield return StartCoroutine(EnterBatteleState());
        
        yield return StartCoroutine(TestWrapRefPos());

        yield return StartCoroutine(TestActiveSkillLeanback());

        yield return StartCoroutine(TestActiveSkill());

    }

    IEnumerator TestWrapRefPos()
    {
        Debug.Log("begin test wrap ref pos");
        GridManager gridMgr = GridManager.instance;

        // 攻击者的位置
        int attackerPosX = 0;
        int attackerPosZ = 0;
        Vector3 attackerPos = gridMgr.GetGridCenter(attackerPosX, attackerPosZ);
        // 站位的高度
        int formationRow = 3;
        // 最初的参考点
        Vector3 oldRefPos = gridMgr.GetGridCenter(attackerPosX, attackerPosZ + formationRow);

        // 设置参考点在最外层的话，最外面一排的技能作用距离是0
        // 中间一排的技能作用距离是1
        // 最里面一排的技能作用距离是2
        for(int i = 0; i < 3; i++)
        {
            // Every pass restarts at 6 because WrapRefPos may rewrite skillRange through ref.
            int skillRange = 6;
            // Rows 0, 1 and 2 lie between the attacker and the starting reference row 3, so both
            // the reference point and the range are expected to stay as they are.
            Vector3 newRefPos = gridMgr.GetGridCenter(attackerPosX, attackerPosZ + i);
            XSkillExecuteState.WrapRefPos(attackerPos, formationRow, oldRefPos, ref newRefPos, ref skillRange);
            XSmartBehaviour.Assert(gridMgr.GetGridCenter(attackerPosX, attackerPosZ + i) == newRefPos);
            XSmartBehaviour.Assert(skillRange == 6);
        }

        // 如果参考点在攻击者的后面，则计算基于参考点的距离毫无意义
        // 因此将计算的值一律设置为0
        // 于此同时、技能范围也用默认的技能范围
        {
            int skillRange = 6;
            // Row -1 is behind the attacker at row 0, which is the "behind" case.
            Vector3 newRefPos = gridMgr.GetGridCenter(attackerPosX, attackerPosZ - 1);
            XSkillExecuteState.WrapRefPos(attackerPos, formationRow, oldRefPos, ref newRefPos, ref skillRange);
            XSmartBehaviour.Assert(skillRange == 6);
            // For this case the expected result is that the reference point falls back to the
            // starting one at row 3.
            XSmartBehaviour.Assert(newRefPos == oldRefPos);
        }

        // 如果参考点在目标站位区域的前面的前面，则技能范围设置为默认范围
        // 参考点位置不进行调整
        {
            int skillRange = 6;
            // Row 0 + 3 + 6 + 1 = 10 is one row past the farthest row this setup allows, so the
            // range stays 6 and the reference resets to the starting row.
            Vector3 newRefPos = gridMgr.GetGridCenter(attackerPosX, attackerPosZ + formationRow + skillRange + 1);
            XSkillExecuteState.WrapRefPos(attackerPos, formationRow, oldRefPos, ref newRefPos, ref skillRange);
            XSmartBehaviour.Assert(skillRange == 6);
            XSmartBehaviour.Assert(newRefPos == oldRefPos);

        }

        // 如果参考点在目标第1行的后面，第(配置站位最大行数 + 配置技能范围)行的前面
        // 则技能范围设置为配置技能范围 + 配置站位的最大行数 - 参考点所在的行
        // 参考点位置不进行调整。
        {
            int skillRange = 6;
            // With these values maxRange is 6 + 3 = 9, the farthest row still inside the range.
            int maxRange = skillRange + formationRow;
            // Covers rows 4 through 9, one past the formation up to the far edge.
            for (int i = formationRow + 1; i <= maxRange; i++)
            {
                Vector3 newRefPos = gridMgr.GetGridCenter(attackerPosX, attackerPosZ + i);
                skillRange = 6;
                XSkillExecuteState.WrapRefPos(attackerPos, formationRow, oldRefPos, ref newRefPos, ref skillRange);
                // The range shrinks by the rows already covered: row 4 gives 9 - 4 = 5, and row 9
                // gives 0.
                XSmartBehaviour.Assert(skillRange == maxRange - i);
                XSmartBehaviour.Assert(newRefPos == gridMgr.GetGridCenter(attackerPosX, attackerPosZ + i));
            }
        }

        Debug.Log("test wrap ref pos finish.");
        yield break;
    }

    /// <summary>
    /// Runs five rounds of active-skill use against an enemy in the hero's formation row. Each
    /// round checks that the hero stays in the active-skill state until the skill ends, and that
    /// the enemy then has less HP or is dead.
    /// </summary>
    IEnumerator TestActiveSkillLeanback()
    {
        bool expectActiveSkillState = true;
        GridManager gridMgr = GridManager.instance;

        // The enemy template is simply the first hero entry in the b player's "hero" data. bPlayer
        // is read from the battle state, so the battle must already be running.
        JsonTree heros = bPlayer.GetPropController().GetSubJsonTree("hero");
        JsonTree enemyData = null;
        foreach (KeyValuePair<string, object> o in heros)
        {
            enemyData = o.Value as JsonTree;
            break;
        }

        string heroID = "125";
        JsonTree heroData = GlobalManager.main_actor.GetHeroController().GetHeroByID(heroID);
        Vector3 heroPos = gridMgr.GetGridCenter(0, 0);
        // The enemy row comes from the hero's own formation_row setting, so it sits straight ahead
        // of the hero in column 0.
        Vector3 enemyPos = gridMgr.GetGridCenter(0, heroData.GetInt("formation_row"));

        var a = this.StartCoroutine<GameObject>(ObjectBuilder.instance.CreateMonsterAsync(GlobalManager.main_combat_actor, heroData));
        yield return a.coroutine;
        GameObject hero = a.Value;
        hero.SetPosition(heroPos);
        GlobalManager.main_combat_actor.GetFormationController().AddHero(hero);

        XSmartBehaviour.Assert(hero != null);
        CombatController heroCombatCtrl = hero.GetCombatController();
        hero.GetBehaviorController().SetBehaviorID("2");

        bool skill_end = false;
        string activeSkillActionID = hero.GetActiveSkillController().activeSkillID;
        float animationTime = hero.GetAnimationController().GetAnimationLength(activeSkillActionID);
        // The listener ignores end events for other skills. skill_end is the only signal that
        // stops the polling loop below.
        hero.GetEventController().SetEventListener("use_skill_end", this, (e) =>
          {
              if (e.ps.GetString("skill_id") == activeSkillActionID)
              {
                  skill_end = true;
              }
          });

        // 放慢动作XD
        Time.timeScale = TestManager.instance.time_scale;
        GameObject enemy = null;
        for(int i = 0; i < 5; i++)
        {
            // 如果敌人是空的或者已经死亡了，就重新创建一个敌人出来
            if (enemy.IsNullOrDead())
            {
                // The enemy is rebuilt only when missing or dead. A survivor is reused after its
                // HP is restored.
                a = this.StartCoroutine<GameObject>(ObjectBuilder.instance.CreateMonsterAsync(m_bPlayer, enemyData));
                yield return a.coroutine;
                enemy = a.Value;
                enemy.SetPosition(enemyPos);
                m_bPlayer.GetFormationController().AddHero(enemy);
                // Makes the hero's behavior pick up the newly spawned enemy as its target.
                hero.GetBehaviorController().RefreshEnemy(true);
            }
            XSmartBehaviour.Assert(enemy != null);
            var enemyCombatCtrl = enemy.GetCombatController();
            enemyCombatCtrl.RestoreHP(true);
            int oldHp = enemyCombatCtrl.GetHP();

            skill_end = false;
            // Fills the hero's rage so that UseActiveSkill has rage to spend on every round.
            heroCombatCtrl.FillRage(false);
            var skillObj = hero.GetActiveSkillController().UseActiveSkill();
            XSmartBehaviour.Assert(skillObj != null);

            // Polls every 0.1 s of scaled time. The hero must report the active-skill state at
            // each poll until the matching end event arrives.
            while (!skill_end)
            {
                XSmartBehaviour.Assert(hero.GetActiveSkillController().IsActiveSkillState() == expectActiveSkillState);
                yield return new WaitForSeconds(0.1f);
            }

            XSmartBehaviour.Assert(hero.GetActiveSkillController().IsActiveSkillState() == false);

            int nowHp = enemy.GetCombatController().GetHP();
            // A kill also counts as a pass, since a dead enemy no longer shows a lower HP value.
            XSmartBehaviour.Assert(enemy.IsNullOrDead() || oldHp > nowHp);
            // Pauses between rounds before the next check or respawn.
            yield return new WaitForSeconds(2.0f);
        }
        // Sets the time scale back to normal speed for the steps that follow.
        Time.timeScale = 1.0f;
    }

    /// <summary>
    /// Checks that HitBack, Dizzy and Frozen each block the active skill, and that it can be used
    /// again once they expire. Each state's timer is pushed forward by hand instead of being waited
    /// out.
    /// </summary>
    IEnumerator TestActiveSkill()
    {
        bool expectActiveSkillState = true;
        GridManager gridMgr = GridManager.instance;

        JsonTree heros = bPlayer.GetPropController().GetSubJsonTree("hero");
        string heroID = "125";
        JsonTree heroData = GlobalManager.main_actor.GetHeroController().GetHeroByID(heroID);
        Vector3 heroPos = gridMgr.GetGridCenter(0, 0);

        var a = this.StartCoroutine<GameObject>(ObjectBuilder.instance.CreateMonsterAsync(GlobalManager.main_combat_actor, heroData));
        yield return a.coroutine;
        GameObject hero = a.Value;
        hero.SetPosition(heroPos);
        GlobalManager.main_combat_actor.GetFormationController().AddHero(hero);

        XSmartBehaviour.Assert(hero != null);
        CombatController heroCombatCtrl = hero.GetCombatController();
        BehaviorController heroBehaviorCtrl = hero.GetBehaviorController();
        ActiveSkillController heroActiveSkillCtrl = hero.GetActiveSkillController();

        heroBehaviorCtrl.SetBehaviorID("2");

        JsonTree enemyData = null;
        foreach (KeyValuePair<string, object> o in heros)
        {
            enemyData = o.Value as JsonTree;
            break;
        }
        Vector3 enemyPos = gridMgr.GetGridCenter(0, heroData.GetInt("formation_row"));
        a = this.StartCoroutine<GameObject>(ObjectBuilder.instance.CreateMonsterAsync(m_bPlayer, enemyData));
        yield return a.coroutine;
        GameObject enemy = a.Value;
        enemy.SetPosition(enemyPos);
        m_bPlayer.GetFormationController().AddHero(enemy);
        XSmartBehaviour.Assert(enemy != null);
        var enemyCombatCtrl = enemy.GetCombatController();
        enemyCombatCtrl.RestoreHP(true);
        hero.GetBehaviorController().RefreshEnemy(true);

        heroCombatCtrl.FillRage(false);
        // Together with full rage, this flag is what lets IsCanUseActiveSkill return true.
        heroBehaviorCtrl.skill_dist_ready = true;
        XSmartBehaviour.Assert(heroActiveSkillCtrl.IsCanUseActiveSkill() == true);

        // The enemy is passed as the sender of the knock-back. keep_time 3 sets the state's
        // length.
        heroBehaviorCtrl.GotoState("HitBack", JsonTree.Create("keep_time", 3, "distance", 5, "sender", enemy));
        XSmartBehaviour.Assert(heroActiveSkillCtrl.IsCanUseActiveSkill() == false);

        // Adding 3.1 s moves the state past its 3 s keep_time, so the next Update leaves it.
        heroBehaviorCtrl.currentState.AddSeconds(3.1f);
        heroBehaviorCtrl.currentState.Update();
        // After HitBack ends, the hero is expected to switch to the Alert state.
        XSmartBehaviour.Assert(heroBehaviorCtrl.currentStateName == "Alert");

        heroBehaviorCtrl.GotoState("Dizzy", JsonTree.Create("keep_time", 3));
        XSmartBehaviour.Assert(heroActiveSkillCtrl.IsCanUseActiveSkill() == false);

        heroBehaviorCtrl.currentState.AddSeconds(3.1f);
        heroBehaviorCtrl.currentState.Update();
        // Dizzy is updated twice before Frozen is entered, and no state name is checked in
        // between.
        heroBehaviorCtrl.currentState.Update();

        heroBehaviorCtrl.GotoState("Frozen", JsonTree.Create("keep_time", 3));
        XSmartBehaviour.Assert(heroActiveSkillCtrl.IsCanUseActiveSkill() == false);
        heroBehaviorCtrl.currentState.AddSeconds(3.1f);
        heroBehaviorCtrl.currentState.Update();
        // Once Frozen expires, the skill is usable again, matching the state checked before
        // HitBack.
        XSmartBehaviour.Assert(heroActiveSkillCtrl.IsCanUseActiveSkill() == expectActiveSkillState);

        XSmartBehaviour.Assert(heroActiveSkillCtrl.UseActiveSkill() != null);
    }

}
