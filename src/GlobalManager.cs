using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[AddComponentMenu("Engine/GlobalManager")]
/// <summary>
/// GlobalManager全局管理
/// </summary>
public class GlobalManager : XSmartBehaviour
{
	//游戏对象属性设置标识
	public const string TAG_LOGIC_OBJECT = "XObject";
	public const string TAG_TRIGGER_OBJECT = "Trigger";
	public const string TAG_TERRAIN = "Terrain";
	public const string TAG_RTT = "RTT";
	public const string TAG_UI = "UI";
	public const string TAG_CORPSE = "Corpse";
	public const float MAX_RANK = 11;
	public const int MAX_LEVEL = 100;
	public static System.Random random = new System.Random();

	public const string SN_UPDATE = "Update";
	public const string SN_CITY = "City";
	public const string SN_REGION_SELECT = "Region_Select";
	public const string SN_EDITOR 	= "editor";
	public const string SN_ARENA 	= "arena";
	public const string SN_TWM 	= "twm";
	public const string SN_PLAYBACK 	= "playback";
	public const string SN_AUTO_COMBAT 	= "auto_combat";
	public const string SN_COMBAT_TEST 	= "combat_test";
	public const string SN_MAINLINE = "mainline";
	public const string SN_CAVE = "cave";
	public const string SN_BLOOD_BATTLE = "blood_battle";
	public const string SN_WML = "wml";
	public const string SN_NEWBIE_GUIDE = "newbieGuide";
	public const string SN_NEWBIE_GUIDE_BATTLE = "newbieGuideBattle";
	public const string SN_HISTORICAL_BACKGROUND = "historical_background";
	public const string SN_EXPLORE = "Explore";

	public const string SN_PLATFORM_LOGIN = "UserPlatformLogin";
	static XRandom m_combatRandom = XRandom.NewXRandom();

	public static uint InitCombatRandomSeed()
	{
		return m_combatRandom.InitSeed();
	}

	public static void SetCombatRandomSeed(uint seed)
	{
		m_combatRandom.SetSeed(seed);
	}

	static GlobalManager s_instance = null;
	AudioSource m_bgm;
	string m_bgmName = string.Empty;

	static Camera m_mainCamera;

	public static float defaultCacheClearInterval
	{
		get{return s_defCacheClearInterval;}
		set{s_defCacheClearInterval = value;}
	}
	static float s_defCacheClearInterval = 120f;

	public JsonTree userInfo
	{
		get{return m_userInfo;}
		set{m_userInfo = value;}
	}
	JsonTree m_userInfo = new JsonTree();

	public static GlobalManager instance
	{
		get
		{
			return s_instance;
		}
	}

	static bool m_isQuiting = false;
	static string s_clientDesc = null;

	public static bool isQuitting
	{
		get
		{
			return m_isQuiting;
		}
	}

	FSM<GameState> m_fsm = new FSM<GameState>();

	public GuideManager guideMgr{get{return m_guideMgr;}}
	GuideManager m_guideMgr;

	public JsonTree currentScene
	{
		get{return m_currentScene;}
		set{m_currentScene = value;}
	}
	JsonTree m_currentScene = new JsonTree();

	//> Method

	public void AskQuit(EventDelegate.Callback cb)
	{
		if (LoadingMgr.instance.GetLoadProgress() != 1f) {
			return;
		}
		UIMgr.instance.ShowOKCancelMessageBox("s_prompt_quit", ()=>{
				if (cb != null) {
					cb();
				}
				else{
					Quit();
				}

		}, ()=>{});
	}

	public void Quit()
	{
		Debug.Log("quit.");
		m_isQuiting = true;
		eventService.FireEvent("on_exit", JsonTree.Empty);

		Application.Quit();
	}

