/*
 * Keeps the playback tab's layout settings in one lazily created object that is backed by a JSON
 * file in the Playback settings folder. The first access to Instance runs the constructor, which
 * reads the file, puts defaults in any section that is missing or unreadable, and writes the
 * completed result back. Callers read and change the four live sections through the properties.
 * SaveConfig serializes them again and writes the file only when the text differs from what was
 * last loaded or saved. The finalizer also calls SaveConfig.
 */
using System;
using System.IO;
using System.Windows;
using System.Collections.Generic;

namespace VMS.TabItems.Playback
{
    public sealed class PlaybackLayoutConfig
    {
        #region Singleton
        private static PlaybackLayoutConfig _instance;

        public static PlaybackLayoutConfig Instance
        {
            // The object is built on the first get. That first get also runs LoadConfig, so it can
            // touch the disk.
            get { return _instance ?? (_instance = new PlaybackLayoutConfig()); }
        }

        #endregion

        #region JSON

        /// <summary>
        /// The path is built by plain concatenation, so the file ends up at sSettingFolder followed
        /// by \Playback\PlaybackLayout.json.
        /// </summary>
        private static readonly string _settingsFolder = MainWindow.sSettingFolder + @"\Playback";
        private static readonly string _jsonPath = _settingsFolder + @"\PlaybackLayout.json";
        /// <summary>
        /// Holds the last JSON text written or loaded. SaveConfig compares against it to skip
        /// writes when nothing changed.
        /// </summary>
        private string _jsonString;
        /// <summary>
        /// The live settings object. Every property getter returns one of its sections directly, so
        /// changes made through them are what SaveConfig serializes.
        /// </summary>
        private PlaybackLayoutConfigJson _json;

        /// <summary>
        /// This is the root shape of the file. Its constructor fills all four sections, and
        /// LoadJson refills any section the parsed file left null.
        /// </summary>
        [Serializable]
        public class PlaybackLayoutConfigJson
        {
            public RemotePbConfig RemotePbSetting { get; set; }
            public LocalPbConfig LocalPbSetting { get; set; }
            public LocalFilePbConfig LocalFilePbSetting { get; set; }
            public SundryConfig SundryConfigSetting { get; set; }


            public PlaybackLayoutConfigJson()
            {
                RemotePbSetting      = new RemotePbConfig();
                LocalPbSetting       = new LocalPbConfig();
                LocalFilePbSetting   = new LocalFilePbConfig();
                SundryConfigSetting  = new SundryConfig();
            }

            public class SundryConfig
            {
                public SundryConfig()
                {
                    // With no saved value, the tab starts in local playback mode.
                    PbMode = PbMode.LocalPbMode;
                }

                public PbMode PbMode { get; set; }

            }
            public class RemotePbConfig
            {
                public RemotePbConfig()
                {
                    // Remote playback starts with a site uid of -1. Local playback instead starts
                    // with a site index of 0.
                    SiteSelectedUid                  = -1;
                    IsNormalPb                       = true;
                    IsArchive                        = false;
                    // The argument only sets the list's capacity, so ChannelSelect starts empty,
                    // not with UIViewNum entries.
                    ChannelSelect                    = new List<bool>(MainWindow.UIViewNum);
                    SelectedArchiveFormatIndex       = 0;
                    IsPbCanvasFilter_alarm           = true;
                    IsPbCanvasFilter_motion          = true;
                    IsPbCanvasFilter_videoLoss       = true;
                    IsEventFilter_channel            = false;
                    IsEventFilter_date               = false;
                    IsEventFilter_type               = false;
                    EventFilterTypeIndex             = 0;
                    EventFilterChIndex               = 0;
                }

