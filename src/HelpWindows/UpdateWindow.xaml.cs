/*
 * Walks the user through a ClickOnce update in three panels: before, doing and after. The
 * constructor runs AppUpdate.Check, asks the deployment for the available version and shows the
 * before panel. Update switches to the doing panel and starts an async check. Its completion
 * handler starts UpdateAsync and the local folder deletion, and the update completion handler
 * shows the after panel, from which Restart relaunches. The completion handlers unsubscribe
 * themselves, and the window is 475 wide while the doing panel shows.
 */
using System;
using System.ComponentModel;
using System.Deployment.Application;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DradaTra.Helpers;

namespace DradaTra.HelpWindows
{
    /// <summary>
    /// Interaction logic for UpdateWindow.xaml
    /// </summary>
    public partial class UpdateWindow : Window
    {
        /// <summary>
        /// Width restored whenever the doing panel is hidden.
        /// </summary>
        private static readonly double DefaultWidth = 650;

        public UpdateWindow()
        {
            InitializeComponent();

            try
            {
                appUpdate.Check();

                // Outside a network deployment CurrentDeployment throws, and the catch rethrows,
                // so construction fails there.
                ApplicationDeployment ad = ApplicationDeployment.CurrentDeployment;
                // CheckForDetailedUpdate is synchronous, so construction waits for the server.
                // AvailableVersion fills a message split over two lines.
                UpdateCheckInfo info = ad.CheckForDetailedUpdate();
                VersionText.Text = string.Format("Version {0} is available for{1}update", info.AvailableVersion, Environment.NewLine);


                DoingUpdateGrid.Visibility = Visibility.Collapsed;
                BeforeUpdateGrid.Visibility = Visibility.Visible;
                AfterUpdateGrid.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Initialized before the constructor body runs, so Check has an instance.
        /// </summary>
        AppUpdate appUpdate = new AppUpdate();

        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            // Outside a network deployment nothing happens and the before panel stays up.
            if (ApplicationDeployment.IsNetworkDeployed)
            {
                DoingUpdateGrid.Visibility = Visibility.Visible;
                BeforeUpdateGrid.Visibility = Visibility.Collapsed;
                AfterUpdateGrid.Visibility = Visibility.Collapsed;

                ApplicationDeployment ad = ApplicationDeployment.CurrentDeployment;

                //ask for updates
                ad.CheckForUpdateCompleted -= ad_CheckForUpdateCompleted;
                // Removing first keeps repeated clicks from attaching the handler more than once.
                // Removing a handler that is not attached does nothing.
                ad.CheckForUpdateCompleted += new CheckForUpdateCompletedEventHandler(ad_CheckForUpdateCompleted);
                ad.CheckForUpdateAsync();
            }
        }

        private void appUpdate_UpdateProgress(object sender, System.Deployment.Application.DeploymentProgressChangedEventArgs e)
        {
            // Shows kilobytes by integer division. For example, 2,560,000 of 5,120,000 bytes reads
            // "2500K of 5000K".
            UpdateProgress.Text = string.Format("Downloading: {0}. {1:D}K of {2:D}K downloaded.",
                GetProgressString(e.State),
                e.BytesCompleted / 1024, e.BytesTotal / 1024);
        }

        private string GetProgressString(System.Deployment.Application.DeploymentProgressState state)
        {
            // Any state besides the two tested ones reads as deployment manifest.
            return (state == System.Deployment.Application.DeploymentProgressState.DownloadingApplicationFiles) ?
                    "application files" :
                    (state == System.Deployment.Application.DeploymentProgressState.DownloadingApplicationInformation) ?
                    "application manifest" :
                    "deployment manifest";
        }

        private void CancelUpdateButton_Click(object sender, RoutedEventArgs e)
        {
            // Clears the main window's reference to this window before closing. With another owner
            // or none, the window just closes.
            MainWindowView mainWindow = this.Owner as MainWindowView;
            if (mainWindow != null)
            {
                mainWindow.updateWindow = null;
            }
            this.Close();
        }

        private void RestartButton_Click(object sender, RoutedEventArgs e)
        {
            RestartAfterUpdate();
        }

        private void RestartAfterUpdate()
        {
            // Restart launches a new instance, and Shutdown then ends this WPF application.
            System.Windows.Forms.Application.Restart();
            Application.Current.Shutdown();
        }

        private void CancelDoingUpdateButton_Click(object sender, RoutedEventArgs e)
        {
            appUpdate.CancelUpdate();
            // The check or download this window started is cancelled too, so a new start finds
            // the deployment free.
            if (ApplicationDeployment.IsNetworkDeployed)
            {
                ApplicationDeployment.CurrentDeployment.CheckForUpdateAsyncCancel();
                ApplicationDeployment.CurrentDeployment.UpdateAsyncCancel();
            }

            DoingUpdateGrid.Visibility = Visibility.Collapsed;
            BeforeUpdateGrid.Visibility = Visibility.Visible;
            AfterUpdateGrid.Visibility = Visibility.Collapsed;
        }
        #region OLD
        /// <summary>
        /// Unlike UpdateButton_Click, this attaches the completion handler without removing it
        /// first and also subscribes check progress.
        /// </summary>
        private void UpdateApplication()
        {
            if (ApplicationDeployment.IsNetworkDeployed)
            {
                ApplicationDeployment ad = ApplicationDeployment.CurrentDeployment;

                //ask for updates
                ad.CheckForUpdateCompleted += new CheckForUpdateCompletedEventHandler(ad_CheckForUpdateCompleted);

                //progress
                ad.CheckForUpdateProgressChanged += new DeploymentProgressChangedEventHandler(ad_CheckForUpdateProgressChanged);

                ad.CheckForUpdateAsync();
            }
        }


        private void ad_CheckForUpdateProgressChanged(object sender, System.Deployment.Application.DeploymentProgressChangedEventArgs e)
        {
            UpdateProgress.Text = string.Format("Downloading: {0}. {1:D}K of {2:D}K downloaded.",
                GetProgressString(e.State),
                e.BytesCompleted / 1024, e.BytesTotal / 1024);
        }

        long sizeOfUpdate = 0;
        /// <summary>
        /// An error or a cancellation alerts and stops. A mandatory update shows its notice first
        /// and then installs like an optional one. When no update is found, nothing changes and
        /// the progress view stays up.
        /// </summary>
        private void ad_CheckForUpdateCompleted(object sender, System.Deployment.Application.CheckForUpdateCompletedEventArgs e)
        {
            // Detaching here leaves the next UpdateButton_Click subscription as the only one.
            ApplicationDeployment.CurrentDeployment.CheckForUpdateCompleted -= ad_CheckForUpdateCompleted;
            if (e.Error != null)
            {
                AlertBox.Show("Attention", "ERROR: Could not retrieve new version of the application. Reason: \n"
                    + e.Error.Message + "\nPlease report this error to the system administrator.", MessageBoxType.Warning, MessageBoxImage.Warning);
                return;
            }
            if (e.Cancelled == true)
            {
                AlertBox.Show("Attention", "The update was cancelled.", MessageBoxType.Warning, MessageBoxImage.Warning);
                return;
            }
            if (e.UpdateAvailable == true)
            {
                sizeOfUpdate = e.UpdateSizeBytes;

                if (!e.IsUpdateRequired)
                {
                    BeginUpdate();
                }
                else
                {
                    // AlertBox.Show blocks until the notice is dismissed, so installation starts
                    // only afterwards.
                    AlertBox.Show("Attention", "A mandatory update is available for your application. We will install the update now, after which we will save all of your in-progress data and restart your application.", MessageBoxType.Warning, MessageBoxImage.Warning);
                    BeginUpdate();
                }
            }
        }

        private void BeginUpdate()
        {
            ApplicationDeployment ad = ApplicationDeployment.CurrentDeployment;
            // Added without removal here; ad_UpdateCompleted removes both handlers when it runs.
            ad.UpdateCompleted += new AsyncCompletedEventHandler(ad_UpdateCompleted);
            ad.UpdateProgressChanged += ad_UpdateProgressChanged;

            ad.UpdateAsync();

            // The task method contains no await, so the deletion runs synchronously on this
            // thread, right after UpdateAsync is issued and before BeginUpdate returns.
            DeleteLocalMilelixFolderAsync();
        }

        /// <summary>
        /// async void, so the caller cannot await it. Exceptions are caught and logged inside the
        /// task method.
        /// </summary>
        private async void DeleteLocalMilelixFolderAsync()
        {
            await TaskDeleteLocalMilelixFolderAsync();
        }

        private async Task TaskDeleteLocalMilelixFolderAsync()
        {
            try
            {
                VSSetup2Installer.DeleteLocalMilelixFolder();

            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("TaskDeleteLocalMilelixFolderAsync exception", ex);
            }
        }

        private void ad_UpdateProgressChanged(object sender, DeploymentProgressChangedEventArgs e)
        {
            // Shows the whole-number percentage, for example "42%".
            UpdateProgress.Text = e.ProgressPercentage.ToString("0") + "%";
        }

        private void ad_UpdateCompleted(object sender, AsyncCompletedEventArgs e)
        {
            ApplicationDeployment.CurrentDeployment.UpdateCompleted -= ad_UpdateCompleted;
            ApplicationDeployment.CurrentDeployment.UpdateProgressChanged -= ad_UpdateProgressChanged;
            // Cancellation is checked before Error here, the reverse order of the check handler.
            // Neither branch changes the panels.
            if (e.Cancelled == true)
            {
                AlertBox.Show("Attention", "The update of the application's latest version was cancelled.", MessageBoxType.Warning, MessageBoxImage.Warning);
                return;
            }
            if (e.Error != null)
            {
                AlertBox.Show("Attention", "ERROR: Could not install the latest version of the application. Reason: \n"
                    + e.Error.Message + "\nPlease report this error to the system administrator.", MessageBoxType.Warning, MessageBoxImage.Warning);
                return;
            }

            DoingUpdateGrid.Visibility = Visibility.Collapsed;
            BeforeUpdateGrid.Visibility = Visibility.Collapsed;
            AfterUpdateGrid.Visibility = Visibility.Visible;

        }
        #endregion
        /// <summary>
        /// Width follows the doing panel: 475 while it shows, DefaultWidth for the before and after
        /// panels.
        /// </summary>
        private void DoingUpdateGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)(e.NewValue) == true)
            {
                this.Width = 475;
            }
            else
            {
                this.Width = DefaultWidth;
            }
        }
    }
}
