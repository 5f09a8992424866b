/*
 * A curse that ends as soon as its master receives a damage_modify event. Stop unhooks the
 * listener before the base stop.
 */
using UnityEngine;

public class NightmareEffect : CurseEffect
{
    public NightmareEffect(JsonTree prop)
        : base(prop)
    {

    }

    public override bool Start()
    {
        base.Start();
        this.m_master.GetEventController().SetEventListener("damage_modify", null, this.Broken);
        return true;
    }

    void Broken(XEvent e)
    {
        this.Stop();
    }

    public override void Stop()
    {
        this.m_master.GetEventController().RemoveEventListener("damage_modify", null, this.Broken);
        base.Stop();
    }
}
