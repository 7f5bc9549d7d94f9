/*
 * Lists three day choices: Yesterday 0, Today 1, Tomorrow 2.
 */
namespace VMS.TabItems.Playback
{
    public enum GetDailyInfo
    {
        Yesterday,
        Today,
        Tomorrow
    }
}
