/*
 * Lists the device filters; All is 0, then each device kind follows.
 */
namespace VMS.TabItems.DeviceSetting
{
    public enum DeviceTypeForFilter
    {
        All,
        DVR,
        VSS,
        NVR,
        IPcam,
        ONVIF
    }
}