	void Awake()
	{
		try
		{
			Assert(s_instance == null, "!");

			Debug.Log("Sgame start..."+Time.frameCount);
			Debug.Log("platform: " + Application.platform);
			Debug.Log("unity version: " + Application.unityVersion);
			Debug.Log("data path: " + Application.dataPath);
			Debug.Log("persistent data path: " + Application.persistentDataPath);
			Debug.Log("streamingAssetsPath : " + Application.streamingAssetsPath);
			Debug.Log("systemLanguage : " + Application.systemLanguage);
			Debug.Log("system memory : " + SystemInfo.systemMemorySize);
			Debug.Log("graphics memory : " + SystemInfo.graphicsMemorySize);

			Screen.orientation = ScreenOrientation.AutoRotation;
			Screen.autorotateToLandscapeLeft = true;
			Screen.autorotateToLandscapeRight = true;
			Screen.autorotateToPortrait = false;
			Screen.autorotateToPortraitUpsideDown = false;

			uint sysmem = (uint)SystemInfo.systemMemorySize;
			s_defCacheClearInterval = 60;
			if(sysmem > 512)
			{
				s_defCacheClearInterval += (float)(sysmem - 512)/128*60;
			}
			if(s_defCacheClearInterval > 600){
				s_defCacheClearInterval = 600;
			}
			Debug.Log(" def cache clear interval "+s_defCacheClearInterval);

			s_clientDesc = Application.platform.ToString()+"_"+Application.systemLanguage+ "_" +
				VersionNo.core_version_string;            

			s_instance = this;
			sceneRoot = CheckCreateGameObject("/SceneRoot");
			uiRoot = GameObject.Find("/Desktop");
			root = GameObject.Find("/Root");
			sdk_node = root.CheckCreateChildObject("Sdk");
			DontDestroyOnLoad(root);
			DontDestroyOnLoad(uiRoot);

			hudRoot = CheckCreateGameObject("/Desktop/hudRoot");
			uiCamera = GameObject.Find("/Desktop/Camera").GetComponent<Camera>();

			pool_node = root.CheckCreateChildObject("pool");
			m_fsm.AddState(new UserPlatformLoginState(SN_PLATFORM_LOGIN, this));

			m_fsm.AddState(new UpdateState(SN_UPDATE, this));
			m_fsm.AddState(new NewbieGuideState(SN_NEWBIE_GUIDE, this));

			m_fsm.AddState(new CityState(SN_CITY, this));
			m_fsm.AddState(new RegionSelectState(SN_REGION_SELECT, this));
			m_fsm.AddState(new ExploreState(SN_EXPLORE, this));
			m_fsm.AddState(new ArenaBattleState(SN_ARENA, this));
			m_fsm.AddState(new ArenaBattleState(SN_TWM, this));
			m_fsm.AddState(new ArenaBattleState(SN_PLAYBACK, this));
			m_fsm.AddState(new ArenaBattleState(SN_AUTO_COMBAT, this));
			m_fsm.AddState(new MainlineBattleState(SN_MAINLINE, this));
			m_fsm.AddState(new CaveBattleState(SN_CAVE, this));
			m_fsm.AddState(new BloodBattleState(SN_BLOOD_BATTLE, this));
			m_fsm.AddState(new NewbieGuideBattleState(SN_NEWBIE_GUIDE_BATTLE, this));
			m_fsm.AddState(new EditorBattleState(SN_EDITOR, this));
			m_fsm.AddState(new CombatTestBattleState(SN_COMBAT_TEST, this));
			m_fsm.AddState(new HistoricalBackgroundState(SN_HISTORICAL_BACKGROUND, this));
			m_fsm.AddState(new WmlBattleState(SN_WML, this));
			m_fsm.SetDefaultState(SN_UPDATE);

			root.CheckAddComponent<ObjectBuilder>();
			http = root.CheckAddComponent<HttpController>();
			requestMgr = root.CheckAddComponent<RequestManager>();
			globalProperties = root.CheckAddComponent<PropController>();
			root.CheckAddComponent<AssetBundleManager>();
			root.CheckAddComponent<ResourceManager>();
			root.CheckAddComponent<TimeMgr>();
			root.CheckAddComponent<ConfigManager>();
			root.CheckAddComponent<CombatFreezeController>();
			root.CheckAddComponent<ScreenEffectManager>();
			root.CheckAddComponent<AttackMgr>();
			root.CheckAddComponent<LoadingMgr>();
			m_guideMgr = root.CheckAddComponent<GuideManager>();
			root.CheckAddComponent<CityMgr>();
			root.CheckAddComponent<GlobalDataMgr>();
			root.CheckAddComponent<TipManager>();
			root.CheckAddComponent<TestManager>();
			root.CheckAddComponent<AnalysisMgr>();
			root.CheckAddComponent<BatteryMgr>();


			eventService = gameObject.CheckAddComponent<EventController>();

			gameObject.CheckAddComponent<GridManager>();
			gameObject.CheckAddComponent<ResourceObjectPool>();
			gameObject.CheckAddComponent<EmptyObjectPool>();
			m_bgm = gameObject.CheckAddComponent<AudioSource>();
			mainCamera.gameObject.CheckAddComponent<CameraController>();
			SettingMgr.instance.Start();
			UIMgr.instance.Start();

			m_fsm.GotoState(SN_UPDATE);
			StartSmartUpdate();
		}
		catch(System.Exception ex)
		{
			LogException(ex);
			throw ex;
		}
	}

	void Start()
	{
	}

	public System.Collections.IEnumerator LateInit()
	{
		AnalysisMgr.instance.LateStart();
		TipManager.instance.Init();
		LocalizationMgr.instance.LateStart();
		UIOpenRecordMgr.instance.Init();
		ObjectBuilder.instance.LateInit();
		BatteryMgr.instance.LateInit();

		yield break;
	}

	//游戏对象事件接受中心
	public EventController eventService{get;private set;}

	protected override void SmartUpdate()
	{
		try{
			m_fsm.Update();
		}catch(System.Exception ex){
			LogException(ex);
		}
	}

	protected override void OnFrameUpdate()
	{
		m_fsm.OnFrameUpdate();
	}

	void OnApplicationFocus(bool focusStat) 
	{
		if (!focusStat)
		{
			if (instance.currentBattleState != null)
			{
				if (!Application.isEditor)
				{
					if (currentState.name != GlobalManager.SN_NEWBIE_GUIDE_BATTLE)
					{
						UIBattlePause.Show();
					}
				}
			}
		}
	}

