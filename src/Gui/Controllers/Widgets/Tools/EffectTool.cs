using System.Windows.Forms;
using Fenrinix.Gui.Views;
using Fenrinix.Gui.Views.Specialized;

namespace Fenrinix.Gui.Controllers.Widgets.Tools
{
    /// <summary>
    /// Editor tab listing the image effects. Effects do not depend on the document.
    /// </summary>
    public class EffectTool: DocumentEditorWidget.Tool
    {
        #region Protected Fields

        protected EffectDataView view;

        #endregion

        #region Public Constructors

        public EffectTool(DocumentEditorWidget widget): base(widget) {
            view = new EffectDataView(widget.SliderDataSource);
            view.AllowDrag = true;
            view.BorderStyle = BorderStyle.None;
            view.Dock = DockStyle.Fill;

            Controls.Add(view);
            Text = Localized.String["EffectTool.Info"];
        }

        #endregion

        #region Public Methods

        public override void OnDrawnFirstTime(MainWindow window) {
            view.ContextMenuProvider = new DataViewContextMenuHandler(Widget.View.ContextMenuProvider);
            view.Effects = Preferences.Current.Effects;
            view.HasFilterBox = true;
        }

        #endregion
    }
}
