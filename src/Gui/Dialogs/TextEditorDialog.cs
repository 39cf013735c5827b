/*
 * Edits one TextField through a form with a toolbar (font family, font size, three alignment
 * buttons, bold/italic/underline toggles, a colour picker) above a multiline text box with OK and
 * Cancel buttons. The constructor fills every control from the field's current state and saves its
 * bounds. UpdateGraphic reads all the controls back and writes alignment, font, colour and text
 * into the field between the document's BeginUpdate and EndUpdate calls. Change handlers call
 * UpdateGraphic only while AllowPreview is true. OK calls it unconditionally before closing with
 * DialogResult.OK, and Cancel closes without calling it.
 */
using System;
using System.Collections;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Fenrinix.Core;
using Fenrinix.Gui.Views;
using Fenrinix.Core.Utils;

namespace Fenrinix.Gui.Dialogs {
    /// <summary>
    /// Form whose controls mirror a TextField's formatting; the field itself changes only inside
    /// UpdateGraphic.
    /// </summary>
    public class TextEditorDialog : Form {
        #region Constructors

        /// <summary>
        /// Builds and lays out every control from the given field's current font, alignment, colour
        /// and text, and wires the handlers that may push changes back.
        /// </summary>
        public TextEditorDialog(TextField text) {
            this.text = text;
            // Saved once at open time; UpdateGraphic restores these bounds before SizeToFitText,
            // so every update sizes from the same starting rectangle rather than from the previous
            // fit.
            bounds = text.Bounds;
            // Preview starts off; a caller can set this public field after construction so that
            // every control change writes through to the field immediately.
            AllowPreview = false;

            int maxTextFieldSize = text.MaxFontSize;
            // The size list is later filtered by the field's maximum; for example, with a maximum
            // of 20 and the larger ladder, the combo offers 9, 10, 11, 12, 14, 16, 18 and 20.
            int[] fontSizes = text.PreferTinySize? new int[] { 6, 7, 8, 9, 10, 11, 12, 14, 16 } : new int[] { 9, 10, 11, 12, 14, 16, 18, 20, 24, 32, 48, 56, 64, 72, 80, 96 };

            // Setup controls
            fontFamilyComboBox = new ToolStripComboBox();
            // DropDownList restricts the family to the names loaded from the preference table's
            // keys.
            fontFamilyComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            fontFamilyComboBox.Size = new Size(121, 25);
            fontFamilyComboBox.Items.Clear();
            foreach (DictionaryEntry entry in Preferences.UI.FontFamilies) {
                fontFamilyComboBox.Items.Add(entry.Key);
            }
            // The handler is attached only after the initial text is set, so this assignment
            // cannot trigger a preview.
            fontFamilyComboBox.Text = this.text.Font.Name;
            fontFamilyComboBox.SelectedIndexChanged += new EventHandler(OnFontFamilyComboBoxSelectedIndexChanged);
            ////////////////////////////////////////////////////////////////////////////////
            fontSizeComboBox = new ToolStripComboBox();
            // DropDown, unlike the family combo, lets the user type any size; typed values are
            // checked by the Validating handler and by the Return-key handler.
            fontSizeComboBox.DropDownStyle = ComboBoxStyle.DropDown;
            fontSizeComboBox.Size = new Size(30, 25);
            fontSizeComboBox.Items.Clear();
            foreach (int fontSize in fontSizes) {
                if (fontSize <= maxTextFieldSize) {
                    fontSizeComboBox.Items.Add(fontSize.ToString());
                }
            }
            // Clamps the shown size to the maximum: a 24-point font with a maximum of 20 shows
            // "20". Sizes below the maximum are shown as they are, even if they are not in the
            // list.
            fontSizeComboBox.Text = this.text.Font.IntSize > maxTextFieldSize ? maxTextFieldSize.ToString() : this.text.Font.IntSize.ToString();
            fontSizeComboBox.Validating += new CancelEventHandler(OnFontSizeComboBoxValidating);
            fontSizeComboBox.SelectedIndexChanged += new EventHandler(OnFontSizeComboBoxSelectedIndexChanged);
            fontSizeComboBox.KeyUp += new KeyEventHandler(OnFontSizeComboBoxKeyUp);
            ToolStripSeparator styleSeparator = new ToolStripSeparator();
            styleSeparator.Size = new Size(6, 25);
            toolStripLeftAlignButton = new ToolStripButton();
            toolStripLeftAlignButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            toolStripLeftAlignButton.Image = Localized.Image["TextAlignLeft.Small"];
            toolStripLeftAlignButton.Size = new Size(23, 22);
            // The Tag carries the horizontal KnobStyle value that UpdateGraphic writes into the
            // field's alignment when this button is the checked one.
            toolStripLeftAlignButton.Tag = KnobStyle.MinX;
            toolStripLeftAlignButton.Text = Localized.String["TextAlignLeft.Action"];
            toolStripLeftAlignButton.Click += new EventHandler(OnToolStripTextAlignButtonClicked);
            // Only the horizontal bits (Xs) of the alignment are compared, so vertical placement
            // does not affect which alignment button starts checked.
            toolStripLeftAlignButton.Checked = (this.text.Alignment & KnobStyle.Xs) == KnobStyle.MinX;
            toolStripCenterAlignButton = new ToolStripButton();
            toolStripCenterAlignButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            toolStripCenterAlignButton.Image = Localized.Image["TextAlignCenter.Small"];
            toolStripCenterAlignButton.Size = new Size(23, 22);
            toolStripCenterAlignButton.Tag = KnobStyle.MidX;
            toolStripCenterAlignButton.Text = Localized.String["TextAlignCenter.Action"];
            toolStripCenterAlignButton.Click += new EventHandler(OnToolStripTextAlignButtonClicked);
            toolStripCenterAlignButton.Checked = (this.text.Alignment & KnobStyle.Xs) == KnobStyle.MidX;
            toolStripRightAlignButton = new ToolStripButton();
            toolStripRightAlignButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            toolStripRightAlignButton.Image = Localized.Image["TextAlignRight.Small"];
            toolStripRightAlignButton.Size = new Size(23, 22);
            toolStripRightAlignButton.Tag = KnobStyle.MaxX;
            toolStripRightAlignButton.Text = Localized.String["TextAlignRight.Action"];
            toolStripRightAlignButton.Click += new EventHandler(OnToolStripTextAlignButtonClicked);
            toolStripRightAlignButton.Checked = (this.text.Alignment & KnobStyle.Xs) == KnobStyle.MaxX;

            ToolStripSeparator alignmentSeparator = new ToolStripSeparator();
            alignmentSeparator.Size = new Size(6, 25);
            toolStripBoldStyleButton = new ToolStripButton();
            toolStripBoldStyleButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            toolStripBoldStyleButton.Image = Localized.Image["Bold.Small"];
            toolStripBoldStyleButton.Size = new Size(23, 22);
            toolStripBoldStyleButton.Tag = FontStyle.Bold;
            toolStripBoldStyleButton.Text = Localized.String["Bold.Action"];
            toolStripBoldStyleButton.Click += new EventHandler(OnToolStripFontStyleButtonClicked);
            // Initial checked states come from the field's font; UpdateGraphic later rebuilds the
            // style from these three Checked flags.
            toolStripBoldStyleButton.Checked = this.text.Font.Bold;
            toolStripItalicStyleButton = new ToolStripButton();
            toolStripItalicStyleButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            toolStripItalicStyleButton.Image = Localized.Image["Italic.Small"];
            toolStripItalicStyleButton.Size = new Size(23, 22);
            toolStripItalicStyleButton.Tag = FontStyle.Italic;
            toolStripItalicStyleButton.Text = Localized.String["Italic.Action"];
            toolStripItalicStyleButton.Click += new EventHandler(OnToolStripFontStyleButtonClicked);
            toolStripItalicStyleButton.Checked = this.text.Font.Italic;
            toolStripUnderlineStyleButton = new ToolStripButton();
            toolStripUnderlineStyleButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            toolStripUnderlineStyleButton.Image = Localized.Image["Underline.Small"];
            toolStripUnderlineStyleButton.Size = new Size(23, 22);
            toolStripUnderlineStyleButton.Tag = FontStyle.Underline;
            toolStripUnderlineStyleButton.Text = Localized.String["Underline.Action"];
            toolStripUnderlineStyleButton.Click += new EventHandler(OnToolStripFontStyleButtonClicked);
            toolStripUnderlineStyleButton.Checked = this.text.Font.Underline;

            ToolStripSeparator separator2 = new ToolStripSeparator();
            separator2.Size = new Size(6, 25);
            colorView = new ColorView();
            colorView.Size = new Size(50, 22);
            colorView.Color = this.text.Color;
            colorView.FlatStyle = FlatStyle.Popup;
            colorView.ColorChanged += new EventHandler(OnColorViewChanged);
            // A ToolStripControlHost wraps the ordinary ColorView control so that it can sit in
            // the toolbar next to the ToolStrip items.
            ToolStripControlHost colorViewHost = new ToolStripControlHost(colorView);
            colorViewHost.DisplayStyle = ToolStripItemDisplayStyle.Image;
            colorViewHost.Size = new Size(50, 22);
            colorViewHost.Text = "";

            ToolStrip toolStrip = new ToolStrip();
            // Layout is suspended while the items are added and is resumed without forcing a
            // layout pass; the form's PerformLayout at the end lays everything out once.
            toolStrip.SuspendLayout();
            toolStrip.AllowMerge = false;
            toolStrip.CanOverflow = false;
            toolStrip.GripStyle = ToolStripGripStyle.Hidden;
            toolStrip.Items.AddRange(new ToolStripItem[]
            {
                fontFamilyComboBox,
                fontSizeComboBox,
                styleSeparator,
                toolStripLeftAlignButton,
                toolStripCenterAlignButton,
                toolStripRightAlignButton,
                alignmentSeparator,
                toolStripBoldStyleButton,
                toolStripItalicStyleButton,
                toolStripUnderlineStyleButton,
                separator2,
                colorViewHost,
            });
            toolStrip.Location = new Point(0, 0);
            toolStrip.Size = new Size(492, 25);
            toolStrip.AutoSize = false;
            toolStrip.Dock = DockStyle.Top;
            toolStrip.TabIndex = 3;
            toolStrip.ResumeLayout(false);

            Button cancelButton = new Button();
            // Anchoring both buttons to the bottom-right keeps them in the corner when the sizable
            // form is resized.
            cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            cancelButton.Click += new EventHandler(OnCancelButtonClicked);
            cancelButton.Location = new Point(329, 167);
            cancelButton.Size = new Size(75, 23);
            cancelButton.TabIndex = 5;
            cancelButton.Text = Localized.String["Cancel.Action"];
            Button okButton = new Button();
            okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            okButton.Click += new EventHandler(OnOkButtonClicked);
            okButton.Location = new Point(410, 167);
            okButton.Size = new Size(75, 23);
            okButton.TabIndex = 4;
            okButton.Text = Localized.String["OK.Action"];

            textBox = new TextBox();
            // Anchoring on all four sides makes the text box grow with the panel when the form is
            // resized.
            textBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; 
            textBox.Location = new Point(0, 0);
            textBox.Multiline = true;
            textBox.ScrollBars = ScrollBars.Vertical;
            textBox.Size = new Size(492, 158);
            textBox.TabIndex = 3;
            // The editing font is a fixed 14-point regular face of the default family, independent
            // of the field's own font.
            textBox.Font = new Font(textBox.Font.FontFamily, 14, FontStyle.Regular);
            // The text box starts with the field's ToString() value, and OK writes its contents
            // back to the field's Text property.
            textBox.Text = text.ToString();
            textBox.TextChanged += new EventHandler(OnTextValueChanged);
            textBox.Focus();
            if (this.text != null) {
                textBox.Enabled = true;
            } else {
                textBox.Enabled = false;
            }

            Panel panel = new Panel();
            panel.SuspendLayout();
            panel.Controls.Add(cancelButton);
            panel.Controls.Add(okButton);
            panel.Controls.Add(textBox);
            panel.Dock = DockStyle.Fill;
            panel.Location = new Point(0, 25);
            panel.Margin = new Padding(0);
            panel.Size = new Size(492, 198);
            panel.TabIndex = 4;
            panel.ResumeLayout(false);

            // Setup dialog
            this.SuspendLayout();
            ClientSize = new Size(492, 223);
            this.Controls.Add(panel);
            // Adding the Fill panel before the Top toolbar puts the toolbar behind it in z-order,
            // so WinForms docks the toolbar first and the panel fills only the area left below it;
            // reversing the order would let the panel extend under the toolbar.
            this.Controls.Add(toolStrip);
            // The minimum size equals the initial client size, so the form can grow but not shrink
            // below its designed layout.
            this.MinimumSize = new Size(492, 223);
            MaximizeBox = false;
            MinimizeBox = false;
            // Without a control box there are no title-bar buttons, which leaves OK and Cancel as
            // the visible ways to close.
            ControlBox = false;
            Icon = Preferences.Icon;
            FormBorderStyle = FormBorderStyle.Sizable;
            this.Text = Localized.String["TextEditorDialog.Title"];
            this.ResumeLayout(false);
            this.PerformLayout();
            CenterToParent();
        }