	public static GameObject main_combat_actor
	{
		get{
			var battle = instance.currentBattleState;
			if(battle != null && battle.GetAPlayer() != null)
			{
				return battle.GetAPlayer();
			}
			else
			{
				return main_actor;
			}
		}
	}

	public static GameObject main_actor{get;set;}
	public static GameObject hudRoot{get ; private set;}


	public ConfigManager configmgr{get{return ConfigManager.instance;}}

	#region global scene game items;

	public void PauseGame()
	{
		Time.timeScale = 0;
	}

	public void ResumeGame()
	{
		Time.timeScale = 1;
	}
	#endregion

	public static XRandom combatRandom{get{return m_combatRandom;}}

	public void StartBattle(string type, JsonTree ps)
	{
		m_fsm.GotoState(type, true, false, ps); 
	}

	public System.Collections.IEnumerator StartBattleAsync(string type, JsonTree ps)
	{
		StartBattle(type, ps);

		while(!currentState.isStartOK)
		{
			yield return null;
		}

		yield return currentState;
	}

	public BattleState currentBattleState
	{
		get
		{
			return m_fsm.current as BattleState;
		}
	}

	public FormationController GetCurrentFormationController(GameObject hero)
	{
		if(currentBattleState.aPlayerFormation.IsMyHero(hero)){
			return currentBattleState.aPlayerFormation;
		}

		return currentBattleState.bPlayerFormation;
	}

	public GameObject FindRefGameObject(GameObject hero)
	{
		float alertRadius = hero.GetBehaviorController().behaviorCfg.GetFloat("alert_radius");
		return currentBattleState.FindEnemy(hero, alertRadius);
	}

	#region 场景加载

	public static GameObject CreatePrefab(GameObject parent, string path)
	{
		return CreatePrefab(parent, path, Vector3.zero, Quaternion.identity);
	}

	public static GameObject CreatePrefab(GameObject parent, string path, Vector3 pos, Quaternion orient)
	{
		Assert(parent != null);
		GameObject prefab = ResourceManager.Load<GameObject>(path);
		if(!prefab)
		{
			Debug.LogError("fail to find prefab " + path);
			return null;
		}

		var o = Instantiate(prefab, pos, orient) as GameObject;
		if(parent != null)
		{
			o.SetParent(parent, pos == Vector3.zero && orient == Quaternion.identity);
		}

		return o;
	}

	public static GameObject CreatePrefab(GameObject parent, string path, bool resetLocal)
	{
		GameObject prefab = ResourceManager.Load<GameObject>(path);
		if(!prefab)
		{
			Debug.LogError("fail to find prefab " + path);
			return null;
		}

		var o = Instantiate(prefab) as GameObject;
		o.SetParent(parent, resetLocal);
		return o;
	}

	public AudioClip LoadAudioClip(string path)
	{
		return ResourceManager.LoadAudioClip(path);
	}

	public static GameObject CreateEmptyObject(GameObject parent, string name)
	{
		var o = new GameObject();
		o.SetParent(parent);
		o.name = name;

		return o;
	}

	public static void DestoryAllChildren(GameObject go)
	{
		List<GameObject> l = new List<GameObject>();

		foreach(Transform trans in go.transform)
		{
			l.Add(trans.gameObject);
		}

		foreach(var i in l)
		{
			Destroy(i);
		}
	}
	#endregion

	public static Camera mainCamera
	{
		get
		{
			if(m_mainCamera == null)
			{
				m_mainCamera = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();
			}
			return m_mainCamera;
		}
	}

	public HttpController http{get; set;}

	public static RequestManager requestMgr{get;set;}

	public PropController globalProperties{get; private set;}

	public static GameObject sceneRoot{get;set;}

	public static GameObject uiRoot{get; private set;}

	public static GameObject root{get; private set;}

	public static GameObject sdk_node{get; private set;}

	public static GameObject pool_node{get; private set;}

	public static Camera uiCamera{get;private set;}

	public GameObject FindObject(string path)
	{
		return GameObject.Find(path);
	}

	public List<GameObject> FindXObjectsByLineMode(string attackerCamp, TARGET_CAMP targetCamp, Vector3 refPos, int width,int length,  Predicate<GameObject> pred = null, int num = 0)
	{
		FindParam findParam = FindParam.Allocate();
		findParam.attackerCamp = attackerCamp;
		findParam.refPos = refPos;
		findParam.attackerPos = refPos;
		findParam.includeSelf = true;
		findParam.targetCamp = targetCamp;
		findParam.near = width;
		findParam.far = length;
		findParam.filter = TARGET_FILTER_TYPE.RANDOM;
		findParam.distanceType = FindParam.DISTANCES_TYPE.LINE;
		findParam.num = num;
		findParam.pred = pred;
		var list = instance.FindXObjects(findParam);
		FindParam.Free(findParam);
		return list;
	}

