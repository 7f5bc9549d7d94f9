/*
 * Holds display, startup, decoding and storage settings as an object built on
 * BaseConfig<VMSConfig> and kept in VMSConfig.json. LoadConfig reads the file through LoadJson and
 * replaces a snapshot or log folder that is not on an allowed drive with its default under the
 * install path. It then creates either folder if missing and writes the result back, so corrected
 * values persist. SaveConfig only writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;

using VMS.CustomizeUtility;
using VMS.TabItems.Record;

namespace VMS.TabItems.VMSConfig
{
    // 有任何重大改變請增加 app.config 的 Version
    public sealed class VMSConfig : BaseConfig<VMSConfig>
    {
        #region  private variable.

        private bool _isShowTitleBar = true; // 判斷 Title Bar 是否要顯示
        private bool _isTitleBarOverlap = false; //判斷 Title Bar 是否要隱藏 Content 畫面，位於 畫面 上面
        private bool _isShowSiteName = true; // 判斷 是否要顯示 SiteName 名稱
        private bool _isShowChannelName = true; // 判斷 是否要顯示 頻道名稱
        private bool _isShowTime = false;
        private bool _isAutoStream = true;
        private bool _isShowFunctionBar = true;
        private bool _isFlashRed = true;
        private bool _isAutoStartUp = false;
        private bool _isStartUpAutoLive = true;
        private bool _isStartUpFullScreen = false;
        /// <summary>
        /// New instances start from the static defaults, which are set before any instance exists.
        /// </summary>
        private string _defaultSnapshotPath = defaultSnapshotPath;
        private string _defaultLogPath = defaultLogPath;
        private ExpiredTime _logExpiredTime = ExpiredTime.A_Week;
        /// <summary>
        /// Has no initializer, so it starts false.
        /// </summary>
        private bool _InitialAsHybrid;
        private bool _softwaredecode = false;//預設 false;
        #endregion

        #region Path
        protected override string _jsonPath
        {
            get
            {
                // The file sits directly inside MainWindow.sSettingFolder, joined with a
                // backslash.
                return MainWindow.sSettingFolder + @"\VMSConfig.json";
            }
        }
        #endregion

        #region public property

        public bool IsShowTitleBar
        {
            get { return _isShowTitleBar; }
            set { _isShowTitleBar = value; }
        }

        public bool IsTitleBarOverlap
        {
            get { return _isTitleBarOverlap; }
            set { _isTitleBarOverlap = value; }
        }

        public bool IsShowSiteName
        {
            get { return _isShowSiteName; }
            set { _isShowSiteName = value; }
        }

        public bool IsShowChannelName
        {
            get { return _isShowChannelName; }
            set { _isShowChannelName = value; }
        }

        public bool IsShowTime
        {
            get { return _isShowTime; }
            set { _isShowTime = value; }
        }

        public bool IsAutoStream
        {
            get { return _isAutoStream; }
            set { _isAutoStream = value; }
        }

        public bool IsShowFunctionBar
        {
            get { return _isShowFunctionBar; }
            set { _isShowFunctionBar = value; }
        }

        public bool IsFlashRed
        {
            get { return _isFlashRed; }
            set { _isFlashRed = value; }
        }

        public bool IsAutoStartUp
        {
            get { return _isAutoStartUp; }
            set { _isAutoStartUp = value; }
        }

        public bool IsStartUpAutoLive
        {
            get { return _isStartUpAutoLive; }
            set { _isStartUpAutoLive = value; }
        }

        public bool IsStartUpFullScreen
        {
            get { return _isStartUpFullScreen; }
            set { _isStartUpFullScreen = value; }
        }

        public string DefaultSnapshotPath
        {
            get { return _defaultSnapshotPath; }
            set { _defaultSnapshotPath = value; }
        }

        public string DefaultLogPath
        {
            get { return _defaultLogPath; }
            set { _defaultLogPath = value; }
        }

        public ExpiredTime LogExpiredTime
        {
            get { return _logExpiredTime; }
            set { _logExpiredTime = value; }
        }
        public bool InitialAsHybrid
        {
            get { return _InitialAsHybrid; }
            set { _InitialAsHybrid = value; }
        }

        public bool SoftwareDecode
        {
            get { return _softwaredecode; }
            set { _softwaredecode = value; }
        }
        #endregion

        #region override method

        public override void LoadConfig()
        {
            LoadJson();
            // Validation comes first, so a rejected path is never created; its default is created
            // instead.
            if(!IsValidPath(DefaultSnapshotPath))
            {
                DefaultSnapshotPath = defaultSnapshotPath;
            }
            if (!Directory.Exists(DefaultSnapshotPath))
            {
                Directory.CreateDirectory(DefaultSnapshotPath);
            }
            if (!IsValidPath(DefaultLogPath))
            {
                DefaultLogPath = defaultLogPath;
            }
            if (!Directory.Exists(DefaultLogPath))
            {
                Directory.CreateDirectory(DefaultLogPath);
            }
            // Saving right after loading persists any path reset above, so the file matches the
            // object.
            this.SaveJson();
        }

        public override void SaveConfig()
        {
            SaveJson();
        }
        #endregion
        /// <summary>
        /// 確認設定檔的路徑是抱有效路徑。需區分系統路徑與檔案（目錄）路徑
        /// </summary>
        /// <param name="path">設定檔路徑</param>
        /// <returns>true 為 有效</returns>
        private bool IsValidPath(string path)
        {
            // Valid only when the path is rooted and its root equals the name of a drive that
            // RecordConfig.IsDriveAllowed accepts. D:\Snap has root D:\ and passes if D:\ is
            // allowed. A relative path, a null path and a UNC path such as \\host\share\x fail,
            // the last because its root is not a drive name. Contains is case-sensitive, so a root
            // of d:\ does not match D:\.
            const bool FALSE = false;
            bool isValid = FALSE;
            List<string> drivesOnThisComputer = new List<string>();
            foreach (DriveInfo info in DriveInfo.GetDrives())
            {
                if (RecordConfig.IsDriveAllowed(info))
                {
                    drivesOnThisComputer.Add(info.Name);
                }
            }
            if (Path.IsPathRooted(path))
            {
                String parent = Path.GetPathRoot(path);
                if(drivesOnThisComputer.Contains(parent))
                {
                    isValid = true;
                }
            }
            return isValid;
        }
        #region publicFieldName
        public VMSConfig()
            : base()
        {
        }

        // 設定預設存放擷圖檔案的資料夾
        private static readonly string defaultSnapshotPath = MainWindow.sInstallPath + "Snapshot";
        // 設定預設存放日誌檔的資料夾
        private static readonly string defaultLogPath = MainWindow.sInstallPath + "LogBackup";
        #endregion
    }
}
