/*
 * Gathers the book-wide options and writes each straight into owner.Generator from its control's
 * handler: paper format, cover style, how many pictures go on a page, page number position, and
 * whether the first page skips its number. The constructor sets Generator.Paper to the first entry
 * of Preferences.UI.Papers, so the generator agrees with the format box's first item. The three
 * layout radio buttons share one handler, which reads each button's PhotobookLayoutStyle from its
 * Tag. The normal layout is applied once, on the first OnAfterLayout. The page number box maps its
 * index onto fixed knob positions, and index 0 means no page numbers.
 */
namespace Fenrinix.Gui.Dialogs.PhotobookWizard
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    using Fenrinix.Core;
    using Fenrinix.Core.Generators;
    using Fenrinix.Gui.Views.Specialized;

    public class OptionsPane : PhotobookWizardDialog.Pane
    {
        protected ComboBox documentFormatComboBox;

        protected CoverStyleComboBox documentCoverComboBox;

        protected RadioButton fewRadioButton;

        protected RadioButton normalRadioButton;

        protected RadioButton manyRadioButton;

        protected CheckBox excludeFromFirstPageCheckBox;

        protected ComboBox pageNumbersComboBox;

        /// <summary>
        /// Stays false until the first OnAfterLayout. Without it, every later layout pass would
        /// reapply the normal layout and overwrite the user's choice.
        /// </summary>
        protected bool loaded;

        public OptionsPane(PhotobookWizardDialog owner) : base(owner)
        {
            this.loaded = false;

            this.fewRadioButton = new RadioButton();
            this.fewRadioButton.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.fewRadioButton.Location = new Point(16, 23);
            this.fewRadioButton.Size = new Size(200, 24);
            this.fewRadioButton.TabIndex = 6;
            this.fewRadioButton.TabStop = true;
            // OnDocumentLayoutChanged unboxes this Tag, so every layout radio button's Tag must be
            // a PhotobookLayoutStyle.
            this.fewRadioButton.Tag = PhotobookLayoutStyle.Few;
            this.fewRadioButton.Text = Localized.String["FewPicturesPerPage.Action"];
            // The handler hangs on Click, not CheckedChanged, because it sets all three Checked
            // flags itself. Handling CheckedChanged would re-enter it for each flag it changes.
            this.fewRadioButton.Click += new EventHandler(OnDocumentLayoutChanged);

            Label fewLabel = new Label();
            fewLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            fewLabel.Location = new Point(35, 50);
            fewLabel.Size = new Size(181, 41);
            fewLabel.TabIndex = 7;
            fewLabel.Text = Localized.String["FewPicturesPerPage.Info"];

            this.normalRadioButton = new RadioButton();
            this.normalRadioButton.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.normalRadioButton.Location = new Point(16, 94);
            this.normalRadioButton.Size = new Size(200, 24);
            this.normalRadioButton.TabIndex = 8;
            this.normalRadioButton.TabStop = true;
            this.normalRadioButton.Tag = PhotobookLayoutStyle.Normal;
            this.normalRadioButton.Text = Localized.String["NormalPicturesPerPage.Action"];
            this.normalRadioButton.Click += new EventHandler(OnDocumentLayoutChanged);

            Label normalLabel = new Label();
            normalLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            normalLabel.Location = new Point(35, 121);
            normalLabel.Size = new Size(181, 41);
            normalLabel.TabIndex = 9;
            normalLabel.Text = Localized.String["NormalPicturesPerPage.Info"];

            this.manyRadioButton = new RadioButton();
            this.manyRadioButton.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.manyRadioButton.Location = new Point(16, 165);
            this.manyRadioButton.Size = new Size(200, 24);
            this.manyRadioButton.TabIndex = 10;
            this.manyRadioButton.TabStop = true;
            this.manyRadioButton.Tag = PhotobookLayoutStyle.Many;
            this.manyRadioButton.Text = Localized.String["ManyPicturesPerPage.Action"];
            this.manyRadioButton.Click += new EventHandler(OnDocumentLayoutChanged);

            Label manyLabel = new Label();
            manyLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            manyLabel.Location = new Point(35, 192);
            manyLabel.Size = new Size(181, 41);
            manyLabel.TabIndex = 11;
            manyLabel.Text = Localized.String["ManyPicturesPerPage.Info"];

            GroupBox layoutGroupBox = new GroupBox();
            layoutGroupBox.SuspendLayout();
            layoutGroupBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            layoutGroupBox.Controls.Add(this.manyRadioButton);
            layoutGroupBox.Controls.Add(manyLabel);
            layoutGroupBox.Controls.Add(this.normalRadioButton);
            layoutGroupBox.Controls.Add(normalLabel);
            layoutGroupBox.Controls.Add(this.fewRadioButton);
            layoutGroupBox.Controls.Add(fewLabel);
            layoutGroupBox.Location = new Point(15, 58);
            layoutGroupBox.Size = new Size(423, 238);
            layoutGroupBox.TabIndex = 0;
            layoutGroupBox.TabStop = false;
            layoutGroupBox.Text = Localized.String["DocumentLayout.Info"];
            layoutGroupBox.ResumeLayout(false);

            this.documentFormatComboBox = new ComboBox();
            this.documentFormatComboBox.Dock = DockStyle.Fill;
            this.documentFormatComboBox.FormattingEnabled = true;
            this.documentFormatComboBox.Location = new Point(3, 16);
            this.documentFormatComboBox.Size = new Size(192, 21);
            // Each entry of Papers is a Duple: Key is the label shown, and Value, the Paper, comes
            // back as SelectedValue.
            this.documentFormatComboBox.DisplayMember = "Key";
            this.documentFormatComboBox.ValueMember = "Value";
            this.documentFormatComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.documentFormatComboBox.DataSource = Preferences.UI.Papers;
            this.documentFormatComboBox.SelectedValueChanged += new EventHandler(OnDocumentPaperChanged);
            this.documentFormatComboBox.TabIndex = 0;

            // This needs at least one entry in Papers, because it reads index 0 and casts it to
            // the same Duple type that the combo box binds to.
            this.owner.Generator.Paper = ((Core.Utils.Duple<string, Paper>)Preferences.UI.Papers[0]).Value;

            GroupBox documentGroupBox = new GroupBox();
            documentGroupBox.SuspendLayout();
            documentGroupBox.Controls.Add(this.documentFormatComboBox);
            documentGroupBox.Location = new Point(15, 11);
            documentGroupBox.Size = new Size(206, 41);
            documentGroupBox.TabIndex = 1;
            documentGroupBox.TabStop = false;
            documentGroupBox.Text = Localized.String["DocumentFormat.Info"];
            documentGroupBox.ResumeLayout(false);

            this.documentCoverComboBox = new CoverStyleComboBox();
            this.documentCoverComboBox.Dock = DockStyle.Fill;
            this.documentCoverComboBox.Location = new Point(3, 16);
            this.documentCoverComboBox.Size = new Size(192, 21);
            // OnDocumentCoverChanged casts SelectedValue to DocumentCover, so the items must yield
            // that type as their value.
            this.documentCoverComboBox.SelectedValueChanged += new EventHandler(OnDocumentCoverChanged);
            this.documentCoverComboBox.TabIndex = 0;

            GroupBox coverGroupBox = new GroupBox();
            coverGroupBox.SuspendLayout();
            coverGroupBox.Controls.Add(this.documentCoverComboBox);
            coverGroupBox.Location = new Point(227, 11);
            coverGroupBox.Size = new Size(211, 41);
            coverGroupBox.TabIndex = 2;
            coverGroupBox.TabStop = false;
            coverGroupBox.Text = Localized.String["DocumentFeatures.Info"];
            coverGroupBox.ResumeLayout(false);

            this.pageNumbersComboBox = new ComboBox();
            this.pageNumbersComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.pageNumbersComboBox.FormattingEnabled = true;
            this.pageNumbersComboBox.Location = new Point(6, 14);
            this.pageNumbersComboBox.Size = new Size(145, 21);
            this.pageNumbersComboBox.TabIndex = 1;
            // The order of these five items must match the cases in OnDocumentPageNumbersChanged,
            // indices 0 to 4.
            this.pageNumbersComboBox.Items.Add(Localized.String["PageNumberStyleFormatNone.Info"]);
            this.pageNumbersComboBox.Items.Add(Localized.String["PageNumberUpOut.Info"]);
            this.pageNumbersComboBox.Items.Add(Localized.String["PageNumberUpMid.Info"]);
            this.pageNumbersComboBox.Items.Add(Localized.String["PageNumberDownOut.Info"]);
            this.pageNumbersComboBox.Items.Add(Localized.String["PageNumberDownMid.Info"]);
            // Index 0 is selected before the handler is hooked, so construction leaves
            // Generator.PageNumber untouched.
            this.pageNumbersComboBox.SelectedIndex = 0;
            this.pageNumbersComboBox.SelectedIndexChanged += new EventHandler(OnDocumentPageNumbersChanged);

            this.excludeFromFirstPageCheckBox = new CheckBox();
            this.excludeFromFirstPageCheckBox.Location = new Point(157, 13);
            this.excludeFromFirstPageCheckBox.Size = new Size(260, 24);
            this.excludeFromFirstPageCheckBox.TabIndex = 2;
            this.excludeFromFirstPageCheckBox.Text = Localized.String["ExcludePageNumberFromFirstPage.Info"];
            this.excludeFromFirstPageCheckBox.UseVisualStyleBackColor = true;
            // The check box is seeded from the generator before CheckedChanged is hooked, so
            // reading the setting does not write it back.
            this.excludeFromFirstPageCheckBox.Checked = this.owner.Generator.ExcludePageNumbersOnFirstPage;
            this.excludeFromFirstPageCheckBox.CheckedChanged += new EventHandler(OnDocumentExcludeFromFirstPageChanged);

            GroupBox pageNumberGroupBox = new GroupBox();
            pageNumberGroupBox.SuspendLayout();
            pageNumberGroupBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            pageNumberGroupBox.Controls.Add(excludeFromFirstPageCheckBox);
            pageNumberGroupBox.Controls.Add(pageNumbersComboBox);
            pageNumberGroupBox.Location = new Point(15, 302);
            pageNumberGroupBox.Size = new Size(423, 41);
            pageNumberGroupBox.TabIndex = 3;
            pageNumberGroupBox.TabStop = false;
            pageNumberGroupBox.Text = Localized.String["PageNumbers.Info"];
            pageNumberGroupBox.ResumeLayout(false);

            this.SuspendLayout();
            this.Controls.Add(pageNumberGroupBox);
            this.Controls.Add(coverGroupBox);
            this.Controls.Add(documentGroupBox);
            this.Controls.Add(layoutGroupBox);
            this.Size = new Size(455, 349);
            this.Text = Localized.String["PhotobookWizardDialogOptionsPane.Info"];
            this.ResumeLayout(false);
        }

        public override void CleanUp()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.CleanUp();
            }

            base.Dispose(disposing);
        }

        public override Image Image {
            get {
                return Localized.Image["OptionsPane.Medium"];
            }
        }

        public override string HelpText {
            get {
                return Localized.String["PhotobookWizardDialogOptionsPane.Help"];
            }
        }

        public override string ToolTipText {
            get {
                return Localized.String["PhotobookWizardDialogOptionsPane.Hint"];
            }
        }

        /// <summary>
        /// Only the first call does anything. It passes the normal radio button as the sender,
        /// which checks that button, sets Generator.Layout to Normal and refreshes the owner's
        /// info.
        /// </summary>
        public override void OnAfterLayout()
        {
            if (!this.loaded) {
                this.loaded = true;

                this.OnDocumentLayoutChanged(this.normalRadioButton, EventArgs.Empty);
            }
        }

        protected void OnDocumentPageNumbersChanged(object sender, EventArgs e)
        {
            // Example: index 3 stores the default page number style at MinXMaxY, and index 0
            // removes page numbers. Any index outside 0 to 4, such as -1 when nothing is selected,
            // returns without changing PageNumber.
            switch (this.pageNumbersComboBox.SelectedIndex)
            {
                default:
                    return;
                case 0:
                    this.owner.Generator.PageNumber = null;
                    return;
                case 1:
                    this.owner.Generator.PageNumber = new PageNumberStyle(PageNumberStyle.Default, Core.Utils.KnobStyle.MinXMinY);
                    return;
                case 2:
                    this.owner.Generator.PageNumber = new PageNumberStyle(PageNumberStyle.Default, Core.Utils.KnobStyle.MidXMinY);
                    return;
                case 3:
                    this.owner.Generator.PageNumber = new PageNumberStyle(PageNumberStyle.Default, Core.Utils.KnobStyle.MinXMaxY);
                    return;
                case 4:
                    this.owner.Generator.PageNumber = new PageNumberStyle(PageNumberStyle.Default, Core.Utils.KnobStyle.MidXMaxY);
                    return;
            }
        }

        protected void OnDocumentLayoutChanged(object sender, EventArgs e)
        {
            // Senders that are not radio buttons are ignored, so only the three layout buttons, or
            // OnAfterLayout passing one, reach the generator.
            if (sender is RadioButton)
            {
                RadioButton radioButton = (RadioButton) sender;
                // Each flag compares its button with the sender, so exactly one ends up checked.
                // Clicking "few" leaves many false, normal false and few true.
                this.manyRadioButton.Checked = (this.manyRadioButton == radioButton);
                this.normalRadioButton.Checked = (this.normalRadioButton == radioButton);
                this.fewRadioButton.Checked = (this.fewRadioButton == radioButton);

                // Unboxing the Tag throws unless it holds a PhotobookLayoutStyle. InvalidateInfo
                // then lets the owner show the new layout's effect.
                this.owner.Generator.Layout = (PhotobookLayoutStyle) radioButton.Tag;
                this.owner.InvalidateInfo();
            }
        }

        protected void OnDocumentExcludeFromFirstPageChanged(object sender, EventArgs e)
        {
            // The check box state is copied as it is. No preview is refreshed from this pane.
            this.owner.Generator.ExcludePageNumbersOnFirstPage = this.excludeFromFirstPageCheckBox.Checked;
        }

        protected void OnDocumentCoverChanged(object sender, EventArgs e)
        {
            // If the sender or SelectedValue fails to cast, the exception is logged and the
            // generator keeps its previous cover.
            try {
                this.owner.Generator.Cover = (DocumentCover)((ComboBox)sender).SelectedValue;
            } catch (Exception x) {
                Core.Utils.Log.Error(x);
            }
        }

        protected void OnDocumentPaperChanged(object sender, EventArgs e)
        {
            try {
                // A failed cast is logged the same way and the previous paper stays.
                // FrontCoverPane reads this Paper for its background filter and preview.
                this.owner.Generator.Paper = (Paper)((ComboBox)sender).SelectedValue;
            } catch (Exception x) {
                Core.Utils.Log.Error(x);
            }
        }
    }
}
