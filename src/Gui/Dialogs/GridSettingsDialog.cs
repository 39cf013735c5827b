/*
 * Edits the grid size and grid colour stored in Preferences.Current. The constructor shows the
 * stored size converted into the user's measurement units and the stored colour in a colour well.
 * OK parses the typed text back into points, and only if the result lies between 10 and 320 points
 * inclusive does it store both values and close. Out-of-range sizes make the main window beep and
 * leave the dialog open with nothing saved, while Cancel closes without touching the preferences.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Fenrinix.Core.Utils;
using Fenrinix.Gui.Views;

namespace Fenrinix.Gui.Dialogs
{
    /*
	====================================================
	Fenrinix.Gui.Dialogs.GridSettingsDialog [class]
	====================================================
    */
    public class GridSettingsDialog : Form
    {
        /// <summary>
        /// Colour well whose Color is read only when OK accepts the size.
        /// </summary>
        private ColorView gridColorWell;
        /// <summary>
        /// Holds the size as text in the user's units; it is parsed only when OK is clicked.
        /// </summary>
        private TextBox gridSizeTextBox;

        /*
		====================================================
		GridSettingsDialog()
		====================================================
		*/
        public GridSettingsDialog()
        {
            Preferences preferences = Preferences.Current;

            Label gridSizeLabel = new Label();
            gridSizeLabel.Location = new Point(66, 10);
            gridSizeLabel.Size = new Size(100, 23);
            gridSizeLabel.TabIndex = 2;
            gridSizeLabel.Text = Localized.String["GridSize.Info"];
            gridSizeLabel.TextAlign = ContentAlignment.MiddleRight;

            Label gridColorLabel = new Label();
            gridColorLabel.Location = new Point(66, 38);
            gridColorLabel.Size = new Size(100, 23);
            gridColorLabel.TabIndex = 3;
            gridColorLabel.Text = Localized.String["GridColor.Info"];
            gridColorLabel.TextAlign = ContentAlignment.MiddleRight;

            this.gridSizeTextBox = new TextBox();
            this.gridSizeTextBox.Location = new Point(172, 12);
            // The stored GridSize is turned into a Length in the current MeasurementUnits for
            // display, so the user reads and types in those units rather than in points.
            this.gridSizeTextBox.Text = Preferences.UI.ConvertToLength(preferences.GridSize, preferences.MeasurementUnits).ToString(false);
            this.gridSizeTextBox.Size = new Size(75, 20);
            this.gridSizeTextBox.TabIndex = 4;

            this.gridColorWell = new ColorView();
            this.gridColorWell.Color = preferences.GridColor;
            this.gridColorWell.Location = new Point(172, 38);
            this.gridColorWell.Size = new Size(75, 23);
            this.gridColorWell.TabIndex = 5;
            this.gridColorWell.UseVisualStyleBackColor = true;

            Button cancelButton = new Button();
            cancelButton.Location = new Point(91, 77);
            cancelButton.Size = new Size(75, 23);
            cancelButton.TabIndex = 1;
            cancelButton.Text = Localized.String["Cancel.Action"];
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.Click += new EventHandler(this.OnCancelButtonClicked);

            Button okButton = new Button();
            okButton.Location = new Point(172, 77);
            okButton.Size = new Size(75, 23);
            okButton.TabIndex = 0;
            okButton.Text = Localized.String["OK.Action"];
            okButton.UseVisualStyleBackColor = true;
            okButton.Click += new EventHandler(this.OnOkButtonClicked);

            this.SuspendLayout();

            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(261, 112);
            this.Controls.Add(this.gridColorWell);
            this.Controls.Add(this.gridSizeTextBox);
            this.Controls.Add(gridColorLabel);
            this.Controls.Add(gridSizeLabel);
            this.Controls.Add(cancelButton);
            this.Controls.Add(okButton);

            // Enter and Esc act through these buttons, so pressing Enter runs the same range check
            // as clicking OK.
            this.CancelButton = cancelButton;
            this.AcceptButton = okButton;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Text = Localized.String["GridSettingsDialog.Title"];

            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /*
		====================================================
		OnOkButtonClicked()
		====================================================
		*/
        protected void OnOkButtonClicked(object sender, EventArgs e)
        {
            // ValueInPoints brings the parsed length back to the points used by GridSize and by
            // the range check below.
            float size = Length.Parse(this.gridSizeTextBox.Text).ValueInPoints;
            // Both bounds are inclusive: 10 and 320 points are accepted, while 9.9 or 320.5 only
            // beep.
            if (size >= 10F && size <= 320F)
            {
                Preferences preferences = Preferences.Current;
                // Colour and size are stored together, so a rejected size also drops a changed
                // colour.
                preferences.GridColor = this.gridColorWell.Color;
                preferences.GridSize = size;
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            else
                MainWindow.Beep();
        }

        /*
		====================================================
		OnCancelButtonClicked()
		====================================================
		*/
        protected void OnCancelButtonClicked(object sender, EventArgs e)
        {
            // Neither preference is changed on this path.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
    }
}
