/*
 * Shows the photo-library folder tree above a tile grid of the library's photos, with a splitter
 * between them and a slider for the tile size. The folder tree is the single static FolderView
 * owned by PhotoLibraryWidget. It is moved into this widget's panel each time the widget gains a
 * parent, and released when the widget loses one. While attached, the widget follows the library's
 * Changed event and points the grid's DocumentValidator at the controller's document. The splitter
 * position and tile size persist through Preferences.
 */
using System;
using System.Windows.Forms;
using Fenrinix.Core.Validators;
using Fenrinix.Gui.Views;
using Fenrinix.Gui.Views.Specialized;
using Fenrinix.Gui;

namespace Fenrinix.Gui.Controllers.Widgets
{
    /// <summary>
	/// Represents a document's photo library window.
	/// </summary>
    public class DocumentPhotosWidget: DocumentWidget
    {
        #region Private Classes

        private class Keys
        {
            public const string Splitter = "MainWindow.ManagerPane.PhotoTool.Splitter";
            /// <summary>
            /// This key differs from the one PhotoListWidget uses, so each widget remembers its own
            /// tile size.
            /// </summary>
            public const string PhotoSize = "MainWindow.ManagerPane.PhotoTool.ImageSize";
        }

        #endregion

        #region Protected Fields

        /// <summary>
        /// The panel containing the shared folder view.
        /// </summary>
        protected Panel libraryView;
        protected PhotoDataView dataView;
        protected Splitter splitter;
        protected ScaleSlider slider;
        /// <summary>
        /// Set by the first OnResumeRedraw, after the splitter has been restored and saving
        /// subscribed.
        /// </summary>
        protected bool loaded;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentPhotosWidget"/> class.
        /// </summary>
        /// <param name="controller">The controller</param>
        public DocumentPhotosWidget(DocumentController controller): base(controller) {
            loaded = false;

            #region 'libraryView'

            libraryView = new Panel();
            libraryView.Dock = DockStyle.Top;
            libraryView.Location = new System.Drawing.Point(0, 0);
            libraryView.Size = new System.Drawing.Size(150, 150);
            libraryView.TabIndex = 0;
            libraryView.Padding = new Padding(0, 0, 0, 2);

            #endregion
            #region 'splitter'

            splitter = new Splitter();
            splitter.Dock = DockStyle.Top;
            splitter.Location = new System.Drawing.Point(0, 150);
            splitter.MinExtra = 140;
            splitter.MinSize = 150;
            splitter.Size = new System.Drawing.Size(150, 1);
            splitter.TabIndex = 1;
            splitter.TabStop = false;

            #endregion
            #region 'dataView'

            dataView = new PhotoDataView();
            dataView.AllowDrag = true;
            dataView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            dataView.DisplayMode = Views.DataView.DisplayModes.Tile;
            dataView.Location = new System.Drawing.Point(0, 0);
            dataView.Margin = new Padding(0);
            dataView.Size = new System.Drawing.Size(150, 128);
            dataView.TabIndex = 0;
            // Reuses the editor view's context menu provider, so Controller.DocumentEditorWidget
            // must already exist when this widget is constructed; a null there throws here.
            dataView.ContextMenuProvider = new Views.DataViewContextMenuHandler(Controller.DocumentEditorWidget.View.ContextMenuProvider);
            // The validator gets its document later, in OnParentChanged and OnDocumentChanged.
            dataView.Validator = new DocumentValidator();
            dataView.AllowDoubleClick = true;

            #endregion
            #region 'slider'

            slider = new ScaleSlider();
            slider.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            slider.Location = new System.Drawing.Point(16, 137);
            // The slider starts at the grid's own tile size. Its handler is attached before the
            // stored size is applied, so if setting Value raises ValueChanged, the grid takes the
            // stored size too.
            slider.Value = dataView.TileSize;
            slider.ValueChanged += OnSliderValueChanged;

            int photoSize;
            if(int.TryParse(Preferences.Current[Keys.PhotoSize], out photoSize))
                slider.Value = photoSize;

            #endregion

            // The grid is anchored on all sides and the slider to the bottom left, so resizing
            // this fill-docked panel stretches the grid while the slider stays in its corner.
            Panel panel = new Panel();
            panel.SuspendLayout();
            panel.Dock = DockStyle.Fill;
            panel.Controls.Add(dataView);
            panel.Controls.Add(slider);
            panel.Size = new System.Drawing.Size(150, 159);
            panel.ResumeLayout(false);

            #region 'editor'

            SuspendLayout();
            Dock = DockStyle.Fill;
            Controls.Add(splitter);
            Controls.Add(panel);
            Controls.Add(libraryView);
            Size = new System.Drawing.Size(150, 311);
            Text = Localized.String["PhotoLibrary.Info"];
            ResumeLayout(false);

            #endregion
        }

