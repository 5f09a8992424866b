/*
 * Renders a 3D model into a RenderTexture that is shown on this UITexture. PreviewModel picks a
 * preview node under the global root by setting name and rttNo, points its PreviewCamera at the
 * render texture, and schedules an XLoadModel. That model's callback parents the model under
 * "stand_pos", moves the node to layer "RTT_<rttNo>" (the only layer the camera culls to), and
 * starts an animation. Dragging rotates the model, clicking cycles the demo clips, and OnUpdate
 * returns to "Idle" once a non-idle clip has run its length.
 */
using UnityEngine;

public class XModelPreviewer : UITexture
{
	/// <summary>
	/// The rttNo setter clamps values above this to 7, so node and layer indices above 7 never
	/// occur.
	/// </summary>
	public const int MAX_PREVIEW_NODE_COUNT = 8;
	RenderTexture m_rt;
	Camera m_camera;
	Transform m_object_pos;
	GameObject m_previewNode;
	int m_rttNo = 0;
	Animation m_anim;
	string m_curAnimName;
	float m_idlePlayOverTime;
	string m_res_path = null;
	AudioClip m_audioClip;
	AudioSource m_audio;
	XLoadModel m_loadModel = new XLoadModel ();
	int m_curDemoAnimIndex = 0;
	string[] m_demoAnimList = {"Attack1", "Attack2", "Attack3", "Attack4", "Win"};
	float m_rotateFactor = 1.0f;
	string m_previewSetting = "preview";
	string m_prefixAnimName = string.Empty;

	public XModelPreviewer ()
	{
	}

	public string prefixAnimName{
		set
		{
			m_prefixAnimName = value;
		}
		get
		{
			return m_prefixAnimName;
		}
	}

	protected override void OnInit ()
	{
		base.OnInit ();
	}

	public float rotateFactor {
		get {
			return m_rotateFactor;
		}
		set {
			m_rotateFactor = value;
		}
	}

	public int rttNo {
		get {
			return m_rttNo;
		}
		// Clearing m_res_path stops the next PreviewModel call with the same path from being
		// skipped by its early return, so Init rebuilds against the node for the new index.
		set {
			if (m_rttNo == value)
				return;
			m_rttNo = value;
			if (m_rttNo > (MAX_PREVIEW_NODE_COUNT - 1))
				m_rttNo = (MAX_PREVIEW_NODE_COUNT - 1);
			m_res_path = string.Empty;
		}
	}
	bool m_isCanRotate = true;

	public bool isCanRotate{
		get{
			return m_isCanRotate;
		}	
		set{
			m_isCanRotate = value;
			// The collider follows the flag, so dragging and clicking work only while rotation is
			// allowed.
			var boxCollider = gameObject.GetComponent<BoxCollider>();
			if(boxCollider.enabled != value){
				boxCollider.enabled = value;
			}
		}
	}

	/// <summary>
	/// The collider is only added and sized to the widget when none exists, so that the NGUI drag
	/// and click events below can reach this object.
	/// </summary>
	protected override void OnStart ()
	{
		base.OnStart ();
		if (gameObject.GetComponent<BoxCollider> () == null) {
			gameObject.CheckAddComponent<BoxCollider> ();
			autoResizeBoxCollider = true;
			ResizeCollider ();
		}
	}

	/// <summary>
	/// The model turns about the Y axis by -delta.x * m_rotateFactor degrees. For example, a
	/// 10-pixel drag to the right at factor 1 gives -10 degrees.
	/// </summary>
	void OnDrag (Vector2 delta)
	{
		if (m_loadModel.value == null)
			return;
		float deltaX = -delta.x * m_rotateFactor;
		m_loadModel.value.transform.Rotate (new Vector3 (0f, deltaX, 0f));
	}

	/// <summary>
	/// The index advances even when the model lacks the clip, because PlayAnimation ignores unknown
	/// names. After "Win" (index 4), (4 + 1) % 5 wraps back to 0.
	/// </summary>
	void OnClick ()
	{
		PlayAnimation (m_demoAnimList [m_curDemoAnimIndex]);
		m_curDemoAnimIndex = (m_curDemoAnimIndex + 1) % m_demoAnimList.Length;
	}

	protected override void OnDisable ()
	{
		if (GlobalManager.isQuitting)
			return;
		base.OnDisable ();
		__StopPreview ();
	}

