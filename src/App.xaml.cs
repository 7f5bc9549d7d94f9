using System.Threading;
using System.Windows;

namespace VMS
{
    /// <summary>
    /// Interaction logic for App.xaml. The start runs in code: the splash window shows the
    /// progress while the main window loads the settings, then the main window opens.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            VMS.MainWindow.MainThreadID = Thread.CurrentThread.ManagedThreadId;

            SplashScreenWindow splash = new SplashScreenWindow();
            splash.Show();
            splash.SetProgressMaxNum(5);

            MainWindow wnd = new MainWindow();
            this.MainWindow = wnd;
            wnd.Splash = splash;
            wnd.LoadSetting(false);
            wnd.Splash = null;

            VMS.MainWindow.IsStartedUp = true;
            splash.Close();
            wnd.Show();
        }
    }
}
