/*
 * Keeps the in-memory list of device sites and ties it to the native CMS SDK and the stream server
 * DLL. A site gets a UID, is registered natively by AddSite and is logged in through ConnectSite,
 * LiveAllSite or TaskFactoryConnectSite. LoginCallback then starts live streams, types and names
 * the channels, binds view cameras, saves the site file and may request IP camera types, which
 * OnCommandSent applies. Channels get stream server slots in SetIndx and lose them in RemoveChIdx,
 * both under MapMutex, while logOutList under RemoveLock stops a second logout for a site whose
 * logout is still pending. Sites are saved as "<UID>.json" files beside a SiteTable.json list of
 * UIDs, which InitialSiteList reconciles with the files, the backup folder and the saved layout at
 * start.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.IO;
using System.Collections.Specialized;
using System.Threading;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using CMSSDK;
using fastJSON;
using VMS.TabItems.Playback;
using VMS.TabItems.LiveView;
using VMS.TabItems.VMSConfig;

namespace VMS
{
    public static class SiteManager
    {
        #region DLL Import

        [DllImport("CMSSDK.dll")]
        private static extern bool GetChannelInfo(int uid, int iCH);
        [DllImport("CMSSDK.dll")]
        private static extern IntPtr GetChannelInfoPointer(int uid, int iCH);
        [DllImport("CMSSDK.dll", EntryPoint = "InsertSite")]
        private static extern void InsertSite(ref stSiteInfo siteInfo, int uid);
        [DllImport("CMSSDK.dll", EntryPoint = "ChangeSiteInfo")]
        private static extern void ChangeSiteInfo(ref stSiteInfo siteInfo, int uid);
        /// <summary>
        /// The SDK reports the result through the callback delegate. ConnectSite and LiveAllSite
        /// pass bBlocking false, and TaskFactoryConnectSite passes true from a thread-pool task.
        /// </summary>
        [DllImport("CMSSDK.dll", EntryPoint = "Login")]
        private static extern void Login(IntPtr param, int uid, LOGIN_CALLBACK callback, bool bBlocking);
        [DllImport("CMSSDK.dll", EntryPoint = "Logout")]
        private static extern void Logout(IntPtr param, int uid, LOGOUT_CALLBACK callback, bool bSendForceKick, bool bBlocking);
        [DllImport("CMSSDK.dll", EntryPoint = "LogoutAll")]
        private static extern void LogoutAll();
        [DllImport("CMSSDK.dll", EntryPoint = "StartLiveVideoStream")]
        private static extern bool StartLiveVideoStream(int uid, START_LIVE_CALLBACK callback);
        [DllImport("CMSSDK.dll", EntryPoint = "SendCommand")]
        public static extern int SendCommand(IntPtr param, int cmdType, IntPtr stArgs, int sizeOfArgs, int uid, SENDCOMMAND_CALLBACK callback, bool bBlocking);
        [DllImport("CMSSDK.dll", EntryPoint = "IsIPCam")]
        private static extern bool IsIPCam(int uid);
        [DllImport("CMSSDK.dll", EntryPoint = "ClearVideoLossEvent")]
        private static extern void ClearVideoLossEvent(int uid, int nch);

        /// <summary>
        /// The stream server exports are declared Cdecl, while the CMSSDK imports use the default
        /// calling convention. A mismatch would corrupt the stack on each call.
        /// </summary>
        [DllImport("StreamServerDll.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "stream_server_set_uidch_map_ind")]
        private static extern void stream_server_set_uidch_map_ind(int uid, int ch, int ind, bool add);

        [DllImport("StreamServerDll.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "get_max_decoder_num")]
        private static extern int get_max_decoder_num();

        /// <summary>
        /// The removal paths call this with -1 as the stream type for every channel index of a
        /// site, counting up from 0, before the site is logged out.
        /// </summary>
        [DllImport("CMSSDK.dll")]
        private static extern int SetRecvStreamCallback(
             int uid, int nch,
             int stream_type
             );
        #endregion
        /// <summary>
        /// Next UID handed to a new site. AddSite post-increments it, so with a value of 5 the new
        /// site gets UID 5 and the counter becomes 6. Loading resets it to the last loaded site's
        /// UID plus one.
        /// </summary>
        private static int nCurrentMaxUID = 1;
        public static readonly int m_cMaxContinousFailCnt = 3;
        public static readonly int m_cReconnectTime = 10;
        /// <summary>
        /// Changes raise CollectionChanged to the handlers added through RegisterEventToSiteList.
        /// No lock in this class guards the list itself.
        /// </summary>
        private static ObservableCollection<SiteInfo> m_SiteList = new ObservableCollection<SiteInfo>();
        public static CancellationTokenSource cancelToken = new CancellationTokenSource();
        /// <summary>
        /// The folder path ends in a backslash, so "{0}{1}.json" gives "&lt;folder&gt;\12.json" for
        /// UID 12.
        /// </summary>
        static readonly string sSiteInfoPath = MainWindow.sDeviceFolder + "\\";
        private static readonly string c_sTableFileName = sSiteInfoPath + "SiteTable.json";
        static readonly string sDeviceBackupPath = MainWindow.sConfigBackupFolder + "\\Device_Backup";
        static readonly string sViewConfigBackupPath = MainWindow.sConfigBackupFolder + "\\ViewConfig_Backup";
        /// <summary>
        /// Returns the same dictionary instance that SetIndx and RemoveChIdx change, and reads
        /// through it do not take MapMutex.
        /// </summary>
        public static Dictionary<int, System.Windows.Vector> chInfoToIndx { get { return chInfoMapToIndx; } }
        /// <summary>
        /// Maps a stream server slot to a Vector whose X is the site UID and whose Y is a channel
        /// number. For example, slot 3 maps to (7, 2) for channel 2 of site 7.
        /// </summary>
        private static Dictionary<int, Vector> chInfoMapToIndx = new Dictionary<int, Vector>();
        /// <summary>
        /// Held by SetIndx and RemoveChIdx across both the dictionary change and the matching
        /// stream server call, so the two stay in step.
        /// </summary>
        private static Mutex MapMutex = new Mutex();
        /// <summary>
        /// Keyed by site UID. RemoveSite and ClearAll drop the site's entry.
        /// </summary>
        public static Dictionary<int, stIPCamconfig> tempDict = new Dictionary<int, stIPCamconfig>();
        /// <summary>
        /// UIDs whose logout has been sent but not yet reported back to LogoutCallback. Every read
        /// and write of the list in this class takes RemoveLock.
        /// </summary>
        public static List<int> logOutList = new List<int>();
        public static bool RepairViewConfig = false;

        public static void RegisterEventToSiteList(NotifyCollectionChangedEventHandler Method)
        {
            // The handler also runs for the Clear calls in ClearAll and InitialSiteList, which
            // raise a Reset change.
            m_SiteList.CollectionChanged += Method;
        }

        public static void UnRegisterEventToSiteList(NotifyCollectionChangedEventHandler Method)
        {
            m_SiteList.CollectionChanged -= Method;
        }
        /// <summary>
        /// The delegate is held in a static field so that it stays reachable while the native SDK
        /// keeps the function pointer. A delegate created inline could be garbage-collected before
        /// the callback fires.
        /// </summary>
        private static LOGIN_CALLBACK loginDelegate = LoginCallback;
        /// <summary>
        /// Runs when the SDK reports a login. On success it starts live streams with retries, types
        /// and names each channel from the comma-separated strings, binds view cameras and saves
        /// the site. On failure it labels the channels with the error so the tiles show it.
        /// </summary>
        private static void LoginCallback(IntPtr pParam, int uid, bool bResult, int error_no, int nMaxChannels, int nTotalIPcamNum, IntPtr pStrCamTitle, IntPtr pStrDomePROs, IntPtr pStrDomeIDs)
        {
            SiteInfo pSite = GetSitefromUID(uid);
            if (pSite == null)
            {
                return;
            }

            // The connection flags are set before any early return, so a failed login is recorded
            // even when the site is later skipped.
            pSite.IsPbPlaying = false;
            pSite.SetConnectResult(bResult);
            pSite.bLoginSuccess = bResult;
            if (bResult)
            {
                // The retry loop runs at most three passes, for nConnectCnt 0, 1 and 2. It sleeps
                // 30 s after each failed pass, so it can hold this callback thread for about 90 s.
                bool bLoadingClip = false;
                int nConnectCnt = 0;
                while (!bLoadingClip && nConnectCnt <= 2)
                {
                    // The site is looked up again on each pass because it can be removed while
                    // this callback is sleeping.
                    pSite = GetSitefromUID(uid);
                    if (pSite == null)
                    {
                        return;
                    }

                    // When channel 0 has no stream server slot, there are no resources to stream
                    // with. The loop is left with bLoadingClip false, and the failure branch below
                    // then does not apply because it needs a slot.
                    if (pSite.ChannelList.Count >= 1 && pSite.ChannelList[0].IndStreamServer == -1)
                    {
                        break;
                    }
                    // Each view showing this site starts the stream with its own callback. A later
                    // view's result overwrites an earlier one, so the last attempt decides whether
                    // the pass succeeded.
                    for (int i = 0; i < ViewConfig.Instance.ViewList.Count; i++)
                    {
                        View pView = ViewConfig.Instance.ViewList[i];
                        if (pView.SiteUid == uid && !MainWindow.bIsVMSClosing && !TabItemVMSConfig.Instance.bIsImporting)
                        {
                            try
                            {
                                bLoadingClip = StartLiveVideoStream(uid, pView.startLiveCallback);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("StartLiveVideoStream Exception");
                            }

                        }
                        pSite = GetSitefromUID(uid);
                        // For a view whose SiteUid is -1, an IP camera or ONVIF site streams
                        // through the first view's callback, or the second view's in hybrid mode.
                        // The scan of views then stops after that one attempt.
                        if (pView.SiteUid == -1 && pSite != null)
                        {
                            if (pSite.eType == DeviceType.IPcam || pSite.eType == DeviceType.ONVIF)
                            {
                                if (!MainWindow.bIsVMSClosing && !TabItemVMSConfig.Instance.bIsImporting)
                                {
                                    try
                                    {
                                        if (!ViewConfig.Instance.bIsHybrid)
                                            bLoadingClip = StartLiveVideoStream(uid, ViewConfig.Instance.ViewList[0].startLiveCallback);
                                        else
                                            bLoadingClip = StartLiveVideoStream(uid, ViewConfig.Instance.ViewList[1].startLiveCallback);
                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine("StartLiveVideoStream Exception");
                                    }

                                    break;
                                }
                            }
                        }

                    }
                    nConnectCnt++;

                    // A pass in which no view started a stream waits 30 s before the next attempt.
                    if (!bLoadingClip) //video pipeline connect fail
                        System.Threading.Thread.Sleep(30000);
                    pSite = GetSitefromUID(uid);
                    // A site removed or an application closing during the wait ends the callback
                    // without touching channels.
                    if (pSite == null || MainWindow.bIsVMSClosing)
                    {
                        return;
                    }
                }

                // After all passes fail, an IP camera or ONVIF site that holds a slot is marked as
                // failed, saved and left without being set connected. Other device types continue
                // to channel setup below.
                if (!bLoadingClip)
                {
                    if (pSite.eType == DeviceType.IPcam || pSite.eType == DeviceType.ONVIF)
                    {
                        if (pSite.ChannelList.Count >= 1 && pSite.ChannelList[0].IndStreamServer != -1)
                        {
                            for (int i = 0; i < pSite.ChannelList.Count; i++)
                            {
                                ChannelInfo ch = pSite.ChannelList[i];
                                ch.ChannelName = "Connection Failed";
                                ch.CameraModelName = "Connect Failed - " + ch.GetParenet().sIP;
                                ch.CamType = CAMERA_TYPE.NULL;
                            }

                            // The failure labels are bound and saved before returning, so the
                            // layout keeps showing the failed state.
                            BindViewCameras(pSite);
                            WriteSiteInfoToFile(pSite);
                            ViewConfig.Instance.SaveSetting();

                            pSite.IsConnecting = false;
                            return;
                        }
                    }

                }

                pSite = GetSitefromUID(uid);
                // All three strings from the SDK are needed for the parsing below. A zero pointer
                // for any of them ends the callback before the site is marked connected.
                if (pSite == null || pStrCamTitle == IntPtr.Zero || pStrDomePROs == IntPtr.Zero || pStrDomeIDs == IntPtr.Zero)
                {
                    return;
                }
                pSite.IsConnected = true;

                BindingList<ChannelInfo> channels = pSite.ChannelList;
                // Analog channels come first. For example, nMaxChannels 16 with 4 IP cameras gives
                // nCamCount 12, so channels 0 to 11 are analog and 12 to 15 are IP.
                int nCamCount = nMaxChannels - nTotalIPcamNum;
                // Each string is an ANSI list with one entry per channel, split on commas. Entry i
                // belongs to channel i.
                string[] arCamTitle = Marshal.PtrToStringAnsi(pStrCamTitle).Split(',');
                string[] arDomePROs = Marshal.PtrToStringAnsi(pStrDomePROs).Split(',');
                string[] arDomeIDs = Marshal.PtrToStringAnsi(pStrDomeIDs).Split(',');
                // The loop is bounded by the reported count, the number of IDs and the current
                // channels, so no side overruns. An ID that is not numeric leaves that channel's
                // dome ID unchanged.
                for (int i = 0; i < nMaxChannels && i < arDomeIDs.Length && i < channels.Count; i++)
                {
                    int domeId;
                    bool bl = Int32.TryParse(arDomeIDs[i], out domeId);
                    if (bl)
                        channels[i].SetDomeID(domeId);
                }
                // True when the site holds only the single NULL placeholder channel that a failed
                // login leaves behind. Its view cameras then need repointing once the real
                // channels exist.
                bool pFirstCh_Null = channels.Count == 1 && channels[0].CamType == CAMERA_TYPE.NULL;
                if (channels.Count == 0)
                {
                    return;
                }
                if (channels[0].CamType != CAMERA_TYPE.NULL)
                    channels[0].CamType = CAMERA_TYPE.NoConnectCamera;

                // After this call the list has exactly nMaxChannels entries, so channels[i] in the
                // loop below is always valid.
                FixChannelCount(pSite, nMaxChannels);

                for (int i = 0; i < nMaxChannels; i++)
                {
                    // View cameras of this site are scanned backwards, so RemoveCameraAt does not
                    // shift cameras not yet visited. Cameras at or past the new channel count are
                    // dropped, and the rest are repointed with SetReference(pSite, null).
                    if (pFirstCh_Null)
                    {
                        foreach (View pView in ViewConfig.Instance.ViewList)
                        {
                            BindingList<CameraData> CameraList = pView.CameraList;
                            for (int j = pView.CameraList.Count - 1; j >= 0; --j)
                                if (CameraList[j].nSiteUID == pSite.UID)
                                    if (CameraList[j].nChannelIdxInSite >= nMaxChannels)
                                        pView.RemoveCameraAt(j);
                                    else
                                        CameraList[j].SetReference(pSite, null);
                        }

                    }
                    // With nCamCount 12, index 5 becomes Camera. Index 13 becomes IPCamera if it
                    // holds a slot, or NULL if its IndStreamServer is -1.
                    if (i < nCamCount)
                        channels[i].CamType = CAMERA_TYPE.Camera;
                    else if (channels[i].IndStreamServer == -1)
                        channels[i].CamType = CAMERA_TYPE.NULL;
                    else
                        channels[i].CamType = CAMERA_TYPE.IPCamera;
                    // Only channels that have a title entry are renamed. Channels past the end of
                    // the title list keep their old names.
                    if (i < arCamTitle.Length)
                    {
                        channels[i].ChannelName = arCamTitle[i];
                        // Recorder types show the slot and the selected device channel, both
                        // counted from 1. For example, slot 4 and selected channel 2 on an NVR
                        // give "CH5 - NVR_CH3".
                        if ((pSite.eType == DeviceType.DVR || pSite.eType == DeviceType.NVR || pSite.eType == DeviceType.VSS) && i < pSite.sSelectedListNVR.Count)
                            channels[i].CameraModelName = "CH" + (channels[i].IndStreamServer + 1).ToString() + " - " + pSite.eType.ToString() + "_CH" + (pSite.sSelectedListNVR[i] + 1).ToString();
                        else
                            channels[i].CameraModelName = "CH" + (channels[i].IndStreamServer + 1).ToString() + " - " + channels[i].GetParenet().sIP;
                        // A channel without a slot would show "CH0", so its names are replaced
                        // with "No Resources".
                        if (channels[i].IndStreamServer == -1)
                        {
                            channels[i].CameraModelName = "No Resources - " + channels[i].GetParenet().sIP;
                            channels[i].ChannelName = "No Resources";
                        }
                    }
                }
                BindViewCameras(pSite);
                WriteSiteInfoToFile(pSite);
                // IP cameras, ONVIF devices and new-series NVRs are asked for their per-channel
                // camera types without blocking. The reply arrives in OnCommandSent, which refines
                // the CamType values set above.
                if (pSite.eType == DeviceType.IPcam || pSite.eType == DeviceType.ONVIF || (pSite.eType == DeviceType.NVR && pSite.nvrType == NVRType.NEW_NVR))
                {
                    if (!MainWindow.bIsVMSClosing && !TabItemVMSConfig.Instance.bIsImporting)
                    {
                        try
                        {
                            SendCommand(IntPtr.Zero, (int)COMMAND_TYPE.CMD_COLLECT_IPCAM_CONFIG, IntPtr.Zero, 0, uid, sendCommandCallback, false);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("SendCommand Exception");
                        }

                    }
                }
                // Queues a schedule check for this site now that it is online.
                RecordManager.Instance.PushRecordTask(RecordManager.WorkingType.CheckSchedule, uid);
            }
            else if (error_no != 1452 && error_no != 1313)
            {
                // Error codes 1452 and 1313 skip this relabelling. For other codes a site without
                // channels first gets a placeholder "ch 1", so the error has a tile to show on.
                if (pSite.ChannelList.Count == 0)
                    pSite.AddChannel("ch 1", 0, CAMERA_TYPE.NoConnectCamera);
                for (int i = 0; i < pSite.ChannelList.Count; i++)
                {
                    ChannelInfo ch = pSite.ChannelList[i];
                    if (error_no == 1304)
                    {
                        ch.ChannelName = "Error Account";
                        ch.CameraModelName = "Error Account - " + ch.GetParenet().sIP;
                    }
                    else if (error_no == 1306)
                    {
                        ch.ChannelName = "Connection Full";
                        ch.CameraModelName = "Connection Full - " + ch.GetParenet().sIP;
                    }
                    else if (error_no == 1454)
                    {
                        ch.ChannelName = "Connection Failed";
                        ch.CameraModelName = "Connection Failed - " + ch.GetParenet().sIP;
                    }
                    else
                    {
                        ch.ChannelName = "No Response";
                        ch.CameraModelName = "No Response - " + ch.GetParenet().sIP;
                    }
                    // NULL marks the channel as unusable until a later login types it again.
                    ch.CamType = CAMERA_TYPE.NULL;

                }
                BindViewCameras(pSite);
                WriteSiteInfoToFile(pSite);
            }
            // Clearing this flag lets ConnectSite accept another attempt for the site.
            pSite.IsConnecting = false;
        }
        /// <summary>
        /// Binds the cameras of every view that still lack their channel (CameraData.SetReference
        /// refuses a NoConnectCamera channel) to the channels the login has just typed, and shows
        /// their titles on the tiles of the view on screen. In hybrid mode the hybrid view, which
        /// takes only bound cameras, is filled again with them.
        /// </summary>
        private static void BindViewCameras(SiteInfo pSite)
        {
            bool bBound = false;
            // The hybrid view holds other views' cameras, and the refill below rebuilds its list
            // on the UI thread while other logins bind here.
            foreach (View pView in ViewConfig.Instance.ViewList.Where(v => v != ViewConfig.Instance.HybridView))
                foreach (CameraData cam in pView.CameraList)
                    if (cam.nSiteUID == pSite.UID && cam.ChannelInfo == null)
                    {
                        cam.SetReference(pSite);
                        bBound |= cam.ChannelInfo != null;
                        if (ViewConfig.Instance.ShowedView.CameraList.Contains(cam))
                            cam.UpdateDisplayContent();
                    }
            if (bBound && ViewConfig.Instance.bIsHybrid && ViewConfig.Instance.GetViewManagement() != null)
                Application.Current.Dispatcher.BeginInvoke(new Action(() => ViewConfig.Instance.GetViewManagement().RefillHybridView()));
        }
        private static int nLogOutFailCnt = 0;
        private static LOGOUT_CALLBACK logoutDelegate = LogoutCallback;
        private static object RemoveLock = new object();

        /// <summary>
        /// Removes the UID from logOutList even when the site is gone, so a later disconnect
        /// request for that UID is not swallowed. The connection flags are reset only when the SDK
        /// reports success.
        /// </summary>
        private static void LogoutCallback(IntPtr pParam, int uid, bool bResult, int error_no)
        {
            SiteInfo pSite = GetSitefromUID(uid);
            lock (RemoveLock)
            {
                if (logOutList.Contains(uid))
                    logOutList.Remove(uid);
            }
            if (pSite == null)
            {
                return;
            }
            if (bResult)
            {
                pSite.IsPlayed = false;
                pSite.IsConnected = false;
                pSite.bLoginSuccess = false;
            }
        }
        /// <summary>
        /// Held in a static field for the same reason as loginDelegate: the SDK keeps the pointer
        /// after SendCommand returns.
        /// </summary>
        private static SENDCOMMAND_CALLBACK sendCommandCallback = OnCommandSent;
        /// <summary>
        /// Handles replies to SendCommand. Only CMD_COLLECT_IPCAM_CONFIG is acted on, and a failed
        /// reply, a missing site, a site with no channels or an empty result is ignored.
        /// </summary>
        private static void OnCommandSent(IntPtr pParam, int uid, int cmdType, bool bResult, IntPtr retInfo, int error_no)
        {
            SiteInfo pSite = GetSitefromUID(uid);
            if (pSite == null || !bResult || pSite.ChannelList.Count == 0 || retInfo == IntPtr.Zero)
            {
                return;
            }
            COMMAND_TYPE mCmdType = (COMMAND_TYPE)cmdType;
            switch (mCmdType)
            {
                case COMMAND_TYPE.CMD_COLLECT_IPCAM_CONFIG:
                    {
                        // The reply holds a count and a pointer to a native int array with one
                        // camera type per channel.
                        stCollectIPCamType ipcamType = (stCollectIPCamType)(Marshal.PtrToStructure(retInfo, typeof(stCollectIPCamType)));
                        int cnt = ipcamType.iNumIPCam;
                        for (int i = 0; i < cnt; i++)
                        {
                            // Element i is read at byte offset i * 4. For example, the third type
                            // sits 8 bytes past pIPCamType.
                            int mType = (int)Marshal.PtrToStructure(ipcamType.pIPCamType + i * Marshal.SizeOf(typeof(int)), typeof(int));
                            // Types for channels the site does not have are skipped.
                            if (pSite.ChannelList.Count > i)
                            {
                                pSite.ChannelList[i].CamType = (CAMERA_TYPE)mType;
                                // Values above IPDome are dome models. The channel is typed IPDome
                                // and the exact value is kept in domeType.
                                if (mType > (int)CAMERA_TYPE.IPDome) //PTZ
                                {
                                    pSite.ChannelList[i].CamType = CAMERA_TYPE.IPDome;
                                    pSite.ChannelList[i].domeType = (DomeType)mType;
                                }
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Linear search by UID. Returns null when no site has that UID, and every caller in this
        /// class checks for that.
        /// </summary>
        public static SiteInfo GetSitefromUID(int uid)
        {
            for (int i = 0; i < m_SiteList.Count; ++i)
                if (uid == m_SiteList[i].UID)
                    return m_SiteList[i];
            return null;
        }

        /// <summary>
        /// Returns a copy, so callers can loop over it while sites are added or removed.
        /// </summary>
        public static List<SiteInfo> GetSiteList()
        {
            return m_SiteList.ToList<SiteInfo>();
        }

        /// <summary>
        /// Trims or pads the channel list to nChannelCount under the same site lock that
        /// WriteSiteInfoToFile takes. For example, 4 channels and a count of 6 add channels 4 and
        /// 5, each referencing the site with its index, while a count of 2 removes indices 3 and 2.
        /// </summary>
        public static void FixChannelCount(SiteInfo pSite, int nChannelCount)
        {
            BindingList<ChannelInfo> pChannelArray = pSite.ChannelList;
            lock (pSite)
            {
                if (pChannelArray.Count > nChannelCount)
                {
                    for (int i = pChannelArray.Count - 1; i >= nChannelCount; --i)
                        pChannelArray.RemoveAt(i);
                }
                else if (pChannelArray.Count < nChannelCount)
                {
                    for (int i = pChannelArray.Count; i < nChannelCount; ++i)
                    {
                        ChannelInfo cam = new ChannelInfo();
                        cam.SetReference(pSite, i);
                        pChannelArray.Add(cam);
                    }
                }
            }

        }

        /// <summary>
        /// Stores the view-management flag and marks the site for saving. It connects only when the
        /// flag is true and the site is not connected; a false flag does not log the site out here.
        /// </summary>
        public static void UpdateLivingSite(int nUID, bool bFlag)
        {
            SiteInfo pSite = GetSitefromUID(nUID);
            if (pSite == null)
            {
                return;
            }
            pSite.bInViewManagement = bFlag;
            pSite.SetInfoChanged(true);
            if (pSite.IsConnected == bFlag)
                return;
            if (bFlag)
            {
                ConnectSite(pSite);
            }
        }

        /// <summary>
        /// Starts non-blocking logins for every site shown in view management that is not
        /// connected. IsConnecting is set first and reset only when the call throws
        /// ArgumentNullException.
        /// </summary>
        public static void LiveAllSite()
        {
            foreach (SiteInfo pSite in m_SiteList)
            {
                if (pSite.bInViewManagement && !pSite.IsConnected)
                {
                    pSite.IsConnecting = true;
                    try
                    {
                        Login(IntPtr.Zero, pSite.UID, loginDelegate, false);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Login Exception");
                        if (ex is System.ArgumentNullException)
                        {
                            pSite.IsConnecting = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A site already connecting is skipped, so repeated calls send one login. Logins are also
        /// suppressed while the application closes or a configuration import runs.
        /// </summary>
        public static void ConnectSite(SiteInfo pSite)
        {
            if (!pSite.IsConnecting && !MainWindow.bIsVMSClosing && !TabItemVMSConfig.Instance.bIsImporting)
            {
                pSite.IsConnecting = true;
                try
                {
                    Login(IntPtr.Zero, pSite.UID, loginDelegate, false);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Login Exception");
                    if (ex is System.ArgumentNullException)
                    {
                        pSite.IsConnecting = false;
                    }
                }
            }
        }

        public static void DisConnectSite(SiteInfo pSite, bool bSendForceKick = true, bool bThreadBlocking = false)
        {
            if (pSite.IsConnected || (!pSite.IsConnecting && pSite.IsConnecting))
            {
                try
                {
                    // bIsDisconnecting stays true when the UID is already in logOutList. A second
                    // request made while a logout is pending then sends nothing.
                    bool bIsDisconnecting = true;
                    lock (RemoveLock)
                    {
                        if (!logOutList.Contains(pSite.UID))
                        {
                            logOutList.Add(pSite.UID);
                            bIsDisconnecting = false;
                        }
                    }

                    if (!bIsDisconnecting)
                    {
                        Logout(IntPtr.Zero, pSite.UID, logoutDelegate, bSendForceKick, bThreadBlocking);
                    }

                }
                catch (Exception ex)
                {
                    Console.WriteLine("Logout Exception");
                }

            }
        }

        /// <summary>
        /// Registers a channel's stream server slot. A channel that already has a slot is re-added
        /// under that slot; otherwise the lowest free slot below 65535 is taken. The mutex is
        /// released on both return paths.
        /// </summary>
        public static void SetIndx(SiteInfo sInfo, ChannelInfo ch)
        {
            MapMutex.WaitOne();
            if (ch.IndStreamServer != -1)
            {
                if (chInfoMapToIndx.ContainsKey(ch.IndStreamServer))
                    chInfoMapToIndx.Remove(ch.IndStreamServer);
                // The dictionary entry is removed before Add because Add throws on an existing
                // key.
                chInfoMapToIndx.Add(ch.IndStreamServer, new Vector(sInfo.UID, ch.GetChIdx()));
                try
                {
                    if (sInfo.eType == DeviceType.NVR || sInfo.eType == DeviceType.DVR || sInfo.eType == DeviceType.VSS)
                    {
                        stream_server_set_uidch_map_ind(sInfo.UID, sInfo.sSelectedListNVR[ch.GetChIdx()], ch.IndStreamServer, true);
                    }
                    else
                    {
                        stream_server_set_uidch_map_ind(sInfo.UID, ch.GetChIdx(), ch.IndStreamServer, true);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("stream_server_set_uidch_map_ind Exception");
                }
                MapMutex.ReleaseMutex();
                return;
            }
            // Slots are scanned upward from 0. If every one is taken, the channel keeps
            // IndStreamServer -1.
            for (int i = 0; i < UInt16.MaxValue; i++)
            {
                if (!chInfoMapToIndx.ContainsKey(i))
                {
                    if (ch.IndStreamServer != -1)
                        break;
                    // A recorder channel index beyond the selected list has no device channel to
                    // map, so it gets no slot.
                    if ((sInfo.eType == DeviceType.NVR || sInfo.eType == DeviceType.DVR || sInfo.eType == DeviceType.VSS) && ch.GetChIdx() >= sInfo.sSelectedListNVR.Count)
                        break;
                    // For recorders the map stores the selected device channel. With a selected
                    // list of [3, 7] and channel index 1 taking slot 0, slot 0 maps to (UID, 7).
                    if (sInfo.eType == DeviceType.NVR || sInfo.eType == DeviceType.DVR || sInfo.eType == DeviceType.VSS)
                        chInfoMapToIndx.Add(i, new Vector(sInfo.UID, sInfo.sSelectedListNVR[ch.GetChIdx()]));
                    else
                        chInfoMapToIndx.Add(i, new Vector(sInfo.UID, ch.GetChIdx()));
                    ch.IndStreamServer = i;
                    try
                    {
                        if (sInfo.eType == DeviceType.NVR || sInfo.eType == DeviceType.DVR || sInfo.eType == DeviceType.VSS)
                        {
                            stream_server_set_uidch_map_ind(sInfo.UID, sInfo.sSelectedListNVR[ch.GetChIdx()], ch.IndStreamServer, true);
                        }
                        else
                        {
                            stream_server_set_uidch_map_ind(sInfo.UID, ch.GetChIdx(), ch.IndStreamServer, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("stream_server_set_uidch_map_ind Exception");
                    }
                    break;
                }
            }
            MapMutex.ReleaseMutex();
        }

        /// <summary>
        /// Releases every slot the site's channels hold. It tells the stream server to drop each
        /// mapping, clears the channel's video-loss event and resets IndStreamServer to -1, so a
        /// later SetIndx assigns a fresh slot.
        /// </summary>
        public static void RemoveChIdx(SiteInfo pSite)
        {
            MapMutex.WaitOne();
            foreach (ChannelInfo ch in pSite.ChannelList)
            {
                // A channel without a mapped slot is skipped; later channels are still released.
                if (!chInfoMapToIndx.ContainsKey(ch.IndStreamServer))
                {
                    continue;
                }
                try
                {
                    if (pSite.eType == DeviceType.NVR || pSite.eType == DeviceType.DVR || pSite.eType == DeviceType.VSS)
                    {
                        stream_server_set_uidch_map_ind(pSite.UID, pSite.sSelectedListNVR[ch.GetChIdx()], ch.IndStreamServer, false);
                        ClearVideoLossEvent(pSite.UID, pSite.sSelectedListNVR[ch.GetChIdx()]);
                    }
                    else
                    {
                        stream_server_set_uidch_map_ind(pSite.UID, ch.GetChIdx(), ch.IndStreamServer, false);
                        ClearVideoLossEvent(pSite.UID, ch.GetChIdx());
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("stream_server_set_uidch_map_ind Exception");
                }

                chInfoMapToIndx.Remove(ch.IndStreamServer);
                ch.IndStreamServer = -1;
            }
            MapMutex.ReleaseMutex();
        }

        /// <summary>
        /// Sends the site's edited settings to the SDK under its existing UID, building the same
        /// native structure as AddSite.
        /// </summary>
        public static void changeSiteInfo(SiteInfo Info)
        {
            var cmsInfo = new stSiteInfo();

            cmsInfo.sSiteName = Info.SiteName;
            cmsInfo.iDeviceType = (int)Info.eType;
            cmsInfo.sAddress = Info.sIP;
            cmsInfo.iPort = Info.nPort;
            cmsInfo.sStreamPort = Info.sStreamPort;
            cmsInfo.sUsername = Info.sUsername;
            cmsInfo.sPassword = Info.sPassword;
            cmsInfo.iProtocolType = (int)Info.protocolType;
            cmsInfo.NVRHSeriesLogin = 0;
            cmsInfo.numNVRList = Info.sSelectedListNVR.Count;

            // The native buffer always holds UIViewNum ints. Entries past the selected list stay
            // 0, and numNVRList tells the SDK how many are real: a selected list of [2, 5] fills
            // the first two entries.
            var selectedLst = new int[MainWindow.UIViewNum];
            cmsInfo.NVRList = Marshal.AllocHGlobal(sizeof(Int32) * MainWindow.UIViewNum);
            int i = 0;
            foreach (int nCh in Info.sSelectedListNVR)
            {
                selectedLst[i] = nCh;
                ++i;
            }
            Marshal.Copy(selectedLst, 0, cmsInfo.NVRList, MainWindow.UIViewNum);

            if (Info.eType == DeviceType.NVR && Info.nvrType == NVRType.NEW_NVR)
            {
                cmsInfo.NVRHSeriesLogin = 1;
            }
            try
            {
                ChangeSiteInfo(ref cmsInfo, Info.UID);
            }
            catch (Exception ex)
            {
                Console.WriteLine("changeSiteInfo Exception");
            }
            // The unmanaged buffer lives only for the duration of the native call and is freed
            // right after it.
            Marshal.FreeHGlobal(cmsInfo.NVRList);

        }

        /// <summary>
        /// When bCallByInitial is true, the UID read from the site file is kept. Otherwise a new
        /// UID is drawn from nCurrentMaxUID.
        /// </summary>
        public static void AddSite(SiteInfo Info, bool bCallByInitial = false)
        {
            if (!bCallByInitial)
                Info.UID = nCurrentMaxUID++;
            var cmsInfo = new stSiteInfo();

            cmsInfo.sSiteName = Info.SiteName;
            cmsInfo.iDeviceType = (int)Info.eType;
            cmsInfo.sAddress = Info.sIP;
            cmsInfo.iPort = Info.nPort;
            cmsInfo.sStreamPort = Info.sStreamPort;
            cmsInfo.sUsername = Info.sUsername;
            cmsInfo.sPassword = Info.sPassword;
            cmsInfo.iProtocolType = (int)Info.protocolType;
            cmsInfo.NVRHSeriesLogin = 0;
            cmsInfo.numNVRList = Info.sSelectedListNVR.Count;

            var selectedLst = new int[MainWindow.UIViewNum];
            cmsInfo.NVRList = Marshal.AllocHGlobal(sizeof(Int32) * MainWindow.UIViewNum);
            int i = 0;
            foreach (int nCh in Info.sSelectedListNVR)
            {
                selectedLst[i] = nCh;
                ++i;
            }
            Marshal.Copy(selectedLst, 0, cmsInfo.NVRList, MainWindow.UIViewNum);

            if (Info.eType == DeviceType.NVR && Info.nvrType == NVRType.NEW_NVR)
            {
                cmsInfo.NVRHSeriesLogin = 1;
            }
            try
            {
                InsertSite(ref cmsInfo, Info.UID);
            }
            catch (Exception ex)
            {
                Console.WriteLine("InsertSite Exception");
            }

            Marshal.FreeHGlobal(cmsInfo.NVRList);
            Info.IsPlayed = false;
            Info.IsConnected = false;
            // The site joins the list last, after native registration, so CollectionChanged
            // handlers see a registered site.
            m_SiteList.Add(Info);
        }

        /// <summary>
        /// Returns false only when the index is at or past the end of the list.
        /// </summary>
        public static bool RemoveSiteAt(int nIdx)
        {
            if (m_SiteList.Count <= nIdx)
                return false;
            return RemoveSite(m_SiteList[nIdx]);
        }

        /// <summary>
        /// IsConnected and UID are read on the caller's thread before the task starts, and
        /// IsConnecting is set at once, so the blocking login runs on a pool thread with a stable
        /// snapshot.
        /// </summary>
        public static void TaskFactoryConnectSite(SiteInfo pSite)
        {
            bool tempConnected = pSite.IsConnected;
            var tempUid = pSite.UID;
            pSite.IsConnecting = true;
            Task.Factory.StartNew(() =>
            {
                if (!tempConnected && !MainWindow.bIsVMSClosing && !TabItemVMSConfig.Instance.bIsImporting)
                {
                    try
                    {
                        Login(IntPtr.Zero, tempUid, loginDelegate, true);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Login Exception");
                        if (ex is System.ArgumentNullException)
                        {
                            pSite.IsConnecting = false;
                        }
                    }

                }
            }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
        }

        /// <summary>
        /// Logs the UID out on a pool thread with a force kick and blocking. The logOutList check
        /// keeps a second logout from being sent while one is pending.
        /// </summary>
        public static void TaskFactoryDisConnectSite(SiteInfo pSite, bool bRemoveSite)
        {
            bool tempConnected = pSite.IsConnected;
            var tempUid = pSite.UID;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    bool bIsDisconnecting = true;
                    lock (RemoveLock)
                    {
                        if (!logOutList.Contains(tempUid))
                        {
                            logOutList.Add(tempUid);
                            bIsDisconnecting = false;
                        }
                    }
                    if (!bIsDisconnecting)
                    {
                        Logout(IntPtr.Zero, tempUid, logoutDelegate, true, true);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Logout Exception");
                }
            }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
        }

        /// <summary>
        /// Removes one site everywhere. Returns false only when the user declines to stop an active
        /// archive. The site's files, layout cameras, index maps, stream callbacks, connection and
        /// stream slots are cleared before it leaves the table.
        /// </summary>
        public static bool RemoveSite(SiteInfo pSite)
        {
            if (pSite.IsArchiving)
            {
                if (MessageBox.Show(Application.Current.MainWindow.FindResource("StopArchiveQuestionStr") as string, Application.Current.MainWindow.FindResource("MainAppNameStr") as string,
                MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                {
                    return false;
                }
                RemotePbStackPanel.Instance.StopRemoteArchive(pSite.UID);
            }
            string FileName = String.Format("{0}{1}.json", sSiteInfoPath, pSite.UID);
            try
            {
                if (System.IO.File.Exists(FileName))  // Avoid the exception
                    System.IO.File.Delete(FileName);
                // Dome settings are stored per site as "<UID>-*.json" in the dome setting folder;
                // for example, "12-0.json" is removed for site 12.
                FileName = String.Format("{0}-*.json", pSite.UID);
                DirectoryInfo dir = new DirectoryInfo(DomeControlDlg.sSettingFolder);
                FileInfo[] fileInfoList = dir.GetFiles(FileName);
                foreach (var item in fileInfoList)
                {
                    item.Delete();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("RemoveSite exception: {0}.", ex.Message));
            }

            if (ViewConfig.Instance.DictViewCamIdx != null)
            {
                var removeCamList = new List<VMS.TabItems.LiveView.CameraData>();
                foreach (var pair in ViewConfig.Instance.DictViewCamIdx)
                {
                    foreach (var cameraPair in pair.Value)
                    {
                        if (cameraPair.Key.GetCamSiteInfo() == pSite)
                        {
                            removeCamList.Add(cameraPair.Key);
                        }
                    }

                    // Removal happens after the inner loop ends, because changing a dictionary
                    // while enumerating it throws.
                    for (int i = 0; i < removeCamList.Count; i++)
                    {
                        ViewConfig.Instance.DictViewCamIdx[pair.Key].Remove(removeCamList[i]);
                    }
                    removeCamList.Clear();
                }
            }

            foreach (View pView in ViewConfig.Instance.ViewList)
            {
                if (pView.GetSiteUIDList().Contains(pSite.UID))
                {

                    // The loop runs backwards because RemoveSiteKey can change the camera list.
                    for (int i = pView.CameraList.Count - 1; i >= 0; --i)
                    {
                        CameraData cam = pView.CameraList[i];
                        if (cam.nSiteUID == pSite.UID)
                        {
                            pView.RemoveSiteKey(cam);
                        }
                    }

                    for (int i = pView.CameraList.Count - 1; i >= 0; --i)
                    {
                        CameraData cam = pView.CameraList[i];
                        for (int j = 0; j < pSite.ChannelList.Count; j++)
                        {
                            pView.SetDecoder(pSite.UID, j, STREAM_TYPE.STREAM_NONE);
                        }
                        if (cam.nSiteUID == pSite.UID)
                        {
                            if (!ViewConfig.Instance.bIsHybrid)
                                cam.ResetReference(pView.IsShowed);
                            else
                                cam.ResetReference(true);
                            pView.RemoveCamera(cam);
                            foreach (Dictionary<string, int> AutoUidIndexMap in pView.AutoUidIndexMap)
                            {
                                foreach (KeyValuePair<string, int> pair in AutoUidIndexMap)
                                {
                                    // Index map keys begin with the site UID before the first
                                    // comma, so "12,3" belongs to site 12.
                                    string UidStr = pair.Key.Split(',')[0];
                                    int UidInt = Convert.ToInt32(UidStr);
                                    if (UidInt == pSite.UID)
                                    {
                                        // The break after Remove leaves the enumeration at once,
                                        // so changing the map mid-loop does not throw. Only the
                                        // first matching key in each map goes on each visit.
                                        AutoUidIndexMap.Remove(pair.Key);
                                        break;
                                    }
                                }
                            }

                            foreach (Dictionary<string, int> CustomUidIndexMap in pView.CustomUidIndexMap)
                            {
                                foreach (KeyValuePair<string, int> pair in CustomUidIndexMap)
                                {
                                    string UidStr = pair.Key.Split(',')[0];
                                    int UidInt = Convert.ToInt32(UidStr);
                                    if (UidInt == pSite.UID)
                                    {
                                        CustomUidIndexMap.Remove(pair.Key);
                                        break;
                                    }
                                }
                            }

                            foreach (Dictionary<string, int> BrowseUidIndexMap in pView.BrowseUidIndexMap)
                            {
                                foreach (KeyValuePair<string, int> pair in BrowseUidIndexMap)
                                {
                                    string UidStr = pair.Key.Split(',')[0];
                                    int UidInt = Convert.ToInt32(UidStr);
                                    if (UidInt == pSite.UID)
                                    {
                                        BrowseUidIndexMap.Remove(pair.Key);
                                        break;
                                    }
                                }
                            }
                        }

                    }
                }
            }

            if (ViewConfig.Instance.SelectedCamera != null && pSite.UID == ViewConfig.Instance.SelectedCamera.nSiteUID)
                ViewConfig.Instance.SetCurSelCamera(null, false);
            int ch = 0;
            // The callbacks are switched off before logout while the channel list still exists,
            // since the loop needs its count.
            foreach (ChannelInfo channel in pSite.ChannelList)
            {
                SetRecvStreamCallback(
                    pSite.UID, ch,
                    -1
                    );
                ++ch;
            }
            TaskFactoryDisConnectSite(pSite, true);
            m_SiteList.Remove(pSite);
            // The table goes with the file deleted above: at the next start a table naming a
            // site with no file counts as a damaged folder, which is restored or emptied.
            WriteSiteTable();
            // RemoveChIdx walks the channel list, so it must run before ChannelList.Clear below.
            RemoveChIdx(pSite);
            tempDict.Remove(pSite.UID);
            pSite.ChannelList.Clear();
            pSite.StopReconnectTimer();
            pSite.IsConnecting = false;
            pSite.setForceReconnect(0);
            if (pSite.eType == DeviceType.NVR)
            {
                pSite.nvrType = NVRType.NOT_NVR;
            }
            pSite.iVideoLossCount = 0;
            ViewConfig.Instance.SaveSetting();
            return true;
        }

        public static void RemoveAllStreamIdx()
        {
            foreach (var pSite in m_SiteList)
                RemoveChIdx(pSite);
        }

        /// <summary>
        /// Removes every site. Files are deleted and views emptied before logout, and the list is
        /// cleared last, because the loops in between iterate it.
        /// </summary>
        public static bool ClearAll()
        {
            if (GetSiteList().Exists(site => { return site.IsArchiving; }))
            {
                if (MessageBox.Show(Application.Current.MainWindow.FindResource("StopArchiveQuestionStr") as string, Application.Current.MainWindow.FindResource("MainAppNameStr") as string,
                MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                {
                    return false;
                }
                foreach (var pSite in m_SiteList)
                {
                    if (pSite.IsArchiving)
                    {
                        RemotePbStackPanel.Instance.StopRemoteArchive(pSite.UID);
                    }
                }
            }
            foreach (var pSite in m_SiteList)
            {
                lock (pSite)
                {
                    string FileName = String.Format("{0}{1}.json", sSiteInfoPath, pSite.UID);
                    if (System.IO.File.Exists(FileName))  // Avoid the exception
                        System.IO.File.Delete(FileName);
                    FileName = String.Format("{0}-*.json", pSite.UID);
                    DirectoryInfo dir = new DirectoryInfo(DomeControlDlg.sSettingFolder);
                    FileInfo[] fileInfoList = dir.GetFiles(FileName);
                    foreach (var item in fileInfoList)
                    {
                        if (item != null)
                            item.Delete();
                    }
                }
            }

            // Every file in both folders is deleted here, including SiteTable.json.
            System.IO.Directory.GetFiles(sSiteInfoPath).ToList().ForEach(System.IO.File.Delete);
            System.IO.Directory.GetFiles(DomeControlDlg.sSettingFolder).ToList().ForEach(System.IO.File.Delete);
            foreach (View view in ViewConfig.Instance.ViewList)
            {
                view.SetAllDecodeOnOff(false);
                if (!ViewConfig.Instance.bIsHybrid)
                    view.CameraList.ToList().ForEach(camera => camera.ResetReference(view.IsShowed));
                else
                    view.CameraList.ToList().ForEach(camera => camera.ResetReference(true));
                view.RemoveAllSiteKey();
                for (int i = view.CameraList.Count - 1; i >= 0; --i)
                    view.RemoveCamera(view.CameraList[i]);
                foreach (Dictionary<string, int> AutoUidIndexMap in view.AutoUidIndexMap)
                {
                    AutoUidIndexMap.Clear();
                }
                foreach (Dictionary<string, int> CustomUidIndexMap in view.CustomUidIndexMap)
                {
                    CustomUidIndexMap.Clear();
                }
                foreach (Dictionary<string, int> BrowseUidIndexMap in view.BrowseUidIndexMap)
                {
                    BrowseUidIndexMap.Clear();
                }
                view.CameraList.Clear();
            }
            ViewConfig.Instance.SetCurSelCamera(null, false);
            foreach (var pSite in m_SiteList)
            {
                int ch = 0;
                foreach (ChannelInfo channel in pSite.ChannelList)
                {
                    SetRecvStreamCallback(
                        pSite.UID, ch,
                        -1
                        );
                    ++ch;
                }
            }
            foreach (var pSite in m_SiteList)
            {
                // The disconnect task captures the UID immediately, so clearing the channels and
                // then the list afterwards does not affect it.
                TaskFactoryDisConnectSite(pSite, true);
                RemoveChIdx(pSite);
                tempDict.Remove(pSite.UID);
                pSite.IsConnecting = false;
                pSite.StopReconnectTimer();
                pSite.setForceReconnect(0);
                pSite.ChannelList.Clear();
            }
            ViewConfig.Instance.SaveSetting();
            m_SiteList.Clear();
            return true;
        }

        /// <summary>
        /// Reconnect timers are stopped before the SDK logs every site out, so a timer cannot start
        /// a new login during the logout.
        /// </summary>
        public static void DisconnectAll()
        {
            try
            {
                foreach (SiteInfo si in m_SiteList)
                {
                    si.IsConnecting = false;
                    si.StopReconnectTimer();
                }
                LogoutAll();
            }
            catch (Exception ex)
            {
                Console.WriteLine("LogoutAll, RemoveAllSite Exception");
            }
        }

        /// <summary>
        /// Adds to UIDList every UID that has a "&lt;UID&gt;.json" file but is missing from the
        /// list, then sorts ascending. For example, [1, 3] with files 1.json, 2.json, 3.json and
        /// SiteTable.json becomes [1, 2, 3] and returns true.
        /// </summary>
        public static bool CheckSiteTable(List<int> UIDList, string _sSiteInfoPath = null)
        {
            bool flag_UIDList_changed = false;
            string[] fn;
            if (_sSiteInfoPath == null)
                fn = System.IO.Directory.GetFiles(sSiteInfoPath);
            else
                fn = System.IO.Directory.GetFiles(_sSiteInfoPath);
            // Only "<UID>.json" names match, e.g. "105.json".
            Regex rule = new Regex("^[0-9]+\\.json$");
            foreach (string item in fn)
            {
                string item_ = item.Substring(item.LastIndexOf("\\") + 1);
                Match match = rule.Match(item_);
                if (match.Success)
                {
                    // The UID is the text before the first dot, so "12.json" yields 12.
                    int matchedNumber = int.Parse(item_.Substring(0, item_.IndexOf(".")));
                    if (!UIDList.Contains(matchedNumber))
                    {
                        UIDList.Add(matchedNumber);
                        flag_UIDList_changed = true;
                    }
                }
            }
            UIDList.Sort();
            return flag_UIDList_changed;
        }

        /// <summary>
        /// Loads the site list from disk. With no table name the device folder and SiteTable.json
        /// are used; a given table name makes the backup folder the one scanned for files. The
        /// table, the site files, the backup and the saved layout are reconciled before any site is
        /// added.
        /// </summary>
        public static void InitialSiteList(string SiteTableFileName = null)
        {
            if (m_SiteList.Count > 0)
            {
                // Reloading replaces the list, so existing sessions are logged out first.
                DisconnectAll();
                m_SiteList.Clear();
            }
            List<int> UIDList = new List<int>();
            string strJson = null;
            string FolderPath = sDeviceBackupPath;
            if (SiteTableFileName == null)
            {
                SiteTableFileName = c_sTableFileName;
                FolderPath = sSiteInfoPath;
            }

            if (!System.IO.File.Exists(SiteTableFileName))
            {
                // Without a table, one is built from the site files found. An empty folder means
                // there are no sites to load.
                CheckSiteTable(UIDList, FolderPath);
                if (UIDList.Count == 0)
                    return;

                strJson = JSON.ToJSON(UIDList);
                MainWindow.WriteToFile(SiteTableFileName, strJson);
                // VC_SiteTabe_Matched deletes a layout that names a site outside the table. When
                // it returns false, loading stops here.
                if (!VC_SiteTabe_Matched(UIDList))
                    return;
            }
            else  // Have Table
            {
                try
                {
                    UIDList = JSON.ToObject<List<int>>(System.IO.File.ReadAllText(SiteTableFileName));
                    if (CheckSiteTable(UIDList, FolderPath))
                    {
                        strJson = JSON.ToJSON(UIDList);
                        MainWindow.WriteToFile(SiteTableFileName, strJson);
                    }
                    int UIDCount = MainWindow.DirectoryFileCount(MainWindow.sDeviceFolder) - 1;  // except SiteTable.json
                    // A mismatch means the table names sites with no file. For example, a table
                    // [1, 2, 3] with only 1.json, 2.json and the table gives 2 against 3, so the
                    // backup is copied in, or without a backup the layout and device folder are
                    // wiped.
                    if (UIDCount != UIDList.Count)
                    {
                        if (!MainWindow.IsDirectoryEmpty(MainWindow.sDeviceBackupFolder))
                        {
                            MainWindow.CopyFiles(MainWindow.sDeviceBackupFolder, MainWindow.sDeviceFolder);
                            UIDList = JSON.ToObject<List<int>>(System.IO.File.ReadAllText(SiteTableFileName));
                        }
                        else
                        {
                            System.IO.File.Delete(MainWindow.sSettingFolder + @"\ViewConfig.json");
                            MainWindow.EmptyDirectory(MainWindow.sDeviceFolder);
                        }
                    }
                    if (!VC_SiteTabe_Matched(UIDList))
                        return;
                }
                catch
                {
                    // An unreadable table is rebuilt from the site files alone.
                    UIDList.Clear();
                    if (CheckSiteTable(UIDList, FolderPath))
                    {
                        strJson = JSON.ToJSON(UIDList);
                        MainWindow.WriteToFile(SiteTableFileName, strJson);
                    }
                }
            }

            // Add sites from Sitetable.json
            List<int> RemoveUID = new List<int>();
            // UIDs whose file is missing or fails to load are collected and then dropped from the
            // saved table.
            foreach (int nUID in UIDList)
                if (!AddSiteByUIDList(nUID))  // Site with json file error
                    RemoveUID.Add(nUID);

            // Site Table update (remove json file error site)
            {
                bool RemoveHappen = false;
                foreach (int nUID in RemoveUID)
                {
                    UIDList.Remove(nUID);
                    RemoveHappen = true;
                }
                if (RemoveHappen)
                {
                    strJson = JSON.ToJSON(UIDList);
                    MainWindow.WriteToFile(SiteTableFileName, strJson);
                }
                RemoveUID.Clear();
                RemoveUID = null;

                // The next new site gets the last loaded site's UID plus one.
                if (m_SiteList.Count > 0)
                    nCurrentMaxUID = m_SiteList.Last().UID + 1;
            }
        }

        public static bool VC_SiteTabe_Matched(List<int> uids)
        {
            /* Checks for the validity of the ViewConfig.json in the 
                Live View */
            string sDeviceFolder = null;
            string sSettingFolder = null;
            sDeviceFolder = MainWindow.sDeviceFolder;
            sSettingFolder = MainWindow.sSettingFolder;
            try
            {
                // An empty device folder leaves no site for any layout camera, so the layout file
                // is deleted.
                if (MainWindow.IsDirectoryEmpty(sDeviceFolder))
                {
                    System.IO.File.Delete(sSettingFolder + @"\ViewConfig.json");
                    return false;
                }
                string tempText = null;
                try
                {
                    using (StreamReader sr = new StreamReader(sSettingFolder + @"\ViewConfig.json"))
                    {
                        tempText = sr.ReadToEnd();
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("StreamWriter error: {0}.", ex.Message);
                }
                List<VMS.TabItems.LiveView.View> ViewList = new List<VMS.TabItems.LiveView.View>();
                // If the read failed, tempText is null and there is no layout to check against
                // the table.
                if (tempText == null)
                    return true;
                ViewList = JSON.ToObject<List<VMS.TabItems.LiveView.View>>(tempText);
                foreach (var view in ViewList)
                {
                    if (view.ViewName != "Hybrid View")
                    {
                        foreach (var camera in view.CameraList)
                        {
                            // A camera in a non-hybrid view whose site UID is not in the table
                            // invalidates the whole layout file. A layout that fails to parse
                            // returns false without deleting it.
                            if (!uids.Contains(camera.nSiteUID))
                            {
                                System.IO.File.Delete(sSettingFolder + @"\ViewConfig.json");
                                return false;
                            }
                        }
                        // Difference comparison in Site Table and Camera of the layout 
                        view.IsShowed = false;
                    }
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Add site to list by json string of each device.
        /// </summary>
        public static bool AddSiteByUIDList(int nUID)
        {
            String strJson;
            string FileName = String.Format("{0}{1}.json", sSiteInfoPath, nUID);
            try
            {
                if (System.IO.File.Exists(FileName))
                {
                    strJson = System.IO.File.ReadAllText(FileName);
                    SiteInfo pInfo = JSON.ToObject<SiteInfo>(strJson);
                    // The UID from the file is kept, and the site joins the list before its
                    // channels are set up.
                    AddSite(pInfo, true);
                    if (pInfo.ChannelList.Count > 0)
                    {
                        for (int i = 0; i < pInfo.ChannelList.Count; i++)
                        {
                            ChannelInfo ch = pInfo.ChannelList[i];
                            // Deserialized channels have no parent, so each is re-linked to the
                            // site with its index. Known types drop to NoConnectCamera until a
                            // login types them again.
                            pInfo.ChannelList[i].SetReference(pInfo, i);
                            if (ch.CamType != CAMERA_TYPE.NULL)
                                ch.CamType = CAMERA_TYPE.NoConnectCamera;
                        }
                        foreach (ChannelInfo ch in pInfo.ChannelList)
                        {
                            // Each loaded channel gets a stream server slot now, so live streams
                            // can start on the first login.
                            SetIndx(pInfo, ch);
                        }
                    } else 
                    {
                        // A site saved without channels starts its channel task instead.
                        pInfo.ActiveGetChannelTask();
                    }
                    pInfo.IsConnected = false;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                // Any read or parse failure deletes that site's file, and the caller removes its
                // UID from the table.
                System.IO.File.Delete(FileName);
                return false;
            }
            if (m_SiteList.Count > 0)
                nCurrentMaxUID = m_SiteList.Last().UID + 1;
            return true;
        }

        public static void WriteAllSiteInfoToFile()
        {
            foreach (SiteInfo pSite in m_SiteList)
            {
                WriteSiteInfoToFile(pSite);
            }
        }

        /// <summary>
        /// Writes only when a change flag is set, then clears both flags. It takes the site lock,
        /// the same one FixChannelCount holds while resizing the channels being serialized.
        /// </summary>
        public static void WriteSiteInfoToFile(SiteInfo pSite)
        {
            lock (pSite)
            {
                if (pSite.IsInfoChanged() || pSite.IsInfoChangedWithNeedReconnect())
                {
                    string FileName = String.Format("{0}\\{1}.json", sSiteInfoPath, pSite.UID);

                    string strJson = JSON.ToJSON(pSite);

                    MainWindow.WriteToFile(FileName, strJson);

                    pSite.SetInfoChanged(false);
                    pSite.SetInfoChangedWithNeedReconnect(false);
                }
            }

        }

        /// <summary>
        /// The table lists UIDs in site list order, written over the previous table.
        /// </summary>
        public static void WriteSiteTable()
        {
            List<int> UIDList = new List<int>();
            foreach (SiteInfo pSite in m_SiteList)
            {
                UIDList.Add(pSite.UID);
            }
            string strJson = JSON.ToJSON(UIDList);

            MainWindow.WriteToFile(c_sTableFileName, strJson);
        }

        public static void Check_Cam_SiteList()
        {
            /* Needed so that, if the site does not exist anymore, 
                it will remove any existance of it set in the 
                View Layout */

            int n = 0;
            // Cameras in every view, the hybrid one included, are checked against the current site
            // list.
            foreach (View v in ViewConfig.Instance.ViewList)
            {
                foreach (CameraData c in v.CameraList)
                {
                    if (GetSitefromUID(c.nSiteUID) == null)
                        ++n;
                }
            }
            // This counts the cameras whose site no longer exists. Any such camera clears every
            // layout.
            if (n != 0)
            {
                foreach (View v in ViewConfig.Instance.ViewList)
                {
                    v.CameraList.Clear();  // Remove the camera from the layout since there is a new site may add
                }
            }
        }
    }
}
