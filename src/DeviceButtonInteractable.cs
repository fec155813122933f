public enum DeviceButtonInteractable
{
    Enable,
    Limited,
    Disable,
}

/// <summary>
/// As 0, 1 and 2 these index DeviceInfoView's panel lists.
/// </summary>
public enum DeviceHomeButtonType
{
    HMD = 0,
    Ctrl = 1,
    Reset = 2,
}
