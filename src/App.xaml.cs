/*
 * Builds the pump set from the startup arguments, hands its UI password to Helper, starts polling
 * all pumps' samples in the background and shows the main window.
 */
using PumpControl;
using PumpControl_UI.Views;
using System;
using System.Windows;
using System.Windows.Threading;

namespace PumpControl_UI
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            var mpc = new MultiPumpControl(e.Args);
            Helper.UIPassword = mpc.Settings.UIPassword;
            // Stopped while reading so polls never overlap; the 300 ms interval runs from each
            // restart.
            new DispatcherTimer(TimeSpan.FromMilliseconds(300), DispatcherPriority.Background, async (s, args) =>
            {
                ((DispatcherTimer)s).Stop();
                foreach (var pump in mpc.Pumps) await pump.ReadSamples();
                ((DispatcherTimer)s).Start();
            }, Dispatcher);
            new MainWindow(mpc).Show();
        }
    }
}
