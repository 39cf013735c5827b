/*
 * Hosts the one FolderView instance for the photo library, which every widget that shows the
 * library's folders shares. The static constructor creates it and binds it to
 * Preferences.Current.PhotoLibrary, so preferences must be available when the class is first used.
 * When this widget gains a parent, it pulls the shared view out of its current host and into its
 * own panel. When it loses its parent, it only empties the panel.
 */
using System;
using System.Windows.Forms;
using Fenrinix.Gui.Views;
using Fenrinix.Gui.Dialogs;
using Fenrinix.Gui.Views.Specialized;
using Fenrinix.Win32;

namespace Fenrinix.Gui.Controllers.Widgets {
    /// <summary>
    /// Represents a document's photo library window.
    /// </summary>
    public class PhotoLibraryWidget : MainWindow.Controller.Widget<DocumentController> {
        #region Public Static Fields

        /// <summary>
        /// Created once in the static constructor. It can sit in only one panel at a time, so the
        /// widget attached last is the one that shows it.
        /// </summary>
        public static readonly FolderView SharedFolderView;

        #endregion

        #region Public Static Constructors

        /// <summary>
        /// Initializes the static members of the <see cref="PhotoLibraryWidget"/> class.
        /// </summary>
        static PhotoLibraryWidget() {
            SharedFolderView = new FolderView();
            SharedFolderView.Dock = DockStyle.Fill;
            SharedFolderView.DataSource = Preferences.Current.PhotoLibrary;
        }

        #endregion

        #region Protected Fields

        /// <summary>
        /// The panel containing the folder view.
        /// </summary>
        protected Panel folderView;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PhotoLibraryWidget"/> class.
        /// </summary>
        public PhotoLibraryWidget(DocumentController controller): base(controller) {
            #region 'folderView'

            folderView = new Panel();
            folderView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            folderView.Location = new System.Drawing.Point(0, 0);
            folderView.Margin = new Padding(0);
            // The panel is anchored, not docked: it starts 269 pixels high inside the 300-pixel
            // widget and stretches with it.
            folderView.Size = new System.Drawing.Size(150, 269);

            #endregion

            #region 'editor'

            SuspendLayout();
            Controls.Add(folderView);
            Size = new System.Drawing.Size(150, 300);
            Text = Localized.String["PhotoLibrary.Info"];
            ResumeLayout(false);

            #endregion
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets whether the controller may be closed.
        /// </summary>
        public override bool CanClose {
            get {
                return true;
            }
        }

        #endregion

        #region Protected Methods

        protected override void OnParentChanged(EventArgs e) {
            if(Parent != null) {
                if(SharedFolderView.Parent != null) {
                    SharedFolderView.Parent.Controls.Remove(SharedFolderView);
                }
                folderView.SuspendLayout();
                folderView.Controls.Clear();
                folderView.Controls.Add(SharedFolderView);
                folderView.ResumeLayout(false);
            }
            else {
                // Clearing the panel releases the shared view for another host. Controls.Clear
                // removes it without disposing it.
                folderView.Controls.Clear();
            }
            base.OnParentChanged(e);
        }
        #endregion
    }
}
