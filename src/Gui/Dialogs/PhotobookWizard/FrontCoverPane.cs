/*
 * Builds the photobook's front cover from three user choices: a cover photo, a background and a
 * title. Each choice is written to the owner's Generator, and then the pane's own Document has its
 * front cover page rebuilt through SetupXPage and shown in the PageView. The two list validators
 * are set from the generator's current cover image and background, so each list marks the chosen
 * item. Each time the pane is given a parent, it reapplies the generator's Paper and redraws the
 * preview. CleanUp disposes the document, so InvalidatePreview must not run after it.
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

    public class FrontCoverPane : PhotobookWizardDialog.Pane
    {
        protected TextBox titleTextBox;

        protected PageView pageView;

        protected PhotoDataView photoView;

        protected BackgroundDataView backgroundView;

        /// <summary>
        /// A document that holds only a front cover page and exists only for the preview. This pane
        /// creates it, opens it and disposes it in CleanUp.
        /// </summary>
        protected Document document;

        public FrontCoverPane(PhotobookWizardDialog owner) : base(owner)
        {
            this.document = new Document(DocumentStyle.Photobook);

            this.document.FrontCover = new Page(PageStyle.FrontCover);
            // Undo is turned off before Open, so the cover rebuilds that InvalidatePreview makes
            // happen with undo disabled.
            this.document.UndoManager.Enabled = false;
            this.document.Open();
            // The handler only repaints the PageView frame. It is detached again in CleanUp before
            // the document is disposed.
            this.document.Changed += new DocumentEventHandler(OnDocumentChanged);

            this.titleTextBox = new TextBox();
            this.titleTextBox.Dock = DockStyle.Fill;
            this.titleTextBox.Location = new Point(3, 16);
            this.titleTextBox.Size = new Size(258, 20);
            this.titleTextBox.TabIndex = 0;
            // The title box starts from the generator's current title. TextChanged is hooked only
            // after Text is set, so this first assignment does not write the title back or rebuild
            // the preview.
            this.titleTextBox.Text = this.owner.Generator.CoverTitle;
            this.titleTextBox.TextChanged += new EventHandler(OnDocumentTitleChanged);

            GroupBox titleGroupBox = new GroupBox();
            titleGroupBox.SuspendLayout();
            titleGroupBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            titleGroupBox.Controls.Add(this.titleTextBox);
            titleGroupBox.Location = new Point(228, 11);
            titleGroupBox.Size = new Size(214, 41);
            titleGroupBox.TabIndex = 0;
            titleGroupBox.TabStop = false;
            titleGroupBox.Text = Localized.String["DocumentCoverTitle.Info"];
            titleGroupBox.ResumeLayout();

            this.pageView = new PageView();
            this.pageView.BorderStyle = BorderStyle.None;
            this.pageView.Dock = DockStyle.Fill;
            this.pageView.DoubleBuffer = true;
            this.pageView.BackColor = SystemColors.Control;
            this.pageView.Location = new Point(3, 16);
            this.pageView.Page = null;
            this.pageView.Size = new Size(208, 265);
            this.pageView.Spacing = new Size(15, 15);
            this.pageView.TabIndex = 0;
            // The view shows the document's own FrontCover instance, so rebuilding that page in
            // InvalidatePreview changes what this view draws.
            this.pageView.Page = this.document.FrontCover;

            GroupBox previewGroupBox = new GroupBox();
            previewGroupBox.SuspendLayout();
            previewGroupBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            previewGroupBox.Controls.Add(this.pageView);
            previewGroupBox.Location = new Point(228, 58);
            previewGroupBox.Size = new Size(214, 284);
            previewGroupBox.TabIndex = 1;
            previewGroupBox.TabStop = false;
            previewGroupBox.Text = Localized.String["DocumentCoverPreview.Info"];
            previewGroupBox.ResumeLayout();

            // The photo list's validator is seeded with the current cover image.
            // InvalidatePhotoValidator later replaces it with a fallback to the first generator
            // image.
            GenericValidator v = new GenericValidator();
            v.Location = this.owner.Generator.CoverImage;

            this.photoView = new PhotoDataView(this.owner.SliderDataSource);
            this.photoView.HasHorizontalScroller = true;
            this.photoView.BorderStyle = BorderStyle.None;
            this.photoView.AllowEmptySelection = true;
            this.photoView.AllowSelection = true;
            this.photoView.ColumnHeight = 16;
            this.photoView.Dock = DockStyle.Fill;
            this.photoView.DoubleBuffer = true;
            this.photoView.PhotoList = null;
            this.photoView.ShowToolTips = true;
            this.photoView.Size = new Size(211, 309);
            this.photoView.TabIndex = 1;
            // The list offers the owner's SelectedPhotos, not the whole library.
            this.photoView.PhotoList = this.owner.SelectedPhotos;
            this.photoView.Validator = v;
            this.photoView.ItemClicked += new EventHandler(this.OnPhotoViewItemClicked);

            TabPage photosTabPage = new TabPage();
            photosTabPage.SuspendLayout();
            photosTabPage.Controls.Add(this.photoView);
            photosTabPage.Location = new Point(4, 22);
            photosTabPage.Padding = new Padding(3);
            photosTabPage.Size = new Size(211, 309);
            photosTabPage.TabIndex = 0;
            photosTabPage.Text = Localized.String["DocumentCoverPhoto.Action"];
            photosTabPage.UseVisualStyleBackColor = true;
            photosTabPage.ResumeLayout(false);

            this.backgroundView = new BackgroundDataView(owner.SliderDataSource);
            this.backgroundView.AllowDrag = false;
            this.backgroundView.BorderStyle = BorderStyle.None;
            this.backgroundView.HasFilterBox = true;
            this.backgroundView.HasVerticalScroller = true;
            this.backgroundView.Dock = DockStyle.Fill;
            this.backgroundView.Location = new Point(0, 0);
            this.backgroundView.Size = new Size(211, 309);
            this.backgroundView.LayoutMode = DataView.LayoutModes.Vertical;
            this.backgroundView.ItemClicked += new EventHandler(OnBackgroundViewItemClicked);
            // Backgrounds come from the preferences. Their Filter is set later, in
            // OnParentChanged, from the generator's paper, because the paper can still change
            // before this pane is shown.
            this.backgroundView.Backgrounds = Preferences.Current.Backgrounds;
            this.backgroundView.Validator = new BackgroundValidator();

            TabPage backgroundTabPage = new TabPage();
            backgroundTabPage.SuspendLayout();
            backgroundTabPage.Controls.Add(this.backgroundView);
            backgroundTabPage.Location = new Point(4, 22);
            backgroundTabPage.Padding = new Padding(3);
            backgroundTabPage.Size = new Size(211, 309);
            backgroundTabPage.TabIndex = 1;
            backgroundTabPage.Text = Localized.String["DocumentCoverBackground.Action"];
            backgroundTabPage.UseVisualStyleBackColor = true;
            backgroundTabPage.ResumeLayout(false);

            TabControl pictureTabControl = new TabControl();
            pictureTabControl.SuspendLayout();
            pictureTabControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            pictureTabControl.Controls.Add(photosTabPage);
            pictureTabControl.Controls.Add(backgroundTabPage);
            pictureTabControl.Location = new Point(3, 11);
            pictureTabControl.SelectedIndex = 0;
            pictureTabControl.Size = new Size(219, 335);
            pictureTabControl.TabIndex = 2;
            pictureTabControl.ResumeLayout(false);

            this.SuspendLayout();
            this.Controls.Add(pictureTabControl);
            this.Controls.Add(previewGroupBox);
            this.Controls.Add(titleGroupBox);
            this.Size = new Size(455, 349);
            this.Text = Localized.String["PhotobookWizardDialogFrontCoverPane.Info"];
            this.ResumeLayout(false);

            // This seeds the background validator with the current cover background, as the photo
            // validator was seeded above.
            this.InvalidateBackgroundValidator();
        }

        public override Image Image {
            get {
                return Localized.Image["FrontCoverPane.Medium"];
            }
        }

        public override string HelpText {
            get {
                return Localized.String["PhotobookWizardDialogFrontCoverPane.Help"];
            }
        }

        public override string ToolTipText {
            get {
                return Localized.String["PhotobookWizardDialogFrontCoverPane.Hint"];
            }
        }

        /// <summary>
        /// The null check makes a second call do nothing, for example an explicit CleanUp followed
        /// by the one from Dispose.
        /// </summary>
        public override void CleanUp()
        {
            if (this.document != null) {
                this.document.Changed -= new DocumentEventHandler(OnDocumentChanged);
                this.document.Dispose();
                this.document = null;
            }
        }

        /// <summary>
        /// This runs on every reparenting. Generator.Paper may have changed since construction,
        /// because OptionsPane writes it, so the filter, photo validator and preview are refreshed
        /// before the pane is shown. A null parent (detaching) skips all of this.
        /// </summary>
        protected override void OnParentChanged(EventArgs e)
        {
            if (this.Parent != null) {
                this.backgroundView.Filter = owner.Generator.Paper;

                this.InvalidatePhotoValidator();
                this.InvalidatePreview();
            }

            base.OnParentChanged(e);
        }

        protected void OnPhotoViewItemClicked(object sender, EventArgs e)
        {
            // When there is no selected index, the click is ignored and the current cover image
            // stays as it is.
            if (this.photoView.SelectedIndex != -1) {
                Photo p = this.photoView.SelectedPhoto;
                // If an index is set but SelectedPhoto is null, CoverImage becomes null.
                // InvalidatePhotoValidator then falls back to the first generator image.
                this.owner.Generator.CoverImage = (p != null) ? p.Location : null;

                this.InvalidatePhotoValidator();
                this.InvalidatePreview();
            }
        }

        protected void OnBackgroundViewItemClicked(object sender, EventArgs e)
        {
            if (this.backgroundView.SelectedIndex != -1) {
                // The selected background is stored before the validator is refreshed, because
                // InvalidateBackgroundValidator reads it back from the generator.
                this.owner.Generator.CoverBackground = this.backgroundView.SelectedBackground;

                this.InvalidateBackgroundValidator();
                this.InvalidatePreview();
            }
        }

        /// <summary>
        /// Only the frame is repainted here. The page content itself is rebuilt in
        /// InvalidatePreview.
        /// </summary>
        protected void OnDocumentChanged(Document document, DocumentEventArgs e)
        {
            this.pageView.InvalidateFrame();
        }

        protected void OnDocumentTitleChanged(object sender, EventArgs e)
        {
            // Every keystroke stores the title and rebuilds the whole cover page.
            this.owner.Generator.CoverTitle = this.titleTextBox.Text;
            this.InvalidatePreview();
        }

        /// <summary>
        /// Regenerates the cover from the generator's current settings. The SetupXPage call sits
        /// between BeginUpdate and EndUpdate, so its edits to the page happen inside one update of
        /// the document. The paper is then copied to the view. The document must still be non-null.
        /// </summary>
        protected void InvalidatePreview()
        {
            Page page = this.document.FrontCover;

            this.document.BeginUpdate();
            this.owner.Generator.SetupXPage(Preferences.Current.Layouts, page);
            this.document.EndUpdate();

            this.pageView.Paper = this.owner.Generator.Paper;
        }

        protected void InvalidatePhotoValidator()
        {
            GenericValidator validator = this.photoView.Validator as GenericValidator;
            if (validator != null) {
                string location = this.owner.Generator.CoverImage;
                // Example: if CoverImage is null and Images holds "a.jpg" and "b.jpg", the
                // validator marks "a.jpg". If Images is empty, the location stays null.
                if ((location == null) && (this.owner.Generator.Images.Count > 0)) {
                    location = this.owner.Generator.Images[0];
                }
                validator.Location = location;
            }
        }

        protected void InvalidateBackgroundValidator()
        {
            BackgroundValidator validator = this.backgroundView.Validator as BackgroundValidator;
            if (validator != null) {
                // Marks the generator's current cover background in the background list. A
                // validator of another type is left alone.
                validator.Background = this.owner.Generator.CoverBackground;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // CleanUp runs only on an explicit dispose, not from a finalizer, because it
                // touches other managed objects.
                this.CleanUp();
            }

            base.Dispose(disposing);
        }
    }
}
