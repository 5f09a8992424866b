// Replacement for NGUI's UILocalize: puts the current language's text for key (Localization.Get) into the UILabel on its object when it starts and each time it is enabled.
// With no key, it takes the label's text as its key when it starts, as NGUI's does.
using UnityEngine;

public class UILocalize : MonoBehaviour
{
    public string key;

    void OnEnable() { OnLocalize(); }

    void Start()
    {
        UILabel lbl = GetComponent<UILabel>();
        if (string.IsNullOrEmpty(key) && lbl != null) key = lbl.text;
        OnLocalize();
    }

    void OnLocalize()
    {
        UILabel lbl = GetComponent<UILabel>();
        if (lbl != null && !string.IsNullOrEmpty(key)) lbl.text = Localization.Get(key);
    }
}
