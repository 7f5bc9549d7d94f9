/*
 * Declares the managed shapes for talking to a native library: integer code sets, structs laid out
 * for marshaling, and delegate signatures for native callbacks. It has no methods and holds no
 * state. Data crosses the boundary in two forms. Fields marked ByValTStr or ByValArray are copied
 * inline as fixed-size buffers, while IntPtr fields carry raw pointers that the caller reads or
 * fills through Marshal. Most callbacks deliver codes as plain int parameters (cmdType, result,
 * iResult, error_no), so the numeric value of each enum member is what gets matched, and
 * reordering or inserting members changes those numbers.
 */
using System;
using System.Runtime.InteropServices;
using System;
using System.Linq;
using System.Drawing;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Windows.Forms;
namespace CMSSDK
{
    /// <summary>
    /// CMS_FALSE is 0 and CMS_TRUE takes the implicit next value, 1.
    /// </summary>
    public enum CMSBOOLEAN
    {
        CMS_FALSE = 0,
        CMS_TRUE
    };
    /// <summary>
    /// Numbered 0 to 3 in declaration order. STREAM_BOTH is 3, which equals STREAM_MAIN |
    /// STREAM_SUB numerically, but the enum carries no Flags attribute.
    /// </summary>
    public enum STREAM_TYPE
    {
        STREAM_NONE = 0,
        STREAM_MAIN,
        STREAM_SUB,
        STREAM_BOTH,
    }
    /// <summary>
    /// BW_MAX takes the value 3, right after BW_HIGH.
    /// </summary>
    public enum BANDWIDTH
    {
        BW_LOW = 0,
        BW_MIDDLE,
        BW_HIGH,
        BW_MAX,
    }
    public enum AUDIO_STATE
    {
        AUDIO_OFF = 0,
        AUDIO_ON,
        AUDIO_ALL,
    }

    public enum GET_CALENDAR_TYPE
    {
        MONTH_INFO = 0,
        DAILY_INFO,
    }
    /// <summary>
    /// Numbering starts at 0 with no gaps, so CMD_MAX_COUNT is 37, the count of commands above it.
    /// Inserting a member anywhere shifts every later number. SENDCOMMAND_CALLBACK reports the
    /// command as a plain int cmdType, so a cast is needed to compare it with these members.
    /// </summary>
    public enum COMMAND_TYPE
    {
        CMD_GET_CAMERA_TITLE = 0,
        CMD_GET_PB_INFO,
        CMD_GET_CALENDAR_SEARCH,
        CMD_GET_RELAYOUT_STATUS,
        CMD_GET_EVENT_LIST,
        CMD_GET_SW_VERSION,
        CMD_SET_BANDWIDTH,
        CMD_SET_VIDEO_CH,
        CMD_SET_AUDIO,
        CMD_SET_VSTREAM,
        CMD_SET_RELAYOUT_STATUS,
        CMD_DOME_CONTROL,
        CMD_DOME_PAN_TILT,
        CMD_DOME_GO_PRESET,
        CMD_DOME_SET_PRESET,
        CMD_DOME_GO_TOUR,
        CMD_DOME_SET_TOUR,
        CMD_DOME_GET_PRESET_NAME,
        CMD_PB_START,
        CMD_PB_CONTROL,
        CMD_RETURN_LIVE,
        CMD_PLAY_EVENT,
        CMD_GET_HD_STATUS,
        CMD_GET_DS200_HD_STATUS,
        CMD_GET_DVR_NVR_LOG,
        CMD_GET_PB_PREVIEW_IMG,
        CMD_GET_IPCAM_MODEL_NAME,
        CMD_GET_IPCAM_TYPE,
        CMD_GET_IPCAM_DATE,
        CMD_SET_CAMERA_TITLE,
        CMD_GET_CAMERA_ADDRESS_FROM_VSS,
        CMD_GET_IPCAM_STORAGE_LIST,
        CMD_DOWNLOAD_IPCAM_STORAGE_ITEMS,
        CMD_COLLECT_IPCAM_CONFIG,
        CMD_PB_SET_SPEED,
        CMD_REMOTE_EXPORT_START,
        CMD_REMOTE_EXPORT_REMOVE,
        CMD_MAX_COUNT
    };
    /// <summary>
    /// EVENT_START is 0, EVENT_PREV_PAGE is 1 and EVENT_NEXT_PAGE is 2.
    /// </summary>
    public enum GET_EVENT_PAGE
    {
        EVENT_START = 0,
        EVENT_PREV_PAGE,
        EVENT_NEXT_PAGE
    };
    public enum LOCAL_PB_TYPE
    {
        LOCAL_PB_FILES = 0,
        LOCAL_PB_NORMAL,
        LOCAL_PB_EVENT,
        LOCAL_PB_TYPE_MAX
    };
    public enum VIEW_PLAY_TYPE
    {
        VIEW_LIVE = 0,
        VIEW_REMOTE_PB,
        VIEW_LOCAL_PB,
        VIEW_LOCAL_FILE_PB
    };
    /// <summary>
    /// Values run 0 to 5, and PB_CONTROL_MAX follows at 6.
    /// </summary>
    public enum PB_CONTROL
    {
        PB_PAUSE = 0,
        PB_RESUME,
        PB_FASTFORWARD,
        PB_FASTBACKFORWARD,
        PB_STEPFORWARD,
        PB_STEPBACKWARD,
        PB_CONTROL_MAX,
    };
    /// <summary>
    /// EVENT_TYPE_NONE is -1, which keeps Alarm at 0, Motion at 1 and VideoLoss at 2. These are the
    /// same numbers the comments on stEvent.type, stEventFilter.iType and stEventList.iType list.
    /// </summary>
    public enum EVENT_TYPE
    {
        EVENT_TYPE_NONE = -1,
        EVENT_TYPE_ALARM = 0,
        EVENT_TYPE_MOTION,
        EVENT_TYPE_VIDEOLOSS,
    };

