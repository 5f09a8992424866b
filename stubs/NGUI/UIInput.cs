// Replacement for NGUI's UIInput: an editable text value shown on its label; onChange runs when the value changes.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public UILabel label;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] string mValue = "";

    public string value
    {
        get { return mValue; }
        set
        {
            if (value == null) value = "";
            if (mValue == value) return;
            mValue = value;
            if (label != null) label.text = value;
            EventDelegate.Execute(onChange);
        }
    }
}