        #endregion

        #region Event Handling

        // Update graphic event handlers
        ////////////////////////////////////////////////////////////////////////////////
        protected void OnColorViewChanged(object sender, EventArgs e) {
            if (AllowPreview) {
                UpdateGraphic();
            }
        }
        ////////////////////////////////////////////////////////////////////////////////
        protected void OnFontFamilyComboBoxSelectedIndexChanged(object sender, EventArgs e) {
            if (AllowPreview) {
                UpdateGraphic();
            }
        }
        ////////////////////////////////////////////////////////////////////////////////
        protected void OnFontSizeComboBoxKeyUp(object sender, KeyEventArgs e) {
            // Validating normally fires only when focus leaves the control, so pressing Return
            // runs the same check by hand and applies the size only if it passed.
            if (e.KeyCode == Keys.Return) {
                CancelEventArgs cancelEventArgs = new CancelEventArgs();
                OnFontSizeComboBoxValidating(sender, cancelEventArgs);
                if (!cancelEventArgs.Cancel) {
                    OnFontSizeComboBoxSelectedIndexChanged(sender, e);
                }
            }
        }
        ////////////////////////////////////////////////////////////////////////////////
        protected void OnFontSizeComboBoxValidating(object sender, CancelEventArgs e) {
            // Cancel starts true and is cleared only when the text parses (as a Single in the
            // current culture) and rounds into 6..MaxFontSize. For example, "10.6" rounds to 11
            // and passes when the maximum is at least 11, while "abc" throws, the exception is
            // swallowed, and the check stays cancelled.
            e.Cancel = true;
            try {
                int fontSize = (int)Math.Round(Single.Parse(fontSizeComboBox.Text));
                if (fontSize >= 6 && fontSize <= text.MaxFontSize) {
                    e.Cancel = false;
                }
            }
            catch (Exception) {
            }
            if (e.Cancel) {
                // The error text is formatted with the accepted range, 6 and the field's maximum,
                // and no preview runs for the rejected value.
                MainWindow.ShowValidationError(Localized.String["InvalidFontSizeDialog.Title"], String.Format(Localized.String["InvalidFontSizeDialog.Message"], 6, text.MaxFontSize));
                return;
            }
            if (AllowPreview) {
                UpdateGraphic();
            }
        }
        ////////////////////////////////////////////////////////////////////////////////
        protected void OnFontSizeComboBoxSelectedIndexChanged(object sender, EventArgs e) {
            if (AllowPreview) {
                UpdateGraphic();
            }
        }
        ////////////////////////////////////////////////////////////////////////////////
        protected void OnTextValueChanged(object sender, EventArgs e) {
            if (AllowPreview) {
                UpdateGraphic();
            }
        }
        ////////////////////////////////////////////////////////////////////////////////
        protected void OnToolStripTextAlignButtonClicked(object sender, EventArgs e) {
            // The three alignment buttons act as an exclusive group: the clicked one becomes
            // checked and the other two are cleared. Checked is set manually because CheckOnClick
            // is left at its default of false.
            ToolStripButton fontStyleButton = sender as ToolStripButton;
            if (fontStyleButton != null) {
                toolStripLeftAlignButton.Checked = toolStripLeftAlignButton == fontStyleButton;
                toolStripCenterAlignButton.Checked = toolStripCenterAlignButton == fontStyleButton;
                toolStripRightAlignButton.Checked = toolStripRightAlignButton == fontStyleButton;
                if (AllowPreview) {
                    UpdateGraphic();
                }
            }
        }
        ////////////////////////////////////////////////////////////////////////////////
        protected void OnToolStripFontStyleButtonClicked(object sender, EventArgs e) {
            ToolStripButton fontStyleButton = sender as ToolStripButton;
            if (fontStyleButton != null) {
                // CheckOnClick is not enabled on these buttons, so each click flips Checked here;
                // the styles combine freely.
                fontStyleButton.Checked = !fontStyleButton.Checked;
                if (AllowPreview) {
                    UpdateGraphic();
                }
            }
        }

