/*
 * Singleton that creates a dimmer-plane prefab under the global root and lets callers show or hide
 * it. The instance is set in Awake, and the plane is created only in Start, after Awake.
 */
using UnityEngine;

public class ScreenEffectManager : MonoBehaviour {
    private static ScreenEffectManager m_instance;

    private GameObject m_dimmerEffect;

    public static ScreenEffectManager instance {
        get {
            return m_instance;
        }
    }

    void Awake() {
        m_instance = this;
    }

    // Use this for initialization
    void Start () {
        string dimmerPlaneName = "DimmerPlane";
        if (m_dimmerEffect == null) {
            m_dimmerEffect = GlobalManager.CreatePrefab(GlobalManager.root, dimmerPlaneName);
        }
	}
	 
	// Update is called once per frame
	void Update () {
	}

    /// <summary>
    /// Does nothing until Start has created the plane, or if the creation returned null. Otherwise
    /// it only toggles the plane's active state.
    /// </summary>
    public void ShowScreenDimmed(bool b) {
        if (b) {
            if (m_dimmerEffect != null) {
                m_dimmerEffect.SetActive(true);
            }
        } else {
            if (m_dimmerEffect != null) {
                m_dimmerEffect.SetActive(false);
            }
        }
    }
}
