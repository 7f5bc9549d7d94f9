/*
 * Values start at 1, so default(EventType), which is 0, names no member.
 */
namespace VMS.TabItems.Playback
{
    public enum EventType
    {
        Motion = 1,
        VideoLoss = 2,
        Alarm = 3,
        Unknown = 4
    }
}
