using UnityEngine;

/// <summary>
/// Used to handle collision for the Cube gameobject in the Demo.
/// </summary>
public class UniWebViewCube : MonoBehaviour
{
    public UniWebDemo webViewDemo;
	
    private float startTime;

    private bool firstHit = true;

    // Use this for initialization
    private void Start()
    {
        startTime = Time.time;
    }

    /// <summary>
    /// When it collides with others gameobject.
    /// </summary>
    /// <param name="col">Collider.</param>
	private void OnCollisionEnter(Collision col)
	{
	    // Only collisions with an object named exactly "Target" count. Elapsed time is measured
	    // from Start.
	    if (col.gameObject.name == "Target")
	    {
	        webViewDemo.ShowAlertInWebview(Time.time - startTime, firstHit);

	        // Cleared after the first Target hit, so every later hit passes false.
	        firstHit = false;
	    }
	}
}
