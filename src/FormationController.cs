/*
 * Holds one camp's heroes as a formation of seven rows by three columns. The formation is laid out
 * on the grid from a head cell and extends backward along the camp's forward direction.
 * InitFormation copies the hero list, places each hero through Lineup, stores each hero's cell in
 * init_x and init_z, and caches the facing vectors. After that, SmartUpdate runs each hero's
 * thinking every tick, records deaths and drops null entries. Front/rear, death-count and
 * direction queries read that list, and FindPositionInFormation combines the rear hero with init_x
 * to pick a cell.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using DG.Tweening;

/// <summary>
/// 1v6时每个英雄OnStart需要知道每个英雄在哪当时它的化身只有在1v6中有，而AI/游戏逻辑肯定有这个需求
/// 一定要注意，单挑，camp_pvp是特殊情况，请自动脑补。
/// 最后. 晚了此坑已经埋下，将只能错就错容忍到最后：）但npc死的时候我们不要再遍历heros本身了纯查top10agent好点。
/// </summary>
public class FormationController : XActorBehaviour, IEnumerable, IEnumerable<GameObject>
{
    /// <summary>
    /// Spacing in world units: between columns along the right vector, and between rows backward
    /// along the forward vector.
    /// </summary>
    private const float x_span = 1.6f;
    private const float z_span = 1.2f;

    /// <summary>
    /// Number of rows. formation_row values above it are clamped to the last row.
    /// </summary>
    public static int FORMATION_LENGTH = 7;

    /// <summary>
    /// Kept sorted by formation_row and then formation_col, with null entries last. GetHero(int)
    /// and __SetHero index into this order.
    /// </summary>
    private List<GameObject> m_heros = new List<GameObject>();  //该阵营中的最初阵型
       
    /// <summary>
    /// Scratch list for null entries found during an update. They are removed after the loop, so
    /// m_heros is not changed mid-iteration.
    /// </summary>
    private List<GameObject> m_toDel = new List<GameObject>();

    /// <summary>
    /// Set to the list length by InitFormation and raised by AddHero. It is not lowered when
    /// entries are removed, so it can exceed Count.
    /// </summary>
    private int m_heroCount;

    private Vector3 m_forwardDirection;
    private Vector3 m_rightDirection;

    /// <summary>
    /// Deaths are recorded by uid, so a hero seen dead on many ticks is counted once.
    /// </summary>
    private List<string> m_dieHeroUIDs = new List<string>();                // 缓存死亡的英雄
    private List<string> m_dieMainHeroUIDs = new List<string>();            // 缓存死亡的主将
   
    #region Implement IEnumerable (non-generic)
    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
    #endregion

    /// <summary>
    /// Starts the periodic SmartUpdate that drives hero thinking.
    /// </summary>
    protected override void OnStart()
    {
        base.OnStart();

        StartSmartUpdate();
    }

    //根据包含注册的英雄的容器为阵法布局为基础，计算出阵型中的每一个位置
    //head_grid 是本阵营的头位置
    /* 排列阵型
    *	头累位置 0 1 2 组成液第一排
    *
    *					3 4 5 6 
    *					2 0 0 1
    *					0 0 0 0
    **/        
    public static void Lineup( GameObject master, bool head,  GameObject sp, List<GameObject> heros )
    {
        // When head is false, the spawn point is the back of the formation. The head cell is then
        // FORMATION_LENGTH-1 rows further along the attack direction; for example, spawn z=10 with
        // dir=-1 gives head z=4.
        int head_grid = -1;

        if(head)
        {
            head_grid = GridManager.instance.GetGridID( sp );
        }
        else
        {
            int x,z;
            GridManager.instance.GetGridXZ( sp, out x, out z );
            int dir = GlobalManager.GetCampAttackDirFactor( master );
            z += (FORMATION_LENGTH - 1) * dir;
            head_grid = GridManager.instance.ComposeGridID( x, z );
        }

        Lineup( master, head_grid, heros );
    }

    /// <summary>
    /// Builds a 7x3 table of world positions anchored at head_grid's center: column 0 is the
    /// center, column 1 is to the right, column 2 is to the left, and each later row is z_span
    /// further back. Heroes are sorted and then dealt into their own formation_row. Extra heroes in
    /// a cell are pushed back a row. Finally each hero is moved, faced forward and has its grid
    /// cell stored in init_x and init_z.
    /// </summary>
    public static void Lineup( GameObject master, int head_grid,  List<GameObject> heros )
    {
		GridManager gridMgr = GridManager.instance;
		// Right is taken from the main combat actor, while forward is taken from master.
		Vector3 rightDir = gridMgr.GetRightDirection( GlobalManager.main_combat_actor );
		Vector3 forwardDir = gridMgr.GetForwardDirection( master );
		Vector3[,] grid_pos_table = new Vector3[FORMATION_LENGTH,3];
        Vector3 grid_center = gridMgr.GetGridCenter(head_grid);

		grid_pos_table[0,2] = grid_center - x_span * rightDir;
		grid_pos_table[0,0] = grid_center;
		grid_pos_table[0,1] = grid_center + x_span * rightDir;

        for( int j = 1; j < FORMATION_LENGTH; ++j )
        {
			grid_pos_table[j,2] = grid_pos_table[j-1,2] -  z_span * forwardDir;
			grid_pos_table[j,0] = grid_pos_table[j-1,0] -  z_span * forwardDir;
			grid_pos_table[j,1] = grid_pos_table[j-1,1] -  z_span * forwardDir;
			// Positions behind the head get their height re-sampled from the terrain. Row 0 keeps
			// the head center's height.
			grid_pos_table[j,0].y = GlobalManager.GetHeight( grid_pos_table[j,0].x, grid_pos_table[j,0].z);
            grid_pos_table[j,1].y = GlobalManager.GetHeight( grid_pos_table[j,1].x, grid_pos_table[j,1].z);
            grid_pos_table[j,2].y = GlobalManager.GetHeight( grid_pos_table[j,2].x, grid_pos_table[j,2].z);
        }
            
        FormationPos[,] formats = new FormationPos[FORMATION_LENGTH,3];
        for( int j=0;j<FORMATION_LENGTH; ++j )
        {
            for( int i=0;i<3;++i )
            {
                formats[j,i] = new FormationPos();
            }
        }
            
        // n counts the heroes placed so far, so columns cycle 0,1,2 by position in the sorted
        // list, not by formation_col.
        int n = 0;
        int m = 0;
        SortHeros( heros );

        for( int k=0;k<heros.Count;k++)
        {
            GameObject go = heros[k];
            m = go.GetPropController().GetInt( "formation_row" );
            // Rows are 1-based. Rows above FORMATION_LENGTH go to the last row, and m-- then turns
            // the row into an index; for example, formation_row 9 becomes 7 and then index 6.
            if( m > FORMATION_LENGTH )
			{
				m = FORMATION_LENGTH;
			}
            m--;
            FormationPos pos = formats[m,n%3];
            pos.AddGameObject( go );
            n++;
        }

        // re distribute 	
        m = 0;       
        // Rows are drained front to back, so overflow cascades: three heroes in cell [0,0] end up
        // one each in rows 0, 1 and 2. The last row is not drained, so extras there stay stacked
        // in one cell.
        while( m < FORMATION_LENGTH - 1)
        {
            n = 0;
            while ( n <3 )
            {
                FormationPos pos = formats[m,n];
                // 多出的英雄顺延到下一排
                while ( pos.gos !=null && pos.gos.Count > 1)
                {
                    // The earliest-added hero is moved back, so the last one added keeps the cell.
                    GameObject go = pos.gos[0];
                    pos.gos.RemoveAt(0);
                    FormationPos npos = formats[m+1,n];
                    npos.AddGameObject( go );
                }
                n++;
            }
            m++;
        }
        // 先写一个傻逼方法在布局的时候init grid了
        m = 0;
        while( m <FORMATION_LENGTH )
        {
            n = 0;
            while( n < 3 ) 
            {
                FormationPos pos = formats[m,n];
                if( pos.gos == null )
                {
                    n++;
                    continue;
                }
                foreach( var go in pos.gos )
                {
                    // 移动过时的主将之间的布局
					GameObjectEx.SetPosition( go, grid_pos_table[m,n] );
                    go.transform.forward = forwardDir;

                    // 记住目前的位置
                    PropController pc = go.GetPropController();
                    int x, z;
                    // The cell is read after the move, so init_x and init_z reflect the placed
                    // position.
                    gridMgr.GetGridXZ( go, out x, out z );
                    pc.SetInt("init_x", x, false );
                    pc.SetInt("init_z", z, false );
                }
                n++;
            }
            m++;
        }
    }

    /// <summary>
    /// Uses the same head-cell rule as the static Lineup overload, with the attack direction taken
    /// from this formation's own object.
    /// </summary>
    public void InitFormation(bool head, GameObject spawn_point, List<GameObject> heros )
    {
        //根据是否是head和出生点的位置计算出head_grid
        if(head)
        {
            InitFormation( GridManager.instance.GetGridID( spawn_point ), heros );
            
        }
        else
        {
            int x, z;
            GridManager.instance.GetGridXZ( spawn_point, out x, out z);
            int dir = GlobalManager.GetCampAttackDirFactor(base.gameObject);
            z += (FORMATION_LENGTH - 1) * dir;
            InitFormation( GridManager.instance.ComposeGridID(x,z), heros );
            
        }
    }

    //初始化阵型
    public void InitFormation( int head_grid, List<GameObject> heros )
    {
        // Resets the hero list and the death records, so all counts restart from the given list,
        // and HeroCount becomes its length.
        m_heros.Clear();
        m_dieHeroUIDs.Clear();
        m_dieMainHeroUIDs.Clear();
        m_heroCount = heros.Count;

        string camp    = base.gameObject.GetPropController().GetString("camp");

        for(int i = 0; i < heros.Count; ++i )
        {
			GameObject go  = heros[i];
            m_heros.Add( go );
        }
                    
        // Lineup sorts m_heros in place before placing the heroes.
        Lineup( base.gameObject, head_grid, m_heros );

		// The facing vectors are cached here and returned by GetForwardDirection and
		// GetRightDirection until the next InitFormation.
		m_forwardDirection = GridManager.instance.GetForwardDirection( base.gameObject );
		m_rightDirection   = GridManager.instance.GetRightDirection( base.gameObject );

        // 排序，让站在后排的先上车
        SortHeros(m_heros);
    }

    //根据最后排的英雄计算出该英雄在阵型中应站的格子
    public int FindPositionInFormation( GameObject hero )
    {
        // The column comes from the hero's init_x, and the row comes from the rear hero: z = rear
        // z + (rear_row - row) * dir. For example, a rear hero at z=3 in row 5, with this hero in
        // row 2 and dir=1, gives z=6. With no living rear hero, or when this hero is the rear one,
        // the hero's current cell is returned. An unknown cell, or one the hero can enter, is
        // returned as is; otherwise a nearby empty cell is searched for.
        GridManager gridMgr = GridManager.instance;
        int row = hero.GetPropController().GetInt("formation_row");
        GameObject rear_hero = GetRearHero();
        if( rear_hero == null || rear_hero == hero )
            return GridManager.instance.GetGridID( hero );

        int dir = GlobalManager.GetCampAttackDirFactor( hero );
        int x, z;
        GridManager.instance.GetGridXZ( rear_hero, out x, out z );
        int rear_row = rear_hero.GetPropController().GetInt("formation_row");
        z += (rear_row - row) * dir;
        int init_x = hero.GetPropController().GetInt("init_x");
        GridInfo info = gridMgr.GetGridInfo( init_x, z );
        if( info == null )
            return gridMgr.ComposeGridID( init_x, z );
        if( info.CanComeIn( hero ) )
            return gridMgr.ComposeGridID( init_x, z );
        return gridMgr.FindEmptyGridNearby( hero, init_x, z, false );
    }

    //整个阵型朝某方向移动一段距离
    public void Move( Vector3 direction, float distance )
    {
        // Each hero's target is offset from its own current position, so the shape is kept. The
        // move is issued through the behavior controller rather than set directly.
        foreach( GameObject hero in m_heros )
        {
            BehaviorController bc = hero.GetBehaviorController();
            Vector3 target = hero.transform.position + direction * distance;
            bc.MoveTo( target );
        }
    }

    #region Implement IEnumerable
    /// <summary>
    /// Null entries are skipped, so enumeration can yield fewer items than Count.
    /// </summary>
    public IEnumerator<GameObject> GetEnumerator()
    {
        foreach( GameObject o in m_heros)
        {
            if( o == null )continue;
            yield return o;
        }
    }
    #endregion

    /// <summary>
    /// 阵型中的英雄数量
    /// </summary>
    public int Count    { get { return m_heros.Count; } }

    /// <summary>
    /// 英雄总数，包含召唤物。
    /// </summary>
    public int HeroCount { get { return m_heroCount; } }

    public GameObject GetHero( int k)
    {
        // Indexes at or past Count return null, and an entry itself may also be null.
        if( k >= Count )return null;
        return m_heros[k];
    }

	/// <summary>
	/// Returns the first hero whose id property matches, or null.
	/// </summary>
	public GameObject GetHero( string heroID )
	{
		foreach( GameObject go in m_heros )
		{
			if( go != null && go.GetPropController().GetString( "id" ) == heroID)
				return go;
		}
		return null;
	}

    /// <summary>
    /// Replaces the entry at pos, which must be a valid index. If an old hero was there, the new
    /// one takes its position and rotation. HeroCount is left unchanged.
    /// </summary>
    public void __SetHero(int pos, GameObject hero)
    {
        GameObject old = m_heros[pos];
        m_heros[pos] = hero;
        if(old!=null)
        {
            hero.transform.position = old.transform.position;
           
            hero.transform.rotation = old.transform.rotation;
        }
    }

    /// <summary>
    /// Returns the live list itself, so any changes the caller makes alter the formation.
    /// </summary>
    public List<GameObject> GetHeros()
    {
        return m_heros;
    }

    // 主将: the hero leading this formation
    public GameObject mainHero { get; private set; }

    public void SetMainHero(GameObject hero)
    {
        mainHero = hero;
    }

    protected override void OnFrameUpdate()
    {
    }

    /// <summary>
    /// Each smart tick runs the full batch update. OnFrameUpdate does nothing.
    /// </summary>
    protected override void SmartUpdate()
    {
        __UpdateStateImmediately();
    }

    /// <summary>
    /// 并不incremental update，尽快批处理完所有hero.thinking，制造出OnStart()OnLateStart()可见的错觉.
    /// </summary>
    public void __UpdateStateImmediately()
    {
        // 英雄思考
        for( int i = 0; i < m_heros.Count; ++i )
        {
			// In each tick a hero first thinks, is then recorded if it has died, and then tries
			// its active skill.
			GameObject hero = m_heros[i];
			if( hero != null )
			{
				hero.GetBehaviorController().Think();
                if(hero.IsDead())
                    AddDeadHero(hero);
                hero.GetActiveSkillController().CheckAndUseActiveSkill();
            }
			else
			{
				// Null entries are only collected here, because removing them while indexing would
				// skip the next hero.
				m_toDel.Add( hero );
			}
		}
        
        for( int i = 0; i < m_toDel.Count; i ++ )
        {
            // Remove deletes one null per call, once for each null collected.
            m_heros.Remove(m_toDel[i]);
		}
		m_toDel.Clear();
    }

    //得到最后排的一个英雄
    public GameObject GetRearHero()
    {
        // Multiplying z by the attack direction makes a smaller value mean further back for either
        // camp. The smallest value wins, and on a tie the earlier hero in the list is kept. Null
        // and dead heroes are ignored, so a null result means no hero is alive.
        GridManager gridMgr = GridManager.instance;
        int dir = GlobalManager.GetCampAttackDirFactor(gameObject);
        int rear_row = int.MaxValue;
        GameObject rear_hero = null;

        foreach (var hero in m_heros)
        {
            if (hero == null || hero.IsDead()) continue;
            int x, z;
            gridMgr.GetGridXZ(hero, out x, out z);
            z *= dir;
            if( z < rear_row )
            {
                rear_hero = hero;
                rear_row = z;
            }
        }

        return rear_hero;
    }

    //得到最前排的英雄
    public GameObject GetFrontHero()
    {
        // Mirror of GetRearHero: the largest direction-scaled z wins.
        GridManager gridMgr = GridManager.instance;
        int dir = GlobalManager.GetCampAttackDirFactor(gameObject);
        int rear_row = int.MinValue;
        GameObject rear_hero = null;

        foreach (var hero in m_heros)
        {
            if (hero == null || hero.IsDead()) continue;
            int x, z;
            gridMgr.GetGridXZ(hero, out x, out z);
            z *= dir;
            if( z > rear_row )
            {
                rear_hero = hero;
                rear_row = z;
            }
        }

        return rear_hero;
    }

	//得到本阵营的面向
	public Vector3 GetForwardDirection()
	{
		return m_forwardDirection;
	}

	//得到阵营中特定的英雄的面向
	public Vector3 GetForwardDirection(GameObject hero)
	{		
        // A hero not in this list is treated as being on the other side and gets the reversed
        // facing.
        if( m_heros.Any( o => o == hero))
            return m_forwardDirection;
        else 
            return -m_forwardDirection;
	}

	public Vector3 GetRightDirection()
	{
		return m_rightDirection;
	}

	/// <summary>
	/// Compares camp properties, so it returns true for any object of the same camp, whether or not
	/// it is listed here.
	/// </summary>
	public bool IsMyHero( GameObject go )
	{
		string camp    = base.gameObject.GetPropController().GetString("camp");
		string go_camp = go.GetPropController().GetString("camp");
		return camp == go_camp;
	}

	/// <summary>
	/// When isIncludeSummonMonster is false, living summons are skipped, so a formation left with
	/// only summons reports true. An empty or all-null list also reports true.
	/// </summary>
	public bool IsAllDead(bool isIncludeSummonMonster )
	{
		bool hasLivingHero = false;
		
        foreach (var hero in m_heros)
        {
			if( hero != null && !hero.IsDead() )
            {
                if (!isIncludeSummonMonster && hero.IsSummonMonster())
                    continue;

                hasLivingHero = true;
                break;
            }
        }

        return !hasLivingHero;
    }

    /// <summary>
    /// 获取阵营中已死亡的主将数量(不包括召唤物)
    /// </summary>
    public int GetMainHeroDeadCount()
    {
        // Reads only deaths already recorded. It does not rescan like GetDeadCount, so it can lag
        // until the next update.
        return m_dieMainHeroUIDs.Count;
    }
    /// <summary>
    /// Records the uid once in the all-dead list and, unless is_summon is set, once in the
    /// main-hero list.
    /// </summary>
    private void AddDeadHero(GameObject go)
    {
        PropController pc = go.GetPropController();
        string uid = pc.GetString("uid");
        if (!m_dieHeroUIDs.Contains(uid))
            m_dieHeroUIDs.Add(uid);
        if (!pc.GetBool("is_summon") && !m_dieMainHeroUIDs.Contains(uid))
            m_dieMainHeroUIDs.Add(uid);
    }

    /// <summary>
    /// 获取阵营中已死亡的英雄数量(包括召唤物)
    /// </summary>
	public int GetDeadCount()
	{
        // Rescans first, so deaths since the last update are included. Heroes later removed from
        // the list still count through their recorded uid.
        foreach (var hero in m_heros)
        {
            if (hero != null && hero.IsDead())
                AddDeadHero(hero);
        }

		return m_dieHeroUIDs.Count;
	}

    /// <summary>
    /// 获取阵营中当前存活的英雄数量
    /// </summary>
    public int GetCurLivingHeroCount()
    {
        // HeroCount includes heroes added through AddHero, and GetDeadCount includes summons.
        return HeroCount - GetDeadCount();
    }

    /// <summary>
    /// 批量添加英雄，慎用，sp is still dumb, so you muts call InitFormation() to rebuild formation
    /// after you add a bunch of heros.
    /// Only be used for composite actor.
    /// </summary>
    public void AddHero(GameObject go)
    {
        // Adds the hero and re-sorts, but does not place it, so its position stays stale until
        // InitFormation runs again.
        m_heros.Add(go);
        m_heroCount++;

        SortHeros(m_heros);
    }

    /// <summary>
    /// 清除Formation中的英雄列表。
    /// </summary>
    public void ClearHeros()
    {
		// Only the list is emptied. HeroCount and the death records keep their values.
		m_heros.Clear();
    }

    /// <summary>
    /// The win or lose sound depends on whether this object is the battle's A player. Dead or
    /// sleeping heroes go to CombatOver and the others go to Happy. The camera then closes up on
    /// the front living hero and calls complete_handler when it finishes; with no living hero, the
    /// handler is called at once with an empty event.
    /// </summary>
    public void PlayWinAnimation(CsCallbackFunc complete_handler)
    {
		if( this.gameObject == GlobalManager.instance.currentBattleState.GetAPlayer() )
			UIMgr.instance.PlaySound( "sound/ui_battle_win" );
		else 
			UIMgr.instance.PlaySound( "sound/ui_battle_lose" );

		GameObject lastHero = GetFrontHero();
        foreach( var hero in m_heros )
        {
            if( hero == null )continue;
            if(hero.IsDeadOrSleeping())
                hero.GetBehaviorController().GotoState("CombatOver");
            else
                hero.GetBehaviorController().GotoState("Happy");

            string curState = hero.GetBehaviorController().currentStateName;
            // A hero may also report Death after the switch, and that state is accepted.
            GlobalManager.Assert( curState =="Happy" || curState == "CombatOver" || curState == "Death");
        }

        if (lastHero != null)
            Camera.main.GetComponent<CameraController>().GotoState("Closeup", JsonTree.Create(
                "target", lastHero,
                "can_transfer", false,
                "on_complete", complete_handler
            ));
        else
		{
			if( complete_handler != null )
				complete_handler( XEvent.Empty );
		}
    }


    public void GotoState(string stateName)
    {
        GotoState( stateName, new JsonTree() );
    }

    /// <summary>
    /// Every non-null hero is given the same cfg object.
    /// </summary>
    public void GotoState(string stateName, JsonTree cfg)
    {
        foreach( var hero in m_heros)
        {
            if(hero != null)
				hero.GetBehaviorController().GotoState(stateName, cfg);
        }
    }

    public void StartStateSkillObj()
    {
    	foreach( var hero in m_heros)
        {
        	if( hero != null )
        		GameObjectComponentManager.GetCombatController( hero ).StartStateSkill();
        }
    }

    /// <summary>
    /// Returns its argument unchanged.
    /// </summary>
    public bool SetTeamAutoUseActiveSkill( bool isAuto )
    {
        foreach(GameObject hero in m_heros)
        {
            if( hero != null )
                hero.GetBehaviorController().SetAutoUseActiveSkill(isAuto);
        }
        return isAuto;
    }
    /// <summary>
    /// 如果全部为true返回true，在1v6时，只判断自己的英雄(也就是除去假人）
    /// </summary>
    /// <returns></returns>
    public bool IsTeamAutoUseActiveSkill()
    {
        // Returns false at the first non-null hero without auto skill. The assert expects no
        // earlier hero to have had it on, so a team is expected to be all on or all off. An empty
        // or all-null list returns true.
        bool haveHero = false;
        foreach(GameObject hero in m_heros)
        {
            if (hero != null)
            {
                if (!hero.GetBehaviorController().isAutoUseActiveSkill)
                {
                    GlobalManager.Assert(haveHero == false);
                    return false;
                }
                else
                {
                    haveHero = true;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// One cell of the layout table. gos stays null until the first hero is added, which is why
    /// Lineup checks it for null.
    /// </summary>
    class FormationPos
    {
        public List<UnityEngine.GameObject> gos;
        public FormationPos(){}
        
        public void AddGameObject( GameObject go )
        {
            if( gos == null )
            {
                gos = new List<UnityEngine.GameObject>();
            }
            gos.Add( go );
        }
    }

        
    //有些地方（包括对象池）使用了直接比较位置，不如就先正适应它！
    //按阵型排序，前排优先
    public static void SortHeros( List<GameObject> heros )
    {
        // Orders by formation_row ascending, then by formation_col ascending, with nulls last; for
        // example, row 1 col 2 sorts before row 2 col 0.
        heros.Sort((x, y) =>
        {
            if (x == null && y == null)
                return 0;
            if (x == null && y != null)
                return 1;
            if (x != null && y == null)
                return -1;
            int x_row = x.GetPropController().GetInt("formation_row");
            int x_col = x.GetPropController().GetInt("formation_col");
            int y_row = y.GetPropController().GetInt("formation_row");
            int y_col = y.GetPropController().GetInt("formation_col");
            if (x_row < y_row) return -1;
            if (x_row == y_row) return x_col.CompareTo(y_col);
            else return 1;
        });
    }

    /// <summary>
    /// Same ordering for hero config entries, with no null handling.
    /// </summary>
    public static void SortHeros(List<JsonTree> heros)
    {
        heros.Sort((x, y) =>
        {
            int x_row = x.GetInt("formation_row");
            int x_col = x.GetInt("formation_col");
            int y_row = y.GetInt("formation_row");
            int y_col = y.GetInt("formation_col");
            if (x_row < y_row) return -1;
            if (x_row == y_row) return x_col.CompareTo(y_col);
            else return 1;
        });
    }
}
