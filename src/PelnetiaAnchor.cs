/*
 * Pins an object to a point on screen, given as a corner, edge or centre anchor plus percentage
 * offsets, and keeps it there as the screen or camera changes. Start caches the transform, falls
 * back to the main camera and starts a coroutine. That coroutine turns the anchor into a world
 * position every frame, in edit mode as well as play mode.
 */
using UnityEngine;
using System.Collections;

[ExecuteInEditMode]
public class PelnetiaAnchor : MonoBehaviour
{

    void Start()
    {
        trans = transform;

        if (!anchor_camera)
        {
            anchor_camera = Camera.main;
        }

        StartCoroutine(UpdateAnchor());
    }

    IEnumerator UpdateAnchor()
    {
        UpdateAnchorPosition();
        while (true)
        {
            // x, y and the offsets are percentages of screen size, and layer is the distance from
            // the camera. Example: Top with offsetX 10 on a 1000-pixel-wide screen gives 600
            // pixels.
            trans.position = anchor_camera.ScreenToWorldPoint(new Vector3((x + offsetX) / 100 * Screen.width, (y + offsetY) / 100 * Screen.height, layer));
            yield return 0;
        }
    }

    public Transform trans;
    public AnchorPostion anchorPosition;
    public int layer = 1;

    public float offsetX;
    public float offsetY;
    
    public Camera anchor_camera;

    private float x;
    private float y;

    /// <summary>
    /// Only sets the anchor percentages; changing anchorPosition later takes effect only after this
    /// is called again.
    /// </summary>
    public void UpdateAnchorPosition()
    {
        switch (anchorPosition)
        {
            case AnchorPostion.Top:
				x = 50;
                y = 100;
                break;
            case AnchorPostion.TopLeft:
                x = 0;
                y = 100;
                break;
            case AnchorPostion.TopRight:
                x = 100;
                y = 100;
                break;
            case AnchorPostion.Mid:
                x = 50;
                y = 50;
                break;
            case AnchorPostion.MidLeft:
                x = 0;
                y = 50;
                break;
            case AnchorPostion.MidRight:
                x = 100;
                y = 50;
                break;
            case AnchorPostion.Bot:
                x = 50;
                y = 0;
                break;
            case AnchorPostion.BotLeft:
                x = 0;
                y = 0;
                break;
            case AnchorPostion.BotRight:
                x = 100;
                y = 0;
                break;
        }
    }

    public enum AnchorPostion
    {
        Top,
        TopLeft,
        TopRight,
        Mid,
        MidLeft,
        MidRight,
        Bot,
        BotLeft,
        BotRight
    }
}
