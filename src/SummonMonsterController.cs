/*
 * Controls a summoned unit's life. Init binds it to its summoner: it pauses and resumes with the
 * combat freeze and reacts to the summoner's "die" according to "summon_die". Init also marks
 * itself dead on its own "die" and sets the expiry time from "summon_keep_time". It then enters
 * IDLE and starts smart updates. SmartUpdate ends the unit once the time is past, unless the keep
 * time is 0. The state starts as DEATH, so SmartUpdate does nothing before Init. OnDeath marks
 * DEATH and sends the behavior to "Death".
 */
using UnityEngine;

public class SummonMonsterController : XActorBehaviour
{
	protected enum STATE
	{
		IDLE,
		DEATH,
	}

	protected enum SUMMON_DIE_TYPE
	{
		/// <summary>
		/// Read from the prop's "summon_die" in Init.
		/// </summary>
		KILL_WHEN_SUMMON_DIE = 0,
		NOT_KILL = 1,
        KILL_WHEN_HERO_SUMMON_DIE = 2,
	}

	protected GameObject m_summoner;

	protected JsonTree m_skillProp;

	protected float m_overTime;

	private float m_keep_time;



	//PROPERTIES
	
	protected STATE m_state = STATE.DEATH;

	public SummonMonsterController()
	{

	}

	protected override void OnStart()
	{

	}

	protected override void SmartUpdate ()
	{
		base.SmartUpdate();
		if(m_state == STATE.DEATH)
			return;

		if(IsSelfDestroy())
		{
			if(GetTime() > m_overTime)
			{
				OnDeath();
				return;
			}
		}
	}

	public virtual void Init(GameObject summoner, JsonTree skillProp)
	{
		// A null summoner ends the unit at once, before any listener is registered or any update
		// is started.
		if(summoner == null)
		{
			OnDeath();
			return;
		}

		m_summoner = summoner;
		m_skillProp = skillProp;

        CombatFreezeController.instance.SetListener(this, (xe) =>
        {
            if (CombatFreezeController.IsShouldBeFreeze(gameObject, null))
            {
                Pause();
            }
            else
            {
                Resume();
            }
        });

		// The die type is read once here and captured by the listener.
		SUMMON_DIE_TYPE summon_die = skillProp.GetEnum<SUMMON_DIE_TYPE>("summon_die");		
		m_summoner.GetEventController().SetEventListener("die", this, (e)=>{
			if(summon_die == SUMMON_DIE_TYPE.KILL_WHEN_SUMMON_DIE)
			{
				OnDeath();
			}
            else if (summon_die == SUMMON_DIE_TYPE.KILL_WHEN_HERO_SUMMON_DIE)
            {
                // Type 2 ends the summon only when the summoner's prop "type" is "hero".
                if (m_summoner.GetPropController().GetString("type") == "hero")
                {
                    OnDeath();
                }
            }
            else if (summon_die == SUMMON_DIE_TYPE.NOT_KILL)
            {
                
            }
            else
            {
                GlobalManager.LogException(new System.Exception("unknown summon die type:skill id:" + skillProp.GetString("id")));
            }
			
		});
		

		//On self state death event
		this.gameObject.GetEventController().SetEventListener("die", this, (e)=>{
			
			// The unit's own death only marks the state, so SmartUpdate stops acting. It does not
			// enter "Death" again.
			m_state = STATE.DEATH;
		});

		//keep time
		m_keep_time = skillProp.GetFloat("summon_keep_time");
		// Example: at time 20 with a keep time of 15, the unit expires after 35. A keep time of 0
		// never expires.
		m_overTime = GetTime() + keep_time;



		m_state = STATE.IDLE;

		StartSmartUpdate();
	}

	protected void OnDeath()
	{
		m_state = STATE.DEATH;
		this.gameObject.GetBehaviorController().GotoState("Death");
	}

	public bool IsSelfDestroy()
	{
		//if keep time == 0 this is forever
		return keep_time != 0;
	}

	/// <summary>
	/// Setting this after Init changes IsSelfDestroy but not m_overTime.
	/// </summary>
	public float keep_time
    {
        get { return m_keep_time; }
        set { m_keep_time = value; }
    }
}
