using System;
using System.IO;
using fastJSON;

namespace VMS
{
    /// <summary>
    /// A config kept in one JSON file (RecordConfig, VMSConfig, VMSLogConfig). The public
    /// properties are what is saved.
    /// </summary>
    public abstract class BaseConfig<T> where T : BaseConfig<T>, new()
    {
        private static readonly object _instanceLock = new object();
        private static T _instance;
        // The text last read from or written to the file.
        private string _jsonString;

        /// <summary>
        /// Created and loaded from its file on first use. Other threads wait until the load is
        /// done; a load that throws leaves no instance, so the next use tries again.
        /// </summary>
        public static T Instance
        {
            get
            {
                lock (_instanceLock)
                {
                    if (_instance == null)
                    {
                        T config = new T();
                        config.LoadConfig();
                        _instance = config;
                    }
                    return _instance;
                }
            }
        }

        protected abstract string _jsonPath { get; }

        public abstract void LoadConfig();

        public abstract void SaveConfig();

        /// <summary>
        /// Fills this object from its file through the property setters, lists replaced. A missing
        /// or unreadable file leaves the values as they are.
        /// </summary>
        protected void LoadJson()
        {
            _jsonString = null;
            try
            {
                if (File.Exists(_jsonPath))
                {
                    string json = File.ReadAllText(_jsonPath);
                    JSON.FillObject(this, json);
                    _jsonString = json;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("LoadJson {0} error: {1}", _jsonPath, ex.Message);
            }
        }

        /// <summary>
        /// Writes this object to its file unless the text equals the one last read or written.
        /// Returns true when the file was written.
        /// </summary>
        protected bool SaveJson()
        {
            string json = JSON.ToJSON(this);
            if (json.Equals(_jsonString))
                return false;
            MainWindow.WriteToFile(_jsonPath, json);
            _jsonString = json;
            return true;
        }
    }
}
