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
        // Stop clears the no-move flag without counting, so one NoMove ending frees the unit even
        // if another is still active.
        this.m_master.GetBehaviorController().SetNoMove(true);
           return true;
    }

    public override void Stop()
    {
        base.Stop();
        this.m_master.GetBehaviorController().SetNoMove(false);
    }
}
