/*
 * Saves the multi-pump settings under a name the user chooses and, for any name other than
 * "default", creates a desktop shortcut that starts the application with that settings file. The
 * name box is prefilled with the current settings file name. A new name sets the alternative
 * settings path and builds a quoted SETTINGS argument for the shortcut, and the settings are saved
 * only if the shortcut is created. Errors while creating the shortcut are logged, shown to the
 * user, and reported as false.
 */
using NLog;
using PumpControl;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace PumpControl_UI.Views
{
    /// <summary>
    /// Interaction logic for SaveAsWindow.xaml
    /// </summary>
    public partial class SaveAsWindow : Window
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        private MultiPumpControl mpc = null;
        public SaveAsWindow(MultiPumpControl mpc)
        {
            this.mpc = mpc;
            InitializeComponent();

            // Prefills the name from the current settings path; for example a path ending in
            // "line1.json" shows "line1".
            TbName.Text = Path.GetFileNameWithoutExtension(mpc.GetSettingsFilepath());
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(TbName.Text)) return;
            var filename = TbName.Text;
            // This compares the text with "default", case-sensitively. That name saves without an
            // alternative path or shortcut, while any other text, including "Default", takes the
            // shortcut branch.
            if(filename == Path.GetFileNameWithoutExtension("default.json"))
            {
                Helper.SaveSettings(mpc);
                Close();
            }else
            {
                mpc.AlternativeSettingsFilepath = Path.Combine(mpc.GetDefaultSettingsFolder(), filename + ".json");
                // The whole argument is wrapped in quotes, so a path with spaces reaches the
                // program as a single argument of the form SETTINGS:<path>.
                var arguments = $"\"SETTINGS:{mpc.AlternativeSettingsFilepath}\"";
                if (CreateShortcutOnDesktop(filename, arguments))
                {
                    Helper.SaveSettings(mpc);
                    Close();
                }
            }
        }

        /// <summary>
        /// Returns true only after the shortcut file has been saved; on any exception it returns
        /// false, so the caller neither saves nor closes the window.
        /// </summary>
        private bool CreateShortcutOnDesktop(string name, string arguments)
        {

            try
            {
                string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                string shortcutName = name + ".lnk";
                string shortcutPath = Path.Combine(desktopPath, shortcutName);

                // Controlla se il file esiste e lo rimuove
                if (File.Exists(shortcutPath))
                {
                    // Deleting first means saving again under the same name replaces the shortcut.
                    File.Delete(shortcutPath);
                }

                // Creates the COM shell object from its class id and casts it to WshShell, which
                // CreateShortcut needs to build the .lnk file.
                var shell = (IWshRuntimeLibrary.WshShell)Activator.CreateInstance(System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")));
                var shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(shortcutPath);

                // Get the directory containing the executable
                var exeDirectory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

                // Build the path to the icon file relative to the executable directory
                shortcut.IconLocation = Path.Combine(exeDirectory, "Images", "prime_icon.ico");

                // Before this line the icon is taken from the Images folder next to the running
                // assembly; the target and working directory below use that same folder.
                shortcut.Arguments = arguments;

                // Construct the absolute path to MultiPumpControl.exe
                string targetPath = Path.Combine(exeDirectory, "MultiPumpControl.exe");

                // Set the full path to MultiPumpControl.exe
                shortcut.TargetPath = targetPath;

                // Set the WorkingDirectory to the directory where MultiPumpControl.exe is located
                shortcut.WorkingDirectory = exeDirectory;

                shortcut.Save();
                return true;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Create shortcut error");
                MessageBox.Show(ex.Message, Helper.TryFindTranslation("Error"));
                return false;
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
