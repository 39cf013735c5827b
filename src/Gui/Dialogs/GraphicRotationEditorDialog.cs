/*
 * Lets the user edit a graphic's rotation through a single numeric box with OK and Cancel buttons,
 * changing the Graphic object passed in directly. The constructor fills the box from the graphic's
 * current Rotation and hooks the box's TextChanged event. Each edit is written back to the graphic
 * only while AllowPreview is set. OK writes the value once more before closing, and Cancel closes
 * without writing anything itself.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Fenrinix.Core;
using Fenrinix.Core.Utils;

namespace Fenrinix.Gui.Dialogs
{
    /*
	====================================================
	Fenrinix.Gui.Dialogs.GraphicRotationEditorDialog [class]
	====================================================
    */
    public class GraphicRotationEditorDialog : Form
    {
        /// <summary>
        /// Range 0 to 360 with one decimal place, so values pass between box and graphic in steps
        /// of 0.1.
        /// </summary>
        protected NumericUpDown valueNumberUpDown;
        protected Graphic graphic;
        /// <summary>
        /// Public field that defaults to false, so edits are written to the graphic during editing
        /// only if the caller sets it after construction.
        /// </summary>
        public bool AllowPreview;

        /*
		====================================================
		GraphicRotationEditorDialog()
		====================================================
		*/
        public GraphicRotationEditorDialog(Graphic graphic)
        {
            this.graphic = graphic;

            this.valueNumberUpDown = new NumericUpDown();
            this.valueNumberUpDown.DecimalPlaces = 1;
            this.valueNumberUpDown.Location = new Point(8, 20);
            this.valueNumberUpDown.Minimum = new decimal(0);
            this.valueNumberUpDown.Maximum = new decimal(360);
            this.valueNumberUpDown.Size = new Size(120, 20);
            this.valueNumberUpDown.TabIndex = 0;
            // The handler is attached before the initial Value is set, so filling the box may
            // raise TextChanged, but AllowPreview is still false at that point and nothing is
            // written back.
            this.valueNumberUpDown.TextChanged += new EventHandler(this.OnRotationValueChanged);
            this.valueNumberUpDown.AutoValidate = AutoValidate.EnablePreventFocusChange;
            try
            {
                // NumericUpDown.Value throws ArgumentOutOfRangeException for a value outside
                // Minimum and Maximum; that exception is logged and the box keeps its default of
                // 0.
                this.valueNumberUpDown.Value = new decimal(Geometry.Clamp(this.graphic.Rotation));
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }

            GroupBox groupBox = new GroupBox();
            groupBox.SuspendLayout();
            groupBox.Controls.Add(this.valueNumberUpDown);
            groupBox.Location = new Point(12, 12);
            groupBox.Size = new Size(222, 50);
            groupBox.TabIndex = 1;
            groupBox.TabStop = false;
            groupBox.Text = Localized.String["RotationValue.Info"];
            groupBox.ResumeLayout(false);

            Button okButton = new Button();
            okButton.Location = new Point(159, 73);
            okButton.Size = new Size(75, 23);
            okButton.TabIndex = 2;
            okButton.Text = Localized.String["OK.Action"];
            okButton.Click += new EventHandler(this.OnOkButtonClicked);

            Button cancelButton = new Button();
            cancelButton.Location = new Point(78, 73);
            cancelButton.Size = new Size(75, 23);
            cancelButton.TabIndex = 3;
            cancelButton.Text = Localized.String["Cancel.Action"];
            cancelButton.Click += new EventHandler(this.OnCancelButtonClicked);

            this.SuspendLayout();
            
            this.ClientSize = new Size(251, 110);
            this.Controls.Add(cancelButton);
            this.Controls.Add(okButton);
            this.Controls.Add(groupBox);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = Localized.String["GraphicRotationEditorDialog.Title"];

            this.ResumeLayout(false);
        }

        /*
		====================================================
		OnRotationValueChanged()
		====================================================
		*/
        protected void OnRotationValueChanged(object sender, EventArgs e)
        {
            if (this.AllowPreview)
                this.InvalidateGraphic();
        }

        /*
		====================================================
		OnOkButtonClicked()
		====================================================
		*/
        protected void OnOkButtonClicked(object sender, EventArgs e)
        {
            // Writes even when AllowPreview is false, so the graphic always receives the confirmed
            // rotation before the dialog reports OK.
            this.InvalidateGraphic();
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /*
		====================================================
		OnCancelButtonClicked()
		====================================================
		*/
        protected void OnCancelButtonClicked(object sender, EventArgs e)
        {
            // Writes nothing to the graphic; a value already written while AllowPreview was set
            // stays on it.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /*
		====================================================
		InvalidateGraphic()
		====================================================
		*/
        protected void InvalidateGraphic()
        {
            // Converted decimal to double to float, so a box showing 45.5 stores 45.5f in
            // Rotation.
            this.graphic.Rotation = (float)Convert.ToDouble(this.valueNumberUpDown.Value);
        }
    }
}
