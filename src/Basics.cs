/*
 * Moves both cubes back and forth forever, offset (-2, 2, 0) from where they start, one second per
 * leg.
 */
using UnityEngine;
using DG.Tweening;
public class Basics : MonoBehaviour {
	public Transform cubeA;
	public Transform cubeB;
	
	// Use this for initialization
	void Start () {
		DOTween.Init(false, true, LogBehaviour.ErrorsOnly);

        cubeA.DOMove(new Vector3(-2, 2, 0), 1).SetRelative().SetLoops(-1, LoopType.Yoyo);

        // Same tween as cubeA's, built from position getter and setter delegates.
        DOTween.To(() => cubeB.position, x => cubeB.position = x, new Vector3(-2, 2, 0), 1).SetRelative().SetLoops(-1, LoopType.Yoyo);
	}
}
