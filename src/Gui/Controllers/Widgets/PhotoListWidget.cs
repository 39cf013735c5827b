/*
 * Lists the photo library's photos as tiles, with a slider for the tile size and a context menu
 * whose single entry moves a photo's file to the recycle bin. The list follows the library.
 * Attaching to a parent binds the view to the library's data source and subscribes to its Changed
 * event, detaching undoes both, and a location change rebinds the list. The tile size is restored
 * in the constructor and saved under this widget's own key whenever preferences save.
 */
using System;
using System.Windows.Forms;
using Fenrinix.Gui.Views;
using Fenrinix.Gui.Views.Specialized;

namespace Fenrinix.Gui.Controllers.Widgets
{
    /// <summary>
    /// Represents a selected photo list window.
    /// </summary>
    public class PhotoListWidget : MainWindow.Controller.Widget<DocumentController>
    {
        #region Private Classes

        private class Keys
        {
            public const string PhotoSize = "MainWindow.ManagerPane.ImageSize";
        }

        #endregion

        #region Protected Fields

        protected PhotoDataView view;
        protected SliderView slider;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PhotoListWidget"/> class.
        /// </summary>
        public PhotoListWidget(DocumentController controller)
            : base(controller)
        {
            #region 'view'

            view = new PhotoDataView();
            view.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            view.Location = new System.Drawing.Point(2, 0);
            // Menus come from ContextMenuProvider below, wrapped in the shared handler type.
            view.ContextMenuProvider = new DataViewContextMenuHandler(ContextMenuProvider);
            view.Margin = new System.Windows.Forms.Padding(0);
            view.Size = new System.Drawing.Size(296, 269);
            view.TabIndex = 0;

            #endregion
            #region 'slider'

            slider = new ScaleSlider();
            slider.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            slider.Location = new System.Drawing.Point(182, 273);
            slider.TabIndex = 1;
            slider.TabStop = false;
            // The slider starts at the view's tile size. Its handler is attached before the stored
            // size is applied, so if that assignment raises ValueChanged, the view follows it.
            slider.Value = view.TileSize;
            slider.ValueChanged += OnPhotoScaleSliderValueChanged;

            int photoSize;
            if (int.TryParse(Preferences.Current[Keys.PhotoSize], out photoSize))
                slider.Value = photoSize;

            #endregion

            #region 'editor'

            SuspendLayout();
            Controls.Add(slider);
            Controls.Add(view);
            Size = new System.Drawing.Size(300, 300);
            Text = Localized.String["PhotoList.Info"];
            ResumeLayout(false);
            // Saving is subscribed right away because the one saved value is already restored at
            // this point. Dispose removes the subscription.
            Preferences.Current.Saving += OnPreferencesSaving;

            #endregion
        }

        #endregion

        #region Protected Methods

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Preferences.Current.Saving -= OnPreferencesSaving;
                view.DataSource = null;
            }
            base.Dispose(disposing);
        }

        protected override void OnParentChanged(EventArgs e)
        {
            PhotoLibrary library = Preferences.Current.PhotoLibrary;
            if (Parent != null)
            {
                library.Changed += OnPhotoLibraryChanged;
                view.PhotoList = library.DataSource;
            }
            else
            {
                library.Changed -= OnPhotoLibraryChanged;
                view.PhotoList = null;
            }
            base.OnParentChanged(e);
        }

        protected void OnPhotoLibraryChanged(FolderViewDataSource dataSource, FolderViewDataSourceEventArgs e)
        {
            // Only a location change replaces the list. The cast expects the sender to be the
            // PhotoLibrary itself.
            if (e.LocationChanged)
            {
                view.PhotoList = ((PhotoLibrary)dataSource).DataSource;
            }
        }

        protected void OnPhotoScaleSliderValueChanged(object sender, EventArgs e)
        {
            view.TileSize = slider.Value;
        }

        protected void OnPreferencesSaving(Preferences preferences)
        {
            preferences[Keys.PhotoSize] = slider.Value.ToString();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Finds the file through the Tag of the menu that owns the clicked item, which
        /// ContextMenuProvider sets. A missing owner or Tag does nothing.
        /// </summary>
        protected void OnMoveToRecycleBinClicked(object sender, EventArgs e)
        {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            if (item != null)
            {
                ContextMenuStrip strip = item.Owner as ContextMenuStrip;
                string location = (strip != null) ? strip.Tag as string : null;
                if (location != null)
                {
                    Win32.External.MoveToTrash(location);
                }
            }
        }

        /// <summary>
        /// Builds a new menu on each request, but only when the selected item is a Photo; for any
        /// other item it returns null.
        /// </summary>
        protected System.Windows.Forms.ContextMenuStrip ContextMenuProvider(DataViewSelection selection)
        {
            Core.Photo photo = selection.DataItem as Core.Photo;
            ContextMenuStrip strip = null;
            if (photo != null)
            {
                strip = new ContextMenuStrip();

                // The location is stored on the strip so the click handler can tell which file to
                // move.
                strip.Tag = photo.Location;

                strip.Items.Add(Localized.String["MoveToRecycleBin.Action"], null, OnMoveToRecycleBinClicked);
            }
            return strip;
        }

        #endregion
    }
}