	public List<GameObject> FindXObjects(FindParam p)
	{
		Assert(!string.IsNullOrEmpty(p.attackerCamp));
		List<GameObject> recvList = new List<GameObject>();

		float near = p.near - 1;
		float far = p.far - 1;

		List<int> formationTypes = p.formationTypes;

		GridManager gridMgr = GridManager.instance;
		int refPos_x;
		int refPos_z;
		gridMgr.GetGridXZ(p.refPos, out refPos_x, out refPos_z);

		List<GameObject> objects = null;
		if(p.targetCamp == TARGET_CAMP.ENEMY){
			objects = currentBattleState.aPlayerCamp == p.attackerCamp ? currentBattleState.bPlayerFormation.GetHeros() : currentBattleState.aPlayerFormation.GetHeros();
		}else if(p.targetCamp == TARGET_CAMP.MY_TREAM){
			objects = currentBattleState.aPlayerCamp == p.attackerCamp ? currentBattleState.aPlayerFormation.GetHeros() : currentBattleState.bPlayerFormation.GetHeros();
		}else if(p.targetCamp == TARGET_CAMP.ENEMY_AND_SELF_TREAM){
			//all
			objects = new List<GameObject>();
			objects.AddRange(currentBattleState.aPlayerFormation.GetHeros());
			objects.AddRange(currentBattleState.bPlayerFormation.GetHeros());
		}else if(p.targetCamp == TARGET_CAMP.CORPSE){
			objects = currentBattleState.GetCorpseList();
		}


		int ref_gid_x;
		int ref_gid_z;
		gridMgr.GetGridXZ(p.attackerPos, out ref_gid_x, out ref_gid_z);

		int positive_z;
		if(refPos_z > ref_gid_z){
			//目标在攻击者的positive z方向（一般攻击者都是集火 这时候怪物怪物和攻击者都有相同朝向 这样算有点误差）
			positive_z = 1;
		}else if(refPos_z< ref_gid_z){
			//目标在攻击者的反方向(如果目标主动跳出来....就会这样)
			positive_z = -1;
		}else{
			//同一横线: 以方向为准
			Vector3 attack_dir = GetAttackDirection();
			if(p.self != null)
			{
				if(Vector3.Dot(p.self.transform.forward, attack_dir) > 0)
				{ 
					positive_z = 1;
				}else {
					positive_z = -1;
				}
			}else{
				//如果收搜者为空 返回阵营攻击方向
				positive_z = GetCampAttackDirFactor(p.attackerCamp);
			}
		}

		int min_x = 0;
		int max_x = 0;
		int min_z = 0;
		int max_z = 0;
		if(p.distanceType == FindParam.DISTANCES_TYPE.LINE){
			GridManager.instance.GetGridAreaRange(p.attackerCamp, p.refPos, p.near, p.far, out min_x, out max_x, out min_z, out max_z);
		}

		for (int i = 0; i < objects.Count; i++)
		{
			var o = objects[i];

			if (o == null)
			{
				continue;
			}

			if(p.targetCamp != TARGET_CAMP.CORPSE) {
				if(!o.IsTrackable()){
					continue;
				}
			}

			if (p.targetCamp != TARGET_CAMP.CORPSE && !p.includeSelf && o == p.self)
			{
				continue;
			}

			
			if(p.targetCamp != TARGET_CAMP.CORPSE && formationTypes != null && formationTypes.Count > 0)
			{
				bool exist = false;
				var lineUpType = HeroController.GetHeroLineUpType(o.GetPropController().GetInt("formation_row"));
				foreach(int type in formationTypes)
				{
					if(type == (int)lineUpType)
					{
						exist = true;
						break;
					}
				}
				if(!exist) continue;
			}

			if (p.far != 0)
			{
				//格子定位
				if(p.distanceType == FindParam.DISTANCES_TYPE.SQUARE){
					int hero_gid_x;
					int hero_gid_z;
					gridMgr.GetGridXZ(o, out hero_gid_x, out hero_gid_z);

					int relative_z;
					if(positive_z == 1)
					{
						relative_z = hero_gid_z - refPos_z;
					}else{
						relative_z = refPos_z - hero_gid_z;
					}

					if (relative_z < near || relative_z > far)
					{
						continue;
					}

				}else{
					int hero_gid_x;
					int hero_gid_z;
					GridManager.instance.GetGridXZ(o, out hero_gid_x, out hero_gid_z);
					if(hero_gid_x > max_x || hero_gid_x < min_x || hero_gid_z > max_z || hero_gid_z < min_z)
					{
						continue;
					}
				}
			}

			if (p.pred == null || p.pred(o))
			{
				recvList.Add(o);
			}
		}

		if(recvList.Count > 1 && p.num != 0) {
			if(p.filter != TARGET_FILTER_TYPE.RANDOM)
			{
				recvList.Sort((a, b)=>
				{
					if(p.filter == TARGET_FILTER_TYPE.CLOSET || p.filter == TARGET_FILTER_TYPE.FARTHEST)
					{
						int ai_gid_z;
						int ai_gid_x;
						gridMgr.GetGridXZ(a, out ai_gid_x, out ai_gid_z);

						int bi_gid_z;
						int bi_gid_x;
						gridMgr.GetGridXZ(b, out bi_gid_x, out bi_gid_z);
						int pos_dz = System.Math.Abs(ai_gid_z - refPos_z);
						int pos_dx = System.Math.Abs(ai_gid_x - refPos_x);
						int pos_dz2 = System.Math.Abs(bi_gid_z - refPos_z);
						int pos_dx2 = System.Math.Abs(bi_gid_x - refPos_x);
						int t = pos_dz.CompareTo(pos_dz2);
						if(p.filter == TARGET_FILTER_TYPE.FARTHEST) t = -t;
						if(t == 0){
							t = pos_dx.CompareTo(pos_dx2);
							if(p.filter == TARGET_FILTER_TYPE.FARTHEST) t = -t;
						}
						return t;
					}else if(p.filter == TARGET_FILTER_TYPE.TREAM_ATTACKER_DIR_MAX_Z)
					{
						int ai_gid_z;
						int ai_gid_x;
						gridMgr.GetGridXZ(a, out ai_gid_x, out ai_gid_z);

						int bi_gid_z;
						int bi_gid_x;
						gridMgr.GetGridXZ(b, out bi_gid_x, out bi_gid_z);

						int dz = bi_gid_z - ai_gid_z;
						return dz*positive_z;
					}else if( p.targetCamp != TARGET_CAMP.CORPSE){
						int ap = b.GetCombatController().GetHP() - a.GetCombatController().GetHP();

						if(p.filter == TARGET_FILTER_TYPE.MAX_HP)
						{
							//最大生命
							return ap;
						}else if(p.filter == TARGET_FILTER_TYPE.MIN_HP)
						{
							//最小生命
							return -ap;
						}else if(p.filter == TARGET_FILTER_TYPE.MAX_MAX_HP){
							//最大生命
							return b.GetCombatController().GetMaxHP() - a.GetCombatController().GetMaxHP();
						}else if(p.filter == TARGET_FILTER_TYPE.MIN_MAX_HP){
							//最大生命
							return a.GetCombatController().GetMaxHP() - b.GetCombatController().GetMaxHP();
						}else if(p.filter == TARGET_FILTER_TYPE.MAX_ATTACK){
							var result = b.GetCombatController().GetCombatProps().GetFloat("attack") - a.GetCombatController().GetCombatProps().GetFloat("attack");
							if(result > 0f){
								return 1;
							}else if(result < 0f){
								return -1;
							}else{
								return 0;
							}
						}else if(p.filter == TARGET_FILTER_TYPE.MAX_HP_PERCENT || p.filter == TARGET_FILTER_TYPE.MIN_HP_PERCENT){
							var c1 = a.GetCombatController();
							var c2 = b.GetCombatController();
							float f = (float)c2.GetHP()/(float)c2.GetMaxHP() - (float)c1.GetHP()/(float)c1.GetMaxHP();
							if(p.filter == TARGET_FILTER_TYPE.MAX_HP_PERCENT){
							}else{
								f = -f;
							}
							if(f > 0f){
								return 1;
							}else if(f < 0f){
								return -1;
							}else{
								return 0;
							}
						}else if(p.filter == TARGET_FILTER_TYPE.MAX_PHYSICAL_DEFENSE || p.filter == TARGET_FILTER_TYPE.MIN_PHYSICAL_DEFENSE)
						{
							var p1 = a.GetCombatController().GetCombatProps();
							var p2 = b.GetCombatController().GetCombatProps();
							float f = p2.GetFloat("physical_defense") - p1.GetFloat("physical_defense");
							if(p.filter == TARGET_FILTER_TYPE.MAX_PHYSICAL_DEFENSE){
							}else{
								f = -f;
							}
							if(f > 0f){
								return 1;
							}else if(f < 0f){
								return -1;
							}else{
								return 0;
							}
						}else if(p.filter == TARGET_FILTER_TYPE.MAX_MAGICAL_DEFENSE || p.filter == TARGET_FILTER_TYPE.MIN_MAGICAL_DEFENSE)
						{
							var p1 = a.GetCombatController().GetCombatProps();
							var p2 = b.GetCombatController().GetCombatProps();
							float f = p2.GetFloat("magical_defense") - p1.GetFloat("magical_defense");
							if(p.filter == TARGET_FILTER_TYPE.MAX_MAGICAL_DEFENSE){
							}else{
								f = -f;
							}
							if(f > 0f){
								return 1;
							}else if(f < 0f){
								return -1;
							}else{
								return 0;
							}
						}
					}
					return 0;
				});
			}else{
				recvList = recvList.OrderBy((o)=>combatRandom.Range(0f,100f)).ToList();
			}
		}

		if(p.num != 0 && recvList.Count > p.num)
		{
			recvList = recvList.GetRange(0, p.num);
		}

		return recvList;
	}

