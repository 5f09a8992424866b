/*
 * Plays the wanted-poster intro in a fixed order. Init hides every part, then the title is stamped
 * in and both content labels appear, with the second typed out. After that the stamp is stamped in
 * and finally the Next button shows. Pressing Next closes the poster and starts the newbie guide
 * battle with a seed taken from config.
 */
using UnityEngine;

class UIWantedPoster : XUI
{
    GameObject m_title;
    GameObject m_content1;
    GameObject m_content2;
    GameObject m_stamp;
    GameObject m_Close;

    private UIWantedPoster()
    {
        uiType = UI_TYPE.FULL_SCREEN;
        modal = MODAL_TYPE.MODAL;
    }

    protected override void OnStart()
    {
        base.OnStart();
        NGUIEx.SetListener(xButton("Next"), () =>
        {
            CloseUI();

            var combatSeed = ConfigManager.misc.GetInt("newbie_guide_combat_seed");
            GlobalManager.instance.StartBattle("newbieGuideBattle", 
                JsonTree.Create("seed", combatSeed));
        });
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);
        Init();

        ShowTitle(() =>
        {
            m_content1.SetActive(true);
            NGUIEx.SetTextKey(m_content1.GetComponent<UILabel>(), "s_wanted_poster_content1");
            m_content2.SetActive(true);
            NGUIEx.SetTextKey(m_content2.GetComponent<UILabel>(), "s_wanted_poster_content2");

            var typen = m_content2.GetComponent<TypewriterEffect>();
            // Clearing first keeps repeated shows from stacking finish handlers, and
            // ResetToBeginning restarts the typing.
            typen.onFinished.Clear();
            typen.ResetToBeginning();
            typen.onFinished.Add(new EventDelegate(() =>
            {
                ShowStampBtn(() =>
                {
                    ShowCloseBtn();
                });
            }));
        });
    }

    private void ShowTitle(EventDelegate.Callback cb)
    {
        UIMgr.StampEffect(m_title, cb);
    }

    private void Init()
    {
        m_title = gameObject.FindSubObjectRecursive("title");
        m_content1 = gameObject.FindSubObjectRecursive("content1");
        m_content2 = gameObject.FindSubObjectRecursive("content2");
        m_stamp = gameObject.FindSubObjectRecursive("stamp");
        // The object named "Next" is the same button wired in OnStart; it stays hidden until the
        // stamp has landed.
        m_Close = gameObject.FindSubObjectRecursive("Next");
        m_title.SetActive(false);
        m_content1.SetActive(false);
        m_content2.SetActive(false);
        m_stamp.SetActive(false);
        m_Close.SetActive(false);
    }

    private void ShowStampBtn(EventDelegate.Callback cb)
    {
        UIMgr.StampEffect(m_stamp, cb);
    }

    private void ShowCloseBtn()
    {
        m_Close.SetActive(true);
    }

    /// <summary>
    /// Context-menu entry that opens the poster from the Unity editor with empty data.
    /// </summary>
    [ContextMenu("Show")]
    private void Test()
    {
        UIMgr.instance.ShowUI("WantedPosterUI", JsonTree.Empty);
    }
}
