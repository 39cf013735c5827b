/*
 * Base for the document controller's widgets: closing is always allowed, and OnDocumentChanged is
 * an empty hook the controller calls on each paginator document change.
 */
namespace Fenrinix.Gui.Controllers.Widgets {
    public abstract class DocumentWidget: MainWindow.Controller.Widget<DocumentController> {
        public DocumentWidget(DocumentController controller): base(controller) {
        }

        public override bool CanClose {
            get { return true; }
        }

        public virtual void OnDocumentChanged(Core.Document document, Core.DocumentEventArgs e) {
        }
    }
}
