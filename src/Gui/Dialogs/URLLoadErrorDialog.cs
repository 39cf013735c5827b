/*
 * Displays a fixed-size modal window that shows a URL which failed to load, under a localized
 * message, with one close button. The static Show method builds the form and blocks in ShowDialog
 * until the user closes it. The constructor lays out every control in code at fixed pixel
 * positions.
 */
using System.Drawing;
using System.Windows.Forms;

using Fenrinix.Core.Utils;

namespace Fenrinix.Gui.Dialogs
{
	public class URLLoadErrorDialog: System.Windows.Forms.Form
	{
		public static void Show(string url)
		{
			// A null or empty URL shows nothing, so callers can pass whatever they have without
			// checking first.
			if(!string.IsNullOrEmpty(url)) {
				new URLLoadErrorDialog(url).ShowDialog();
			}
		}

		public URLLoadErrorDialog(string url)
		{
			Button button = new Button();
			button.Location = new System.Drawing.Point(282, 107);
			button.Size = new System.Drawing.Size(75, 23);
			// The Cancel result, together with CancelButton below, lets both a click and the
			// Escape key close the modal dialog.
			button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			button.TabIndex = 0;
			button.Text = Localized.String["Close.Action"];
			button.UseVisualStyleBackColor = true;

			Label label = new Label();
			label.Location = new System.Drawing.Point(12, 9);
			label.Size = new System.Drawing.Size(345, 31);
			label.TabIndex = 1;
			label.Text = Localized.String["URLLoadErrorDialog.Message"];

			TextBox textBox = new TextBox();
			textBox.Location = new System.Drawing.Point(12, 43);
			textBox.Multiline = true;
			textBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			textBox.Size = new System.Drawing.Size(345, 58);
			textBox.TabIndex = 2;
			// A read-only multiline box keeps a long URL wrapped and scrollable, and the user can
			// still select and copy it.
			textBox.Text = url;
			textBox.ReadOnly = true;

			this.SuspendLayout();
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			// Font scaling against the 6x13 base rescales the fixed coordinates when the system
			// font differs from that base.
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(369, 137);
			this.CancelButton = button;
			this.Controls.Add(textBox);
			this.Controls.Add(label);
			this.Controls.Add(button);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = Localized.String["URLLoadErrorDialog.Title"];
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
