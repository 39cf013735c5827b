using System.Windows.Forms;
using Fenrinix.Core;
using Fenrinix.Gui.Views.Specialized;

namespace Fenrinix.Gui.Controllers.Widgets.Tools
{
    /// <summary>
    /// Editor tab offering new fields to drop on a page. Calendar fields are offered only for
    /// photo calendars, whose documents have a calendar.
    /// </summary>
    public class ObjectTool: DocumentEditorWidget.Tool
    {
        #region Protected Fields

        protected ObjectDataView view;

        #endregion

        #region Public Constructors

        public ObjectTool(DocumentEditorWidget widget): base(widget) {
            view = new ObjectDataView(widget.SliderDataSource);
            view.AllowDrag = true;
            view.BorderStyle = BorderStyle.None;
            view.Dock = DockStyle.Fill;

            Controls.Add(view);
            Text = Localized.String["ObjectTool.Info"];
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// A drop inserts a clone, so the listed fields themselves stay outside the document.
        /// </summary>
        public override void OnDocumentChanged(Document document, DocumentEventArgs e) {
            if(e.StyleDidChange) {
                view.Graphics = (document != null && document.Style == DocumentStyle.Photocalendar)?
                    new Graphic[] { new ImageField(), new TextField(), new CalendarField() }:
                    new Graphic[] { new ImageField(), new TextField() };
            }
        }

        /// <summary>
        /// The editor is built after the first document has opened, so that document is handed on
        /// here.
        /// </summary>
        public override void OnDrawnFirstTime(MainWindow window) {
            OnDocumentChanged(Widget.Controller.Document, new DocumentEventArgs());
        }

        #endregion
    }
}
