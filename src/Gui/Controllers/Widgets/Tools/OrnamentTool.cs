using Fenrinix.Core;
using Fenrinix.Core.Validators;
using Fenrinix.Gui.Views.Specialized;

namespace Fenrinix.Gui.Controllers.Widgets.Tools
{
    /// <summary>
    /// Editor tab listing the ornaments. Those the document already uses are checked.
    /// </summary>
    public class OrnamentTool: ViewTool<OrnamentDataView>
    {
        public OrnamentTool(DocumentEditorWidget widget)
            : base(widget, new OrnamentDataView(widget.SliderDataSource), "OrnamentTool.Info") {
            view.Validator = new DocumentValidator();
        }

        /// <summary>
        /// The validator follows the document itself, so only a new document is handed on.
        /// </summary>
        public override void OnDocumentChanged(Document document, DocumentEventArgs e) {
            ((DocumentValidator)view.Validator).Document = document;
        }

        public override void OnDrawnFirstTime(MainWindow window) {
            base.OnDrawnFirstTime(window);
            view.Ornaments = Preferences.Current.Ornaments;
            view.HasFilterBox = true;
        }
    }
}
