/*
 * Editor for ornament fields whose constructor only hands the owner view to the base editor.
 */
using System.Windows.Forms;

using Fenrinix.Core;

namespace Fenrinix.Gui.Views.Specialized.DocumentEditors {
  public class OrnamentFieldEditor : DocumentView.Editor {
    
    public OrnamentFieldEditor(DocumentView owner, OrnamentField ornamentField) : base(owner) {
    }
  }
}
