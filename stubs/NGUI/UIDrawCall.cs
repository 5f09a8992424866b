// Replacement for NGUI's UIDrawCall: the clipping modes of a panel; no draw calls are made (nothing is drawn).
using UnityEngine;

public class UIDrawCall : MonoBehaviour
{
    public enum Clipping { None, SoftClip }

    public int renderQueue { get; set; }
}