	public Vector3 GetAreaFrontPoint(Vector3 attack_dir, Vector3 refPos, float near, float far)
	{

		Vector3 mid_line_origin = GetMidLineOrigin();

		Vector3 vec = refPos - mid_line_origin;

		float attack_dis = Vector3.Dot(vec, attack_dir);
		float d = (near - 1) * 1.2f + attack_dis;
		Vector3 n = attack_dir * d;
		Vector3 bbb = mid_line_origin + n;
		bbb.y = refPos.y;
		return bbb;
	}

	public Vector3 GetAreaCenterPoint(Vector3 attack_dir, Vector3 refPos, float near, float far)
	{

		Vector3 mid_line_origin = GetMidLineOrigin();

		Vector3 vec = refPos - mid_line_origin;

		float attack_dis = Vector3.Dot(vec, attack_dir);
		float d = attack_dis + Mathf.FloorToInt(((far+near)/2-1)) * 1.2f;
		Vector3 n = attack_dir * d;
		Vector3 bbb = mid_line_origin + n;
		bbb.y = refPos.y;
		return bbb;
	}

	public Vector3 GetAreaFarPoint(Vector3 attack_dir, Vector3 refPos, float near, float far)
	{

		Vector3 mid_line_origin = GetMidLineOrigin();

		Vector3 vec = refPos - mid_line_origin;

		float attack_dis = Vector3.Dot(vec, attack_dir);
		float d = attack_dis + (far-1) * 1.2f;
		Vector3 n = attack_dir * d;
		Vector3 bbb = mid_line_origin + n;
		bbb.y = refPos.y;
		return bbb;
	}


