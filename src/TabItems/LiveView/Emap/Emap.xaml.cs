/*
 * WPF control that hosts the e-map WebBrowser. The control navigates to map.html in
 * MainWindow.sEmapFolder the first time it becomes visible. On Loaded it attaches a
 * JavaScriptHelper as ObjectForScripting, so page script can call into it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace VMS.TabItems.LiveView.Emap
{
    /// <summary>
    /// Emap.xaml 的互動邏輯
    /// </summary>
    public partial class Emap : UserControl
    {
        public Emap()
        {
            InitializeComponent();
        }

        private string sEmapPath
        {
            get
            {
                // A relative sEmapFolder gives a relative string, for which the Uri constructor
                // throws.
                string sEmapFilePath = MainWindow.sEmapFolder + "\\map.html";

                return sEmapFilePath;
            }
        }

        private bool _isMapInitialized;
        public JavaScriptHelper Jsh;

        /// <summary>
        /// 當EmapBrowser可視改變時進入的function(TabControl.IsVisibleChanged為true時)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EmapBrowser_VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // _isMapInitialized is set only after Navigate returns, so a thrown exception leaves
            // it false and the next show tries again.
            if (e.NewValue.Equals(true) && !_isMapInitialized)
            {
                try
                {
                    Uri myUri = new Uri(sEmapPath);
                    EmapBrowser.Navigate(myUri);
                    _isMapInitialized = true;
                }
                catch (System.Exception) { }
            }
        }
        /// <summary>
        /// 當EmapBrowser加載時進入的function
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EmapBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            // WPF can raise Loaded more than once, and each time a new helper replaces Jsh and the
            // scripting object.
            Jsh = new JavaScriptHelper();
            (sender as WebBrowser).ObjectForScripting = Jsh;
        }
    }
}
