/// <summary>
/// Two link keys, SHARP_DOWNLOAD as 0 and SHARP_HELP as 1.
/// </summary>
public enum SHARP_URLS
{
    SHARP_DOWNLOAD,
    SHARP_HELP,
}
