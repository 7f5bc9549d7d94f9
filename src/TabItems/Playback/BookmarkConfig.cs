/*
 * Keeps the playback bookmarks in Bookmark.json through a lazily created singleton. The
 * constructor loads the file with fastJSON if it exists, fills in missing objects and rewrites the
 * file. It remembers the written text in _jsonString. SaveConfig serializes again and writes only
 * when the text differs. Bookmarks returns the live BindingList, so edits made through it are
 * saved on the next SaveConfig call or at finalization.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using fastJSON;

namespace VMS.TabItems.Playback
{
  public sealed class BookmarkConfig
  {
    private static readonly string _settingsFolder = MainWindow.sSettingFolder + @"\Playback";
    private static readonly string _jsonPath = _settingsFolder + @"\Bookmark.json";
    private static BookmarkConfig _instance;
    /// <summary>
    /// The last JSON text written or taken as the baseline; SaveConfig compares against it to skip
    /// unchanged writes.
    /// </summary>
    private string _jsonString;
    private BookmarkConfigJson _json;

    public static BookmarkConfig Instance
    {
      // Created on first access; later accesses return the same object.
      get
      {
        if (_instance == null)
        {
          _instance = new BookmarkConfig();
        }
        return _instance;
      }
    }

    public BindingList<BookmarkConfigJson.Bookmark> Bookmarks
    {
      get
      {
        return _json.Bookmarks;
      }
    }

    private BookmarkConfig()
    {
      try
      {
        // CreateDirectory does nothing when the folder already exists, and it gives the later
        // write a target.
        Directory.CreateDirectory(_settingsFolder);
        if (File.Exists(_jsonPath))
        {
          _json = JSON.ToObject<BookmarkConfigJson>(File.ReadAllText(_jsonPath));
        }

        // Covers a missing file as well as content that deserializes to null.
        if (_json == null)
        {
          _json = new BookmarkConfigJson();
        }

        // A file without a Bookmarks entry would leave the list null; replacing it keeps Bookmarks
        // non-null for callers.
        if (_json.Bookmarks == null)
        {
          _json.Bookmarks = new BindingList<BookmarkConfigJson.Bookmark>();
        }

        _jsonString = JSON.ToJSON(_json);
        SaveJson(_jsonString);
      }
      catch (Exception)
      {
        // Any failure while reading, parsing or writing keeps whatever _json was already built;
        // the code starts empty only when nothing loaded.
        if (_json == null)
        {
          _json = new BookmarkConfigJson();
          _jsonString = JSON.ToJSON(_json);
        }
      }
    }

    ~BookmarkConfig()
    {
      // Writes pending bookmark changes when the object is finalized.
      SaveConfig();
    }

    private void SaveJson(string json)
    {
      MainWindow.WriteToFile(_jsonPath, json);
    }

    #region Save config
    public void SaveConfig()
    {
      // These are fastJSON's global parameters: they turn off type metadata and keep DateTime
      // values local, and they also affect other fastJSON calls in the process.
      JSON.Parameters.UseExtensions = false;
      JSON.Parameters.UseUTCDateTime = false;
      string json = JSON.ToJSON(_json);
      // When the bookmarks have not changed since the last write, the text matches and the file is
      // not rewritten.
      if (!json.Equals(_jsonString))
      {
        _jsonString = json;
        SaveJson(_jsonString);
      }
    }

    /// <summary>
    /// The shape stored in Bookmark.json. Its constructor starts with an empty list, so new and
    /// deserialized configs begin non-null.
    /// </summary>
    [Serializable]
    public class BookmarkConfigJson
    {
      public BindingList<Bookmark> Bookmarks { get; set; }

      public BookmarkConfigJson()
      {
        Bookmarks = new BindingList<Bookmark>();
      }

      public class Bookmark : INotifyPropertyChanged
      {
        public Bookmark() { }

        public Bookmark(string site, DateTime time, string name, string description, string channelNum, BookmarkItem item)
        {
          SiteName = site;
          // Time is kept as formatted text rather than a DateTime, so it goes through JSON as a
          // plain string.
          this.Time = GetShowingTime(time);
          Name = name;
          Description = description;
          ChannelNum = channelNum;
          Item = item;
        }

        public string SiteName { get; set; }

        public string Time { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string ChannelNum { get; set; }

        public BookmarkItem Item { get; set; }

        private string GetShowingTime(DateTime time)
        {
          // HH is the 24-hour clock, so 3 PM becomes 15. In custom formats "/" is the current
          // culture's date separator, so the text can differ between machines.
          var showingTime = time.ToString("yyyy/MM/dd HH:mm:ss");
          return showingTime;
        }


        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
          var handler = PropertyChanged;
          if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
      }
    }
    #endregion
  }
}
