using System.Windows.Forms;
using Fenrinix.Core;
using Fenrinix.Gui.Views;
using Fenrinix.Gui.Views.Specialized;

namespace Fenrinix.Gui.Controllers.Widgets.Tools
{
    /// <summary>
    /// Editor tab listing the backgrounds that suit the document's paper.
    /// </summary>
    public class BackgroundTool: DocumentEditorWidget.Tool
    {
        #region Protected Fields

        protected BackgroundDataView view;

        #endregion

        #region Public Constructors

        public BackgroundTool(DocumentEditorWidget widget): base(widget) {
            view = new BackgroundDataView(widget.SliderDataSource);
            view.AllowDrag = true;
            view.BorderStyle = BorderStyle.None;
            view.Dock = DockStyle.Fill;

            Controls.Add(view);
            Text = Localized.String["BackgroundTool.Info"];
        }

        #endregion

        #region Public Methods

        public override void OnDocumentChanged(Document document, DocumentEventArgs e) {
            if(e.PaperDidChange) {
                view.Filter = (document != null)? document.Paper: null;
            }
        }

        /// <summary>
        /// Hands on the document that opened before the editor was built.
        /// </summary>
        public override void OnDrawnFirstTime(MainWindow window) {
            OnDocumentChanged(Widget.Controller.Document, new DocumentEventArgs());
            view.ContextMenuProvider = new DataViewContextMenuHandler(Widget.View.ContextMenuProvider);
            view.Backgrounds = Preferences.Current.Backgrounds;
            view.HasFilterBox = true;
        }

        #endregion
    }
}
