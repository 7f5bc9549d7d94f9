/*
 * Defines the value types exchanged with unmanaged code, where the MarshalAs attributes decide the
 * byte image the marshaler builds for each one. Structs without an explicit layout still get
 * sequential layout, so field order and each SizeConst fix every offset; reordering or resizing a
 * field moves everything after it. Strings travel in one of three ways: as inline ANSI buffers
 * (ByValTStr), as LPStr pointers, or as raw IntPtr that the caller converts itself. Lists likewise
 * come either as fixed inline arrays (ByValArray) or as a count next to an IntPtr whose elements
 * are not unmarshaled with the struct. Each bool marshals as a 4-byte BOOL.
 */
using System;
using System.Runtime.InteropServices;

namespace CMSSDK
{
    /// <summary>
    /// 硬盘状态
    /// </summary>
    public struct stHDDStatus
    {
        /// <summary>
        /// Under the default ANSI charset each ByValTStr field is an inline buffer of SizeConst
        /// bytes, so one entry is 128+32+16+32+16 = 224 bytes. A longer string is cut to
        /// SizeConst-1 characters plus its terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string sName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string sInternal;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string pSpace;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string sActive;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string sTemperature;
    }

    /// <summary>
    /// 硬盘列表
    /// </summary>
    public struct stHDDStatusList
    {
        public int count;
        /// <summary>
        /// ByValArray embeds all 32 entries inline, 32 × 224 = 7168 bytes after the 4-byte count.
        /// After unmarshaling, the managed array has 32 slots whatever count holds. Before
        /// marshaling back, the array must have exactly 32 elements or the marshaler throws.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = UnmanagedType.Struct)]
        public stHDDStatus[] hddStatus;
    }

    /// <summary>
    /// 硬解码器
    /// </summary>
    public struct stHWDecoderConfig
    {
        /// <summary>
        /// Both bools marshal as 4-byte BOOLs, so with the int the struct is 12 bytes.
        /// </summary>
        public bool bSupportFFMPEGDXVA2;
        public bool bSupportIntelMSDK;
        public int iCurDecoderType;
    }

    /// <summary>
    /// IP摄像机文件
    /// </summary>
    public struct stIPCamFileItem
    {
        /// <summary>
        /// One item is 32+32+32+16 = 112 inline bytes, and even the size and times are text.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string sFileName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string sStartTime;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string sEndTime;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string sFileSize;
    }

    /// <summary>
    /// IP摄像机文件的列表
    /// </summary>
    public struct stIPCamFileList
    {
        public int count;
        /// <summary>
        /// The items at pItemList are not converted with the struct. The caller must read them from
        /// unmanaged memory, for example with Marshal.PtrToStructure stepped by Marshal.SizeOf.
        /// </summary>
        public IntPtr pItemList;
    }

    /// <summary>
    /// IP摄像机的配置信息
    /// </summary>
    public struct stIPCamconfig
    {
        /// <summary>
        /// Every setting here is an inline text buffer rather than a number. Many fields have an
        /// L_-prefixed counterpart with the same stem further down, often with a larger buffer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string ProductID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string H264Bitrate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string H264_2Bitrate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string Rotation;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string MainResolution;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string DualResolution;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string H264Profile;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string H264_2Profile;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string Exposure;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string Exposure_MinShutterSpeed;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string Exposure_MaxShutterGain;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string Exposure_ManualPreset_Shutter;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string Exposure_ManualPreset_AGCGain;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string WhiteBalance;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string WhiteBalance_Rgain;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string WhiteBalance_Bgain;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string Backlight;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string Brightness;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string Sharpness;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string Contrast;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string ColorLevel;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string Hue;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string Wdr;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string NoiseReduction;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string NoiseReduction3D;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string NoiseReduction2D;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string NoiseReductionColor;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string Video_DetectedType;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string H264Mode;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string H264_2Mode;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string H264Framerate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string H264_2Framerate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string Fisheye_Correction;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string Fisheye_Location;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string L_H264Bitrate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string L_H264_2Bitrate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string L_Rotation;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string L_OnlyMainResolution;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string L_MainResolution;
        /// <summary>
        /// L_MainDualResolution and L_Exposure are the largest buffers in the struct, holding at
        /// most 1023 characters each.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
        public string L_MainDualResolution;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string L_H264Profile;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string L_H264_2Profile;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
        public string L_Exposure;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string L_Exposure_MinShutterSpeed;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string L_Exposure_MaxShutterGain;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string L_Exposure_ManualPreset_Shutter;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string L_Exposure_ManualPreset_AGCGain;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string L_WhiteBalance;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string L_WhiteBalance_Rgain;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string L_WhiteBalance_Bgain;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string L_Backlight;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string L_Brightness;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string L_Sharpness;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string L_Contrast;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string L_ColorLevel;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string L_Hue;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string L_Wdr;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string L_NoiseReduction;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string L_NoiseReduction3D;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string L_NoiseReduction2D;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string L_NoiseReductionColor;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string L_Video_DetectedType;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string L_H264Mode;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string L_H264_2Mode;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string L_H264Framerate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string L_H264_2Framerate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string L_Fisheye_Correction;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string L_Fisheye_Location;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string SamplingInterval;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string DetectionLevel;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string Sensitivity;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string TimeInterval;
        /// <summary>
        /// Ten RectCoordinate values are embedded inline. The array must hold exactly 10 elements
        /// before this struct is marshaled to native memory.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public RectCoordinate[] RectMotion;
    }