                /// <summary>
                /// Properties not set in the constructor keep their type defaults: 0 for numbers,
                /// false, null for strings and nullable dates, DateTime.MinValue for
                /// SelectCalendarDate, and the first value of AlignmentType.
                /// </summary>
                public int            DrawingRangeStart            { get; set; }
                public int            DrawingRangeEnd              { get; set; }
                public AlignmentType  AlignmentType                { get; set; }
                public double         PbSliderValue                { get; set; }
                public double         ZoomSliderValue              { get; set; }
                public double         ArchiveZoomSliderValue       { get; set; }
                public double         TimeBias                     { get; set; }
                public int            SiteSelectedUid              { get; set; }
                public bool           IsNormalPb                   { get; set; }
                public bool           IsArchive                    { get; set; }
                public DateTime       SelectCalendarDate           { get; set; }
                public List<bool>     ChannelSelect                { get; set; }
                public DateTime?      RemotePbArchiveStartDate     { get; set; }
                public DateTime?      RemotePbArchiveEndDate       { get; set; }
                public int            SelectedArchiveFormatIndex   { get; set; }
                public string         SelectedArchivePath          { get; set; }
                public bool           IsPbCanvasFilter_motion      { get; set; }
                public bool           IsPbCanvasFilter_alarm       { get; set; }
                public bool           IsPbCanvasFilter_videoLoss   { get; set; }
                public bool           IsEventFilter_date           { get; set; }
                public bool           IsEventFilter_type           { get; set; }
                public bool           IsEventFilter_channel        { get; set; }
                public DateTime?      EventFilterStartDate         { get; set; }
                public DateTime?      EventFilterEndDate           { get; set; }
                public int            EventFilterTypeIndex         { get; set; }
                public int            EventFilterChIndex           { get; set; }
            }
            public class LocalPbConfig
            {
                public LocalPbConfig()
                {
                    SiteSelectedIndex             = 0;
                    IsNormalPb                    = true;
                    IsArchive                     = false;
                    SelectedArchiveFormatIndex    = 0;
                    IsPbCanvasFilter_alarm        = true;
                    IsPbCanvasFilter_motion       = true;
                    IsPbCanvasFilter_videoLoss    = true;
                    IsEventFilter_channel         = false;
                    IsEventFilter_date            = false;
                    IsEventFilter_type            = false;
                    // Only the local section has a site event filter. It starts off, like the
                    // other event filters.
                    IsEventFilter_site            = false;
                    EventFilterTypeIndex          = 0;
                    EventFilterChIndex            = 0;
                }

