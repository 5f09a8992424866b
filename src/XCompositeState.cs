/*
 * Runs several status sub-states at once, such as frozen, dizzy or knocked back, as one behavior
 * state. A static table lists, for each running sub-state name, which new names may join it.
 * CanComposite accepts a new state only if every running sub-state allows it. AddCompatibleState
 * takes the sub-state instance from the behavior controller and tags the config with this
 * composite, so the sub-state can later call RemoveCompatibleState on itself. When the last
 * sub-state leaves, the controller resumes its previous state. Update and AddSeconds are forwarded
 * to each sub-state, and capability queries succeed only if all sub-states and the base agree.
 */
using System.Collections.Generic;
using System.Text;

public class XCompositeState : XBehaviorState
{
    /// <summary>
    /// The key is a running sub-state's name and the value lists the names allowed to join it. All
    /// names carry a leading underscore.
    /// </summary>
    private static Dictionary<string, List<string>> s_compatibleTable;
    private List<XCompatibleState> m_states = new List<XCompatibleState> ();

    public XCompositeState(string name, BehaviorController ctrl)
        : base(name, ctrl)
    {

    }

    static XCompositeState()
    {
        s_compatibleTable = new Dictionary<string, List<string>> ();
        AddCompatibleState ("_Frozen", new string[]{"_Dizzy", "_Nightmare", "_HitBack", "_HitFly", "_Frozen", "_Bounce"});
        AddCompatibleState ("_Dizzy", new string[]{"_Dizzy", "_Nightmare", "_HitBack", "_HitFly", "_Frozen", "_Bounce"});
        AddCompatibleState ("_Nightmare", new string[]{"_Dizzy", "_Nightmare", "_HitBack", "_HitFly", "_Frozen", "_Bounce"});
        AddCompatibleState ("_HitBack", new string[]{"_Dizzy", "_Nightmare", "_HitBack", "_Frozen"});
        AddCompatibleState ("_HitFly", new string[]{"_Dizzy", "_Nightmare", "_HitFly", "_Frozen"});
        AddCompatibleState ("_Bounce", new string[]{"_Bounce", "_Nightmare", "_Dizzy", "_Frozen"});
    }

    /// <summary>
    /// Appends to any existing list, so registering a key twice adds to its entries instead of
    /// replacing them.
    /// </summary>
    private static void AddCompatibleState(string a, string[] b)
    {
        if (!s_compatibleTable.ContainsKey(a))
        {
            s_compatibleTable[a] = new List<string> ();
        }

        List<string> list = s_compatibleTable[a];
        list.AddRange (b);
    }

    private static bool IsCompatible(string a, string b)
    {
        // A running sub-state with no table entry refuses everything.
        if(!s_compatibleTable.ContainsKey(a))
        {
            return false;
        }

        List<string> list = s_compatibleTable[a];
        // The name list holds strings, so Find returns null only when no entry equals b.
        return null != list.Find(n=>n==b);
    }

    public override void Start(JsonTree cfg)
    {
        // The composite's own start gets no config. cfg is passed on to start the first sub-state.
        base.Start(null);
        AddCompatibleState(cfg);
    }

    public override void End()
    {
        // Ends sub-states in reverse order and skips any already stopped, so none is ended twice.
        for (int i = m_states.Count - 1; i>=0; --i)
        {
            XCompatibleState state = m_states[i];
            if (state.state != IState.STATE.STOP)
            {
                state.End();
            }
        }
        m_states.Clear();

        base.End();
    }

    //判断子状态可不可以融合
    public override bool CanComposite(string new_state, JsonTree ps)
    {
        // Example: with _Dizzy and _Frozen running, "HitBack" becomes "_HitBack", which both lists
        // contain, so this returns true. "HitFly" fails because _Dizzy's list has it but... With
        // no sub-states running, the loop is skipped and any state is accepted.
        string chg_state = "_" + new_state;
        for(int i=0; i<m_states.Count; i++)
        {
            XCompatibleState state = m_states[i];
            if(!IsCompatible(state.name, chg_state))
            {
                return false;
            }
        }
        return true;
    }

