using System.Windows.Forms;
using Fenrinix.Core;
using Fenrinix.Core.Validators;
using Fenrinix.Gui.Views;
using Fenrinix.Gui.Views.Specialized;

namespace Fenrinix.Gui.Controllers.Widgets.Tools
{
    /// <summary>
    /// Editor tab listing the ornaments. Those the document already uses are checked.
    /// </summary>
    public class OrnamentTool: DocumentEditorWidget.Tool
    {
        #region Protected Fields

        protected OrnamentDataView view;

        #endregion

        #region Public Constructors

        public OrnamentTool(DocumentEditorWidget widget): base(widget) {
            view = new OrnamentDataView(widget.SliderDataSource);
            view.AllowDrag = true;
            view.BorderStyle = BorderStyle.None;
            view.Dock = DockStyle.Fill;
            view.Validator = new DocumentValidator();

            Controls.Add(view);
            Text = Localized.String["OrnamentTool.Info"];
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The validator follows the document itself, so only a new document is handed on.
        /// </summary>
        public override void OnDocumentChanged(Document document, DocumentEventArgs e) {
            ((DocumentValidator)view.Validator).Document = document;
        }

        /// <summary>
        /// Hands on the document that opened before the editor was built.
        /// </summary>
        public override void OnDrawnFirstTime(MainWindow window) {
            OnDocumentChanged(Widget.Controller.Document, new DocumentEventArgs());
            view.ContextMenuProvider = new DataViewContextMenuHandler(Widget.View.ContextMenuProvider);
            view.Ornaments = Preferences.Current.Ornaments;
            view.HasFilterBox = true;
        }

        #endregion
    }
}
