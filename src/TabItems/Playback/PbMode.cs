/*
 * Lists six playback modes, numbered 0 to 5 with Default last.
 */
namespace VMS.TabItems.Playback
{
    public enum PbMode
    {
        RemotePbMode,
        LocalPbMode,
        LocalFilePbMode,
        RemoteIPCamMode,
        SmartSearchMode,
        Default
    }
}
