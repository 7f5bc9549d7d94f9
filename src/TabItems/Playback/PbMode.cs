namespace VMS.TabItems.Playback
{
    public enum PbMode
    {
        /// <summary>
        /// Default is last, not 0; a zeroed value means RemotePbMode.
        /// </summary>
        RemotePbMode,
        LocalPbMode,
        LocalFilePbMode,
        RemoteIPCamMode,
        Default
    }
}
