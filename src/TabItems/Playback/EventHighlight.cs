/*
 * Fetches per-interval playback channel state from the native CMSSDK library and caches it by zoom
 * level and time range. GetPlaybackBar fills one of two static buffers, direct or prior, using the
 * local query or, in remote mode, the remote-site query with the UID from the remote expander.
 * AdddictDates then files the chosen buffer under its zoom and start/end pair. The buffers and the
 * cache are static and shared by all callers, and ResetVariables empties the cache and refreshes
 * the archiving flag and the slider reference width. Instance lazily creates one shared object
 * that holds the date bookmarks.
 */
using System;
using System.Collections.Generic;
using CMSSDK;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

namespace VMS.TabItems.Playback
{
    public class EventHighlight
    {
        /// <summary>
        /// Native query for local playback. The caller supplies the buffer, which GetPlaybackBar
        /// sizes at three ulongs per interval, and the library fills it.
        /// </summary>
        [DllImport("CMSSDK.dll", CharSet = CharSet.Unicode)]
        public static extern bool GetPBChannelState(long startTime, long endTime, int numIntervals, ulong[] channelstate);

        /// <summary>
        /// Remote counterpart that also takes the site UID; only GetPlaybackBar calls it.
        /// </summary>
        [DllImport("CMSSDK.dll", CharSet = CharSet.Unicode)]
        private static extern bool GetRemoteNVRPlaybackChannelState(int iUid, long lStartTime, long lEndTime, int iNumIntervals, ulong[] channelstate);

        public bool zoomChanged;
        public bool CalendarChange;
        public bool SystemTimeChange;
        /// <summary>
        /// Set by ResetVariables: true when any site in the site list reports IsArchiving.
        /// </summary>
        public bool HasCamArchiving;
        public bool bIsFullScreen;

        private DateTime DayAhead;
        private DateTime DayBefore;
        private DateTime GetDataStartDate;
        private DateTime GetDataEndDate;
        public static Tuple<DateTime, DateTime> T_dts;
        /// <summary>
        /// Serialises the writes that AdddictDates makes to dictDates.
        /// </summary>
        private static readonly object DictLock = new object();
        /// <summary>
        /// Cache keyed first by zoom level, then by a (start, end) pair, holding the channel-state
        /// buffer fetched for that range.
        /// </summary>
        public static Dictionary<int, Dictionary<Tuple<DateTime, DateTime>, ulong[]>> dictDates = new Dictionary<int, Dictionary<Tuple<DateTime, DateTime>, ulong[]>>();
        /// <summary>
        /// These hold the buffers last filled by GetPlaybackBar for the prior and direct actions;
        /// each fetch replaces the array rather than reusing it.
        /// </summary>
        private static ulong[] prior_pchannelstate;
        private static ulong[] p_channelstate;
        static Predicate<SiteInfo> gm;
        /// <summary>
        /// Chooses which of the two static buffers a fetch fills and which one a cache entry
        /// stores.
        /// </summary>
        public enum GetDataAction
        {
            direct = 0,
            prior = 1,
        }

        public bool DrawFirstTime = true;
        public bool RecordEventFirstTime = true;
        /// <summary>
        /// Read when the instance is built, so the local playback panel singleton must already
        /// exist when Instance is first used; ResetVariables reads it again.
        /// </summary>
        public double SliderWidth_Reference = LocalPbStackPanel.Instance.PbSlider.Width;

