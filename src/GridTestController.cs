/*
 * Checks the grid lookups in front of and behind a hero. The second hero is placed 2 grid cells
 * from the reference cell along z and turned against the grid's forward direction, so its front
 * runs toward smaller z. The asserts then compare GetFrontGrid and GetRearGrid against cell ids
 * composed by hand.
 */
using UnityEngine;
using System.Collections;

public class GridTestController : TestControllerBase
{
    [ContextMenu("Test")]
    private void __Test()
    {
        StartCoroutine(Test());
    }

	override public IEnumerator Test() 
    {
        yield return StartCoroutine(EnterBatteleState());
        yield return StartCoroutine(CreateAHero());
        yield return StartCoroutine(CreateBHero());

        yield return StartCoroutine(TestFrontGrid());
	}

    private IEnumerator TestFrontGrid()
    {
        int ref_x = GridManager.instance.GetRefPosGX(); 
        int ref_z = GridManager.instance.GetRefPosGZ();

        int blength = 2;
        // Places the hero 2 cells past the reference cell, so exactly 2 cells lie in front of it
        // before the reference cell.
        GameObjectEx.SetPositionByGrid(m_bHero, ref_x, ref_z + blength);
        // Facing against the grid forward makes front mean decreasing z and rear mean increasing
        // z.
        m_bHero.transform.forward = -GridManager.instance.GetForwardDirection();

        int pos_x, pos_z;
        GridManager.instance.GetGridXZ(m_bHero, out pos_x, out pos_z);

        XSmartBehaviour.Assert(GameObjectEx.GetFrontGrid(m_bHero, blength) == GridManager.instance.ComposeGridID(pos_x, pos_z - blength));
        // Asking for 4 cells in front is expected to give the same cell as 2, while the rear
        // lookup below with 4 reaches z + 4.
        XSmartBehaviour.Assert(GameObjectEx.GetFrontGrid(m_bHero, 4) == GridManager.instance.ComposeGridID(pos_x, pos_z - blength));
        XSmartBehaviour.Assert(GameObjectEx.GetRearGrid(m_bHero, blength) == GridManager.instance.ComposeGridID(pos_x, pos_z + blength));
        XSmartBehaviour.Assert(GameObjectEx.GetRearGrid(m_bHero, 4) == GridManager.instance.ComposeGridID(pos_x, pos_z + 4));
        yield break;
    }

} // class 