        // Dialog events
        ////////////////////////////////////////////////////////////////////////////////
        protected void OnCancelButtonClicked(object sender, EventArgs e) {
            DialogResult = DialogResult.Cancel;
            Close();
        }
        ////////////////////////////////////////////////////////////////////////////////
        protected void OnOkButtonClicked(object sender, EventArgs e) {
            // OK writes the current control values even when preview is off. If the size text
            // cannot be parsed, UpdateGraphic logs a warning, changes nothing, and the dialog
            // still closes with OK.
            UpdateGraphic();
            DialogResult = DialogResult.OK;
            Close();
        }

        #endregion

        #region Controls

        /// <summary>
        /// Controls that UpdateGraphic reads back when it builds the font, alignment, colour and
        /// text for the field.
        /// </summary>
        protected ToolStripButton toolStripRightAlignButton;
        ////////////////////////////////////////////////////////////////////////////////
        protected ToolStripButton toolStripUnderlineStyleButton;
        ////////////////////////////////////////////////////////////////////////////////
        protected ToolStripButton toolStripItalicStyleButton;
        ////////////////////////////////////////////////////////////////////////////////
        protected ToolStripButton toolStripBoldStyleButton;
        ////////////////////////////////////////////////////////////////////////////////
        protected ToolStripButton toolStripCenterAlignButton;
        ////////////////////////////////////////////////////////////////////////////////
        protected ToolStripButton toolStripLeftAlignButton;
        ////////////////////////////////////////////////////////////////////////////////
        protected ToolStripComboBox fontFamilyComboBox;
        ////////////////////////////////////////////////////////////////////////////////
        protected ToolStripComboBox fontSizeComboBox;
        ////////////////////////////////////////////////////////////////////////////////
        protected ColorView colorView;
        ////////////////////////////////////////////////////////////////////////////////
        protected TextBox textBox;

