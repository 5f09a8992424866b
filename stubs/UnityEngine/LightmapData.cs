// Stand-in for UnityEngine.LightmapData (Unity engine): the lightmap textures of one lightmap slot.
namespace UnityEngine
{
    public class LightmapData
    {
    }
}
