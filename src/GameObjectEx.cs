/*
 * Extension methods on GameObject for child lookup and creation, transform and grid placement,
 * layer and render-queue changes, and state queries. The state queries read the behavior
 * controller's current state name or prop controller flags. Child search comes in three forms:
 * direct children only, direct children first and then each child's subtree in turn, and a dotted
 * path resolved one segment at a time. Grid helpers defer to GridManager.instance, and a -1 from a
 * front or rear query becomes a null position. Many queries call GetBehaviorController or
 * GetPropController and use the result directly, so they require those components on the object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public static class GameObjectEx
{
    public static bool IsNullOrDead(this GameObject go)
    {
        // A null object never reaches IsDead, which needs a behavior controller.
        return go == null || go.IsDead();
    }

    public static GameObject FindSubObject(this GameObject go, string name)
    {
        Transform root = go.transform;

        // Searches one level only. The first direct child with a matching name wins, and deeper
        // descendants are never checked.
        for (int i = 0; i < root.childCount; i++)
        {
            GameObject subObject = root.GetChild(i).gameObject;
            if (subObject.name == name)
                return subObject;
        }

        return null;
    } 
    
    public static GameObject FindSubObjectRecursive(this GameObject go, string name)
    {
        Transform root = go.transform;

        // First try to find it in direct children
        for (int i = 0; i < root.childCount; i++)
        {
            GameObject subObject = root.GetChild(i).gameObject;

            if (subObject.name == name)
                return subObject;
        }

        // If we can't find it, use recursion to search all children's children
        for (int i = 0; i < root.childCount; i++)
        {
            // Subtrees are searched only after no direct child matches, and in child order. So a
            // deep match under an earlier child wins over a shallow match under a later one.
            GameObject subObject = root.GetChild(i).gameObject;
            GameObject result = subObject.FindSubObjectRecursive(name);

            if (result != null)
                return result;
        }

        return null;
    }
    
    /// <summary>
    /// 使用路径寻找子物体
    /// 如： 
    /// a
    /// --b
    /// ----c
    /// ------d
    /// 则路径为 格式  a.b.c.d
    /// </summary>
    /// <param name="go"></param>
    /// <param name="path"></param>
    /// <returns></returns>
    public static GameObject FindSubObjectRecursiveByPath(this GameObject go, string path) {

        // Example: "a.b.c" finds "a" anywhere below go, then "b" anywhere below that, then "c".
        // Each segment may skip levels, go itself is never matched, and any miss returns null.
        var namesInPath = path.Split (new char[]{'.'});

        var currGo = go;

        for (var i = 0; i < namesInPath.Length; ++i) {
            currGo = currGo.FindSubObjectRecursive (namesInPath [i]);
            if (currGo == null) {
                return null;
            }
        }

        return currGo;
    }

    public static IEnumerable<GameObject> GetSubObjects(this GameObject go)
    {
        for (int i = 0; i < go.transform.childCount; ++i)
        {
            // Lazily yields the current children, re-reading childCount at each step.
            yield return go.transform.GetChild(i).gameObject;
        }
    }
    // Restarts every particle system under go (one-shot scene fx played again on demand).
    public static void AwakeAllParticleSystems(this GameObject go)
    {
        foreach (ParticleSystem p in go.GetComponentsInChildren<ParticleSystem>(true))
        {
            // Clear removes live particles so Play starts each system fresh. The true argument
            // includes inactive descendants, and the list also includes go itself.
            p.Clear();
            p.Play();
        }
    }
    public static void DestroyAllChildren(this GameObject go)
    {
        // Destroy takes effect after the current frame's update, so childCount and the child
        // indices stay stable during this loop.
        for(int i=0;i<go.transform.childCount;++i)
        {
            GameObject child = go.transform.GetChild(i).gameObject;
            GameObject.Destroy(child);
        }
    }

    public static GameObject CheckCreateChildObject(this GameObject parent, string name)
    {
        // Returns an existing direct child with this name, otherwise creates an empty one under
        // parent, so repeated calls give the same child.
        GameObject result = parent.FindSubObject(name);

        if (result)
            return result;

        result = new GameObject();

        // Assigning transform.parent keeps the new object's world pose at the origin, so its local
        // values mirror the parent's transform.
        result.transform.parent = parent.transform;                
        result.name = name;                

        return result;
    }

    public static GameObject CheckCreateChildObject (this GameObject parent, string prefab, string name, bool resetTransform)
	{		
		GameObject result = parent.FindSubObject (name);

        if (result)
        {
            return result;
        }

        // Reached only when no direct child has this name. A null prefab result is returned
        // without renaming.
        result = GlobalManager.CreatePrefab (parent, prefab, resetTransform);
		
		if (result != null)
		{
			result.name = name;                
		}

        return result;
    }

    public static GameObject CheckCreateChildObject (this GameObject parent, string prefab, string name)
    {
        // Defaults resetTransform to true.
        return CheckCreateChildObject (parent, prefab, name, true);
    }

    public static void SetLayerRecursively(this GameObject go, string layer)
    {
        // NameToLayer returns -1 for an unknown layer name, and that value is passed on unchanged.
        int layerIndex = LayerMask.NameToLayer(layer);
        SetLayerRecursively(go, layerIndex);
    }

    public static void SetLayerRecursively(this GameObject go, int layer)
    {
        NGUITools.SetLayer (go, layer);
    }

    public static void LookAt (this GameObject go, Vector3 pos)
    {        
		// Skipping the equal-position case avoids LookAt with a zero-length direction.
		if (pos != go.transform.position)
		{
			go.transform.LookAt (pos);
		}
    }

    public static void LookAt (this GameObject go, GameObject target)
    {
		// Towers never turn, and a null target or the object itself is ignored.
		if (target == null || go.IsTower() || go == target)
			return;

        go.transform.LookAt(target.transform.position);
    }

    public static void SetPosition(this GameObject go, Vector3 pos)
    {
        go.transform.position = pos;
    }

    public static void SetPositionByGrid(this GameObject go, int x, int z)
    {
        go.transform.position = GridManager.instance.GetGridCenter(x, z);
    }
    
    public static Vector3 GetPosition(this GameObject go)
    {
        return go.transform.position;
    }

    public static Vector3 GetGridPosition(this GameObject go)
    {
        // Returns the centre of the grid cell the object occupies, not its exact position.
        return GridManager.instance.GetGridCenter(GridManager.instance.GetGridID(go));
    }

    public static Vector3 GetGridPositionXZ(this GameObject go)
    {
        return GridManager.instance.GetGridCenterXZ(GridManager.instance.GetGridID(go));
    }

    public static int GetFrontGrid(this GameObject go, int d)
    {
        return GridManager.instance.GetFrontGrid(go, d);
    }

    public static Vector3? GetFrontGridPosition(this GameObject go, int d)
    {
        var mgr = GridManager.instance;
        var grid = mgr.GetFrontGrid(go, d);

        // -1 from GridManager means there is no such cell, so callers get null instead of a
        // position.
        if (grid != -1)
            return mgr.GetGridCenter(grid);

        return null;
    }

    public static int GetRearGrid(this GameObject go, int d)
    {
        return GridManager.instance.GetRearGrid(go, d);
    }

    public static Vector3? GetRearGridPosition(this GameObject go, int d)
    {
        var mgr = GridManager.instance;
        var grid = mgr.GetRearGrid(go, d);

        if (grid != -1)
            return mgr.GetGridCenter(grid);

        return null;
    }

    public static Quaternion GetOrientation(this GameObject go)
    {
        return go.transform.rotation;
    }

    public static void SetOrientation(this GameObject go, Quaternion orient)
    {
        go.transform.rotation = orient;
    }

    public static void SetScale(this GameObject go, Vector3 scale)
    {
        go.transform.localScale = scale;
    }

    public static void SetScale(this GameObject go, float scale)
    {
        go.transform.localScale = new Vector3 (scale, scale, scale);
    }

    public static bool IsLogicObject(this GameObject go)
    {
        return go.tag == "XObject";
    }

    public static bool IsMainPlayerHero(this GameObject hero)
    {
        // Compares "camp" strings with main_combat_actor, so both objects need a prop controller.
        return hero.GetPropController().GetString("camp") == GlobalManager.main_combat_actor.GetPropController().GetString("camp");
    }

	public static bool IsCorpse(this GameObject go)
	{
		return go.tag == "Corpse";
	}

	// Runs action(go) on a later frame, skipped if go is gone by then.
	public static void PostAction(this GameObject go, System.Action<GameObject> action)
	{
		// NextFrame's event argument is ignored, and go is captured by the closure.
		GlobalManager.instance.NextFrame((e) => { if (go) action(go); });
	}

    public static bool IsNullOrNotActivate (this GameObject go)
    {
        // activeSelf ignores the parents, so a child under an inactive parent still counts as
        // activated.
        return go == null || !go.activeSelf;
    }

    /// <summary>
	/// 检查物体是否已死亡
	/// </summary>
	/// <returns><c>true</c>, if dead was ised, <c>false</c> otherwise.</returns>
	/// <param name="go">Go.</param>
    public static bool IsDead(this GameObject go)
    {
        string name = go.GetBehaviorController().currentStateName;

        // "Relive" counts as dead along with "Death".
        return name == "Death" || name == "Relive";
    }

    public static bool IsDeadOrSleeping(this GameObject go)
    {
        string name = go.GetBehaviorController().currentStateName;

        return name == "Death" || name == "Relive" || name == "Sleep";
    }

    public static bool IsInCombatState(this GameObject go)
    {
        string name = go.GetBehaviorController().currentStateName;

        // Example: "Happy", "CombatOver", "Sleep", "Death" or "Relive" give false, and any other
        // state name gives true.
        return !go.IsDeadOrSleeping() 
                && name != "Happy"
                && name != "CombatOver";
    }

    public static bool IsTower(this GameObject go)
    {
        PropController pc = go.GetPropController();
        return pc.GetBool("is_tower");
    }
    
    public static bool IsSummonMonster(this GameObject go)
    {
        PropController pc = go.GetPropController();
        return pc.GetBool("is_summon");
    }

    public static bool IsStarted(this GameObject go)
    {
        PropController pc = go.GetPropController();

        // Unlike IsTower and IsSummonMonster, a missing prop controller gives false here.
        return pc != null && pc.isStarted;
    }
	
	public static void FireEvent(this GameObject go, string name, JsonTree ps)
	{
		go.GetComponent<EventController>().FireEvent (name, ps); 
	}
	
	public static void SyncTransform(this GameObject go, GameObject target)
	{
        if (target == null)
        {
            Debug.LogError("target is null");
            return;
        }

        go.transform.position = target.transform.position;
        go.transform.rotation = target.transform.rotation;
        go.transform.localScale = target.transform.localScale;
	}


	public static void SetParent (this GameObject go, GameObject parent)
	{        
		SetParent (go, parent, true);
	}
	
	public static void SetParent (this GameObject go, GameObject parent, bool resetLocal)
	{
        if (parent)
        {
            go.transform.parent = parent.transform;
            // Only go's own layer is copied from the parent, not its children's.
            go.layer = parent.layer;
        }
        else
        {
            go.transform.parent = null;
        }

		// The local reset runs even when parent is null, which puts go at the world origin with
		// unit scale and no rotation.
		if (resetLocal)
		{
			go.transform.localPosition = Vector3.zero; 
			go.transform.localScale = Vector3.one;
			go.transform.localRotation = Quaternion.identity;
		}
	}
    
    public static bool IsTrackable(this GameObject go)
    {
        if (go == null) return false;

        BehaviorController bhvCtrl = go.GetBehaviorController();

        return bhvCtrl.IsTrackable();
    }

    public static void SetOverlay(this GameObject go, bool b)
    {
        if (b)
        {   
            // 移到最上层
            var renderers = go.GetComponentsInChildren<Renderer>();
            foreach (var r in renderers)
            {
                // 4000 is Unity's Overlay queue. Reading r.material gives each renderer its own
                // material instance.
                r.material.renderQueue = 4000; // Overlay
            }

        }
        else
        {
            var renderers = go.GetComponentsInChildren<Renderer>();
            foreach (var r in renderers)
            {
                // Restores each material's queue to its shader's default queue.
                r.material.renderQueue = r.sharedMaterial.shader.renderQueue;
            }
        }
    }
}
