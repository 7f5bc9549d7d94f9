/*
 * Lists two device list views: ImageView is 0 and DetailsView is 1.
 */
namespace VMS.TabItems.DeviceSetting
{
    public enum ListDeviceMode
    {
        ImageView, 
        DetailsView 
    }
}
