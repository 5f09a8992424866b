/*
 * Drives one clickable city building. It keeps a child "title" text, labels it from the "feature"
 * config entry keyed by m_uiName, and tints it by whether the main actor has that feature open.
 * The tint is refreshed on each "level" property change once a main actor exists. OnClick works
 * only in the "City" state, and for an open feature with a non-empty m_uiName it sends the main
 * camera to its "CityBuilding" state with this building. OpenUI then routes m_uiName through
 * s_uiTypes to a shop, explore, the nation screen or a plain UI of that name.
 */
using UnityEngine;
using System.Collections.Generic;

public class CityBuildingController : XSmartBehaviour
{
    /// <summary>
    /// Found once in OnStart. UpdateCityBuildingTitle reads its TextMeshPro, so OnStart must run
    /// before any refresh.
    /// </summary>
    GameObject m_title;
    EventDelegate.Callback m_cb;
    public string m_uiName;
    GameObject m_cityCameraPos;

    /// <summary>
    /// Maps the m_uiName values that need a dedicated opener to a case number in OpenUI. Any other
    /// name falls through to UIMgr.ShowUI.
    /// </summary>
    static Dictionary<string, int> s_uiTypes = new Dictionary<string, int>(3)
    {
        { "goblin", 0 },
        { "explore", 1 },
        { "nation", 2 },
    };

    protected override void OnStart()
    {
        m_title = gameObject.FindSubObject("title");
        // If the main actor is created later, the level listener is attached at that point and the
        // title refreshed at once, since the check below finds no actor yet.
        GlobalManager.instance.eventService.SetEventListener("main_player_create", this, (e) =>{
            GlobalManager.main_actor.GetPropController().SetPropertyChangeEventListener("level", this, (xe)=>{
                this.UpdateCityBuildingTitle();
            });
            this.UpdateCityBuildingTitle();
        });
        // Covers an actor that already exists when this building starts.
        if(GlobalManager.main_actor)
        {
            GlobalManager.main_actor.GetPropController().SetPropertyChangeEventListener("level", this, (xe)=>{
                this.UpdateCityBuildingTitle();
            });    
        }
        UpdateCityBuildingTitle();
    }

    public void UpdateCityBuildingTitle()
    {
        TMPro.TextMeshPro title = m_title.GetComponent<TMPro.TextMeshPro>();
        if( title == null)
        {
            return;
        }
        //修改字體大小
        title.fontSize = 4;

        // With no config row for m_uiName, the text and colour keep their old values and only the
        // font size has changed.
        var data = ConfigManager.GetConfig("feature", m_uiName);
        if (null == data) { return; }

        var feature = data.GetString ("name");

        title.text = Localization.Get(feature);

        // With no main actor, the open-style gradient is shown, so titles are not greyed out
        // before the player exists.
        if(GlobalManager.main_actor)
        {
            var fc = GlobalManager.main_actor.GetFeatureController();
            //修改顏色
            if (fc.IsFeatureOpen(m_uiName)) {            
                title.colorGradient = new TMPro.VertexGradient(new Color32(236,188,127,255), new Color32(231,200,134,255), new Color32(236,89,45,255), new Color32(244,96,16,255));
            } else {
                title.colorGradient = new TMPro.VertexGradient(Color.gray);
            }
        }
        else
        {
            title.colorGradient = new TMPro.VertexGradient(new Color32(236,188,127,255), new Color32(231,200,134,255), new Color32(236,89,45,255), new Color32(244,96,16,255));
        }

    }

    public void OnClick()
    {
        if (GlobalManager.instance.currentState.name != "City") { return; }

        var fc = GlobalManager.main_actor.GetFeatureController();
        // A closed feature shows the feature controller's unlock message instead of moving the
        // camera.
        if (!fc.IsFeatureOpen(m_uiName)) {
            UIMgr.instance.ShowMessage(fc.GetFeatureOpenStr(m_uiName));
            return;
        }

        if (!string.IsNullOrEmpty(m_uiName)) {
            // The camera state receives this building under the key "building".
            GlobalManager.mainCamera.GetComponent<CameraController>().GotoState("CityBuilding", JsonTree.Create("building", gameObject));
        }
    }

    public void OpenUI()
    {
        int value;
        // Example: "explore" maps to 1 and enters explore, "nation" maps to 2, and a null or
        // unmapped name goes to ShowUI.
        if (m_uiName != null && s_uiTypes.TryGetValue(m_uiName, out value)) 
        {
            switch (value) {
                case 0:
                    UIShop.ShowShop(m_uiName);
                    break;
                case 1:
                    GlobalManager.main_actor.GetExploreController().EnterExplore();
                    break;
                case 2:
                    GlobalManager.main_actor.GetNationCotroller().OpenNationMainUI();
                    break;
                default:
                    UIMgr.instance.ShowUI(m_uiName);
                    break;
            }
        }
        else
            UIMgr.instance.ShowUI(m_uiName);
    }

    [ContextMenu("Test Camera")]
    void TestCamera()
    {
        // Editor menu helper that places the main camera at the "camera_pos" child and aims it at
        // the "look_at" child.
        Camera camera = Camera.main;
        GameObject camPosObj = gameObject.FindSubObject("camera_pos");
        GameObject targetObj = gameObject.FindSubObject("look_at");
        camera.transform.position = camPosObj.transform.position; 
        camera.transform.LookAt(targetObj.transform);
    }

    [ContextMenu("Orient Title")]
    void OrientTitle()
    {
        if (m_title)
        {
            var dir = Camera.main.transform.position - m_title.transform.position;
            // Flattening the direction keeps the title upright, turning it only about the vertical
            // axis.
            dir.y = 0.0f;
            float distance = dir.magnitude;
            // Skipped when the camera is almost straight above the title, where the flattened
            // direction has no usable length.
            if(distance > 0.001f)
            {
                // The negated direction points the title's forward axis away from the camera.
                Quaternion orientaion = Quaternion.LookRotation(-dir);
                m_title.transform.rotation = orientaion;
            }
        }        
    }
}
