/*
 * Carries a row height for stacked layouts, and ResetHeight restores the value captured at Start.
 */
using UnityEngine;

namespace DraviDex
{
    public class ViewItem : MonoBehaviour
    {
        public float height;
        public float original_height;

        void Start()
        {
            original_height = height;
        }

        public void ResetHeight()
        {
            height = original_height;
        }
    }
}
