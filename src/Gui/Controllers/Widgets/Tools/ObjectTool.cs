using Fenrinix.Core;
using Fenrinix.Gui.Views.Specialized;

namespace Fenrinix.Gui.Controllers.Widgets.Tools
{
    /// <summary>
    /// Editor tab offering new fields to drop on a page. Calendar fields are offered only for
    /// photo calendars, whose documents have a calendar.
    /// </summary>
    public class ObjectTool: ViewTool<ObjectDataView>
    {
        public ObjectTool(DocumentEditorWidget widget)
            : base(widget, new ObjectDataView(widget.SliderDataSource), "ObjectTool.Info") {
        }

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
    }
}
