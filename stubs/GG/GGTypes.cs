// Replaces the GG platform SDK's small types that src/DraviDex uses: its enums, the button command names, the Loader component and the LogGuy log.
using System.Collections.Generic;
using UnityEngine;

public enum ProductionState { Published }

public enum LoginType { Facebook }

public enum InputState { none, name, pwd }

// A sign-in button's command; its name is the action ViewController.DoAction runs.
public enum TDPCmd { edit_name, edit_pwd, sign_in, sign_in_with_facebook, sign_in_as_guest, create_gg_passport, forgot_id, exit, open, next_step }

// The pay screen's loading indicator.
public class Loader : MonoBehaviour
{
}

public class LogGuy
{
    static LogGuy s_instance;
    public readonly List<string> lines = new List<string>();

    public static LogGuy instance
    {
        get { return s_instance ?? (s_instance = new LogGuy()); }
    }

    public void Push(string text)
    {
        lines.Add(text);
        Debug.Log(text);
    }
}
