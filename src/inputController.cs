/*
 * A Unity component that reads one pointer press per frame, taking the first touch when any touch
 * exists and otherwise the left mouse button.
 */
using UnityEngine;

[AddComponentMenu("Object/InputController")]
public class InputController : MonoBehaviour {
    FormationController m_formationCtrl = null;
    CombatTestController m_testCtrl = null;

    // Use this for initialization
    void Start () {
        m_formationCtrl = GetComponent<FormationController>();
        m_testCtrl = GetComponent<CombatTestController>();
	}
	
	void FixedUpdate()
    {
	}

    bool GetSingleTouch( out Vector3 pos )
    {
        // While any touch is active the mouse is ignored, and a touch counts only in its Began
        // phase; otherwise pos is zero and the method returns false.
        if( Input.touchCount > 0 )
        {
            Touch touch = Input.GetTouch( 0 );
            if ( touch.phase == TouchPhase.Began )
            {
                pos = touch.position;
                return true;
            }
        }
        else if(Input.GetMouseButtonDown( 0 ) )
        {
            pos = Input.mousePosition;
            return true;
        }
        pos = Vector3.zero;
        return false;
    }
}
