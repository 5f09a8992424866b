/*
 * Builds the game's runtime objects: the main player, bare actors, monsters, heroes, pooled
 * effects, boxes, corpses, land mines and sleep alerters. Each actor builder creates an empty
 * object, adds its controllers, gives PropController the props, whose prototype comes from config
 * when missing, and sets a "camp". Then the coroutine versions wait frame by frame until
 * PropController reports isStarted before they yield the object. Coroutines run on the one
 * registered instance, so Awake must have run before the non-static methods are used. LateInit
 * loads the shadow asset for the shadowAsset getter.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ObjectBuilder : XSmartBehaviour
{
	/// <summary>
	/// Receives the created object when a coroutine builder finishes.
	/// </summary>
	public delegate void XOBJECT_CREATE_CB(GameObject go);
	
	public const string MUBEI_RES        = "mubei";
	public const string EXPLORE_CHEST_RES = "chest_big";
	public const string ITEM_BOX_RES     = "chest";
    public const string MONEY_BOX_RES    = "money/money_box";
	public const string SHADOW_RES       = "shadow";
	
	/// <summary>
	/// Set in Awake; if several ObjectBuilders wake, the last one to wake is the instance.
	/// </summary>
	static ObjectBuilder _instance = null;

	static GameObject m_shadowAsset = null;

	public static ObjectBuilder instance { get { return _instance; } }
	/// <summary>
	/// Stays null until LateInit has run.
	/// </summary>
	public static GameObject shadowAsset { get { return m_shadowAsset; } }

	void Awake()
	{
		_instance = this;
	}

	public void LateInit()
	{
		m_shadowAsset = ResourceManager.Load<GameObject>(SHADOW_RES);
	}

	/// <summary>
	/// Coroutine: waits until the new player's PropController has started, fires
	/// "main_player_create", then yields the object as its final value.
	/// </summary>
	public static IEnumerator CreateMainPlayer(JsonTree props)
	{
		GameObject go = new GameObject();
		GameObjectEx.SetParent(go, GlobalManager.root);
		go.name = props.GetString("name");

		go.CheckAddComponent<EventController>();
		
		PropController propCtrl = go.CheckAddComponent<PropController>();

		// Props that already carry a prototype keep it; otherwise the "actor_grow" row for the
		// actor's level becomes the fallback.
		if (props.prototype == null)
		{
			props.prototype = ConfigManager.GetConfig("actor_grow", props.GetString("level"));
		}

		propCtrl.SetJson(props);
		// A fresh local UID puts the player in a camp of its own, which heroes it masters later
		// copy.
		string camp_id = LocalUIDGenerator.NextUID();
		propCtrl.SetString("camp", camp_id);

		go.CheckAddComponent<GuideController>();
		go.CheckAddComponent<MainActorController>();
		go.CheckAddComponent<EquipController>();
		go.CheckAddComponent<ItemController>();
		go.CheckAddComponent<HeroController>();
		go.CheckAddComponent<FeatureController>();
		go.CheckAddComponent<MainlineController>();
		go.CheckAddComponent<ExploreController>();
		go.CheckAddComponent<ArenaController>();
		go.CheckAddComponent<TwmController>();
		go.CheckAddComponent<WmlController>();
		go.CheckAddComponent<CombatFreezeController>();
		go.CheckAddComponent<MemoryController>();
		go.CheckAddComponent<SoulEquipController>();
		go.CheckAddComponent<PropertyCDController>();
		go.CheckAddComponent<SkillController>();
		go.CheckAddComponent<CaveController>();
		go.CheckAddComponent<SyncController>();
		go.CheckAddComponent<MailController>();
		go.CheckAddComponent<ChatController>();
		go.CheckAddComponent<BloodBattleController>();
		go.CheckAddComponent<FriendController>();
		go.CheckAddComponent<TaskController>();
		go.CheckAddComponent<PayController>();
		go.CheckAddComponent<HandbookController>();
		go.CheckAddComponent<LotteryController>();
		go.CheckAddComponent<GlobalDataController>();
		go.CheckAddComponent<NationController>();
		go.CheckAddComponent<SignInController>();
		go.CheckAddComponent<GridTestController>();
		go.CheckAddComponent<CombatTestController>();
		go.CheckAddComponent<EffectTestController>();
		go.CheckAddComponent<FindEnemyTestController>();
		go.CheckAddComponent<TestCombatFormula>();
        go.CheckAddComponent<FxTestController>();
		go.CheckAddComponent<SkillTestController>();

		// Any earlier main actor is destroyed first, so only one is referenced at a time.
		if (GlobalManager.main_actor) GameObject.Destroy(GlobalManager.main_actor);
		GlobalManager.main_actor = go;
		
		// Polled once per frame; the event below fires only after the PropController has started
		// on the props set above.
		while (!propCtrl.isStarted)
		{
			yield return new WaitForEndOfFrame();
		}
		
		GlobalManager.instance.eventService.FireEvent("main_player_create", JsonTree.Empty);
		
		yield return go;
	}

	/// <summary>
	/// Builds a bare actor with no model and no waiting. SCENE-life actors go under the scene root,
	/// all others under the global root. An empty "name" falls back to "empty_actor".
	/// </summary>
	public static GameObject CreateEmptyActor(ACTOR_LIFE life, JsonTree props)
	{
		GameObject go = new GameObject();
		GameObjectEx.SetParent(go, life == ACTOR_LIFE.SCENE? GlobalManager.sceneRoot : GlobalManager.root);

		go.CheckAddComponent<EventController>();

		PropController propCtrl = go.CheckAddComponent<PropController>();

		if (props.prototype == null)
		{
			props.prototype = ConfigManager.GetConfig("actor_grow", props.GetString("level"));
		}

		string szName = props.GetString("name");
		go.name = szName == string.Empty? "empty_actor" : szName;

		go.CheckAddComponent<FormationController>();

		
		propCtrl.SetJson(props);
		string camp_id = LocalUIDGenerator.NextUID();
		propCtrl.SetString("camp", camp_id);

		return go;
	}

	/// <summary>
	/// Starts creation and calls cb with the object when done; the call returns at once.
	/// </summary>
	public void CreateMonsterAndCallback(GameObject master, JsonTree prop, Vector3 pos, Quaternion orient, XOBJECT_CREATE_CB cb)
	{
		StartCoroutine(__CreateMonsterAndCallback(master, prop, pos, orient, cb));
	}

	IEnumerator __CreateMonsterAndCallback(GameObject master, JsonTree ps, Vector3 pos, Quaternion orient, XOBJECT_CREATE_CB cb)
	{
		Coroutine<GameObject> w = StartCoroutine<GameObject>(CreateMonsterAsync(master, ps, pos, orient));
		yield return w.coroutine;

		if (cb != null) cb(w.Value);
	}

	/// <summary>
	/// Builds a monster at pos/orient under the scene root. The chosen controllers depend on
	/// prop.type. Once PropController has started, it yields the object; any HUD object is linked
	/// to it at that point.
	/// </summary>
	public IEnumerator CreateMonsterAsync(GameObject master, JsonTree prop, Vector3 pos, Quaternion orient)
	{
		string id = prop.GetString("id");
		JsonTree hero_prototype;
		// The prototype is the monster's row in object, looked up by id.
		if (prop.prototype == null)
		{
			hero_prototype = ConfigManager.GetConfig("object", id);
			prop.prototype = hero_prototype;
		}
		
		GameObject go = GlobalManager.CreateEmptyObject(GlobalManager.sceneRoot, id);
		go.SetPosition(pos);
		go.transform.rotation = orient;

		go.CheckAddComponent<EventController>();

		PropController propCtrl = go.CheckAddComponent<PropController>();
		
		SphereCollider collider = go.CheckAddComponent<SphereCollider>();
		
		BehaviorController bhv_ctrl;
		
		// Newbie monsters get a plain BehaviorController; every other type gets MonsterController.
		if (prop.type == ACTOR_TYPE.NEWBIE_MONSTER)
		{
			go.CheckAddComponent<BehaviorController>();
		}
		else
		{
			bhv_ctrl = go.CheckAddComponent<MonsterController>();
		}
		
		GameObject hudObj = null;
		if (prop.type == ACTOR_TYPE.NEWBIE_MONSTER)
		{
			hudObj = GlobalManager.CreateEmptyObject(GlobalManager.hudRoot, id + "_hud");
			hudObj.CheckAddComponent<MonsterHUDController>();
			hudObj.CheckAddComponent<NewbieMonsterHUDController>();
		}
		else
		{
		// For non-newbie monsters this call also adds StaticController. No HUD is made when that
		// component reports isStatic.
		if (!go.CheckAddComponent<StaticController>().isStatic)
		{
			hudObj = GlobalManager.CreateEmptyObject(GlobalManager.hudRoot, id + "_hud");
				switch(prop.type)
				{
					// These four types get the skill HUD on top of the base monster HUD; any other
					// type gets only the base HUD.
					case ACTOR_TYPE.CHAMPION:
					case ACTOR_TYPE.BOSS:
					case ACTOR_TYPE.KING:
					case ACTOR_TYPE.BOSSHUO:
						{
							//精英HUD ,BOSS HUD
							hudObj.CheckAddComponent<MonsterHUDController>();	//父类
							hudObj.CheckAddComponent<MonsterSkillHUDController>();	//精英
						}
						break;
						
					default:
						{
							//普通怪 轻量级HUD
							hudObj.CheckAddComponent<MonsterHUDController>();
						}
						break;
				}
			}
		}
		
		
		SensorController sensorCtrl = go.CheckAddComponent<SensorController>();
		GridController gridCtrl = go.CheckAddComponent<GridController>();
		MonsterAIController aiCtrl = go.CheckAddComponent<MonsterAIController>();
		
		go.CheckAddComponent<EquipController>();
		go.CheckAddComponent<DeadController>();

		// For newbie monsters StaticController is added only here, after the HUD branch above.
		if (prop.type == ACTOR_TYPE.NEWBIE_MONSTER)
		{
			go.CheckAddComponent<StaticController>();
		}
		
		// Monsters of PASS_MONSTER type get no AttackController.
		if (prop.type != ACTOR_TYPE.PASS_MONSTER)
		{
			go.CheckAddComponent<AttackController>();
		}
		
		go.CheckAddComponent<EffectController>();
		AddCombatParts(go, prop.GetString("res_path"));

		propCtrl.SetJson(prop);
		
		// NPCs, newbie monsters and pass monsters with a master join the master's camp. Without a
		// master, or for any other type, the monster gets a fresh camp UID.
		if ((prop.type == ACTOR_TYPE.NPC || prop.type == ACTOR_TYPE.NEWBIE_MONSTER || prop.type == ACTOR_TYPE.PASS_MONSTER) &&
	    	master != null)
		{
			propCtrl.SetString("camp", master.GetPropController().GetString("camp"));
		}
		else
		{
			string camp_id = LocalUIDGenerator.NextUID();
			propCtrl.SetString("camp", camp_id);
		}
		
		//可能是NPC，会有master，NPC的camp挂走了
		while (!propCtrl.isStarted)
		{
			yield return new WaitForEndOfFrame();
		}
		
		// The HUD is pointed at the monster only after the monster's PropController has started.
		if (hudObj)
		{
			hudObj.PostAction((xo)=>{
				xo.CheckAddComponent<HUDUIController>().master_object = go;}
			);		
		}
		
		yield return go;
	}

	/// <summary>
	/// Same as the full overload, at the origin with no rotation.
	/// </summary>
	public IEnumerator CreateMonsterAsync(GameObject master, JsonTree prop)
	{
		Coroutine<GameObject> w = StartCoroutine<GameObject>(CreateMonsterAsync(master, prop, Vector3.zero, Quaternion.identity));
		yield return w.coroutine;

		yield return w.Value;
	}
	
	public IEnumerator CreateXObjectAsync(GameObject master, JsonTree ps)
	{
		Coroutine<GameObject> w = StartCoroutine<GameObject>(CreateXObjectAsync(master, ps, Vector3.zero, Quaternion.identity));
		yield return w.coroutine;

		yield return w.Value;
	}
	
	/// <summary>
	/// Forwards each value the batch loader yields when it is enumerated.
	/// </summary>
	public IEnumerator CreateXObjectsAsync(GameObject master, List<JsonTree> pss)
	{
		WaitForCreateXObjects w = new WaitForCreateXObjects(master, pss);

		foreach (System.Object s in w)
		{
			yield return s;
		}
	}

	// Creates the requested objects together, then hands them in request order (null for a failed
	// one) to attach and then to done.
	public IEnumerator WaitForCreateObjects(List<ReqContext> ctxs, Action<List<GameObject>> attach, Action<List<GameObject>> done)
	{
		WaitForCreateXObjects w = new WaitForCreateXObjects();
		w.AddRequestContexts(ctxs);
		yield return StartCoroutine(w.StartLoad());

		// The list is built from ctxs, so it keeps their order and length.
		List<GameObject> lst = ctxs.ConvertAll((ctx) => ctx.xo);
		if (attach != null) attach(lst);
		if (done != null) done(lst);
	}

	// Creates master's heroes one after another and lines them up at the scene's HeroSpawnPoint.
	public IEnumerator CreateFormationAsync(GameObject master, List<JsonTree> heros)
	{
		List<GameObject> gos = new List<GameObject>();
		// One after another: each hero's creation finishes before the next one starts. Failed
		// creations are left out, so gos can be shorter than heros.
		foreach (JsonTree ps in heros)
		{
			Coroutine<GameObject> w = StartCoroutine<GameObject>(CreateXObjectAsync(master, ps));
			yield return w.coroutine;
			if (w.Value) gos.Add(w.Value);
		}
		master.GetFormationController().InitFormation(false, SpawnMgr.instance.SpawnProp("HeroSpawnPoint"), gos);
	}

	// Props of a hero by object id; null when object has no such row.
	public JsonTree CreateHeroProp(string id)
	{
		return ConfigManager.GetConfig("object", id) == null ? null : JsonTree.Create("id", id);
	}

	/// <summary>
	/// Builds only the props JsonTree; unlike CreateHeroProp, it does not check config.
	/// </summary>
	public JsonTree CreateMonsterProp(string id, string uid, int level)
	{
		return JsonTree.Create("id", id, "uid", uid, "level", level);
	}

	/// <summary>
	/// Starts creation and calls cb with the object when done; the call returns at once.
	/// </summary>
	public void CreateXObjectAndCallback(GameObject master, JsonTree ps, Vector3 pos, Quaternion orient, XOBJECT_CREATE_CB cb)
	{
		StartCoroutine(__CreateXObjectAndCallback(master, ps, pos, orient, cb));
	}

	IEnumerator __CreateXObjectAndCallback(GameObject master, JsonTree ps, Vector3 pos, Quaternion orient, XOBJECT_CREATE_CB cb)
	{
		Coroutine<GameObject> w = StartCoroutine<GameObject>(CreateXObjectAsync(master, ps, pos, orient));
		yield return w.coroutine;

		if (cb != null) cb(w.Value);
	}

	/// <summary>
	/// Builds a hero (or any "object" row) under the scene root, named by "hint" when given and by
	/// id otherwise. With a master it becomes the master's child and joins the master's camp. Once
	/// PropController has started, it gets a shadow and is yielded.
	/// </summary>
	public IEnumerator CreateXObjectAsync(GameObject master, JsonTree heroProp, Vector3 pos, Quaternion orient)
	{
		string id = heroProp.GetString("id");
		
		JsonTree hero_prototype;
		// Heroes take their prototype from the "object" config by id.
		if (heroProp.prototype == null)
		{
			 hero_prototype = ConfigManager.GetConfig("object", id);
			heroProp.prototype = hero_prototype;
		}
		
		string hint = heroProp.GetString("hint");
		
		GameObject go = GlobalManager.CreateEmptyObject(GlobalManager.sceneRoot, hint == string.Empty? id : hint);

		go.CheckAddComponent<EventController>();
		
		go.CheckAddComponent<GuideController>();

		PropController propCtrl = go.CheckAddComponent<PropController>();

		SphereCollider collider = go.CheckAddComponent<SphereCollider>();
		
		go.CheckAddComponent<BehaviorController>();
	    
		go.CheckAddComponent<SensorController>();
		GridController gridCtrl = go.CheckAddComponent<GridController>();

		go.CheckAddComponent<StaticController>();

		go.CheckAddComponent<DeadController>();
		AddCombatParts(go, heroProp.GetString("res_path"));
        
		propCtrl.SetJson(heroProp);

		if (master != null)
		{
			// A mastered hero gets HeroController and a kinematic, gravity-free Rigidbody, so
			// physics does not move it while it stays under the master's transform.
			go.CheckAddComponent<HeroController>();
			Rigidbody rb = go.CheckAddComponent<Rigidbody>();
			rb.isKinematic = true;
			rb.useGravity = false;
			SphereCollider sc = go.CheckAddComponent<SphereCollider>();
			go.transform.parent = master.transform;

			propCtrl.SetString("camp", master.GetPropController().GetString("camp"));
		}
		else
		{
			string camp_id = LocalUIDGenerator.NextUID();
			propCtrl.SetString("camp", camp_id);
		}
		
		// pos/orient are handed over as the "po" and "or" props; they are not applied to the
		// transform here.
		propCtrl.SetObject("po", pos, false);
		propCtrl.SetObject("or", orient.eulerAngles, false);
		
		while (!propCtrl.isStarted)
		{
			yield return new WaitForEndOfFrame();
		}

		GameObject shadowAsset = Resources.Load("Prefabs/shadow") as GameObject;
		GameObject shadowGo = GameObject.Instantiate(shadowAsset) as GameObject;
		// The shadow follows the hero through ShadowController.master_object, which is set by a
		// posted action.
		shadowGo.PostAction((xo)=>{xo.CheckAddComponent<ShadowController>().master_object = go;});

		yield return go;

		// Runs only if the caller keeps iterating past the yielded object; it then posts the
		// "hero_create" event with the master and the hero.
		go.PostAction((xo)=>{GlobalManager.instance.eventService.FireEvent("hero_create", JsonTree.Create("master", go, xo));});
	}

	// A fighting unit: tagged as a logic object, its model (res_path) under it, and the controllers
	// that the behaviour states, skills and HUD look up on it.
	static void AddCombatParts(GameObject go, string res_path)
	{
		go.tag = GlobalManager.TAG_LOGIC_OBJECT;
		GlobalManager.CreatePrefab(go, res_path);
		go.CheckAddComponent<AnimationController>();
		go.CheckAddComponent<CombatController>();
		go.CheckAddComponent<MoveController>();
		go.CheckAddComponent<EffectController>();
		go.CheckAddComponent<ActiveSkillController>();
		go.CheckAddComponent<AvatarController>();
	}

	public void DestroyXObject(GameObject go)
	{
		GameObject.Destroy(go);
	}

	/// <summary>
	/// Takes a shell object from the empty-object pool under the cache key type. The delegate is
	/// the factory the pool uses when it needs a new shell: it adds the FxEffect subclass that
	/// matches type. For an unknown type it logs, destroys the object and returns null.
	/// </summary>
	static GameObject __AllocateFxObject(string type, string fx_id)
	{
		GameObject Result = null;
		Result = EmptyObjectPool.instance.Allocate(
			GlobalManager.sceneRoot,
			type,
			Vector3.zero,
			Quaternion.identity,
			delegate () 
			{ 
				GameObject res = GlobalManager.CreateEmptyObject(GlobalManager.sceneRoot, fx_id);
				switch (type)
				{
				case "fly":
				case "spline_fly":
				case "fly_sin":
					res.AddComponent<FlyFxEffect>();
					break;
				case "fly_surround":
					res.AddComponent<FlySurroundFxEffect>();
					break;
				case "fall":
					res.AddComponent<FallFxEffect>();
					break;
				case "fly_collider":
					res.AddComponent<FlyColliderFxEffect>();
					break;
				case "scene":
					res.AddComponent<SceneFxEffect>();
					break;
				case "attach":
					res.AddComponent<AttachFxEffect>();
					break;
				case "chain":
					res.AddComponent<ChainFxEffect>();
					break;
				case "chainLightning":
					res.AddComponent<ChainLightningFxEffect>();
					break;
				case "chainFly":
					res.AddComponent<ChainFlyFxEffect>();
					break;
				case "frost":
					res.AddComponent<FrostFxEffect>();
					break;
				case "screen_shake":
					res.AddComponent<ScreenShakeFxEffect>();
					break;
				default:
					Debug.LogError("fail to find fx type fx id:" + fx_id);
					GameObject.Destroy(res);
					res = null;
					break;
				}

				return res; 
			}
			);
		// A pooled shell may last have served another fx id of the same type, so the name is set
		// again on every allocation.
		Result.name = fx_id;

		return Result;
	}

	/// <summary>
	/// Builds an effect from props holding "fx_id". The "fx" config row becomes the prototype when
	/// none is set, so "type" can come from that row. The FxEffect is initialised with the props
	/// and its particle systems are restarted.
	/// </summary>
	public static GameObject CreateFxEffect(JsonTree ps)
	{
		string fx_id = ps.GetString("fx_id");

		JsonTree fx_proto;
		if (ps.prototype == null)
		{
			fx_proto = ConfigManager.GetConfig("fx", fx_id);
			ps.prototype = fx_proto;
		}
		
		GameObject go = null;

		string type = ps.GetString("type");

		go = __AllocateFxObject(type, fx_id);

		if (go)
		{
			FxEffect fx = go.GetComponent<FxEffect>();

			fx.Init(ps);
		}
		
		// Each particle system is cleared and restarted from a tiny simulated step before playing.
		// This keeps a reused pooled effect from resuming its old particles.
		ParticleSystem[] psr = go.GetComponentsInChildren<ParticleSystem>();
		foreach (ParticleSystem p in psr){
			p.Clear();
			p.Simulate(0.0001f, false, true);
			p.Play();
		}
		
		return go;
	}
	
	/// <summary>
	/// Undoes CreateFxEffect. Children go back to the resource pool first, then the effect is
	/// disposed and its shell goes back to the empty-object pool. The order leaves the pooled shell
	/// with no children. The object must still be active.
	/// </summary>
	public static void DestroyFxEffect(FxEffect fx)
	{
		GlobalManager.Assert(fx.gameObject.activeSelf);
		Transform t = fx.transform;
		int i;
		// Goes from the last child down, because freeing a child to the pool removes it from this
		// transform and shifts the indices.
		for (i = t.childCount - 1; i >= 0; i--)
		{
			GameObject go = t.GetChild(i).gameObject;
			ResourceObjectPool.instance.Free(go);
		}
		GlobalManager.Assert(t.childCount == 0);
		
		fx.Dispose();
		EmptyObjectPool.instance.Free(fx.gameObject);
	}

	/// <summary>
	/// Loads the prefab asynchronously, instantiates it at pos/orient, and yields it. If loading
	/// fails, it logs and ends without yielding an object. SetParent's third argument is true only
	/// when both pos and orient are the defaults.
	/// </summary>
	public IEnumerator CreatePrefabAsync(GameObject parent, string path, Vector3 pos, Quaternion orient)
	{
		Coroutine<GameObject> w = StartCoroutine<GameObject>(ResourceManager.LoadAssetAsync<GameObject>(path));
		yield return w.coroutine;

		GameObject prefab = w.Value as GameObject;
		if (!prefab)
		{
			Debug.LogError("fail to find prefab " + path);
			yield break;
		}

		GameObject go = Instantiate(prefab, pos, orient) as GameObject;

		if (parent != null)
		{
			GameObjectEx.SetParent(go, parent, pos == Vector3.zero && orient == Quaternion.identity);
		}

		w.Dispose();

		yield return go;
	}

	/// <summary>
	/// Makes a trigger sphere on the "Trigger" layer, centred on xo's current position. Its radius
	/// is 1.5 times xo's "alert_radius" (4 gives 6). SleepAlerter keeps a reference to xo.
	/// </summary>
	public static GameObject CreateSleepAlerter(GameObject xo)
	{
		GameObject go = GlobalManager.CreateEmptyObject(GlobalManager.sceneRoot, "alerter");
		go.layer = LayerMask.NameToLayer("Trigger");
		go.tag = "Trigger";

		SphereCollider sc = go.CheckAddComponent<SphereCollider>();
		sc.center = xo.GetPosition();
		sc.radius = xo.GetBehaviorController().behaviorCfg.GetFloat("alert_radius") * 1.5f;
		sc.isTrigger = true;
		
		SleepAlerter alerter = go.CheckAddComponent<SleepAlerter>();
		alerter.alerter_object = xo;

		return go;
	}

	/// <summary>
	/// Makes a land-mine object at pos and starts its attack at once. The "diyuwangling" type gets
	/// its own controller; any other type gets LandMineAttackController.
	/// </summary>
	public static GameObject CreateLandMineObject(Vector3 pos, AttackContext cxt)
	{
		GameObject go = GlobalManager.CreateEmptyObject(GlobalManager.sceneRoot, "land_mine_" + cxt.skillProp.GetString("id"));
		go.SetPosition(pos);
        
		//地雷类型配置判断是哪种地雷。
		string landMineType = cxt.skillProp.GetString("landmine_type");
		if (landMineType == "diyuwangling")
		{
			DiYuWangLingAttackController ctrl = go.CheckAddComponent<DiYuWangLingAttackController>();
			ctrl.attackCxt = cxt;
			ctrl.DoAttack();
		}
		else
		{
			LandMineAttackController ctrl = go.CheckAddComponent<LandMineAttackController>();
			ctrl.attackCxt = cxt;
			ctrl.DoAttack();
		}
        
		return go;
	}

	/// <summary>
	/// Takes a box from the resource pool, tags it "Box", puts it on the "Box" layer and
	/// initialises it with the item and callback. Any exception is logged and gives null.
	/// </summary>
	public static GameObject CreateBox(Vector3 pos, Quaternion orient, string res_path, JsonTree item, EventDelegate.Callback cb = null)
	{
		try {
			GameObject go;

            go = ResourceObjectPool.instance.Allocate(GlobalManager.sceneRoot, res_path, pos, orient);
            go.tag = "Box";
            go.name = "box";
            go.layer = LayerMask.NameToLayer("Box");

            ItemBoxController icf = go.CheckAddComponent<ItemBoxController>();
            icf.Init(item, cb);

			return go;
		}
		catch (Exception ex)
		{
			GlobalManager.LogException(ex);
			return null;
		}
	}

    /// <summary>
    /// Same as CreateBox, but the box carries a money count.
    /// </summary>
    public static GameObject CreateMoneyBox(Vector3 pos, Quaternion orient, string res_path, int count, EventDelegate.Callback cb)
    {
        try
        {
            GameObject go;

            go = ResourceObjectPool.instance.Allocate(GlobalManager.sceneRoot, res_path, pos, orient);
            go.tag = "Box";
            go.name = "box";
            go.layer = LayerMask.NameToLayer("Box");

            MoneyBoxController mbc = go.CheckAddComponent<MoneyBoxController>();
            mbc.Init(count, cb);

            return go;
        }
        catch (Exception ex)
        {
            GlobalManager.LogException(ex);
            return null;
        }
    }

    /// <summary>
    /// Same as the other boxes, but this one is named after res_path and set to open automatically
    /// or not.
    /// </summary>
    public static GameObject CreateExploreBox(Vector3 pos, Quaternion orient, string res_path, bool isAutoOpen, CsCallbackFunc cb)
    {
        try
        {
            GameObject go;
			
            go = ResourceObjectPool.instance.Allocate(GlobalManager.sceneRoot, res_path, pos, orient);
            go.tag = "Box";
            go.name = res_path;
            go.layer = LayerMask.NameToLayer("Box");

            ExploreBoxController mbc = go.CheckAddComponent<ExploreBoxController>();
            mbc.Init(isAutoOpen, cb);

            return go;
        }
        catch (Exception ex)
        {
            GlobalManager.LogException(ex);
            return null;
        }
    }

	/// <summary>
	/// Drops a gravestone onto the terrain below pos with a random tilt. It returns null when no
	/// terrain is hit and logs any exception as null.
	/// </summary>
	public static GameObject CreateCorpse(Vector3 pos)
	{
		try {
			GameObject go;
			// The ray starts at y = 10 and points down, so it finds ground lower than that height
			// only.
			Vector3 rayOrigin = pos;
			rayOrigin.y = 10;

			RaycastHit hit;
			GameObject terrain = GlobalManager.RaycastTerrain(new Ray(rayOrigin, Vector3.down), out hit);
			if (null != terrain)
			{
				string res_path = MUBEI_RES;

	            go = ResourceObjectPool.instance.Allocate(GlobalManager.sceneRoot, res_path, hit.point, Quaternion.identity);
	            go.tag = "Corpse";
	            go.name = "corpse";
	            go.layer = LayerMask.NameToLayer("Corpse");

				// Each axis gets a tilt from -30 to 30 degrees taken from the shared combat random
				// stream, so every corpse uses up three values from it.
				XRandom xr = GlobalManager.combatRandom;
				Quaternion rot = Quaternion.Euler(new Vector3(xr.Range(-30.0f, 30.0f), xr.Range(-30.0f, 30.0f), xr.Range(-30.0f, 30.0f)));
				GameObject mubei_body = GameObjectEx.FindSubObject(go, "mubei_body");
				mubei_body.transform.rotation = rot;

				return go;
			}
			return null;
		}
		catch (Exception ex)
		{
			GlobalManager.LogException(ex);
			return null;
		}
	}

	[ContextMenu("Test")]
	void __Test()
	{
		StartCoroutine(Test());
	}

	/// <summary>
	/// Creates hero "101", then creates and destroys fx "11223" a hundred times. The assertion
	/// requires the pool cache for that fx type to end the same size as before or one larger. That
	/// holds when a single shell is reused on every round.
	/// </summary>
	public override IEnumerator Test()
	{
		Coroutine<GameObject> wo = StartCoroutine<GameObject>(CreateXObjectAsync(GlobalManager.main_actor, JsonTree.Create("id", "101")));
		yield return wo.coroutine;
		GameObject hero = wo.Value;

		string id = "11223";
		string fx_type = ConfigManager.GetConfig("fx", id).GetString("type");
		CacheObjectList cache = EmptyObjectPool.instance.__GetOrCreateCache(fx_type);
		int old_count = cache.cache_size;

		int k;
		for (k = 0; k < 100; k++)
		{
			GameObject fx = CreateFxEffect(JsonTree.Create("fx_id", id, "src_object", hero));
			DestroyFxEffect(fx.GetComponent<FxEffect>());
		}

		GlobalManager.Assert(old_count == cache.cache_size || old_count == cache.cache_size - 1);
	}

	/// <summary>
	/// Marks the item box, money box, gravestone and shadow resources for preloading.
	/// </summary>
	public static void GetPreLoadResource(Dictionary<string, bool> preloads)
	{
		preloads[ITEM_BOX_RES] = true;
        preloads[MONEY_BOX_RES] = true;
		preloads[MUBEI_RES] = true;
		preloads[SHADOW_RES] = true;
	}
}
