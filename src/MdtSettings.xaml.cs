/*
 * Shows a pump's settings in a window, lets the user edit them, and sends each edited group back
 * to the pump as its own command. Loaded reads the settings from the pump, binds the window to it,
 * and starts a 300 ms timer that refreshes the live sensor readout and the lube relay state. Each
 * save handler first asks for the UI password, then calls ApplyTab to push pending edits into the
 * bound settings objects, then sends the command and reports the outcome through
 * ShowResultMessage. Sensor calibration sends a command for a plain SensorConfig, but for a
 * SensorConfigExtended it skips the password and saves to a local file. The lubeRelayIsSet flag
 * records that this window turned the relay on, so closing the window can turn it off again.
 */
using mdthandler;
using mdthandler.dto;
using mdthandler.dto.commands;
using PumpControl;
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace PumpControl_UI.Views
{
    /// <summary>
    /// Interaction logic for MdtSettings.xaml
    /// </summary>
    public partial class MdtSettings : Window
    {
        private MdtPump pump;

        private System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
        public Settings Settings { get; }

        /// <summary>
        /// Set only after a successful ON command and cleared after a successful OFF command;
        /// Window_Closing reads it to decide whether to send OFF.
        /// </summary>
        private bool lubeRelayIsSet = false;


        public MdtSettings(MdtPump pump)
        {
            this.pump = pump;

            InitializeComponent();
            Loaded += MdtSettings_Loaded;
        }

        private async void MdtSettings_Loaded(object sender, RoutedEventArgs e)
        {
            // The binding and the combo boxes are filled only if the read succeeds; the timer
            // below starts either way, so the relay state is still polled.
            if (await pump.ReadSettings())
            {
                DataContext = pump;
                // The list starts with "-" and then holds each sample's non-null Sensor, in
                // snapshot order; for samples with sensors A, none and B it gives ["-", "A", "B"].
                CBSourceChannels.ItemsSource = new[] { "-" }.Concat(pump.GetSamplesSnapshot().Where(s => s.Sensor != null).Select(s => s.Sensor)).ToList();
                // Preselecting the first analog config raises SelectionChanged, which gives the
                // calibration panel its DataContext straight away.
                if (pump?.Settings?.AnalogSensorConfig?.Any() == true)
                    CBSensorConfig.SelectedItem = pump.Settings.AnalogSensorConfig.FirstOrDefault();
            }
            timer.Interval = TimeSpan.FromMilliseconds(300);
            timer.Tick += Timer_Tick;
            timer.Start();
        }

        private async void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            timer.Stop();
            // Sends OFF only if this window turned the relay on, so a relay that was already on
            // when the window opened is left as it was.
            if (lubeRelayIsSet) await pump?.HttpClient.PutCommandAsync(new MdtCommand<SetOutputValue>(new("LUBE_RELAY", 0)));
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Resetting both fields to "-" on every tick means a failed read shows "-" instead of
            // the last good value.
            TbRawValue.Text = "-";
            TbCalcValue.Text = "-";
            if (CBSensorConfig.SelectedItem != null)
            {
                if (GetValues(out var raw, out var calculated))
                {
                    TbRawValue.Text = Math.Round(raw, 3).ToString();
                    TbCalcValue.Text = Math.Round(calculated, 3).ToString();
                }
            }
            // A missing LUBE_RELAY reading shows "-" and hides both buttons; otherwise 0 means OFF
            // and any other value means ON, and only the button that changes the state is shown.
            if (pump.GetSensorValue("LUBE_RELAY", out var value))
            {
                if (value == 0)
                {
                    TBLubeRelayState.Text = "OFF";
                    BtnLubeRelayOn.Visibility = Visibility.Visible;
                    BtnLubeRelayOff.Visibility = Visibility.Collapsed;
                }
                else
                {
                    TBLubeRelayState.Text = "ON";
                    BtnLubeRelayOn.Visibility = Visibility.Collapsed;
                    BtnLubeRelayOff.Visibility = Visibility.Visible;
                }
            }
            else
            {
                TBLubeRelayState.Text = "-";
                BtnLubeRelayOn.Visibility = Visibility.Collapsed;
                BtnLubeRelayOff.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returns false, with both outputs set to 0, when no value is available. An extended
        /// config reads its SourceChannel and computes the calculated value locally with
        /// CalculateValue; any other config asks the pump for both values by IpcId. Callers must
        /// make sure an item is selected first.
        /// </summary>
        private bool GetValues(out double raw, out double calculated)
        {
            raw = 0;
            calculated = 0;
            if (CBSensorConfig.SelectedItem is SensorConfigExtended extended)
            {
                if (pump.GetSensorValue(extended.SourceChannel, out var result))
                {
                    raw = result;
                    calculated = extended.CalculateValue(result);
                    return true;
                }
            }
            else
            {
                var sensorConfig = CBSensorConfig.SelectedItem as SensorConfig;
                if (pump.GetSensorValues(sensorConfig.IpcId, out var rawResult, out var calculatedResult))
                {
                    raw = rawResult;
                    calculated = calculatedResult;
                    return true;
                }
            }
            return false;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ApplyTab()
        {
            // GetSourceUpdatingBindings returns the bindings in the selected tab's content that
            // still hold edits not yet written to their source. Updating them puts those values
            // into pump.Settings before a save handler builds its command from it.
            var tabItem = this.tcMenu.SelectedContent as DependencyObject;
            foreach (var be in BindingOperations.GetSourceUpdatingBindings(tabItem))
                be.UpdateSource();
        }

        private async void BtnAlarmsSave_Click(object sender, RoutedEventArgs e)
        {
            if (!Helper.CheckUIPassword(Window.GetWindow(this))) return;

            Button btn = sender as Button;
            // The alarm row's Button carries its AlarmConstraint as DataContext, so only that one
            // constraint is sent.
            if (btn != null && btn.DataContext is AlarmConstraint alarmConstraint)
            {
                ApplyTab();
                var r1 = await pump?.HttpClient.PutCommandAsync(new MdtCommand<SetAlarmConstraint>(new SetAlarmConstraint(alarmConstraint)));
                ShowResultMessage(r1.Item1);
            }
        }

        private async void BtnFanSettingsSave_Click(object sender, RoutedEventArgs e)
        {
            if (!Helper.CheckUIPassword(Window.GetWindow(this))) return;

            if (pump?.Settings?.PwmFanControl == null || pump?.Settings?.VoltageFanControl == null) return;
            ApplyTab();
            // Both fan configurations are sent one after the other, and the second is sent even if
            // the first fails; the message shows success only when both return true.
            var r1 = await pump?.HttpClient.PutCommandAsync(new MdtCommand<SetFanSettings>(new SetFanSettings(pump.Settings.PwmFanControl)));
            var r2 = await pump?.HttpClient.PutCommandAsync(new MdtCommand<SetFanSettings>(new SetFanSettings(pump.Settings.VoltageFanControl)));
            ShowResultMessage(r1.Item1 && r2.Item1);
        }

        private async void BtnGreaserSave_Click(object sender, RoutedEventArgs e)
        {
            if (!Helper.CheckUIPassword(Window.GetWindow(this))) return;

            if (pump?.Settings?.LubeSystem == null) return;
            ApplyTab();
            var r1 = await pump?.HttpClient.PutCommandAsync(new MdtCommand<SetGreaserSettings>(new SetGreaserSettings(pump.Settings.LubeSystem)));
            ShowResultMessage(r1.Item1);
        }

        private async void BtnPumpSettingsSave_Click(object sender, RoutedEventArgs e)
        {
            if (!Helper.CheckUIPassword(Window.GetWindow(this))) return;

            if (pump?.Settings?.PumpParameters == null) return;
            ApplyTab();
            var r1 = await pump?.HttpClient.PutCommandAsync(new MdtCommand<SetPumpParameters>(new SetPumpParameters(pump.Settings.PumpParameters)));
            ShowResultMessage(r1.Item1);
        }

        private void CBSensorConfig_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The calibration panel binds to whichever config is selected, so its offset text
            // boxes edit that config.
            SPSensorCalibration.DataContext = CBSensorConfig.SelectedItem;
        }

        private void BtnSetSensorSpan_Click(object sender, RoutedEventArgs e)
        {
            // Extended configs skip the password prompt; every other config needs it.
            if (CBSensorConfig.SelectedItem is SensorConfigExtended)
            {
                // salta il controllo
            }else
            {
                if (!Helper.CheckUIPassword(Window.GetWindow(this))) return;
            }

            if (CBSensorConfig.SelectedItem == null) return;
            var config = CBSensorConfig.SelectedItem as SensorConfig;
            if (GetValues(out var raw, out var calculated))
            {
                // The offset is the live raw value minus the int cast of SigMin, rounded to 3
                // places; with raw 4.1234 and SigMin 4 it is 0.123. The same value goes into both
                // offset boxes, and nothing is saved until the user presses save.
                var newOffset = Math.Round(raw - (int)config.SigMin, 3);
                // SetCurrentValue keeps the TextBox binding in place, so ApplyTab can later push
                // the new text into the config.
                TbSigMinOffset.SetCurrentValue(TextBox.TextProperty, newOffset.ToString());
                TbSigMaxOffset.SetCurrentValue(TextBox.TextProperty, newOffset.ToString());
            }
        }

        private void BtnSetSensorZero_Click(object sender, RoutedEventArgs e)
        {
            if (CBSensorConfig.SelectedItem is not SensorConfigExtended && !Helper.CheckUIPassword(Window.GetWindow(this))) return;
            if (CBSensorConfig.SelectedItem == null) return;
            var config = CBSensorConfig.SelectedItem as SensorConfig;
            if (GetValues(out var raw, out var calculated))
            {
                // Same offset as the span button (raw 4.1234 and SigMin 4 give 0.123), but the max
                // offset is set to 0 and the calibration is saved at once.
                var newOffset = Math.Round(raw - (int)config.SigMin, 3);
                TbSigMinOffset.SetCurrentValue(TextBox.TextProperty, newOffset.ToString());
                TbSigMaxOffset.SetCurrentValue(TextBox.TextProperty, "0");
                SaveSensorCalibration();
            }
        }

        private void BtnSensorCalibrationSave_Click(object sender, RoutedEventArgs e)
        {
            if (CBSensorConfig.SelectedItem is SensorConfigExtended)
            {
                // salta il controllo
            }
            else
            {
                if (!Helper.CheckUIPassword(Window.GetWindow(this))) return;
            }
            SaveSensorCalibration();
        }

        /// <summary>
        /// The current selection decides where the data goes. An extended config exists only on
        /// this side and is written to the settings file; a plain SensorConfig is sent to the pump
        /// as a command, and only that path shows a result message.
        /// </summary>
        private async void SaveSensorCalibration()
        {
            if (CBSensorConfig.SelectedItem == null) return;
            ApplyTab();
            if (CBSensorConfig.SelectedItem is SensorConfigExtended)
            {
                pump.SaveSettingsToFile();
            }else
            {
                var sensorConfig = CBSensorConfig.SelectedItem as SensorConfig;
                var r1 = await pump?.HttpClient.PutCommandAsync(new MdtCommand<SetSensorConfig>(new SetSensorConfig(sensorConfig)));
                ShowResultMessage(r1.Item1);
            }
        }

        private void ShowResultMessage(bool success)
        {
            // Shows the message directly when already on the UI thread, and otherwise marshals the
            // call through Dispatcher.Invoke. A missing translation falls back to an empty string.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                MessageBox.Show(success ? Helper.TryFindTranslation("CommandExecutedSuccessfully") ?? "" : Helper.TryFindTranslation("CommandExecutionFailed") ?? "", Helper.TryFindTranslation("Result") ?? "", MessageBoxButton.OK, success ? MessageBoxImage.Information : MessageBoxImage.Error);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    MessageBox.Show(success ? Helper.TryFindTranslation("CommandExecutedSuccessfully") ?? "" : Helper.TryFindTranslation("CommandExecutionFailed") ?? "", Helper.TryFindTranslation("Result") ?? "", MessageBoxButton.OK, success ? MessageBoxImage.Information : MessageBoxImage.Error);
                });
            }
        }

        /// <summary>
        /// Mouse handler that shows the same password prompt the save buttons use; it acts on
        /// nothing afterwards.
        /// </summary>
        private void CheckUIPassword(object sender, MouseButtonEventArgs e)
        {
            Helper.CheckUIPassword(Window.GetWindow(this));
        }

        private async void BtnLubeRelayOn_Click(object sender, RoutedEventArgs e)
        {
            var r1 = await pump?.HttpClient.PutCommandAsync(new MdtCommand<SetOutputValue>(new("LUBE_RELAY", 1)));
            ShowResultMessage(r1.Item1);
            // The flag changes only on success, so a failed command leaves the close-time reset
            // behaving as before.
            if (r1.Item1) lubeRelayIsSet = true;
        }

        private async void BtnLubeRelayOff_Click(object sender, RoutedEventArgs e)
        {
            var r1 = await pump?.HttpClient.PutCommandAsync(new MdtCommand<SetOutputValue>(new("LUBE_RELAY", 0)));
            ShowResultMessage(r1.Item1);
            if (r1.Item1) lubeRelayIsSet = false;
        }
    }
}
