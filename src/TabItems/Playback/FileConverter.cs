/*
 * Wraps the native video export and DRV-to-AVI/MP4 conversion functions of CMSSDK.dll behind one
 * lazily created shared instance. Each native converter is created and destroyed through a method
 * pair guarded by a flag, so repeated calls reach the SDK only once. Every start method first
 * checks a shared busy flag and then sets it, and setting it locks the main window's toolbar.
 * StopExport is the only method here that clears the flag again. Exceptions from native calls are
 * caught and written to the console instead of reaching the caller.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;

namespace VMS.TabItems.Playback
{
    internal class FileConverter
    {

        #region 单实例

        /// <summary>
        /// Guards the first creation of the shared instance so two threads cannot each construct
        /// one.
        /// </summary>
        private static object _instanceLock = new object();
        private static FileConverter _instance;
        public static FileConverter Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists. The inner check, made
                // after taking the lock, catches a thread that created the instance while this one
                // waited.
                if (_instance == null)
                {
                    lock (_instanceLock)
                    {
                        if (_instance == null)
                        {
                            _instance = new FileConverter();
                        }
                    }
                }
                return _instance;
            }
        }

        #endregion

        #region DLL导出函数声明 

        /// <summary>
        /// Native entry points in CMSSDK.dll. Paths and parameters cross as raw pointers and the
        /// callbacks go to the native side as delegates, so callers must prepare the memory behind
        /// each IntPtr.
        /// </summary>
        [DllImport("CMSSDK.dll")]
        static extern void ExportVideo(int uid, long startTime, long endTime,
            IntPtr sMP4Path, IntPtr pParam, CMSSDK.CONVERTMP4_CALLBACK callback, IntPtr pListIdx, int idxCount, int format);
        [DllImport("CMSSDK.dll")]
        static extern void StopExportVideo();

        [DllImport("CMSSDK.dll")]
        static extern void CreateAVIConvert();
        [DllImport("CMSSDK.dll")]
        static extern void ConvertDRVToAVI(IntPtr sDRVPath, IntPtr sAVIPath, IntPtr pParam, CMSSDK.CONVERTAVI_CALLBACK callback);
        [DllImport("CMSSDK.dll")]
        static extern void DestroyAVIConvert();

        [DllImport("CMSSDK.dll")]
        static extern void CreateMP4Convert();
        [DllImport("CMSSDK.dll")]
        static extern void ConvertDRVToMP4(IntPtr[] sDRVPath, int drvNum, IntPtr sAVIPath, IntPtr pParam, CMSSDK.CONVERTMP4_CALLBACK callback);
        [DllImport("CMSSDK.dll")]
        static extern void ConvertMultiDRVToMP4s(IntPtr[] pDRVInfo, int drvNum, IntPtr sMP4Path, IntPtr pParam, CMSSDK.CONVERTMP4_CALLBACK callback);
        [DllImport("CMSSDK.dll")]
        static extern void DestroyMP4Convert();

        #endregion

        /// <summary>
        /// Busy flag shared by every start method: each proceeds only while it is false and sets it
        /// to true before calling into the SDK.
        /// </summary>
        private bool bConverting;
        public bool IsConverting
        {
            get { return bConverting; }
            // Changing the flag also disables the main window's toolbar while busy and re-enables
            // it when cleared. The setter therefore needs Application.Current.MainWindow to be a
            // MainWindow, and because it changes a WPF control it must run on the UI thread.
            set
            {
                MainWindow win = (MainWindow)Application.Current.MainWindow;
                win.MenuToolBar.IsEnabled = !value;
                this.bConverting = value;
            }
        }

        /// <summary>
        /// Record whether each native converter exists, so a second Create call, or a Destroy call
        /// with nothing created, does nothing.
        /// </summary>
        private bool bCreateAVIConverter;
        private bool bCreateMP4Converter;

        /// <summary>
        /// Protected, so outside code obtains the object through Instance.
        /// </summary>
        protected FileConverter()
        {
        }
        ~FileConverter()
        {
        }

        #region SDK导出函数

        public void CreateAVIConverter()
        {
            try
            {
                // The flag is set only after the native call returns without throwing. If the call
                // throws, the flag stays false and the next call tries again.
                if (!bCreateAVIConverter)
                {
                    CreateAVIConvert();
                    bCreateAVIConverter = true;
                }
            }
            catch (Exception)
            {
                Console.WriteLine("CreateAVIConvert Exception");
            }
        }
        public void DestroyAVIConverter()
        {
            try
            {
                if (bCreateAVIConverter)
                {
                    DestroyAVIConvert();
                    bCreateAVIConverter = false;
                }
            }
            catch (Exception)
            {
                Console.WriteLine("DestroyAVIConvert Exception");
            }
        }
        public void ConvertFromDRVToAVI(IntPtr sDRVPath, int drvNum, IntPtr sAVIPath, IntPtr pParam, CMSSDK.CONVERTAVI_CALLBACK callback)
        {
            // If a conversion is already running, the request is dropped without an error or a
            // return value, so the caller cannot tell it was ignored.
            if (!bConverting)
            {
                // Set before the native call so the toolbar stays locked while the call runs.
                // Within this class only StopExport clears it, so it is still true after the call
                // returns or throws.
                IsConverting = true;
                try
                {
                    ConvertDRVToAVI(sDRVPath, sAVIPath, pParam, callback);
                }
                catch (Exception)
                {
                    Console.WriteLine("ConvertDRVToMP4 Exception");
                }
            }
        }

        public void CreateMP4Converter()
        {
            try
            {
                if (!bCreateMP4Converter)
                {
                    CreateMP4Convert();
                    bCreateMP4Converter = true;
                }
            }
            catch (Exception)
            {
                Console.WriteLine("CreateMP4Convert Exception");
            }
        }
        public void DestroyMP4Converter()
        {
            try
            {
                if (bCreateMP4Converter)
                {
                    DestroyMP4Convert();
                    bCreateMP4Converter = false;
                }
            }
            catch (Exception)
            {
                Console.WriteLine("DestroyMP4Convert Exception");
            }
        }
        public void ConvertFromDRVToMP4(IntPtr[] sDRVPath, int drvNum, IntPtr sAVIPath, IntPtr pParam, CMSSDK.CONVERTMP4_CALLBACK callback)
        {
            if (!bConverting)
            {
                IsConverting = true;
                try
                {
                    ConvertDRVToMP4(sDRVPath, drvNum, sAVIPath, pParam, callback);
                }
                catch (Exception)
                {
                    Console.WriteLine("ConvertDRVToMP4 Exception");
                }
            }
        }

        /// <summary>
        /// Uses the same guard as the single-output conversions, but passes the SDK an array of
        /// pointers together with its count drvNum.
        /// </summary>
        public void ConvertMultiDRVsToMP4s(IntPtr[] pDRVInfo, int drvNum, IntPtr sMP4Path, IntPtr pParam, CMSSDK.CONVERTMP4_CALLBACK callback)
        {
            if (!bConverting)
            {
                IsConverting = true;
                try
                {
                    ConvertMultiDRVToMP4s(pDRVInfo, drvNum, sMP4Path, pParam, callback);
                }
                catch (Exception)
                {
                    Console.WriteLine("ConvertMultiDRVToMP4s Exception");
                }
            }
        }

        public void StartExport(int uid, long startTime, long endTime,
            IntPtr sMP4Path, IntPtr pParam, CMSSDK.CONVERTMP4_CALLBACK callback, IntPtr pListIdx, int idxCount, int format) 
        {
            if (!bConverting)
            {
                IsConverting = true;
                try
                {
                    ExportVideo(uid, startTime, endTime, sMP4Path, pParam, callback, pListIdx, idxCount, format);
                }
                catch (Exception)
                {
                    Console.WriteLine("ExportVideo Exception");
                }
            }
        }
        /// <summary>
        /// Ends an export and clears the busy flag afterwards even if the native stop throws, which
        /// is what allows the next start method to run.
        /// </summary>
        public void StopExport()
        {
            try
            {
                StopExportVideo();
            }
            catch (Exception)
            {
                Console.WriteLine("StopExportVideo Exception");
            }
            IsConverting = false;
        }

        #endregion
        

    }
}
