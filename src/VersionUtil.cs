public static class VersionUtil
{
    /// <summary>
    /// Stands for no usable version.
    /// </summary>
    public static readonly System.Version ERROR_VERSION = new System.Version(0, 0, 0, 0);

    /// <summary>
    /// Reads two to four dot-separated numbers, such as 1.2.3, with an optional leading v.
    /// </summary>
    public static bool TryParseLinkVersion(string text, out System.Version version)
    {
        version = ERROR_VERSION;
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }
        text = text.Trim().TrimStart('v', 'V');
        if (!System.Version.TryParse(text, out System.Version parsed))
        {
            return false;
        }
        version = parsed;
        return true;
    }
}
