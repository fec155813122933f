/// <summary>
/// Eleven version kinds, numbered from 0 for MCU to 10 for RCT.
/// </summary>
public enum VersionType
{
    MCU,
    RGB,
    STEREOCAM,
    DISP,
    CODEC,
    FPGAB1,
    FPGAB2,
    USBMUX,
    RF,
    LCT,
    RCT,
}