    //状态融合
    public override void AddCompatibleState(JsonTree cfg)
    {
        // The config name lacks the underscore, and sub-state names carry it.
        string name = "_" + cfg.GetString("name");

        XCompatibleState state;
        // A sub-state already running under the same name is ended and dropped first, so it
        // restarts with the new config.
        for(int i=0; i<m_states.Count; i++)
        {
            state = m_states[i];
            if(state.name == name)
            {
                GlobalManager.Assert(state.state != IState.STATE.STOP);
                state.End();
                m_states.RemoveAt(i);
                break;
            }
        }

        // The behavior controller owns one instance per name, and it must be stopped before it is
        // started here.
        state = m_behaviorCtrl.GetCompatibleState(name);
        GlobalManager.Assert(state != null);
        GlobalManager.Assert(state.state == IState.STATE.STOP);

        //给状态设置上父状态
        cfg.SetObject("parent_state", this);
        // cfg now carries parent_state, which XCompatibleState.Start reads into m_parentState.
        state.Start(cfg);
        m_states.Add(state);
    }

    //状态退出
    public override void RemoveCompatibleState(string name)
    {
        // name here already has its underscore, since sub-states pass their own name.
        for(int i=m_states.Count-1; i>=0; --i)
        {
            XCompatibleState state = m_states[i];
            if(state.name == name)
            {
                if(state.state != IState.STATE.STOP)
                {
                    state.End();
                }
                m_states.RemoveAt(i);
                break;
            }
        }

        // Also resumes when the name was not found and the list was already empty.
        if (m_states.Count == 0 )
        {
            m_behaviorCtrl.ResumeLastState();
        }
    }

    public override string desc
    {
        get
        {
            StringBuilder sb = new StringBuilder();
            foreach (XCompatibleState state in m_states)
            {
                // Names are joined with no separator. Example: "_Dizzy_Frozen".
                sb.Append(state.name);
            }
            return sb.ToString();
        }
    }

    public override bool CanTransferTo(string next_state, JsonTree ps)
    {
        if ("Happy" == next_state || "CombatOver" == next_state || next_state == ("Death") || next_state == ("Alert"))
        {
            return true;
        }

        // These four are named without the underscore and may replace the composite.
        if (next_state == ("Dizzy") || next_state == ("HitBack") || next_state == ("Frozen") || next_state == ("Bounce"))
        {
            return true;
        }
        return false;
    }

    public override void Update()
    {
        for (int i = 0; i < m_states.Count; i++)
        {
            XCompatibleState state = m_states[i];
            state.Update();
        }
    }

    public override void AddSeconds(float t)
    {
        for (int i = 0; i < m_states.Count; i++)
        {
            XCompatibleState state = m_states[i];
            state.AddSeconds(t);
        }
    }

    public int GetSubStateCount()
    {
        return m_states.Count;
    }
 
    public XCompatibleState GetSubState(string name)
    {
        // Takes the name without the underscore. Example: "Bounce" matches "_Bounce". Returns null
        // if that sub-state is not running.
        string state_name = "_" + name;
        foreach(XCompatibleState state in m_states)
        {
            if(state.name == state_name)
            {
                return state;
            }
        }
        return null;
    }

    /// <summary>
    /// One sub-state returning false is enough to make the whole composite return false.
    /// </summary>
    public override bool IsCanPauseAnimation()
    {
        foreach (XCompatibleState state in m_states)
        {
            if (!state.IsCanPauseAnimation())
            {
                return false;
            }
        }

        return base.IsCanPauseAnimation();
    }

    public override bool IsTrackable()
    {
        foreach (XCompatibleState state in m_states)
        {
            if (!state.IsTrackable())
            {
                return false;
            }
        }

        return base.IsTrackable();
    }

    public override bool IsCanUseActivateSkill()
    {
        foreach (XCompatibleState state in m_states)
        {
            if (!state.IsCanUseActivateSkill())
            {
                return false;
            }
        }

        return base.IsCanUseActivateSkill();
    }
}
