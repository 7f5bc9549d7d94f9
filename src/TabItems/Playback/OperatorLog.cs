/*
 * Seventeen members are numbered implicitly from 0 to 16. Inserting one shifts the value of every
 * later member, which matters wherever the numbers are stored or compared.
 */
namespace VMS.TabItems.Playback
{
    public enum OperatorLog
    {
        START_PB_REMOTE,
        STOP_PB_REMOTE,
        START_PB_LOCAL,
        STOP_PB_LOCAL,
        START_PB_FILE,
        STOP_PB_FILE,
        START_IPCAM_DOWNLOAD,
        STOP_IPCAM_DOWNLOAD,
        SUCCESS_IPCAM_DOWNLOAD,
        FAIL_IPCAM_DOWNLOAD,
        VIDEO_BEGIN,
        VIDEO_END,
        VIDEO_BACKWARD,
        VIDEO_FORWARD,
        VIDEO_BK_REMOTE,
        VIDEO_BK_LOCAL,
        VIDEO_BK_FILE,
    }
}
