/*
 * Toolbar command that shows the help text in a non-modal rich-text dialog, creating it once and
 * bringing it forward on later clicks. A dialog the user has closed is disposed, so it is dropped
 * and built again. Activate returns false, so MainWindow's SelectedController setter never
 * switches to this controller.
 */
namespace Fenrinix.Gui.Controllers
{
	using System;
	using System.IO;
	using System.Drawing;
	using System.Windows.Forms;
	using Fenrinix.Core;
	using Fenrinix.Core.Net;

    using Fenrinix.Gui.Dialogs;

	public class HelpController: MainWindow.Controller
	{
        protected RichTextDialog dialog;

		public HelpController (MainWindow window): base (window)
		{
            this.dialog = null;
        }

		public override Image Image { get { return Localized.Image["Help.Medium"]; } }       
		public override string ToolTipText { get { return Localized.String["Help.Hint"]; } }
		public override string Text { get { return Localized.String["Help.Action"]; } }

        public override bool Activate()
        {
            // destroyed?
            if (this.dialog != null && this.dialog.IsDisposed)
            {
                this.dialog = null;
            }


            if (this.dialog == null)
            {
                MemoryStream stream = null;
                // If the resource is missing or is not a byte array, the exception is swallowed,
                // stream stays null and no dialog opens.
                try { stream = new MemoryStream((byte[])Localized.Object["HelpDialog.Message.rtf", true]); }
                catch (Exception) { }

                if (stream != null)
                {
                    this.dialog = new RichTextDialog(Localized.String["HelpDialog.Title"], stream);
                    this.dialog.Width = 700;
                    this.dialog.Height = 500;
                    this.dialog.Show();
                }
            }
            else
            {
                this.dialog.BringToFront();
            }

			return false; // never switch controller
        }
	}
}
