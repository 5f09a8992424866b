/*
 * Supplies the explore screen's rules and data: per-grade settings merged from config and the
 * player's explore subtree, VIP gates for sweeping, energy and activation checks, rank text and
 * the weekly reward mail id. Player-wide values such as energy, VIP level and medals come from the
 * main actor's prop controller, while rank and per-grade state come from this actor's explore
 * subtree. DoExplore runs GetExploreGradeProp and IsCanDoExplore locally and only then sends the
 * request, so a failed check shows a message and never reaches the server. Most members read
 * references cached in OnStart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ExploreController : XActorBehaviour {
    private JsonTree m_exploreProp;
    private PropController m_propCtrl;
    private ItemController m_itemCtrl;

    protected override void OnStart() {
        base.OnStart();
        // m_exploreProp is this actor's explore subtree, while m_propCtrl belongs to the main
        // actor, so the two can refer to different objects.
        m_exploreProp = gameObject.GetPropController().GetSubJsonTree( "explore" );
        m_propCtrl = GlobalManager.main_actor.GetPropController();
        m_itemCtrl = gameObject.GetItemController();
    }

    //--------------------------------------------
    /// <summary>
    /// 进行探索
    /// </summary>
    /// <param name="gradeID">探索难度</param>
    public void DoExplore( string gradeID, bool multi, UIEventCallback cb ) {
        int times = 1;
        if ( multi ) {
            times = multiExploreTimes;
        }

        var gradeProp = GetExploreGradeProp( gradeID );
        string desc;
        // times only feeds this local energy check; the request itself carries just the multi
        // flag.
        if ( !IsCanDoExplore( gradeProp, times, out desc ) ) {
            UIMgr.instance.ShowMessage( desc );
            return;
        }
        var param = new JsonTree();
        param.SetString( "grade_id", gradeID );
        param.SetBool( "multi", multi );
        GlobalManager.requestMgr.Request( "/explore/doExplore", param, ( url, send, err, data ) => {
            // cb receives the response data whatever err holds.
            cb( data );
        } );
    }
    //--------------------------------------------
    /// <summary>
    /// 探索难度信息
    /// </summary>
    public JsonTree GetExploreGradeProp( string gradeID ) {
        var gradeProp = ConfigManager.GetConfig( "explore", gradeID );
        if ( gradeProp == null ) {
            Debug.LogError( "unknown explore grade, gradeID:" + gradeID );
            return null;
        }
        // When the player has a per-grade subtree, the config entry is attached to it as its
        // prototype and that subtree is returned; otherwise the bare config entry is returned, so
        // callers get one tree either way.
        var playerGradeProp = m_exploreProp.GetSubJsonTree( "grade." + gradeID );
        if ( playerGradeProp != null ) {
            playerGradeProp.prototype = gradeProp;
            return playerGradeProp;
        }
        else {
            return gradeProp;
        }
    }

    public bool IsExploreGradePropActivate( JsonTree gradeProp ) {
        return gradeProp != null && gradeProp.GetBool( "activate", false );
    }
    //--------------------------------------------
    /// <summary>
    /// 是否显示扫荡按钮
    /// </summary>       
    public bool IsShowAutoSweepsBtn {
        get {
            // Showing the sweep button and allowing a sweep read separate VIP thresholds from
            // misc, so the two answers can differ.
            return m_propCtrl.GetInt( "vip_level" ) >= ConfigManager.misc.GetInt( "auto_explore_show_vip_level" );
        }
    }
    //--------------------------------------------
    /// <summary>
    /// 是否能够进行扫荡
    /// </summary>       
    public bool IsCanAutoExplore {
        get {
            return m_propCtrl.GetInt( "vip_level" ) >= ConfigManager.misc.GetInt( "auto_explore_vip_level" );
        }
    }
    //--------------------------------------------
    public bool IsCanDoExplore( JsonTree gradeProp, int exploreTime, out string error ) {
        error = string.Empty;
        if ( !IsExploreGradePropActivate( gradeProp ) ) {
            error = string.Format( Localization.Get( "s_n_level_activate_explore_grade" ), gradeProp.GetInt( "activate_level" ), Localization.Get( gradeProp.GetString( "name" ) ) );
            return false;
        }

        // Energy is checked for all runs at once: need_energy 6 with 10 runs requires 60 energy,
        // not 6.
        if ( m_propCtrl.GetInt( "energy" ) < gradeProp.GetInt( "need_energy" ) * exploreTime ) {
            error = Localization.Get( "s_not_enough_energy" );
            return false;
        }
        return true;
    }
    //--------------------------------------------
    /// <summary>
    /// 多次探索次数
    /// </summary>
    public int multiExploreTimes {
        get {
            return ConfigManager.GetConfig( "misc" ).GetInt( "multi_explore_times" );
        }
    }
    //--------------------------------------------
    /// <summary>
    /// 探索勋章数
    /// </summary>
    public int exploreMedal {
        get {
            return m_propCtrl.GetInt( "e_medal" );
        }
    }
    //--------------------------------------------
    /// <summary>
    /// 历史最大探索勋章数
    /// </summary>
    public int historyMaxExploreMedal {
        get {
            return m_propCtrl.GetInt( "max_e_medal" );
        }
    }
    //--------------------------------------------
    /// <summary>
    /// 探索排行
    /// </summary>
    public int exploreRank {
        get {
            return m_exploreProp.GetInt( "rank", -1 );
        }
    }
    //--------------------------------------------
    /// <summary>
    /// 探索排行总数
    /// </summary>
    public int exploreRankCount {
        get {
            return m_exploreProp.GetInt( "rank_size" );
        }
    }
    //--------------------------------------------
    /// <summary>
    /// 最近已经激活的探索难度
    /// </summary>
    public string lastActivateGradeID {
        get {
            string ret = null;
            var configExploreProp = ConfigManager.GetConfig( "explore" );
            // Every config grade is visited and the last activated one in enumeration order wins;
            // with no activated grade the result stays null.
            foreach ( var pair in configExploreProp ) {
                var gradeProp = GetExploreGradeProp( pair.Key );
                if ( IsExploreGradePropActivate( gradeProp ) ) {
                    ret = pair.Key;
                }
            }
            return ret;
        }
    }
    //--------------------------------------------
    /// <summary>
    /// 排行富文本
    /// </summary>
    public string rankDesc {
        get {
            if ( m_propCtrl.GetInt( "explore.rank" ) != -1 ) {
                var rankTotal = m_propCtrl.GetInt( "explore.rank_size" );
                var rank = m_propCtrl.GetInt( "explore.rank" );
                // Integer percent of players ranked below this one: rank_size 200 and rank 50 give
                // 100 * 150 / 200 = 75.
                var percent = 100 * (rankTotal - rank) / rankTotal;
                return string.Format( Localization.Get( "s_explore_rank_desc_have_rank" ), percent ).ToString();
            } else {
                return Localization.Get( "s_explore_rank_desc_not_rank" );
            }
        }
    }
    //--------------------------------------------
    /// <summary>
    /// 每周邮件ID
    /// </summary>
    public string weeklyRewardMailID {
        get {
            string ret = null;
            if ( exploreRank == -1 ) {
                return ret;
            }
            //排行榜百分比
            var list = ConfigManager.GetConfig( "weekly_reward", "explore" ).GetStringList( "reward" );
            int cur = 0;
            int percent = 0;
            for ( int i = 0; i < list.Count - 1; i += 2 ) {
                var awardPercent = Convert.ToSingle( list[ i ] );
                var id = list[ i + 1 ];
                // A bound of 1 or more, except in the last pair, is an absolute rank minus one;
                // any other bound, and always the last pair's, is a fraction of rank_size rounded
                // to an int. With rank_size 100 and pairs (1,a)(3,b)(0.5,c): a covers rank 0, b
                // ranks 0 to 2, c ranks 0 to 50; rank 1 yields b.
                if ( awardPercent >= 1f && i != list.Count - 2 ) {
                    percent = ( int )(awardPercent - 1f);
                }
                else {
                    percent = Mathf.RoundToInt( awardPercent * exploreRankCount );
                }
                // cur stays 0, so each pair tests 0 to percent and the first pair covering the
                // rank wins; a rank past every bound returns null.
                if ( exploreRank >= cur && exploreRank <= percent ) {
                    ret = id;
                    break;
                }
            }
            return ret;
        }
    }
    //--------------------------------------------
    /// <summary>
    /// 进入探索状态
    /// </summary>
    public void EnterExplore() {
        GlobalManager.instance.GotoState( "Explore" );
    }
    //--------------------------------------------
    /// <summary>
    /// 异步进入探索状态
    /// </summary>
    public IEnumerator EnterExploreAsync() {
        // Yields the nested coroutine so the caller resumes only after the state switch finishes.
        yield return StartCoroutine(GlobalManager.instance.GotoStateAsync("Explore", null));
    }
    //--------------------------------------------
    public JsonTree GetTodayGetItems() {
        var json = m_exploreProp.GetSubJsonTree( "today_get_items" );
        if ( json == null ) {
            // Returning JsonTree.Empty spares callers a null check.
            return JsonTree.Empty;
        }
        return json;
    }
}
