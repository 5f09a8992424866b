/*
 * Holds the inputs for one target search: attacker and reference positions, a near/far range, a
 * running target count, camps, formation types, a filter, a predicate and a distance mode.
 * Instances come from a static SimplePool through Allocate and go back through Free, so one object
 * can be handed out many times. Reset puts all thirteen instance fields back to their defaults,
 * and the constructor calls it so a new instance starts in that same state.
 */
using UnityEngine;
using System.Collections.Generic;

public class FindParam : IResetable
{
    /// <summary>
    /// LINE is 1, and SQUARE shares the value 0 with DIRECTION, so those two names always compare
    /// equal.
    /// </summary>
    public enum DISTANCES_TYPE
    {
        DIRECTION = 0,
        LINE,
        SQUARE = DIRECTION,     // callers set DIRECTION; FindXObjects counts its rows under SQUARE
    }
    
    public Vector3 attackerPos;             //ÊîªÂáªËÄÖÁöÑÂùêÊ†á
    public Vector3 refPos;                  //ÂèÇËÄÉÂùêÊ†á
    public int near;
    public int far;
    public int num;         //Á¥ØËÆ°ÁöÑÊîªÂáªÁõÆÊ†áÊï∞ÈáèÔºåÊØîÂ¶ÇÔºöAÁöÑÊîªÂáªÁõÆÊ†á‰ª•Ââç‰∏∫2‰∏™
    public GameObject self;
    public string attackerCamp;
    public TARGET_CAMP targetCamp;
    public List<int> formationTypes;
    public TARGET_FILTER_TYPE filter;
    public bool includeSelf;                
    public System.Predicate<GameObject> pred;   //ÊªöÁ≥ñÔºåÊµãËØïÁõÆÊ†áÊòØÂê¶ÂêàÊ≥ï
    public DISTANCES_TYPE distanceType;

    // Áî®ÂØπË±°Ê±†ÊèêÈ´òÊÄßËÉΩ
    static private SimplePool<FindParam> s_pool = new SimplePool<FindParam>();
    /// <summary>
    /// Takes an instance from the pool that is shared by every caller.
    /// </summary>
    static public FindParam Allocate()
    {
        return s_pool.Allocate();
    }

    /// <summary>
    /// Hands p back to the same static pool that Allocate draws from.
    /// </summary>
    static public void Free(FindParam p)
    {
        s_pool.Free(p);
    }

    public FindParam()
    {
        Reset();
    }

    public void Reset()
    {
        attackerPos = Vector3.zero;
        refPos = Vector3.zero;
        near = 0;
        far = 0;
        num = 0;
        self = null;
        attackerCamp = string.Empty;
        targetCamp = TARGET_CAMP.ENEMY;
        formationTypes = null;
        filter = TARGET_FILTER_TYPE.RANDOM;
        includeSelf = false ;
        pred = null;
        distanceType = DISTANCES_TYPE.DIRECTION;
    }
}
