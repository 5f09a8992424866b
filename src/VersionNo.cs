/// <summary>
/// Holds the core version, packed as major&lt;&lt;16 + minor&lt;&lt;8 + patch, so 0.14.9 gives 3584
/// + 9 = 3593. It also holds a release number. StringToInt packs dotted strings the same way so
/// versions compare as integers.
/// </summary>
public class VersionNo
{
    private const int CORE_MAJOR = 0;
    private const int CORE_MINOR = 14;
    private const int CORE_PATCH = 9;
    public static int core_version
    {
        get
        {
            return (CORE_MAJOR << 16) + (CORE_MINOR << 8) + CORE_PATCH;
        }
    }
    public static string core_version_string
    {
        get
        {
            return string.Format("{0}.{1}.{2}", CORE_MAJOR, CORE_MINOR, CORE_PATCH);
        }
    }

    private const int RELEASE_NO = 39;
    public static int release_no
    {
        get
        {
            return RELEASE_NO;
        }
    }

    /// <summary>
    /// Segments past the third are ignored. Two segments pack as major&lt;&lt;8 + minor, so "0.14"
    /// gives 14, not 3584.
    /// </summary>
    public static int StringToInt(string version)
    {
        var vseg = JsonTree.ToIntArray(version, '.');
        int v = 0;
        if (vseg.Count >= 3) {
            v = (vseg[0] << 16) + (vseg[1] << 8) + (vseg[2]);
        } else if (vseg.Count == 2)
        {
            v = (vseg[0] << 8) + (vseg[1]);
        } else if (vseg.Count == 1) {
            v = vseg[0];
        }
        return v;
    }
}
