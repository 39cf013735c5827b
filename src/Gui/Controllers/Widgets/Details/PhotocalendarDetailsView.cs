/*
 * Builds the photo-calendar details panel from four combo boxes (paper format, start month, month
 * count and calendar language) and keeps them in step with the paginator's current document in
 * both directions. User picks and typed entries go through event handlers that write the
 * document's paper, calendar year and month, page count or locale. OnDocumentChanged copies the
 * document's state back into the boxes whenever its calendar changes. A typed start date or month
 * count is checked either by Validating when focus leaves or by the Return key, which runs the
 * same validation and then the apply handler. One month equals two document pages throughout.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using Fenrinix.Core;
using Fenrinix.Core.Utils;
using Fenrinix.Gui.Dialogs;

namespace Fenrinix.Gui.Controllers.Widgets.Details
{
    public class PhotocalendarDetailsView: DocumentActionsWidget.Details
    {
        /// <summary>
        /// Fills the four boxes and hooks their events; the start-date list is built from the
        /// current month, so its entries depend on when the panel is created.
        /// </summary>
        public PhotocalendarDetailsView(DocumentActionsWidget widget):
            base(new string[] {
                Localized.String["CalendarFormatDate.Info"],
                Localized.String["PhotocalendarStartDate.Info"],
                Localized.String["PhotocalendarMonthCount.Info"],
                Localized.String["PhotocalendarLanguage.Info"] }, widget)
        {
            // Localized calendars
            var items = new ArrayList();

            // Default start date
            int month;
            int year;
            int yearCarry;
            {
                DateTime now = DateTime.Now;
                // Month is made zero-based, the range ParseMonthAndYear accepts for CalendarMonth
                // values.
                month = now.Month - 1;
                year = DateTime.Now.Year;
            }

            /*** CALENDAR FORMAT ***/

            // Setup list of paper formats
            CalendarFormatComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            CalendarFormatComboBox.Items.Clear();
            // Item order matters: index 0 selects Paper.Cal[0] and index 1 selects Paper.Cal[1] in
            // the format handler, and OnDocumentChanged maps any paper wider than 30 cm to index
            // 1.
            CalendarFormatComboBox.Items.Add("Fenrinix 25x20cm");
            CalendarFormatComboBox.Items.Add("MAXI 36x30cm");
            // The user's pick only: the index OnDocumentChanged sets (a wide paper shows MAXI) must
            // not reformat the document.
            CalendarFormatComboBox.SelectionChangeCommitted += new EventHandler(OnCalendarFormatComboBoxSelectedValueChanged);

            /*** MONTH COUNT ***/

            // Month count
            MonthCountComboBox.DropDownStyle = ComboBoxStyle.DropDown;
            MonthCountComboBox.Items.Clear();
            // DropDown style lets the user type any count; the listed 12 and 18 are only
            // shortcuts, and typed values are range-checked in OnMonthCountComboBoxValidating.
            MonthCountComboBox.Items.Add("12");
            MonthCountComboBox.Items.Add("18");
            MonthCountComboBox.Validating += new System.ComponentModel.CancelEventHandler(OnMonthCountComboBoxValidating);
            MonthCountComboBox.SelectedValueChanged += new EventHandler(OnMonthCountComboBoxSelectedValueChanged);
            MonthCountComboBox.KeyUp += new KeyEventHandler(OnMonthCountComboBoxKeyUp);

            /*** START DATE ***/

            // Start date
            StartDateComboBox.Items.Clear();
            // Offers 18 consecutive months starting at the current one; Calendar.Concat returns
            // the next month and sets yearCarry, which is added to year for the following label.
            for (int i = 0; i < 18; i++)
            {
                StartDateComboBox.Items.Add(String.Format("{0} {1}", Localized.String[(CalendarMonth)month], year));
                month = Calendar.Concat(month, 1, out yearCarry);
                year += yearCarry;
            }
            StartDateComboBox.DropDownStyle = ComboBoxStyle.DropDown;
            StartDateComboBox.Validating += new System.ComponentModel.CancelEventHandler(OnStartDateComboBoxValidating);
            StartDateComboBox.SelectedValueChanged += new EventHandler(OnStartDateComboBoxSelectedValueChanged);
            StartDateComboBox.KeyUp += new KeyEventHandler(OnStartDateComboBoxKeyUp);

            /*** LANGUAGE ***/

            // Calendar Localized
            foreach (Calendar.Locale calendar in Localized.Calendars) items.Add(new DictionaryEntry(Localized.String[calendar.Code + ".Language"], calendar));
            // Each entry is a DictionaryEntry, so Key (the localized language name) is shown and
            // Value (the Calendar.Locale) is what SelectedValue returns.
            LanguageComboBox.DisplayMember = "Key";
            LanguageComboBox.ValueMember = "Value";
            LanguageComboBox.DataSource = items;
            // The user's pick only: a bound list selects its first entry when the binding connects.
            LanguageComboBox.SelectionChangeCommitted += new EventHandler(OnLanguageComboBoxSelectedValueChanged);
        }

        public ComboBox CalendarFormatComboBox
        {
            // Indexes follow the order of the four info strings given to the base constructor:
            // format, start date, month count, language.
            get { return this[0]; }
        }

        public ComboBox StartDateComboBox
        {
            get { return this[1]; }
        }

        public ComboBox MonthCountComboBox
        {
            get { return this[2]; }
        }

        public ComboBox LanguageComboBox
        {
            get { return this[3]; }
        }

        public int[] SelectedStartDate
        {
            // Parsed from the box's text rather than its selected item, so typed entries count;
            // null when the text is not a recognised month and year.
            get { return ParseMonthAndYear(StartDateComboBox.Text); }
        }

        public Calendar.Locale SelectedLanguage
        {
            get
            {
                // A selected value that is not a Calendar.Locale makes the cast throw; it is
                // logged and null is returned, which callers treat as no selection.
                try {
                    return (Calendar.Locale)LanguageComboBox.SelectedValue;
                } catch(Exception ex) {
                    Log.Error(ex);
                }
                return null;
            }
        }

        // Notify changes
        public override void OnDocumentChanged(Document document, DocumentEventArgs e)
        {
            // Only calendar changes refresh the boxes; other document edits leave the user's
            // current entries alone.
            if (document != null && e.CalendarDidChange)
            {
                Calendar calendar = document.Calendar;

                /*** Set start date and month count ***/

                {
                    // Uses the same label format as the start-date list, and the page count is
                    // halved back to months, e.g. 24 pages give "12" (an odd 25 also gives "12" by
                    // integer division).
                    string monthYear = String.Format("{0} {1}", Localized.String[(Fenrinix.Core.Utils.CalendarMonth)calendar.Month], calendar.Year);
                    string pageCount = (document.Pages.Count / 2).ToString();

                    // Text is assigned only when it differs, because assigning it can change the
                    // selection and raise the SelectedValueChanged handlers that write back to the
                    // document.
                    if (!String.Equals(StartDateComboBox.Text, monthYear))
                        StartDateComboBox.Text = monthYear;

                    if (!String.Equals(MonthCountComboBox.Text, pageCount))
                        MonthCountComboBox.Text = pageCount;
                }

                /*** FORMAT ***/

                // Set CalendarFormat combobox
                try
                {
                    if (document != null)
                    {
                        // Only width decides the index: anything wider than 30 cm shows the second
                        // entry, everything else the first.
                        CalendarFormatComboBox.SelectedIndex = document.Paper.Width > Length.CM(30) ? 1 : 0;
                    }
                }
                catch (Exception ex) {
                    Log.Error(ex);
                }

                /*** LOCALIZATION ***/

                // Set Language combobox
                try
                {
                    // Matching uses the localized display name, not the Locale object, so the
                    // entry whose Key equals the name built from the document locale's code is
                    // selected.
                    string calendarCode = Localized.String[calendar.Localized.Code + ".Language"];
                    ArrayList items = (ArrayList)LanguageComboBox.DataSource;
                    for (int i = 0; i < items.Count; i++)
                    {
                        DictionaryEntry item = (DictionaryEntry)items[i];
                        if (calendarCode.Equals((string)item.Key))
                        {
                            // SelectedValue is set only when it holds a different object, avoiding
                            // a needless selection change.
                            if (LanguageComboBox.SelectedValue != item.Value) LanguageComboBox.SelectedValue = item.Value;
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /*** CALENDAR CONFIGURATION ***/

        // Notifies the user changed calendar's month count
        protected void OnMonthCountComboBoxKeyUp(object sender, KeyEventArgs e)
        {
            // Return applies a typed count at once: validation runs on a fresh CancelEventArgs and
            // already sets the page count, so the following apply call normally finds the count
            // matching and does nothing more.
            if (e.KeyCode == Keys.Return)
            {
                System.ComponentModel.CancelEventArgs ev = new System.ComponentModel.CancelEventArgs();
                OnMonthCountComboBoxValidating(sender, ev);
                if (!ev.Cancel) OnMonthCountComboBoxSelectedValueChanged(sender, e);
            }
        }

        // Notifies the user changed calendar's format
        protected void OnCalendarFormatComboBoxSelectedValueChanged(object sender, EventArgs e)
        {
            // Has document?
            try
            {
                Document document = widget.Controller.Paginator.Document;
                if (document != null)
                {
                    // Get the template paper size
                    Paper newPaper = Paper.Cal[CalendarFormatComboBox.SelectedIndex == 0 ? 0 : 1];
                    // Nothing happens when the chosen paper already equals the document's, so
                    // reselecting the same format causes no reformat.
                    if (!document.Paper.Equals(newPaper))
                    {
                        // Find any available templates with the same paper size and calendar type
                        Document[] docs = Preferences.Current.Templates.FindAll(DocumentStyle.Photocalendar);

                        // Scale document to fit the page format
                        document.BeginUpdate();
                        // Content is scaled to the new paper first; a matching template then only
                        // overrides the calendar style and field bounds.
                        document.TransformDoc(DocumentReformatStyle.SizeToFit, newPaper);

                        // Only the first template on the same paper whose description is related
                        // applies, because the matching branch ends with break.
                        foreach (Document doc in docs)
                        {
                            if (doc.Paper.Equals(newPaper))
                            {
                                // Check the template document is the same as ours
                                string old = !String.IsNullOrEmpty(document.Description) ? document.Description : "";
                                string tmp = !String.IsNullOrEmpty(doc.Description) ? doc.Description : "";
                                // The shorter description is swapped into old so the test is
                                // whether one is a prefix of the other, e.g. "Family" and "Family
                                // blue" match either way round; two empty descriptions also match.
                                if (tmp.Length < old.Length)
                                {
                                    string swap = old;
                                    old = tmp;
                                    tmp = swap;
                                }
                                if (tmp.StartsWith(old))
                                {
                                    // Copy calendar fields over
                                    CalendarField[] fields = document.FindCalendarFields();
                                    CalendarField[] tmplfields = doc.FindCalendarFields();

                                    // Copy calendar style
                                    document.Calendar.Style = doc.Calendar.Style;

                                    // Fix missing calendar fields
                                    if (fields == null || tmplfields == null || @fields.Length != tmplfields.Length) break;
                                    // Bounds are copied index by index only when both documents
                                    // report the same number of calendar fields; otherwise the
                                    // copied style stays but the layout is left as scaled.
                                    for (int i = 0; i < @fields.Length; i++) fields[i].Bounds = tmplfields[i].Bounds;
                                    break;
                                }
                            }
                        }

                        // Stop updating
                        document.EndUpdate();
                    }
                }
            }
            catch (Exception ex) {
                Log.Info(ex);
            }
        }


        // Notifies the user changed calendar's month count
        protected void OnMonthCountComboBoxSelectedValueChanged(object sender, EventArgs e)
        {
            try
            {
                Document document = widget.Controller.Paginator.Document;
                int pageCount;

                // No range check here; out-of-range counts are stopped by
                // OnMonthCountComboBoxValidating, and text that is not an integer is simply
                // ignored.
                if (document != null && Int32.TryParse(MonthCountComboBox.Text, out pageCount))
                {
                    // Two pages per month: choosing "18" asks for 36 pages, and SetPageCount runs
                    // only if the document has a different count.
                    pageCount *= 2;
                    if (document.Pages.Count != pageCount)
                    {
                        widget.Controller.Paginator.SetPageCount(pageCount);
                        FocusPages();
                    }
                }
            }
            catch (Exception ex) {
                Log.Info(ex);
            }
        }

        // Validate the contents of MonthCountComboBox
        protected void OnMonthCountComboBoxValidating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancel starts true so that a parse exception, caught below, leaves the entry
            // rejected and triggers the warning.
            e.Cancel = true;
            try
            {
                int amount = Int32.Parse(MonthCountComboBox.Text) * 2;
                // Accepts 12 to 155 months: "13" gives 26 and passes, "6" gives 12 and fails,
                // "200" gives 400 and fails.
                if (amount >= 24 && amount <= 310)
                {
                    e.Cancel = false;
                    OnMonthCountComboBoxSelectedValueChanged(sender, null);
                    FocusPages();
                }
                else
                {
                    // An out-of-range number is replaced by the document's current month count,
                    // yet the entry is still reported invalid; non-numeric text is not reset
                    // because Parse throws first.
                    MonthCountComboBox.Text = (widget.Controller.Paginator.Document.Pages.Count / 2).ToString();
                }
            }
            catch(Exception) {} // ValueChanged is called when "MonthCountComboBox.Text = ..."

            // Warn the user of the error!
            if (e.Cancel)
            {
                MainWindow.ShowValidationError(Localized.String["InvalidMonthCountDialog.Title"], Localized.String["InvalidMonthCountDialog.Message"]);
            }
        }

        // Notifies the user changed calendar start date (and start year)
        protected void OnStartDateComboBoxSelectedValueChanged(object sender, EventArgs e)
        {
            Document document = widget.Controller.Paginator.Document;
            if (document != null)
            {
                // Get the month's number
                int[] dateIndex = SelectedStartDate;
                // Unparsable text leaves the calendar untouched; the Validating handler cancels in
                // that case.
                if (dateIndex != null)
                {
                    // Update the document
                    document.BeginUpdate();
                    // Index 0 is the year and index 1 the zero-based month, the order
                    // ParseMonthAndYear builds.
                    document.Calendar.Year = dateIndex[0];
                    document.Calendar.Month = dateIndex[1];
                    document.EndUpdate();
                }
            }
        }

        // Validate the contents of StartDateComboBox
        protected void OnStartDateComboBoxValidating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Document document = widget.Controller.Paginator.Document;
            if (document != null)
            {
                // Get the month's number
                int[] dateIndex = ParseMonthAndYear(StartDateComboBox.Text);
                // Unlike the month count, a bad date shows no dialog and the text is not reset;
                // cancelling only keeps focus in the box, and with no document nothing is
                // cancelled.
                if (dateIndex != null)
                {
                    // Update the document
                    document.BeginUpdate();
                    document.Calendar.Year = dateIndex[0];
                    document.Calendar.Month = dateIndex[1];
                    document.EndUpdate();
                    return;
                }

                // Couldn't parse the date, ignore event
                e.Cancel = true;
            }
        }

        // Notifies the user has selected Return
        protected void OnStartDateComboBoxKeyUp(object sender, KeyEventArgs e)
        {
            // Return validates and, on success, applies; both steps write the same year and month,
            // so the second repeats the first.
            if (e.KeyCode == Keys.Return)
            {
                System.ComponentModel.CancelEventArgs ev = new System.ComponentModel.CancelEventArgs();
                OnStartDateComboBoxValidating(sender, ev);
                if (!ev.Cancel) OnStartDateComboBoxSelectedValueChanged(sender, e);
            }
        }

        // Notifies the user changed calendar's localized language
        protected void OnLanguageComboBoxSelectedValueChanged(object sender, EventArgs e)
        {
            Document document = widget.Controller.Paginator.Document;
            if (document != null)
            {
                Fenrinix.Core.Utils.Calendar.Locale locale = SelectedLanguage;
                // A null locale from a failed cast is ignored, so the calendar keeps its current
                // locale.
                if (locale != null)
                {
                    document.Calendar.Localized = locale;
                }
            }
        }

        /*** AUXILIARY METHODS ***/

        // Converts [MonthName Year] strings to month/year tuples.
        // Return tuple where first item is the year, and second is month (0-11)
        private int[] ParseMonthAndYear(string str)
        {
            int[] result = null;
            try
            {
                // Exactly one space must separate month and year: two spaces between the words
                // give three items and the text is rejected, as would a month name containing a
                // space.
                string[] items = str.Trim().Split(' ');
                if (items.Length == 2)
                {
                    int year = Int32.Parse(items[1]);
                    // Years outside 1000 to 2999 are rejected, and a non-numeric year throws, is
                    // logged and yields null.
                    if (year >= 1000 && year < 3000)
                    {
                        int month = -1;
                        foreach (CalendarMonth m in (CalendarMonth[])Enum.GetValues(typeof(CalendarMonth)))
                        {
                            // A month matches either its localized "<name>.Month" string or the
                            // enum name itself, ignoring case under the current culture, so both
                            // translated and CalendarMonth spellings parse.
                            if (items[0].Equals(Localized.String[m.ToString() + ".Month"], StringComparison.CurrentCultureIgnoreCase) || items[0].Equals(m.ToString(), StringComparison.CurrentCultureIgnoreCase))
                            {
                                month = (int)m;
                                break;
                            }
                        }
                        // month stays -1 when no name matched, which this range check turns into a
                        // null result.
                        if (month >= 0 && month <= 11)
                        {
                            result = new int[] { year, month };
                        }
                    }
                }
            }
            catch (Exception ex) {
                Log.Info(ex);
            }
            return result;
        }
    }
}
