/*
 * Lets the user pick a photocalendar template, type a title and choose a holiday country, then
 * builds a new calendar document from those choices. The constructor narrows the templates to the
 * given paper, builds and places every control, and preselects the holiday entry that matches the
 * preferred country. Selection changes in the template list refresh the large preview. The result
 * is assembled only when the Document property is read. The nested cell class supplies each list
 * row's small image and two-line label, which the view's columns reach through the data member
 * names "Image" and "Label".
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Fenrinix.Core;
using Fenrinix.Core.Utils;
using Fenrinix.Gui.Views;

namespace Fenrinix.Gui.Dialogs
{
    /// <summary>
    /// Dialog architecture used to show a <code>Document</code> thumbnail view.
    /// </summary>
    public class PhotocalendarFromTemplateDialog: Form
    {
        #region Protected Fields

        /// <summary>
        /// Starts out holding the localized placeholder text; the Document getter compares against
        /// that text to decide whether the user entered a real title.
        /// </summary>
        protected TextBox titleTextBox;

        /// <summary>
        /// Items follow the order of the holiday countries, plus one final "no holidays" entry. An
        /// index below the country count therefore maps straight to a country: with 3 countries,
        /// indices 0–2 are countries and 3 means no holidays.
        /// </summary>
        protected ComboBox holidaysComboBox;             
        protected PictureBox calendarBox;
        /// <summary>
        /// Its selected item drives both the large preview and the document returned by the
        /// Document property.
        /// </summary>
        protected DataView calendarView;

        /// <summary>
        /// These are the templates given to the list view, possibly narrowed by paper in the
        /// constructor.
        /// </summary>
        protected Document[] templates;
        #endregion

        #region Public Constructors

        /// <summary>
        /// Constructs a <code>PhotocalendarFromTemplateDialog</code> with a <code>Document</code> for its thumbnail view.
        /// </summary>
        public PhotocalendarFromTemplateDialog(Paper paper)
        {
            // This local variable shadows the field, which is assigned only after the optional
            // paper filter below.
            Document[] templates = Preferences.Current.Templates.FindAll(DocumentStyle.Photocalendar);
            string country = Preferences.Country;

            // A null paper means no filtering, so every photocalendar template is offered.
            if (paper != null)
            {
                List<Document> filtered = new List<Document>();

                foreach (Document template in templates)
                {
                    if (template.Paper.Equals(paper))
                    {
                        filtered.Add(template);
                    }
                }

                this.templates = filtered.ToArray();
            }
            else
            {
                this.templates = templates;
            }

            Label titleLabel = new Label();
            titleLabel.Location = new Point(12, 9);
            titleLabel.Size = new Size(47, 23);
            titleLabel.TabStop = false;
            titleLabel.Text = Localized.String["PhotocalendarTitle.Info"];
            titleLabel.TextAlign = ContentAlignment.MiddleRight;

            titleTextBox = new TextBox();
            titleTextBox.Location = new Point(65, 11);
            titleTextBox.Size = new Size(261, 20);
            titleTextBox.TabIndex = 0;
            titleTextBox.Text = Localized.String["PhotocalendarTitlePlaceholder.Info"];

            Label holidaysLabel = new Label();
            holidaysLabel.Location = new Point(330, 9);
            holidaysLabel.Size = new Size(75, 23);
            holidaysLabel.TabStop = false;
            holidaysLabel.Text = Localized.String["PhotocalendarHolidays.Info"];
            holidaysLabel.TextAlign = ContentAlignment.MiddleRight;

            holidaysComboBox = new ComboBox();
            holidaysComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            holidaysComboBox.FormattingEnabled = true;
            holidaysComboBox.Location = new Point(411, 11);
            holidaysComboBox.Size = new Size(120, 21);
            holidaysComboBox.TabIndex = 1;

            int holiday = -1;

            foreach (Holidays.Country item in Preferences.Current.Holidays.Countries)
            {
                if (string.Equals(country, item.ID))
                {
                    // The count is read before the Add below, so it equals the index this
                    // country's entry will get.
                    holiday = this.holidaysComboBox.Items.Count;
                }

                holidaysComboBox.Items.Add(Localized.String[string.Format("iso31661_{0}.Country", item.ID)]);
            }

            holidaysComboBox.Items.Add(Localized.String["NoHolidays.Action"]);
            // If no country matched the preference, the last entry ("no holidays") is selected.
            holidaysComboBox.SelectedIndex = (holiday != -1) ? holiday : holidaysComboBox.Items.Count - 1;

            calendarView = new DataView();
            calendarView.AllowEmptySelection = false;
            calendarView.AllowSelection = true;
            calendarView.AutoScroll = false;
            calendarView.DataSource = new DataViewSource(this.templates, new CalendarTemplateCell());
            // The change handler is attached only after this assignment, so this initial selection
            // does not fire it; the constructor calls InvalidatePreview at its end to show this
            // first preview.
            calendarView.SelectedIndex = 0;
            calendarView.DoubleBuffer = true;
            calendarView.HasHorizontalScroller = false;
            calendarView.HasVerticalScroller = true;
            calendarView.Location = new Point(65, 49);
            calendarView.RowHeight = 54;
            calendarView.Size = new Size(185, 256);
            calendarView.Spacing = new Size(2, 2);
            calendarView.TabIndex = 2;
            calendarView.TileSize = 128;
            calendarView.SelectedIndexChanged += new EventHandler(OnCalendarViewSelectedIndexChanged);

            // The data members name properties of CalendarTemplateCell, the cell type given to the
            // view's data source.
            DataViewColumn imageColumn = new DataViewColumn(delegate (DataViewColumn column)
            {
                column.DataMember = "Image";
                column.Width = 54;
            });

            DataViewColumn labelColumn = new DataViewColumn(delegate (DataViewColumn column)
            {
                column.DataMember = "Label";
                column.Width = 0;
            });

            // The image column is 54 wide, the same as the row height set above.
            calendarView.Columns.Add(new DataViewColumn[] { imageColumn, labelColumn });

            calendarBox = new PictureBox();
            calendarBox.Location = new Point(256, 49);
            calendarBox.Size = new Size(320, 256);
            calendarBox.BackgroundImageLayout = ImageLayout.Center;
            calendarBox.TabIndex = 3;
            calendarBox.TabStop = false;

            Button cancelButton = new Button();
            cancelButton.Location = new Point(420, 319);
            cancelButton.Size = new Size(75, 23);
            cancelButton.TabIndex = 5;
            cancelButton.Text = Localized.String["Cancel.Action"];
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.Click += new EventHandler(OnCancelButtonClicked);

            Button okButton = new Button();
            okButton.Location = new Point(501, 319);
            okButton.Size = new Size(75, 23);
            okButton.TabIndex = 4;
            okButton.Text = Localized.String["OK.Action"];
            okButton.UseVisualStyleBackColor = true;
            okButton.Click += new EventHandler(OnOkButtonClicked);

            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(596, 354);

            this.Controls.Add(titleLabel);
            this.Controls.Add(holidaysLabel);
            this.Controls.Add(titleTextBox);
            this.Controls.Add(holidaysComboBox);
            this.Controls.Add(calendarBox);
            this.Controls.Add(calendarView);
            this.Controls.Add(cancelButton);
            this.Controls.Add(okButton);
            this.CancelButton = cancelButton;
            this.AcceptButton = okButton;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;

            this.Text = Localized.String["PhotocalendarFromTemplateDialog.Title"];

            this.ResumeLayout(false);
            this.PerformLayout();

            // Fills the preview for the initial selection, which the selection-changed handler did
            // not see.
            InvalidatePreview();
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the selected <code>Document</code>.
        /// </summary>
        public Document Document
        {
            get
            {
                // Each read builds a fresh document from the currently selected template. It
                // returns null when no template is selected.
                Document template = calendarView.SelectedDataItem as Document;

                if (template != null)
                {
                    // All the edits below go to this new document, not to the template object held
                    // by the list.
                    Document photocalendar = new Document(template);

                    TextField[] titleFields = photocalendar.FindTextFields();
                    Holidays holidays = Preferences.Current.Holidays;

                    // Undo stays off while the title and calendar events are filled in, and is
                    // turned back on just before returning.
                    photocalendar.UndoManager.Enabled = false;
                    photocalendar.Calendar.Localized = Localized.AutoCalendar;

                    // The title goes only into the first text field found. It is skipped when the
                    // document has no text field or when the box still holds the unchanged
                    // placeholder.
                    if (titleFields.Length > 0 && !Localized.String["PhotocalendarTitlePlaceholder.Info"].Equals(titleTextBox.Text))
                    {
                        titleFields[0].Text = titleTextBox.Text;
                    }

                    // The final "no holidays" entry has an index equal to the country count, so it
                    // fails this test and adds no country holidays.
                    if (holidaysComboBox.SelectedIndex < holidays.Countries.Length)
                    {
                        // Holiday data is requested for the current UI culture name; a null result
                        // adds nothing.
                        Holiday[] data = holidays.Countries[holidaysComboBox.SelectedIndex].GetData(Localized.Culture.Name);

                        if (data != null)
                        {
                            foreach (Holiday holiday in data)
                            {
                                // Events are keyed by holiday ID, so a later holiday with the same
                                // ID replaces an earlier one.
                                photocalendar.Calendar[holiday.ID] = new CalendarEvent(holiday);
                            }
                        }
                    }

                    // Sunday is added on every path and last, so it overwrites any country entry
                    // that shares its ID.
                    photocalendar.Calendar[Holiday.Sunday.ID] = new CalendarEvent(Holiday.Sunday);
                    photocalendar.UndoManager.Enabled = true;
                    return photocalendar;
                }

                return null;
            }
        }
        #endregion

        #region Protected Methods

        protected void OnCalendarViewSelectedIndexChanged(object sender, EventArgs e)
        {
            // Keeps the large preview in step with the list selection.
            InvalidatePreview();
        }

        /// <summary>
        /// Event handler for click events on the cancel button.
        /// </summary>
        protected void OnCancelButtonClicked(object sender, EventArgs e)
        {
            // The result is set before closing, so a caller of ShowDialog sees Cancel.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Event handler for click events on the okay button.
        /// </summary>
        protected void OnOkButtonClicked(object sender, EventArgs e)
        {
            // The result is set before closing, so a caller of ShowDialog sees OK and can then
            // read Document.
            DialogResult = DialogResult.OK;
            Close();
        }

        protected void InvalidatePreview()
        {
            Document document = calendarView.SelectedDataItem as Document;
            // The large preview is looked up by the key "{Description}.Template.Large". With no
            // selection the background image is cleared.
            calendarBox.BackgroundImage = (document != null) ? Localized.Image[string.Format("{0}.Template.Large", document.Description)] : null;
        }
        #endregion

        #region Protected Classes

        /// <summary>
        /// View cell architecture used to convert business objects into visual tile cell images.
        /// </summary>
        protected class CalendarTemplateCell: DataViewSourceCell
        {
            #region Protected Fields

            /// <summary>
            /// Holds the bound template. Only Document values are kept, because the Item setter
            /// casts with "as".
            /// </summary>
            protected Document item;
            #endregion

            #region Public Constructors

            /// <summary>
            /// Consructs an unbound <code>CalendarTemplateCell</code> instance.
            /// </summary>
            public CalendarTemplateCell()
            {
                this.item = null;
            }
            #endregion

            #region Public Properties

            /// <summary>
            /// Gets and sets the item displayed by the instance.
            /// </summary>
            public override object Item
            {
                get
                {
                    return item;
                }
                set
                {
                    // Any value that is not a Document, including null, leaves the cell unbound,
                    // and every property below then returns null.
                    item = value as Document;
                }
            }

            /// <summary>
            /// Gets a visual representation of the item.
            /// </summary>
            public Image Image
            {
                get
                {
                    // Uses the small variant of the key that InvalidatePreview uses for the large
                    // preview.
                    return (item != null) ? Localized.Image[string.Format("{0}.Template.Small", item.Description)] : null;
                }
            }

            /// <summary>
            /// Gets a size and measurement description of the item.
            /// </summary>
            public string Size
            {
                get
                {
                    if (item != null)
                    {
                        // The paper width and height are converted to the user's measurement
                        // units. They are rounded to the number of places given for those units
                        // and followed by the localized unit name, giving "W x H unit".
                        Length.Units units = Preferences.Current.MeasurementUnits;
                        string unitName = Localized.String[string.Format("{0}.Unit", Length.GetAbbreviation(units))];
                        int places = Length.GetSignificantFraction(units);

                        return string.Format("{0} x {1} {2}", Preferences.UI.ConvertLength((float)item.Paper.Width, units, places), Preferences.UI.ConvertLength((float)item.Paper.Height, units, places), unitName);
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            /// <summary>
            /// Gets a label of the item.
            /// </summary>
            public string Label
            {
                get
                {
                    if (item != null)
                    {
                        string name = string.Format("{0}.Template", item.Description);
                        string label = Localized.String[name];

                        // A result equal to the key is treated as a missing translation, so the
                        // raw Description is shown instead.
                        if (label.Equals(name))
                        {
                            label = item.Description;
                        }

                        // Gives two lines: the name first, then the size string from the Size
                        // property.
                        return string.Format("{0}\n{1}", label, Size);
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            /// <summary>
            /// Gets the cell tool tip.
            /// </summary>
            public string ToolTip
            {
                get
                {
                    // No tooltip is offered for template cells; this always returns null.
                    return null;
                }
            }
            #endregion
        }
        #endregion
    }
}
