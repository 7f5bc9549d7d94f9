/*
 * Lists five archive output formats, valued 0 to 4 from DRV.
 */
namespace VMS.TabItems.Playback
{
    public enum ARCHIVE_OUTPUTFORMAT
    {
        DRV,
        MP4,
        DRV_PLUS_MP4,
        AVI,
        DRV_PLUS_AVI,
    }
}
