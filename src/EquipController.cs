/*
 * Sends equipment upgrade requests to the server, one request per call, keyed by the equipment
 * uid. Controller references are cached in OnStart, and UpgradeRank reads the player uid through
 * the cached prop controller, so it depends on OnStart having already run.
 */
using UnityEngine;

public class EquipController : XActorBehaviour {
    private ItemController m_itemCtrl;

    private PropController m_psCtrl;

    private HeroController m_heroCtrl;

    protected override void OnStart() {
        base.OnStart();
        m_psCtrl = gameObject.GetPropController();
        m_itemCtrl = gameObject.GetItemController();
        m_heroCtrl = gameObject.GetHeroController();
    }
   

    public void UpgradeStarLevel( string equip_uid ) {
        var outMsgParam = new JsonTree();
        outMsgParam.Add( "equip_uid", equip_uid );
        // The callback ignores its arguments, so the response has no local effect here.
        GlobalManager.requestMgr.Request( "/equip/upgrade_star_level", outMsgParam, ( url, body, error, retmsg ) => {
        } );
    }

    public void UpgradeRank( string equip_uid ) {
        var param = new JsonTree();
        param.Add( "equip_uid", equip_uid );
        param.Add( "uid", m_psCtrl.GetString("uid") );
        GlobalManager.requestMgr.Request( "/equip/upgrade_rank", param, ( url, body, error, jstree ) => {
            if ( error != "ok" )
                return;


        } );
    }
}