	public class Box
	{
		public Vector3 l_b;//left_bottom
		public Vector3 l_t;//left_top
		public Vector3 r_b;//right_bottom;
		public Vector3 r_t;//right_top;
	}

	public void GetAttackArea(Vector3 dir, Vector3 pos, float width, float length, out Box box)
	{

		Vector3 xdir = dir;
		Vector3 zdir = Vector3.Cross(xdir, Vector3.up);

		box = new Box();

		Vector3 w = zdir * (width / 2);
		Vector3 l = xdir * (length / 2);

		box.l_b = pos + w - l;//left bottom
		box.r_b = pos - w - l;//right bottom
		box.l_t = pos + w + l;//left top
		box.r_t = pos - w + l;//right top
	}

	public float GetAttackDistance(Vector3 p1, Vector3 p2)
	{
		Vector3 ad = GetAttackDirection();
		Vector3 vec = p2 - p1;
		return Mathf.Abs(Vector3.Dot(vec, ad));
	}

	public float GetAttackDistance(GameObject go1, GameObject go2)
	{
		return GetAttackDistance(go1.GetPosition(), go2.GetPosition());
	}

	public float GetAttackDistanceByMyAttackDirection(GameObject go1, GameObject go2)
	{
		Vector3 ad = GetAttackDirection(go1);
		Vector3 p1 = go1.GetPosition();
		Vector3 p2 = go2.GetPosition();
		Vector3 vec = p2 - p1;

		return Vector3.Dot(vec, ad);
	}

	public static Vector3 GetAttackDirection()
	{
		return GridManager.instance.GetForwardDirection();
	}
	public Vector3 GetRightDirection()
	{
		return GridManager.instance.GetRightDirection();
	}
	public Vector3 GetUpDirection()
	{
		return GridManager.instance.GetUpDirection();
	}

	public static Vector3 GetAttackDirection(GameObject go)
	{
		Vector3 f = GetAttackDirection();  
		if (IsPositiveAttackDirection(go))
		{
			return f;
		}
		else
		{
			return -f;
		}
	}

	public static Vector3 GetAttackDirection(Vector3 attackerPos, Vector3 refPos, string attackerCamp)
	{
		GridManager gm = GridManager.instance;
		int iz;
		int refPos_iz;
		gm.GetGridXZ(refPos, out refPos_iz, out iz);
		int ix;
		int refPos_ix;
		gm.GetGridXZ(attackerPos, out refPos_ix, out ix);

		Vector3 campForword = GetCampAttackDirection(attackerCamp);//攻击方向

		Vector3 gridAttackDir =GetAttackDirection();
		if(iz > ix) return gridAttackDir;
		else if(iz < ix) return -gridAttackDir;
		else return campForword; //在同一行
	}

	public static Vector3 GetCampAttackDirection(GameObject go)
	{
		string camp = go.GetPropController().GetString("camp");
		return GetCampAttackDirection(camp);
	}

	public static Vector3 GetCampAttackDirection(string camp)
	{

		string aCamp = instance.currentBattleState.aPlayerCamp;
		if (camp == aCamp) {
			return GetAttackDirection ();
		} else {
			return -GetAttackDirection ();
		}
	}

	public static int GetCampAttackDirFactor(string camp)
	{
		string aCamp = instance.currentBattleState.aPlayerCamp;
		if(camp == aCamp){
			return 1;
		}else{
			return -1;
		}
	}

	public static int GetCampAttackDirFactor(GameObject go)
	{
		var props = go.GetPropController();
		var camp = props.GetString("camp");
		string aCamp = instance.currentBattleState.aPlayerCamp;
		if(camp == aCamp){
			return 1;
		}else{
			return -1;
		}
	}

	public static bool IsInMyRearArea(GameObject go, GameObject enemy)
	{
		Vector3 f = GetAttackDirection(go);
		Vector3 vec = enemy.transform.position - go.transform.position;
		return Vector3.Dot(f, vec) < 0;
	}

	public static bool IsPositiveAttackDirection(GameObject hero)
	{
		Vector3 f =  GridManager.instance.GetForwardDirection();; 
		Vector3 forward = hero.transform.forward; 
		return Vector3.Dot(f, forward) > 0;
	}

	public Vector3 GetMidLineOrigin()
	{
		return GridManager.instance.GetRefPos();
	}

