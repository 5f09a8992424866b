using UnityEngine;

// Plays one tweener description (see UITweenSequence) on an object and calls back when it is
// over; gameObject is the object it animates.
public class UITweenMonitor
{
	public GameObject gameObject
	{
		get;
		private set;
	}

	public void Start(GameObject go, JsonTree tweener, EventDelegate.Callback onFinished)
	{
		gameObject = go;
		if (!UITweenSequence.Play(go, tweener, onFinished))
		{
			onFinished();
		}
	}
}
