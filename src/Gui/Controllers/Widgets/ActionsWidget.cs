/*
 * Builds a vertical column of large buttons, one for each way to start work: a blank photobook, a
 * photobook from the wizard, a photobook from a photo-library folder, a photocalendar, a postcard,
 * a poster, or an existing file. Each button carries an Operations value in its Tag. The strip's
 * single ItemClicked handler switches on that value. It preloads the preference groups the chosen
 * path needs, runs a generator or a dialog, and hands the resulting document to
 * Controller.Document. A cancelled dialog leaves the current document as it was, and an exception
 * thrown during an action is shown in an alert titled with the widget's caption.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Fenrinix.Gui.Dialogs;
using Fenrinix.Core;
using Fenrinix.Core.Generators;
using Fenrinix.Gui.ToolStripRenderers;

namespace Fenrinix.Gui.Controllers.Widgets {
    /// <summary>
    /// Represents an actions widget.
    /// </summary>
    public class ActionsWidget: MainWindow.Controller.Widget<DocumentController> {
        #region Private Enums

        /// <summary>
        /// Every creation value ORs New (0x01) with its own high nibble, so a test of (value &amp;
        /// New) separates creating from opening; OpenDocument (0x70) has the low bit clear. As bit
        /// sets the values overlap: NewPhotobookFromFolder is 0x31, which contains every bit of
        /// NewPhotobook (0x11) and of NewPhotobookWithWizard (0x21). Only an exact comparison, as
        /// the click handler uses, tells them apart.
        /// </summary>
        [Flags]
        private enum Operations {
            New = 0x01,
            NewPhotobook = New | 0x10,
            NewPhotobookWithWizard = New | 0x20,
            NewPhotobookFromFolder = New | 0x30,
            NewPhotocalendar = New | 0x40,
            NewPostcard = New | 0x50,
            NewPoster = New | 0x60,
            OpenDocument = 0x70,
        }

        #endregion

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionsWidget"/> class.
        /// </summary>
        /// <param name="controller">The controller</param>
        public ActionsWidget(DocumentController controller)
            : base(controller) {
            ToolStripButton button;

            // The strip is filled between SuspendLayout and ResumeLayout, so adding the thirteen
            // items does not relayout after each one. Its size is set here, but its height is
            // recomputed once all items exist.
            ToolStrip toolstrip = new ToolStrip();
            toolstrip.SuspendLayout();
            toolstrip.AutoSize = false;
            toolstrip.BackColor = Color.Transparent;
            toolstrip.CanOverflow = false;
            toolstrip.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            toolstrip.GripStyle = ToolStripGripStyle.Hidden;
            toolstrip.ImageScalingSize = new System.Drawing.Size(128, 64);
            // Items stack from top to bottom. CanOverflow is off, so no item moves into an
            // overflow menu; a column that is too short is handled by the widget's scrolling.
            toolstrip.LayoutStyle = ToolStripLayoutStyle.VerticalStackWithOverflow;
            toolstrip.Location = new Point(0, 0);
            toolstrip.Padding = new Padding(0, 3, 0, 3);
            toolstrip.Renderer = new ActionToolStripRenderer();
            toolstrip.Size = new System.Drawing.Size(120, 280);
            toolstrip.TabIndex = 0;
            // Every button shares this handler, and the clicked item's Tag decides the action.
            toolstrip.ItemClicked += OnToolStripItemClicked;

            #region 'newPhotobook'
            
            // Each block below follows one pattern: the image and caption come from the Localized
            // tables, the tooltip holds the hint, and Tag stores the Operations value the handler
            // switches on. A separator follows every button except the last.
            button = new ToolStripButton();
            button.Image = Localized.Image["Photobook.Large"];
            button.Size = new System.Drawing.Size(118, 97);
            button.Text = Localized.String["CreateBook.Action"];
            button.TextImageRelation = TextImageRelation.ImageAboveText;
            button.ToolTipText = Localized.String["CreateBook.Hint"];
            button.Tag = Operations.NewPhotobook;
            toolstrip.Items.Add(button);

            toolstrip.Items.Add(new ToolStripSeparator());
            
            #endregion
            #region 'newPhotobookWithWizard'

            button = new ToolStripButton();
            button.Image = Localized.Image["Photobook.Large"];
            button.Size = new System.Drawing.Size(118, 97);
            button.Text = Localized.String["CreatePhotobookWithWizard.Action"];
            button.TextImageRelation = TextImageRelation.ImageAboveText;
            button.ToolTipText = Localized.String["CreatePhotobookWithWizard.Hint"];
            button.Tag = Operations.NewPhotobookWithWizard;
            toolstrip.Items.Add(button);

            toolstrip.Items.Add(new ToolStripSeparator());

            #endregion
            #region 'newPhotobookFromFolder'
            
            button = new ToolStripButton();
            button.Image = Localized.Image["PhotobookFromFolder.Large"];
            button.Size = new System.Drawing.Size(118, 97);
            button.Text = Localized.String["CreatePhotobookFromFolder.Action"];
            button.TextImageRelation = TextImageRelation.ImageAboveText;
            button.ToolTipText = Localized.String["CreatePhotobookFromFolder.Hint"];
            button.Tag = Operations.NewPhotobookFromFolder;
            toolstrip.Items.Add(button);

            toolstrip.Items.Add(new ToolStripSeparator());
            
            #endregion
            #region 'newPhotocalendar'

            button = new ToolStripButton();
            button.Image = Localized.Image["Photocalendar.Large"];
            button.Size = new System.Drawing.Size(118, 97);
            button.Text = Localized.String["CreateCalendar.Action"];
            button.TextImageRelation = TextImageRelation.ImageAboveText;
            button.ToolTipText = Localized.String["CreateCalendar.Hint"];
            button.Tag = Operations.NewPhotocalendar;
            toolstrip.Items.Add(button);
            
            toolstrip.Items.Add(new ToolStripSeparator());
            
            #endregion
            #region 'newPostcard'

            button = new ToolStripButton();
            button.Image = Localized.Image["Postcard.Large"];
            button.Size = new System.Drawing.Size(118, 97);
            button.Text = Localized.String["CreatePostcard.Action"];
            button.TextImageRelation = TextImageRelation.ImageAboveText;
            button.ToolTipText = Localized.String["CreatePostcard.Hint"];
            button.Tag = Operations.NewPostcard;
            toolstrip.Items.Add(button);

            toolstrip.Items.Add(new ToolStripSeparator());

            #endregion
            #region 'newPoster'

            button = new ToolStripButton();
            button.Image = Localized.Image["Poster.Large"];
            button.Size = new System.Drawing.Size(118, 97);
            button.Text = Localized.String["CreatePoster.Action"];
            button.TextImageRelation = TextImageRelation.ImageAboveText;
            button.ToolTipText = Localized.String["CreatePoster.Hint"];
            button.Tag = Operations.NewPoster;
            toolstrip.Items.Add(button);

            toolstrip.Items.Add(new ToolStripSeparator());

            #endregion
            #region 'openDocument'

            button = new ToolStripButton();
            button.Image = Localized.Image["Open.Large"];
            button.Size = new System.Drawing.Size(118, 97);
            button.Text = Localized.String["OpenFile.Action"];
            button.TextImageRelation = TextImageRelation.ImageAboveText;
            button.ToolTipText = Localized.String["OpenFile.Hint"];
            button.Tag = Operations.OpenDocument;
            toolstrip.Items.Add(button);

            #endregion
            #region 'widget'

            toolstrip.ResumeLayout(false);
            // The strip keeps its stacked height, and the widget scrolls where the column is
            // shorter.
            int height = toolstrip.Padding.Vertical;
            // Adds each item's height and vertical margin to the strip's vertical padding (3 + 3 =
            // 6 here). Separators are counted too, because they sit in the same Items collection.
            foreach (ToolStripItem item in toolstrip.Items)
                height += item.Height + item.Margin.Vertical;
            toolstrip.Height = height;
            SuspendLayout();
            // Seven buttons sized 97 pixels high already need 679 pixels, far more than the
            // 311-pixel widget set below, so AutoScroll is what makes the lower buttons reachable.
            AutoScroll = true;
            Controls.Add(toolstrip);
            Size = new Size(120, 311);
            Text = Localized.String["Actions.Info"];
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
                // The widget has nothing pending, so it never vetoes closing.
                return true;
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Unboxing a null Tag into Operations throws. The catch block recognizes that case by the
        /// null Tag and stays silent, while a failure inside an action shows its message. A Tag
        /// whose Operations value has no case, such as plain New, falls through the switch and does
        /// nothing.
        /// </summary>
        protected void OnToolStripItemClicked(object sender, ToolStripItemClickedEventArgs e) {
            try {
                // Exact match on the Tag value.
                switch((Operations)e.ClickedItem.Tag) {
                    case Operations.NewPhotobook:
                        // Each creation path shows PreloadDialog for the preference groups it uses
                        // before it reads Preferences.Current. The calendar path names six groups
                        // explicitly; the others pass Editor.
                        PreloadDialog.Show(Preferences.Properties.Editor);
                        // The shared Blank generator is given the current default background on
                        // every click, just before CreateDocument. A default that changed since
                        // the last document is therefore picked up.
                        PhotobookGenerator.Blank.CoverBackground = Preferences.Current.Backgrounds.DefaultBackground;
                        Controller.Document = PhotobookGenerator.Blank.CreateDocument(Preferences.Current.Layouts);
                        break;
                    case Operations.NewPhotocalendar:
                        PreloadDialog.Show(Preferences.Properties.Backgrounds | Preferences.Properties.Effects | Preferences.Properties.Fonts | Preferences.Properties.Layouts | Preferences.Properties.Products | Preferences.Properties.Templates);
                        // The using block disposes the dialog whatever the result. Only OK
                        // replaces the controller's document.
                        using(PhotocalendarFromTemplateDialog dialog = new PhotocalendarFromTemplateDialog(null)) {
                            if(dialog.ShowDialog() == DialogResult.OK) {
                                Controller.Document = dialog.Document;
                            }
                        }
                        break;
                    case Operations.NewPostcard:
                        PreloadDialog.Show(Preferences.Properties.Editor);
                        PostcardGenerator.Blank.Background = Preferences.Current.Backgrounds.DefaultBackground;
                        Controller.Document = PostcardGenerator.Blank.CreateDocument(Preferences.Current.Layouts);
                        break;
                    case Operations.NewPoster:
                        PreloadDialog.Show(Preferences.Properties.Editor);
                        PosterGenerator.Blank.Style = DocumentStyle.Poster;
                        PosterGenerator.Blank.Background = Preferences.Current.Backgrounds.DefaultBackground;
                        Controller.Document = PosterGenerator.Blank.CreateDocument(Preferences.Current.Layouts);
                        break;
                    case Operations.OpenDocument:
                        OpenDocumentDialog openDialog = new OpenDocumentDialog();
                        // This dialog's ShowDialog takes the paginator's current document and
                        // returns a bool instead of a DialogResult.
                        if(openDialog.ShowDialog(Controller.Paginator.Document)) {
                            Controller.Document = openDialog.Document;
                        }
                        break;
                    case Operations.NewPhotobookWithWizard:
                        PreloadDialog.Show(Preferences.Properties.Editor);
                        using(PhotobookWizardDialog wizard = new PhotobookWizardDialog()) {
                            if(wizard.ShowDialog() == DialogResult.OK) {
                                Controller.Document = wizard.Document;
                            }
                        }
                        break;
                    case Operations.NewPhotobookFromFolder:
                        PhotoLibrary library = Preferences.Current.PhotoLibrary;
                        // An empty photo library is rejected up front with an error alert, and no
                        // preload runs in that case.
                        if(!library.IsEmpty) {
                            PreloadDialog.Show(Preferences.Properties.Editor);
                            using(PhotobookFromFolderDialog folderDialog = new PhotobookFromFolderDialog(library)) {
                                if(folderDialog.ShowDialog() == DialogResult.OK) {
                                    Controller.Document = folderDialog.Document;
                                }
                            }
                        } else AlertDialog.Show(Localized.String["EmptyPhotoLibraryDialog.Message"],
                                Localized.String["EmptyPhotoLibraryDialog.Title"],
                                MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                        break;
                }
            }
            catch(Exception ex) {
                // A null Tag means the click hit an item with no action, such as a separator,
                // whose unboxing failed, so the exception is swallowed.
                if(e.ClickedItem.Tag != null) {
                    AlertDialog.Show(ex.Message, Text,
                            MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                }
            }
        }

        #endregion
    }
}
