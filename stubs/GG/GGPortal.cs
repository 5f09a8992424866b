// Replaces the GG SDK's sign-in page (the portal that GG.Open shows): the name and password typed into its fields and its sign-in button.
using UnityEngine;

// A text field of the sign-in page (the host types into value).
public class GGField : MonoBehaviour
{
    public string value { get; set; }
}

// The sign-in button: signs in at GG with the page's name and password.
public class GGSignIn : MonoBehaviour
{
    public GGField user_name;
    public GGField password;

    void OnMouseDown()
    {
        if (!GG.instance.isLoading)
            GG.instance.StartCoroutine(GG.instance.AuthenSSO(WWW.EscapeURL(user_name.value ?? string.Empty), password.value ?? string.Empty));
    }
}
