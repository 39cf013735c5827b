/*
 * Shows an order's payment channels as a grid of clickable images and, once the order is paid,
 * hands it to an UploadDialog. Clicking or copying a channel link starts a BackgroundWorker that
 * polls the web service every three seconds through a State object shared between the UI thread
 * and the worker. When a poll sees the order leave WaitingForCash and reach WaitingForFile, the
 * completion handler brings the dialog forward and runs the send path. The send path opens the
 * upload dialog and, on success, removes the stored order through Preferences.DeleteOrder. The
 * slock flag keeps the save and send paths from overlapping, and closing the form cancels any
 * running poll.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Fenrinix.Gui;
using Fenrinix.Gui.Views;
using Fenrinix.Core;
using Fenrinix.Core.Utils;
using Fenrinix.Core.Net;
using Fenrinix.Gui.Dialogs;

namespace Fenrinix.Gui.Dialogs
{
    public class OrderDialog : Form
    {
        /// <summary>
        /// Credential and ID are copied into every State, so each web-service call is made for this
        /// order and user.
        /// </summary>
        public readonly WebCredential Credential;
        public readonly string ID;
        /// <summary>
        /// Current copy of the order. It is replaced by the polled result when the tracker finishes
        /// and by an Uploaded copy after a successful upload.
        /// </summary>
        protected WebUpload upload;
        /// <summary>
        /// The one running poll, or null. StartTracker starts a new worker only while this is null,
        /// and OnClosing clears it after cancelling the poll.
        /// </summary>
        protected State tracker;
        /// <summary>
        /// Set while the save or send path runs, so a second click or the tracker callback cannot
        /// start the other path at the same time. Both paths reset it before returning.
        /// </summary>
        protected bool slock;

        public OrderDialog(string id, WebCredential credential, WebUpload upload)
            : base()
        {
            ID = id;
            Credential = credential;
            this.upload = upload;
            tracker = null;
            slock = false;

            Label messageBoxHint = new Label();
            Button cancelButton, saveButton, sendButton;
            GroupBox channelBox;
            int rows, cols, cs;

            messageBoxHint.Location = new Point(12, 9);
            messageBoxHint.Size = new Size(386, 110);
            messageBoxHint.TabIndex = 4;
            messageBoxHint.Text = Localized.String["OrderDialog.Message", true];

            // Channels are laid out four per row, and every row after the first adds 37 pixels
            // (cs) to the group box, the button row and the client height. Example: 6 channels
            // give rows = ceil(6/4) = 2 and cs = 37, so the box is 101 high, the buttons sit at y
            // 229 and the client area is 262 high.
            cols = 4;
            rows = (int)Math.Ceiling((double)upload.Channels.Length / (double)cols);
            cs = (rows - 1) * 37;

            channelBox = new GroupBox();
            channelBox.SuspendLayout();
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    // Slot index is row-major, so a channel without an Image still takes its slot
                    // and leaves a gap in the grid.
                    int index = r * cols + c;
                    if (index < upload.Channels.Length)
                    {
                        WebChannel channel = upload.Channels[index];
                        if (!String.IsNullOrEmpty(channel.Image))
                        {
                            // The copy menu item carries the channel in its Tag, which
                            // OnCopyLinkClicked reads back.
                            ToolStripMenuItem copyItem = new ToolStripMenuItem(Localized.String["Copy.Action"], null, OnCopyLinkClicked);
                            ContextMenuStrip channelMenu = new ContextMenuStrip();
                            PictureBox channelLink = new PictureBox();

                            copyItem.Tag = channel;
                            channelMenu.Items.Add(copyItem);

                            channelLink.ContextMenuStrip = channelMenu;
                            channelLink.Location = new Point(8 + c * 94, 22 + r * 37);
                            channelLink.Size = new Size(88, 31);
                            channelLink.Cursor = Cursors.Hand;
                            channelLink.Tag = channel;
                            channelLink.Image = Localized.Image[channel.Image];
                            channelLink.TabStop = false;
                            channelLink.Click += OnLinkClicked;
                            channelBox.Controls.Add(channelLink);

                            // Only channels with a name get a tooltip. It appears after one second
                            // and stays for five.
                            if (channel.Name != null)
                            {
                                ToolTip channelMap = new ToolTip();
                                channelMap.AutoPopDelay = 5000;
                                channelMap.InitialDelay = 1000;
                                channelMap.ReshowDelay = 500;
                                channelMap.ShowAlways = true;
                                channelMap.SetToolTip(channelLink, channel.Name);
                            }
                        }
                    }
                }
            }

            channelBox.Location = new Point(13, 122);
            channelBox.Size = new Size(386, 64 + cs);
            channelBox.TabIndex = 2;
            channelBox.TabStop = false;
            channelBox.Text = Localized.String["ChoosePaymentMethod.Info"];
            channelBox.ResumeLayout(false);

            cancelButton = new Button();
            cancelButton.Location = new Point(12, 192 + cs);
            cancelButton.Size = new Size(75, 23);
            cancelButton.TabIndex = 1;
            cancelButton.Text = Localized.String["Cancel.Action"];
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.Click += OnCancelButtonClicked;

            saveButton = new Button();
            saveButton.Location = new Point(284, 192 + cs);
            saveButton.Size = new Size(94, 23);
            saveButton.TabIndex = 3;
            saveButton.Text = Localized.String["OrderSave.Action"];
            saveButton.UseVisualStyleBackColor = true;
            saveButton.Click += OnSaveButtonClicked;

            sendButton = new Button();
            sendButton.Location = new Point(183, 192 + cs);
            sendButton.Size = new Size(115, 23);
            sendButton.TabIndex = 0;
            sendButton.Text = Localized.String["Send.Action"];
            sendButton.UseVisualStyleBackColor = true;
            sendButton.ForeColor = Preferences.ImportantColor;
            sendButton.Click += OnSendButtonClicked;
            // The send button is created hidden; the send path is reached from the tracker
            // completion handler instead.
            sendButton.Visible = false;

            SuspendLayout();
            ClientSize = new Size(411, 225 + cs);
            Controls.Add(messageBoxHint);
            Controls.Add(cancelButton);
            Controls.Add(saveButton);
            Controls.Add(channelBox);
            Controls.Add(sendButton);
            // Pressing Escape clicks the cancel button.
            CancelButton = cancelButton;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Text = String.Format(Localized.String["OrderDialog.Title"], this.upload.ID);
            ResumeLayout(false);

            // For an order that already waits for its file, polling starts at once. The first poll
            // ends the loop, and the completion handler goes straight to the upload dialog.
            if (upload.State == WebUploadState.WaitingForFile)
            {
                StartTracker();
            }
        }

        /// <summary>
        /// Read after the dialog closes to see the order's last known state, including the Uploaded
        /// copy made after a successful upload.
        /// </summary>
        public WebUpload Upload
        {
            get { return upload; }
        }

        /// <summary>
        /// Runs under the ProgressDialog started by OnSendButtonClicked and fills s.Upload from the
        /// server. On a WebServiceException, s.Upload stays null, the error text is shown in the
        /// progress dialog and WaitUntilDone keeps it open. The caller's null check then skips the
        /// state switch.
        /// </summary>
        protected static void OnProgress(ProgressDialog dialog, Object contextInfo)
        {
            State s = (State)contextInfo;
            String r = null;

            try { s.Upload = s.WebService.GetUpload(s.Credential, s.ID); }
            catch (WebServiceException e) { r = UserEditorDialog.WebExceptionCodeToString(e.Code, Localized.String["ReadingOrderFailed.Info"]); }

            if (r != null)
            {
                dialog.InfoText = r;
                dialog.WaitUntilDone();
            }
        }

        /// <summary>
        /// Worker-thread loop that polls the order every three seconds until the State is cancelled
        /// or the order leaves WaitingForCash. Service errors are logged and the loop tries again.
        /// e.Result is set only when the loop leaves that way, so a cancelled loop completes with a
        /// null result and the completion handler does nothing.
        /// </summary>
        protected void OnBackgroundTrackerDoWork(object sender, DoWorkEventArgs e)
        {
            State s = e.Argument as State;
            while (s != null && !s.Cancelled)
            {
                try
                {
                    s.Upload = s.WebService.GetUpload(s.Credential, s.ID);

                    if (s.Upload.State != WebUploadState.WaitingForCash)
                    {
                        e.Result = s;
                        break;
                    }
                }
                catch (WebServiceException ex) { Log.Debug(ex); }

                System.Threading.Thread.Sleep(3000);
            }
        }
        /// <summary>
        /// Raised through the synchronization context captured by RunWorkerAsync. It acts only on
        /// an uncancelled result whose order now waits for a file; any other final state ends
        /// polling with no further action.
        /// </summary>
        protected void OnBackgroundTrackerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                State s = e.Result as State;
                if (s != null && !s.Cancelled && s.Upload.State == WebUploadState.WaitingForFile)
                {
                    // The field is cleared only if it still refers to this poll, so a newer
                    // tracker is left untouched.
                    if (tracker == s) { tracker = null; }
                    upload = s.Upload;

                    // A failure to restore or focus the window is logged and does not stop the
                    // send below.
                    try
                    {
                        WindowState = FormWindowState.Normal;
                        Activate();
                        BringToFront();
                    }
                    catch (Exception x) { Log.Warning(x); }

                    // Because upload now holds the polled WaitingForFile order, the send path
                    // skips the server query and opens the upload dialog directly.
                    OnSendButtonClicked(sender, e);
                }
            }
            catch (Exception ex) { Log.Error(ex); }
        }
        /// <summary>
        /// Starts at most one poll. The new State snapshots ID, credential and the current web
        /// service, and is both stored in tracker and passed as the worker argument, so OnClosing
        /// cancels the very object the loop checks.
        /// </summary>
        protected void StartTracker()
        {
            if (tracker == null)
            {
                BackgroundWorker trackerWorker = new BackgroundWorker();
                tracker = new State(ID, Credential);

                trackerWorker.DoWork += OnBackgroundTrackerDoWork;
                trackerWorker.RunWorkerCompleted += OnBackgroundTrackerRunWorkerCompleted;
                trackerWorker.RunWorkerAsync(tracker);
            }
        }
        /// <summary>
        /// Puts the channel URL on the clipboard, where it stays after the program exits because of
        /// the true argument, and starts polling for the payment.
        /// </summary>
        protected void OnCopyLinkClicked(Object sender, EventArgs e)
        {
            try
            {
                WebChannel channel = ((ToolStripMenuItem)sender).Tag as WebChannel;
                Clipboard.SetDataObject(channel.Url, true);
                StartTracker();
            }
            catch (Exception x) { Log.Error(x); }
        }
        /// <summary>
        /// The Tag was set on the PictureBox, so the sender is read as a Control. The URL is opened
        /// through MainWindow.ShowURL, then polling for the payment starts.
        /// </summary>
        protected void OnLinkClicked(Object sender, EventArgs e)
        {
            try
            {
                WebChannel channel = ((Control)sender).Tag as WebChannel;
                MainWindow.ShowURL(channel.Url);
                StartTracker();
            }
            catch (Exception x) { Log.Error(x); }
        }

        /// <summary>
        /// Marks the running poll cancelled, so the worker leaves its loop at the next check (at
        /// most one three-second sleep later) and its completion is ignored.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            try
            {
                if (tracker != null)
                {
                    tracker.Cancelled = true;
                    tracker = null;
                }
            }
            catch (Exception x) { Log.Error(x); }

            base.OnClosing(e);
        }

        protected void OnCancelButtonClicked(Object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
        /// <summary>
        /// Copies the stored order file at Preferences.LocationFromID(ID) to the chosen path,
        /// overwriting after the save dialog's own prompt. hadExceptions starts true and is cleared
        /// only after File.Copy succeeds, so any failure is logged and reported in an alert.
        /// </summary>
        protected void OnSaveButtonClicked(Object sender, EventArgs e)
        {
            if (!slock)
            {
                String idFilePath = Preferences.LocationFromID(ID);
                SaveFileDialog saveDialog = new SaveFileDialog();
                slock = true;

                saveDialog.FileName = Localized.String["UntitledOrder.Info"];
                saveDialog.OverwritePrompt = true;
                saveDialog.AddExtension = true;
                saveDialog.DefaultExt = "orz";
                saveDialog.Filter = Localized.String["OrderFormatNames.Info"] + " (*.orz)|*.orz";

                if (saveDialog.ShowDialog() == DialogResult.OK)
                {
                    bool hadExceptions = true;
                    try
                    {
                        File.Copy(idFilePath, saveDialog.FileName, true);
                        hadExceptions = false;
                    }
                    catch (Exception x) { Log.Error(x); }

                    if (hadExceptions)
                    {
                        AlertDialog.Show(String.Format(Localized.String["SaveOrderFailedDialog.Message"], saveDialog.FileName), Localized.String["SaveOrderFailedDialog.Title"], MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                    }
                }

                slock = false;
            }
        }
        /// <summary>
        /// Runs only when no other path is busy, the dialog has no result yet and the order is not
        /// uploaded. An order already waiting for its file is used as is. Otherwise the server is
        /// queried under a cancelable progress dialog, and a cancelled or failed query leaves r not
        /// OK or s.Upload null, so nothing more happens.
        /// </summary>
        protected void OnSendButtonClicked(Object sender, EventArgs e)
        {
            if (!slock && DialogResult == DialogResult.None && upload.State != WebUploadState.Uploaded)
            {
                State s = new State(ID, Credential);
                slock = true;

                using (ProgressDialog progressDialog = ProgressDialog.CreateIndefiniteCancelable(OnProgress))
                {
                    DialogResult r = DialogResult.OK;
                    if (upload.State == WebUploadState.WaitingForFile) { s.Upload = upload; }
                    else
                    {
                        progressDialog.InfoText = Localized.String["ConnectingToServerInProgress.Info"];
                        progressDialog.InfoImage = ProgressDialog.GenericImage;
                        r = progressDialog.Run(s);
                    }
                    if (r == DialogResult.OK && s.Upload != null)
                    {
                        switch (s.Upload.State)
                        {
                            // After a confirmed upload, the stored order is deleted, upload is
                            // marked Uploaded and the dialog closes with OK.
                            case WebUploadState.WaitingForFile:
                                using (UploadDialog uploadDialog = new UploadDialog(ID, Credential, s.Upload))
                                {
                                    if (uploadDialog.ShowDialog() == DialogResult.OK)
                                    {
                                        Preferences.DeleteOrder(ID);
                                        upload = new WebUpload(upload, WebUploadState.Uploaded);
                                        Close();

                                        DialogResult = DialogResult.OK;
                                    }
                                }
                                break;
                            // Order still unpaid: the alert appears for clicks and tracker
                            // callbacks, while a call with a null sender stays silent.
                            case WebUploadState.WaitingForCash:
                                if (sender != null)
                                    AlertDialog.Show(Localized.String["UnpayedOrderDialog.Message"], Localized.String["UnpayedOrderDialog.Title"], MessageBoxButtons.OK);
                                break;
                            // Any other state is only logged, with the order, the user and the
                            // state.
                            default:
                                Log.Error("ID = {0}, User = {1}, State = {2}", ID, Credential.Username, s.Upload.State);
                                break;
                        }
                    }
                }

                slock = false;
            }
        }

        /// <summary>
        /// Context for one request, shared between the UI thread and a worker or progress callback.
        /// The read-only fields identify the request and fix the web service taken from Preferences
        /// at creation. Upload receives the fetched order, and the UI sets Cancelled to stop the
        /// polling loop.
        /// </summary>
        protected class State
        {
            public readonly WebService WebService;
            public readonly String ID;
            public readonly WebCredential Credential;

            public WebUpload Upload;
            public Boolean Cancelled;

            public State(String id, WebCredential credential)
            {
                ID = id;
                Credential = credential;
                WebService = Preferences.Current.WebService;
                Upload = null;
                Cancelled = false;
            }
        }
    }
}
