/*
 * Shows a single poster paper-format box bound to the configured poster formats and keeps it and
 * the document's paper in step. When the document's paper changes, OnDocumentChanged selects the
 * matching entry; when the user commits a different format, the handler reformats the document,
 * first asking how to treat existing content unless the document is blank.
 */
using System;
using System.Windows.Forms;

using Fenrinix.Core;
using Fenrinix.Core.Utils;
using Fenrinix.Gui.Dialogs;

namespace Fenrinix.Gui.Controllers.Widgets.Details
{
    public class PosterDetailsView: DocumentActionsWidget.Details
    {
        public PosterDetailsView(DocumentActionsWidget widget):
            base(new string[] {
                Localized.String["PosterFormat.Info"] }, widget)
        {
            // Entries expose Key as the shown text and Value as the Paper, which is what
            // SelectedValue returns and what OnDocumentChanged sets.
            PaperFormatComboBox.DisplayMember = "Key";
            PaperFormatComboBox.ValueMember = "Value";
            PaperFormatComboBox.DataSource = Preferences.UI.Posters;
            // Only the user's pick reformats: binding the list selects its first entry too.
            PaperFormatComboBox.SelectionChangeCommitted += new EventHandler(OnPaperFormatComboBoxSelectedValueChanged);
        }

        public ComboBox PaperFormatComboBox
        {
            get { return this[0]; }
        }

        // Notify changes
        public override void OnDocumentChanged(Document document, DocumentEventArgs e)
        {
            if (document != null && e.PaperDidChange)
            {
                // Selection relies on the document's Paper equalling one of the bound values;
                // setting it programmatically does not raise SelectionChangeCommitted, so no
                // reformat follows.
                PaperFormatComboBox.SelectedValue = document.Paper;
            }
        }

       // Notifies the user changed face page's paper size
        protected void OnPaperFormatComboBoxSelectedValueChanged(object sender, EventArgs e)
        {
            // Has document?
            try
            {
                Document document = widget.Controller.Paginator.Document;
                if (document != null)
                {
                    // Get the template paper size
                    Paper newPaper = (Paper)PaperFormatComboBox.SelectedValue;
                    // Choosing the paper the document already has does nothing.
                    if (!document.Paper.Equals(newPaper))
                    {
                        // Get reformat style
                        DocumentReformatStyle style = DocumentReformatStyle.DeleteOutOfBounds;
                        // A blank document is reformatted without a prompt using
                        // DeleteOutOfBounds; otherwise Yes scales, No deletes what falls outside,
                        // and Cancel reapplies the document's own paper to the box through
                        // OnDocumentChanged and leaves the document as it was.
                        if (!document.IsBlank)
                        {
                            switch (AlertDialog.Show(Localized.String["ConfirmPageFormatDialog.Message"], Localized.String["ConfirmPageFormatDialog.Title"], MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1))
                            {
                                // Scale contents to fit into the new page format
                                case DialogResult.Yes: style = DocumentReformatStyle.SizeToFit; break;

                                // Delete elements not fitting into the new page format
                                case DialogResult.No: style = DocumentReformatStyle.DeleteOutOfBounds;break;

                                // Cancel prompt, ignore event
                                default: OnDocumentChanged(document, new DocumentEventArgs(Document.DirtyFlags.Paper, null)); return;
                            }
                        }

                        // Reformat doc
                        document.BeginUpdate();
                        document.TransformDoc(style, newPaper);
                        document.EndUpdate();

                    }
                }
            }
            catch (Exception ex) {
                Log.Info(ex);
            }
        }
    }
}
