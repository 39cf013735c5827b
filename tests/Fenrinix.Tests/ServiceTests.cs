/*
 * These tests drive a live test server through the program's own service, FTP, dialog and
 * controller classes. Each test that needs an account makes a fresh one under a random name, so
 * runs never collide on usernames. Admin posts test-only actions such as marking an order paid,
 * which the order tests need between packaging and the FTP upload. Nested subclasses reach members
 * of Uploader, UpdateController and BackgroundsBrowserDialog that are not public, and RunJob runs
 * their progress handlers directly. Temporary files and folders are removed in finally blocks.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Fenrinix.Core;
using Fenrinix.Core.Generators;
using Fenrinix.Core.Net;
using Fenrinix.Gui.Controllers;
using Fenrinix.Gui.Dialogs;
using Xunit;

namespace Fenrinix.Tests
{
    /// <summary>
    /// The web service and FTP jobs against the server of stubs/server (started by .ci/run), at
    /// the address of the shipped setting Global.WebService.URL.
    /// </summary>
    public class ServiceTests
    {
        /// <summary>
        /// A single generator serves the whole class; Random is not thread-safe, so RandomName
        /// locks it.
        /// </summary>
        private static readonly Random random = new Random();

        /// <summary>
        /// Read on every access rather than cached, so it always follows the current preferences.
        /// </summary>
        private static WebService Service
        {
            get { return Preferences.Current.WebService; }
        }

        /// <summary>
        /// Calls one of the server's test actions (payment, coupon codes), which the program never
        /// sends.
        /// </summary>
        private static string Admin(string action, NameValueCollection form)
        {
            // UploadValues posts the form URL-encoded and returns the response body as bytes,
            // decoded here as UTF-8. The action is appended after '?', so the setting must be a
            // URL that has no query of its own.
            using (WebClient client = new WebClient())
                return Encoding.UTF8.GetString(client.UploadValues(Preferences.Current["Global.WebService.URL"] + "?action=" + action, form));
        }

        /// <summary>
        /// Appends ten random lowercase letters, so "t" becomes an eleven-character name; with
        /// 26^10 possible suffixes, names from earlier runs on the same server are not repeated in
        /// practice.
        /// </summary>
        private static string RandomName(string prefix)
        {
            lock (random)
            {
                // Next(26) returns 0 to 25 because its bound is exclusive, so each character is
                // one of 'a' to 'z'.
                for (int i = 0; i < 10; i++)
                    prefix += (char)('a' + random.Next(26));
            }
            return prefix;
        }

        private static WebUser NewUser(string email)
        {
            // Every account gets the same details and only the e-mail varies, which lets a test
            // send a malformed address alone.
            return new WebUser("Tõnis", "Tamm", "372", "5551234", email, "ee", "Harju", "Tallinn", "Pikk", "1", "2", "10111", "ring the bell", "1");
        }

        /// <summary>
        /// A new account, made as UserEditorDialog makes it.
        /// </summary>
        private static WebCredential NewAccount()
        {
            // The username is new on each call, so creation returns OK even on a server that keeps
            // accounts from earlier runs.
            WebCredential credential = new WebCredential(RandomName("t"), "secret", true);
            Assert.Equal(WebUserResult.OK, Service.CreateUser(credential, NewUser("tonis@example.com")));
            return credential;
        }

        /// <summary>
        /// Assert.Throws passes only when exactly WebServiceException is thrown, not a derived
        /// type, and the returned Code lets tests compare the server's fault kinds.
        /// </summary>
        private static WebServiceExceptionCode Fault(Action call)
        {
            return Assert.Throws<WebServiceException>(call).Code;
        }

        /// <summary>
        /// Runs the handler of a progress dialog's job without showing it; a failing job's
        /// WaitUntilDone returns at once and its text is kept.
        /// </summary>
        private static string RunJob(Action<ProgressDialog> job)
        {
            // The dialog is created without an owner and never shown.
            using (ProgressDialog dialog = ProgressDialog.CreateIndefiniteCancelable(null))
            {
                // Cleared first, so the returned text can only come from the job.
                dialog.InfoText = "";
                dialog.DialogResult = DialogResult.Abort;
                // The job runs on the calling thread, so once it returns, InfoText holds the last
                // message the handler set, or stays empty if it set none.
                job(dialog);
                return dialog.InfoText;
            }
        }

        private class OrderPackager : Uploader
        {
            public static WebUpload Package(Order order, WebCredential credential, out string message)
            {
                // Callers treat a null Upload as failure and report the dialog text as the reason.
                State state = new State(credential, order);
                message = RunJob(dialog => OnProgress(dialog, state));
                return state.Upload;
            }
        }

        private class ProductsUpdater : UpdateController
        {
            public ProductsUpdater() : base(null) { }

            public WebProducts Update(out WebManifest manifest, out string message)
            {
                // A fresh state that the handler fills with the manifest and the products.
                State state = new State();
                message = RunJob(dialog => OnProgress(dialog, state));
                manifest = state.Manifest;
                return state.Products;
            }
        }

        /// <summary>Ticks every listed background and presses OK.</summary>
        private class BackgroundsBrowser : BackgroundsBrowserDialog
        {
            public void DownloadAll()
            {
                // Calls the same handlers the buttons run, passing the dialog itself as the
                // sender.
                OnSelectAllClick(this, EventArgs.Empty);
                OnOkClick(this, EventArgs.Empty);
            }
        }

        [Fact]
        public void AccountIsCreatedAndLogsInAndAWrongPasswordIsRefused()
        {
            WebCredential credential = NewAccount();

            WebUser user = Service.GetUser(credential);
            Assert.Equal("Tõnis", user.FirstName);
            Assert.Equal("5551234", user.Phone);
            Assert.Equal("ee", user.Country);
            // A wrong password makes GetUser throw with InvalidCredential, while CreateUser
            // reports its problems as WebUserResult values.
            Assert.Equal(WebServiceExceptionCode.InvalidCredential, Fault(() => Service.GetUser(new WebCredential(credential.Username, "wrong", true))));
            // The name is taken now; a bad e-mail is named as such.
            Assert.Equal(WebUserResult.InvalidUsername, Service.CreateUser(credential, NewUser("tonis@example.com")));
            // A fresh name ensures that the missing '@' is the only fault.
            Assert.Equal(WebUserResult.InvalidEmail, Service.CreateUser(new WebCredential(RandomName("t"), "secret", true), NewUser("tonis.example.com")));
        }

        [Fact]
        public void AccountEditChangesThePassword()
        {
            WebCredential credential = NewAccount();

            // The new password goes in as the Password of a credential built from the plain text;
            // the plain text then logs in below.
            Assert.Equal(WebUserResult.OK, Service.UpdateUser(credential, NewUser("new@example.com"), new WebCredential("newer").Password));
            // The old password is refused once the change is made.
            Assert.Equal(WebServiceExceptionCode.InvalidCredential, Fault(() => Service.GetUser(credential)));
            Assert.Equal("new@example.com", Service.GetUser(new WebCredential(credential.Username, "newer", true)).Email);
        }

        [Fact]
        public void CouponCodeIsChecked()
        {
            WebCredential credential = NewAccount();
            string name = RandomName("C").ToUpper();
            // The amount comes back unchanged as Amount, and "%" as the currency makes the code a
            // percentage one.
            Admin("test_create_code", new NameValueCollection { { "code", name }, { "amount", "1500" }, { "currency", "%" } });

            WebCode code = Service.GetCode(credential, name);
            Assert.Equal(name, code.ID);
            Assert.Equal(WebCodeStatus.Valid, code.Status);
            Assert.Equal(1500, code.Amount);
            Assert.True(code.IsPercentage);
            // An unknown code is a thrown InvalidData fault, not a WebCodeStatus.
            Assert.Equal(WebServiceExceptionCode.InvalidData, Fault(() => Service.GetCode(credential, name + "X")));
        }

        [Fact]
        public void ProductsAreUpdatedAndNoNewerVersionIsOffered()
        {
            WebManifest manifest;
            string message;
            WebProducts products = new ProductsUpdater().Update(out manifest, out message);

            // The message argument shows the dialog's text if the update failed.
            Assert.True(products != null, message);
            // The server serves the same product list that ships as "@Products", so the counts
            // match.
            Assert.Equal(WebProducts.FromFile("@Products").Count, products.Count);
            // The server's manifest is not newer than the running program, so no update is
            // offered.
            Assert.False(manifest.IsNewer);
        }

        [Fact]
        public void OrderIsRegisteredPaidUploadedAndCompleted()
        {
            WebCredential credential = NewAccount();
            // A saved postcard and a gift card in the basket, added as the editor and the start
            // page add them.
            Document document = new PostcardGenerator().CreateDocument(Preferences.Current.Layouts);
            // The document is opened before it is saved, and the result of ToFile is checked.
            Assert.True(document.Open());
            document.Location = Path.Combine(Path.GetTempPath(), RandomName("card") + ".ord");
            Assert.True(document.ToFile(DocumentCompression.None, null));
            Order order = new Order();
            order.Drop(document);
            order.Add(new Order.DataItem(10));

            string message;
            // Packaging registers the order on the server, which gives the order its ID and lists
            // its channels.
            WebUpload upload = OrderPackager.Package(order, credential, out message);
            // Deleted before the assertions, so a failing one does not leave the card behind.
            File.Delete(document.Location);
            Assert.True(upload != null, message);
            Assert.Equal(WebUploadState.WaitingForCash, upload.State);
            Assert.NotEmpty(upload.Channels);
            // Unpaid: the server has no file to take yet.
            Assert.Equal(WebServiceExceptionCode.InvalidData, Fault(() => Service.DeleteUpload(credential, order.ID)));

            // Only after this test action does the state move on from WaitingForCash to
            // WaitingForFile.
            Admin("test_mark_paid", new NameValueCollection { { "id", order.ID } });
            upload = Service.GetUpload(credential, order.ID);
            Assert.Equal(WebUploadState.WaitingForFile, upload.State);

            // The steps of UploadDialog.
            string package = Preferences.LocationFromID(order.ID);
            try
            {
                using (FtpClient client = new FtpClient(upload.FtpInfo))
                {
                    // The handler returns true at every block, so the whole file goes to Path1.
                    Assert.True(client.UploadFile(upload.Path1, package, true, (offset, length) => true));
                    // The rename to Path2 follows the complete upload, as in the dialog.
                    Assert.True(client.RenameFile(upload.Path1, upload.Path2));
                }
                // The package name without its extension identifies the order, and this call turns
                // the state to Completed; before payment the same call failed with InvalidData.
                Assert.True(Service.DeleteUpload(credential, Path.GetFileNameWithoutExtension(package)));
                Assert.Equal(WebUploadState.Completed, Service.GetUpload(credential, order.ID).State);
            }
            finally
            {
                // The local package that packaging wrote under the order's ID.
                File.Delete(package);
            }
        }

        [Fact]
        public void PausedUploadResumesWhereItStopped()
        {
            WebCredential credential = NewAccount();
            Order order = new Order();
            order.Add(new Order.DataItem(25));
            string message;
            Assert.True(OrderPackager.Package(order, credential, out message) != null, message);
            Admin("test_mark_paid", new NameValueCollection { { "id", order.ID } });
            WebUpload upload = Service.GetUpload(credential, order.ID);

            // 5000 random bytes, enough for several blocks.
            string file = Path.GetTempFileName();
            byte[] data = new byte[5000];
            random.NextBytes(data);
            File.WriteAllBytes(file, data);
            try
            {
                using (FtpClient client = new FtpClient(upload.FtpInfo))
                {
                    // Pause after the second block, as UploadDialog's progress handler does.
                    Assert.False(client.UploadFile(upload.Path1, file, true, (offset, length) => offset < 1024));
                    // Logging out makes the resume start a new session, as after a real pause.
                    client.Logout();
                    long start = -1;
                    // Records only the first offset the resumed upload reports.
                    FtpClientProgressHandler resume = (offset, length) => { if (start < 0) start = offset; return true; };
                    Assert.True(client.UploadFile(upload.Path1, file, true, resume));
                    // The resumed upload skips the 1024 bytes already stored.
                    Assert.Equal(1024, start);
                    // A further resume starts at the end: every byte arrived.
                    start = -1;
                    Assert.True(client.UploadFile(upload.Path1, file, true, resume));
                    // start equals 5000, so nothing is sent again.
                    Assert.Equal(data.Length, start);
                }
            }
            finally
            {
                File.Delete(file);
                // The package that packaging wrote for this order.
                File.Delete(Preferences.LocationFromID(order.ID));
            }
        }

        [Fact]
        public void RemoteOrnamentIsListedAndDownloaded()
        {
            // The steps of ResourcesBrowserDialog's load and download.
            FtpClient client = new FtpClient(Preferences.Locations.RemoteOrnaments);
            Assert.True(client.Login());
            // Lists every name in the remote folder; null would mean the listing failed.
            string[] files = client.FileList(client.Info.Path, "*");
            // The connection is closed between listing and download, as in the dialog.
            client.Logout();
            Assert.NotNull(files);
            Assert.NotEmpty(files[0]);

            // A random subfolder keeps the download apart from other files, and the finally block
            // removes that subfolder with everything in it.
            string local = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), files[0]);
            try
            {
                Assert.True(client.Login());
                Assert.True(client.DownloadFile(client.Info.Path + '/' + files[0], local));
                client.Logout();
                byte[] png = File.ReadAllBytes(local);
                // The first four bytes of the PNG signature.
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, new[] { png[0], png[1], png[2], png[3] });
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(local), true);
            }
        }

        [Fact]
        public void RemoteBackgroundIsListedAndDownloaded()
        {
            // Downloads land in the user's pictures, here a new folder; the program's list of the
            // user's backgrounds is made before, at the real one.
            Assert.NotNull(Preferences.Current.Backgrounds);
            string pictures = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // Kept for restoring; if it was unset, setting it back to null removes it again.
            string saved = Environment.GetEnvironmentVariable("XDG_PICTURES_DIR");
            // From here on, the user's backgrounds resolve under the new temporary folder, which
            // is read back below.
            Environment.SetEnvironmentVariable("XDG_PICTURES_DIR", pictures);
            try
            {
                string[] listed;
                using (BackgroundsBrowser dialog = new BackgroundsBrowser())
                {
                    // Read before DownloadAll, which ticks and fetches every entry.
                    listed = dialog.Locations;
                    dialog.DownloadAll();
                }
                Assert.NotEmpty(listed);
                string[] files = Directory.GetFiles(Preferences.Locations.UserBackgrounds, "*", SearchOption.AllDirectories);
                // Each listed name must arrive, compared in order.
                Assert.Equal(listed.Select(Path.GetFileName), files.Select(Path.GetFileName));
                byte[] bmp = File.ReadAllBytes(files[0]);
                // BMP files start with "BM".
                Assert.Equal(new[] { (byte)'B', (byte)'M' }, new[] { bmp[0], bmp[1] });
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_PICTURES_DIR", saved);
                // The folder may not exist if nothing was downloaded.
                if (Directory.Exists(pictures))
                    Directory.Delete(pictures, true);
            }
        }
    }
}
