/*
 * Checks an effect's lifetime with pause and resume. An effect with a 3 second keep_time is paused
 * through 4 seconds and must still be active, then after resume it must be inactive within 3.5
 * seconds. A second effect left to run must be inactive after 3.5 seconds.
 */
using UnityEngine;
using System.Collections;

public class FxTestController : TestControllerBase
{
    [ContextMenu("Test")]
    private void __Test()
    {
        StartCoroutine(Test());
    }

	override public IEnumerator Test() 
    {
        yield return StartCoroutine(EnterBatteleState());
        yield return StartCoroutine(TestFx());
	}

    private IEnumerator TestFx()
    {
        // Expected activeSelf of the paused effect after 4 seconds, longer than its keep_time.
        bool inPool = true;

        JsonTree ps = JsonTree.Create("fx_id", "10104", 
                                     "keep_time", 3.0f, 
                                     "src_pos", Vector3.zero);

        GameObject fx = ObjectBuilder.CreateFxEffect(ps);
        GlobalManager.Assert(fx.GetComponent<FxEffect>().IsPaused() == false);

        fx.GetComponent<FxEffect>().Pause();
        // Waits past the 3 second keep_time; the effect must still be active, so pausing stops the
        // lifetime from running out.
        yield return new WaitForSeconds(4f);
        GlobalManager.Assert(fx.activeSelf == inPool);

        fx.GetComponent<FxEffect>().Resume();
        // 3.5 seconds after resume is more than the full 3 second keep_time.
        yield return new WaitForSeconds(3.5f);
        GlobalManager.Assert(fx.activeSelf == false);

        /// test normal 
        ps = JsonTree.Create("fx_id", "10104", 
                                     "keep_time", 3.0f, 
                                     "src_pos", Vector3.zero);
        fx = ObjectBuilder.CreateFxEffect(ps);
        yield return new WaitForSeconds(3.5f);
        GlobalManager.Assert(fx.activeSelf == false);

        Debug.Log("test fx finish");
    }
}
