/*
 * Shared setup for the test controllers. EnterBatteleState starts a "combat_test" battle between
 * the main actor and a b player built once by cloning it. CreateAHero and CreateBHero spawn each
 * side's first listed hero unless one is already alive. DoDamage and DoHeal build the attacker
 * context from its props and apply the hit directly to the target. Read bPlayer only after the
 * battle has started, since it comes from the current battle state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TestControllerBase : XActorBehaviour
{
    protected GameObject m_aHero;
    protected GameObject m_bPlayer;
    protected GameObject m_bHero;
    protected PropController m_psCtrl;
    protected List<GameObject> m_bHeros = new List<GameObject>();

    void Awake()
    {
        // Hero data for CreateAHero is read from this cached controller.
        m_psCtrl = gameObject.GetPropController();
    }

    public GameObject aPlayer{
        get { return GlobalManager.main_actor; }

    }

    public GameObject bPlayer
    {
        // Only valid while a battle is running, because it reads the current battle state.
        get { return GlobalManager.instance.currentBattleState.GetBPlayer(); }
    }


    protected IEnumerator EnterBatteleState()
    {
        JsonTree ps = new JsonTree();
        ps.SetObject("a_player", GlobalManager.main_actor);
        // Must run before b_player is set, or the parameter would still be null on the first call.
        InitBPlayer();
        ps.SetObject("b_player", m_bPlayer);
        yield return StartCoroutine(GlobalManager.instance.StartBattleAsync("combat_test", ps));
    }

    private void InitBPlayer()
    {
        if (m_bPlayer == null)
        {
            JsonTree enemy = new JsonTree();
            enemy = GlobalManager.main_actor.GetPropController().__GetJsonTree().Clone();
            // The clone gets a fresh uid and a "_clone" name suffix, so the two sides can be told
            // apart.
            enemy.SetString("uid", LocalUIDGenerator.NextUID());
            enemy.SetString("name", enemy.GetString("name") + "_clone");
            // Built only once per controller and kept with DONT_DELETE, so later battles reuse the
            // same b player.
            m_bPlayer = ObjectBuilder.CreateEmptyActor(ACTOR_LIFE.DONT_DELETE, enemy);
        }
    }

    protected IEnumerator CreateAHero()
    {
        if (!m_aHero.IsNullOrDead())
            yield break;

        JsonTree heros = m_psCtrl.GetSubJsonTree("hero");
        JsonTree hero_data = null;
        // Uses only the first entry of the hero data; leaves hero_data null if there are no
        // entries.
        foreach (KeyValuePair<string, object> o in heros)
        {
            hero_data = o.Value as JsonTree;
            break;
        }

        var a = this.StartCoroutine<GameObject>(ObjectBuilder.instance.CreateXObjectAsync(gameObject, hero_data));
        yield return a.coroutine;
        m_aHero = a.Value;
        aPlayer.GetFormationController().AddHero(m_aHero);
    }

    protected IEnumerator CreateBHero()
    {
        if (!m_bHero.IsNullOrDead())
            yield break;

        JsonTree heros = GameObjectComponentEx.GetPropController(bPlayer).GetSubJsonTree("hero");
        JsonTree hero_data = null;
        foreach (KeyValuePair<string, object> o in heros)
        {
            hero_data = o.Value as JsonTree;
            break;
        }
        var a = this.StartCoroutine<GameObject>(ObjectBuilder.instance.CreateXObjectAsync(gameObject, hero_data));
        yield return a.coroutine;
        m_bHero = a.Value;
        bPlayer.GetFormationController().AddHero(m_bHero);
        yield break;
    }

    protected static DamageCalResult DoDamage(GameObject a, GameObject b, float depth, DAMAGE_TYPE damageType, JsonTree skillProp)
    {
        var c = a.GetPropController();
        // Only damageType separates this context from the heal context below. Level, camp, e_cp
        // and naked cp all come from the attacker.
        DamageContext d = new DamageContext
        {
            attacker = a,
            attackerEcp = c.GetSubJsonTree("e_cp"),
            attackerEcpPercent = a.GetPropController().GetSubJsonTree("e_cp_p"),
            attackerID = c.GetString("id"),
            attackerLevel = c.GetInt("level"),
            attackerNcp = a.GetCombatController().GetNakedCp(),
            camp = c.GetString("camp"),
            damageType = damageType,
            skillProp = skillProp,
        };
        return CombatController.DoDamage(b, d, depth);
    }

    protected static void DoHeal(GameObject a, GameObject b, float depth, JsonTree skillProp)
    {
        var c = a.GetPropController();
        HealContext d = new HealContext
        {
            attacker = a,
            attackerEcp = c.GetSubJsonTree("e_cp"),
            attackerEcpPercent = a.GetPropController().GetSubJsonTree("e_cp_p"),
            attackerID = c.GetString("id"),
            attackerLevel = c.GetInt("level"),
            attackerNcp = a.GetCombatController().GetNakedCp(),
            camp = c.GetString("camp"),
            skillProp = skillProp,
        };
        CombatController.DoHeal(b, d, depth);
    }

    protected IEnumerator WaitForNextFrame()
    {
        // Yields each frame until Time.frameCount changes, then waits once more for the end of
        // that new frame.
        int frameNo = Time.frameCount;
        while (true)
        {
            int cur_frame = Time.frameCount;
            //等到下一帧
            if (cur_frame == frameNo)
            {                
                yield return 0;
            }
            else
            {
                yield return new WaitForEndOfFrame();
                yield break;
            }
        }        
    }
}
