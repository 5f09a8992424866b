/*
 * A map component that disables itself on Start, in edit mode as well as play mode.
 */
using UnityEngine;


[AddComponentMenu("Map/SpawnGroupController")]
[ExecuteInEditMode]
[System.Serializable]
public class SpawnGroupController : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        this.enabled = false;
    }
}