    /// <summary>
    /// 本地通道个信息
    /// </summary>
    public struct stLocalChInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string sChannelName;
        /// <summary>
        /// Width and height are unsigned 32-bit values. The four flags after iStreamFormat take 4
        /// bytes each as BOOLs.
        /// </summary>
        public UInt32 iWidth;
        public UInt32 iHeight;
        public int iStreamFormat;
        public bool isMotion;
        public bool isAlarm;
        public bool isCrossLine;
        public bool isVideoLoss;
    }
    
    /// <summary>
    /// 远程服务器的事件
    /// </summary>
    public struct stLocalEvent
    {
        /// <summary>
        /// Five ints fill bytes 0–19, so 4 bytes of padding put lStartTime at offset 24 and
        /// lEndTime at 32 for 8-byte alignment. iPort and bForward follow at 40 and 44.
        /// </summary>
        public int iUid;
        public int iEventType;
        public int iCH;
        public int iCMSNo;
        public int iGroupNo;
        public Int64 lStartTime;
        public Int64 lEndTime;
        public int iPort;
        public int bForward;
        /// <summary>
        /// sSiteName and sIP are raw addresses and are not turned into strings. Read them with a
        /// Marshal string reader such as PtrToStringAnsi.
        /// </summary>
        public IntPtr sSiteName;
        public IntPtr sIP;
    }

    /// <summary>
    /// 在某段时间内，远程服务器的事件
    /// </summary>
    public struct stLocalEventList
    {
        public int count;
        public IntPtr pEventList;
    }

    /// <summary>
    /// 本地主机上的远程回放状态
    /// CMS_MSG_LOCAL_PB_MAP_STOP 收到此消息当远程是因为主机不可达而停止回放
    /// </summary>
    public struct stLocalPbFinishInfo
    {
        public bool bForceStop;   // 当回放结束时远程服务器发送的消息
        public int iPbType;       // 通过在线回放远程服务器,在线回放IPCam,Event或录像导出 
    }

    /// <summary>
    /// 远程服务器回放
    /// </summary>
    public struct stLocalPlayback
    {
        public int iCMSNo;
        public int iGroupNo;
        /// <summary>
        /// The two ints fill bytes 0–7, so the three Int64 times need no padding and start at
        /// offset 8.
        /// </summary>
        public Int64 tStartTime;
        public Int64 tEndTime;
        public Int64 tPlaybackTime;  // 回放画面的当前时间
        public int bForward;
    }

    /// <summary>
    /// 远程多的站点回放开始信息
    /// pCameraTitle 回放站点的名字
    /// </summary>
    public struct stMultiSitePbStartInfo
    {
        public int iChNum;
        public int iDeviceType;    // 启用远程回放设备的类型
        /// <summary>
        /// sCameraTitle is an unconverted pointer and must be read by the caller.
        /// </summary>
        public IntPtr sCameraTitle; // 回放站点的名字
    }

    /// <summary>
    /// 网络信息
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct stNETWORK_INFO
    {
        /// <summary>
        /// With Pack = 1 no padding is inserted. The two BOOLs take 8 bytes and the seven buffers
        /// 64 + 6 × 32 = 256, so the struct is 264 bytes under ANSI.
        /// </summary>
        public bool bEnableDHCP;
        public bool bEnableAutoDNS;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string sName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string sIP;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string sSubNet;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string sGateWay;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string sMainDNS;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string sSecondDNS;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string sMAC;
    }


    /// <summary>
    /// NVR通道信息
    /// </summary>
    public struct stNVRChannelInfo
    {
        /// <summary>
        /// Every buffer length is a multiple of 4, so the ints land aligned with no padding. The
        /// offsets run sAccount 0, the two ints 16 and 20, sHost 24, sMAC 56, mgePort 88, sModel
        /// 92, sModelName 108, nvrChIdx 140, sPassword 144, sProtocol 176, RTSPPort 192, sTitle 196
        /// and iCh 228, for 232 bytes in total.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string sAccount;
        public int SubActivated;
        public int MainActivated;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string sHost;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string sMAC;
        public int mgePort;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string sModel;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string sModelName;
        public int nvrChIdx;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string sPassword;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string sProtocol;
        public int RTSPPort;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string sTitle;
        public int iCh;
    }
        
    /// <summary>
    /// 回放时间段
    /// </summary>
    public struct stPBTimeItem
    {
        /// <summary>
        /// Two Int64 values make 16 bytes, with no padding.
        /// </summary>
        public Int64 tStartTime;
        public Int64 tEndTime;
    }

    /// <summary>
    /// 检索要播放的历史档案的文件时必要的信息
    /// </summary>
    public struct stPlayDRVFile
    {
        public Int64 tStartTime;
        public Int64 tEndTime;
        /// <summary>
        /// LPStr makes this field a pointer to a null-terminated ANSI string, not an inline buffer.
        /// The struct is therefore two Int64 values plus one pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string sFileName;
    }

    /// <summary>
    /// 播放历史档案列表时检索要播放的文件信息
    /// </summary>
    public struct stPlayDRVFileList
    {
        public int nCount;
        /// <summary>
        /// The entries at pFileList are not unmarshaled with nCount. The caller reads them from
        /// unmanaged memory.
        /// </summary>
        public IntPtr pFileList;
    }

    /// <summary>
    /// 预置项名字结构体 
    /// </summary>
    public struct stPresetName
    {
        public int pos;
        /// <summary>
        /// sPresetName is a raw pointer, converted by the caller with a Marshal string reader.
        /// </summary>
        public IntPtr sPresetName;
    }

    /// <summary>
    /// 预置项名字列表的结构体 
    /// </summary>
    public struct stPresetNameList
    {
        public int nPresetCount;
        public IntPtr pPresetName;
    }

    /// <summary>
    /// 截图完成发送回调函数传过来的结构体
    /// </summary>
    public struct stPreviewImg
    {
        public int resultType;  // 截图返回来的格式
        public int size;        // 图像数据的大小
        /// <summary>
        /// To obtain the image, copy size bytes starting at pImgData into a managed byte array, for
        /// example with Marshal.Copy.
        /// </summary>
        public IntPtr pImgData; // 图像数据的指针
    }

    /// <summary>
    /// 用于在指定的端口重新连接IP摄像头
    /// </summary>
    public struct stReconnectConfig
    {
        /// <summary>
        /// The struct is a single 4-byte int.
        /// </summary>
        public int iProtocolType;
    }

    /// <summary>
    /// 录像(Record)配置结构体
    /// </summary>
    public struct stRecordConfig
    {
        /// <summary>
        /// All seven fields are ints, including bCircularEnable, so the struct is 28 bytes.
        /// </summary>
        public int bCircularEnable;
        public int iCircularType;
        public int iCircularThresholdByte;
        public int iCircularThresholdPercent;
        public int iPreAlarm;
        public int iDuration;
        public int iDataLifeTimeNum;
    }

    /// <summary>
    /// 编辑录像(Record Schedule)Template Name 结构体
    /// </summary>
    public struct stRecordEditTemplateNameSelected
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string sTemplateName;
        /// <summary>
        /// The 32-byte name buffer is followed by a 4-byte int, 36 bytes in total.
        /// </summary>
        public int iSelected;
    }

    /// <summary>
    /// 编辑录像(Record Schedule)Template 结构体
    /// </summary>
    public struct stRecordTemplateEdit
    {
        /// <summary>
        /// Each array embeds seven UInt64 values inline (56 bytes), so the struct is 56 + 56 + 32 =
        /// 144 bytes. Both arrays must hold exactly 7 elements before being marshaled out.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
        public UInt64[] ulNormalAndEventValue;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
        public UInt64[] ulEventOnlyValue;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string sTemplateName;
    }

    /// <summary>
    /// 编辑录像(Record Schedule)Template ReName 结构体
    /// </summary>
    public struct stRecordTemplateReName
    {
        /// <summary>
        /// The old and new names are two inline 32-byte buffers, so each holds at most 31
        /// characters.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string sTemplateOldName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string sTemplateNewName;
    }

    /// <summary>
    /// 其他连接到此主机系统的导出列表
    /// </summary>
    public struct stRemoteExportList
    {
        /// <summary>
        /// The buffers put iTotalChannel at offset 4 + 128 + 32 + 32 = 196 and bAdd, as a 4-byte
        /// BOOL, at 200, for 204 bytes in total.
        /// </summary>
        public int iNumExport;                       // 导出列表中的统计数字
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string sExportName;              // 导出文件名
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string sFileSize;                 // 导出文件大小
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string sRemainSize;               // 导出文件到本地硬盘所剩容量
        public int iTotalChannel;               // 导出文件的通道总数
        public bool bAdd;                        // 此文档已导入过的 true , 不然为false
    }

    /// <summary>
    /// 通过移除远程主机系统的导出列表
    /// </summary>
    public struct stRemoteExportRemove
    {
        /// <summary>
        /// At most 127 characters fit in the 128-byte inline name buffer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string sFileName;
    }

    /// <summary>
    /// 本地/远程主机的导出开始所需的信息
    /// </summary>
    public struct stRemoteExportStart
    {
        /// <summary>
        /// Unlike the Int64 times elsewhere, this start and end are inline text, 32 bytes each.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string sStartTime;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string sEndTime;
        public int iCH; // 要导出的通道
    }


    /// <summary>
    /// DI (数字输入端)状态
    /// </summary>
    public struct stRetAlarmStatus
    {
        /// <summary>
        /// After unmarshaling, iAlarmStatus has 4 slots whatever iAlarmCount holds. It must have 4
        /// elements before being marshaled out.
        /// </summary>
        public int iAlarmCount;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public int[] iAlarmStatus;
    }

    /// <summary>
    /// 传到主机从远程服务器上取得录像记录的数结构
    /// </summary>
    public struct stRetCalendarSearch
    {
        /// <summary>
        /// 18432 ints are 73,728 bytes inline; with the 31 day ints the struct is 73,852 bytes, all
        /// copied on every marshal.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 18432)]
        public int[] iMinuteInfo;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 31)]
        public int[] iDayInfo;
    }

    /// <summary>
    /// 主机获取远程DVR服务器OSD名字回调传过来的结构体
    /// </summary>
    public struct stRetGetTitle
    {
        public int iChannel;      // 频道号码
        public bool bChanged;     // 他是否与以前的名字不同
        /// <summary>
        /// sCameraTitle is an unconverted pointer, read by the caller.
        /// </summary>
        public IntPtr sCameraTitle;// 名字信息
    }

    /// <summary>
    /// bDST_on sits at offset 16 as a 4-byte BOOL. Padding then moves tDLT to offset 24, giving 32
    /// bytes in total.
    /// </summary>
    public struct stRetPBTime
    {
        public Int64 tStartTime;
        public Int64 tEndTime;
        public bool bDST_on;
        public Int64 tDLT;
    }

    /// <summary>
    /// 包含回放的时间段(面板)的结构体 
    /// </summary>
    public struct stRetSitePBTime
    {
        /// <summary>
        /// Four counts are followed by four pointers in the same order of category names. None of
        /// the items behind those pointers are unmarshaled with the struct.
        /// </summary>
        public int iUid;
        public IntPtr sSiteName;
        public IntPtr sIP;
        public int nCountOfNormal;
        public int nCountOfMotion;
        public int nCountOfAlarm;
        public int nCountOfVLoss;
        public IntPtr pNormalItems;
        public IntPtr pMotionItems;
        public IntPtr pAlarmItems;
        public IntPtr pVLossItems;
    }

    /// <summary>
    /// 远程服务器电子邮件发送信息
    /// </summary>
    public struct stSendMailInfo
    {
        /// <summary>
        /// Every text field, the SMTP port included, is a raw pointer the caller must read as a
        /// string.
        /// </summary>
        public IntPtr sSubject;
        public IntPtr sMailMessage;
        public IntPtr sSMTPPort;
        public IntPtr sSMTPAccount;
        public IntPtr sSMTPPassWord;
        public IntPtr sSMTPServer;
        public IntPtr sEmail;
        /// <summary>
        /// bEmailSSL takes 4 bytes as a BOOL after the seven pointers.
        /// </summary>
        public bool bEmailSSL;
    }

    /// <summary>
    /// 设置状态的DO(数字输出端)
    /// </summary>
    public struct stSetAlarmStatus
    {
        public int iAlarmIndex;   // DO索引号码从0到3
        public int iAlarmStatus;  // 0 低, 1 高, 2 交换(到以前的状态)
    }

    /// <summary>
    /// 设置地点的远程名称
    /// </summary>
    public struct stSetCameraTitle
    {
        public int iCH;

        /// <summary>
        /// sName marshals as a pointer to an ANSI string, not an inline buffer.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string sName;
    }

    /// <summary>
    /// 要求到主机改变远程服务器的回放播放方向和速度
    /// </summary>
    public struct stSetSpeedRemotePB
    {
        public bool isForwardPlay;        // 正向播放，false的话就为反向播放
        public int speed;                 // 播放速度，重播的话是： (-4,-2,1,2,4) 回放的话是：(-16,16)
    }

    /// <summary>
    /// 设置摄像头在某个位置
    /// </summary>
    public struct stSetVideoCH
    {
        public bool isLive;

        /// <summary>
        /// sCHSet marshals as a pointer to an ANSI string; isLive before it takes 4 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string sCHSet;
    }

    /// <summary>
    /// 在本地Meta - Server中的指定区域或访问方式的本地监控(DVT)服务器时所需的信息。信息
    /// </summary>
    public struct stSiteInfo
    {
        /// <summary>
        /// String fields without MarshalAs default to LPStr under the ANSI charset, so these travel
        /// as pointers rather than inline buffers.
        /// </summary>
        public string sSiteName;    // 远程服务器地点名
        public string sAddress;     // 远程服务器站点IP地址
        public int iPort;           // 命令端口号
        public int sStreamPort;     // 流的端口号
        public string sUsername;    // 登录ID
        public string sPassword;    // 登录密码
        public int iDeviceType;     // 设备类型 
        public int iStreamType;     // 压缩格式 
        public int iProtocolType;   // 报道协议换位 
        public int NVRHSeriesLogin; // 远程NVR主机更改状态 
        public int numNVRList;      // 所附NVR状态
        /// <summary>
        /// NVRList is an unconverted pointer; numNVRList sits just before it.
        /// </summary>
        public IntPtr NVRList;
    }

    /// <summary>
    /// 启动远程回放所需的结构体
    /// </summary>
    public struct stStartRemotePB
    {
        /// <summary>
        /// long is Int64, so dir sits at offset 16 and 4 bytes of padding put the 8-byte double at
        /// 24, giving 32 bytes in total.
        /// </summary>
        public long startTime;            // 查询录像时间段的开始时间
        public long endTime;              // 查询录像时间段的结束时间
        public int dir;                   // 播放方向，大于等于0的话为正向，小于0为反向
        public double speed;              // 播放速度，目前支持：0.3, 1, 2, 4, 8
    }
}