        #endregion

        #region Public Methods

        public override void OnDocumentChanged(Core.Document document, Core.DocumentEventArgs e) {
            DocumentValidator validator = dataView.Validator as DocumentValidator;
            // Only a DocumentValidator is updated; any other validator type is left alone.
            if(validator != null) {
                validator.Document = document;
            }
        }

        public override void OnResumeRedraw(MainWindow window) {
            if(!loaded) {
                Preferences preferences = Preferences.Current;

                int splitPosition;
                if(int.TryParse(preferences[Keys.Splitter], out splitPosition))
                    splitter.SplitPosition = splitPosition;

                preferences.Saving += OnPreferencesSaving;

                loaded = true;
            }
        }

        #endregion

        #region Protected Methods

        protected override void OnParentChanged(EventArgs e) {
            DocumentValidator validator = dataView.Validator as DocumentValidator;

            if(Parent != null) {
                // A control has only one parent, so the shared view is first taken out of
                // whichever panel held it, possibly a PhotoLibraryWidget's.
                if(PhotoLibraryWidget.SharedFolderView.Parent != null) {
                    PhotoLibraryWidget.SharedFolderView.Parent.Controls.Remove(PhotoLibraryWidget.SharedFolderView);
                }
                libraryView.SuspendLayout();
                libraryView.Controls.Clear();
                libraryView.Controls.Add(PhotoLibraryWidget.SharedFolderView);
                libraryView.ResumeLayout(true);

                // Each attach binds the grid to the library's current data source and subscribes
                // to Changed. The detach branch undoes both.
                dataView.PhotoList = Preferences.Current.PhotoLibrary.DataSource;

                if(validator != null) {
                    validator.Document = Controller.Document;
                }
                Preferences.Current.PhotoLibrary.Changed += OnPhotoLibraryChanged;
            }
            else {
                Preferences.Current.PhotoLibrary.Changed -= OnPhotoLibraryChanged;
                libraryView.Controls.Clear();
                dataView.PhotoList = null;

                if(validator != null) {
                    validator.Document = null;
                }
            }
            base.OnParentChanged(e);
        }

        protected void OnPhotoLibraryChanged(FolderViewDataSource dataSource, FolderViewDataSourceEventArgs e) {
            // Only a location change rebinds the grid; other kinds of change leave its list as it
            // is.
            if(e.LocationChanged && dataView != null) {
                dataView.PhotoList = ((PhotoLibrary)dataSource).DataSource;
            }
        }

        protected override void Dispose(bool disposing) {
            if(disposing) {
                Preferences.Current.Saving -= OnPreferencesSaving;
            }
            base.Dispose(disposing);
        }

        protected void OnPreferencesSaving(Preferences preferences) {
            // Both values are written as integer strings, which the int.TryParse calls on load
            // read back.
            preferences[Keys.Splitter] = splitter.SplitPosition.ToString();
            preferences[Keys.PhotoSize] = slider.Value.ToString();
        }

        protected void OnSliderValueChanged(object sender, EventArgs e) {
            dataView.TileSize = slider.Value;
        }

        #endregion
    }
}
