// Replaces the GG SDK's sign-in page (the portal that GG.Open shows): its button signs in with the name and password typed into its two UIInput fields.
using UnityEngine;

public class GGSignIn : MonoBehaviour
{
    public UIInput user_name;
    public UIInput password;

    void OnMouseDown()
    {
        if (!GG.instance.isLoading)
            GG.instance.StartCoroutine(GG.instance.AuthenSSO(WWW.EscapeURL(user_name.value), password.value));
    }
}
