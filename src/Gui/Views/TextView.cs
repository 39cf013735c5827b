using System.Windows.Forms;

namespace Fenrinix.Gui.Views {
    /// <summary>
    /// Text field of the address forms. It is a TextBox and adds nothing to it.
    /// </summary>
    public class TextView : TextBox {
    }
}