	public static GameObject CheckCreateGameObject(string path)
	{
		string[] names = path.Split('/');
		string temp_path = string.Empty;
		GameObject go = null;
		GameObject parent = null;
		for (int i = 0; i < names.Length; i++)
		{
			if (names[i] == string.Empty)
				continue;
			temp_path = temp_path + "/" + names[i];
			go = GameObject.Find(temp_path);
			if (go == null)
			{
				go = new GameObject();
				go.name = names[i];
				if (parent)
					go.SetParent(parent);
			}
			parent = go;
		}
		return go;
	}

	public static GameObject RaycastLogicObject(Ray ray, out RaycastHit hit)
	{
		int layer = LayerMask.NameToLayer(TAG_LOGIC_OBJECT);
		if (Physics.Raycast(ray, out hit, float.PositiveInfinity, 1 << layer))
		{
			return hit.collider.gameObject;
		}

		return null;
	}

	public static GameObject RaycastTerrain(Ray ray, out RaycastHit hit)
	{
		int layer = LayerMask.NameToLayer(TAG_TERRAIN);
		if (Physics.Raycast(ray, out hit, float.PositiveInfinity, 1 << layer))
		{
			return hit.collider.gameObject;
		}

		return null;
	}

	public static GameObject Raycast(string layer_name, Ray ray, out RaycastHit hit)
	{
		int layer = LayerMask.NameToLayer(layer_name);
		if (Physics.Raycast(ray, out hit, float.PositiveInfinity, 1 << layer))
		{
			return hit.collider.gameObject;
		}

		return null;
	}

	static bool GetSingleTouch(out Vector3 pos)
	{
		if (Input.touchCount == 1)
		{
			var touch = Input.GetTouch(0);
			if (touch.phase == TouchPhase.Began)
			{
				pos = touch.position;
				return true;
			}
		}
		else if (Input.GetMouseButtonDown(0))
		{
			pos = Input.mousePosition;
			return true;
		}

		pos = Vector3.zero;
		return false;
	}

	public static GameObject RaycastByScreenPos(string layer_name)
	{
		int layer = LayerMask.NameToLayer(layer_name);
		Vector3 screenPos = UICamera.currentTouch.pos;
		Ray ray = mainCamera.ScreenPointToRay(screenPos);
		RaycastHit result;
		if (Physics.Raycast(ray, out result, float.PositiveInfinity, 1 << layer))
		{
			return result.collider.gameObject;
		}

		return null;
	}

	public static int GetLayerMask(string layer_name)
	{
		int layer = (1 << LayerMask.NameToLayer(layer_name));
		return layer;
	}

	public static float GetHeight(float x, float z)
	{
		RaycastHit hit;
		var terrain = RaycastTerrain(new Ray(new Vector3(x, 100f, z), Vector3.down), out hit);
		if (terrain)
		{
			return hit.point.y + 0.01f;
		}

		return 0f;
	}

	#region fsm
	//------------状态机------------
	public void GotoState(string name)
	{
		GotoState(name, null);
	}

	public void GotoState(string name, JsonTree cfg)
	{
		m_fsm.GotoState(name, false, false, cfg);
	}

	public System.Collections.IEnumerator GotoStateAsync(string name, JsonTree cfg = null)
	{
		m_fsm.GotoState(name, false, false, cfg);
		while(!currentState.isStartOK){
			yield return null;
		}

		yield return currentState;
	}

	public GameState currentState
	{
		get{
			return m_fsm.current;
		}
	}
	#endregion

	public static void Assert(bool cond, string desc)
	{
	}

	public static void Assert(bool cond)
	{
	}

	public static System.DateTime todayResetTime
	{
		get
		{
			System.DateTime dt = XDateEx.GetSpecifiedHourTime(6, 0);
			return dt;
		}
	}

	public static int GetRandomRangeInt(int a,int b)
	{
		if(b<a)
		{
			b=a;
		}
		return Mathf.RoundToInt(a+(b-a)*UnityEngine.Random.value);
	}

	public static float GetRandomRange(float a,float b)
	{

		return a+(b-a)*UnityEngine.Random.value;
	}
		
	void OnDrawGizmos()
	{
		if(currentState!=null)
		{
			currentState.OnDrawGizmos();
		}
	}

	public static DateTime serverTime {
		get {
			return TimeMgr.instance.serverTime;
		}
	}

	public void PlayBackGroundMusic(string name)
	{
		if(m_bgmName!=name || m_bgm.clip == null)
		{
			m_bgm.clip=LoadAudioClip(name);


		}
		m_bgmName = name;
		m_bgm.loop=true;
		m_bgm.Play();
	}

	public void StopBackGroundMusic()
	{
		if(m_bgm)
		{
			m_bgm.Stop();
		}

	}

	public void ResumeBackGroundMusic()
	{
		if(m_bgm)
		{
			m_bgm.Play();
		}

	}

	public static void LogException(System.Exception ex)
	{
		SendExceptionToServer(ex);
		Debug.LogException(ex);
	}

	public static void LogError(string error)
	{
		SendErrorToServer(error);
		Debug.LogError(error);
	}

