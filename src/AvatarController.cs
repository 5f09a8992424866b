/*
 * Drives an avatar's on-screen presentation. It spawns a HUD widget with a blood bar, name label
 * and floating text, and wires that widget to combat and property events. It also keeps a registry
 * of attached effects keyed by local UIDs, and handles fading, visibility, the hit-flash overlay
 * and scale requests. OnStart must run first: it caches the sibling controllers that the HUD
 * listeners, effect calls and SmartUpdate read, builds the HUD, and only then starts the periodic
 * SmartUpdate. PropController properties are the shared channel, so the blood-bar timers flip the
 * "show_blood_bar" property and the listener toggles the widget.
 */
using System.Collections.Generic;

using System.Text;
using UnityEngine;

public class AvatarController : XObjectBehaviour
{
	/// <summary>
	/// Seconds left before SmartUpdate hides the blood bar; it only counts down while the bar is
	/// active.
	/// </summary>
	private float m_combatBloodBarShowTime;
	/// <summary>
	/// Remaining hit-flash time. ShowBeHitFlash sets it to 0.4 and SmartUpdate counts it down while
	/// the overlay is on.
	/// </summary>
	private float m_beHitFlashTime;
	/// <summary>
	/// Mirrors the last state passed to gameObject.SetOverlay so that SetOverlay can skip repeated
	/// calls.
	/// </summary>
	private bool m_overlay;
	private PropController m_propCtrl;
	private EventController m_evtCtrl;
	private AnimationController m_animCtrl;
	private CombatController m_combatCtrl;
	private ActiveSkillController m_activeSkillCtrl;
	private XMultiSmoothSlideBar m_bloodBar;
	private UILabel m_nameLbl;
	private HudUIBehavior m_hud;
	/// <summary>
	/// Filled by RecordMeshRenderer with child mesh and skinned renderers that are not body or
	/// shadow parts.
	/// </summary>
	private List<Renderer> m_meshRenderers = new List<Renderer>();
	/// <summary>
	/// Attached effects, keyed by the local UID that AddFX returns to callers.
	/// </summary>
	private Dictionary<string, FxEffect> m_fxEffects = new Dictionary<string, FxEffect>();
	/// <summary>
	/// Reused by FlowTextByID to join the head text and the caller's text without allocating a new
	/// builder per call.
	/// </summary>
	private StringBuilder m_sb = new StringBuilder();

	public List<Renderer> meshRenderers
	{
		get{ return m_meshRenderers;}
	}

	protected override void OnStart()
	{
		base.OnStart();

		// The controllers must be cached before __CreateHud, whose listeners read combat HP and
		// properties through them.
		m_combatCtrl = gameObject.GetCombatController();
		m_propCtrl = gameObject.GetComponent<PropController>();
		m_evtCtrl = gameObject.GetComponent<EventController>();
		m_animCtrl = gameObject.GetComponent<AnimationController>();
		m_activeSkillCtrl = gameObject.GetActiveSkillController();
		RecordMeshRenderer();

		__CreateHud();

		// Whenever the freeze controller reports a change, this pauses or resumes the avatar
		// depending on whether this object should currently be frozen.
		CombatFreezeController.instance.SetListener(this, (e) =>
		{
			if (CombatFreezeController.IsShouldBeFreeze(gameObject))
			{
				this.Pause();
			}
			else
			{
				this.Resume();
			}
		});

		// Started last because SmartUpdate reads m_bloodBar, which exists only after __CreateHud.
		StartSmartUpdate();
	}

	void OnDestroy()
	{
		// The HUD lives under the global HUD root rather than under this object, so it has to be
		// destroyed explicitly; this is skipped while the application is quitting.
		if (GlobalManager.isQuitting)
			return;

		__DestroyHUd();
	}

	void OnEnable()
	{
		base.OnEnable();
		// The HUD is not a child of the avatar, so its active state is mirrored by hand on enable
		// and disable.
		if (m_hud)
		{
			m_hud.gameObject.SetActive(true);
		}
	}

