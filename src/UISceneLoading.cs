/*
 * Full-screen modal loading screen. While it is shown, each frame it pushes the global load
 * progress from LoadingMgr into the smooth slider. Every tip_refresh_interval seconds (default 5)
 * it swaps in a new tip chosen by TipManager. OnStart caches the slider and the interval. OnShow
 * resets the bar and the tip timer, then fills a randomly picked hero portrait and its three
 * talent bars, and UpdateTip draws each tip according to its t_type.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

public class UISceneLoading : XUI
{
    private float m_lastRefreshTiptime;
    /// <summary>
    /// Seconds between tip refreshes, read from the misc config as an int in OnStart.
    /// </summary>
    private float m_interval;
    private XSmoothSlideBar m_slider;
    private LoadingMgr m_loadSceneState;
    private UISceneLoading() : base()
    {
        uiType = XUI.UI_TYPE.FULL_SCREEN;
        modal = XUI.MODAL_TYPE.MODAL;
    }

    protected override void OnStart()
    {
        m_slider = NGUIEx.GetWidget<XSmoothSlideBar>(gameObject, "loading_bar");
        m_interval = ConfigManager.misc.GetInt("tip_refresh_interval", 5);
        base.OnStart();
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);
        // The bar is reset to zero and the tip timer restarts here, so the first automatic refresh
        // comes m_interval seconds after showing.
        m_slider.SetTargetValue(0);
        m_lastRefreshTiptime = Time.time;
        UpdateTip();
        m_loadSceneState = e.ps.GetObject("load_state") as LoadingMgr;
        List<string> heroPicIDs = ConfigManager.misc.GetStringList("hero_pic_ids");
        // An empty hero_pic_ids list skips the whole portrait block, so those widgets keep
        // whatever they showed before.
        if (heroPicIDs.Count > 0)
        {
            string picID = heroPicIDs[GlobalManager.GetRandomRangeInt(0, heroPicIDs.Count - 1)];
            // The picked id is both the key into the object config and the file name under
            // texture/hero/.
            JsonTree object_infoCfg = ConfigManager.GetConfig("object", picID);
            UITexture texture = xWidget<UITexture>("hero_pic");
            texture.mainTexture = ResourceManager.LoadTexture("texture/hero/" + picID);
            texture.MakePixelPerfect();
            NGUIEx.SetTextKey(xLabel("position_desc"), object_infoCfg.GetString("position_desc"));
            xWidget<XSmoothSlideBar>("Magical").SetTargetValue(object_infoCfg.GetFloat("magical_talent"), false);
            xWidget<XSmoothSlideBar>("Physical").SetTargetValue(object_infoCfg.GetFloat("physical_talent"), false);
            xWidget<XSmoothSlideBar>("Life").SetTargetValue(object_infoCfg.GetFloat("life_talent"), false);
        }
    }

    void Update()
    {
        float progress = 0;
        // m_slider is only assigned in OnStart, so progress is pushed only once the slider has
        // been found.
        if (m_slider != null)
        {
            progress = LoadingMgr.instance.GetLoadProgress();
            m_slider.SetTargetValue(progress, true);
        }
        float now = UnityEngine.Time.time;
        // The check is strictly greater: with the default 5, a tip shown at t=10.0 is replaced on
        // the first frame after t=15.0.
        if (now - m_lastRefreshTiptime > m_interval)
        {
            m_lastRefreshTiptime = now;
            UpdateTip();
        }
    }

    void UpdateTip()
    {
        JsonTree object_infoCfg = TipManager.instance.SelectOneTip();
        // When TipManager has no tip, the previous tip stays on screen.
        if (object_infoCfg == null)
        {
            return;
        }
        UILabel title = xLabel("name");
        NGUIEx.SetTextKey(title, object_infoCfg.GetString("name"));
        GameObject iconParent = GameObjectEx.FindSubObjectRecursive(gameObject, "icon_area");
        string type = object_infoCfg.GetString("t_type");
        // Types 1 and 2 show the tip's own icon with quality-5 skill border and orange title.
        // Types 3 and 4 draw the tip as an item. Any other type only updates the title text.
        if (type == "1" || type == "2")
        {
            XViewBox vb = NGUIEx.GetWidget<XViewBox>(iconParent, "vb");
            vb.Clear();
            vb.SetIcon(object_infoCfg.GetString("icon"));
            vb.SetBorder(XViewBox.GetSkillQualityBoder(5));
            title.color = XColorTable.orange;
            NGUIEx.SetTextKey(xLabel("desc"), object_infoCfg.GetString("desc"));
        }
        else if (type == "3")
        {
            XViewBox vb = NGUIEx.GetWidget<XViewBox>(iconParent, "vb");
            vb.showTip = false;
            vb.SetItem(object_infoCfg);
            vb.SetBorder(XViewBox.s_itemQualityBorders[7]);
            title.color = XColorTable.purple;
            NGUIEx.SetTextKey(xLabel("desc"), object_infoCfg.GetString("desc"));
        }
        else if (type == "4")
        {
            XViewBox vb = NGUIEx.GetWidget<XViewBox>(iconParent, "vb");
            vb.showTip = false;
            vb.SetItem(object_infoCfg);
            title.color = XColorTable.purple;
            // The builder comes from JsonTreeEx's pool and is handed back with FreeSB once its
            // text has been copied into the label.
            StringBuilder sb = JsonTreeEx.AllocateSB();
            sb.Append(Localization.Get(object_infoCfg.GetString("desc")));
            JsonTree n_cp = object_infoCfg.GetSubJsonTree("n_cp");
            if (n_cp != null)
            {
                sb.Append("\n");
                // Each n_cp entry appends "<localized key> +<formatted value>" plus four spaces,
                // so all bonuses share the line under the description.
                foreach (KeyValuePair<string, System.Object> item in n_cp)
                {
                    string label = Localization.Get(item.Key)  + " +"+ LocalizationMgr.FormatPropValue(item.Key, n_cp.GetFloat(item.Key));
                    sb.Append(label);
                    sb.Append("    ");
                }
            }
            xLabel("desc").text = sb.ToString();
            JsonTreeEx.FreeSB(sb);
        }
    }

    /// <summary>
    /// Editor context-menu entry that opens this screen by its registered name, SceneLoadingUI.
    /// </summary>
    [ContextMenu("show")]
    public void Show()
    {
        UIMgr.instance.ShowUI("SceneLoadingUI");
    }
}