        #endregion

        #region Operations

        /// <summary>
        /// Does nothing when the field has no document. It first builds a GraphicFont from the
        /// combos and the style toggles; any exception there is only logged, and a null font skips
        /// every change, including alignment, colour and text. Otherwise all changes happen between
        /// BeginUpdate and EndUpdate.
        /// </summary>
        private void UpdateGraphic() {
            Document document = text.Document;
            if (document != null) {
                GraphicFont font = null;
                try {
                    int fontSize = (int)Math.Round(Single.Parse(fontSizeComboBox.Text));
                    // Styles are OR-ed onto Regular; for example, bold plus underline checked
                    // gives Bold | Underline.
                    FontStyle fontStyle = FontStyle.Regular;
                    if (toolStripBoldStyleButton.Checked) {
                        fontStyle = fontStyle | FontStyle.Bold;
                    }
                    if (toolStripItalicStyleButton.Checked) {
                        fontStyle = fontStyle | FontStyle.Italic;
                    }
                    if (toolStripUnderlineStyleButton.Checked) {
                        fontStyle = fontStyle | FontStyle.Underline;
                    }
                    font = new GraphicFont(fontFamilyComboBox.Text, fontSize, fontStyle);
                }
                catch (Exception ex) {
                    Log.Warning(ex);
                }
                if (font != null) {
                    document.BeginUpdate();
                    // Underlying modifications
                    if (toolStripLeftAlignButton.Checked) {
                        // & binds tighter than |, so this is (Tag & Xs) | (Alignment & Ys): the
                        // horizontal bits come from the button and the vertical bits are kept from
                        // the field. If no alignment button is checked, the alignment is left
                        // untouched.
                        text.Alignment = (KnobStyle)toolStripLeftAlignButton.Tag & KnobStyle.Xs | (text.Alignment & KnobStyle.Ys);
                    } else if (toolStripCenterAlignButton.Checked) {
                        text.Alignment = (KnobStyle)toolStripCenterAlignButton.Tag & KnobStyle.Xs | (text.Alignment & KnobStyle.Ys);
                    } else if (toolStripRightAlignButton.Checked) {
                        text.Alignment = (KnobStyle)toolStripRightAlignButton.Tag & KnobStyle.Xs | (text.Alignment & KnobStyle.Ys);
                    }
                    // The new font's values are copied into the field's existing font object
                    // instead of replacing it.
                    font.CopyTo(text.Font);
                    text.Color = colorView.Color;
                    // Text and size are applied only when the text box is enabled, which depends
                    // on whether a field was given at construction.
                    if (textBox.Enabled) {
                        text.Text = textBox.Text;
                        // The bounds saved at open time are restored first, so SizeToFitText
                        // always starts from the original rectangle and repeated previews do not
                        // compound their resizes.
                        text.Bounds = bounds;
                        text.SizeToFitText();
                    }
                    document.EndUpdate();
                }
            }

        }

        #endregion

        #region Members

        /// <summary>
        /// The field being edited; UpdateGraphic changes it in place rather than returning a copy.
        /// </summary>
        protected TextField text;
        /// <summary>
        /// The field's bounds as they were when the dialog opened; they are not updated after that.
        /// </summary>
        protected RectangleF bounds;
        /// <summary>
        /// When true, each control change calls UpdateGraphic at once; when false, the field
        /// changes only when OK is clicked.
        /// </summary>
        public bool AllowPreview;

        #endregion
    }
}
