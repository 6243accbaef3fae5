/*
 * Signs the user in through MSAL, handles crashes by relaunching, and keeps one running instance
 * per process name. The constructor builds the shared MSAL client and attaches token cache
 * serialization. It also installs a last-chance handler that logs the failure, starts this
 * executable again with "crash" and exits. OnStartup may remove this program's auto-run registry
 * entry on first entry for users whose domain is not in StartUpDomains. It then settles other
 * instances with the same process name: "restart" and "crash" kill them without asking, otherwise
 * the user chooses to kill them, cancel, or bring them forward and kill this process.
 */
using Microsoft.Identity.Client;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using DradaTra.Helpers;
using MessageBoxResult = DradaTra.HelpWindows.MessageBoxResult;

namespace DradaTra
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static string ClientId = "<client-id>";
        /// <summary>
        /// "common" lets the Azure public cloud authority accept both organizational and personal
        /// accounts instead of a single tenant.
        /// </summary>
        public static string Tenant = "common";

        private static IPublicClientApplication _clientApp;

        public App()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            // The third argument turns on authority validation.
            _clientApp = PublicClientApplicationBuilder.Create(ClientId)
              .WithAuthority(AzureCloudInstance.AzurePublic, Tenant, true)
              .Build();
            // This runs right after Build, so the cache hooks are in place before any caller can
            // reach PublicClientApp.
            TokenCacheHelper.EnableSerialization(_clientApp.UserTokenCache);
        }

        /// <summary>
        /// Setting this replaces the client, and this class does not enable cache serialization on
        /// the new instance.
        /// </summary>
        public static IPublicClientApplication PublicClientApp { get => _clientApp; set => _clientApp = value; }

        /// <summary>
        /// Last-chance handler. It logs what it can, starts this program again with "crash", then exits
        /// the process. Exit(0) runs even if the relaunch failed.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Logging has its own try so that a failure while logging cannot stop the relaunch
            // below.
            try
            {

                MilelixLogger.LOGGER.Error("Global unhandler exception occurred CurrentDomain start, hope for more info");

                // ExceptionObject is not always an Exception, so the cast can yield null.
                var exception = e.ExceptionObject as Exception;

                if (exception == null)
                {
                    MilelixLogger.LOGGER.Error("CurrentDomain_UnhandledException => Exeption object is null");
                }
                else
                {
                    if (string.IsNullOrEmpty(exception.StackTrace))
                        MilelixLogger.LOGGER.Error("CurrentDomain_UnhandledException => Exeption stackTrace  is null");
                    if (string.IsNullOrEmpty(exception.Message))
                        MilelixLogger.LOGGER.Error("CurrentDomain_UnhandledException => Exeption message  is null");
                    if (exception.InnerException == null)
                        MilelixLogger.LOGGER.Error("CurrentDomain_UnhandledException => Exeption innerException  is null");

                    MilelixLogger.LOGGER.FatalException("Global unhandler exception info", exception);
                }
            }
            catch (Exception ex1)
            {
                MilelixLogger.LOGGER.ErrorException("Global unhandler Log Error Exception ", ex1);
            }

            try
            {
                // The new process gets "crash" as its first argument; OnStartup then waits 3 s and
                // kills every other process with this name, including this one if it has not
                // exited yet.
                var app = new System.Diagnostics.ProcessStartInfo();
                app.FileName = System.Reflection.Assembly.GetExecutingAssembly().Location;
                app.Arguments = "crash";
                MilelixLogger.LOGGER.Error("Global unhandler try to restart File:" + app.FileName);
                System.Diagnostics.Process.Start(app);

                // The pause gives the child time to start before Environment.Exit ends this
                // process.
                System.Threading.Thread.Sleep(500);
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("Global unhandler restart fail", ex);
            }
            // This line is written on both paths, including after a failed restart.
            MilelixLogger.LOGGER.Error("Global unhandler restart OK Good Luck Next RUn");

            Environment.Exit(0);
        }

        public static string AssemblyDirectory
        {
            get
            {
                string codeBase = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }


        /// <summary>
        /// Only logs; e.Handled is left as it is.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            MilelixLogger.LOGGER.ErrorException("Global unhandler exception occured App_Dispatcher", e.Exception);
        }
        protected override void OnStartup(StartupEventArgs e)
        {
            // Under the default mode, closing the AlertBox below (the only window at that point)
            // would end the application. With explicit shutdown it stays alive until Shutdown is
            // called.
            Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            string username;
            try
            {
                // A null principal name becomes "". A lookup failure, such as a machine outside a
                // domain, also leaves username as "" and is logged.
                username = System.DirectoryServices.AccountManagement.UserPrincipal.Current.UserPrincipalName ?? "";
            }
            catch (Exception ex)
            {
                username = "";
                MilelixLogger.LOGGER.Error("SOFTLOG: OnStartup Registry Error: " + ex.Message);
            }
            try
            {
                MilelixLogger.LOGGER.Error("SOFTCHECK: first =  " + DradaTra.Properties.Settings.Default.FirstEntry);
                // The Run entry is removed only while FirstEntry is set and the user's domain is
                // not one of StartUpDomains.
                if (DradaTra.Properties.Settings.Default.FirstEntry && !Enumerable.ToList(Enumerable.Cast<string>(DradaTra.Properties.Settings.Default.StartUpDomains)).Contains(SamlHelper.GetDomain(username)))
                {
                    // If the key or value is missing, OpenSubKey returns null or DeleteValue
                    // throws. Either way the catch below logs it, FirstEntry stays true, and the
                    // check repeats on the next start.
                    Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
                    var thisprocess = System.Reflection.Assembly.GetExecutingAssembly();
                    rk.DeleteValue(thisprocess.GetName().Name);
                    // Only the in-memory setting changes; this method does not call Save.
                    DradaTra.Properties.Settings.Default.FirstEntry = false;
                    MilelixLogger.LOGGER.Info("SOFTLOG FIRST ENTRY ASEMBLY LOCATION - - - - " + thisprocess.Location);
                }
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.Error("SOFTLOG: OnStartup Registry Error: " + ex.Message);
            }


            MilelixLogger.LOGGER.Info("app starting ...  ");

            var restart = false;
            // Only the first argument counts, and case is ignored, so "Crash" and "crash" act the
            // same.
            if (e.Args.Length > 0)
            {
                MilelixLogger.LOGGER.Info("app starting with e.Args.Length > 0  ...:" + e.Args[0].ToLower());
                if (e.Args[0].ToLower() == "restart") restart = true;
                if (e.Args[0].ToLower() == "crash")
                {
                    // The crashing process sleeps 500 ms and then exits, so waiting 3 s usually
                    // lets it finish before the kill loop runs.
                    System.Threading.Thread.Sleep(3000);
                    restart = true;
                }
            }

            Process thisProc = Process.GetCurrentProcess();
            // Matching is by process name only, so the list includes this process; a count of 1
            // means no other instance.
            var list = Enumerable.ToList<Process>(Enumerable.Where<Process>(Process.GetProcesses(), p => p.ProcessName == thisProc.ProcessName));

            if (restart)
            {
                MilelixLogger.LOGGER.Trace("RestartRequest Killing Machine ...");
                foreach (var process in list)
                {
                    if (thisProc.Id != process.Id)
                    {
                        MilelixLogger.LOGGER.Trace(" Killing Machine1 Kill  " + (process.Id).ToString());
                        ProcessUtilities.KillProcessTree(process);
                    }
                }
            }
            else
            {
                // Waiting 2 s and counting again keeps an instance that is already shutting down
                // from triggering the prompt.
                if (list.Count > 1 && restart == false)
                {
                    System.Threading.Thread.Sleep(2000);
                    list = Enumerable.ToList<Process>(Enumerable.Where<Process>(Process.GetProcesses(), p => p.ProcessName == thisProc.ProcessName));
                }
                if (list.Count > 1)
                {
                    var dialogResult = DradaTra.HelpWindows.AlertBox.Show("SoftPhone is " + System.Environment.NewLine + "already running", "Another instance of Milelix " + System.Environment.NewLine + "SoftPhone is already running.",
                        DradaTra.HelpWindows.MessageBoxType.ConfirmationWithYesNoCancel, DradaTra.HelpWindows.MessageBoxImage.IsAlreadyRunning);
                    // Yes kills the other instances and this one carries on. Cancel leaves the
                    // method at once. Any other answer brings the other instances forward and ends
                    // this one.
                    if (dialogResult == MessageBoxResult.Yes)
                    {
                        foreach (var process in list)
                        {
                            if (thisProc.Id != process.Id)
                            {
                                MilelixLogger.LOGGER.Trace("Killing Machine2 Kill  " + (process.Id).ToString());
                                ProcessUtilities.KillProcessTree(process);
                            }
                        }
                    }
                    else
                    {
                        if (dialogResult == MessageBoxResult.Cancel)
                        {
                            return;
                        }
                        else
                        {
                            foreach (var process in list)
                            {
                                if (thisProc.Id != process.Id)
                                {
                                    ProcessUtilities.SetForegroundWindow(process.MainWindowHandle);
                                    ProcessUtilities.SetProcWindowPos(process.MainWindowHandle);
                                    ProcessUtilities.ShowWindow(process.MainWindowHandle);
                                }
                            }
                            MilelixLogger.LOGGER.Trace("Kill myself, Let anothr one live today ..." + thisProc.Id.ToString());
                            // Killing its own process tree ends this process, so nothing after
                            // this call runs.
                            ProcessUtilities.KillProcessTree(thisProc);
                        }
                    }
                }
            }
        }
    }
}
