/*
 * Keeps this object half a unit in front of the main camera and turned the same way, every frame,
 * in the editor as well as in play. The camera is looked up once on enable.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class DimmerScreenEffect : MonoBehaviour {
    private const int OVERLAY_RENDER_ORDER = 4000;  
    
    private GameObject camera;


	// Use this for initialization
	void Start () {
	}

    void OnEnable() {
        camera = Camera.main.gameObject;
        
	}

	// Update is called once per frame
	void Update () {
        if (camera != null)
        {
            Vector3 p = camera.transform.position + camera.transform.forward * 0.5f;
            gameObject.transform.position = p;
            gameObject.transform.rotation = camera.transform.rotation;
        }
	}

    void OnDisable() {
    }
}
