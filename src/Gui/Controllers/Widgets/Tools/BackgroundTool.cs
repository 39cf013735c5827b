/*
 * Keeps the background tab's list in step with the open document: the list is loaded when the
 * editor is first drawn, and each paper change sets the view's filter to the new paper, or to null
 * with no document.
 */
using Fenrinix.Core;
using Fenrinix.Gui.Views.Specialized;

namespace Fenrinix.Gui.Controllers.Widgets.Tools
{
    /// <summary>
    /// Editor tab listing the backgrounds that suit the document's paper.
    /// </summary>
    public class BackgroundTool: ViewTool<BackgroundDataView>
    {
        public BackgroundTool(DocumentEditorWidget widget)
            : base(widget, new BackgroundDataView(widget.SliderDataSource), "BackgroundTool.Info") {
        }

        public override void OnDocumentChanged(Document document, DocumentEventArgs e) {
            if(e.PaperDidChange) {
                view.Filter = (document != null)? document.Paper: null;
            }
        }

        public override void OnDrawnFirstTime(MainWindow window) {
            // The base call hands the open document to OnDocumentChanged before the backgrounds
            // are assigned.
            base.OnDrawnFirstTime(window);
            view.Backgrounds = Preferences.Current.Backgrounds;
            view.HasFilterBox = true;
        }
    }
}
