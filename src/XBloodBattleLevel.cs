/*
 * Shows one level entry: a boss icon or a lock, a name label, a passed mark, and a click listener.
 * SetLevel by ID looks up the "blood_battle" config and passes it on. The JsonTree form first
 * resets the entry and then fills it from the level's activate, pass, name and boss_id fields,
 * taking the icon from the boss's "object" config. Any exception is logged rather than thrown, so
 * an entry can end up partly filled.
 */
using UnityEngine;

public class XBloodBattleLevel : XUIBehaviour
{
    private GameObject m_icon = null;
    private GameObject m_nameLbl = null;
    private GameObject m_passedObj = null;
    private GameObject m_lockedObj = null;

    public GameObject icon
    {
        get
        {
            // Each child is found by name on first use and cached. A missing child is searched for
            // again on each access.
            if (m_icon != null)
            {
                return m_icon;
            }
            m_icon = GameObjectEx.FindSubObjectRecursive(gameObject, "Icon");
            return m_icon;
        }
    }

    public GameObject nameLbl
    {
        get
        {
            if (m_nameLbl != null)
            {
                return m_nameLbl;
            }
            m_nameLbl = GameObjectEx.FindSubObjectRecursive(gameObject, "Name");
            return m_nameLbl;
        }
    }

    public GameObject passedObj
    {
        get
        {
            if (m_passedObj != null)
            {
                return m_passedObj;
            }
            m_passedObj = GameObjectEx.FindSubObjectRecursive(gameObject, "Passed");
            return m_passedObj;
        }
    }

    public GameObject lockedObj
    {
        get
        {
            if (m_lockedObj != null)
            {
                return m_lockedObj;
            }
            m_lockedObj = GameObjectEx.FindSubObjectRecursive(gameObject, "Locked");
            return m_lockedObj;
        }
    }


    public void SetEnable(bool b)
    {
        // Uses the first UIButton under this object, so the entry needs one.
        gameObject.GetComponentInChildren<UIButton>().isEnabled = b;
    }

    public void SetGray(bool b)
    {
        icon.GetComponent<XTextureWithMask>().SetGray(b);
    }

    public void Clear()
    {
        SetGray(false);
        passedObj.SetActive(false);
        // The icon and lock visibility are not reset here, because SetLevel always sets both.
        SetEnable(true);
    }

    public void SetLevel(string levelID)  
    {
        try {
        JsonTree cfg = ConfigManager.GetConfig("blood_battle", levelID);
        SetLevel(cfg);
        } catch (System.Exception e) {
        GlobalManager.LogException(e);
        }
    }

    public void SetLevel(JsonTree levelProp)
    {
        try
        {
            Clear();
            // 改为从客户端配置表中获取
            JsonTree boss_cfg = ConfigManager.GetConfig("object", levelProp.GetString("boss_id"));

            // An inactive level hides the icon and shows the lock. An active level shows the boss
            // icon, whose atlas is found from the sprite name.
            if (levelProp.GetBool("activate"))     // activate
            {
                icon.SetActive(true);

                string icon_sprite_name = boss_cfg.GetString("icon");
                icon.GetComponent<XTextureWithMask>().SetTextureBySpriteName(
                    XStyleMgr.instance.GetAtlas(icon_sprite_name),
                    icon_sprite_name);
                lockedObj.SetActive(false);
            }
            else
            {
                icon.SetActive(false);
                lockedObj.SetActive(true);
            }


            NGUIEx.SetTextKey(nameLbl.GetComponent<UILabel>(), levelProp.GetString("name"));

            passedObj.SetActive(levelProp.GetBool("pass"));
        }
        catch (System.Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    public void SetListener(JsonTree userdata, UIEventCallback cb)
    {
        // The closure captures userdata, so each click passes the same object to cb.
        NGUIEx.SetListener(
            gameObject.GetComponentInChildren<UIButton>(), 
            () => { cb(userdata); }
        );
    }
}