	/// <summary>
	/// The camera background is fully transparent, so only the model draws over the UI. The render
	/// texture is created once at the widget's size with a 16-bit depth buffer. It is re-created if
	/// it was released, as __StopPreview does. Exceptions are logged and swallowed, which can leave
	/// later fields unset.
	/// </summary>
	void Init ()
	{
		try {
			m_previewNode = GlobalManager.root.CheckCreateChildObject (m_previewSetting, (m_previewSetting + "_" + m_rttNo));
			previewNode.SetActive (true);
			m_camera = previewNode.FindSubObject ("PreviewCamera").GetComponent<Camera> ();
			m_camera.aspect = (float)width / height;
			m_camera.backgroundColor = new Color (0f, 0f, 0f, 0f);
			shader = Shader.Find ("Unlit/Premultiplied Colored");
			m_object_pos = previewNode.FindSubObjectRecursive ("stand_pos").transform;
			if (m_rt == null)
				m_rt = new RenderTexture (width, height, 16, RenderTextureFormat.Default);
			if (!m_rt.IsCreated ())
				m_rt.Create ();
			mainTexture = m_rt;
			RenderTexture.active = m_rt;
			m_camera.targetTexture = m_rt;
		} catch (System.Exception err) {
			GlobalManager.LogException (err);
		}
	}

	/// <summary>
	/// The previous load is cancelled so its late result gets destroyed instead of shown. m_anim is
	/// cleared so PlayAnimation and OnUpdate do nothing until the new model's callback sets it.
	/// </summary>
	public void PreviewModel (string previewSetting, string res_path, float scale)
	{
		if (m_previewSetting == previewSetting && m_res_path == res_path)
			return;
		m_res_path = res_path;
		m_previewSetting = previewSetting;
		Init ();
		if (m_loadModel != null)
			m_loadModel.Cancel ();
		m_anim = null;
		m_loadModel = new XLoadModel (m_res_path, scale, delegate() {
			m_loadModel.value.SetParent (m_object_pos.gameObject);
			previewNode.SetLayerRecursively(layer);
			// Only the preview layer is rendered. For example, layer 9 gives mask 1 << 9 = 512.
			m_camera.cullingMask = 1 << layer;
			FixShaders(m_loadModel.value);
			m_anim = m_loadModel.value.GetComponentInChildren<Animation>();
			// The prefix clip is used only if the model has it with a nonzero length; otherwise
			// playback falls back to "Idle".
			if (string.IsNullOrEmpty(prefixAnimName) || GetAnimationLength(prefixAnimName) == 0)
				PlayAnimation("Idle");
			else
				PlayAnimation(prefixAnimName);
			return;
		});
		ResourceManager.ScheduleWaitForRequest (m_loadModel);
	}

	/// <summary>
	/// Reading Renderer.material yields a per-renderer material instance, so swapping its shader
	/// affects only this model's renderers.
	/// </summary>
	void FixShaders(GameObject go)
	{
		var renderers = go.GetComponentsInChildren<Renderer>();
		foreach (var o in renderers)
		{
			if (o == null)
				continue;
			var m = o.material;
			if (m != null && m.shader.name == "Mobile/Particles/Additive")
			{
				m.shader = Shader.Find("Particles/AdditiveMask");
			}
		}
	}

	public void PreviewModel (string res_path, float scale)
	{
		PreviewModel ("preview", res_path, scale);
	}

	/// <summary>
	/// Returns 0 both when there is no Animation component and when the clip is missing, and
	/// callers treat 0 as "no usable clip".
	/// </summary>
	public float GetAnimationLength(string name)
	{
		if (m_anim == null)
			return 0;
		if (m_anim [name] != null)
			return (m_anim [name].length);
		return 0;
	}

	/// <summary>
	/// The stored end time lets OnUpdate switch back to Idle. For example, at Time.time 10 a clip
	/// of 1.5 s hands over to Idle after 11.5.
	/// </summary>
	public void PlayAnimation (string anim_name)
	{
		if (m_anim && m_anim [anim_name] != null) {
			m_curAnimName = anim_name;
			m_idlePlayOverTime = Time.time + GetAnimationLength (anim_name);
			m_anim.Play (anim_name);
			PlaySound (anim_name);
		}
	}

	public int layer {
		get {
			return LayerMask.NameToLayer ("RTT_" + m_rttNo);
		}
	}

