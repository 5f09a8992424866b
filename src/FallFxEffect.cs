/*
 * Drops an effect from above a point onto the terrain along an angled ray. Init moves to src_pos
 * and casts a ray starting height above it. On a terrain hit, it spawns a fly effect from that
 * raised point to just above the hit point, handing over speed, on_hit and userdata. The fall
 * effect itself then ends at once. If no terrain is hit, it logs the scene name and calls on_hit
 * with only userdata before ending.
 */
using System;
using UnityEngine;
public class FallFxEffect : FxEffect
{
    public Vector3 position
    {
        get
        {
            return (Vector3)m_prop.GetObject("src_pos");
        }
    }

    public float height
    {
        get
        {
            return m_prop.GetFloat("height");
        }
    }

    public float angle
    {
        get
        {
            return m_prop.GetFloat("angle");
        }
    }

    public string fx_id
    {
        get
        {
            return m_prop.GetString("fx_id");
        }
    }

    public object userdata
    {
        get
        {
            return m_prop.GetObject("userdata");
        }
    }

    public CsCallbackFunc hanlder
    {
        get
        {
            return m_prop.GetEventCallback("on_hit");
        }
    }

    public override void Init(JsonTree ps)
    {
        base.Init(ps);
        base.gameObject.SetPosition(position);
        Vector3 position2 = base.gameObject.GetPosition();
        position2.y += height;
        Vector3 vector = Vector3.down;
        Quaternion quaternion = Quaternion.identity;
        // eulerAngles takes degrees, so angle is passed through in degrees.
        quaternion.eulerAngles = new Vector3(angle, 0f, 0f);
        // Rotating down about the world X axis tilts the ray toward negative Z. Angle 0 points
        // straight down, 30 gives about (0, -0.866, -0.5), and 90 is horizontal.
        vector = quaternion * Vector3.down;
        RaycastHit hitInfo;
        GameObject gameObject = GlobalManager.RaycastTerrain(new Ray(position2, vector), out hitInfo);
        if (null != gameObject)
        {
            Vector3 point = hitInfo.point;
            // Raising the landing point by 0.1 units puts it just above the surface that was hit.
            point.y += 0.1f;
            JsonTree jsonTree = JsonTree.AllocateJsonTree();
            jsonTree.SetString("fx_id", fx_id);
            jsonTree.SetObject("sender", m_sender);
            jsonTree.SetObject("src_pos", position2);
            jsonTree.SetObject("tgt_pos", point);
            jsonTree.SetString("type", "fly");
            jsonTree.SetFloat("speed", m_prop.GetFloat("speed", 8f));
            if (hanlder != null)
            {
                jsonTree.SetEventCallback("on_hit", hanlder);
                jsonTree.SetObject("userdata", userdata);
            }
            ObjectBuilder.CreateFxEffect(jsonTree);
            OnPlayOver();
        }
        else
        {
            // The scene name stays unknown when no current scene is set.
            string str = "unknown";
            if (GlobalManager.instance.currentScene != null)
            {
                str = GlobalManager.instance.currentScene.GetString("scene_name");
            }
            GlobalManager.LogException(new Exception("fall fx can not RaycastTerrain:scene name " + str + " unit_pos:" + position2));
            if (hanlder != null)
            {
                hanlder(XEvent.Create("on_hit", "userdata", userdata));
            }
            OnPlayOver();
        }
    }
}
