/// <summary>
/// Static build constants; androidStore has no initialiser, so it is always 0.
/// </summary>
public static class CurrentBundleVersion {
    public readonly static string version = "1.2.2";
	public readonly static string androidBuild = "212";
	public readonly static string iOSBuild = string.Empty;
	public readonly static string channel = "prod";
    public readonly static int androidStore;
}