	/// <summary>
	/// Cancel disposes the loaded model, and clearing m_res_path makes the next PreviewModel call
	/// reload even if the path is the same.
	/// </summary>
	public void __StopPreview ()
	{
		if (m_previewNode)
			m_previewNode.SetActive (false);
		m_loadModel.Cancel ();
		if (m_rt)
			m_rt.Release ();
		m_res_path = string.Empty;
	}

	/// <summary>
	/// Looks up or creates the node only when the field is unset; Init normally assigns it first.
	/// </summary>
	GameObject previewNode {
		get {
			if (m_previewNode == null) {
				m_previewNode = GlobalManager.root.CheckCreateChildObject (m_previewSetting, (m_previewSetting + m_rttNo));
			}
			return m_previewNode;
		}
	}

	[ContextMenu("SavePng")]
	void SavePng()
	{
		if (m_loadModel.value == null)
			return;
		string filename = Application.persistentDataPath + "/" + m_loadModel.value.name + ".png";
		CameraScreenCapture capture = m_camera.gameObject.CheckAddComponent<CameraScreenCapture>();
		capture.SaveRenderTexture(filename);
	}

	[ContextMenu("SaveMonsterPng")]
	void SaveMonsterPng()
	{
		StartCoroutine(__SaveMonsterPng());
	}

	/// <summary>
	/// For each name, the load gets one second before the render texture is saved as
	/// "icon_&lt;name&gt;.png" under the persistent data path.
	/// </summary>
	System.Collections.IEnumerator __SaveMonsterPng()
	{
		string[] monsters = {"niutouren_1", "niutouren_3", "niutouren_2", "rongyanjuren", "xiyifashi_1", "xiyifashi_2",
				"xiyifashi_3", "xiyifashi_4", "silingfashi_1", "silingfashi_2", "silingfashi_3", "kulouxiaobing", "kuloufashi_1",
				"kuloufashi_2", "kuloufashi_3", "kuloufashi_4", "kulouzhanshi_1", "kulouzhanshi_2", "kulouzhanshi_3", "kulouzhanshi_4",
				"kulouwang_1", "kulouwang_2", "kulouwang_3", "kulouwang_4", "laohulieren_1", "laohulieren_2", "laohulieren_3", "laohulieren_4",
				"baoxiangguai_1", "baoxiangguai_2"};

		foreach (var name in monsters) {
			prefixAnimName = string.Empty;
			PreviewModel (name, 1f);
			yield return new WaitForSeconds(1f);
			string filename = Application.persistentDataPath + "/icon_" + name + ".png";
			CameraScreenCapture capture = m_camera.gameObject.CheckAddComponent<CameraScreenCapture>();
			capture.SaveRenderTexture(filename);
		}
		yield return 0;
	}
	
	protected override void OnUpdate ()
	{
		base.OnUpdate ();
		if (m_anim == null)
			return;
		if (m_curAnimName != "Idle") {
			if (Time.time > m_idlePlayOverTime)
				PlayAnimation ("Idle");
		}
	}

	/// <summary>
	/// The asset name is the resource path plus "_s_" plus the lower-cased clip name. For example,
	/// "hero" and "Attack1" give "hero_s_attack1". The sound loops only when the Animation's
	/// wrapMode is Loop.
	/// </summary>
	void PlaySound (string anim_name)
	{
		if (m_loadModel.value == null)
			return;
		string audio_asset_bundle_name = m_res_path + "_s_" + anim_name.ToLower ();
		m_audioClip = GlobalManager.instance.LoadAudioClip (audio_asset_bundle_name);
		m_audio = m_loadModel.value.CheckAddComponent<AudioSource> ();
		if (m_audioClip != null && m_audio != null) {
			m_audio.clip = m_audioClip;
			m_audio.loop = m_anim.wrapMode == WrapMode.Loop;
			m_audio.Play ();
		}
	}

	//test
	public System.Collections.IEnumerator Test ()
	{
		Debug.Log ("start model preview test");
		var heroList = HeroController.GetAllHeros (delegate(JsonTree o) {
			return true;
		});
		foreach (var hero in heroList) {
			PreviewModel (hero.GetString ("res_path"), 1f);
			yield return new WaitForSeconds (1f);
		}
		Debug.Log ("end  model preview test");
	}
}
