// Stand-in for UnityEngine.LightmapSettings (Unity engine): scene lightmap state.
namespace UnityEngine
{
    public static class LightmapSettings
    {
        public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];
        public static LightmapsMode lightmapsMode { get; set; } = LightmapsMode.Single;
        public static LightProbes lightProbes { get; set; }
        public static ColorSpace bakedColorSpace { get; set; } = ColorSpace.Gamma;
    }
}
