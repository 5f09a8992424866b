// Replaces the UniWebView package's demo script UniWebDemo: keeps the alert that the cube demo asks the web view to show.
using UnityEngine;

public class UniWebDemo : MonoBehaviour
{
    public string lastAlert;

    public void ShowAlertInWebview(float time, bool first)
    {
        lastAlert = (first ? "First hit" : "Hit") + " after " + time.ToString("0.00") + "s";
    }
}
