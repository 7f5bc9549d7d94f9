/*
 * Drives recording through the native CMSSDK library from one shared instance and one background
 * worker thread. Callers queue SetParam, CheckSchedule, StartInstant or StopInstant tasks; the
 * worker runs them one at a time, in order, and also re-applies the schedule by itself at each
 * half-hour boundary. SetParam rebuilds the per-site channel lists and the templates from
 * RecordConfig, hands storage settings and paths to the recorder, and then applies the schedule.
 * Applying the schedule maps the current half hour through each site's template to a record mode
 * per channel. Native callbacks report recording errors, shown as one dialog at a time, and
 * per-path database status, collected in DatabaseStatusMap. StartScheduleThread must run first,
 * because PushRecordTask drops every task while no worker thread exists.
 */
namespace VMS
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Numerics;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;
    using CMSSDK;
    using VMS.ChromeTab;
    using VMS.CustomizeUtility;
    using VMS.TabItems.LiveView;
    using VMS.TabItems.Record;

    public class RecordManager
    {
        /// <summary>
        /// Created on first use of Instance, which guards creation with LockObject.
        /// </summary>
        private static RecordManager _instance;
        /// <summary>
        /// Weekday names indexed by (int)DayOfWeek, so Sunday is position 0; RecordTemplate uses
        /// them as keys when a date has no entry of its own.
        /// </summary>
        public static List<string> DayOfWeekList;
        private static object LockObject = new object();
        /// <summary>
        /// Set to the first template in config order; used for any site that has no entry in
        /// RecordSites.
        /// </summary>
        private BigInteger DefaultTemplateID;
        /// <summary>
        /// Keyed by the template's TemplateId parsed as a number, the same form
        /// RecordSiteInfo.TemplateID stores.
        /// </summary>
        private Dictionary<BigInteger, RecordTemplate> RecordTemplates;
        /// <summary>
        /// Keyed by site UID and cleared and refilled on every SetParam task.
        /// </summary>
        private Dictionary<int, RecordSiteInfo> RecordSites;
        /// <summary>
        /// Held in a field so the delegate given to native SetRecordConfig stays reachable for as
        /// long as the library may call it.
        /// </summary>
        private RECORD_CALLBACK RecordErrorCallback;
        /// <summary>
        /// Read once when the instance is built, so localized strings come from whatever main
        /// window existed at that moment.
        /// </summary>
        private readonly FrameworkElement ResourceObject = Application.Current.MainWindow;
        /// <summary>
        /// Filled field by field before each SetRecordConfig call and passed by reference.
        /// </summary>
        private stRecordConfig stConfig = new stRecordConfig();
        /// <summary>
        /// Time of day seen on the previous worker pass; the half-hour check compares minutes
        /// against it so each boundary minute triggers only once.
        /// </summary>
        private TimeSpan LastTime;
        private Thread RecordThread;
        /// <summary>
        /// Serves both as the task queue and as the lock object; every change to it happens under
        /// Monitor on the list itself.
        /// </summary>
        private List<TaskItem> TaskList;
        /// <summary>
        /// Worker loop condition; StopScheduleThread clears it.
        /// </summary>
        private bool bKeepWork = true;
        /// <summary>
        /// The one record-error dialog; a new one is created only when none is open.
        /// </summary>
        private CustomizeMessageBox MsgBox;

        protected RecordManager()
        {
            // Wraps the error handler in the delegate type the native recorder calls back with.
            this.RecordErrorCallback = new RECORD_CALLBACK(this.ErrorMessageBoxCallback);
            DayOfWeekList = TemplateSelector._dayOfWeek.ToList<string>();
            this.RecordTemplates = new Dictionary<BigInteger, RecordTemplate>();
            this.RecordSites = new Dictionary<int, RecordSiteInfo>();
            // Seeds the minute comparison so the first worker pass fires only when the clock is
            // already on a new boundary minute.
            this.LastTime = DigitalClock.Instance.CurTime.TimeOfDay;
            this.checkDatabaseStatusCallback = new CHECK_DATABASE_STATUS_CALLBACK(CheckDataBaseStatusDelegate);
            DatabaseStatusMap = new Dictionary<string, DATABASE_STATUS>();
            // Registers the database-status handler with the native library as soon as the
            // instance exists, before any config is sent.
            SetCheckDataBaseCallback(checkDatabaseStatusCallback);
        }

        [DllImport("CMSSDK.dll")]
        private static extern void StartInstantRecord(int uid, int chID);

        [DllImport("CMSSDK.dll")]
        private static extern void StopInstantRecord();

        /// <summary>
        /// count is the number of filled entries at the front of pPaths, which can be smaller than
        /// the array length.
        /// </summary>
        [DllImport("CMSSDK.dll")]
        private static extern void SetRecordConfig(ref stRecordConfig config, RECORD_CALLBACK callback, int count, IntPtr[] pPaths);

        /// <summary>
        /// mode receives a RecordType value and recordType a stream type value, both cast to int.
        /// </summary>
        [DllImport("CMSSDK.dll")]
        private static extern void StartScheduleRecord(int uid, bool bOnlyIFrame, int mode, int recordType, int chID);

        /// <summary>
        /// Does nothing while a worker thread exists, so repeated calls start at most one worker.
        /// </summary>
        public void StartScheduleThread()
        {
            if (this.RecordThread != null)
            {
                return;
            }


            // The record settings load here if nothing loaded them yet; the task a load queues
            // before the worker exists is dropped, so the first task hands them to the recorder.
            _ = BaseConfig<RecordConfig>.Instance;
            // The queue must exist before the thread starts, because the loop reads TaskList.Count
            // on its first pass.
            this.TaskList = new List<TaskItem>(4);
            this.RecordThread = new Thread(ThreadPool);
            this.RecordThread.Start();
            // Queued only after RecordThread is assigned, since PushRecordTask ignores tasks while
            // it is null; this first task loads the config into the recorder.
            this.PushRecordTask(WorkingType.SetParam);
        }

        /// <summary>
        /// Only clears the loop flag and does not wait, so the worker ends after its current pass,
        /// which can include a task or a 500 ms sleep.
        /// </summary>
        public void StopScheduleThread()
        {
            if (this.RecordThread != null)
            {
                this.bKeepWork = false;
                // With the reference gone, later PushRecordTask calls are silently dropped.
                this.RecordThread = null;
            }

            if (MsgBox != null && !MsgBox.IsClose())
            {
                MsgBox.Close();
            }
        }

        [DllImport("CMSSDK.dll")]
        private static extern void SetCheckDataBaseCallback(CHECK_DATABASE_STATUS_CALLBACK callback);

        public static RecordManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    Monitor.Enter(LockObject);
                    try
                    {
                        // Checked again inside the lock so two threads that both saw null build
                        // only one instance.
                        _instance = _instance ?? new RecordManager();
                    }
                    finally
                    {
                        Monitor.Exit(LockObject);
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Signature of queued work; ob is the TaskItem's param value.
        /// </summary>
        public delegate void TASK_CALLBACK(object ob);

        /// <summary>
        /// Each value is bound to its own callback in PushRecordTask.
        /// </summary>
        public enum WorkingType
        {
            SetParam,
            CheckSchedule,
            StartInstant,
            StopInstant
        }

        /// <summary>
        /// chID is used as a position in the site's per-channel lists; an unknown site reports no
        /// change.
        /// </summary>
        public bool IsRecordStreamTypeChanged(int uid, int chID)
        {
            return (RecordSites.ContainsKey(uid) && !RecordSites[uid].RecordType[chID].Equals(RecordSites[uid].OriginRecordType[chID]));
        }

        /// <summary>
        /// Copies the current stream type over the saved one after it has been sent, so the next
        /// comparison sees no change.
        /// </summary>
        public void SetOriginStreamType(int uid, int chID)
        {
            if (RecordSites.ContainsKey(uid))
            {
                RecordSites[uid].OriginRecordType[chID] = RecordSites[uid].RecordType[chID];
            }
        }

        /// <summary>
        /// Sites with no entry get 2 as their stream type.
        /// </summary>
        public int GetRecordStreamType(int uid, int chID)
        {
            if (RecordSites.ContainsKey(uid))
            {
                return (int)RecordSites[uid].RecordType[chID];
            }

            return 2;
        }

        /// <summary>
        /// Changes only the in-memory state and queues a schedule re-check to apply it; unknown
        /// UIDs are ignored and nothing is queued.
        /// </summary>
        public void EnableChanneltoRecord(int uid, int realchID, bool isRecord, string TemplateEntry, StreamType recordType)
        {
            if (RecordSites.ContainsKey(uid))
            {
                RecordSites[uid].EnableChannel(realchID, isRecord, TemplateEntry, recordType);
                this.PushRecordTask(WorkingType.CheckSchedule, null);
            }
        }

        /// <summary>
        /// Marks the channel off in memory and queues a schedule re-check; unknown UIDs are
        /// ignored.
        /// </summary>
        public void DisableChannelfromRecord(int uid, int realchID)
        {
            if (RecordSites.ContainsKey(uid))
            {
                RecordSites[uid].DisableChannel(realchID);
                this.PushRecordTask(WorkingType.CheckSchedule, null);
            }
        }

        /// <summary>
        /// Does nothing before the worker has been started, since TaskList is still null.
        /// </summary>
        public void ClearAllTask()
        {
            List<TaskItem> taskList = this.TaskList;
            if (this.TaskList != null)
            {
                bool lockTaken = false;
                Monitor.Enter(taskList, ref lockTaken);
                try
                {
                    this.TaskList.Clear();
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(taskList);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the task with its callback and appends it under the list lock; nothing is queued
        /// unless the worker thread exists.
        /// </summary>
        public void PushRecordTask(WorkingType eType, object ob = null)
        {
            if (this.RecordThread != null)
            {
                TaskItem item = new TaskItem {
                    Type = eType,
                    param = ob
                };
                switch (eType)
                {
                    case WorkingType.SetParam:
                        item.TaskCallBack = new TASK_CALLBACK(this.SetSchedultRecordParamCallback);
                        break;

                    case WorkingType.CheckSchedule:
                        item.TaskCallBack = new TASK_CALLBACK(this.StartScheduleRecordCallback);
                        break;

                    case WorkingType.StartInstant:
                        item.TaskCallBack = new TASK_CALLBACK(this.StartInstantRecordCallback);
                        break;

                    case WorkingType.StopInstant:
                        item.TaskCallBack = new TASK_CALLBACK(this.StopInstantRecordCallback);
                        break;
                }
                // The same local reference is used for Enter and Exit so the lock released is the
                // one taken.
                List<TaskItem> taskList = this.TaskList;
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(taskList, ref lockTaken);
                    if (eType == WorkingType.SetParam)
                    {
                        // A SetParam task ends by applying the schedule itself, so any
                        // CheckSchedule already waiting would only repeat that work.
                        this.TaskList.RemoveAll(x => x.Type == WorkingType.CheckSchedule);
                    }
                    this.TaskList.Add(item);
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(taskList);
                    }
                }
            }
        }

        /// <summary>
        /// Each pass first runs the half-hour check, then at most one task, and sleeps 500 ms only
        /// when the queue is empty, so queued tasks run back to back.
        /// </summary>
        private void ThreadPool()
        {
            for ( ; this.bKeepWork; )
            {
                this.CheckScheduleRecord();
                this.ProcessTask();
                if (this.TaskList.Count < 1)
                {
                    Thread.Sleep(500);
                }
            }
        }

        private void CheckScheduleRecord()
        {
            TimeSpan timeOfDay = DigitalClock.Instance.CurTime.TimeOfDay;
            // Fires when a view is shown, the minute is 0 or 30, and the previous pass saw a
            // different minute; for example a pass at 10:29:59 followed by one at 10:30:00 fires,
            // while later passes within 10:30 do not.
            if (((ViewConfig.Instance.ShowedView != null) && (timeOfDay.Minutes % 30 == 0)) && (timeOfDay.Minutes != this.LastTime.Minutes))
            {
                bool bCheckNow = true;
                List<TaskItem> taskList = this.TaskList;
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(taskList, ref lockTaken);
                    // Waiting CheckSchedule tasks are dropped because a full check is about to
                    // run; if a SetParam task is waiting, the check is left to it, since it
                    // applies the schedule when it finishes.
                    this.TaskList.RemoveAll(x => x.Type == WorkingType.CheckSchedule);
                    bCheckNow = this.TaskList.FirstOrDefault(t => t.Type == WorkingType.SetParam) == null;
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(taskList);
                    }
                }
                if (bCheckNow)
                {
                    this.StartScheduleRecordCallback(null);
                }
            }
            // Updated on every pass, whether or not the check fired.
            this.LastTime = timeOfDay;
        }

        /// <summary>
        /// Count is read without the lock only as a fast path; the lock section checks it again
        /// before taking the head item.
        /// </summary>
        private void ProcessTask()
        {
            if (this.TaskList.Count != 0)
            {
                TaskItem item = null;
                bool lockTaken = false;
                List<TaskItem> taskList = this.TaskList;
                try
                {
                    Monitor.Enter(taskList, ref lockTaken);
                    if (this.TaskList.Count > 0)
                    {
                        item = this.TaskList[0];
                        this.TaskList.RemoveAt(0);
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(taskList);
                    }
                }
                if (item != null)
                {
                    // Runs outside the lock, so callers can keep queuing while native calls are in
                    // progress.
                    item.TaskCallBack(item.param);
                    item.TaskCallBack = null;
                }
            }
        }

        /// <summary>
        /// Rebuilds all in-memory recording state from RecordConfig, sends storage settings to the
        /// recorder, reports database status, logs the change and applies the schedule.
        /// </summary>
        private void SetSchedultRecordParamCallback(object ob)
        {
            bool bHasDefault = false;
            RecordConfig instance = BaseConfig<RecordConfig>.Instance;
            this.RecordSites.Clear();
            bool lockTaken = false;
            object recordConnfigLock = null;
            try
            {
                // The config's own lock is held while its site list is read.
                Monitor.Enter(recordConnfigLock = instance.RecordConnfigLock, ref lockTaken);
                foreach (RecordConfig.Site site in instance.Sites)
                {
                    // Config holds one entry per site channel; the first entry for a UID creates
                    // the site record and later ones add or update its channels.
                    if (RecordSites.ContainsKey(site.SiteUID))
                    {
                        this.RecordSites[site.SiteUID].EnableChannel(site.RealChannelIndex, site.IsSelected, site.TemplateEntry, site.RecordType);
                    }
                    else
                    {
                        this.RecordSites[site.SiteUID] = site.ToRecordSiteInfo(site.RealChannelIndex);
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(recordConnfigLock);
                }
            }
            this.RecordTemplates.Clear();
            foreach (RecordConfig.Template template in instance.Templates)
            {
                BigInteger key = BigInteger.Parse(template.TemplateId);
                this.RecordTemplates[key] = template.ToRecordTemplate();
                if (!bHasDefault)
                {
                    // Only the first template in the config's order becomes the default.
                    this.DefaultTemplateID = key;
                    bHasDefault = true;
                }
            }
            if (instance.CircularSpaceLimit.IsEnable)
            {
                this.stConfig.bCircularEnable = 1;
            }
            else
            {
                this.stConfig.bCircularEnable = 0;
            }
            this.stConfig.iCircularType = (int) instance.CircularSpaceLimit.Option;
            this.stConfig.iCircularThresholdPercent = instance.CircularSpaceLimit.PercentageLimit;
            this.stConfig.iCircularThresholdByte = instance.CircularSpaceLimit.SizeLimit;
            // Disabled pre-event, post-event and data-lifetime settings are sent as 0.
            this.stConfig.iPreAlarm = instance.PreEventDuration.IsEnable ? instance.PreEventDuration.Length : 0;
            this.stConfig.iDuration = instance.PostEventDuration.IsEnable ? instance.PostEventDuration.Length : 0;
            this.stConfig.iDataLifeTimeNum = instance.DataLifeTimeData.IsEnable ? instance.DataLifeTimeData.NumDays : 0;
            int index = 0;
            // Only enabled paths are filled, packed at the front; with three paths and the second
            // one disabled, slots 0 and 1 are filled, index ends at 2 and slot 2 stays zero.
            IntPtr[] pPaths = new IntPtr[instance.Paths.Count];
            foreach (RecordConfig.Path path in instance.Paths)
            {
                if (path.IsEnable)
                {
                    // Each path is copied to unmanaged memory as a UTF-16 string that must be
                    // freed with FreeHGlobal.
                    pPaths[index++] = Marshal.StringToHGlobalUni(path.DirectoryPath);
                }
            }
            // Cleared so that only statuses reported from this SetRecordConfig call on are shown
            // afterwards.
            DatabaseStatusMap.Clear();
            try
            {
                SetRecordConfig(ref this.stConfig, this.RecordErrorCallback, index, pPaths);
            }
            catch (Exception)
            {
                Console.WriteLine("SetRecordConfig Exception");
            }
            finally
            {
                // Frees exactly the index strings that were allocated, whether the native call
                // succeeded or threw.
                for (int i = 0; i < index; i++)
                {
                    Marshal.FreeHGlobal(pPaths[i]);
                }
            }
            // Shows whatever statuses the map holds once SetRecordConfig has returned.
            this.ShowDatabaseStatusInfo();
            VMSLog.Instance.AddOperatorLogItem(eTabName.Record, ViewConfig.Instance.ShowedView != null ? ViewConfig.Instance.ShowedView.ViewName : "--", "--", FindResource("ApplyScheduleRecordSettingStr").ToString(), false, "--", false);
            this.StartScheduleRecordCallback(null);
        }


        /// <summary>
        /// Sends each site channel the record mode its template gives for the current half hour;
        /// for example 14:45 gives slot 14*2 + 45/30 = 29, out of 0 to 47.
        /// </summary>
        private void StartScheduleRecordCallback(object ob = null)
        {
            DateTime time = DigitalClock.Instance.CurTime;
            int nOffset = (time.Hour * 2) + (DigitalClock.Instance.CurTime.Minute / 30);
            List<int> sSelectedListNVR = null;

            // Every view in ViewList is walked, not only the shown one, so a site listed in
            // several views is sent more than once.
            for (int i = 0; i < ViewConfig.Instance.ViewList.Count; i++)
            {
                sSelectedListNVR = ViewConfig.Instance.ViewList[i].GetSiteUIDList();
                foreach (int uid in sSelectedListNVR)
                {
                    SiteInfo sitefromUID = SiteManager.GetSitefromUID(uid);
                    if ((sitefromUID != null) && sitefromUID.IsConnected && (sitefromUID.bInViewManagement))
                    {
                        // These device types are handled per selected channel, using the channel's
                        // position as its index; other types use only position 0.
                        if (((sitefromUID.eType == CMSSDK.DeviceType.DVR) || (sitefromUID.eType == CMSSDK.DeviceType.NVR)) || (sitefromUID.eType == CMSSDK.DeviceType.VSS))
                        {
                            for (int j = 0; j < sitefromUID.sSelectedListNVR.Count; j++)
                            {
                                // Sites with no entry use the default template; for listed sites
                                // the lists must cover position j.
                                BigInteger templateID = this.RecordSites.ContainsKey(uid) ? this.RecordSites[uid].TemplateID[j] : this.DefaultTemplateID;
                                RecordTemplate template = this.RecordTemplates[templateID];
                                RecordType type = template.GetTemplate(nOffset, DateTime.Today);
                                // With no storage path configured, every channel is sent Off.
                                if (BaseConfig<RecordConfig>.Instance.Paths.Count == 0)
                                {
                                    type = RecordType.Off;
                                }
                                // A channel turned off in RecordSites is sent Off whatever its
                                // template says.
                                if (this.RecordSites.ContainsKey(uid) && this.RecordSites.Count != 0 && !this.RecordSites[uid].EnableChannelRecordList[j])
                                {
                                    type = RecordType.Off;
                                }
                                bool bChannelStreamTypeChanged = this.IsRecordStreamTypeChanged(uid, j);
                                try
                                {
                                    StartScheduleRecord(uid, template.IsRecordOnlyIFrame, (int)type, this.GetRecordStreamType(uid, j), j);
                                }
                                catch (Exception)
                                {
                                    Console.WriteLine("StartScheduleRecord Exception");
                                    // A failure stops the remaining channels of this site and
                                    // moves on to the next UID; its saved stream type is not
                                    // updated.
                                    break;
                                }
                                this.SetOriginStreamType(uid, j);
                            }
                            // Skips the single-channel handling below, which is only for the other
                            // device types.
                            continue;
                        }
                        BigInteger key = this.RecordSites.ContainsKey(uid) ? this.RecordSites[uid].TemplateID[0] : this.DefaultTemplateID;
                        RecordTemplate template2 = this.RecordTemplates[key];
                        RecordType type2 = template2.GetTemplate(nOffset, DateTime.Today);
                        if (BaseConfig<RecordConfig>.Instance.Paths.Count == 0)
                        {
                            type2 = RecordType.Off;
                        }
                        if (this.RecordSites.ContainsKey(uid) && this.RecordSites.Count != 0 && !this.RecordSites[uid].EnableChannelRecordList[0])
                        {
                            type2 = RecordType.Off;
                        }
                        bool bStreamTypeChanged = this.IsRecordStreamTypeChanged(uid, 0);
                        try
                        {
                            StartScheduleRecord(uid, template2.IsRecordOnlyIFrame, (int)type2, this.GetRecordStreamType(uid, 0), 0);
                        }
                        catch (Exception)
                        {
                            Console.WriteLine("StartScheduleRecord Exception");
                        }

                        this.SetOriginStreamType(uid, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when no storage path is configured; a null ob means every site in the shown
        /// view, otherwise ob must be a boxed int site UID.
        /// </summary>
        private void StartInstantRecordCallback(object ob)
        {
            if (BaseConfig<RecordConfig>.Instance.Paths.Count != 0)
            {
                VMSLog.Instance.AddOperatorLogItem(eTabName.LiveView, "--", "--", FindResource("StartInstantRecordStr").ToString(), false, "--", false);
                List<int> sSelectedListNVR = null;
                if (ob == null)
                {
                    sSelectedListNVR = ViewConfig.Instance.ShowedView.GetSiteUIDList();
                }
                else
                {
                    sSelectedListNVR = new List<int>();
                    sSelectedListNVR.Add((int)ob);
                }

                {
                    foreach (int uid in sSelectedListNVR)
                    {
                        SiteInfo sitefromUID = SiteManager.GetSitefromUID(uid);
                        if ((sitefromUID != null) && sitefromUID.IsConnected && (sitefromUID.bInViewManagement))
                        {
                            if (((sitefromUID.eType == CMSSDK.DeviceType.DVR) || (sitefromUID.eType == CMSSDK.DeviceType.NVR)) || (sitefromUID.eType == CMSSDK.DeviceType.VSS))
                            {
                                for (int j = 0; j < sitefromUID.sSelectedListNVR.Count; j++)
                                {
                                    // Unlike the schedule, instant recording starts only on
                                    // channels the site lists as enabled; sites with no entry are
                                    // skipped.
                                    if ((this.RecordSites.ContainsKey(uid) && this.RecordSites[uid].EnableChannelRecordList[j]) && (this.RecordSites.Count != 0))
                                    {
                                        try
                                        {
                                            StartInstantRecord(uid, j);
                                        }
                                        catch (Exception)
                                        {
                                            Console.WriteLine("StartInstantRecord Exception");
                                        }
                                    }
                                }
                                continue;
                            }
                            if ((this.RecordSites.ContainsKey(uid) && this.RecordSites.Count != 0) && this.RecordSites[uid].EnableChannelRecordList[0])
                            {
                                try
                                {
                                    StartInstantRecord(uid, 0);
                                }
                                catch (Exception)
                                {
                                    Console.WriteLine("StartInstantRecord Exception");
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The native stop call takes no site or channel, and is skipped when no storage path is
        /// configured.
        /// </summary>
        private void StopInstantRecordCallback(object ob)
        {
            if (BaseConfig<RecordConfig>.Instance.Paths.Count != 0)
            {
                VMSLog.Instance.AddOperatorLogItem(eTabName.LiveView, "--", "--", FindResource("StopInstantRecordStr").ToString(), false, "--", false);
                try
                {
                    StopInstantRecord();
                }
                catch (Exception)
                {
                    Console.WriteLine("StopInstantRecord Exception");
                }
            }
        }

        /// <summary>
        /// Looks the key up in the main window's resources and casts the result to string.
        /// </summary>
        private string FindResource(string sKey)
        {
            return (string)ResourceObject.FindResource(sKey);
        }

        /// <summary>
        /// Called by the native recorder; a UID of -1 stands for all sites in the shown view, and
        /// an unknown UID keeps the "Site n" heading.
        /// </summary>
        private void ErrorMessageBoxCallback(int uid, int ErroCode)
        {
            string msg = string.Format("Site {0} :\n", uid);
            string recordAlert = "";
            bool bShowDialog = true;
            string sModel = "--";
            string sSiteName = "--";
            string sIP = "--";
            if (uid == -1)
            {
                msg = FindResource("AllSiteInShowViewStr").ToString();
            }
            else
            {
                SiteInfo site = SiteManager.GetSitefromUID(uid);
                if (site != null)
                {
                    sIP = site.sIP;
                    sSiteName = site.SiteName;
                    msg = string.Format("{0}( {1} ) :\n\n", sSiteName, site.sIP);
                    sModel = site.eType.ToString();
                }
            }
            // Only low-space and record-failed errors open a dialog; the audio error is only
            // logged, and any other code is neither shown nor logged.
            switch ((RECORD_CALLBACK_RESULT)ErroCode)
            {
                case RECORD_CALLBACK_RESULT.RECORD_NOT_ENOUGH_SPACE:
                    recordAlert = FindResource("NoEnoughSpaceForRecordStr").ToString();
                    break;

                case RECORD_CALLBACK_RESULT.RECORD_FAILED:
                    recordAlert = FindResource("RecordFailStr").ToString();
                    break;

                case RECORD_CALLBACK_RESULT.RECORD_FAILED_SET_AUDIO_ON:
                    recordAlert = FindResource("CannotGetAudioForRecordStr").ToString();
                    bShowDialog = false;
                    break;

                default:
                    bShowDialog = false;
                    break;
            }
            // TryEnter does not block, so when another callback is already showing a dialog this
            // one shows none.
            if (bShowDialog && Monitor.TryEnter(this))
            {
                if ((MsgBox == null) || MsgBox.IsClose())
                {
                    // Invoke makes the callback thread wait until the UI thread has built the
                    // dialog.
                    Application.Current.Dispatcher.Invoke(new Action<string>(text => {
                    MsgBox = new CustomizeMessageBox("", null);
                    MsgBox.SetInfo(text, null);
                }), new object[] { msg + recordAlert });

                }
                Monitor.Exit(this);
            }
            // Logged only when the code matched a known error.
            if (recordAlert.Length != 0)
            {
                VMSLog.Instance.AddOperatorLogItem(eTabName.Record, sSiteName, sModel, recordAlert, false, sIP, true);
            }
        }

        /// <summary>
        /// Reads the config directly under its lock rather than RecordSites; returns the first
        /// matching entry's selection, or false when none matches.
        /// </summary>
        public bool IsRecordingSelected(int uid, int SiterealCh)
        {
            bool bSelected = false;
            bool lockTaken = false;
            object recordConnfigLock = null;
            try
            {
                Monitor.Enter(recordConnfigLock = BaseConfig<RecordConfig>.Instance.RecordConnfigLock, ref lockTaken);
                foreach (RecordConfig.Site site in BaseConfig<RecordConfig>.Instance.Sites)
                {
                    if ((site.SiteUID == uid) && (site.RealChannelIndex == SiterealCh))
                    {
                        bSelected = site.IsSelected;
                        break;
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(recordConnfigLock);
                }
            }
            return bSelected;
        }

        /// <summary>
        /// Holds, per key, bit arrays indexed by half-hour slot; a key is a short date string for
        /// dates listed in DateList, otherwise a weekday name.
        /// </summary>
        public class RecordTemplate
        {
            public List<DateTime> DateList;
            public Dictionary<string, BitArray> EventOnly;
            public bool IsRecordOnlyIFrame;
            public Dictionary<string, BitArray> NormalAndEvent;

            /// <summary>
            /// The date key is used only when DateList contains exactly this DateTime, time part
            /// included; the key text follows the current culture's short date format.
            /// </summary>
            public RecordType GetTemplate(int nOffset, DateTime Time)
            {
                string sKey = Time.ToShortDateString();
                if (!this.DateList.Contains(Time))
                {
                    sKey = DayOfWeekList[(int)Time.DayOfWeek];
                }
                return this.GetTemplate(nOffset, sKey);
            }

            /// <summary>
            /// NormalAndEvent is checked first, so a slot set in both arrays gives NormalAndEvent;
            /// a missing key or clear bit gives Off.
            /// </summary>
            private RecordType GetTemplate(int nOffset, string sKey)
            {
                if (this.NormalAndEvent.ContainsKey(sKey) && this.NormalAndEvent[sKey].Get(nOffset))
                {
                    return RecordType.NormalAndEvent;
                }
                if (this.EventOnly.ContainsKey(sKey) && this.EventOnly[sKey].Get(nOffset))
                {
                    return RecordType.EventOnly;
                }
                return RecordType.Off;
            }
        }

        /// <summary>
        /// Keeps five parallel lists where one position across all of them describes one channel;
        /// SelectChannelIDList holds the real channel IDs used to find that position.
        /// </summary>
        public class RecordSiteInfo
        {
            private SiteInfo pSite;
            public List<bool> EnableChannelRecordList;
            public List<StreamType> OriginRecordType;
            public List<StreamType> RecordType;
            public List<int> SelectChannelIDList;
            public List<BigInteger> TemplateID;

            /// <summary>
            /// Builds a site with one channel in the given on/off state; without pInfo every list
            /// stays null.
            /// </summary>
            public RecordSiteInfo(int realchID, bool isRecord, string TemplateEntry, StreamType recordType, SiteInfo pInfo = null)
            {
                this.pSite = pInfo;
                if (pInfo != null)
                {

                    this.OriginRecordType = new List<StreamType>();
                    this.RecordType = new List<StreamType>();
                    this.TemplateID = new List<BigInteger>();
                    this.SelectChannelIDList = new List<int>();
                    this.EnableChannelRecordList = new List<bool>();

                    this.OriginRecordType.Add(recordType);
                    this.RecordType.Add(recordType);
                    var TemplateEntryInt = BigInteger.Parse(TemplateEntry);
                    this.TemplateID.Add(TemplateEntryInt);
                    this.SelectChannelIDList.Add(realchID);
                    this.EnableChannelRecordList.Add(isRecord);
                }
            }

            /// <summary>
            /// For the multi-channel device types, adds one enabled entry per selected channel, all
            /// with the same template and stream type; other types get one enabled entry with
            /// channel ID 0. Without pInfo every list stays null.
            /// </summary>
            public RecordSiteInfo(string TemplateEntry, StreamType recordType, SiteInfo pInfo = null)
            {
                this.pSite = pInfo;
                if (pInfo != null)
                {
                    this.OriginRecordType = new List<StreamType>();
                    this.RecordType = new List<StreamType>();
                    this.TemplateID = new List<BigInteger>();
                    this.SelectChannelIDList = new List<int>();
                    this.EnableChannelRecordList = new List<bool>();

                    if (pInfo.eType == DeviceType.DVR || pInfo.eType == DeviceType.NVR || pInfo.eType == DeviceType.VSS)
                    {
                        for (int i = 0; i < pInfo.sSelectedListNVR.Count; i++)
                        {
                            this.OriginRecordType.Add(recordType);
                            this.RecordType.Add(recordType);
                            BigInteger TemplateEntryInt = BigInteger.Parse(TemplateEntry);
                            this.TemplateID.Add(TemplateEntryInt);
                            this.SelectChannelIDList.Add(pInfo.sSelectedListNVR[i]);
                            bool isRec = true;
                            this.EnableChannelRecordList.Add(isRec);
                        }
                    }
                    else
                    {
                        this.OriginRecordType.Add(recordType);
                        this.RecordType.Add(recordType);
                        BigInteger TemplateEntryInt = BigInteger.Parse(TemplateEntry);
                        this.TemplateID.Add(TemplateEntryInt);
                        this.SelectChannelIDList.Add(0);
                        bool isRec = true;
                        this.EnableChannelRecordList.Add(isRec);
                    }
                }
            }

            /// <summary>
            /// Finds the channel by real ID with a linear search; a new ID is appended at the end
            /// of every list.
            /// </summary>
            public void EnableChannel(int realchID, bool isRecord, string TemplateEntry, StreamType recordType)
            {
                bool isFind = false;
                int Index = -1;
                for (int i = 0; i < SelectChannelIDList.Count; i++)
                {
                    if (realchID == SelectChannelIDList[i])
                    {
                        isFind = true;
                        Index = i;
                        break;
                    }
                }
                if (!isFind)
                {
                    this.OriginRecordType.Add(recordType);
                    this.RecordType.Add(recordType);
                    // The template text must be a decimal number, or BigInteger.Parse throws.
                    BigInteger TemplateEntryInt = BigInteger.Parse(TemplateEntry);
                    this.TemplateID.Add(TemplateEntryInt);
                    this.SelectChannelIDList.Add(realchID);
                    this.EnableChannelRecordList.Add(isRecord);
                }
                else
                {
                    // An existing channel only takes the requested on/off state. The template and
                    // stream type passed in are ignored for channels already listed.
                    this.EnableChannelRecordList[Index] = isRecord;
                }
            }

            /// <summary>
            /// Only the on/off flag is cleared and the entry stays; an unknown channel ID is
            /// ignored.
            /// </summary>
            public void DisableChannel(int realchID)
            {
                int Index = -1;
                for (int i = 0; i < SelectChannelIDList.Count; i++)
                {
                    if (realchID == SelectChannelIDList[i])
                    {
                        Index = i;
                        break;
                    }
                }
                if (Index != -1)
                    this.EnableChannelRecordList[Index] = false;
            }
        }

        /// <summary>
        /// One queued unit of work: the callback bound by type and the argument passed to it.
        /// </summary>
        private class TaskItem
        {
            public object param;
            public WorkingType Type;
            public RecordManager.TASK_CALLBACK TaskCallBack;
        }
        #region Check disk space of disk
        /// <summary>
        /// Held in a field so the delegate registered with the native library stays reachable.
        /// </summary>
        CHECK_DATABASE_STATUS_CALLBACK checkDatabaseStatusCallback;
        /// <summary>
        /// Latest status reported for each storage path, keyed by path.
        /// </summary>
        public Dictionary<string, DATABASE_STATUS> DatabaseStatusMap;
        #endregion
        public void CheckDataBaseStatusDelegate(DATABASE_STATUS status, [MarshalAs(UnmanagedType.LPWStr)]string path)
        {
            // A later report for the same path replaces the earlier one.
            DatabaseStatusMap[path] = status;
        }

        /// <summary>
        /// Lists every path whose status is not OK; when at least one exists, the warning is posted
        /// to the UI thread without waiting for it.
        /// </summary>
        public void ShowDatabaseStatusInfo()
        {
            int count = 0;
            string msg = "Please format the below folder(s):\r\n";
            foreach (KeyValuePair<string, DATABASE_STATUS> item in DatabaseStatusMap)
            {
                if (item.Value != DATABASE_STATUS.DATABASE_STATUS_OK)
                {
                    count++;
                    msg += item.Key; msg += "\r\n";
                }
            }
            if (count != 0)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => MessageBox.Show(msg, "Disk Error Information", MessageBoxButton.OK, MessageBoxImage.Warning)));
            }
        }
    }
}
