using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using Fenrinix.Core.Net;
using Fenrinix.Core.Utils;
using Fenrinix.Gui.Dialogs;

namespace Fenrinix.Gui
{
    /// <summary>
    /// Program updates from the web service. The start-up check keeps a newer manifest in
    /// MainWindow.Manifest, which is offered at exit. An update downloads the manifest's parts from
    /// beside the web service, checks their MD5 checksums and writes them over the program's
    /// files. A manual update opens the manifest's link instead.
    /// </summary>
    public static class AutoUpdate
    {
        /// <summary>
        /// True for an elevated administrator on Windows Vista or later; false off Windows.
        /// </summary>
        public static bool IsVistaAdmin
        {
            get
            {
                if (Environment.OSVersion.Platform != PlatformID.Win32NT || Environment.OSVersion.Version.Major < 6)
                    return false;
                return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        public static bool Confirm(WebManifest manifest)
        {
            return Confirm(manifest, true);
        }

        /// <summary>
        /// Asks whether to update now, with the manifest's message in the user's language (else
        /// English). A manifest that is not newer asks nothing and gives false; the user is told
        /// so only when reportCurrent is set.
        /// </summary>
        public static bool Confirm(WebManifest manifest, bool reportCurrent)
        {
            if (!IsPending(manifest))
            {
                if (reportCurrent)
                    AlertDialog.Show(Localized.String["NoUpdatesDialog.Message"], Localized.String["NoUpdatesDialog.Title"], MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }

            string message;
            if (!manifest.Messages.TryGetValue(Localized.Culture.TwoLetterISOLanguageName, out message) && !manifest.Messages.TryGetValue("en", out message))
                message = string.Empty;

            return AlertDialog.Show(string.Format(Localized.String["UpdateDialog.Message"], manifest.Version, message), Localized.String["UpdateDialog.Title"], MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        /// <summary>
        /// Updates and, when the new files are in place, restarts the program on them.
        /// </summary>
        public static void Run(WebManifest manifest)
        {
            if (Update(manifest))
                Application.Restart();
        }

        /// <summary>
        /// Offers the pending update while the program closes; the new files take effect at the
        /// next start.
        /// </summary>
        public static void Show(WebManifest manifest)
        {
            if (Confirm(manifest, false))
                Update(manifest);
        }

        /// <summary>
        /// Records the time of the check and asks for the manifest in the background, so a slow
        /// service does not hold up the start. Failures are only logged.
        /// </summary>
        public static void CheckForUpdates()
        {
            Preferences.Current.LastUpdate = DateTime.UtcNow;
            ThreadPool.QueueUserWorkItem(delegate(object state)
            {
                try
                {
                    WebManifest manifest = Preferences.Current.WebService.GetManifest();
                    if (manifest != null && IsPending(manifest))
                        MainWindow.Manifest = manifest;
                }
                catch (Exception e) { Log.Warning(e); }
            });
        }

        /// <summary>
        /// Lets the Users group modify the file, so a later update needs no administrator. Off
        /// Windows, or for a missing file, there is nothing to fix.
        /// </summary>
        public static void FixPermissions(string file)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT || !File.Exists(file))
                return;

            FileSecurity security = File.GetAccessControl(file);
            security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), FileSystemRights.Modify, AccessControlType.Allow));
            File.SetAccessControl(file, security);
        }

        private static bool IsPending(WebManifest manifest)
        {
            return manifest.IsNewer || manifest.IsManualUpdate;
        }

        /// <summary>
        /// Downloads every part into a temporary folder (removed with the others at exit) under a
        /// progress dialog, then copies them beside the program. Nothing is copied unless all
        /// parts arrived with the right checksum.
        /// </summary>
        private static bool Update(WebManifest manifest)
        {
            if (manifest.IsManualUpdate && !String.IsNullOrEmpty(manifest.Revlink))
            {
                Process.Start(manifest.Revlink);
                return false;
            }

            string folder = Resource.CreateDirectory();
            bool downloaded = false;

            using (ProgressDialog dialog = ProgressDialog.CreateCancelable(delegate(ProgressDialog d, object context) { downloaded = Download(d, manifest, folder); }))
            {
                dialog.InfoText = Localized.String["UpdateInProgress.Info"];
                dialog.InfoImage = ProgressDialog.GenericImage;
                dialog.Run();
            }

            try
            {
                if (downloaded)
                {
                    foreach (WebPart part in manifest.Parts)
                    {
                        string target = Path.Combine(Preferences.AppFolder, part.LocalFile);
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        File.Copy(Path.Combine(folder, part.LocalFile), target, true);
                    }
                    MainWindow.Manifest = null;
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                AlertDialog.Show(Localized.String["UpdateFailed.Info"], Localized.String["Update.Action"], MessageBoxButtons.OK, MessageBoxIcon.Error);
                downloaded = false;
            }
            return downloaded;
        }

        /// <summary>
        /// Runs on the progress dialog's worker. A part's remote name is taken relative to the web
        /// service URL, so "parts/a.dll" beside "http://host/ws/index.php" is
        /// "http://host/ws/parts/a.dll". A failure keeps the dialog open with its message.
        /// </summary>
        private static bool Download(ProgressDialog dialog, WebManifest manifest, string folder)
        {
            try
            {
                Uri service = new Uri(Preferences.Current.WebService.Url);
                using (WebClient client = new WebClient())
                {
                    for (int i = 0; i < manifest.Parts.Length && !dialog.IsCancelled; i++)
                    {
                        WebPart part = manifest.Parts[i];
                        string file = Path.Combine(folder, part.LocalFile);

                        Directory.CreateDirectory(Path.GetDirectoryName(file));
                        client.DownloadFile(new Uri(service, part.RemoteFile), file);
                        if (!String.Equals(Checksum.Md5.Compute(new FileInfo(file)), part.Checksum, StringComparison.OrdinalIgnoreCase))
                            throw new InvalidDataException("Checksum mismatch: " + part.RemoteFile);
                        dialog.InfoStatus = (i + 1) * 100 / manifest.Parts.Length;
                    }
                }
                return !dialog.IsCancelled;
            }
            catch (Exception e)
            {
                Log.Error(e);
                dialog.InfoText = Localized.String["UpdateFailed.Info"];
                dialog.WaitUntilDone();
                return false;
            }
        }
    }
}
