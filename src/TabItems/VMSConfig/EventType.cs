/*
 * Lists eight event kinds; Alarm1 to Alarm4 are valued 3 to 6.
 */
namespace VMS.TabItems.VMSConfig
{
    public enum EventType
    {
        Channel,
        Motion,
        Audio,
        Alarm1,
        Alarm2,
        Alarm3,
        Alarm4,
        AlarmOut
    }
}
