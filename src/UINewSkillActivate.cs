/*
 * A dark modal that plays the skill sound and shows an activated skill. Show wraps the skill under
 * the skill key, and OnShow passes it to the view box and fills the Name and Desc labels from its
 * name and desc keys.
 */
using UnityEngine;

public class UINewSkillActivate : XUI
{
    UINewSkillActivate()
    {
        modal = MODAL_TYPE.MODAL_WITH_DARK;
    }
    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnShow(XEvent e)
    {
        UIMgr.instance.PlaySound("sound/ui_skill_activate");
        base.OnShow(e);

        var skill = e.ps.GetSubJsonTree("skill");
        UpdateUI(skill);

    }

    private void UpdateUI(JsonTree skill)
    {
        xWidget<XViewBox>("vb").SetSkill(skill);
        UILabel nameLabel = xWidget<UILabel>("Name");
        nameLabel.SetTextKey(skill.GetString("name"));
        xWidget<UILabel>("Desc").SetTextKey(skill.GetString("desc"));
    }


    public static void Show(JsonTree skill)
    {
        UIMgr.instance.ShowUI("NewSkillActivateUI", JsonTree.Create("skill", skill));
    }
}
