using UnityEngine;

/// <summary>
/// Renders the attached camera into its target texture and reads it back. Requires
/// cam.targetTexture to be set.
/// </summary>
public class CameraScreenCapture : MonoBehaviour {
    public void SaveRenderTexture(string filename)
    {

        Texture2D img = RTImage(GetComponent<Camera>());
        byte[] bytes = img.EncodeToPNG();
        // The readback texture is destroyed straight away after encoding.
        DestroyObject(img);
    }

    Texture2D RTImage(Camera cam)
    {
        // The Render Texture in RenderTexture.active is the one
        // that will be read by ReadPixels.
        var currentRT = RenderTexture.active;
        // ReadPixels reads from RenderTexture.active, so the camera's texture is made active, and
        // the previous one is restored before returning.
        RenderTexture.active = cam.targetTexture;

        // Render the camera's view.
        cam.Render();

        // Make a new texture and read the active Render Texture into it.
        Texture2D image = new Texture2D(cam.targetTexture.width, cam.targetTexture.height, TextureFormat.RGBA32, false);
        image.ReadPixels(new Rect(0, 0, cam.targetTexture.width, cam.targetTexture.height), 0, 0);
        image.Apply();

        // Replace the original active Render Texture.
        RenderTexture.active = currentRT;
        return image;
    }
}