        private static EventHighlight _instance;
        /// <summary>
        /// Created on first access and shared after that.
        /// </summary>
        public static EventHighlight Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = _instance ?? new EventHighlight();
                }
                return _instance;
            }
        }
        public static ulong[] Get_channelstate()
        {
            return p_channelstate;
        }

        /// <summary>
        /// Replaces the buffer reference; the array passed in is stored, not copied.
        /// </summary>
        public static void Set_channelstate(ulong[] param)
        {
            p_channelstate = null;
            p_channelstate = param;
        }
        public static ulong[] Get_priorChannelstate()
        {
            return prior_pchannelstate;
        }
        public static void Set_priorChannelstate(ulong[] param)
        {
            prior_pchannelstate = null;
            prior_pchannelstate = param;            
        }

        /// <summary>
        /// Prepares for a fresh timeline: it works out HasCamArchiving again, re-arms both
        /// first-time flags, re-reads the slider width and empties the cache, so earlier ranges are
        /// fetched again.
        /// </summary>
        public void ResetVariables(int zoom)
        {
            if (SiteManager.GetSiteList().Exists(site => (site.IsArchiving == true)))
            {
                HasCamArchiving = true;
            }
            else
            {
                HasCamArchiving = false;
            }
            DrawFirstTime = true;
            RecordEventFirstTime = true;
            SliderWidth_Reference = LocalPbStackPanel.Instance.PbSlider.Width;
            dictDates.Clear();
        }

        public DateTime GetDayAhead()
        { return DayAhead; }
        public DateTime GetDayBefore()
        { return DayBefore; }
        public void SetDayAhead(DateTime dt)
        {
            DayAhead = dt;
        }
        public void SetDayBefore(DateTime dt)
        {
            DayBefore = dt;
        }
        public void SetGetDataEndDate(DateTime dt)
        {
            GetDataEndDate = dt;
        }
        public void SetGetDataStartDate(DateTime dt)
        {
            GetDataStartDate = dt;
        }
        public DateTime GetGetDataEndDate()
        {
            return GetDataEndDate;
        }
        public DateTime GetGetDataStartDate()
        {
            return GetDataStartDate;
        }

        /// <summary>
        /// Files the current direct or prior buffer under zoom and (t1, t2), replacing any entry
        /// with the same key. dictDates must already hold an inner dictionary for zoom, or the
        /// indexer throws KeyNotFoundException. Call it after GetPlaybackBar with the same action
        /// so that the fresh buffer is the one stored.
        /// </summary>
        public static void AdddictDates(GetDataAction eh, int zoom, DateTime t1, DateTime t2)
        {
            Tuple<DateTime, DateTime> items;
            lock (DictLock)
            {
                // Tuple compares by value, so the same start and end times always reach the same
                // entry.
                items = new Tuple<DateTime, DateTime>(t1, t2);
                switch (eh)
                {
                    case GetDataAction.direct:
                        if (dictDates[zoom].ContainsKey(items))
                        {
                            // The cache keeps the array reference itself. That reference stays
                            // valid because GetPlaybackBar allocates a new array on each fetch
                            // instead of overwriting the old one.
                            dictDates[zoom][items] = p_channelstate;
                        }
                        else
                        {
                            dictDates[zoom].Add(items, p_channelstate);
                        }
                        break;
                    case GetDataAction.prior:
                        if (dictDates[zoom].ContainsKey(items))
                        {
                            dictDates[zoom][items] = prior_pchannelstate;
                        }
                        else
                        {
                            dictDates[zoom].Add(items, prior_pchannelstate);
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Allocates a fresh buffer of 3 × numIntervals ulongs and has the native library fill it
        /// for startTime..endTime; for example, numIntervals 100 gives a 300-element array. The
        /// result goes to the static buffer that the action names. Modes other than local and
        /// remote do nothing.
        /// </summary>
        public static void GetPlaybackBar(GetDataAction eh, PbMode pbm, long startTime, long endTime, int numIntervals)
        {
            if (pbm == PbMode.LocalPbMode)
            {
                switch (eh)
                {
                    case GetDataAction.direct:
                        p_channelstate = new ulong[3 * numIntervals];
                        EventHighlight.GetPBChannelState(startTime, endTime, numIntervals, p_channelstate);
                        break;
                    case GetDataAction.prior:
                        prior_pchannelstate = new ulong[3 * numIntervals];
                        EventHighlight.GetPBChannelState(startTime, endTime, numIntervals, prior_pchannelstate);
                        break;
                    default:
                        break;
                }
               
            }
            if (pbm == PbMode.RemotePbMode)
            {
                switch (eh)
                {
                    case GetDataAction.direct:
                        p_channelstate = new ulong[3 * numIntervals];
                        // In remote mode the site comes from the remote expander's current UID,
                        // which is looked up in the site list to read the device type.
                        int iUid = RemotePbExpanderContent.Instance.GetSiteUid();
                        SiteInfo si = SiteManager.GetSitefromUID(iUid);
                        // DVRs and old-type NVRs are queried with the end time lowered by one;
                        // other remote devices get the range as given.
                        if (si.eType == CMSSDK.DeviceType.DVR || (si.eType == CMSSDK.DeviceType.NVR && si.nvrType == CMSSDK.NVRType.OLD_NVR))
                            EventHighlight.GetRemoteNVRPlaybackChannelState(iUid, startTime, endTime - 1, numIntervals, p_channelstate);
                        else
                            EventHighlight.GetRemoteNVRPlaybackChannelState(iUid, startTime, endTime, numIntervals, p_channelstate);
                        break;
                    case GetDataAction.prior:
                        prior_pchannelstate = new ulong[3 * numIntervals];
                        int prioriUid = RemotePbExpanderContent.Instance.GetSiteUid();
                        // The prior fetch passes the range unchanged, whatever the device type.
                        GetRemoteNVRPlaybackChannelState(prioriUid, startTime, endTime, numIntervals, prior_pchannelstate);
                        break;
                    default:
                        break;
                }
            }
        }

    }
}
