/*
 * Each frame, sets this object's x to the target's x plus offset, keeping its own y and z.
 */
using UnityEngine;

namespace DraviDex
{
    public class GGHug : MonoBehaviour
    {
        public Transform to_hug;
        public float offset;

        Transform me;

        void Awake()
        {
            me = transform;
        }

        void Update()
        {
            me.position = new Vector3(to_hug.position.x + offset, me.position.y, me.position.z);
        }
    }
}
