/*
 * Builds chain lightning as a timed series of link effects, one per target. Chain spawns a link
 * from the previous object (the source, for the first link) to the current target. It passes along
 * the on_hit callback and userdata, and sets the next deadline one interval ahead. OnFrameUpdate
 * advances the index whenever that deadline passes. ChainLightningEnd reports finish once every
 * target is used, when a link end is null, or when Init throws.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class ChainLightningFxEffect : FxEffect
{
    private enum STATE
    {
        CHAIN = 0,
        END = 1
    }

    private STATE m_state;

    private CsCallbackFunc m_hit_call_back;

    private object m_userdata;

    private List<GameObject> m_targets;

    private GameObject m_srcObject;

    private int m_targetIdx;

    private string m_chainFxID;

    private float m_chainInterval;

    public override void Init(JsonTree ps)
    {
        try
        {
            base.Init(ps);
            m_chainFxID = ps.GetString("unit_fx_id");
            m_srcObject = (ps.GetObject("src_object") as GameObject);
            JsonTree config = ConfigManager.GetConfig("fx", m_chainFxID);
            m_chainInterval = ps.GetFloat("interval", 1f);
            m_targets = (ps.GetObject("targets") as List<GameObject>);
            m_targetIdx = 0;
            m_hit_call_back = m_prop.GetEventCallback("on_hit");
            m_userdata = m_prop.GetObject("userdata");
            // An empty or missing list ends at once with finish. m_state is then END, so updates
            // never index the list.
            if (m_targets == null || m_targets.Count < 1)
            {
                ChainLightningEnd();
            }
            else
            {
                // Chain runs before LaterInit and before the state becomes CHAIN, so the first
                // link is created during Init.
                Chain();
                LaterInit(ps);
                m_state = STATE.CHAIN;
            }
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
            ChainLightningEnd();
        }
    }

    protected override void OnFrameUpdate()
    {
        if (!IsPaused() && m_state != STATE.END)
        {
            // Example with three targets, interval 1 and a start at time 0: links to targets 0, 1
            // and 2 spawn at 0, 1 and 2. Finish is reported on the first update after time 3.
            if (GetTime() > m_overTime)
            {
                m_targetIdx++;
                if (m_targetIdx < m_targets.Count)
                {
                    Chain();
                }
                else
                {
                    ChainLightningEnd();
                }
            }
        }
    }

    private void Chain()
    {
        m_overTime = GetTime() + m_chainInterval;
        GameObject linkSrc = null;
        GameObject linkTarget = null;
        if (m_targetIdx == 0)
        {
            linkSrc = m_srcObject;
            linkTarget = m_targets[m_targetIdx];
        }
        else
        {
            linkSrc = m_targets[m_targetIdx - 1];
            linkTarget = m_targets[m_targetIdx];
        }
        if (linkSrc == null || linkTarget == null)
        {
            ChainLightningEnd();
        }
        else
        {
            JsonTree linkProps = JsonTree.AllocateJsonTree();
            linkProps.SetString("fx_id", m_chainFxID);
            linkProps.SetObject("sender", m_sender);
            if (m_targetIdx == 0)
            {
                // Only the first link carries src_bone, because it starts at the caster. Later
                // links start from a previous target with no bone given.
                linkProps.SetObject("src_object", linkSrc);
                string srcBone = m_prop.GetString("src_bone");
                if (!string.IsNullOrEmpty(srcBone))
                {
                    linkProps.SetString("src_bone", srcBone);
                }
            }
            else
            {
                linkProps.SetObject("src_object", linkSrc);
            }
            // These keys match the ones ChainFxEffect.Init reads. The caller's on_hit callback is
            // handed to each link, and it also receives the final finish event from
            // ChainLightningEnd.
            linkProps.SetObject("target_object", linkTarget);
            linkProps.SetString("type", "chain");
            linkProps.SetEventCallback("on_hit", m_hit_call_back);
            linkProps.SetObject("userdata", m_userdata);
            ObjectBuilder.CreateFxEffect(linkProps);
        }
    }

    private void ChainLightningEnd()
    {
        m_state = STATE.END;
        if (m_hit_call_back != null)
        {
            m_hit_call_back(XEvent.Create("on_hit", "userdata", m_userdata, "finish", true));
        }
        OnPlayOver();
    }
}
