/*
 * Lists locally stored orders by ID and lets the user resume, delete, save a copy of, or sign in
 * to each one. Each ID becomes a Data row that records whether its local file exists and when it
 * was created; the dialog serves those rows to its DataView through the IDataViewSource members.
 * Once the form is shown and the current preferences hold a credential, the upload record of every
 * row is fetched on a ProgressDialog's background worker, and on success each row's status is
 * derived from its record. The action columns and the Resume and Delete buttons follow
 * Data.CanPerform, and every action that changes a row calls InvalidateSelection to redraw and
 * re-enable controls.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Fenrinix.Core.Net;

using Fenrinix.Core.Utils;
using Fenrinix.Gui.Views;

namespace Fenrinix.Gui.Dialogs
{
    public class ResumeOrderDialog : Form, IDataViewSource
    {
        protected Button cancelButton;
        protected Button deleteButton;
        protected Label infoLabel;
        protected DataView dataView;
        protected Button resumeButton;

        /// <summary>
        /// Rows in the order the IDs were passed; rows are never removed, so a deleted order stays
        /// in the list with status Deleted.
        /// </summary>
        protected List<Data> data;

        /// <summary>
        /// Carries one fetch request into OnProgress and its results back out; Upload is parallel
        /// to Data, so Upload[i] belongs to Data[i] and stays null for rows not reached.
        /// </summary>
        protected class State
        {
            public readonly Data[] Data;
            public readonly WebService WebService;
            public WebUpload[] Upload;
            public WebCredential Credential;

            public State(Data data, WebCredential credential) : this(new Data[]{data}, credential)
            {
            }

            /// <summary>
            /// The web service is read from the current preferences when the State is built, not
            /// when the fetch runs.
            /// </summary>
            public State(Data[] data, WebCredential credential)
            {
                this.Data = data;
                this.Credential = credential;
                this.Upload = new WebUpload[data.Length];
                this.WebService = Preferences.Current.WebService;
            }
        }

        /// <summary>
        /// Runs as the ProgressDialog handler, so it executes on the BackgroundWorker thread that
        /// Run(contextInfo) starts, with the State as its context. It fetches uploads in order and
        /// stops at the first WebServiceException. On failure it shows the message and blocks in
        /// WaitUntilDone until the user presses the dialog's cancel button; that leaves Abort as
        /// the result, so Run reports failure and the uploads fetched before the error are not
        /// applied. Other exception types escape to the worker, which ends the dialog with Cancel.
        /// </summary>
        protected static void OnProgress(ProgressDialog dialog, object contextInfo)
        {
            State state = (State)contextInfo;
            string info = null;
            int i;

            for (i = 0; i < state.Data.Length; i++)
            {
                try
                {
                    state.Upload[i] = state.WebService.GetUpload(state.Credential, state.Data[i].ID);
                }
                catch (WebServiceException ex)
                {
                    info = UserEditorDialog.WebExceptionCodeToString(ex.Code, Localized.String["ReadingOrderFailed.Info"]);
                }

                if (info != null)
                    break;
            }

            if (info != null)
            {
                // InfoText hands the change to the UI thread with BeginInvoke, since this code
                // runs on the worker thread.
                dialog.InfoText = info;
                dialog.WaitUntilDone();
            }
        }

        /// <summary>
        /// Returns true only when the dialog ends with OK, which happens when OnProgress returned
        /// without error and the user did not cancel; Abort from the cancel button or a failed
        /// fetch, and Cancel from an unexpected exception, all give false. A cancelable dialog is
        /// needed because WaitUntilDone only returns once the user aborts.
        /// </summary>
        protected static bool Run(State state)
        {
            using (ProgressDialog dialog = ProgressDialog.CreateIndefiniteCancelable(OnProgress))
            {
                dialog.InfoText = Localized.String["ConnectingToServerInProgress.Info"];
                dialog.InfoImage = ProgressDialog.GenericImage;
                if (dialog.Run(state) == DialogResult.OK)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// data holds order IDs; one row is made per ID, duplicates included.
        /// </summary>
        public ResumeOrderDialog(string[] data)
        {
            int i;

            this.data = new List<Data>();
            for (i = 0; i < data.Length; i++)
                this.data.Add(new Data(data[i]));

            this.infoLabel = new Label();
            this.infoLabel.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)  | AnchorStyles.Right)));
            this.infoLabel.Location = new Point(12, 9);
            this.infoLabel.Size = new Size(436, 39);
            this.infoLabel.TabIndex = 0;
            this.infoLabel.Text = Localized.String["ResumeOrderDialog.Message"];
            // 
            // cancelButton
            // 
            this.cancelButton = new Button();
            this.cancelButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.cancelButton.Location = new Point(12, 192);
            this.cancelButton.Size = new Size(75, 23);
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = Localized.String["Close.Action"];
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new EventHandler(this.OnCancelButtonClicked);
            // 
            // deleteButton
            // 
            this.deleteButton = new Button();
            this.deleteButton.Anchor = ((AnchorStyles)(((AnchorStyles)(AnchorStyles.Bottom)) | ((AnchorStyles)(AnchorStyles.Right))));
            this.deleteButton.Location = new Point(292, 192);
            this.deleteButton.Size = new Size(75, 23);
            this.deleteButton.TabIndex = 4;
            this.deleteButton.Text = Localized.String["Remove.Action"];
            this.deleteButton.UseVisualStyleBackColor = true;
            this.deleteButton.Click += new EventHandler(this.OnDeleteButtonClicked);
            // 
            // resumeButton
            // 
            this.resumeButton = new Button();
            this.resumeButton.Anchor = ((AnchorStyles)(((AnchorStyles)(AnchorStyles.Bottom)) | ((AnchorStyles)(AnchorStyles.Right))));
            this.resumeButton.Location = new Point(373, 192);
            this.resumeButton.Size = new Size(75, 23);
            this.resumeButton.TabIndex = 2;
            this.resumeButton.Text = Localized.String["Resume.Action"];
            this.resumeButton.UseVisualStyleBackColor = true;
            this.resumeButton.Click += new EventHandler(this.OnResumeButtonClicked);
            // 
            // dataView
            // 
            this.dataView = new DataView();
            this.dataView.AllowEmptySelection = false;
            this.dataView.AllowSelection = true;
            this.dataView.AlternateRowBackgrounds = true;
            this.dataView.Anchor = ((AnchorStyles)((((AnchorStyles)(((AnchorStyles)(AnchorStyles.Top | AnchorStyles.Bottom))) | ((AnchorStyles)(AnchorStyles.Left)))
                        | ((AnchorStyles)(AnchorStyles.Right)))));
            this.dataView.AutoScroll = true;
            this.dataView.BackColor = SystemColors.ControlLightLight;
            this.dataView.BorderStyle = BorderStyle.Fixed3D;
            this.dataView.ColumnHeight = 16;
            this.dataView.DoubleBuffer = true;
            this.dataView.DataSource = this;
            this.dataView.Location = new Point(12, 51);
            this.dataView.RowHeight = 18;
            this.dataView.ShowColumns = true;
            this.dataView.ShowToolTips = true;
            this.dataView.Size = new Size(436, 132);
            this.dataView.Spacing = new Size(2, 2);
            this.dataView.TabIndex = 1;
            // The handler is attached before SelectedIndex is set to 0 so that, if the view raises
            // the event for that assignment, the buttons start out matching the first row.
            this.dataView.SelectedIndexChanged += new EventHandler(this.OnSelectedIndexChanged);
            this.dataView.SelectedIndex = 0;
            // Decides per row whether an action column's cell is shown.
            this.dataView.CanDisplayColumn = this.OnCanDisplayColumn;
            this.dataView.Columns.Add(
                new DataViewColumn(
                    delegate(DataViewColumn column)
                    {
                        column.HeaderText = Localized.String["OrderDescription.Info"];
                        column.DataMember = "Description";
                        column.Width = 0;
                    }),
                new DataViewColumn(
                    delegate(DataViewColumn column)
                    {
                        column.HeaderText = Localized.String["OrderDate.Info"];
                        column.DataMember = "Date";
                        column.Width = 70;
                    }),
                new DataViewColumn(
                    delegate(DataViewColumn column)
                    {
                        column.HeaderText = Localized.String["OrderStatus.Info"];
                        column.DataMember = "Status";
                        column.Width = 75;
                    }),
                new DataViewImageColumn(
                    delegate(DataViewImageColumn column)
                    {
                        column.Image = Localized.Image["Login.Small"];
                        column.Width = 18;
                        column.Merge = true;
                        // The Data.Action tag is what OnCanDisplayColumn checks; the image and
                        // text columns of one action share the tag and click handler, so both
                        // cells appear, hide and respond together.
                        column.Tag = Data.Action.Login;
                        column.Clicked += new DataViewEventHandler(OnOrderLoginButtonClicked);
                    }),
                new DataViewTextColumn(
                    delegate(DataViewTextColumn column)
                    {
                        column.Text = Localized.String["OrderLogin.Action"];
                        column.Width = 45;
                        column.Merge = true;
                        column.Tag = Data.Action.Login;
                        column.Clicked += new DataViewEventHandler(OnOrderLoginButtonClicked);
                    }),
                new DataViewImageColumn(
                    delegate(DataViewImageColumn column)
                    {
                        column.Image = Localized.Image["Save.Small"];
                        column.Width = 18;
                        column.Merge = true;
                        column.Tag = Data.Action.SaveAs;
                        column.Clicked += new DataViewEventHandler(OnOrderSaveAsButtonClicked);
                    }),
                new DataViewTextColumn(
                    delegate(DataViewTextColumn column)
                    {
                        column.Text = Localized.String["OrderSave.Action"];
                        column.Width = 65;
                        column.HeaderText = Localized.String["OrderActions.Info"];
                        column.Tag = Data.Action.SaveAs;
                        column.Clicked += new DataViewEventHandler(OnOrderSaveAsButtonClicked);
                    }));

            SuspendLayout();

            Icon = Preferences.Icon;
            ClientSize = new Size(460, 224);
            Controls.Add(this.deleteButton);
            Controls.Add(this.cancelButton);
            Controls.Add(this.resumeButton);
            Controls.Add(this.dataView);
            Controls.Add(this.infoLabel);
            CancelButton = cancelButton;
            StartPosition = FormStartPosition.CenterScreen;
            MinimumSize = new Size(468, 258);
            Text = Localized.String["ResumeOrderDialog.Title"];

            ResumeLayout(false);
        }

        public int Count
        {
            get { return data.Count; }
        }
        /// <summary>
        /// Cells use the rectangle the view supplies, unchanged.
        /// </summary>
        public Rectangle GetCellRect(int index, Rectangle rect)
        {
            return rect;
        }
        /// <summary>
        /// Both lookups return null outside 0..Count-1, for example index -1 with no selection or
        /// index 3 with three rows.
        /// </summary>
        public object GetCellItem(int index)
        {
            if (index < 0 || index >= data.Count)
                return null;
            return data[index];
        }
        public object GetDataItem(int index)
        {
            if (index < 0 || index >= data.Count)
                return null;
            return data[index];
        }
        /// <summary>
        /// Returning null offers nothing for dragging.
        /// </summary>
        public object GetDragItem(int index)
        {
            return null;
        }

        /// <summary>
        /// Runs after the form is visible, so the progress dialog appears over the list. Without a
        /// credential nothing is fetched, rows keep Unknown or MissingFile, and their Login cells
        /// stay visible. After a successful fetch every Upload entry is filled, so each row gets
        /// its record and credential; Set only changes the status of rows still Unknown.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            WebCredential cred = Preferences.Current.WebCredential;

            base.OnShown(e);

            if (cred != null)
            {
                State state = new State(data.ToArray(), cred);

                if (Run(state))
                {
                    int i;

                    for (i = 0; i < state.Data.Length; i++)
                        state.Data[i].Set(cred, state.Upload[i]);

                    InvalidateSelection();
                }
            }
        }
        /// <summary>
        /// Both buttons are disabled when nothing is selected or the selection is not a Data row;
        /// InvalidateSelection also calls this directly with null arguments, which it ignores.
        /// </summary>
        protected void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            Data item = dataView.SelectedDataItem as Data;

            resumeButton.Enabled = (item == null) ? false : item.CanPerform(Data.Action.Resume);
            deleteButton.Enabled = (item == null) ? false : item.CanPerform(Data.Action.Delete);
        }
        /// <summary>
        /// Columns without an action tag, the description, date and status, are always shown; an
        /// action cell appears only if that row can perform the action. rowIndex indexes data
        /// directly, so it must lie within 0..Count-1.
        /// </summary>
        protected bool OnCanDisplayColumn(DataViewColumn column, int rowIndex)
        {
            if (column.Tag is Data.Action == false)
                return true;

            return data[rowIndex].CanPerform((Data.Action)column.Tag);
        }
        /// <summary>
        /// item.Login is handed to the login dialog as TryClose; it fetches this row's record with
        /// the given credential and returns true only if the fetch succeeded. The list is redrawn
        /// only when the login dialog ends with OK.
        /// </summary>
        protected void OnOrderLoginButtonClicked(object sender, DataViewEventArgs e)
        {
            Data item = e.DataItem as Data;
            if (item != null && item.CanPerform(Data.Action.Login))
            {
                using (UserLoginDialog dialog = new UserLoginDialog(false))
                {
                    dialog.TryClose = item.Login;
                    if (dialog.ShowDialog() == DialogResult.OK)
                        InvalidateSelection();
                }
            }
        }
        protected void OnOrderSaveAsButtonClicked(object sender, DataViewEventArgs e)
        {
            Data item = e.DataItem as Data;
            if (item != null && item.CanPerform(Data.Action.SaveAs))
            {
                SaveFileDialog dialog = new SaveFileDialog();

                dialog.FileName = Localized.String["UntitledOrder.Info"];
                dialog.OverwritePrompt = true;
                dialog.AddExtension = true;
                dialog.DefaultExt = "orz";
                // The filter offers only the orz extension, and AddExtension appends it when the
                // user types a name without one.
                dialog.Filter = Localized.String["OrderFormatNames.Info"] + " (*.orz)|*.orz";

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    bool error = true;

                    try
                    {
                        // Copies the local order file; overwrite is passed as true because the
                        // save dialog has already asked about replacing an existing file. If the
                        // copy throws, error stays true and the alert below names the chosen path.
                        File.Copy(item.Location, dialog.FileName, true);
                        error = false;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }

                    if (error)
                    {
                        AlertDialog.Show(
                            string.Format(Localized.String["SaveOrderFailedDialog.Message"], dialog.FileName),
                            Localized.String["SaveOrderFailedDialog.Title"],
                            MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    }
                }
            }
        }

        protected void OnCancelButtonClicked(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
        protected void OnDeleteButtonClicked(object sender, EventArgs e)
        {
            Data item = dataView.SelectedDataItem as Data;
            if (item != null && item.CanPerform(Data.Action.Delete))
            {
                // Completed and MissingFile orders are deleted without asking because the || stops
                // at the first true test; the other deletable states, Cancelled and NotPayed, need
                // the user to answer Yes.
                if (item.State == Data.States.Completed || item.State == Data.States.MissingFile ||
                    AlertDialog.Show(Localized.String["ConfirmDeleteOrderDialog.Message"], Localized.String["ConfirmDeleteOrderDialog.Title"],
                        MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes)
                {
                    if (item.Delete())
                        InvalidateSelection();
                }
            }
        }
        protected void OnResumeButtonClicked(object sender, EventArgs e)
        {
            Data item = dataView.SelectedDataItem as Data;
            if (item != null && item.CanPerform(Data.Action.Resume))
            {
                if (item.Resume())
                    InvalidateSelection();
            }
        }
        /// <summary>
        /// Redraws all rows, since a state change alters status text and which action cells show,
        /// then refreshes the Resume and Delete buttons for the current selection.
        /// </summary>
        protected void InvalidateSelection()
        {
            dataView.InvalidateFrame();
            OnSelectedIndexChanged(null, null);
        }

        /// <summary>
        /// One stored order: its ID, the local file path derived from it, and, once fetched, its
        /// web credential, upload record and derived status.
        /// </summary>
        protected class Data
        {
            public enum Action
            {
                Delete,
                Resume,
                Login,
                SaveAs
            }

            /// <summary>
            /// Unknown means no upload record has yet set the status; Set only moves a row out of
            /// Unknown.
            /// </summary>
            public enum States
            {
                Unknown,
                Deleted,
                MissingFile,
                Cancelled,
                Completed,
                NotPayed,
                Payed
            }

            public readonly string ID;
            public readonly string Location;

            protected WebCredential credential;
            protected WebUpload upload;
            protected string date;
            protected States state;

            /// <summary>
            /// A missing file marks the row MissingFile at once; an exception while reading the
            /// file is logged and leaves it Unknown without a date.
            /// </summary>
            public Data(string id)
            {
                ID = id;
                Location = Preferences.LocationFromID(id);

                credential = null;
                upload = null;
                date = null;

                state = States.Unknown;

                try
                {
                    if (File.Exists(Location))
                    {
                        DateTime parsedDate = File.GetCreationTime(Location);
                        date = parsedDate.ToShortDateString();
                    }
                    else
                        state = States.MissingFile;
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }

            public States State
            {
                get { return state; }
            }
            public string Description
            {
                // Falls back to the unknown text until an upload record has been set.
                get { return (upload == null) ? Localized.String["OrderUnknown.Info"] : String.Format(Localized.String["OrderFormat.Info"], upload.ID); }
            }
            public string Date
            {
                get { return (date == null) ? Localized.String["OrderDateUnknown.Info"] : date; }
            }
            public string Status
            {
                get
                {
                    // Unknown, and any state not listed, fall through to the unknown status text.
                    switch (state)
                    {
                        case States.MissingFile:
                            return Localized.String["OrderStatusMissingFile.Info"];
                        case States.Cancelled:
                            return Localized.String["OrderStatusCancelled.Info"];
                        case States.Completed:
                            return Localized.String["OrderStatusCompleted.Info"];
                        case States.NotPayed:
                            return Localized.String["OrderStatusNotPayed.Info"];
                        case States.Payed:
                            return Localized.String["OrderStatusPayed.Info"];
                        case States.Deleted:
                            return Localized.String["OrderStatusDeleted.Info"];
                    }

                    return Localized.String["OrderStatusUnknown.Info"];
                }
            }
            /// <summary>
            /// Returns false for a row already Deleted or when Preferences.DeleteOrder reports
            /// failure; only on success does the row become Deleted, which then blocks every action
            /// in CanPerform.
            /// </summary>
            public bool Delete()
            {
                if (state != States.Deleted &&
                    Preferences.DeleteOrder(ID, Location))
                {
                    state = States.Deleted;
                    return true;
                }

                return false;
            }
            /// <summary>
            /// Allowed only for NotPayed and Payed rows: NotPayed opens the order dialog and Payed
            /// the upload dialog. The state is reset to Unknown before Set so it is derived again
            /// from the record the dialog hands back. It returns true whenever the action was
            /// allowed, whether or not the user finished in the dialog, so the caller always
            /// redraws.
            /// </summary>
            public bool Resume()
            {
                if (CanPerform(Action.Resume))
                {
                    switch (state)
                    {
                        case States.NotPayed:
                        {
                            using (OrderDialog dialog = new OrderDialog(ID, credential, upload))
                            {
                                dialog.ShowDialog();
                                state = States.Unknown;
                                Set(credential, dialog.Upload);
                            }

                            break;
                        }
                        case States.Payed:
                        {
                            using (UploadDialog dialog = new UploadDialog(ID, credential, upload))
                            {
                                dialog.ShowDialog();
                                state = States.Unknown;
                                Set(credential, dialog.Upload);
                            }

                            break;
                        }
                    }

                    return true;
                }

                return false;
            }
            /// <summary>
            /// Fetches only this row's record through Run; on success Set stores the credential,
            /// which makes CanPerform hide the Login cells from then on.
            /// </summary>
            public bool Login(UserLoginDialog dialog, WebCredential credential)
            {
                State state = new ResumeOrderDialog.State(this, credential);
                if (Run(state))
                {
                    Set(credential, state.Upload[0]);
                    return true;
                }

                return false;
            }
            /// <summary>
            /// The credential and record are always stored, but the status changes only from
            /// Unknown: a MissingFile row keeps MissingFile even if its record says Completed.
            /// Upload states not listed below leave the row Unknown. When the row is Unknown,
            /// upload must not be null, since its State is read.
            /// </summary>
            public void Set(WebCredential credential, WebUpload upload)
            {
                this.credential = credential;
                this.upload = upload;

                if (this.state == States.Unknown)
                {
                    switch (upload.State)
                    {
                        case WebUploadState.Blocked:
                            state = States.Cancelled;
                            break;
                        case WebUploadState.Uploaded:
                        case WebUploadState.Completed:
                            state = States.Completed;
                            break;
                        case WebUploadState.WaitingForCash:
                            state = States.NotPayed;
                            break;
                        case WebUploadState.WaitingForFile:
                            state = States.Payed;
                            break;
                    }
                }
            }
            /// <summary>
            /// Deleted rows permit nothing. Delete is refused for Unknown and Payed; Resume is
            /// allowed only for NotPayed and Payed; Login only while no credential is set on the
            /// row; SaveAs for any state but MissingFile. For example a Completed row allows Delete
            /// and SaveAs, plus Login if it has no credential, but not Resume.
            /// </summary>
            public bool CanPerform(Action action)
            {
                if (state != States.Deleted)
                {
                    switch(action)
                    {
                        case Action.Delete:
                            return (state == States.Unknown || state == States.Payed) ? false : true;
                        case Action.Resume:
                            return (state != States.NotPayed && state != States.Payed) ? false : true;
                        case Action.Login:
                            return (credential != null) ? false : true;
                        case Action.SaveAs:
                            return (state == States.MissingFile) ? false : true;
                    }
                }
                
                return false;
            }
        }
    }
}
