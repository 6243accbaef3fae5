/*
 * Setup installer class that deletes the per-user %LocalAppData%\Milelix folder on both install
 * and uninstall. Any error during the deletion is swallowed, and the base Install or Uninstall
 * always runs in finally, so a failed deletion never stops setup. The components container is
 * created in InitializeComponent and released in Dispose.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;

namespace DradaTra
{
    /// <summary>
    /// RunInstaller(true) lets setup tools find and run this class as an installer.
    /// </summary>
    [RunInstaller(true)]
    public class VSSetup2Installer : Installer
    {
        private System.ComponentModel.IContainer components = null;

        public VSSetup2Installer()
            : base()
        {
            InitializeComponent();
        }

        protected override void OnBeforeInstall(IDictionary savedState)
        {
            base.OnBeforeInstall(savedState);
        }

        public override void Install(System.Collections.IDictionary stateSaver)
        {
            try
            {
                // A failure here, for example a file in use, is ignored so that installation
                // continues.
                DeleteLocalMilelixFolder();
            }
            catch (Exception ex1)
            {

            }
            finally
            {
                base.Install(stateSaver);
            }
        }

        public override void Uninstall(System.Collections.IDictionary savedState)
        {
            try
            {
                // Same as Install: deletion errors are ignored and the base uninstall still runs.
                DeleteLocalMilelixFolder();
            }
            catch (Exception ex)
            {

            }
            finally
            {
                base.Uninstall(savedState);
            }
        }

        /// <summary>
        /// Deletes %LocalAppData%\Milelix and everything in it. Nothing happens if the folder is
        /// absent.
        /// </summary>
        protected internal static void DeleteLocalMilelixFolder()
        {
            // LocalApplicationData is resolved for the account running the installer process.
            string localMilelixFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Milelix");
            DirectoryInfo info = new DirectoryInfo(localMilelixFolder);
            // Delete(true) removes the folder recursively; a locked file makes it throw to the
            // caller.
            if (info.Exists) info.Delete(true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Creates an empty container; nothing is added to it in this class.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
