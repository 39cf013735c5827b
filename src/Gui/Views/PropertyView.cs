/*
 * Builds a 150-pixel-wide panel that stacks one captioned drop-down list per given property name
 * and exposes the lists by position.
 */
namespace Fenrinix.Gui.Views {
    public class PropertyView: System.Windows.Forms.Panel {
        protected System.Windows.Forms.ComboBox[] comboBoxes;

        public PropertyView(string[] properties) {
            // Each group box is 41 pixels high and placed 44 below the previous one, starting at
            // 3; the panel height is the final y plus 3. Two properties give y = 3 + 88 = 91 and a
            // height of 94, and an empty array gives a 6-pixel panel.
            int y = 3;

            this.comboBoxes = new System.Windows.Forms.ComboBox[properties.Length];

            this.SuspendLayout();

            for (int a = 0; a < properties.Length; a++) {
                this.comboBoxes[a] = new System.Windows.Forms.ComboBox();
                // Dock Fill makes the list fill its group box, so the group box governs its bounds
                // rather than the location and size set here.
                this.comboBoxes[a].Dock = System.Windows.Forms.DockStyle.Fill;
                this.comboBoxes[a].DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
                this.comboBoxes[a].FormattingEnabled = true;
                this.comboBoxes[a].Location = new System.Drawing.Point(3, 16);
                this.comboBoxes[a].Size = new System.Drawing.Size(138, 21);
                this.comboBoxes[a].TabStop = false;

                System.Windows.Forms.GroupBox groupBox = new System.Windows.Forms.GroupBox();

                groupBox.SuspendLayout();
                groupBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
                groupBox.Controls.Add(this.comboBoxes[a]);
                groupBox.Location = new System.Drawing.Point(3, y);
                groupBox.Size = new System.Drawing.Size(142, 41);
                groupBox.TabStop = false;
                groupBox.Text = properties[a];
                groupBox.ResumeLayout(false);

                this.Controls.Add(groupBox);

                y += 44;
            }

            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.Location = new System.Drawing.Point(0, 0);
            this.Size = new System.Drawing.Size(150, y + 3);
            this.TabIndex = 0;

            this.ResumeLayout(false);
        }

        /// <summary>
        /// An out-of-range index yields null instead of throwing. The index matches the position of
        /// the property name passed to the constructor.
        /// </summary>
        public System.Windows.Forms.ComboBox this[int index] {
            get {
                if (index < 0 || index >= this.comboBoxes.Length) {
                    return null;
                }

                return this.comboBoxes[index];
            }
        }
    }
}
