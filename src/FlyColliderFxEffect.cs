/*
 * Flies an effect in a straight line to a fixed position and reports objects it passes near. Init
 * starts the effect at a source bone or at src_pos and fixes the destination. After fly_delay,
 * each update runs an overlap test on the XObject layer and reports newly touched live objects
 * through on_hit. It then steps toward the destination. On arrival, or if Init throws,
 * FlyColliderEnd reports finish, spawns hit_fx where the effect stands and ends it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class FlyColliderFxEffect : FxEffect
{
    private float m_speed;

    private float m_delay;

    private Vector3 m_lockedPos;

    private CsCallbackFunc m_hit_call_back;

    private object m_userdata;

    /// <summary>
    /// Records each object already touched, so that object is considered for a report only once.
    /// Init clears it, so each Init starts with an empty set.
    /// </summary>
    private Dictionary<GameObject, bool> m_memory = new Dictionary<GameObject, bool>();

    private Vector3 m_lastCheckPos;

    public float radius
    {
        get
        {
            return m_prop.GetFloat("width", 1f);
        }
    }

    public override void Init(JsonTree ps)
    {
        try
        {
            base.Init(ps);
            m_memory.Clear();
            m_lastCheckPos = Vector3.zero;
            GameObject srcObject = m_prop.GetObject("src_object") as GameObject;
            string srcBone = m_prop.GetString("src_bone", "Attach_HitPoint");
            if (srcObject != null)
            {
                GameObject srcAttach = srcObject.GetAnimationController().CheckFindAttach(srcBone);
                base.gameObject.SyncTransform(srcAttach);
            }
            else
            {
                Vector3 position = (Vector3)m_prop.GetObject("src_pos");
                base.transform.position = position;
            }
            m_fx = ResourceObjectPool.instance.Allocate(base.gameObject, m_prop.GetString("res_path"));
            m_lockedPos = (Vector3)m_prop.GetObject("tgt_pos");
            float height = m_prop.GetFloat("height");
            if (height > 0f)
            {
                // height replaces the destination's y instead of adding to it. Height 2 sends the
                // effect to y = 2 whatever tgt_pos held; zero or less keeps tgt_pos as given.
                m_lockedPos.y = height;
            }
            m_hit_call_back = m_prop.GetEventCallback("on_hit");
            m_userdata = m_prop.GetObject("userdata");
            m_speed = m_prop.GetFloat("speed", 8f);
            // The delay is stored as an absolute time. A fly_delay of 0.5 at time 10 makes updates
            // wait until 10.5.
            m_delay = m_prop.GetFloat("fly_delay") + GetTime();
            LaterInit(ps);
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
            FlyColliderEnd();
        }
    }

    protected override void OnFrameUpdate()
    {
        if (!IsPaused() && !(GetTime() < m_delay))
        {
            UpdateLockedPos();
        }
    }

    private void UpdateLockedPos()
    {
        float sqrDistanceFromLastCheck = Vector3.SqrMagnitude(base.gameObject.GetPosition() - m_lastCheckPos);
        // The squared distance from m_lastCheckPos, which Init sets to the origin, is compared
        // with radius itself. With the default radius 1, the test runs once the effect is more
        // than 1 unit from that point.
        if (sqrDistanceFromLastCheck > radius)
        {
            Collider[] colliders = Physics.OverlapSphere(base.gameObject.GetPosition(), radius, GlobalManager.GetLayerMask("XObject"));
            foreach (Collider collider in colliders)
            {
                GameObject hitObject = collider.gameObject;
                if (!m_memory.ContainsKey(hitObject))
                {
                    OnHit(hitObject);
                    // An object is marked even when OnHit skipped it as dead or had no callback,
                    // so it is not reported later in this flight.
                    m_memory[hitObject] = true;
                }
            }
        }
        float stepDistance = m_speed * Time.deltaTime;
        base.gameObject.transform.position = Vector3.MoveTowards(base.transform.position, m_lockedPos, stepDistance);
        base.gameObject.transform.LookAt(m_lockedPos);
        float sqrDistanceToTarget = Vector3.SqrMagnitude(base.transform.position - m_lockedPos);
        // 0.05 is a squared distance, so arrival means within about 0.22 units of the destination.
        if (sqrDistanceToTarget < 0.05f)
        {
            FlyColliderEnd();
        }
    }

    private void OnHit(GameObject go)
    {
        if (!(go == null) && !go.IsDead() && m_hit_call_back != null)
        {
            m_hit_call_back(XEvent.Create("on_hit", "userdata", m_userdata, "target", go));
        }
    }

    private void FlyColliderEnd()
    {
        if (m_hit_call_back != null)
        {
            m_hit_call_back(XEvent.Create("on_hit", "userdata", m_userdata, "finish", true));
        }
        string hitFxId = m_prop.GetString("hit_fx");
        if (!string.IsNullOrEmpty(hitFxId))
        {
            // The hit effect is placed at the current position, which is near the destination but
            // not exactly on it.
            JsonTree ps = JsonTree.Create("sender", m_sender, "src_pos", base.transform.position, "fx_id", hitFxId);
            ObjectBuilder.CreateFxEffect(ps);
        }
        OnPlayOver();
    }
}
