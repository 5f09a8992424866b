/*
 * Plays configured effect sequences. Each SFX names an animation and a list of time points, and
 * each time point gives an effect id and a source bone. __PlaySFX starts the animation, registers
 * one animation event per time point that builds an effect config and creates the effect, and adds
 * a final event that returns to Idle. The context-menu Play runs the first configured entry with
 * this object as both sender and target.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class TimePoint
{
    /// <summary>
    /// Passed as the animation event time at which the effect is created.
    /// </summary>
    public float time;
    public string fx_id;

    public ATTACH_POINT src_bone;
    public Vector3 src_pos;
    public Vector3 target_pos;
}

[System.Serializable]
public class SFX
{
    public string name;
    public string anim_name;
    public List<TimePoint> tps = new List<TimePoint>();
}

public class XSFXController : XSmartBehaviour
{
    private Animation m_animation;

    [SerializeField]
    private List<SFX> m_sfxs = new List<SFX>();

    // Use this for initialization
    void Start()
    {
        m_animation = GetComponentInChildren<Animation>();
    }

    [ContextMenu("Play 1")]
    public void Play()
    {
        if (m_sfxs.Count > 0)
        {
             __PlaySFX(gameObject, m_sfxs[0], gameObject);
        }
    }

    public void PlaySFX(string name)
    {
    }

    void __PlaySFX(GameObject sender, SFX sfx, GameObject target)
    {
        AnimationController animCtrl = GetComponentInChildren<AnimationController>();

        animCtrl.Play(sfx.anim_name);
        foreach (TimePoint tp in sfx.tps)
        {
            // Copied into a local so that each event closure captures its own time point rather
            // than the loop variable.
            TimePoint point = tp;
            animCtrl.AddAnimationEvent(point.time, (ev) =>
            {
                JsonTree skill_cfg = JsonTree.Create();

                skill_cfg.SetString("fx_id", point.fx_id);
                skill_cfg.SetObject("sender", sender);
                skill_cfg.SetObject("target_object", target);
                skill_cfg.SetObject("src_object", gameObject);

                skill_cfg.SetObject("src_bone", point.src_bone);
                skill_cfg.SetObject("src_pos", point.src_pos);
                // The target's position is read when the event fires, not when it is scheduled.
                skill_cfg.SetObject("tgt_pos", target.GetPosition());
                skill_cfg.SetObject("targets", null);
                ObjectBuilder.CreateFxEffect(skill_cfg);
            });
        }

        // Registered after the time points; this event switches back to the Idle animation.
        animCtrl.AddAnimationEvent(1, (ev) =>
        {
            animCtrl.Play("Idle");
        });
    }
}
