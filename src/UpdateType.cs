/// <summary>
/// Four update kinds, with None at 0 as the default value.
/// </summary>
public enum UpdateType
{
    None,
    HMD,
    Ctrl,
    Reset,
}
