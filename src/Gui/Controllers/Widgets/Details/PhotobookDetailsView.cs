using System;
using System.Windows.Forms;

using Fenrinix.Core;
using Fenrinix.Core.Utils;
using Fenrinix.Gui.Dialogs;
using Fenrinix.Gui.Views.Specialized;

namespace Fenrinix.Gui.Controllers.Widgets.Details
{
    /// <summary>
    /// Detail panel for photobooks. Combo slots 0 to 2 are format, cover and page count, in the
    /// order of the captions passed to the base constructor.
    /// </summary>
    public class PhotobookDetailsView: DocumentActionsWidget.Details
    {
        public PhotobookDetailsView(DocumentActionsWidget widget):
            base(new string[] {
                Localized.String["PhotobookFormat.Info"],
                Localized.String["DocumentFeatures.Info"],
                Localized.String["PhotobookPageCount.Info"] }, widget)
        {
            // The same lists as the photobook wizard: each entry's Value is a Paper or a cover. A
            // bound list selects its first entry when the binding connects, so these two combos
            // act on the user's choice only.
            PaperFormatComboBox.DisplayMember = "Key";
            PaperFormatComboBox.ValueMember = "Value";
            PaperFormatComboBox.DataSource = Preferences.UI.Papers;
            PaperFormatComboBox.SelectionChangeCommitted += new EventHandler(OnPaperFormatComboBoxSelectionChangeCommitted);

            CoverComboBox.DisplayMember = "Key";
            CoverComboBox.ValueMember = "Value";
            CoverComboBox.DataSource = CoverStyleComboBox.Values;
            CoverComboBox.DrawMode = DrawMode.OwnerDrawFixed;
            CoverComboBox.DrawItem += new DrawItemEventHandler(CoverStyleComboBox.OnDrawItem);
            CoverComboBox.SelectionChangeCommitted += new EventHandler(OnCoverComboBoxSelectionChangeCommitted);

            // A sheet is two pages, and a photobook holds 10 to 310 pages (Page.InsertSheet).
            for (int count = 10; count <= 310; count += 2)
                PageCountComboBox.Items.Add(count);
            PageCountComboBox.SelectedValueChanged += new EventHandler(OnPageCountComboBoxSelectedValueChanged);
        }

        public ComboBox PaperFormatComboBox
        {
            get { return this[0]; }
        }

        public ComboBox CoverComboBox
        {
            get { return this[1]; }
        }

        public ComboBox PageCountComboBox
        {
            get { return this[2]; }
        }

        /// <summary>
        /// A value missing from a list leaves that selection as it was. The page count handler
        /// runs, and finds the document unchanged.
        /// </summary>
        public override void OnDocumentChanged(Document document, DocumentEventArgs e)
        {
            if (document != null)
            {
                if (e.PaperDidChange)
                    PaperFormatComboBox.SelectedValue = document.Paper;
                if (e.CoverDidChange)
                    CoverComboBox.SelectedValue = document.Cover;
                if (e.PagesDidChange)
                    PageCountComboBox.SelectedItem = document.Pages.Count;
            }
        }

        protected void OnPaperFormatComboBoxSelectionChangeCommitted(object sender, EventArgs e)
        {
            try
            {
                Document document = widget.Controller.Paginator.Document;
                if (document != null)
                {
                    Paper newPaper = (Paper)PaperFormatComboBox.SelectedValue;
                    if (!document.Paper.Equals(newPaper))
                    {
                        // Blank documents skip the prompt and drop anything out of bounds. Yes
                        // scales the content to the new format and No deletes what falls outside.
                        DocumentReformatStyle style = DocumentReformatStyle.DeleteOutOfBounds;
                        if (!document.IsBlank)
                        {
                            switch (AlertDialog.Show(Localized.String["ConfirmPageFormatDialog.Message"], Localized.String["ConfirmPageFormatDialog.Title"], MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1))
                            {
                                case DialogResult.Yes: style = DocumentReformatStyle.SizeToFit; break;
                                case DialogResult.No: style = DocumentReformatStyle.DeleteOutOfBounds; break;
                                // Cancel puts the document's own paper back in the combo
                                default: OnDocumentChanged(document, new DocumentEventArgs(Document.DirtyFlags.Paper, null)); return;
                            }
                        }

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

        protected void OnCoverComboBoxSelectionChangeCommitted(object sender, EventArgs e)
        {
            try
            {
                Document document = widget.Controller.Paginator.Document;
                DocumentCover cover = (DocumentCover)CoverComboBox.SelectedValue;
                if (document != null && document.Cover != cover)
                    document.Cover = cover;
            }
            catch (Exception ex) {
                Log.Info(ex);
            }
        }

        protected void OnPageCountComboBoxSelectedValueChanged(object sender, EventArgs e)
        {
            try
            {
                Document document = widget.Controller.Paginator.Document;
                if (document != null && PageCountComboBox.SelectedItem != null)
                {
                    int pageCount = (int)PageCountComboBox.SelectedItem;
                    if (document.Pages.Count != pageCount)
                    {
                        widget.Controller.Paginator.SetPageCount(pageCount);
                        FocusPages();
                    }
                }
            }
            catch (Exception ex) {
                Log.Info(ex);
            }
        }
    }
}
