/*
 * A map component holding an object ID string (default "1001") that disables itself on Start, also
 * in edit mode.
 */
using UnityEngine;

[AddComponentMenu("Map/SpawnOnceController")]
[ExecuteInEditMode]
[System.Serializable]
public class SpawnOnceController : MonoBehaviour 
{
    public string objectID = "1001";
    
    // Use this for initialization
    void Start () 
    {
        this.enabled = false;
    }
}
