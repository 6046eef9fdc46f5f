/// <summary>
/// Holds fixed version numbers and joins them into dotted text, ordered major, minor, then package.
/// </summary>
public static class GameVersion {
    public static readonly int PackageVer;
    public static readonly int Major = 3;
    public static readonly int Minor = 20000838;

    /// <summary>
    /// For example, values 3, 5 and 1 would give "3.5.1".
    /// </summary>
    public static string MakeString() {
        return string.Format("{0}.{1}.{2}", Major, Minor, PackageVer);
    }
}
