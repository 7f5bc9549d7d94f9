/*
 * Lists two playback kinds: Playback is 0 and Event is 1.
 */
namespace VMS.TabItems.Playback
{
    public enum PbType
    {
        Playback,
        Event
    }
}
