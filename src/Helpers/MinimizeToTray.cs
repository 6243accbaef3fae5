using System;
using System.Windows;
using Forms = System.Windows.Forms;

namespace DradaTra.Helpers.MinimizeToTray
{
    /// <summary>
    /// Puts the window in the notification area: minimising hides it there, and the tray icon and
    /// its menu bring it back, open the settings or exit.
    /// </summary>
    public static class MinimizeToTray
    {
        public static MinimizeToTrayInstance EnableToObject(Window window)
        {
            return new MinimizeToTrayInstance(window);
        }
    }

    public class MinimizeToTrayInstance
    {
        private readonly Window _window;
        private readonly Forms.NotifyIcon _notifyIcon;

        /// <summary>
        /// Placeholder until EnableToObject runs: no icon, nothing shown.
        /// </summary>
        public MinimizeToTrayInstance()
        {
        }

        public MinimizeToTrayInstance(Window window)
        {
            _window = window;
            _notifyIcon = new Forms.NotifyIcon
            {
                Icon = System.Drawing.SystemIcons.Application,
                Text = window.Title,
                Visible = true,
                ContextMenu = new Forms.ContextMenu(new[]
                {
                    new Forms.MenuItem("Open", (s, e) => Restore()),
                    new Forms.MenuItem("Settings", (s, e) => { Restore(); (_window as MainWindowView)?.SettingsMenuTaskbarClick(s, e); }),
                    new Forms.MenuItem("Exit", (s, e) => { Restore(); (_window as MainWindowView)?.ExitDialog(); })
                })
            };
            _notifyIcon.MouseClick += (s, e) => { if (e.Button == Forms.MouseButtons.Left) Restore(); };
            window.StateChanged += (s, e) =>
            {
                if (window.WindowState == WindowState.Minimized)
                    window.Hide();
            };
        }

        public void ShowBalloon(string text, string title, int timeout, Forms.ToolTipIcon icon)
        {
            _notifyIcon?.ShowBalloonTip(timeout, title, text, icon);
        }

        public void Close()
        {
            if (_notifyIcon == null) return;
            _notifyIcon.Visible = false;
            _notifyIcon.Dispose();
        }

        private void Restore()
        {
            _window.Show();
            _window.WindowState = WindowState.Normal;
            _window.Activate();
        }
    }
}
