/*
 * Shows a prompt announcing nobility, naming the entry with key 1 in the nobility config through
 * the s_open_new_nobility format.
 */
using UnityEngine;

public class UINobilityOpen : XUI
{

    public UINobilityOpen()
    {
        
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        JsonTree nobilityTable = ConfigManager.GetConfig("nobility");
        string nameOfNobility = nobilityTable.GetSubJsonTree("1").GetString("name");
        xLabel("Prompt").text = string.Format(Localization.Get("s_open_new_nobility"), Localization.Get(nameOfNobility));

    }

}
