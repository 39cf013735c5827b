/*
 * Lets the user browse folders of the owner's PhotoLibrary and mark photos for the book. Marks
 * live in the owner's shared Validator. A click toggles one photo, while select all and deselect
 * all cover every file of the list shown; these come from the context menu or from the wizard's
 * primary and secondary buttons. Each change ends with owner.InvalidatePhotos. The photo list
 * follows the library and is replaced whenever the library reports a location change. The splitter
 * position is restored from preferences on the first layout and saved in CleanUp.
 */
namespace Fenrinix.Gui.Dialogs.PhotobookWizard
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    using Fenrinix.Core;
    using Fenrinix.Core.Validators;
    using Fenrinix.Gui.Views;
    using Fenrinix.Gui.Views.Specialized;

    public class PhotosPane : PhotobookWizardDialog.Pane
    {
        protected PhotoDataView photoView;

        protected FolderView folderView;

        protected Splitter splitter;

        /// <summary>
        /// Guards the one-time restore of the splitter position in OnAfterLayout.
        /// </summary>
        private bool loaded;

        public PhotosPane(PhotobookWizardDialog owner) : base(owner)
        {
            ContextMenuStrip contextMenu = new ContextMenuStrip();
            contextMenu.Items.Add(Localized.String["SelectAll.Action"], null, new EventHandler(OnSelectAllPhotosClicked));
            contextMenu.Items.Add(Localized.String["DeselectAll.Action"], null, new EventHandler(OnDeselectAllPhotosClicked));

            this.loaded = false;

            this.folderView = new FolderView();
            this.folderView.DataSource = null;
            this.folderView.Dock = DockStyle.Left;
            this.folderView.Location = new Point(0, 0);
            this.folderView.Size = new Size(150, 349);
            this.folderView.TabIndex = 0;
            // CleanUp uses this binding both to find the library for unsubscribing and to see
            // whether it has already run.
            this.folderView.DataSource = owner.PhotoLibrary;

            this.splitter = new Splitter();
            this.splitter.Dock = DockStyle.Left;
            this.splitter.Location = new Point(0, 150);
            this.splitter.MinExtra = 140;
            this.splitter.MinSize = 150;
            this.splitter.Size = new Size(2, 150);
            this.splitter.TabIndex = 1;
            this.splitter.TabStop = false;

            this.photoView = new PhotoDataView(this.owner.SliderDataSource);
            this.photoView.HasHorizontalScroller = true;
            this.photoView.AllowEmptySelection = true;
            this.photoView.AllowSelection = true;
            this.photoView.ColumnHeight = 16;
            this.photoView.Dock = DockStyle.Fill;
            this.photoView.DoubleBuffer = true;
            this.photoView.PhotoList = null;
            this.photoView.ShowToolTips = true;
            this.photoView.Size = new Size(305, 349);
            this.photoView.TabIndex = 1;
            this.photoView.PhotoList = this.owner.PhotoLibrary.DataSource;
            // The validator belongs to the owner, so marks made here are kept in the owner, not in
            // this pane.
            this.photoView.Validator = owner.Validator;
            this.photoView.ContextMenuStrip = contextMenu;
            this.photoView.ItemClicked += new EventHandler(OnPhotoViewItemClicked);

            Panel panel = new Panel();
            panel.SuspendLayout();
            panel.Controls.Add(this.photoView);
            panel.Dock = DockStyle.Fill;
            panel.Padding = new Padding(2, 0, 0, 0);
            panel.Location = new Point(150, 0);
            panel.Size = new Size(305, 349);
            panel.ResumeLayout(false);

            this.SuspendLayout();
            this.Controls.Add(this.splitter);
            this.Controls.Add(panel);
            this.Controls.Add(this.folderView);
            this.Size = new Size(455, 349);
            this.Text = Localized.String["PhotobookWizardDialogPhotosPane.Info"];
            this.ResumeLayout(false);

            this.owner.PhotoLibrary.Changed += new FolderViewDataSourceEventHandler(OnPhotoLibraryChanged);
        }

        public override Image Image {
            get {
                return Localized.Image["PhotosPane.Medium"];
            }
        }

        public override string HelpText {
            get {
                return Localized.String["PhotobookWizardDialogPhotosPane.Help"];
            }
        }

        public override string ToolTipText {
            get {
                return Localized.String["PhotobookWizardDialogPhotosPane.Hint"];
            }
        }

        public override string PrimaryButton {
            get {
                return Localized.String["SelectAll.Action"];
            }
        }

        public override string SecondaryButton {
            get {
                return Localized.String["DeselectAll.Action"];
            }
        }

        public override void OnPrimaryButtonClicked()
        {
            OnSelectAllPhotosClicked(null, EventArgs.Empty);
        }

        public override void OnSecondaryButtonClicked()
        {
            OnDeselectAllPhotosClicked(null, EventArgs.Empty);
        }

        public override void OnAfterLayout()
        {
            if (!this.loaded) {
                this.loaded = true;

                int i;
                // The preference is stored as text. If it is missing or does not parse, the
                // splitter keeps its default position of 150.
                if (Int32.TryParse(Preferences.Current[Keys.Splitter], out i)) {
                    this.splitter.SplitPosition = i;
                }
            }
        }

        public override void CleanUp()
        {
            // The position is saved on every call. Only the detach below is skipped once
            // DataSource is already null.
            Preferences.Current[Keys.Splitter] = this.splitter.SplitPosition.ToString();

            if (this.folderView.DataSource != null) {
                this.folderView.DataSource.Changed -= new FolderViewDataSourceEventHandler(OnPhotoLibraryChanged);
                this.folderView.DataSource = null;
                this.photoView.PhotoList = null;
            }
        }

        protected void OnSelectAllPhotosClicked(object sender, EventArgs e)
        {
            PhotoList photos = photoView.PhotoList;
            if (photos != null) {
                foreach (string file in photos.Files) {
                    // Setting true adds or overwrites the entry, so files that are already marked
                    // stay marked. Invalidate runs once after the whole loop, not once per file.
                    this.owner.Validator.Locations[file] = true;
                }

                this.owner.Validator.Invalidate();
                this.owner.InvalidatePhotos();
            }
        }

        protected void OnDeselectAllPhotosClicked(object sender, EventArgs e)
        {
            PhotoList photos = photoView.PhotoList;
            if (photos != null) {
                foreach (string file in photos.Files) {
                    // Deselecting removes each file's entry rather than storing false.
                    this.owner.Validator.Locations.Remove(file);
                }

                this.owner.Validator.Invalidate();
                this.owner.InvalidatePhotos();
            }
        }

        protected void OnPhotoLibraryChanged(FolderViewDataSource dataSource, FolderViewDataSourceEventArgs e)
        {
            // Only a location change replaces the list. Other library changes leave the current
            // view in place.
            if (e.LocationChanged) {
                this.photoView.PhotoList = ((PhotoLibrary)dataSource).DataSource;
            }
        }

        protected void OnPhotoViewItemClicked(object sender, EventArgs e)
        {
            Photo photo = this.photoView.SelectedPhoto;
            if (photo != null) {
                // Toggle flips a single mark. Unlike the bulk paths, no Invalidate call follows
                // here.
                this.owner.Validator.Toggle(photo.Location);
                this.owner.InvalidatePhotos();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.CleanUp();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The preference key under which the splitter position is kept between sessions.
        /// </summary>
        private class Keys {
            public const string Splitter = "PhotobookWizardDialog.Photos.Splitter";
        }
    }
}
