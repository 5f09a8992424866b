// Stand-in for UnityEngine.Camera (Unity engine): camera state and point conversions with a plain perspective/orthographic model (no drawing).
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float depth;
        public int cullingMask = -1;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public Rect rect = new Rect(0f, 0f, 1f, 1f);
        public RenderTexture targetTexture;
        float m_aspect = -1f;
        internal int m_renderCount;

        public static Camera main
        {
            get
            {
                foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
                {
                    Camera c = go.GetComponent<Camera>();
                    if (c != null && c.isActiveAndEnabled) return c;
                }
                return null;
            }
        }
        /// <summary>
        /// Always null here; Unity gives the camera being rendered while rendering is under way.
        /// </summary>
        public static Camera current => null;
        public static Camera[] allCameras => FindObjectsOfType<Camera>().Where(c => c.enabled).OrderBy(c => c.depth).ToArray();

        public int pixelWidth => (int)(rect.width * (targetTexture != null ? targetTexture.width : Screen.width));
        public int pixelHeight => (int)(rect.height * (targetTexture != null ? targetTexture.height : Screen.height));
        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
            }
        }
        public float aspect
        {
            get { return m_aspect > 0f ? m_aspect : (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); }
            set { m_aspect = value; }
        }

        // Renders nothing: counts the request.
        public void Render() { m_renderCount++; }

        // Half height of the view at view depth z.
        float HalfHeight(float z) => orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z;

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float hh = HalfHeight(l.z);
            if (hh == 0f) return new Vector3(float.NaN, float.NaN, l.z);
            return new Vector3(l.x / (hh * aspect) * 0.5f + 0.5f, l.y / hh * 0.5f + 0.5f, l.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float hh = HalfHeight(v.z);
            Vector3 l = new Vector3((v.x - 0.5f) * 2f * hh * aspect, (v.y - 0.5f) * 2f * hh, v.z);
            return transform.position + transform.rotation * l;
        }
        public Vector3 ViewportToScreenPoint(Vector3 v)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }
        public Vector3 ScreenToViewportPoint(Vector3 s)
        {
            Rect r = pixelRect;
            return new Vector3((s.x - r.x) / r.width, (s.y - r.y) / r.height, s.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p) => ViewportToScreenPoint(WorldToViewportPoint(p));
        public Vector3 ScreenToWorldPoint(Vector3 s) => ViewportToWorldPoint(ScreenToViewportPoint(s));

        public Ray ViewportPointToRay(Vector3 v)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
            return new Ray(origin, orthographic ? transform.forward : origin - transform.position);
        }
        public Ray ScreenPointToRay(Vector3 s) => ViewportPointToRay(ScreenToViewportPoint(s));
    }
}
