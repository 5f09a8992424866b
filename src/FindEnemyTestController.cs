/*
 * Builds a battle scene with two 9-by-5 hero formations and checks that target searching through
 * GlobalManager.FindXObjects returns the expected counts and heroes. Test enters the battle state,
 * then CreateHeros places every hero, then TestFindXobject runs its search assertions, and each
 * step waits for the previous coroutine. CreateHeros fills the first formation only with heroes of
 * aPlayer and mixes both masters in the second, so the counts asserted later depend on that
 * layout. Each hero's row, col and stats are derived from its place in the formation, so the min
 * and max filters have known winners.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class FindEnemyTestController : TestControllerBase
{
    /// <summary>
    /// Name of the scene object that both formation head grids are measured from.
    /// </summary>
    private const string MP_SPAWN_POINT = "HeroSpawnPoint";
    /// <summary>
    /// Grid distance along z from the spawn point to the head of the second formation; the first
    /// formation's head is 8 grids out.
    /// </summary>
    private const int BPlayerWaveDist = 18;
    /// <summary>
    /// Formation size: 9 rows by 5 columns, so each formation holds 45 heroes.
    /// </summary>
    private const int FORMATION_LENGTH = 9;
    private const int FORMATION_WIDTH = 5;

    /// <summary>
    /// Hero of aPlayer with order index 1, set by CreateHero and used as the searcher in every
    /// query.
    /// </summary>
    private GameObject aPlayerHero; 
    /// <summary>
    /// Cache for the sp property; it stays null until the spawn point is found.
    /// </summary>
    private GameObject m_sp;

    /// <summary>
    /// Hero configuration ids for the two masters, passed to CreateMonsterAsync as "id".
    /// </summary>
    private string aPlayerHeroID = "100";
    private string bPlayerHeroID = "101";

    /// <summary>
    /// Behavior id given to every created hero.
    /// </summary>
    private string m_ai = "2";

    /// <summary>
    /// Looks the spawn point up by name on first use and caches it; if none is found it logs and
    /// returns null, so the next access searches again.
    /// </summary>
    private GameObject sp
    {
        get
        {
            if ( m_sp != null ) { return m_sp;}

            m_sp = GameObject.Find(MP_SPAWN_POINT);
            if ( m_sp == null )
            {
                GlobalManager.LogError("fail to find hero spawn point ");
                return null;
            }
            return m_sp;
        }
    }


    /// <summary>
    /// Lets the test be started from the component's context menu in the Unity editor.
    /// </summary>
    [ContextMenu("Test")]
    private void __Test()
    {
        StartCoroutine(Test());
    }

	override public IEnumerator Test() 
    {
        yield return StartCoroutine(EnterBatteleState());
        yield return StartCoroutine(CreateHeros());
        yield return StartCoroutine(TestFindXobject());
	}

    /// <summary>
    /// Takes the spawn point's grid cell and moves 8 cells along z; for example, a spawn at (10, 3)
    /// gives the head grid (10, 11).
    /// </summary>
    private int GetAPlayerHeadGrid()
    {
        int gx, gz;
        GridManager.instance.GetGridXZ(sp, out gx, out gz);
        gz += 8;

        int gid = GridManager.instance.ComposeGridID(gx, gz);
        return gid;
    }
    /// <summary>
    /// Same as GetAPlayerHeadGrid but BPlayerWaveDist (18) cells out, so the second formation's
    /// head lies 10 cells past the first's.
    /// </summary>
    private int GetBPlayerHeadGrid()
    {
        int gx, gz;
        GridManager.instance.GetGridXZ(sp, out gx, out gz);
        gz += BPlayerWaveDist;

        int gid = GridManager.instance.ComposeGridID(gx, gz);
        return gid;
    }

    /// <summary>
    /// Returns world positions indexed [row, column] for a formation whose row 0 is centred on
    /// headGrid, with later rows stepping back against the master's forward direction.
    /// </summary>
    private Vector3[,] GetHeroPosList(GameObject master, int headGrid)
    {
        float width = 1.6f;  // a row width
        float length = 1.2f; // a column length

        GridManager gridMgr = GridManager.instance;
        Vector3 worldRight = gridMgr.GetRightDirection(master);
        Vector3 worldForward = gridMgr.GetForwardDirection(master);

        // Column index 0 is the centre, 1 and 2 are one step left and right, 3 and 4 two steps;
        // this order decides which heroes get which "col" value.
        Vector3[,] posList = new Vector3[FORMATION_LENGTH, FORMATION_WIDTH];

        Vector3 grid_center = gridMgr.GetGridCenter(headGrid);

        // Row 0 keeps the grid center's height; only rows 1 and up are snapped to the ground
        // below.
        posList[0, 3] = grid_center - width * worldRight * 2;
        posList[0, 1] = grid_center - width * worldRight;
        posList[0, 0] = grid_center;
        posList[0, 2] = grid_center + width * worldRight;
        posList[0, 4] = grid_center + width * worldRight * 2;

        // Each later row copies the row before it shifted 1.2 units back along forward, so row 8
        // lies 9.6 units behind row 0.
        for ( int i = 1; i < FORMATION_LENGTH; ++i )
        {
            posList[i, 3] = posList[i-1, 3] - length * worldForward;
            posList[i, 1] = posList[i-1, 1] - length * worldForward;
            posList[i, 0] = posList[i-1, 0] - length * worldForward;
            posList[i, 2] = posList[i-1, 2] - length * worldForward;
            posList[i, 4] = posList[i-1, 4] - length * worldForward;

            // Heights are read after the shift so each hero stands on the ground at its own x and
            // z.
            posList[i, 0].y = GlobalManager.GetHeight(posList[i, 0].x, posList[i, 0].z);
            posList[i, 1].y = GlobalManager.GetHeight(posList[i, 1].x, posList[i, 1].z);
            posList[i, 2].y = GlobalManager.GetHeight(posList[i, 2].x, posList[i, 2].z);
            posList[i, 3].y = GlobalManager.GetHeight(posList[i, 3].x, posList[i, 3].z);
            posList[i, 4].y = GlobalManager.GetHeight(posList[i, 4].x, posList[i, 4].z);
        }

        return posList;
    }

    /// <summary>
    /// Creates 90 heroes one at a time, waiting for each, and numbers them in row-major order per
    /// formation so idx = row * 5 + column + 1 (1 to 45).
    /// </summary>
    private IEnumerator CreateHeros()
    {
        Vector3[,] aHeroPosList = GetHeroPosList(aPlayer, GetAPlayerHeadGrid());
        Vector3[,] bHeroPosList = GetHeroPosList(bPlayer, GetBPlayerHeadGrid());

        List<GameObject> heros = new List<GameObject>();

        // First formation: all 45 heroes belong to aPlayer.
        int idx = 1;
        for ( int i = 0; i < FORMATION_LENGTH; ++i ) 
        {
            for ( int j = 0; j < FORMATION_WIDTH; ++j )
            {
                yield return StartCoroutine(CreateHero(aPlayer, aPlayerHeroID, aHeroPosList[i, j], i + 1, j + 1, idx));
                idx++;
            }
        }

        // Second formation: idx restarts at 1, and masters alternate by row so both teams are
        // mixed into the same grid.
        idx = 1;
        for ( int i = 0; i < FORMATION_LENGTH; ++i ) 
        {
            for ( int j = 0; j < FORMATION_WIDTH; ++j )
            {
                // Even rows (0, 2, 4, 6, 8) give columns 1 and 2 to aPlayer, which is 10 heroes;
                // odd rows give columns 0, 3 and 4 to aPlayer, which is 12 more. That makes 22
                // aPlayer and 23 bPlayer heroes here, the mine_num and others_num used later.
                if ( i % 2 == 0 )
                {
                    if ( j == 1 || j == 2 )
                    {
                        yield return StartCoroutine(CreateHero(aPlayer, aPlayerHeroID, bHeroPosList[i, j], i + 1, j + 1, idx));
                    }
                    else
                    {
                        yield return StartCoroutine(CreateHero(bPlayer, bPlayerHeroID, bHeroPosList[i, j], i + 1, j + 1, idx));
                    }
                }
                else
                {
                    if ( j == 1 || j == 2 )
                    {
                        yield return StartCoroutine(CreateHero(bPlayer, bPlayerHeroID, bHeroPosList[i, j], i + 1, j + 1, idx));
                    }
                    else
                    {
                        yield return StartCoroutine(CreateHero(aPlayer, aPlayerHeroID, bHeroPosList[i, j], i + 1, j + 1, idx));
                    }
                }
                idx++;
            }
        }
    }

    /// <summary>
    /// Spawns one hero asynchronously, then places it, faces it along its master's forward and
    /// writes its grid cell, row, col and stats before adding it to the master's formation.
    /// </summary>
    private IEnumerator CreateHero(GameObject master, string heroID, Vector3 pos, int row, int col, int orderIdx)
    {
        // Waits for the asynchronous build; the hero is only read from w.Value after the coroutine
        // finishes.
        Coroutine<GameObject> w = this.StartCoroutine<GameObject>(ObjectBuilder.instance.CreateMonsterAsync(master, JsonTree.Create("id", heroID, "behavior_id", m_ai)));
        yield return w.coroutine;
        GameObject hero = w.Value;

        GridManager grid_mgr = GridManager.instance;
        Vector3 worldRight = grid_mgr.GetRightDirection(master);
        Vector3 worldForward = grid_mgr.GetForwardDirection(master);

        // The position is set before GetGridXZ so the stored init_x and init_z describe the placed
        // cell.
        hero.SetPosition(pos);
        hero.transform.forward = worldForward;

        PropController psCtrl = hero.GetPropController();
        int x, z;
        grid_mgr.GetGridXZ(hero, out x, out z);
        psCtrl.SetInt("init_x", x, false);
        psCtrl.SetInt("init_z", z, false);
        psCtrl.SetInt("row", row, false);
        psCtrl.SetInt("col", col, false);
        // Stats rise with orderIdx: hp = n, max_hp = n + 1, attack and both defenses = n, growth
        // 0. So idx 1 (row 1, col 1) has the lowest of each and idx 45 (row 9, col 5) the highest;
        // hp percent n / (n + 1) also rises, from 1/2 to 45/46.
        psCtrl.SetInt("hp", orderIdx, false);
        psCtrl.SetInt("n_cp.max_hp", orderIdx + 1, true);
        psCtrl.SetInt("n_cp.attack", orderIdx, true);
        psCtrl.SetInt("n_cp_grow.attack", 0, true);
        psCtrl.SetInt("n_cp.physical_defense", orderIdx, true);
        psCtrl.SetInt("n_cp_grow.physical_defense", 0, true);
        psCtrl.SetInt("n_cp.magical_defense", orderIdx, true);
        psCtrl.SetInt("n_cp_grow.magical_defense", 0, true);

        // Appends the order index to the configured name so heroes with the same config get
        // different object names.
        hero.name = psCtrl.GetString("name") + orderIdx;

        master.GetFormationController().AddHero(hero);
        // Only the first formation's idx 1 matches: in the second formation idx 1 sits at row 0,
        // column 0, which goes to bPlayer.
        if ( master == aPlayer && orderIdx == 1 ) { aPlayerHero = hero; }
    }

    /// <summary>
    /// Runs search queries from aPlayerHero and asserts counts and which rows or columns come back;
    /// every query needs CreateHeros to have finished.
    /// </summary>
    private IEnumerator TestFindXobject()
    {
        Debug.Log("begin test findxobject");

        GameObject master = aPlayer; 
        FormationController mine = master.GetFormationController();

        GameObject self = aPlayerHero;
        BehaviorController self_ctrl = self.GetBehaviorController();
        float radius = 1000;

        // Reference object for the DIRECTION queries; the test stops here through the assert if no
        // enemy is found within radius 1000.
        GameObject refObj = GlobalManager.instance.currentBattleState.FindEnemy(self, radius);
        GlobalManager.Assert(refObj != null);

        // i = 0 searches a single row and i = 1 two adjacent rows; for example, i = 1 and near = 3
        // give far = 4 and expect 10 heroes, all with row 3 or 4.
        for ( int i = 0; i < 2; ++i )
        {
            for ( int near = 1; near <= 9; ++near ) 
            {
                int far = near + i;
                // The loop stops once far reaches 9, so single rows 1 to 8 and pairs up to (7, 8)
                // are checked.
                if ( far >= 9 )
                {
                    break;
                }

                FindParam p = new FindParam();
                p.attackerCamp = self.GetCombatController().camp;
                p.refPos = refObj.GetPosition();
                p.attackerPos = self.GetPosition();
                p.num = 0;
                p.self = self;
                p.targetCamp = TARGET_CAMP.ENEMY_AND_SELF_TREAM;
                p.near = near;
                p.far = far;
                p.filter = TARGET_FILTER_TYPE.RANDOM;
                p.distanceType = FindParam.DISTANCES_TYPE.DIRECTION;

                List<GameObject> targets = GlobalManager.instance.FindXObjects(p); 
                // Each row in range is expected to hold 5 heroes, so the expected count is 5 times
                // the number of rows.
                int target_lenth = far - near + 1;
                GlobalManager.Assert( targets.Count == 5*target_lenth );

                foreach ( var t in targets )
                {
                    int row = t.GetPropController().GetInt("row");
                    GlobalManager.Assert(row == near || row == far);
                }
            }
        }
        
        // Picks the single closest hero at distance 5, which becomes the reference point for the
        // LINE queries below.
        FindParam p2 = new FindParam();
        p2.attackerCamp = self.GetCombatController().camp;
        p2.attackerPos = self.GetPosition();
        p2.refPos = refObj.GetPosition();
        p2.num = 1;
        p2.self = self;
        p2.targetCamp = TARGET_CAMP.ENEMY_AND_SELF_TREAM;
        p2.near = 5;
        p2.far = 5;
        p2.filter = TARGET_FILTER_TYPE.CLOSET;
        p2.distanceType = FindParam.DISTANCES_TYPE.DIRECTION;

        List<GameObject> multi_targets = GlobalManager.instance.FindXObjects(p2);
        GlobalManager.Assert(multi_targets.Count == 1);

        GameObject new_ref = multi_targets[0];
        Vector3 new_ref_pos = new_ref.GetPosition();

        // With LINE distance, near and far together are expected to select near * far heroes; for
        // example, near 2 and far 3 expect 6.
        for ( int near = 1; near <= 5; ++near )
        {
            for ( int far = 1; far <= 9; ++far )
            {
                FindParam p3 = new FindParam();
                p3.attackerPos = self.GetPosition();
                p3.attackerCamp = self.GetCombatController().camp;
                p3.refPos = new_ref_pos;
                p3.num = 0;
                p3.self = self;
                p3.targetCamp = TARGET_CAMP.ENEMY_AND_SELF_TREAM;
                p3.near = near;
                p3.far = far;
                p3.filter = TARGET_FILTER_TYPE.RANDOM;
                p3.distanceType = FindParam.DISTANCES_TYPE.LINE;

                List<GameObject> targets = GlobalManager.instance.FindXObjects(p3); 
                GlobalManager.Assert( targets.Count == near*far );
            }
        }

        // 45 heroes lie in the reference formation and 22 of them belong to aPlayer, as laid out
        // in CreateHeros; 45 - 22 = 23 are enemies.
        int all_num = 45;
        int mine_num = 22;
        int others_num = all_num - mine_num;
        int corpse_num = 0;

        FindParam p4 = new FindParam();
        p4.attackerCamp = self.GetCombatController().camp;
        p4.refPos = refObj.GetPosition();
        p4.attackerPos = self.GetPosition();
        p4.num = 0;
        p4.self = self;
        p4.near = 1;
        p4.far = 9;
        p4.filter = TARGET_FILTER_TYPE.RANDOM;
        p4.distanceType = FindParam.DISTANCES_TYPE.DIRECTION;
        // p4 is reused below with only targetCamp changed, so all four camp queries cover the same
        // rows 1 to 9.
        p4.targetCamp = TARGET_CAMP.ENEMY;

        List<GameObject> obj_enemy = GlobalManager.instance.FindXObjects(p4);
        GlobalManager.Assert(obj_enemy.Count == others_num);

        foreach ( var o in obj_enemy )
        {
            GlobalManager.Assert(!mine.IsMyHero(o));
        }

        // Every hero returned for my team must be one of aPlayer's formation heroes.
        p4.targetCamp = TARGET_CAMP.MY_TREAM;
        List<GameObject> obj_mine = GlobalManager.instance.FindXObjects(p4);
        GlobalManager.Assert(obj_mine.Count == mine_num);

        foreach ( var o in obj_mine )
        {
            GlobalManager.Assert(mine.IsMyHero(o) == true);
        }

        // The combined camp must return all 45, containing at least one hero of each side.
        p4.targetCamp = TARGET_CAMP.ENEMY_AND_SELF_TREAM;
        List<GameObject> obj_all = GlobalManager.instance.FindXObjects(p4);
        GlobalManager.Assert(obj_all.Count == all_num);

        bool cmpy_has_enemy = false;
        bool cmpy_has_me = false;
        foreach ( var o in obj_all )
        {
            if ( mine.IsMyHero(o) )
            {
                cmpy_has_me = true;
            }
            else
            {
                cmpy_has_enemy = true;
            }
        }
        GlobalManager.Assert(cmpy_has_enemy);
        GlobalManager.Assert(cmpy_has_me);

        // No hero has died at this point, so the corpse camp is expected to be empty.
        p4.targetCamp = TARGET_CAMP.CORPSE;
        List<GameObject> obj_corpse = GlobalManager.instance.FindXObjects(p4);
        GlobalManager.Assert(obj_corpse.Count == corpse_num);

        FindParam p5 = new FindParam();
        p5.attackerCamp = self.GetCombatController().camp;
        p5.refPos = refObj.GetPosition();
        p5.attackerPos = self.GetPosition();
        p5.self = self;
        p5.targetCamp = TARGET_CAMP.ENEMY_AND_SELF_TREAM;
        p5.near = 1;
        p5.far = 1;
        p5.filter = TARGET_FILTER_TYPE.RANDOM;
        p5.distanceType = FindParam.DISTANCES_TYPE.DIRECTION;

        // num caps the result size: row 1 holds 5 heroes, so asking for 6 is expected to return 5.
        // Queries elsewhere with num 0 expect the full count.
        p5.num = 1;
        List<GameObject> sel_targets = GlobalManager.instance.FindXObjects(p5); 
        GlobalManager.Assert(sel_targets.Count == 1);
        p5.num = 2;
        sel_targets = GlobalManager.instance.FindXObjects(p5); 
        GlobalManager.Assert(sel_targets.Count == 2);
        p5.num = 5;
        sel_targets = GlobalManager.instance.FindXObjects(p5); 
        GlobalManager.Assert(sel_targets.Count == 5);
        p5.num = 6;
        sel_targets = GlobalManager.instance.FindXObjects(p5); 
        GlobalManager.Assert(sel_targets.Count == 5);

        // One-target queries over rows 1 to 9, each filter checked against the stats that
        // CreateHero derived from the order index.
        FindParam p6 = new FindParam();
        p6.attackerCamp = self.GetCombatController().camp;
        p6.refPos = refObj.GetPosition();
        p6.attackerPos = self.GetPosition();
        p6.num = 1;
        p6.self = self;
        p6.targetCamp = TARGET_CAMP.ENEMY_AND_SELF_TREAM;
        p6.near = 1;
        p6.far = 9;
        p6.distanceType = FindParam.DISTANCES_TYPE.DIRECTION;

        // The closest target is expected in row 1 and in the searcher's own column.
        p6.filter = TARGET_FILTER_TYPE.CLOSET;
        List<GameObject> sel_target = GlobalManager.instance.FindXObjects(p6); 
        GlobalManager.Assert(sel_target.Count == 1);
        GlobalManager.Assert(sel_target[0].GetPropController().GetInt("row") == 1);
        GlobalManager.Assert(sel_target[0].GetPropController().GetInt("col") == self.GetPropController().GetInt("col"));

        // Row 9, col 5 holds idx 45, the highest index; the farthest, max-stat and max-percent
        // filters all expect it.
        p6.filter = TARGET_FILTER_TYPE.FARTHEST;
        sel_target = GlobalManager.instance.FindXObjects(p6); 
        GlobalManager.Assert(sel_target.Count == 1);
        GlobalManager.Assert(sel_target[0].GetPropController().GetInt("row") == 9);
        GlobalManager.Assert(sel_target[0].GetPropController().GetInt("col") == 5);

        // Row 1, col 1 holds idx 1 with hp 1, so every minimum filter is expected to pick it.
        p6.filter = TARGET_FILTER_TYPE.MIN_HP;
        sel_target = GlobalManager.instance.FindXObjects(p6); 
        GlobalManager.Assert(sel_target.Count == 1);
        GlobalManager.Assert(sel_target[0].GetPropController().GetInt("row") == 1);
        GlobalManager.Assert(sel_target[0].GetPropController().GetInt("col") == 1);

        p6.filter = TARGET_FILTER_TYPE.MAX_HP;
        sel_target = GlobalManager.instance.FindXObjects(p6); 
        GlobalManager.Assert(sel_target.Count == 1);
        GlobalManager.Assert(sel_target[0].GetPropController().GetInt("row") == 9);
        GlobalManager.Assert(sel_target[0].GetPropController().GetInt("col") == 5);

        p6.filter = TARGET_FILTER_TYPE.MIN_MAX_HP;
        sel_target = GlobalManager.instance.FindXObjects(p6); 
        GlobalManager.Assert(sel_target.Count == 1);
        GlobalManager.Assert(sel_target[0].GetPropController().GetInt("row") == 1);
        GlobalManager.Assert(sel_target[0].GetPropController().GetInt("col") == 1);

        p6.filter = TARGET_FILTER_TYPE.MAX_MAX_HP;
        sel_target = GlobalManager.instance.FindXObjects(p6); 
        GlobalManager.Assert(sel_target.Count == 1);
        GlobalManager.Assert(sel_target[0].GetPropController().GetInt("row") == 9);
        GlobalManager.Assert(sel_target[0].GetPropController().GetInt("col") == 5);

        p6.filter = TARGET_FILTER_TYPE.MAX_ATTACK;
        sel_target = GlobalManager.instance.FindXObjects(p6); 
        GlobalManager.Assert(sel_target.Count == 1);
        GlobalManager.Assert(sel_target[0].GetPropController().GetInt("row") == 9);
        GlobalManager.Assert(sel_target[0].GetPropController().GetInt("col") == 5);

        // Percent filters compare hp / max_hp: idx 1 gives 1/2, the lowest, and idx 45 gives
        // 45/46, the highest.
        p6.filter = TARGET_FILTER_TYPE.MIN_HP_PERCENT;
        sel_target = GlobalManager.instance.FindXObjects(p6);
        GlobalManager.Assert(sel_target.Count == 1);
        GlobalManager.Assert(sel_target[0].GetPropController().GetInt("row") == 1);
        GlobalManager.Assert(sel_target[0].GetPropController().GetInt("col") == 1);

        p6.filter = TARGET_FILTER_TYPE.MAX_HP_PERCENT;
        sel_target = GlobalManager.instance.FindXObjects(p6);
        GlobalManager.Assert(sel_target.Count == 1);
        GlobalManager.Assert(sel_target[0].GetPropController().GetInt("row") == 9);
        GlobalManager.Assert(sel_target[0].GetPropController().GetInt("col") == 5);

        p6.filter = TARGET_FILTER_TYPE.MIN_PHYSICAL_DEFENSE;
        sel_target = GlobalManager.instance.FindXObjects(p6);
        GlobalManager.Assert(sel_target.Count == 1);
        GlobalManager.Assert(sel_target[0].GetPropController().GetInt("row") == 1);
        GlobalManager.Assert(sel_target[0].GetPropController().GetInt("col") == 1);

        p6.filter = TARGET_FILTER_TYPE.MAX_PHYSICAL_DEFENSE;
        sel_target = GlobalManager.instance.FindXObjects(p6);
        GlobalManager.Assert(sel_target.Count == 1);
        GlobalManager.Assert(sel_target[0].GetPropController().GetInt("row") == 9);
        GlobalManager.Assert(sel_target[0].GetPropController().GetInt("col") == 5);

        p6.filter = TARGET_FILTER_TYPE.MIN_MAGICAL_DEFENSE;
        sel_target = GlobalManager.instance.FindXObjects(p6);
        GlobalManager.Assert(sel_target.Count == 1);
        GlobalManager.Assert(sel_target[0].GetPropController().GetInt("row") == 1);
        GlobalManager.Assert(sel_target[0].GetPropController().GetInt("col") == 1);

        p6.filter = TARGET_FILTER_TYPE.MAX_MAGICAL_DEFENSE;
        sel_target = GlobalManager.instance.FindXObjects(p6);
        GlobalManager.Assert(sel_target.Count == 1);
        GlobalManager.Assert(sel_target[0].GetPropController().GetInt("row") == 9);
        GlobalManager.Assert(sel_target[0].GetPropController().GetInt("col") == 5);

        // This filter only checks the row, expecting the last row 9.
        p6.filter = TARGET_FILTER_TYPE.TREAM_ATTACKER_DIR_MAX_Z;
        sel_target = GlobalManager.instance.FindXObjects(p6);
        GlobalManager.Assert(sel_target.Count == 1);
        GlobalManager.Assert(sel_target[0].GetPropController().GetInt("row") == 9);

        // All 45 heroes of the first formation plus the 22 aPlayer heroes in the second give 67;
        // near and far keep FindParam's defaults here.
        int my_num = 67;
        FindParam p7 = new FindParam();
        p7.attackerCamp = self.GetCombatController().camp;
        p7.refPos = refObj.GetPosition();
        p7.attackerPos = self.GetPosition();
        p7.num = 0;
        p7.self = self;
        p7.targetCamp = TARGET_CAMP.MY_TREAM;
        p7.filter = TARGET_FILTER_TYPE.RANDOM;
        p7.distanceType = FindParam.DISTANCES_TYPE.DIRECTION;

        // Leaving out the searcher itself must remove exactly one hero, giving 66.
        p7.includeSelf = true;
        List<GameObject> me_list = GlobalManager.instance.FindXObjects(p7);
        GlobalManager.Assert(me_list.Count == my_num);
        p7.includeSelf = false;
        me_list = GlobalManager.instance.FindXObjects(p7);
        GlobalManager.Assert(me_list.Count == my_num - 1);

        Debug.Log("test findxobject finish");

        yield return 0;
    }
} // class 
