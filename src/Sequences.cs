/*
 * On enable, clones the target ten times and throws the clones outward in rings along arched
 * paths, destroying each clone when its path ends. BatchThrow groups clones into rings and Throw
 * moves one clone.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
public class Sequences: MonoBehaviour {
	public Transform target;

	public Sequences() {
	}

	// Use this for initialization
	void Start () {
	}
	
	void OnEnable () {
		int count = 10;
		List<GameObject> balls = new List<GameObject>();
		for (int i = 0; i < count; i++) {
			GameObject go = Object.Instantiate(target.gameObject) as GameObject;
			balls.Add(go);
		}

		BatchThrow(balls, 30, 3, 4, 2);
	}

	void BatchThrow(List<GameObject> gos, float see, float init_dist, int init_count, float init_time) {
		int current_index = 0;
		int fiter_count = init_count;
		int level = 0;
		float time = init_time;
		float dist = init_dist;
		while (true) {
			// The last ring takes only what is left: with 10 clones and a starting count of 4, the
			// rings hold 4, then min(6, 8) = 6.
			fiter_count = Mathf.Min(gos.Count-current_index, fiter_count);
			float yaw = 0;
			for (int i = 0; i < fiter_count; i++) {
				GameObject go = gos[current_index++];
				// Spaces ring members evenly around the up axis: 4 members get 0, 90, 180 and 270
				// degrees.
				yaw = 360f*i/fiter_count;
				Throw(go, yaw, see, dist, time);
			}
			// Each later ring doubles in size, distance and duration.
			fiter_count *= 2;
			dist *= 2;
			time *= 2;
			++level;
			if (current_index == gos.Count) break;
		}
	}

	void Throw(GameObject go, float yaw, float see, float dist, float dt) {
		Transform tr = go.transform;
		Vector3 origin_forward = tr.forward;
		Quaternion rot = Quaternion.AngleAxis(yaw, Vector3.up);
		origin_forward = rot * origin_forward;
		Vector3[] ways = new Vector3[3];
		ways[0] = tr.position;
		ways[1] = ways[0] + origin_forward * dist / 2f;
		// Lifts the midpoint so the rise from start to midpoint slopes at the see angle: 30
		// degrees over half of 3 gives about 0.87.
		ways[1].y += dist / 2f * Mathf.Tan(see * Mathf.Deg2Rad);
		ways[2] = ways[0] + origin_forward * dist;
		tr.DOPath(ways, dt, PathType.CatmullRom).SetEase(Ease.OutExpo).OnComplete(delegate{
			Destroy(go);
		});
	}
}
