/*
 * MainWindow is set to -1, so LiveView starts at 0 and UserSetting is 6.
 */
namespace VMS.ChromeTab
{
    public enum eTabName
    {
        MainWindow = -1,
        LiveView,
        Playback,
        DeviceSetting,
        Record,
        VMSConfig,
        VMSLog,
        UserSetting,
    }
}
