using Fenrinix.Gui.Views.Specialized;

namespace Fenrinix.Gui.Controllers.Widgets.Tools
{
    /// <summary>
    /// Editor tab listing the image effects. Effects do not depend on the document.
    /// </summary>
    public class EffectTool: ViewTool<EffectDataView>
    {
        public EffectTool(DocumentEditorWidget widget)
            : base(widget, new EffectDataView(widget.SliderDataSource), "EffectTool.Info") {
        }

        public override void OnDrawnFirstTime(MainWindow window) {
            base.OnDrawnFirstTime(window);
            view.Effects = Preferences.Current.Effects;
            view.HasFilterBox = true;
        }
    }
}
