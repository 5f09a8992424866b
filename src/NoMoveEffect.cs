using UnityEngine;

public class NoMoveEffect : XObjectEffect
{
    public NoMoveEffect(JsonTree prop)
        :base(prop)
    {

    }

    public override bool Start()
    {
        base.Start();
        this.m_master.GetBehaviorController().SetNoMove(true);
           return true;
    }

    public override void Stop()
    {
        base.Stop();
        // The flag is cleared only when no other NoMove effect on the unit is still running, so
        // one NoMove ending does not free the unit while another is active.
        foreach (XEffect effect in this.m_master.GetEffectController())
        {
            if (effect != this && effect is NoMoveEffect && effect.state != STATE.STOPPED)
                return;
        }
        this.m_master.GetBehaviorController().SetNoMove(false);
    }
}
