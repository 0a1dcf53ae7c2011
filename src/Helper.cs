/*
 * UI helpers: a password gate that stays open for the rest of the process once passed, lookup of
 * localized strings from application resources, and saving of settings that reports errors in a
 * message box instead of throwing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PumpControl
{
    public static class Helper
    {
        private static bool uiUnlocked = false;

        public static string UIPassword { get; set; }

        public static bool CheckUIPassword(Window owner)
        {
            if (uiUnlocked) return true;
            var passwordBox = new PasswordBox { Width = 200 };
            var dialog = new Window { Owner = owner, Title = TryFindTranslation("EnterPassword"), Content = passwordBox, SizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            passwordBox.KeyDown += (sender, e) => { if (e.Key == Key.Enter) dialog.DialogResult = true; };
            dialog.Loaded += (sender, e) => passwordBox.Focus();
            // Closing the dialog without pressing Enter leaves the UI locked; a failed try is not
            // remembered, so the next call asks again.
            uiUnlocked = dialog.ShowDialog() == true && passwordBox.Password == (UIPassword ?? "");
            return uiUnlocked;
        }

        public static string TryFindTranslation(string key)
        {
            // Gives null when the key is missing or its resource is not a string.
            return Application.Current.TryFindResource(key) as string;
        }

        public static void SaveSettings(MultiPumpControl mpc)
        {
            try
            {
                mpc.SaveSettings();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, TryFindTranslation("Error"));
            }
        }
    }
}
