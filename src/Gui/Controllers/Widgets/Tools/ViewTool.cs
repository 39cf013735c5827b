using System.Windows.Forms;
using Fenrinix.Core;
using Fenrinix.Gui.Views;
using Fenrinix.Gui.Views.Specialized;

namespace Fenrinix.Gui.Controllers.Widgets.Tools
{
    /// <summary>
    /// Editor tab holding one tool data view, sized by the widget's slider. Its items are dragged
    /// onto the pages.
    /// </summary>
    public abstract class ViewTool<T>: DocumentEditorWidget.Tool where T: ToolDataView
    {
        #region Protected Fields

        protected readonly T view;

        #endregion

        #region Protected Constructors

        protected ViewTool(DocumentEditorWidget widget, T view, string textKey): base(widget) {
            this.view = view;
            view.AllowDrag = true;
            view.BorderStyle = BorderStyle.None;
            view.Dock = DockStyle.Fill;

            Controls.Add(view);
            Text = Localized.String[textKey];
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The editor is built after the first document has opened, so that document is handed on
        /// here; right-clicks use the editor view's menu.
        /// </summary>
        public override void OnDrawnFirstTime(MainWindow window) {
            OnDocumentChanged(Widget.Controller.Document, new DocumentEventArgs());
            view.ContextMenuProvider = new DataViewContextMenuHandler(Widget.View.ContextMenuProvider);
        }

        #endregion
    }
}