	void OnDisable()
	{
		// During quit the whole method is skipped, base call included.
		if (GlobalManager.isQuitting)
			return;

		base.OnDisable();
		if (m_hud)
		{
			m_hud.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Applies all three name properties together: visibility from show_name, the localization key
	/// from name, and the colour mapped from the integer quality.
	/// </summary>
	void RefreshName()
	{
		m_nameLbl.enabled = m_propCtrl.GetBool("show_name");
		
		m_nameLbl.SetTextKey(m_propCtrl.GetString("name"));


		int quality =  m_propCtrl.GetInt("quality");
		m_nameLbl.color =  XColorTable.QualityToColor(quality);
	}

	/// <summary>
	/// These overloads fall through to the five-argument form with an empty bone name and a keep
	/// time of 0, so neither key is written.
	/// </summary>
	public string AddFX(GameObject sender, string fx_id)
	{
		return AddFX(sender, fx_id, null);
	}

	public string AddFX(GameObject sender, string fx_id, string belong_skill_id)
	{
		return AddFX(sender, string.Empty, fx_id, belong_skill_id, 0);
	}

	/// <summary>
	/// Builds an effect config, spawns the effect and records it. It returns the effect's local UID
	/// for use with GetFx and RemoveFX, or an empty string when fxID is empty or creation fails.
	/// </summary>
	public string AddFX(GameObject sender, string boneName, string fxID, string belong_skill_id, float keep_time)
	{
		if (fxID == string.Empty)
			return string.Empty;

		JsonTree fxCfg = JsonTree.AllocateJsonTree();

		fxCfg.SetString("fx_id", fxID);
		fxCfg.SetObject("src_object", this.gameObject);
		fxCfg.SetObject("sender", sender);
		fxCfg.SetString("belong_skill_id", belong_skill_id);
		// An empty bone name and a zero keep time are treated as unset and left out of the config.
		if (boneName != string.Empty)
		{
			fxCfg.SetString("bone_name", boneName);
		}

		if (keep_time != 0)
		{
			fxCfg.SetFloat("keep_time", keep_time);
		}

		if(fxCfg.prototype == null)
		{
			JsonTree prototype = ConfigManager.GetConfig("fx", fxID);
			fxCfg.prototype = prototype;
		}

		// Every type except "frost" is overwritten with "attach" before the effect is created.
		if (fxCfg.GetString("type") != "frost")
		{
			fxCfg.SetString("type", "attach");
		}

		GameObject fx = ObjectBuilder.CreateFxEffect(fxCfg);

		if (fx == null)
			return string.Empty;

		// A fresh local UID is used as the key, so the same fxID can be attached several times and
		// each instance removed on its own.
		string localUID = LocalUIDGenerator.NextUID();
		m_fxEffects[localUID] = fx.GetComponent<FxEffect>();
		return localUID;
	}

	/// <summary>
	/// Drops the registry entry for the given effect using a linear search by value. Only the first
	/// matching entry is removed, and nothing happens if the effect is not tracked.
	/// </summary>
	public void OnAttachFxDestroyed(FxEffect fx)
	{
		string uid = null;
		foreach (var pair in m_fxEffects)
		{
			if (pair.Value == fx)
			{
				uid = pair.Key;
				break;
			}
		}

		if (uid != null)
		{
			m_fxEffects.Remove(uid);
		}
	}

	public FxEffect GetFx(string fx_uid)
	{
		FxEffect fx;

		if (m_fxEffects.TryGetValue(fx_uid, out fx))
		{
			return fx;
		}

		return null;
	}

	/// <summary>
	/// A null UID is ignored. The entry is removed from the registry first, and the effect is
	/// destroyed only if it still exists.
	/// </summary>
	public void RemoveFX(string fx_uid)
	{
		if (fx_uid == null)
			return;

		FxEffect fx;
		if (m_fxEffects.TryGetValue(fx_uid, out fx))
		{
			m_fxEffects.Remove(fx_uid);
			if (fx != null)
			{
				ObjectBuilder.DestroyFxEffect(fx);
			}
		}
	}

	/// <summary>
	/// Destroys every tracked effect except hit and screen-shake effects, then clears the whole
	/// registry. Those two kinds keep running but can no longer be reached through GetFx or
	/// RemoveFX.
	/// </summary>
	public void RemoveAllFX()
	{
		foreach (var pair in m_fxEffects)
		{
			if (pair.Value != null)
			{
				if (pair.Value.isHitFx || pair.Value.isScreenShakeFx)
					continue;
				ObjectBuilder.DestroyFxEffect(pair.Value);
			}
		}

		m_fxEffects.Clear();
	}

	/// <summary>
	/// Depth-first search that checks obj itself before its children and returns the first match in
	/// that order, or null if there is none.
	/// </summary>
	GameObject FindChildByName(string name, GameObject obj)
	{
		if (obj.name == name)
			return obj;

		foreach (Transform child in obj.transform)
		{
			GameObject found = FindChildByName(name, child.gameObject);
			if (found)
			{
				return found;
			}
		}

		return null;
	}

	/// <summary>
	/// Relies on m_hud, which exists only between OnStart and __DestroyHUd.
	/// </summary>
	public void FlowText(string text, string template, string color, int font_size)
	{
		m_hud.flowCtrl.AddText(text, template, color, font_size);
	}

	/// <summary>
	/// Positive picks the buf_ text and colour, otherwise the debuf_ pair. The text key is
	/// localized, while template and font size are shared. An unknown flow_id shows nothing.
	/// </summary>
	public void FlowBuffText(string flow_id, bool positive)
	{
		JsonTree flowTipCfg = ConfigManager.GetConfig("effect_flow_tip", flow_id);
		if (flowTipCfg != null)
		{
			string text = null;
			string color = null;

			if (positive)
			{
				text = flowTipCfg.GetString("buf_text");
				color = flowTipCfg.GetString("buf_color");
			}
			else
			{
				text = flowTipCfg.GetString("debuf_text");
				color = flowTipCfg.GetString("debuf_color");
			}

			FlowText(Localization.Get(text), flowTipCfg.GetString("template"), color,
				flowTipCfg.GetInt("font_size"));
		}
	}

	/// <summary>
	/// Reads only the buf_ keys. When buf_text is set, its localized value is prefixed to text;
	/// otherwise text is shown as given.
	/// </summary>
	public void FlowTextByID(string flow_id, string text = "")
	{
		JsonTree flowTipCfg = ConfigManager.GetConfig("effect_flow_tip", flow_id);
		if (flowTipCfg != null)
		{
			string headText = flowTipCfg.GetString("buf_text");
			if (!string.IsNullOrEmpty(headText))
			{
				// Clears the shared builder, because it still holds the previous call's content.
				m_sb.Remove(0, m_sb.Length);
				m_sb.Append(Localization.Get(headText));
				m_sb.Append(text);
				text = m_sb.ToString();
			}

			FlowText(text, flowTipCfg.GetString("template"), flowTipCfg.GetString("buf_color"),
				flowTipCfg.GetInt("font_size"));
		}
	}

	/// <summary>
	/// Starts from the first renderer's bounds rather than the default Bounds, which Encapsulate
	/// would stretch to include the origin. With no renderers, it returns the default zero-size
	/// Bounds at the origin.
	/// </summary>
	Bounds CalculateBounds()
	{
		Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
		Bounds bound = new Bounds();
		for (int i = 0; i < renderers.Length; ++i)
		{
			if (i == 0)
			{
				bound = renderers[i].bounds;
			}
			else
			{
				bound.Encapsulate(renderers[i].bounds);
			}
		}

		return bound;
	}

	/// <summary>
	/// Fades the skinned meshes over time seconds and, after the same delay, disables all
	/// renderers. The delayed call does nothing if the object is already gone.
	/// </summary>
	public void FadeOut(float time)
	{
		StartCoroutine(__FadeOut(time));

		DelayCall(time, (e) =>
			{
				if (this.gameObject == null)
					return;

				SetVisible(false);
			});
	}

	System.Collections.IEnumerator __FadeOut(float time)
	{
		SkinnedMeshRenderer[] skinRenderers = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
		foreach (SkinnedMeshRenderer renderer in skinRenderers)
		{
			// Reading renderer.material gives this renderer its own material instance, so the
			// shader swap does not change shared materials.
			Material mat = renderer.material;
			mat.shader = Shader.Find("Unlit/Texture-Fade");
		}

		float startTime = GetTime();
		float endTime = GetTime() + time;
		while (true)
		{
			float now = GetTime();

			if (now > endTime)
				yield break;

			// Linear fade from 1 to 0. For example, with time 2 and 0.5 seconds elapsed, fade is 1
			// - 0.25 = 0.75.
			float fade = Mathf.Max(1.0f - (now - startTime) / time, 0f);
			foreach (SkinnedMeshRenderer renderer in skinRenderers)
			{
				Material mat = renderer.material;
				mat.SetFloat("_Fade", fade);
			}
			yield return null;
		}
	}

	/// <summary>
	/// Toggles every renderer under this object and always returns true.
	/// </summary>
	public bool SetVisible(bool b)
	{
		Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
		foreach (Renderer renderer in renderers)
		{
			renderer.enabled = b;
		}

		return true;
	}

	public void ShowCombatBloodBar()
	{
		ShowCombatBloodBar(0);
	}

	/// <summary>
	/// A show_time of 0 means the misc config's combat_blood_bar_show_time is used. Setting the
	/// property shows the bar through the listener registered in __CreateHud.
	/// </summary>
	public void ShowCombatBloodBar(float show_time)
	{
		if (show_time == 0)
		{
			show_time = ConfigManager.GetConfig("misc").GetFloat("combat_blood_bar_show_time");
		}

		m_combatBloodBarShowTime = show_time;
		m_propCtrl.SetBool("show_blood_bar", true);
	}

	public void HiddenCombatBloodBar()
	{
		m_propCtrl.SetBool("show_blood_bar", false);
	}

	/// <summary>
	/// Turns the overlay on for 0.4 seconds; SmartUpdate turns it off again.
	/// </summary>
	public void ShowBeHitFlash()
	{
		m_beHitFlashTime = 0.4f;
		SetOverlay(true);
	}

	/// <summary>
	/// Setting show_blood_bar to false fires the listener that deactivates the bar, which also
	/// stops this countdown. The hit flash stays on while an active skill is running and is cleared
	/// on the first update after the skill ends, once its time has run out.
	/// </summary>
	protected override void SmartUpdate()
	{
		if (m_bloodBar.gameObject.activeSelf)
		{
			m_combatBloodBarShowTime -= Time.deltaTime;
			if (m_combatBloodBarShowTime <= 0)
			{
				m_propCtrl.SetBool("show_blood_bar", false);
			}
		}
		if(m_overlay)
		{
			m_beHitFlashTime -= Time.deltaTime;
			if(!m_activeSkillCtrl.IsActiveSkillState() && m_beHitFlashTime <= 0)
			{
				SetOverlay(false);
			}
		}
	}

	/// <summary>
	/// Called once from OnStart; the assert makes sure a second HUD is never created over the
	/// first.
	/// </summary>
	void __CreateHud()
	{
		GlobalManager.Assert(m_hud == null);
		m_hud = XStyleMgr.instance.AddWidget(GlobalManager.hudRoot, "Hud").GetComponent<HudUIBehavior>();
		m_hud.Init(gameObject);

		m_bloodBar = m_hud.bloodBar;

		GlobalManager.Assert(m_bloodBar);
		// The initial fill is HP over max HP as a fraction, so 30 of 120 gives 0.25.
		m_bloodBar.SetTargetValue((float)m_combatCtrl.GetHP() / (float)m_combatCtrl.GetMaxHP());
		// The bar is green for the main player hero and red for every other avatar.
		if (gameObject.IsMainPlayerHero())
		{
			m_bloodBar.SetBarForegroundSprite("ProgressBar8_Green");
		}
		else
		{
			m_bloodBar.SetBarForegroundSprite("ProgressBar8_Red");
		}

		m_evtCtrl.SetEventListener("property_change.hp", this, (evt) =>
		{
			int maxHp = m_combatCtrl.GetMaxHP();
			int hp = m_combatCtrl.GetHP();
			m_bloodBar.SetTargetValue((float)hp / (float)maxHp, true);

		});

		m_evtCtrl.SetEventListener("e_cp.max_hp", this, (evt) =>
		{
			m_bloodBar.SetTargetValue((float)m_combatCtrl.GetHP() / (float)m_combatCtrl.GetMaxHP());
		});

		m_evtCtrl.SetEventListener("property_change.show_blood_bar", this, (evt) =>
		{
			m_bloodBar.gameObject.SetActive(m_propCtrl.GetBool("show_blood_bar"));
		});

		// Applies the current property once here, since the listener only fires on later changes.
		m_bloodBar.gameObject.SetActive(m_propCtrl.GetBool("show_blood_bar"));

		m_nameLbl = m_hud.nameLbl;

		RefreshName();

		// A name change only updates the text key, while a show_name change reruns RefreshName,
		// which also reapplies visibility and the quality colour.
		m_evtCtrl.SetEventListener("property_change.name", this, (evt) =>
		{
			m_nameLbl.SetTextKey(m_propCtrl.GetString("name"));
		});


		m_evtCtrl.SetEventListener("property_change.show_name", this, (evt) =>
		{
			RefreshName();
		});

	}

	/// <summary>
	/// m_hud is cleared even when the widget is already gone, so OnEnable and OnDisable stop
	/// touching it.
	/// </summary>
	void __DestroyHUd()
	{
		if (m_hud)
		{
			XStyleMgr.instance.DestroyWidget(m_hud.gameObject);
		}

		m_hud = null;
	}

	/// <summary>
	/// Rebuilds the list from scratch, so repeated calls do not duplicate entries. A renderer is
	/// left out when its own name contains "_body_" or starts with "shadow", or when any ancestor's
	/// name contains "_body_"; for example, a mesh under "hero_body_01" is excluded.
	/// </summary>
	void RecordMeshRenderer()
	{
		m_meshRenderers.Clear();

		MeshRenderer[] childMeshRenderers = gameObject.GetComponentsInChildren<MeshRenderer>();
		foreach (var mesh in childMeshRenderers)
		{
			string meshName = mesh.gameObject.name;
			if (meshName.IndexOf("_body_") != -1 || meshName.StartsWith("shadow"))
				continue;

			Transform parent = mesh.transform.parent;
			bool existBody = false;
			while (parent != null)
			{
				if (parent.name.IndexOf("_body_") != -1 || meshName.StartsWith("shadow"))
				{
					existBody = true;
					break;
				}
				parent = parent.transform.parent;
			}
			if (!existBody)
			{
				m_meshRenderers.Add(mesh);
			}
		}

		// Skinned renderers go through the same filter as the mesh renderers above.
		SkinnedMeshRenderer[] skinRenderers = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
		foreach (var mesh in skinRenderers)
		{
			if (mesh.gameObject.name.IndexOf("_body_") != -1 || mesh.gameObject.name.StartsWith("shadow"))
				continue;
			Transform parent = mesh.transform.parent;
			bool existBody = false;
			while (parent != null)
			{
				if (parent.name.IndexOf("_body_") != -1 || mesh.gameObject.name.StartsWith("shadow"))
				{
					existBody = true;
					break;
				}
				parent = parent.transform.parent;
			}
			if (!existBody)
			{
				m_meshRenderers.Add(mesh);
			}
		}
	}

	/// <summary>
	/// Does nothing when the state is unchanged, so repeated calls do not reapply the overlay.
	/// </summary>
	public void SetOverlay(bool b)
	{
		if(m_overlay == b)
		{
			return;
		}
		gameObject.SetOverlay(b);
		this.m_overlay = b;
	}

	/// <summary>
	/// Pushes a scale modifier and returns its UID, which CancelScale takes to remove it.
	/// </summary>
	public string Scale(float scale, float speed)
	{
		ModifierController modifierCtrl = gameObject.CheckAddComponent<ModifierController>();
		return modifierCtrl.AddScaleModifier(scale, speed);
	}

	public void CancelScale(string uid)
	{
		ModifierController modifierCtrl = gameObject.CheckAddComponent<ModifierController>();
		modifierCtrl.CancelScaleModifier(uid);
	}

	/// <summary>
	/// Registers the HUD and floating-text prefabs for preloading and pre-allocates 20
	/// floating-text objects in the pool.
	/// </summary>
	public static void GetPreLoadResource(Dictionary<string, bool> preloads)
	{
		preloads["cssRoot/flow_buf"] = true;
		preloads["cssRoot/Hud"] = true;

		ResourceObjectPool.instance.PreAllocate("cssRoot/flow_buf", 20);
	}
}
