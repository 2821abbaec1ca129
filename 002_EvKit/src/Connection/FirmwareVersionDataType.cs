/*
 * Kinds of firmware version data. The numbering skips 2, so the values are not contiguous.
 */
namespace Connection
{
    public enum FirmwareVersionDataType
    {
        EVKIT_DEV_ID = 0,
        EVKIT_FW_SW_VER = 1,
        EVKIT_FW_BUILD_TIME = 3,
        EVKIT_FW_BUILD_DEVEL = 4
    }
}
