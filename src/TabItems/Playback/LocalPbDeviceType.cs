/*
 * SITETYPEMAX is 12, the count of members before it, so it can bound or size lookups.
 */
namespace VMS.TabItems.Playback
{
    public enum LocalPbDeviceType
    {
        DVR,
        IPCAM,
        AXIS_200,
        VivoTek_7000,
        SERVER,
        ACTI,
        VSS,
        PLANET_LOREX,
        PLANET_AMTK,
        JVC,
        ONVIF,
        UNKNOWN,
        SITETYPEMAX
    }
}
