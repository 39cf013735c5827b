using System.Windows.Forms;
using Fenrinix.Core;
using Fenrinix.Gui.Views;
using Fenrinix.Gui.Views.Specialized;

namespace Fenrinix.Gui.Controllers.Widgets.Tools
{
    /// <summary>
    /// Editor tab listing the page layouts that fit the document's paper.
    /// </summary>
    public class LayoutTool: DocumentEditorWidget.Tool
    {
        #region Protected Fields

        protected LayoutDataView view;

        #endregion

        #region Public Constructors

        public LayoutTool(DocumentEditorWidget widget): base(widget) {
            view = new LayoutDataView(widget.SliderDataSource);
            view.AllowDrag = true;
            view.BorderStyle = BorderStyle.None;
            view.Dock = DockStyle.Fill;

            Controls.Add(view);
            Text = Localized.String["LayoutTool.Info"];
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Layouts match only a paper, so the list stays empty until a document is open.
        /// </summary>
        public override void OnDocumentChanged(Document document, DocumentEventArgs e) {
            if(e.PaperDidChange) {
                view.Filter = (document != null)? document.Paper: null;
            }
        }

        /// <summary>
        /// The editor is built after the first document has opened, so that document is handed on
        /// here. The layouts are read only once the editor is shown, and the filter box needs them.
        /// </summary>
        public override void OnDrawnFirstTime(MainWindow window) {
            OnDocumentChanged(Widget.Controller.Document, new DocumentEventArgs());
            view.ContextMenuProvider = new DataViewContextMenuHandler(Widget.View.ContextMenuProvider);
            view.Layouts = Preferences.Current.Layouts;
            view.HasFilterBox = true;
        }

        #endregion
    }
}
