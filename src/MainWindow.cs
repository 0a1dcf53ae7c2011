/*
 * Lists the pumps by name, opens an MdtSettings dialog for the selected pump (nothing happens
 * without a selection), and opens a SaveAsWindow, after which the title is refreshed because it
 * shows the current settings file path.
 */
using mdthandler;
using PumpControl;
using System.Windows;
using System.Windows.Controls;

namespace PumpControl_UI.Views
{
    public class MainWindow : Window
    {
        public MainWindow(MultiPumpControl mpc)
        {
            var pumps = new ListBox { ItemsSource = mpc.Pumps, DisplayMemberPath = "Name" };
            var settingsButton = new Button { Content = "Pump settings" };
            var saveAsButton = new Button { Content = "Save as" };
            settingsButton.Click += (sender, e) => { if (pumps.SelectedItem is MdtPump pump) new MdtSettings(pump) { Owner = this }.ShowDialog(); };
            saveAsButton.Click += (sender, e) => { new SaveAsWindow(mpc) { Owner = this }.ShowDialog(); Title = mpc.GetSettingsFilepath(); };
            Title = mpc.GetSettingsFilepath();
            Width = 400;
            SizeToContent = SizeToContent.Height;
            Content = new StackPanel { Children = { pumps, settingsButton, saveAsButton } };
        }
    }
}
