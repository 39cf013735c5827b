using System.Windows.Forms;

namespace Fenrinix.Gui.Dialogs
{
    /// <summary>
    /// Modal message box of the program. The shorter overloads show an OK button, no icon and the
    /// first button as default.
    /// </summary>
    public static class AlertDialog
    {
        public static DialogResult Show(string message)
        {
            return Show(message, string.Empty);
        }

        public static DialogResult Show(string message, string title)
        {
            return Show(message, title, MessageBoxButtons.OK);
        }

        public static DialogResult Show(string message, string title, MessageBoxButtons buttons)
        {
            return Show(message, title, buttons, MessageBoxIcon.None);
        }

        public static DialogResult Show(string message, string title, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return Show(message, title, buttons, icon, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult Show(string message, string title, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            return MessageBox.Show(message, title, buttons, icon, defaultButton);
        }
    }
}
