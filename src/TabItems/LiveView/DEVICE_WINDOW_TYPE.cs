/*
 * MAX_SIZE is 4, the count of members before it, so it can size arrays.
 */
namespace VMS.TabItems.LiveView
{
    public enum DEVICE_WINDOW_TYPE
    {
        DeviceList,
        ViewList, 
        DomeControl,
        CamInfo,
        MAX_SIZE
    }
}
