/*
 * Holds a recursive snapshot of a transform hierarchy's local pose, plus the HUD widget behaviour
 * that follows an avatar on screen. BoneMemo records the position, rotation and scale of a
 * transform and all its children at construction, and Restore writes them back in the same tree
 * order. HudUIBehavior.Init attaches the widget to a hero and caches the child widgets that
 * AvatarController reads through the properties.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoneMemo
{
    public string name;
    Transform transform;
    Vector3 localPosition;
    Quaternion localRotation;
    Vector3 localScale;
    List<BoneMemo> children = new List<BoneMemo>();

    public BoneMemo(Transform transform)
    {
        this.transform = transform;

        name = transform.name;
        localPosition = transform.localPosition;
        localRotation = transform.localRotation;
        localScale = transform.localScale;

        // Children are captured only here, so transforms added to the hierarchy later are not
        // restored.
        foreach (Transform childTrans in transform)
        {
            this.children.Add(new BoneMemo(childTrans));
        }
    }

    public void Restore()
    {
        transform.localPosition = localPosition;
        transform.localRotation = localRotation;
        transform.localScale = localScale;

        foreach (var child in children)
        {
            child.Restore();
        }
    }
}
public class HudUIBehavior : XUIBehaviour
{
	private XMultiSmoothSlideBar m_bloodBar;
	private UIFollowTarget m_followCtrl;
	private FlowTextController m_flowCtrl;
	private UILabel m_nameLbl;

	public XMultiSmoothSlideBar bloodBar
	{
		get {return m_bloodBar;}
	}

	public UILabel nameLbl
	{
		get{return m_nameLbl;}
	}

	public FlowTextController flowCtrl
	{
		get { return m_flowCtrl; }
	}

	/// <summary>
	/// Points the follow component at the hero's attach_top transform and projects through the UI
	/// and main cameras. Component lookups are cached, so repeated Init calls reuse them and only
	/// retarget.
	/// </summary>
	public void Init(GameObject hero)
	{
		name = "hud-" + hero.name;

		if (m_followCtrl == null)
		{
			m_followCtrl = GetComponent<UIFollowTarget>();
		}
		m_followCtrl.target = hero.GetAnimationController().attach_top.transform;
		m_followCtrl.uiCamera = GlobalManager.uiCamera;
		m_followCtrl.gameCamera = GlobalManager.mainCamera;

		if (m_bloodBar == null)
		{
			m_bloodBar = GetComponentInChildren<XMultiSmoothSlideBar>();
		}

		if (m_nameLbl == null)
		{
			// The first UILabel found under the widget becomes the name label.
			m_nameLbl = GetComponentInChildren<UILabel>();
		}

		if (m_flowCtrl == null)
		{
			m_flowCtrl = GetComponentInChildren<FlowTextController>();
		}
	}

	public void Reset()
	{
	}

}
