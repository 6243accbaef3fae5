/*
 * Checks for and installs ClickOnce updates of the running application through
 * ApplicationDeployment, and does no update work when a debugger is attached or the app was not
 * network-deployed. Check refreshes CurrentVersionTitle. When the configured number of days has
 * passed since the last check, it also queries the server and stores any newer version in
 * NewVersionTitle. UpdateNow starts the download asynchronously and keeps the deployment in a
 * field so that CancelUpdate can stop it.
 */
using System;
using System.ComponentModel;
using System.Deployment.Application;
using DradaTra.HelpWindows;

namespace DradaTra.Helpers
{
    public class AppUpdate
    {
        /// <summary>
        /// Check sets this to the available version and sets it to null when the check throws;
        /// otherwise it keeps its earlier value.
        /// </summary>
        public string NewVersionTitle;
        public string CurrentVersionTitle;
        /// <summary>
        /// Assigned only once UpdateNow starts a download; until then it is null and CancelUpdate
        /// does nothing.
        /// </summary>
        private ApplicationDeployment ad;
        public AppUpdate()
        {

        }
        /// <summary>
        /// Callers read the outcome from NewVersionTitle and CurrentVersionTitle; the return value
        /// is false on every path.
        /// </summary>
        public bool Check()
        {
            if (System.Diagnostics.Debugger.IsAttached || !ApplicationDeployment.IsNetworkDeployed)
            {
                CurrentVersionTitle = "Developer Version ";
                return false;
            }

            ApplicationDeployment cd = ApplicationDeployment.CurrentDeployment;
            if (CheckForUpdateDue())
            {
                try
                {
                    UpdateCheckInfo info = cd.CheckForDetailedUpdate();
                    if (info.UpdateAvailable)
                    {
                        NewVersionTitle = info.AvailableVersion.ToString();
                        MilelixLogger.LOGGER.Info(" CurrentVersion" + cd.CurrentVersion.ToString() + "ad.CheckForUpdate() Is true");
                    }
                }
                catch (Exception ex)
                {
                    MilelixLogger.LOGGER.ErrorException("Got ad.CheckForDetailedUpdate Exception ", ex);                    
                    NewVersionTitle = null;
                }
            }
            return false;

        }




        bool CheckForUpdateDue()
        {
            bool check = false;
            if (ApplicationDeployment.IsNetworkDeployed)
            {
                ApplicationDeployment cd = ApplicationDeployment.CurrentDeployment;
                CurrentVersionTitle = "Version : " + cd.CurrentVersion.ToString();
                MilelixLogger.LOGGER.Info("CheckForUpdateDue now we have " + CurrentVersionTitle);

                // Counts whole days only. A last check 2.9 days ago gives Days 2, so with
                // UpdateDayToCheck set to 3 no check is due yet.
                var diff = DateTime.Now - cd.TimeOfLastUpdateCheck;
                if (diff.Days >= DradaTra.Properties.Settings.Default.UpdateDayToCheck)
                {
                    check = true;
                }
            }
            return check;
        }
        public bool UpdateNow()
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                return false;
            }

            if (!ApplicationDeployment.IsNetworkDeployed)
            {
                return false;
            }

            // This synchronous check runs outside the try, so its exceptions reach the caller. A
            // true result here means an update was found, and the method returns true even if
            // starting it then fails and shows an alert.
            if (ApplicationDeployment.CurrentDeployment.CheckForUpdate())
            {
                try
                {
                    ad = ApplicationDeployment.CurrentDeployment;
                    // Adds the handlers that are attached to this class's events at this moment,
                    // so subscribe before calling UpdateNow; those handlers receive the deployment
                    // as sender.
                    ad.UpdateCompleted += UpdateCompleted;
                    ad.UpdateProgressChanged += UpdateProgress;
                    // Returns at once; completion and progress arrive later through the handlers
                    // wired above.
                    ad.UpdateAsync();
                }
                catch (DeploymentDownloadException dde)
                {
                    AlertBox.Show("Attention", "Cannot install the latest version of the application. Either the deployment server is unavailable, or your network connection is down. \n\nPlease check your network connection, or try again later. Error: " + dde.Message, MessageBoxType.Warning, MessageBoxImage.Warning);
                }
                catch (TrustNotGrantedException tnge)
                {
                    AlertBox.Show("Attention", "The application cannot be updated. The system did not grant the application the appropriate level of trust. Please contact your system administrator or help desk for further troubleshooting. Error: " + tnge.Message, MessageBoxType.Warning, MessageBoxImage.Warning);
                }
                return true;
            }
            return false;
        }

        private void appDeploy_UpdateCompleted(object sender, CheckForUpdateCompletedEventArgs e)
        {
            OnUpdateCompleted(e);
        }

        public event AsyncCompletedEventHandler UpdateCompleted;
        public event DeploymentProgressChangedEventHandler UpdateProgress;

        protected internal virtual void OnUpdateCompleted(AsyncCompletedEventArgs e)
        {
            UpdateCompleted?.Invoke(this, e);
        }
        protected internal virtual void OnUpdateProgress(DeploymentProgressChangedEventArgs e)
        {
            UpdateProgress?.Invoke(this, e);
        }

        internal void CancelUpdate()
        {
            ad?.UpdateAsyncCancel();
        }
    }
}
