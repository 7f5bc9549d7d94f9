/*
 * Lists three local functions, numbered 0 to 2 from LocalPlayback.
 */
namespace VMS.TabItems.Playback
{
    public enum LocalFunction
    {
        LocalPlayback,
        LocalEvent,
        LocalExport
    }
}