    /// <summary>
    /// Implicit values run from AUTO_FOCUS = 0 to PAN_TILT_STOP = 18, so TOTAL_DOME_DIRECTION_CMD
    /// is 19. stDomeControl.iDomeControlID is a plain int and holds these numbers only after a
    /// cast.
    /// </summary>
    public enum DOME_CONTROL_ID
    {
        AUTO_FOCUS = 0,
        FOCUS_FAR,
        FOCUS_NEAR,
        FOCUS_STOP,
        IRIS_CLOSE,
        IRIS_OPEN,
        IRIS_STOP,
        ZOOMOUT,
        ZOOMIN,
        ZOOM_STOP,
        UP,
        UP_LEFT,
        UP_RIGHT,
        LEFT,
        DOWN,
        DOWN_LEFT,
        DOWN_RIGHT,
        RIGHT,
        PAN_TILT_STOP,
        TOTAL_DOME_DIRECTION_CMD
    };
    /// <summary>
    /// No StructLayout attribute is given, so C# applies its default sequential layout, with fields
    /// in declaration order.
    /// </summary>
    public struct stDomeSetTour
    {
        public int iCH;
        public int iPos;
        /// <summary>
        /// LPStr marshals the string as a pointer to a null-terminated ANSI copy rather than as an
        /// inline buffer, so the struct itself holds only a pointer for this field.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string sState;
    }
    public struct stDomePanTilt
    {
        public int iCH;
        public int iPan;
        public int iTilt;
        public int iSpeed;
    }
    public struct stDomeGoPreset
    {
        public int iCH;
        public int iPos;
    }
    public struct stDomeGoTour
    {
        public int iCH;
        public int iPos;
    }
    public struct stDomeSetPreset
    {
        public int iCH;
        public int iPos;
        [MarshalAs(UnmanagedType.LPStr)]
        public string sName;
    }
    public struct stDomeControl
    {
        public int iDomeControlID;
        public int iCH;
        public int iSpeed;
    }
    /// <summary>
    /// time is a 64-bit long, so a native counterpart needs a 64-bit integer in this position.
    /// </summary>
    public struct stGetPBPreview
    {
        public int ch;
        public long time;
    }
    /// <summary>
    /// Each bool field is marshaled by default as a 4-byte Win32 BOOL, not as a single byte.
    /// filterEventType is typed int, so EVENT_TYPE values must be cast to be stored here.
    /// </summary>
    public struct stGetEventList
    {
        public int pageType;
        public bool bFilter;
        public long filterStart;
        public long filterEnd;
        public int filterEventType;
        public int filterCH;
    }
    /// <summary>
    /// Implicit numbering makes P_T_Z_cam 7, P_T_cam 8 and Z_F_cam 9, which matches the explicit
    /// values in DomeType. Inserting a member before them would break that match for casts between
    /// the two enums.
    /// </summary>
    public enum CAMERA_TYPE
    {
        NULL = 0,
        NoConnectCamera,
        Camera,
        IPCamera,
        Dome,
        IPDome,
        FishEye,
        P_T_Z_cam,
        P_T_cam,
        Z_F_cam,
        OnLineCamera,
        MaxCamera,
    }
    /// <summary>
    /// The explicit 7, 8 and 9 equal the CAMERA_TYPE members of the same names, so casting a
    /// CAMERA_TYPE value to DomeType keeps the name for these three.
    /// </summary>
    public enum DomeType
    {
        P_T_Z_cam = 7,
        P_T_cam = 8,
        Z_F_cam = 9,
    }
    public enum DEWARP_MODE
    {
        DEWARP_MODE_NONE = 0,
        DEWARP_MODE_BACKEND_CEILING,
        DEWARP_MODE_BACKEND_WALL,
        DEWARP_MODE_FRONTEND_CEILING,
        DEWARP_MODE_FRONTEND_WALL,
    }
    public enum VIEW_MODE
    {
        VIEW_MODE_NORMAL = 0,
        VIEW_MODE_CEILING_PTZ,
        VIEW_MODE_WALL_PTZ,
        VIEW_MODE_QUAD,
        VIEW_MODE_180,
        VIEW_MODE_360,
    }
    /// <summary>
    /// bGetFromRemote is marshaled as a 4-byte BOOL, so the struct spans 8 bytes when marshaled.
    /// </summary>
    public struct stCommandGetTitle
    {
        public int iChannel;
        public bool bGetFromRemote;
    }
    /// <summary>
    /// Both fields marshal as pointers to separate ANSI copies of the strings, not as inline
    /// buffers.
    /// </summary>
    public struct stDownloadFiles
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string selectedFiles;
        [MarshalAs(UnmanagedType.LPStr)]
        public string saveFilePath;
    }
    /// <summary>
    /// Every error member is negative (-6 to -1), while the two remaining members start at 101. A
    /// test of value &lt; 0 therefore separates all listed errors from DOWNLOAD_FINISH and
    /// DWONLOAD_USER_CANCELED.
    /// </summary>
    public enum DOWNLOAD_FILE_RESULT
    {
        DOWNLOAD_UNKNOWN_ERR = -6,
        DOWNLOAD_EXCEED_LIMIT = -5,
        DOWNLOAD_FILE_NOT_EXIST = -4,
        DOWNLOAD_INVALID_URL = -3,
        DOWNLOAD_FAILED_OPENFILE = -2,
        DOWNLOAD_SOCK_ERR = -1,
        DOWNLOAD_FINISH = 101,
        DWONLOAD_USER_CANCELED = 102,
    }
    /// <summary>
    /// The first three values (0, 1, 2) equal ImageFormat's Unknown, H264 and MJPEG, so a cast
    /// keeps their meaning. TYPE_VIDEO_LOST (3) and TYPE_COMMAND_ERR (4) have no ImageFormat
    /// member.
    /// </summary>
    public enum PREVIEW_IMAGE_RESULT
    {
        TYPE_UNKNOWN = 0,
        TYPE_H264,
        TYPE_MJPEG,
        TYPE_VIDEO_LOST,
        TYPE_COMMAND_ERR,
    };
    public enum ImageFormat
    {
        Unknown = 0,
        H264,
        MJPEG,
    };
    /// <summary>
    /// UNKNOWN is -1, the models run from 0 to 3, and DYNA_NVR_TYPE_MAX is 4.
    /// </summary>
    public enum DYNA_NVR_TYPE
    {
        DYNA_NVR_TYPE_UNKNOWN = -1,
        DYNA_NVR_TYPE_H100 = 0,
        DYNA_NVR_TYPE_H108,
        DYNA_NVR_TYPE_H200,
        DYNA_NVR_TYPE_H216,
        DYNA_NVR_TYPE_MAX
    };
    #region DeviceSearchControl
    /// <summary>
    /// Device list for IE-VSS.
    /// </summary>
    /// <param name="pParam">app's CCMSPlusDlg</param>
    /// <param name="pArgs">device info</param>
    public delegate void DEVICESEARCH_CALLBACK(IntPtr pParam, IntPtr pArgs);
    /// <summary>
    /// With CharSet.Ansi, each ByValTStr SizeConst is a byte count that includes the terminator, so
    /// sModel holds at most 63 characters and longer text is cut. Worked size: 3 × 64 + 16 = 208
    /// bytes, then nPort brings it to 212, sDNS to 228, sMAC to 252 and numCh to 256 bytes in all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct stDeviceInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string sModel;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string sProj;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string sName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string sIP;
        public int nPort;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string sDNS;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]//MAC Address 17 bytes: MM:MM:MM:SS:SS:SS
        public string sMAC;
        public int numCh; //only for nvr device
    }
    /// <summary>
    /// The first three fields are private and so cannot be set outside the struct. The delegate
    /// field marshals as a function pointer, and that pointer stays callable only while the
    /// delegate instance is kept reachable from managed code.
    /// </summary>
    public struct stDeviceSearchParam
    {
        IntPtr hWsaEvent;
        IntPtr hThreadHandle;
        bool bKeepwork;
        public int waitTime;
        public DEVICESEARCH_CALLBACK DeviceSearchCallback;
    }
    #endregion
    #region micro defines

    /// <summary>
    /// Every value is explicit, from RECORD_NO_UID = -1 to 13. RECORD_CALLBACK passes result as a
    /// plain int, so it maps onto these members by number.
    /// </summary>
    public enum RECORD_CALLBACK_RESULT
    {
        RECORD_NO_UID = -1,
        RECORD_NO_ERROR = 0,
        RECORD_NO_AVAILABLE_PATH = 1,
        RECORD_SITE_NOT_FOUND = 2,
        RECORD_NOT_ENOUGH_SPACE = 3,
        RECORD_FAILED_SET_AUDIO_ON = 4,
        RECORD_FAILED = 5,
        RECORD_SITE_NOT_LOGIN = 6,
        RECORD_ARCHIVE_STARTED = 7,
        RECORD_ARCHIVE_ALREADY = 8,
        RECORD_ARCHIVE_FAILED = 9,
        RECORD_ARCHIVE_PERCENTAGE = 10,
        RECORD_ARCHIVE_BREAK = 11,
        RECORD_ARCHIVE_FINISH = 12,
        RECORD_ARCHIVE_CONNECTIONFULL = 13,
    }

    /// <summary>
    /// Implicit values run 0 to 4. Because CONVERT_FAILED is 0, an unassigned or default
    /// CONVERT_RESULT reads as a failure.
    /// </summary>
    public enum CONVERT_RESULT
    {
        CONVERT_FAILED = 0,
        CONVERT_ALREADYWORK,
        CONVERT_PERCENTAGE,
        CONVERT_SUCCESS,
        CONVERT_BREAK,
    }
    public enum DiskLimitOption
    {
        Percentage = 0,
        Size,
    }
    /// <summary>
    /// Connection type
    /// </summary>
    public enum ProtocolConnection
    {
        /// <summary>
        /// DescriptionAttribute holds display text that is read back through reflection. The
        /// numbers 1 to 3 match the iMethod codes noted on stConnectSite: RTP/TCP(1), RTP/UDP(2),
        /// HTTP(3).
        /// </summary>
        [Description("RTP/RTSP")]
        TCP = 1,
        [Description("RTP+RTSP")]
        UDP = 2,
        [Description("HTTP")]
        HTTP = 3,
    }
    #endregion
    #region DelegateCallback
    /// <summary>
    /// These delegates carry no UnmanagedFunctionPointer attribute, so when they are marshaled they
    /// use the platform default calling convention and ANSI marshaling for any string parameters.
    /// </summary>
    public delegate int ACCOUNT_SETUP_FINISHED_CALLBACK(int type);
    public delegate int ACCOUT_CHECK_SELECTED_CALLBACK();
    public delegate void RECORD_CALLBACK(int uid, int result);
    /// <summary>
    /// info is declared ref, so the marshaler passes stALERTInfo by pointer. Every text field in
    /// that struct is an IntPtr, which the handler has to convert itself.
    /// </summary>
    public delegate void ALERT_CALLBACK(IntPtr pParam, ref stALERTInfo info, int nCh);
    public delegate void SENDMAIL_CALLBACK(IntPtr pParam, int nSendResult);
    /// <summary>
    /// cmdType and error_no arrive as plain ints, so comparing them with COMMAND_TYPE or
    /// CONNECT_RESULT_ERR members needs a cast. retInfo is a raw pointer with no declared layout.
    /// </summary>
    public delegate void SENDCOMMAND_CALLBACK(IntPtr pParam, int uid, int cmdType, bool bResult, IntPtr retInfo, int error_no);
    /// <summary>
    /// Len is the byte count to copy from pJpgbits, for example through Marshal.Copy into a byte
    /// array of length Len.
    /// </summary>
    public delegate void GETDEVICE_SNAPSHOT_CALLBACK(IntPtr pAddress, IntPtr pJpgbits, int Len);
    public delegate void ARCHIVE_CALLBACK(int uid, int iPercentage, int result);
    public delegate void PAUSE_RESUME_CALLBACK(IntPtr pParam, int uid, bool bSuccess);
    public delegate void START_LIVE_CALLBACK(int uid, int iRet);
    public delegate void LOCAL_PLAYBACK_CALLBACK(IntPtr pParam, int iCallbackType, IntPtr callbackInfo);
    public delegate int LOCAL_GETEVENT_CALLBACK(IntPtr eventInfo, bool IsInit);
    /// <summary>
    /// path is marked LPWStr, so it arrives as UTF-16, unlike the ANSI strings used in the other
    /// delegates. The status enum marshals as its int value.
    /// </summary>
    public delegate void CHECK_DATABASE_STATUS_CALLBACK(DATABASE_STATUS status, [MarshalAs(UnmanagedType.LPWStr)] string path);
    public delegate void CHECK_TIME_OFF_SET_CALLBACK(long newoffset);
    /// <summary>
    /// This is the only delegate that pins StdCall explicitly, and pRenderTarget is marked as input
    /// only.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void RENDERERNOTIFY_CALLBACK([In]IntPtr pRenderTarget, IntPtr var);
    public delegate void CONVERTMP4_CALLBACK(IntPtr pParam, IntPtr pTarget, int iPercentage, int iResult);
    public delegate void CONVERTAVI_CALLBACK(IntPtr pParam, IntPtr pTarget, int iPercentage, int iResult, IntPtr fileName);
    public delegate void DDNS_UPDATE_CALLBACK(bool result, IntPtr RealDomainName);
    /// <summary>
    /// The adapter count and the current index are unsigned 32-bit values, and pTr is passed by
    /// reference.
    /// </summary>
    public delegate void GET_NETWORK_INFO_CALLBACK(ref stNETWORK_INFO pTr, uint uNumAdapters, uint curIndx);
    public delegate void GET_REMOTE_EXPORT_LIST_CALLBACK(int uid, IntPtr pArgs);
    /// <summary>
    /// The five string parameters have no MarshalAs attribute, so they use the default ANSI
    /// marshaling for delegates.
    /// </summary>
    public delegate int SET_EMAIL_SETUP_CALLBACK(int defaultserver, int smtpport, int smtpssl, string smtpAddr, string smtpAccount, string smtpPsw, string Email_Addr, IntPtr Event_Notification);
    public delegate int SET_EVENT_SETUP_CALLBACK(IntPtr motionList, IntPtr audionList, int iFullScr);
    public delegate int SET_RECORD_CONFIG_CALLBACK(stRecordConfig config);
    public delegate int SET_LOAD_DEFAULT_CALLBACK();
    public delegate int SET_RECORD_TEMPLATE_CALLBACK(int type, IntPtr pArgs);
    public delegate int SET_RECORD_TEMPLATE_EDIT_CH_CALLBACK(IntPtr pArgs, int uid, int nch);
    public delegate int CHANGE_CONNECT_METHOD_CALLBACK(IntPtr pArgs, int uid, int nch);
    public delegate int SYSTEM_REBOOT_CALLBACK();
    public delegate void LOCAL_PB_TIME_DETAILED(IntPtr result, int count, int year, int month);
    public delegate void LOCAL_DETAIL_DAILY_PBTIME_CALLBACK(IntPtr allSitePBTime);
    public delegate void JOYSTICK_MOVE_CALLBACK(double x, double y, double length);
    public delegate void JOYSTICK_MOVE_STOP_CALLBACK();
    public delegate void JOYSTICK_FUNCTION_CALLBACK(int functionEnum, bool state);
    public delegate void JOYSTICK_FUNCTION_STOP_CALLBACK(int functionEnum);
    public delegate void JOYSTICK_AUTOFOCUS_CALLBACK();
    /// <summary>
    /// ZOOM, IRIS and FOCUS are numbered 0 to 2, and JOYSTICK_MAX is 3. JOYSTICK_FUNCTION_CALLBACK
    /// receives these as the int functionEnum.
    /// </summary>
    public enum JOYSTICK_FUNCTION_TYPE
    {
        JOYSTICK_ZOOM = 0,
        JOYSTICK_IRIS,
        JOYSTICK_FOCUS,
        JOYSTICK_MAX,
    }
    /// <summary>
    /// pSitePBTime is a raw pointer, so reading the nCountOfSites entries behind it requires
    /// knowing their element size and layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct stALLSitePBTime
    {
        public int nCountOfSites;
        public IntPtr pSitePBTime;
    }
    /// <summary>
    /// START_PB_FAILED is the only negative value. LOCAL_PLAYBACK_CALLBACK delivers the type as a
    /// plain int iCallbackType.
    /// </summary>
    public enum LOCAL_PB_CALLBACK_TYPE
    {
        START_PB_FAILED = -1,
        START_PB_SUCCESS = 0,
        CAMERATITLE_CHANGE = 1,
        TIME_SLIDER_SYNC = 2,
        PLAYBACK_FINISH = 3,
    }
    public delegate void GETNVRCONNECTIONJSON_CALLBACK(IntPtr pParam, int numCh, IntPtr var);
    public delegate int DISCONNECT_SITE_CALLBACK(int uid, int ch);
    public delegate int DISCONNECT_ALL_SITE_CALLBACK();
    /// <summary>
    /// MarshalAs(Bool) makes bResult a 4-byte BOOL. error_no can be matched against
    /// CONNECT_RESULT_ERR values, and the three IntPtr arguments are raw pointers.
    /// </summary>
    public delegate void LOGIN_CALLBACK(IntPtr pParam, int siteIndex, [MarshalAs(UnmanagedType.Bool)]Boolean bResult, int error_no, int nMaxChannels, int nTotalIPCamNum, IntPtr pStrCamTitles, IntPtr pStrDomePROs, IntPtr pDomeID);
    public delegate void LOGOUT_CALLBACK(IntPtr pParam, int siteIndex, [MarshalAs(UnmanagedType.Bool)]Boolean bResult, int error_no);
    public delegate int CONNECT_SITE_CALLBACK(IntPtr pArgs);
    /// <summary>
    /// The values are explicit and have gaps: 1300 to 1307, then 1312 to 1314, then 1450 to 1455.
    /// CMS_ERR_NO_ERR is 1455 rather than 0, so an error_no of 0 matches no member.
    /// </summary>
    public enum CONNECT_RESULT_ERR
    {
        CMS_ERR_CRAMMED = 1300,            //ERR_CONNECTION_CRAMMED
        CMS_ERR_TOOMANYCHS = 1301,
        CMS_ERR_INVALIDPLUGIN = 1302,
        CMS_ERR_INVALIDURL = 1303,
        CMS_ERR_AUTHENTICATIONERR = 1304,
        CMS_ERR_TOOMANYADMIN = 1305,
        CMS_ERR_CONNECTFULL = 1306,
        CMS_ERR_INVALIDFILE = 1307,
        CMS_ERR_INVALID_PROTOCOL = 1312,
        CMS_ERR_LOGIN_IN_PROCESS = 1313,
        CMS_ERR_NO_CHANNEL_CAN_BE_CONNECTED = 1314,
        CMS_ERR_INVALIDID = 1450,
        CMS_ERR_OUT_OF_INDEX = 1451,           //fail to log in because out of CMS login slots.
        CMS_ERR_ALREADY_LOGIN = 1452,
        CMS_ERR_SEND_CMD_FAILED = 1453,
        CMS_ERR_CONNECTIONFAILED = 1454, // not connected
        CMS_ERR_NO_ERR = 1455,
    }
    /// <summary>
    /// Command errors named by their login-result numbers; the last two have no text.
    /// </summary>
    public enum ERROR_CODE
    {
        /// <summary>
        /// Each aliased member takes the number of the CONNECT_RESULT_ERR member it names. For
        /// example, ERROR_DEVICE_URL_FORMAT_INVALID is 1303, so an int of 1303 casts to a
        /// meaningful member of either enum.
        /// </summary>
        ERROR_DEVICE_URL_FORMAT_INVALID = CONNECT_RESULT_ERR.CMS_ERR_INVALIDURL,
        ERROR_CHANNEL_FORMAT_INVALID = CONNECT_RESULT_ERR.CMS_ERR_TOOMANYCHS,
        ERROR_NOT_INITIALIZED = CONNECT_RESULT_ERR.CMS_ERR_CONNECTIONFAILED,
        ERROR_ADMIN_CONNECTED = CONNECT_RESULT_ERR.CMS_ERR_TOOMANYADMIN,
        ERROR_SITE_NO_EXIST = CONNECT_RESULT_ERR.CMS_ERR_INVALIDID,
        ERROR_SITE_INITIALIZED = CONNECT_RESULT_ERR.CMS_ERR_ALREADY_LOGIN,
        ERROR_OUT_OF_CONNECTION = CONNECT_RESULT_ERR.CMS_ERR_CONNECTFULL,
        /// <summary>
        /// 1456 sits one past CMS_ERR_NO_ERR (1455), so it collides with no login code.
        /// ERROR_NOT_ENOUGH_MEMORY then takes 1457.
        /// </summary>
        ERROR_BAD_PARAMETER = 1456,
        ERROR_NOT_ENOUGH_MEMORY,
    }



    public enum REMOTE_ACCOUNT_SETUP
    {
        REMOTE_ACCOUNT_SETUP_NEW = 0,
        REMOTE_ACCOUNT_SETUP_EDIT,
        REMOTE_ACCOUNT_SETUP_DELETE,
        REMOTE_ACCOUNT_SETUP_AUTH,
    }
    public enum REMOTE_RECORD_EDIT_TEMPLATE
    {
        REMOTE_RECORD_EDIT_TEMPLATE_NEW = 0,
        REMOTE_RECORD_EDIT_TEMPLATE_DEL,
        REMOTE_RECORD_EDIT_TEMPLATE_RENAME,
        REMOTE_RECORD_EDIT_TEMPLATE_SCHEDULE,
        REMOTE_RECORD_EDIT_TEMPLATE_MAX
    }
    public enum REMOTE_CONTROL_RESULT
    {
        REMOTE_CONTROL_RESULT_OK = 0, // Ok
        REMOTE_CONTROL_RESULT_SAME_TAB, // The same admin user has logged in the same tab
        REMOTE_CONTROL_RESULT_FAILED,
    }
    /// <summary>
    /// CHECK_DATABASE_STATUS_CALLBACK takes this enum directly, so it is marshaled as its int
    /// value. DATABASE_STATUS_OK is 0.
    /// </summary>
    public enum DATABASE_STATUS
    {
        DATABASE_STATUS_OK = 0,
        DATABASE_STATUS_VER_FAIL = 1,
        DATABASE_STATUS_TIME_FAIL = 2,
        DATABASE_STATUS_READ_FAIL = 3,
    }
    /// <summary>
    /// Values start at 1, so an nSendResult of 0 from SENDMAIL_CALLBACK matches no member.
    /// </summary>
    public enum SMTP_RESULT
    {
        SEND_MAIL_SUCCESS = 1,
        SEND_MAIL_FAIL = 2,
        SMTP_SERVER_FAIL = 3,
        SMTP_PASSWORD_FAIL = 4,
        SMTP_PASSWORD_SUCCESS = 5,
    };

    /// <summary>
    /// UNKNOWN is declared last but equals 0, so default(DeviceType) is UNKNOWN.
    /// </summary>
    public enum DeviceType
    {
        DVR = 1,
        VSS = 2,
        NVR = 3,
        IPcam = 4,
        ONVIF = 5,
        UNKNOWN = 0
    }
    public enum NVRType
    {
        NOT_NVR = -1,
        OLD_NVR = 0,
        NEW_NVR = 1,
    }

    /// <summary>
    /// The values 2, 6 and 10 are explicit and not contiguous, so they cannot be used as array
    /// indexes.
    /// </summary>
    public enum IPCAMER_STREAM_TYPE
    {
        IPCAMERA_STREAM_TYPE_MPEG = 2,
        IPCAMERA_STREAM_TYPE_JPEG = 6,
        IPCAMERA_STREAM_TYPE_H264 = 10,
    }

    #region CPPToC#
    /// <summary>
    /// Values run 0 to 4, and each Description holds the format label for display.
    /// </summary>
    public enum EXPORT_FORMAT
    {
        [Description("RAW")]
        EXPORT_FORMAT_RAW = 0,
        [Description("AVI")]
        EXPORT_FORMAT_AVI,
        [Description("MKV")]
        EXPORT_FORMAT_MKV,
        [Description("MOV")]
        EXPORT_FORMAT_MOV,
        [Description("MP4")]
        EXPORT_FORMAT_MP4
    };
    /// <summary>
    /// sArchivePath is a raw pointer, not a string. Supplying a path means placing an unmanaged
    /// string pointer here, for example one from Marshal.StringToHGlobalAnsi, and freeing it after
    /// use.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct stArchiveParam
    {
        public IntPtr sArchivePath; //nvr_vms set it while do archive recoring
        public long nowTime;
        public long tStartTime;
        public long tEndTime;
        public int iEnableCH;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct stArchiveEventParam
    {
        public IntPtr sArchivePath; //nvr_vms set it while do archive recoring
        public int iCH;
        public int iEventIdx;
        public long tTriggerTime;
    }
    /// <summary>
    /// type uses the EVENT_TYPE numbering, and triggerTime is a 64-bit value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct stEvent
    {
        public int serialNo;
        public long triggerTime;
        public int channel;
        public int playIndex;
        public int type; //0:Alarm 1:Motion 2:VideoLoss
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct stEventStartInfo
    {
        public int iUid;
        public int iChNum;
        public int iChIndex;
        public int iDeviceType;
        public IntPtr sCameraTitle;
        public IntPtr sSiteName;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct stFilePbStartInfo
    {
        public int iChNum;
        public int iDeviceType;
        public IntPtr sCameraTitle;
    }
    /// <summary>
    /// Every ByValTStr field here is a 32-byte ANSI buffer, so the site name, account, password and
    /// model are each cut to 31 characters. iMethod uses the ProtocolConnection numbers, and
    /// nvrlist is a raw pointer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct stConnectSite
    {
        //Site Info
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string sSiteName;         //'t'he name of Site, in user's setting. If this site is NVR, sSiteName = NVR ip
        //Device Info
        public int iDeviceType;          //indicate this site is NVR or DVR of other device type.
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string sIP;               //NVR's,DVR's or other device's IP (NVR doesn't have this info)
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string sMAC;              //NVR's,DVR's or other device's MAC (NVR doesn't have this info)
        //Connect Info
        public int iMethod;              //RTP/TCP(1), RTP/UDP(2), HTTP(3)
        public int iStreamingPort;       //using port to connect when iMethod==(1 or 2), default value is 554
        public int iHttpPort;            //using port to connect when iMethod==3, default value is 80
        //User Account
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string sAccount;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string sPassword;
        //For DVR & IPCAM only
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string sModelName;        //If this site is DVR, sModelName = DVR's device name
        //For NVR only
        public int iNumCH;              //number of channels if this site is NVR
        public IntPtr nvrlist;
    }

    /// <summary>
    /// The fixed buffers total 128 + 8 + 32 + 32 = 200 bytes. sPort is text of at most 7
    /// characters, which is enough for any port up to 65535.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct stCHAddressFromVSS
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string sAddress;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string sPort;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string sUser;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string sPassword;
    };
    /// <summary>
    /// StructLayout defaults to CharSet.Ansi, so each ByValTStr buffer uses one byte per character.
    /// The four flags are each marshaled as 4-byte BOOLs.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct stChannelInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string sChannelName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string sAddress;       //format:ip:streamingport:networkprotocol, ex:192.168.10.99:554:TCP
        public uint iWidth;
        public uint iHeight;
        public int iStreamFormat;
        public uint iSubWidth;
        public uint iSubHeight;
        public int iSubStreamFormat;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string sDeviceModel;
        public long lDeviceTime;          //Time on DVRS Progress machine.
        public uint iMainStreamBPS;       //current main stream bit rate (bit per second)
        public uint iSubStreamBPS;        //current sub stream bit rate (bit per second)
        public double fMainStreamLossRate; //packet loss rate
        public double fSubStreamLossRate;  //packet loss rate
        public bool isMotion;
        public bool isAlarm;
        public bool isCrossLine;
        public bool isVideoLoss;
        public uint motionValue;
        public int motionThreshold;
    }
    [StructLayout(LayoutKind.Sequential)]
    public struct stChannelInfoStreamServer
    {
        /// <summary>
        /// Each array is marshaled inline as exactly four doubles (32 bytes), so the struct is 128
        /// bytes. Arrays must be allocated with four elements before the struct is passed to native
        /// code.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public double[] avgVpps;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public double[] avgVbitrate;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public double[] avgApps;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public double[] avgAbitrate;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct stEventFilter
    {
        //Set filter condition
        public bool bTimeFilterEnable;
        /// <summary>
        /// Like the other bool fields here, these marshal as 4-byte BOOLs, so the native side sees
        /// int-sized flags.
        /// </summary>
        public bool bChannelFilterEnable;
        public bool bTypeFilterEnable;
        public long lStartTime;
        public long lEndTime;
        public int iCh;
        public int iType;     //0:Alarm 1:Motion 2:VideoLoss
        //Feedback from API for next "CMS_GetEventList" API
        public int iDevType;  //If get event from DVR, the project version will filled into it
        public int iListStart;//Start serial No. of this event list
        public int iListEnd;  //End   serial No. of this event list
        public bool bGetTotalEventNum;  //return total event number
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct stEventList
    {
        public int count;
        /// <summary>
        /// Exactly 200 stEvent entries are always marshaled inline, whatever count holds, so the
        /// array must have 200 elements before the struct is passed to native code.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 200, ArraySubType = UnmanagedType.Struct)]
        public stEvent[] eventArray;
        //filter info
        public long iStartTime;
        public long iEndTime;
        public int iCh;
        public int iType; //0:Alarm 1:Motion 2:VideoLoss
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    //This struct for ws only
    public struct stFileInfo
    {
        /// <summary>
        /// Filename is a raw pointer that the reader converts with Marshal, and the start and end
        /// times are 64-bit values.
        /// </summary>
        public int UID;
        public IntPtr Filename;
        public long lStartTime;
        public long lEndTime;
    }
    /// <summary>
    /// There is no StructLayout attribute, so the layout is sequential and the CharSet is Ansi by
    /// default. Each value, including Enabled, is text of at most 7 characters, and callers parse
    /// it into numbers themselves.
    /// </summary>
    public struct RectCoordinate
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string Enabled;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string Left;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string Right;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string Top;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string Bottom;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct stCollectIPCamType
    {
        /// <summary>
        /// The count and the pointer are separate fields, so reading pIPCamType requires the
        /// element layout from elsewhere.
        /// </summary>
        public int iNumIPCam;
        public IntPtr pIPCamType;
    };
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct stALERTInfo
    {
        /// <summary>
        /// iCMSServer is the only value field. All ten other fields are raw pointers, and the
        /// receiver must convert each one with Marshal.
        /// </summary>
        public int iCMSServer;
        public IntPtr sNo;
        public IntPtr sTime;
        public IntPtr sName;
        public IntPtr sCh;
        public IntPtr sState;
        public IntPtr sIP;
        public IntPtr sSenderIP;
        public IntPtr sTimet;
        public IntPtr sLocalTime;
        public IntPtr sSitename;
    };
    #endregion
    #endregion
}
