/// <summary>
/// One released version of the bundle: its version string and its index in the release list.
/// </summary>
public class TrackedBundleVersionInfo
{
    public string version;
    public int index;

    public TrackedBundleVersionInfo(string version, int index)
    {
        this.version = version;
        this.index = index;
    }
}
