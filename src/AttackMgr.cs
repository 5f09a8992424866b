/*
 * A scene-wide singleton that maps attack_type strings to AttackController subclasses. It keeps
 * freed controllers in static per-type lists and adds a new component to the scene root only when
 * a type's list is empty. DoAttack allocates a controller, attaches the context and starts it, and
 * AttackController.AttackEnd later hands it back through Free. The pools are emptied when a level
 * loads.
 */
using System.Collections.Generic;
using UnityEngine;

public class AttackMgr : XSmartBehaviour 
{
    /// <summary>
    /// Static and keyed by attack_type, so pooled controllers are shared by every instance.
    /// </summary>
    static Dictionary<string, List<AttackController>> s_freeList = new Dictionary<string, List<AttackController>>();
    
    static Dictionary<string, string> s_attackObjectNames = new Dictionary<string, string>();
    static AttackMgr s_instance;
    static AttackMgr()
    {
        // Keys are the attack_type values from skill config; any other type makes Alloc log an
        // error and return null.
        s_attackObjectNames["general"] = "GeneralAttackController";
        s_attackObjectNames["fly"] = "FlyAttackController";
        s_attackObjectNames["fly_collider"] = "FlyColliderAttackController";
        s_attackObjectNames["fly_collider_explode"] = "FlyColliderExplodeAttackController";
        s_attackObjectNames["fall"] = "FallAttackController";
        s_attackObjectNames["chain"] = "ChainAttackController";
        s_attackObjectNames["land_mine"] = "LandMineAttackController";
        s_attackObjectNames["summon"] = "SummonAttackController";
    }

    public static AttackMgr instance
    {
        get
        {
            return s_instance;
        }
    }

    void Awake()
    {
        // The last Awake to run becomes the singleton.
        s_instance = this;
    }

    public void OnLevelWasLoaded(int level)
    {
        // Pooled references are dropped when a level loads, so controllers freed before the load
        // are not handed out again.
        s_freeList.Clear();
    }

    public AttackController DoAttack(AttackContext cxt)
    {
        string attackType = cxt.skillProp.GetString("attack_type");
        // The controller is allocated before the context is set, and the context must be set
        // before DoAttack starts.
        AttackController atkCtrl = Alloc(attackType);
        atkCtrl.attackCxt = cxt;
        atkCtrl.DoAttack();
        return atkCtrl;
    }
    // 放到回收结点上
    public void Free(string attackType, AttackController obj)
    {
        obj.enabled = false;
        List<AttackController> objList;
        if (s_freeList.TryGetValue(attackType, out objList))
        {
            objList.Add(obj);
        }
        else
        {
            objList = new List<AttackController>();
            s_freeList.Add(attackType, objList);
            objList.Add(obj);
        }
    }

    public AttackController Alloc(string attackType)
    {
        List<AttackController> objList;
        if (s_freeList.TryGetValue(attackType, out objList))
        {
            if (objList.Count > 0)
            {
                // The most recently freed controller is reused first.
                AttackController obj = objList[objList.Count - 1];
                objList.Remove(obj);
                obj.enabled = true;
                return obj;
            }
        }
        if (s_attackObjectNames.ContainsKey(attackType))
        {
            // An empty list is registered for a new type, and the new controller joins it only
            // when it is freed.
            if (objList == null)
            {
                objList = new List<AttackController>();
                s_freeList.Add(attackType, objList);
            }
            AttackController obj = __AddComponentToSceneRoot(s_attackObjectNames[attackType]);
            return obj;
        }
        Debug.LogError("unknown attack type, attack type :" + attackType);
        return null;
    }
    private AttackController __AddComponentToSceneRoot(string className)
    {
        switch (className)
        {
            case "GeneralAttackController": return GlobalManager.sceneRoot.AddComponent<GeneralAttackController>();
            case "FlyAttackController": return GlobalManager.sceneRoot.AddComponent<FlyAttackController>();
            case "FlyColliderAttackController": return GlobalManager.sceneRoot.AddComponent<FlyColliderAttackController>();
            case "FlyColliderExplodeAttackController": return GlobalManager.sceneRoot.AddComponent<FlyColliderExplodeAttackController>();
            case "FallAttackController": return GlobalManager.sceneRoot.AddComponent<FallAttackController>();
            case "ChainAttackController": return GlobalManager.sceneRoot.AddComponent<ChainAttackController>();
            case "LandMineAttackController": return GlobalManager.sceneRoot.AddComponent<LandMineAttackController>();
            case "SummonAttackController": return GlobalManager.sceneRoot.AddComponent<SummonAttackController>();
        }
        return null;
    }
}
