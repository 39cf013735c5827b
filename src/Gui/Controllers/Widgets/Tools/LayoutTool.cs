using Fenrinix.Core;
using Fenrinix.Gui.Views.Specialized;

namespace Fenrinix.Gui.Controllers.Widgets.Tools
{
    /// <summary>
    /// Editor tab listing the page layouts that fit the document's paper.
    /// </summary>
    public class LayoutTool: ViewTool<LayoutDataView>
    {
        public LayoutTool(DocumentEditorWidget widget)
            : base(widget, new LayoutDataView(widget.SliderDataSource), "LayoutTool.Info") {
        }

        /// <summary>
        /// Layouts match only a paper, so the list stays empty until a document is open.
        /// </summary>
        public override void OnDocumentChanged(Document document, DocumentEventArgs e) {
            if(e.PaperDidChange) {
                view.Filter = (document != null)? document.Paper: null;
            }
        }

        /// <summary>
        /// The layouts are read only once the editor is shown, and the filter box needs them.
        /// </summary>
        public override void OnDrawnFirstTime(MainWindow window) {
            base.OnDrawnFirstTime(window);
            view.Layouts = Preferences.Current.Layouts;
            view.HasFilterBox = true;
        }
    }
}
