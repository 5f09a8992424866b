// Stand-in for UnityEngine.RenderSettings (Unity engine): scene ambient/fog/skybox settings.
namespace UnityEngine
{
    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static float flareFadeSpeed { get; set; } = 3f;
        public static float flareStrength { get; set; } = 1f;
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = Color.gray;
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static float haloStrength { get; set; } = 0.5f;
        public static Material skybox { get; set; }
    }
}
