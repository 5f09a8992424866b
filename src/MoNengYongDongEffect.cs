/*
 * Delays the thorn counter-damage until an fx sent from the master to the attacker reports a hit
 * through its on_hit callback, and only then deals the damage.
 */
using UnityEngine;


public class MoNengYongDongEffect : ThornEffect
{
    public MoNengYongDongEffect(JsonTree prop) : base(prop)
    {
    }



    protected override void DoDamage(XEvent e)
    {
        GameObject attacker = e.ps.GetObject("attacker") as GameObject;

        if (attacker != null && attacker.IsDead() == false)
        {
            string fxID = this.m_prop.GetString("hit_fx_id");
            var pc = this.m_master.GetPropController();
            JsonTree config = JsonTree.AllocateJsonTree();
            config.SetString("fx_id", fxID);
            config.SetObject("sender", this.m_master);
            config.SetObject("src_object", this.m_master);
            config.SetObject("target_object", attacker);
            config.SetEventCallback("on_hit", delegate(XEvent xe)
            {
                this.BaseDoDamage(XEvent.Create("be_damage", "attacker", attacker));
            }
            );

            ObjectBuilder.CreateFxEffect(config);
        }
    }

    /// <summary>
    /// Reaches ThornEffect's DoDamage; calling DoDamage here would reach this override and spawn
    /// another fx.
    /// </summary>
    void BaseDoDamage(XEvent e)
    {
        base.DoDamage(e);
    }
}
