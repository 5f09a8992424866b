/*
 * Particle that moves its position every frame; the two flags only configure it.
 */
using UnityEngine;

public class FCChestParticle : FCParticle {
    public bool m_CreateWhenChestClose = false; //宝箱关闭时候才创建
    public bool m_RemoveWhenChestOpen = true; //宝箱打开就移除

    void Start () {

    }
	
    void Update () {
        UpdateParticlePosition();
    }
}
