/*
 * Shows a full-screen modal intro: a dark shade fades in over 0.8 seconds, then a localized text
 * is typed out with a looping typewriter sound, and only after typing ends does the Next button
 * appear. OnShow hides the button and the text and starts the fade. The fade's finish callback
 * starts the typing, and the typing's finish callback stops the sound and reveals Next. Next
 * closes this UI and starts a battle seeded from config.
 */
using UnityEngine;

class UIHistoricalBackground : XUI
{
    GameObject m_closeBtn;
    GameObject m_lbl;

    UIHistoricalBackground()
    {
        uiType = UI_TYPE.FULL_SCREEN;
        modal = MODAL_TYPE.MODAL;
    }

    protected override void OnStart()
    {
        base.OnStart();

        // Registered once in OnStart; the UI is closed before the battle starts, and the seed
        // comes from the misc config key.
        NGUIEx.SetListener(xButton("Next"), () =>
        {
            CloseUI();
            int seed = ConfigManager.misc.GetInt("newbie_guide_combat_seed");
            GlobalManager.instance.StartBattle("newbieGuideBattle", JsonTree.Create("seed", seed));
        });
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        // Both are hidden on every show, so showing the UI again replays the whole sequence from
        // the start.
        m_closeBtn = GameObjectEx.FindSubObjectRecursive(gameObject, "Next");
        m_closeBtn.SetActive(false);

        m_lbl = GameObjectEx.FindSubObjectRecursive(gameObject, "words");
        m_lbl.SetActive(false);

        var bk = GameObjectEx.FindSubObjectRecursive(gameObject, "dark_shade");
        // Alpha starts at 0 so the tween runs from fully transparent to opaque before
        // ShowHistoryBackground is called.
        bk.GetComponent<UIWidget>().alpha = 0;
        var ts = bk.CheckAddComponent<UITweenSequence>();
        // The component is reused through CheckAddComponent, so tweeners from an earlier show are
        // cleared before the new one is added.
        ts.Clear();
        ts.AddTweener(JsonTree.Create("type", "alpha", "duration", 0.8f, "alpha", 1f));
        ts.SetOnFinished(ShowHistoryBackground);
        ts.Begin();
    }

    void ShowHistoryBackground()
    {
        m_lbl.SetActive(true);
        NGUIEx.SetTextKey(m_lbl.GetComponent<UILabel>(), "s_historical_background");

        AudioSource audioSource = UIMgr.instance.PlaySound("sound/ui_typewriter");

        // If no sound source comes back, the text is still typed out and Next still appears,
        // just without the typewriter sound.
        if (audioSource != null)
        {
            // Looping keeps the sound going for as long as typing lasts; the onFinished callback
            // below stops it.
            audioSource.loop = true;
        }

        var te = m_lbl.gameObject.CheckAddComponent<TypewriterEffect>();
        // A reused typewriter is rewound and keeps only this finish callback, so earlier shows
        // cannot trigger extra callbacks.
        te.ResetToBeginning();
        te.onFinished.Clear();
        te.onFinished.Add(new EventDelegate(delegate()
        {
            if (audioSource != null)
            {
                audioSource.Stop();
            }
            m_closeBtn.SetActive(true);
        }));
    }

    [ContextMenu("Show")]
    void Test()
    {
        UIMgr.instance.ShowUI("HistoricalBackgroundUI", JsonTree.Empty);
    }
}
