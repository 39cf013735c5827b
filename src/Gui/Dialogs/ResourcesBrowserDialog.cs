/*
 * Lets the user browse image files held on an FTP server, select the ones wanted and copy or
 * download them into a local folder, with BackgroundsBrowserDialog as the concrete case. The
 * abstract base builds the shared window, a PhotoCache, an FtpClient and a GenericValidator that
 * records the selected locations, then asks the subclass for its data view during construction.
 * The server listing is fetched lazily by GetFiles under a progress dialog. Files the cache asks
 * for through its fallback are downloaded by queued FileDownloadTask items. OK saves the selection
 * into Destination and then calls Synchronize, and the cache is disposed whenever the form closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Fenrinix.Core;
using Fenrinix.Core.Net;
using Fenrinix.Core.Utils;
using Fenrinix.Core.Validators;
using Fenrinix.Gui.Views;
using Fenrinix.Gui.Views.Specialized;

namespace Fenrinix.Gui.Dialogs
{
    /*
	====================================================
	Fenrinix.Gui.Dialogs.ResourcesBrowserDialog [class]
	====================================================
    */
    public abstract class ResourcesBrowserDialog : Form
    {
        /// <summary>
        /// View built by the subclass; its SelectedIndex is matched against the Locations array to
        /// toggle a selection.
        /// </summary>
        protected ToolDataView dataView;
        protected ComboBox filterBox;
        /// <summary>
        /// Records the selected locations; the data view is given the same instance, and OnOkClick
        /// and OnSaveProgress act only on the locations it holds.
        /// </summary>
        protected GenericValidator validator;
        private Button deselectAllButton;
        private Button selectAllButton;
        private Button cancelButton;
        private Button okButton;
        /// <summary>
        /// Local copies of the server files; cache.Location is the prefix cut from a photo's path
        /// to get its path relative to the server folder.
        /// </summary>
        protected PhotoCache cache;
        protected FtpClient client;
        /// <summary>
        /// Null until the first listing, and never null after it, because a failed listing leaves
        /// an empty array.
        /// </summary>
        protected string[] files;

        /*
		====================================================
		ResourcesBrowserDialog()
		====================================================
		*/
        public ResourcesBrowserDialog(FtpInfo info)
        {
            this.cache = new PhotoCache();
            this.cache.Fallback = new PhotoListFallbackEventHandler(this.OnPhotoListFallbackEvent);
            this.client = new FtpClient(info);
            this.files = null;
            this.validator = new GenericValidator();

            this.okButton = new Button();
            this.okButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.okButton.Location = new Point(511, 41);
            this.okButton.Size = new Size(94, 23);
            this.okButton.TabIndex = 1;
            this.okButton.Text = Localized.String["OK.Action"];
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new EventHandler(this.OnOkClick);
            this.AcceptButton = this.okButton;

            this.cancelButton = new Button();
            this.cancelButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.cancelButton.Location = new Point(511, 70);
            this.cancelButton.Size = new Size(94, 23);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = Localized.String["Cancel.Action"];
            this.cancelButton.UseVisualStyleBackColor = true;
            this.CancelButton = this.cancelButton;

            this.selectAllButton = new Button();
            this.selectAllButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.selectAllButton.Location = new Point(511, 125);
            this.selectAllButton.Size = new Size(94, 23);
            this.selectAllButton.TabIndex = 3;
            this.selectAllButton.Text = Localized.String["SelectAll.Action"];
            this.selectAllButton.UseVisualStyleBackColor = true;
            this.selectAllButton.Click += new EventHandler(this.OnSelectAllClick);

            this.deselectAllButton = new Button();
            this.deselectAllButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.deselectAllButton.Location = new Point(511, 154);
            this.deselectAllButton.Size = new Size(94, 23);
            this.deselectAllButton.TabIndex = 4;
            this.deselectAllButton.Text = Localized.String["DeselectAll.Action"];
            this.deselectAllButton.UseVisualStyleBackColor = true;
            this.deselectAllButton.Click += new EventHandler(this.OnDeselectAllClick);

            this.filterBox = new ComboBox();
            this.filterBox.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            this.filterBox.FormattingEnabled = true;
            this.filterBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.filterBox.Location = new Point(12, 12);
            this.filterBox.Size = new Size(221, 21);
            this.filterBox.TabIndex = 5;
            
            // CreateDataView is a virtual call made from the base constructor: cache, client,
            // validator and filterBox already exist here, but the subclass constructor body has
            // not run yet.
            this.dataView = this.CreateDataView();
            this.dataView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.dataView.Location = new Point(12, 41);
            this.dataView.Size = new Size(490, 360);
            this.dataView.ItemClicked += new EventHandler(this.OnSelectClick);
            this.dataView.TabIndex = 0;

            this.SuspendLayout();

            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(617, 413);
            this.FormClosing += new FormClosingEventHandler(this.OnClosing);
            this.Icon = Preferences.Icon;
            this.MinimumSize = new Size(500, 300);
            this.MaximizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Controls.Add(this.filterBox);
            this.Controls.Add(this.deselectAllButton);
            this.Controls.Add(this.selectAllButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.dataView);

            this.ResumeLayout(false);

            // Attached only after the data view is built, so the SelectedIndex set while
            // CreateDataView fills the combo does not raise this handler.
            this.filterBox.SelectedValueChanged += new EventHandler(this.OnFilterComboBoxSelectedValueChanged);
        }
        public abstract string Destination { get; }
        public abstract string[] Locations { get; }
        protected abstract ToolDataView CreateDataView();

        /*
		====================================================
		Run()
		====================================================
		*/
        public void Run()
        {
            // An empty filter list means there is nothing to offer, so the up-to-date message is
            // shown instead of the dialog; BackgroundsBrowserDialog fills the list only when its
            // backgrounds report filters.
            if (this.filterBox.Items.Count > 0)
                this.ShowDialog();
            else
                this.UpToDate();
        }
        /// <summary>
        /// Called by OnOkClick after a save has run; the base version does nothing.
        /// </summary>
        protected virtual void Synchronize()
        {
        }

        /*
		====================================================
		OnLoadProgress()
		====================================================
		*/
        public static void OnLoadProgress(ProgressDialog dialog, object contextInfo)
        {
            // contextInfo is the browser dialog itself, as passed to ProgressDialog.Run by
            // GetFiles; the method is static so it fits ProgressHandler.
            ResourcesBrowserDialog sender = (ResourcesBrowserDialog)contextInfo;

            try
            {
                if (sender.client.Login())
                {
                    // Lists every entry matching "*" in the server folder from the connection
                    // info; if FileList throws, Logout is not reached and the exception is only
                    // logged.
                    sender.files = sender.client.FileList(sender.client.Info.Path, "*");
                    sender.client.Logout();
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }

            // An empty array marks the listing as done, so GetFiles does not ask the server again
            // after a failure.
            if (sender.files == null)
                sender.files = new string[0];
        }

        /*
		====================================================
		OnSaveProgress()
		====================================================
		*/
        public static void OnSaveProgress(ProgressDialog dialog, object contextInfo)
        {
            // Runs from OnOkClick with the browser dialog as context.
            ResourcesBrowserDialog sender = (ResourcesBrowserDialog)contextInfo;

            try
            {
                List<string> files = new List<string>();
                string destination = sender.Destination;
                if (!Directory.Exists(destination))
                {
                    // The destination is created one path segment at a time: for a\b\c, the
                    // folders a\, a\b\ and a\b\c\ are checked in turn (a rooted /a/b starts at /).
                    string[] folders = destination.Split(Path.DirectorySeparatorChar);
                    string temp = "";
                    foreach (string folder in folders)
                    {
                        temp += folder + Path.DirectorySeparatorChar;
                        if (!Directory.Exists(temp))
                            Directory.CreateDirectory(temp);
                    }
                }
                // Only cached photos whose path the validator holds are saved; each is copied or
                // downloaded depending on its state.
                foreach (Photo photo in sender.cache)
                {
                    if (sender.validator.Contains(photo.Location))
                    {
                        // Example: with cache.Location C:\cache\ and a photo at
                        // C:\cache\sky\blue.jpg, the relative path is sky\blue.jpg, used both
                        // under Destination and on the server.
                        string location = photo.Location.Substring(sender.cache.Location.Length);
                        // A Valid photo is copied from the cache, overwriting any existing file; a
                        // failed copy is logged as a warning and the loop goes on with the next
                        // photo.
                        if (photo.State == PhotoState.Valid)
                        {
                            string destinationLocation = Path.Combine(destination, location);
                            string path = Path.GetDirectoryName(destinationLocation);
                            if (!Directory.Exists(path))
                                Directory.CreateDirectory(path);
                            try
                            {
                                File.Copy(photo.Location, destinationLocation, true);
                            }
                            catch (Exception exception)
                            {
                                Log.Warning(exception);
                            }
                        }
                        else
                            files.Add(location);
                    }
                }
                // Files not yet valid are fetched in one login session; sky\blue.jpg is requested
                // as Info.Path + "/sky/blue.jpg" and written to Destination\sky\blue.jpg.
                if (files.Count > 0)
                {
                    if (sender.client.Login())
                    {
                        foreach (string file in files)
                        {
                            string remoteLocation = sender.client.Info.Path + '/' + file.Replace('\\', '/');
                            string localLocation = Path.Combine(destination, file);
                            sender.client.DownloadFile(remoteLocation, localLocation);
                        }
                        sender.client.Logout();
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception escaping the steps above, such as from folder creation or the
                // login, ends the rest of the save and is only logged.
                Log.Error(exception);
            }
        }

        /*
		====================================================
		OnClosing()
		====================================================
		*/
        protected void OnClosing(object sender, FormClosingEventArgs e)
        {
            // Runs however the form closes, whether by OK, by Cancel or by the window frame.
            this.cache.Dispose();
        }

        /*
		====================================================
		Files
		====================================================
		*/
        protected virtual List<string> Files
        {
            get
            {
                // Returns a new list each time, so callers may change it without touching the
                // stored array; the first call may contact the server through GetFiles.
                List<string> l = new List<string>();
                foreach (string item in this.GetFiles())
                    l.Add(item);
                return l;
            }
        }

        /*
		====================================================
		GetFiles()
		====================================================
		*/
        protected string[] GetFiles()
        {
            // Loads only once: the load handler always leaves files non-null, so later calls
            // return the stored array.
            if (this.files == null)
            {
                ProgressDialog dialog = ProgressDialog.CreateIndefinite(
                    new ProgressHandler(ResourcesBrowserDialog.OnLoadProgress)
                );
                dialog.InfoText = Localized.String["Loading.Info"];
                dialog.InfoImage = ProgressDialog.GenericImage;
                dialog.Run(this);
            }
			return this.files;
        }
        protected void OnPhotoListFallbackEvent(PhotoList photos, string location, Photo photo)
        {
            try
            {
                // Failing to queue the download is logged and the photo is left as it is.
                TaskScheduler.Default.Queue.Add(new FileDownloadTask(this, location, photo), 10);
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }
        }

        /*
		====================================================
		OnSelectClick(),
		OnOkClick(),
		OnSelectAllClick(),
		OnDeselectAllClick()
		====================================================
		*/
        protected void OnSelectClick(object sender, EventArgs e)
        {
            // Locations is rebuilt on each call; an index outside it, such as -1 with nothing
            // selected, is ignored.
            int index = this.dataView.SelectedIndex;
            string[] locations = this.Locations;
            if (index >= 0 && index < locations.Length)
                this.validator.Toggle(locations[index]);
        }
        protected void OnOkClick(object sender, EventArgs e)
        {
            // With nothing selected, no save runs and Synchronize is skipped, but the dialog still
            // closes.
            if (this.validator.Locations.Count > 0)
            {
                ProgressDialog dialog = ProgressDialog.CreateIndefinite(
                    new ProgressHandler(ResourcesBrowserDialog.OnSaveProgress)
                );
                dialog.InfoText = Localized.String["Downloading.Info"];
                dialog.InfoImage = ProgressDialog.GenericImage;
                dialog.Run(this);
                // Runs after the save handler, so the subclass works with the files just written.
                this.Synchronize();
            }
            this.Close();
        }
        protected void OnSelectAllClick(object sender, EventArgs e)
        {
            // Every location is marked selected, replacing any earlier false entry.
            foreach (string location in this.Locations)
                this.validator.Locations[location] = true;
            // Invalidate follows each direct change to the validator's Locations, here and in
            // OnDeselectAllClick.
            this.validator.Invalidate();
        }
        protected void OnDeselectAllClick(object sender, EventArgs e)
        {
            this.validator.Locations.Clear();
            this.validator.Invalidate();
        }

        /*
		====================================================
		OnFilterComboBoxSelectedValueChanged()
		====================================================
		*/
        protected virtual void OnFilterComboBoxSelectedValueChanged(object sender, EventArgs e)
        {
        }

        /*
		====================================================
		UpToDate()
		====================================================
		*/
        protected virtual void UpToDate()
        {
        }

        /*
		====================================================
		Fenrinix.Gui.Dialogs.ResourcesBrowserDialog.FileDownloadTask [class]
		====================================================
		*/
        public class FileDownloadTask : ITask
        {
            /// <summary>
            /// Downloads one file that the cache asked for into its local path, with the result
            /// kept across runs so that repeated runs can retry.
            /// </summary>
            protected ResourcesBrowserDialog dialog;
            protected string location;
            protected Photo photo;
            /// <summary>
            /// 1 after a successful download; otherwise it starts at -1 and drops by one after each
            /// failed run.
            /// </summary>
            protected int result;

            /*
			====================================================
			FileDownloadTask()
			====================================================
			*/
            public FileDownloadTask(ResourcesBrowserDialog dialog, string location, Photo photo)
            {
                this.dialog = dialog;
                this.location = location;
                this.photo = photo;
                this.result = -1;
            }

            /*
			====================================================
			Run()
			====================================================
			*/
            public bool Run()
            {
                // Remote path: the local path minus cache.Location, with '\' turned into '/',
                // appended to the server folder.
                string remoteLocation = this.dialog.client.Info.Path + '/' + location.Substring(this.dialog.cache.Location.Length).Replace('\\', '/');
                if (this.dialog.client.Login())
                {
                    if (this.dialog.client.DownloadFile(remoteLocation, this.location))
                        this.result = 1;
                    this.dialog.client.Logout();
                }
                // Trace of failed runs: result -1, -2, -3, -4 and -5 each return false and
                // decrement, so a sixth failed run sees -6 and returns true; success returns true
                // at once.
                if (this.result == 1 || this.result < - 5)
                    return true;
                this.result--;
                return false;
            }

            /*
			====================================================
			Complete()
			====================================================
			*/
            public void Complete()
            {
                try
                {
                    // The photo is reloaded from the file only if the file now exists; the cache
                    // refresh and the view notice below happen either way.
                    if (File.Exists(location))
                        this.photo.Invalidate(new FileInfo(this.location));
                }
                catch (Exception exception)
                {
                    Log.Error(exception);
                }
                this.dialog.cache.Refresh(location);

                // Only data views implementing IPhotoClient are told that the photo changed.
                if (this.dialog.dataView is IPhotoClient)
                    ((IPhotoClient)this.dialog.dataView).OnPhotoLoaded(this.photo);
            }

            /*
			====================================================
			Equals()
			====================================================
			*/
            public bool Equals(ITask obj)
            {
                // Two tasks are equal when they serve the same dialog and the same local location;
                // the photo is not compared.
                FileDownloadTask task = obj as FileDownloadTask;
                if (task == null)
                    return false;
                if (task == this)
                    return true;
                if (dialog != task.dialog)
                    return false;
                if (!this.location.Equals(task.location))
                    return false;
                return true;
            }

            /*
			====================================================
			MatchID()
			====================================================
			*/
            public bool MatchID(object id)
            {
                // Matches by reference, so passing this task's dialog as id matches every task
                // made for that dialog.
                if (id != this.dialog)
                    return false;
                return true;
            }
        }
    }

    /*
	====================================================
	Fenrinix.Gui.Dialogs.BackgroundsBrowserDialog [class]
	====================================================
    */
    public class BackgroundsBrowserDialog : ResourcesBrowserDialog
    {
        /*
		====================================================
		BackgroundsBrowserDialog()
		====================================================
		*/
        public BackgroundsBrowserDialog()
            : base(Preferences.Locations.RemoteBackgrounds)
        {
            // The base constructor has already run CreateDataView, and with it the server listing,
            // before the title is set.
            this.Text = Localized.String["BackgroundsBrowserDialog.Title"];
        }

        /*
		====================================================
		Destination
		====================================================
		*/
        public override string Destination
        {
            // Folder of the user's own backgrounds, where OnSaveProgress writes the selected
            // files.
            get { return Preferences.Locations.UserBackgrounds; }
        }
        public override string[] Locations
        {
            get
            {
                // Order follows the data view's Backgrounds indices, which OnSelectClick relies on
                // to map SelectedIndex to a location.
                Backgrounds backgrounds = ((BackgroundDataView)this.dataView).Backgrounds;
                string[] locations = new string[backgrounds.Count];
                for (int index = 0; index < backgrounds.Count; index++)
                    locations[index] = backgrounds[index].Location;
                return locations;
            }
        }

        /*
		====================================================
		Files
		====================================================
		*/
        protected override List<string> Files
        {
            get
            {
                PhotoList photos = Preferences.Current.Backgrounds.Photos;
                List<string> l = new List<string>();
                foreach (string item in this.GetFiles())
                {
                    // Names containing "thumbnail." are dropped, and only names ending in .jpg,
                    // .bmp or .tif are kept; EndsWith is case-sensitive, so a name ending in
                    // ".JPG" is skipped.
                    if (!item.Contains("thumbnail."))
                    {
                        if (item.EndsWith(".jpg") || item.EndsWith(".bmp") || item.EndsWith(".tif"))
                        {
                            // Server separators become local ones before the comparison with the
                            // user's backgrounds, and names similar to one of those are left out.
                            string location = item.Replace('/', Path.DirectorySeparatorChar);
                            // Server paths such as sky/blue.jpg become sky\blue.jpg on Windows
                            // before the Similar check against the user's photos.
                            if (!photos.Similar(location))
                                l.Add(location);
                        }
                    }
                }
                return l;
            }
        }

        /*
		====================================================
		Synchronize()
		====================================================
		*/
        protected override void Synchronize()
        {
            // Refreshes the user's backgrounds after OK has saved files into Destination.
            Preferences.Current.Backgrounds.Refresh();
        }

        /*
		====================================================
		UpToDate()
		====================================================
		*/
        protected override void UpToDate()
        {
            AlertDialog.Show(
                Localized.String["BackgroundsUpToDateDialog.Message"],
                Localized.String["BackgroundsUpToDateDialog.Title"],
                MessageBoxButtons.OK, MessageBoxIcon.Information
            );
        }

        /*
		====================================================
		CreateDataView()
		====================================================
		*/
        protected override ToolDataView CreateDataView()
        {
            // Runs inside the base constructor; reading this.Files below makes the first server
            // listing through GetFiles.
            BackgroundDataView dataView = new BackgroundDataView(null);

            // The Backgrounds collection is built over the same cache that the filtered file list
            // is added to next.
            Backgrounds backgrounds = new Backgrounds(this.cache);
            cache.Add(this.Files);

            string[] filters = backgrounds.Filters;
            if (filters != null && filters.Length > 0)
            {
                // The first filter is applied and later shown as selected; the combo's change
                // handler is not attached yet at this point.
                backgrounds.Filter = filters[0];
                this.filterBox.Items.Clear();
                foreach (string filter in filters)
                {
                    if (filter != null)
                    {
                        string key = filter + ".Filter";
                        string entry = Localized.String[key];
                        // Looks up "<filter>.Filter"; when Localized.String returns that key
                        // unchanged, the raw filter name is shown instead.
                        this.filterBox.Items.Add(!string.Equals(key, entry) ? entry : filter);
                    }
                }
                this.filterBox.SelectedIndex = 0;
            }

            dataView.AllowDoubleClick = true;
            dataView.HasHorizontalScroller = false;
            dataView.HasVerticalScroller = true;
            dataView.LayoutMode = DataView.LayoutModes.Vertical;
            dataView.Backgrounds = backgrounds;
            dataView.Validator = this.validator;

            return dataView;
        }

        /*
		====================================================
		OnFilterComboBoxSelectedValueChanged()
		====================================================
		*/
        protected override void OnFilterComboBoxSelectedValueChanged(object sender, EventArgs e)
        {
            try
            {
                Backgrounds backgrounds = ((BackgroundDataView)this.dataView).Backgrounds;
                // Backgrounds.Filters is indexed by the combo's SelectedIndex; a bad index throws,
                // the exception is only logged, and the view is left unchanged.
                backgrounds.Filter = backgrounds.Filters[this.filterBox.SelectedIndex];
                ((BackgroundDataView)this.dataView).Backgrounds = null;
                ((BackgroundDataView)this.dataView).Backgrounds = backgrounds;
                // The view is given null and then the same Backgrounds again before
                // RefreshDataSource reloads it.
                this.dataView.RefreshDataSource();
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }
        }
    }
}