                public int            DrawingRangeStart           { get; set; }
                public int            DrawingRangeEnd             { get; set; }
                public AlignmentType  AlignmentType               { get; set; }
                public double         PbSliderValue               { get; set; }
                public double         ZoomSliderValue             { get; set; }
                public double         ArchiveZoomSliderValue      { get; set; }
                public double         TimeBias                    { get; set; }
                public int            SiteSelectedIndex           { get; set; }
                public bool           IsNormalPb                  { get; set; }
                public bool           IsArchive                   { get; set; }
                public DateTime       SelectCalendarDate          { get; set; }
                public int            SelectedSiteUid             { get; set; }
                public DateTime?      LocalPbArchiveStartDate     { get; set; }
                public DateTime?      LocalPbArchiveEndDate       { get; set; }
                public int            SelectedArchiveFormatIndex  { get; set; }
                public string         SelectedArchivePath         { get; set; }
                public bool           IsPbCanvasFilter_motion     { get; set; }
                public bool           IsPbCanvasFilter_alarm      { get; set; }
                public bool           IsPbCanvasFilter_videoLoss  { get; set; }
                public bool           IsEventFilter_date          { get; set; }
                public bool           IsEventFilter_type          { get; set; }
                public bool           IsEventFilter_channel       { get; set; }
                public bool           IsEventFilter_site          { get; set; }
                public DateTime?      EventFilterStartDate        { get; set; }
                public DateTime?      EventFilterEndDate          { get; set; }
                public int            EventFilterTypeIndex        { get; set; }
                public int            EventFilterChIndex          { get; set; }
            }
            public class LocalFilePbConfig
            {
                public LocalFilePbConfig()
                {
                    // File playback starts with video file playing switched on, and both paths
                    // start null.
                    IsPlayVideoFile = true;
                }
                public bool     IsPlayVideoFile     { get; set; }
                public string   ConvertAviPath      { get; set; }
                public string   ViewModelPath       { get; set; }
            }
        }
        #endregion
        #region  Properties
        /// <summary>
        /// Returns the live section object, not a copy. Edits to it are saved by the next
        /// SaveConfig that finds a changed serialization.
        /// </summary>
        public PlaybackLayoutConfigJson.RemotePbConfig RemotePbConfig
        {
            get { return _json.RemotePbSetting; }
        }
        public PlaybackLayoutConfigJson.LocalPbConfig LocalPbConfig
        {
            get { return _json.LocalPbSetting; }
        }
        public PlaybackLayoutConfigJson.LocalFilePbConfig LocalFilePbConfig
        {
            get { return _json.LocalFilePbSetting; }
        }
        public PlaybackLayoutConfigJson.SundryConfig SundryConfig
        {
            get { return _json.SundryConfigSetting; }
        }
        #endregion
        #region  Constructor / Destructor
        /// <summary>
        /// The constructor is private, so the class is only created through Instance. Loading
        /// happens once, here, unless LoadConfig is called again.
        /// </summary>
        private PlaybackLayoutConfig()
        {
            LoadConfig();
        }
        /// <summary>
        /// When the garbage collector finalizes the instance, any unsaved section changes are
        /// written. Code that needs the file written at a known moment calls SaveConfig itself.
        /// </summary>
        ~PlaybackLayoutConfig()
        {
            SaveConfig();
        }
        #endregion
        #region  Load & Save
        private void LoadJson()
        {
            try
            {
                // CreateDirectory does nothing if the folder exists. Calling it first lets the
                // later write succeed on a fresh install.
                Directory.CreateDirectory(_settingsFolder); 
                if (File.Exists(_jsonPath))
                {
                    try
                    {
                        // If the file exists but fails to parse, _json becomes null. The defaults
                        // below then replace it, and the file is rewritten with those defaults.
                        _json = fastJSON.JSON.ToObject<PlaybackLayoutConfigJson>(File.ReadAllText(_jsonPath));
                    }
                    catch (Exception)
                    {
                        _json = null;
                    }
                }

                if (_json == null)
                {
                    _json = new PlaybackLayoutConfigJson();
                }
                // A file that parses but lacks a section leaves that property null. Each check
                // gives that section its defaults, so the getters never return null after a
                // successful load.
                if (_json.SundryConfigSetting == null)
                {
                    _json.SundryConfigSetting = new PlaybackLayoutConfigJson.SundryConfig();
                }

                if (_json.RemotePbSetting == null)
                {
                    _json.RemotePbSetting = new PlaybackLayoutConfigJson.RemotePbConfig();
                }
                if (_json.LocalPbSetting == null)
                {
                    _json.LocalPbSetting = new PlaybackLayoutConfigJson.LocalPbConfig();
                }
                if (_json.LocalFilePbSetting == null)
                {
                    _json.LocalFilePbSetting = new PlaybackLayoutConfigJson.LocalFilePbConfig();
                }
                   
                
                
                // This text becomes the baseline for SaveConfig. Written right after load, it
                // means an unchanged configuration causes no further writes.
                _jsonString = fastJSON.JSON.ToJSON(_json);
               
                //此行目的为：有Playback.JSON却旧没有值的会补上，保证每个都有值
                SaveJson(_jsonString);
            }
            catch (Exception){ }
        }

        private void SaveJson(string json)
        {
            // Replaces the whole file each time. There is no merge with its existing content.
            File.WriteAllText(_jsonPath, json);
        }

        /// <summary>
        /// When the file parses, _json is replaced by a new object. Section objects that callers
        /// fetched before the reload then no longer feed SaveConfig.
        /// </summary>
        public void LoadConfig()
        {
            LoadJson();
        }

        public void SaveConfig()
        {
            // These options are set on fastJSON's static Parameters object before serializing. The
            // saved text then uses no type extensions and writes local, not UTC, times.
            fastJSON.JSON.Parameters.UseExtensions = false;
            fastJSON.JSON.Parameters.UseUTCDateTime = false;

            string jsonString = fastJSON.JSON.ToJSON(_json);
            // Example: if no property changed since load, the new text equals _jsonString and the
            // disk is not touched. If one flag was flipped, the strings differ and the file is
            // rewritten.
            if (!jsonString.Equals(_jsonString))
            {
                _jsonString = jsonString;
                SaveJson(_jsonString);
            }
        }
        #endregion
    }
}
