/*
 * Edits the page number style of one page. The controls start from page.Number, or from defaults
 * when the page has none, and the NumberStyle property turns the current control values back into
 * a PageNumberStyle. When the caller sets AllowPreview, every change is written to page.Number at
 * once, so the page shows it live. The first format entry means no number and disables the other
 * settings. After OK, the caller reads NumberStyle and ApplyToAllPages.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Fenrinix.Gui.Views;
using Fenrinix.Core;
using Fenrinix.Core.Utils;

namespace Fenrinix.Gui.Dialogs
{
    public class PageNumberStyleDialog : Form
    {
        protected ComboBox formatList;
        protected CheckBox applyToAllPagesCheckButton;
        protected ColorView fontColorList;
        protected ComboBox fontSizeList;
        protected ComboBox fontFamilyList;
        protected ComboBox positionList;
        /// <summary>
        /// Page being edited. Its Index and ContainerSize feed the format samples, and its Number
        /// receives previews.
        /// </summary>
        protected Page page;

        /// <summary>
        /// Off by default, so nothing is written to the page while the constructor fills the
        /// controls. The caller turns it on to get live previews.
        /// </summary>
        public Boolean AllowPreview;
        public PageNumberStyleDialog(Page page)
        {
            PageNumberStyle s = page.Number;
            this.page = page;
            AllowPreview = false;

            Label positionLabel = new Label();
            positionLabel.Location = new Point(10, 46);
            positionLabel.Size = new Size(80, 23);
            positionLabel.TabIndex = 7;
            positionLabel.Text = Localized.String["PageNumberStylePosition.Info"];
            positionLabel.TextAlign = ContentAlignment.MiddleRight;

            positionList = new ComboBox();
            positionList.DropDownStyle = ComboBoxStyle.DropDownList;
            positionList.FormattingEnabled = true;
            positionList.Location = new Point(96, 46);
            positionList.Size = new Size(121, 21);
            positionList.TabIndex = 8;
            positionList.Text = Localized.String["MidXMaxY.Info"];

            positionList.Items.Clear();
            // Adds one entry per alignment in Preferences.UI.Alignments, in the same order, so
            // SelectedIndex later indexes that list directly. The entry matching the page's
            // alignment, or AlignmentDefault when there is no style, is preselected.
            for (int i = 0; i < Preferences.UI.Alignments.Count; i++)
            {
                Duple<String, KnobStyle> k = (Duple<String, KnobStyle>)Preferences.UI.Alignments[i];
                positionList.Items.Add(k.Key);
                if (k.Value == (s == null ? PageNumberStyle.AlignmentDefault : s.Alignment))
                {
                    positionList.SelectedIndex = i;
                }
            }
            // Handlers are attached after the initial selection, so filling the controls raises no
            // change events.
            positionList.SelectedIndexChanged += OnSettingsChanged;

            Label formatLabel = new Label();
            formatLabel.Location = new Point(10, 17);
            formatLabel.Size = new Size(80, 23);
            formatLabel.TabIndex = 1;
            formatLabel.Text = Localized.String["PageNumberStyleFormat.Info"];
            formatLabel.TextAlign = ContentAlignment.MiddleRight;

            int i1 = page.Index, ps = page.ContainerSize;
            formatList = new ComboBox();
            formatList.DropDownStyle = ComboBoxStyle.DropDownList;
            formatList.FormattingEnabled = true;
            formatList.Location = new Point(96, 19);
            formatList.Size = new Size(121, 21);
            formatList.TabIndex = 0;

            // Three fixed entries: none, index only, and index over count. The two samples are
            // evaluated for this page's index and container size, so the user sees real numbers.
            formatList.Items.Clear();
            formatList.Items.Add(Localized.String["PageNumberStyleFormatNone.Info"]);
            formatList.Items.Add(String.Format(Localized.String["PageNumberStyleFormatIndexOnly.Info"], PageNumberStyle.Evaluate("@index", i1, ps)));
            formatList.Items.Add(String.Format(Localized.String["PageNumberStyleFormatIndexAndCount.Info"], PageNumberStyle.Evaluate("@index/@count", i1, ps)));
            formatList.SelectedIndex = 0;
            // A style with "@index/@count" selects the third entry. Any other format, including
            // the null that NumberStyle writes for index only, selects the second.
            if (s != null)
            {
                switch (s.Format)
                {
                    case "@index/@count":
                        formatList.SelectedIndex = 2;
                        break;
                    case "@index":
                    default:
                        formatList.SelectedIndex = 1;
                        break;
                }
            }
            formatList.SelectedIndexChanged += OnFormatChanged;

            Label fontLabel = new Label();
            fontLabel.Location = new Point(10, 73);
            fontLabel.Size = new Size(80, 23);
            fontLabel.TabIndex = 4;
            fontLabel.Text = Localized.String["PageNumberStyleFont.Info"];
            fontLabel.TextAlign = ContentAlignment.MiddleRight;

            fontSizeList = new ComboBox();
            fontSizeList.DropDownStyle = ComboBoxStyle.DropDownList;
            fontSizeList.Location = new Point(223, 73);
            fontSizeList.Size = new System.Drawing.Size(63, 21);
            fontSizeList.TabIndex = 6;

            fontSizeList.Items.Clear();
            fontSizeList.Items.Add("9");
            fontSizeList.Items.Add("10");
            fontSizeList.Items.Add("11");
            fontSizeList.Items.Add("12");
            fontSizeList.Items.Add("14");
            fontSizeList.Items.Add("18");
            fontSizeList.Items.Add("22");
            // "11" is the default; an existing font's size is then written as the list text.
            fontSizeList.SelectedIndex = 2;
            if (s != null && s.Font != null)
            {
                fontSizeList.Text = s.Font.Size.ToString();
            }
            fontSizeList.SelectedIndexChanged += OnSettingsChanged;

            fontFamilyList = new ComboBox();
            fontFamilyList.DropDownStyle = ComboBoxStyle.DropDownList;
            fontFamilyList.Location = new Point(96, 73);
            fontFamilyList.Size = new System.Drawing.Size(121, 21);
            fontFamilyList.TabIndex = 5;

            fontFamilyList.Items.Clear();
            foreach (System.Collections.DictionaryEntry f in Preferences.UI.FontFamilies)
            {
                fontFamilyList.Items.Add(f.Key);
            }
            // Family names are the keys of Preferences.UI.FontFamilies. The current font's name,
            // or the normal font's name, is chosen by text.
            fontFamilyList.Text = s != null && s.Font != null ? s.Font.Name : GraphicFont.Normal.Name;
            fontFamilyList.SelectedIndexChanged += OnSettingsChanged;

            fontColorList = new ColorView();
            fontColorList.Color = s != null ? s.Color : Color.Black;
            fontColorList.Location = new Point(292, 71);
            fontColorList.Size = new Size(59, 23);
            fontColorList.TabIndex = 2;
            fontColorList.ColorChanged += OnSettingsChanged;

            applyToAllPagesCheckButton = new CheckBox();
            applyToAllPagesCheckButton.Location = new Point(12, 124);
            applyToAllPagesCheckButton.Size = new Size(203, 24);
            applyToAllPagesCheckButton.TabIndex = 1;
            applyToAllPagesCheckButton.Text = Localized.String["PageNumberStyleApplyToAllPages.Info"];
            applyToAllPagesCheckButton.Checked = false;

            Button cancelButton = new Button();
            cancelButton.Location = new Point(221, 124);
            cancelButton.Size = new System.Drawing.Size(75, 23);
            cancelButton.TabIndex = 2;
            cancelButton.Text = Localized.String["Cancel.Action"];
            cancelButton.Click += OnCancelButtonClicked;

            Button okButton = new Button();
            okButton.Location = new Point(302, 124);
            okButton.Size = new Size(75, 23);
            okButton.TabIndex = 3;
            okButton.Text = Localized.String["OK.Action"];
            okButton.Click += OnOkButtonClicked;

            GroupBox settingsGroup = new GroupBox();
            settingsGroup.SuspendLayout();
            settingsGroup.Controls.Add(positionLabel);
            settingsGroup.Controls.Add(positionList);
            settingsGroup.Controls.Add(formatLabel);
            settingsGroup.Controls.Add(formatList);
            settingsGroup.Controls.Add(fontLabel);
            settingsGroup.Controls.Add(fontSizeList);
            settingsGroup.Controls.Add(fontFamilyList);
            settingsGroup.Controls.Add(fontColorList);
            settingsGroup.Location = new Point(12, 12);
            settingsGroup.Size = new Size(365, 106);
            settingsGroup.TabIndex = 0;
            settingsGroup.TabStop = false;
            settingsGroup.Text = Localized.String["PageNumberStyleOptions.Info"];
            settingsGroup.ResumeLayout(false);

            SuspendLayout();
            DialogResult = DialogResult.None;
            ClientSize = new Size(391, 156);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            Controls.Add(applyToAllPagesCheckButton);
            Controls.Add(settingsGroup);
            MaximizeBox = false;
            MinimizeBox = false;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Text = Localized.String["PageNumberStyleDialog.Title"];
            // Sets the initial enabled state of the style controls. With AllowPreview still false,
            // this does not touch the page.
            OnFormatChanged(null, null);
            ResumeLayout(false);
        }

        /// <summary>
        /// Read by the caller after the dialog closes to decide whether the style goes to every
        /// page.
        /// </summary>
        public Boolean ApplyToAllPages
        {
            get { return applyToAllPagesCheckButton.Checked; }
        }
        public PageNumberStyle NumberStyle
        {
            get
            {
                if (formatList.SelectedIndex > 0)
                {
                    try
                    {
                        GraphicFont f = new GraphicFont(fontFamilyList.Text, (float)Math.Round(float.Parse(fontSizeList.Text)), FontStyle.Regular);
                        String h = formatList.SelectedIndex > 1 ? "@index/@count" : null;
                        return new PageNumberStyle(((Duple<String, KnobStyle>)Preferences.UI.Alignments[positionList.SelectedIndex]).Value, fontColorList.Color, f, h, null);
                    }
                    catch (Exception e) { Log.Warning(e); }
                }
                return null;
            }
        }

        /// <summary>
        /// Style controls are enabled only when a format is chosen; the preview is then refreshed.
        /// </summary>
        protected void OnFormatChanged(object sender, EventArgs e)
        {
            bool s = (formatList.SelectedIndex == 0 ? false : true);
            positionList.Enabled = s;
            fontFamilyList.Enabled = s;
            fontSizeList.Enabled = s;
            fontColorList.Enabled = s;
            OnSettingsChanged(sender, e);
        }
        /// <summary>
        /// With previews on, writes the current style straight into page.Number, including null
        /// when none is chosen.
        /// </summary>
        protected void OnSettingsChanged(object sender, EventArgs e)
        {
            if (AllowPreview)
            {
                page.Number = NumberStyle;
            }
        }
        /// <summary>
        /// Only sets the result. A preview already written to page.Number stays as it is for the
        /// caller to handle.
        /// </summary>
        protected void OnCancelButtonClicked(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
        /// <summary>
        /// The chosen values are read afterwards through NumberStyle and ApplyToAllPages.
        /// </summary>
        protected void OnOkButtonClicked(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