	public static void SendExceptionToServer(System.Exception ex)
	{
		if(requestMgr)
		{
			JsonTree obj = JsonTree.Create(
				"type", "except",
				"client", s_clientDesc,
				"log", ex.ToString()
			);

			if(main_actor != null)
			{
				var com = main_actor.GetMainActorController();
				obj.SetString("actor_id", com.id);
				obj.SetString("actor_uid", com.uid);
			}

			requestMgr.Request("/logMgr/writeClientLog", obj, null, false, false);

		}
	}

	public static void SendErrorToServer(string error)
	{
		if(requestMgr)
		{
			JsonTree obj = JsonTree.Create(
				"type", "except",
				"client", s_clientDesc,
				"log", error
			);

			if(main_actor != null)
			{
				var com = main_actor.GetMainActorController();
				obj.SetString("actor_id", com.id);
				obj.SetString("actor_uid", com.uid);
			}

			requestMgr.Request("/logMgr/writeClientLog", obj, null, false, false);

		}
	}

	#region 3D 2D 物体双向点击
	private struct DepthEntry
	{
		public int depth;
		public RaycastHit hit;
		public GameObject go;
		public Vector3 point;
	}

	private static Plane m2DPlane = new Plane(Vector3.back, 0f);
	private static DepthEntry mHit = new DepthEntry();
	private static BetterList<DepthEntry> mHits = new BetterList<DepthEntry>();


	static bool IsVisible (ref DepthEntry de)
	{
		for (UIPanel panel = NGUITools.FindInParents<UIPanel>(de.go); panel != null; panel = panel.parentPanel)
		{
			if (!panel.IsVisible(de.point))
				return false;
		}
		return true;
	}
	static bool IsVisible (Vector3 worldPoint, GameObject go)
	{
		for (UIPanel panel = NGUITools.FindInParents<UIPanel>(go); panel != null; panel = panel.parentPanel)
		{
			if (!panel.IsVisible(worldPoint)) return false;
		}
		return true;
	}

	public static void RayCast2DClick(Vector3 worldPos)
	{
		RayCast2D (worldPos, "OnClick", null);
	}

	public static void RayCast2DPress(Vector3 worldPos,bool isHover)
	{
		RayCast2D (worldPos, "OnPress", isHover);
	}

	void OnApplicationQuit()
	{
		m_isQuiting = true;
	}

	public static void RayCast2D(Vector3 worldPos,string eventName,object userdata)
	{
		UICamera cam = uiCamera.GetComponent<UICamera>();
		Camera c = uiCamera;
		Vector3 mScreenPos = c.WorldToScreenPoint(worldPos);
		Vector3 v = c.ScreenToViewportPoint(mScreenPos);

		if (float.IsNaN(v.x) || float.IsNaN(v.y))
			return;
		
		if (v.x < 0f || v.x > 1f || v.y < 0f || v.y > 1f)
			return;

		Ray ray = c.ScreenPointToRay(mScreenPos);
		int mask = c.cullingMask & (int)cam.eventReceiverMask;
		float dist = (cam.rangeDistance > 0f) ? cam.rangeDistance : c.farClipPlane - c.nearClipPlane;


		// UICamera.Raycast 的逻辑
		if (m2DPlane.Raycast(ray, out dist))
		{
			Vector3 point = ray.GetPoint(dist);

			Collider2D[] cols = Physics2D.OverlapPointAll(point, mask);

			if (cols.Length > 1)
			{
				for (int i = 0; i < cols.Length; ++i)
				{
					GameObject go = cols[i].gameObject;
					
					UIWidget w = go.GetComponent<UIWidget>();

					if (w != null)
					{
						if (!w.isVisible) continue;
						if (w.hitCheck != null && !w.hitCheck(point)) continue;
					}
					else
					{// No UIWidget present -- make sure the panel check is performed
						UIRect rt = NGUITools.FindInParents<UIRect>(go);
                        
						if (rt != null && rt.finalAlpha < 0.001f) continue;
					}

					mHit.depth = NGUITools.CalculateRaycastDepth(go);

					if (mHit.depth != int.MaxValue)
					{
						mHit.go = go;
						mHit.point = point;
						mHits.Add(mHit);
					}
				}

				mHits.Sort(delegate(DepthEntry r1, DepthEntry r2) { return r2.depth.CompareTo(r1.depth); });

				for (int i = 0; i < mHits.size; ++i)
				{
					if (IsVisible(ref mHits.buffer[i]))
					{
						mHits[i].go.SendMessage(eventName, userdata, SendMessageOptions.DontRequireReceiver);
						mHits.Clear();
						return;
					}
				}

				mHits.Clear();
			}
			else if (cols.Length == 1)
			{
				GameObject go = cols[0].gameObject;

				UIWidget w = go.GetComponent<UIWidget>();

				if (w != null)
				{
					if (!w.isVisible) return;
					if (w.hitCheck != null && !w.hitCheck(point)) return;
				}
				else
				{// No UIWidget present -- make sure the panel check is performed
					UIRect rt = NGUITools.FindInParents<UIRect>(go);
					if (rt != null && rt.finalAlpha < 0.001f) return;
				}

				if (IsVisible(point, go))
					go.SendMessage(eventName, userdata, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
	#endregion

}
