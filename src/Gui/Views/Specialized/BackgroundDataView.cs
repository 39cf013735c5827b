/*
 * Shows a collection of backgrounds as square cells and keeps a filter combo box in step with the
 * collection's own filter. BackgroundDataView is its own data source: GetCellItem or GetDragItem
 * stores the row in the shared index field, and Background, Label and DrawCell then read that row.
 * Picking a combo entry sets the collection's Filter, and the collection's FilterChanged event
 * moves the combo back, so each handler detaches the other where the two could call each other.
 * Either way, the data list is rebuilt and the selection cleared. The two cover combo boxes are
 * owner-drawn lists of label, value and icon, built from DocumentCover values that share no bit
 * with Plain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Fenrinix.Core;
using Fenrinix.Core.Utils;
using Fenrinix.Core.Validators;
using Fenrinix.Gui.Dialogs;

namespace Fenrinix.Gui.Views.Specialized {
    /// <summary>
    /// Besides being a data view, the class acts as the photo client for thumbnails. DrawCell
    /// passes it to GetThumbnail, and OnPhotoLoaded repaints the cell once a photo arrives.
    /// </summary>
    public class BackgroundDataView : ToolDataView, IDataViewSource, Fenrinix.Core.IPhotoClient {
        /// <summary>
        /// Rows after filtering, in collection order. Null entries are kept and drawn as the clear
        /// icon.
        /// </summary>
        protected List<Fenrinix.Core.Background> data;
        protected Fenrinix.Core.Backgrounds backgrounds;
        protected bool hasFilterBox;
        /// <summary>
        /// Snapshot of backgrounds.Filters taken when the combo is built, and null once it is
        /// removed. Combo entry 0 maps to filters[0], and entry k &gt; 1 maps to filters[k - 1],
        /// because entry 1 is the web-search action.
        /// </summary>
        protected string[] filters;
        protected Fenrinix.Core.Paper filter;
        /// <summary>
        /// Row being laid out, drawn or dragged right now. It is -1 after the data is rebuilt.
        /// </summary>
        protected int index;
        protected Fenrinix.Core.Validators.Validator validator;
        /// <summary>
        /// Loaded once from localized resources. Drawing checks each image for null before using
        /// it.
        /// </summary>
        public static readonly string LoadText;
        public static readonly Image BrokenImage;
        public static readonly Image ClearImage;
        public static readonly Image ValidatedImage;
        protected PopUpScaleSliderDataSource sliderDataSource;

        static BackgroundDataView()
        {
            LoadText = Localized.String["LoadingPlaceholder.Info"];
            BrokenImage = Localized.Image["BrokenImage.Medium"];
            ClearImage = Localized.Image["Clear.Medium"];
            ValidatedImage = Localized.Image["Checked.Small"];
        }

        public BackgroundDataView()
            : this((PopUpScaleSliderDataSource)null) { }

        /// <summary>
        /// Passing this as DataSource makes the view answer its own GetCellItem, GetDataItem and
        /// GetDragItem calls. The single icon column reads Value (the draw delegate) and Label from
        /// the object that GetCellItem returns, which is this view.
        /// </summary>
        public BackgroundDataView(PopUpScaleSliderDataSource dataSource)
            : base(null)
        {
            index = -1;
            filter = null;
            data = new System.Collections.Generic.List<Fenrinix.Core.Background>();
            sliderDataSource = dataSource;
            backgrounds = null;
            hasFilterBox = false;
            validator = null;
            DataSource = this;
            Columns.Add(new DataViewIconColumn(delegate(DataViewIconColumn column) {
                        column.DataMember = "Value";
                        column.LabelMember = "Label";
                    }));
        }
        /// <summary>
        /// HorizontalWidget is either a Panel that holds the slider and the combo, or the combo
        /// itself. Any other widget, or none, gives null.
        /// </summary>
        public System.Windows.Forms.ComboBox FilterComboBox {
            get {
                System.Windows.Forms.Control widget = HorizontalWidget;
                if (widget is System.Windows.Forms.Panel) {
                    System.Windows.Forms.Panel panel = widget as System.Windows.Forms.Panel;
                    foreach (System.Windows.Forms.Control control in panel.Controls)
                        if (control is System.Windows.Forms.ComboBox)
                            return (System.Windows.Forms.ComboBox)control;
                }
                return widget as System.Windows.Forms.ComboBox;
            }
        }
        public bool HasFilterBox {
            get { return hasFilterBox; }
            // Only a real change adds or removes the combo. InvalidateFilterBox also requires a
            // non-null Backgrounds before it builds one.
            set {
                if (hasFilterBox != value) {
                    hasFilterBox = value;
                    InvalidateFilterBox();
                }
            }
        }
        public override DataView.DisplayModes DisplayMode {
            get { return base.DisplayMode; }
            // Tile mode uses fixed row heights and List mode sizes rows automatically. Any other
            // mode leaves AutoRowHeight unchanged.
            set {
                if (DisplayMode != value) {
                    base.DisplayMode = value;
                    switch (value) {
                        case DataView.DisplayModes.Tile:
                            AutoRowHeight = false;
                            break;
                        case DataView.DisplayModes.List:
                            AutoRowHeight = true;
                            break;
                    }
                }
            }
        }
        public Fenrinix.Core.Background this[int index] {
            get {
                if (index < 0 || index >= data.Count)
                    return null;
                else
                    return data[index];
            }
        }
        public int Count {
            get { return data.Count; }
        }
        /// <summary>
        /// Follows the user's selection. The protected Background property instead follows the row
        /// being drawn.
        /// </summary>
        public Fenrinix.Core.Background SelectedBackground {
            get {
                int index = SelectedIndex;
                if (index < 0 || index >= data.Count)
                    return null;
                else
                    return data[index];
            }
        }
        public Fenrinix.Core.Backgrounds Backgrounds {
            get { return backgrounds; }
            // The old collection is unhooked before the new one is hooked, so exactly one
            // FilterChanged handler stays attached. If the new value is null, InvalidateFilterBox
            // removes an existing combo.
            set {
                if (backgrounds != value) {
                    if (backgrounds != null)
                        backgrounds.FilterChanged -= OnFilterChanged;
                    backgrounds = value;
                    if (backgrounds != null)
                        backgrounds.FilterChanged += OnFilterChanged;
                    InvalidateData();
                    InvalidateFilterBox();
                    SelectedIndex = -1;
                }
            }
        }
        /// <summary>
        /// Equals(object, object) makes a null filter compare safely. This Paper filter is passed
        /// to Background.Match, separately from the collection's string filter chosen in the combo.
        /// </summary>
        public Fenrinix.Core.Paper Filter {
            get { return filter; }
            set {
                if (!Equals(filter, value)) {
                    filter = value;
                    InvalidateData();
                }
            }
        }
        public Fenrinix.Core.Validators.Validator Validator {
            get { return validator; }
            set {
                // The view listens to Invalidated only on the current validator, so check marks
                // repaint whenever its contents change.
                if (validator != value) {
                    if (validator != null)
                        validator.Invalidated -= OnValidatorInvalidated;
                    validator = value;
                    if (validator != null)
                        validator.Invalidated += OnValidatorInvalidated;
                }
            }
        }
        /// <summary>
        /// Gives a square of side rect.Width, aligned to the middle of rect and fitted into it, so
        /// cells stay square whatever the row height.
        /// </summary>
        public Rectangle GetCellRect(int index, Rectangle rect) {
            return Rectangle.Round(Geometry.AlignAndFitRectangle(rect, ContentAlignment.MiddleCenter, new Size(rect.Width, rect.Width)));
        }
        /// <summary>
        /// Storing the index is the point of this call. Value, Label and DrawCell have no row
        /// argument and read this field, so this call must come before them for each row.
        /// </summary>
        public object GetCellItem(int index) {
            this.index = index;
            if (index < 0 || index >= data.Count)
                return null;
            else
                return this;
        }
        public object GetDataItem(int index) {
            if (index < 0 || index >= data.Count)
                return null;
            else
                return data[index];
        }
        /// <summary>
        /// A bitmap can be dragged only once its photo is loaded and valid. Colours pass straight
        /// through, and a null entry is wrapped as it is.
        /// </summary>
        public object GetDragItem(int index) {
            this.index = index;
            if (index >= 0 && index < data.Count) {
                Background background = data[index];
                if (background != null && background.IsBitmap) {
                    Core.Photo photo = backgrounds.Photos[background.Location];
                    if (photo == null || photo.State != PhotoState.Valid)
                        return null;
                }
                return new BackgroundData(data[index]);
            }
            return null;
        }
        /// <summary>
        /// The column calls this delegate at paint time. The delegate draws whatever row index
        /// holds at that moment.
        /// </summary>
        public object Value {
            get { return new DataViewDrawCellHandler(DrawCell); }
        }
        public string Label {
            get {
                // A bitmap is labelled by its file info. The localization key Name + ".Background"
                // counts as found only when the lookup returns something other than the key
                // itself, and XName is appended after a space when present.
                Background background = Background;
                if (background != null) {
                    if (background.IsBitmap) {
                        BackgroundInfo info = new BackgroundInfo(background.Location);
                        string locale = info.Name + ".Background", localization = Localized.String[locale];
                        if (locale != localization)
                            info.Name = localization;
                        if (info.XName == null)
                            return info.Name;
                        else
                            return string.Format("{0} {1}", info.Name, info.XName);
                    }
                    else if (background.IsColor) {
                        return Localized.String[background.Color.Name + ".Color"];
                    }
                }
                // Null rows, and backgrounds that are neither bitmap nor colour, are labelled with
                // the white colour name.
                return Localized.String["White.Color"];
            }
        }
        /// <summary>
        /// Finds the row by building a Background from the photo's location, so this depends on
        /// Background equality matching by location. Only that row's rectangle is repainted.
        /// </summary>
        public void OnPhotoLoaded(Core.Photo photo) {
            if (data.Count > 0) {
                int index = data.IndexOf(new Background(photo.Location));
                if (index != -1)
                    InvalidateFrame(GetItemRect(index));
            }
        }
        /// <summary>
        /// Detaching both handlers stops the collection and the validator from calling into a
        /// disposed view.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (backgrounds != null) {
                    backgrounds.FilterChanged -= OnFilterChanged;
                    backgrounds = null;
                }
                if (validator != null) {
                    validator.Invalidated -= OnValidatorInvalidated;
                    validator = null;
                }
            }
            base.Dispose (disposing);
        }

        protected Fenrinix.Core.Background Background {
            get {
                if (index < 0 || index >= data.Count)
                    return null;
                else
                    return data[index];
            }
        }
        /// <summary>
        /// Paints the row chosen by index. Null gives the clear icon, a colour gives a filled
        /// swatch, and a bitmap gives its thumbnail, a broken icon if the photo is invalid, or
        /// loading text. Non-null rows also get a border and, if validated, a check mark.
        /// </summary>
        protected void DrawCell(DataViewColumn column, Graphics graphics, RectangleF bounds, bool highlight) {
            Background background = Background;
            // Trims 3 pixels from every side. For example, bounds at (0,0) sized 100x120 become
            // (3,3) sized 94x114, and the square is then fitted inside that.
            bounds.Inflate(-3, -3);
            RectangleF shape = Rectangle.Round(Geometry.AlignAndFitRectangle(bounds, ContentAlignment.MiddleCenter, new Size((int)bounds.Width, (int)bounds.Width)));
            if (background == null) {
                if (ClearImage != null)
                    graphics.DrawImage(ClearImage, Rectangle.Round(Geometry.AlignRectangle(shape, ContentAlignment.MiddleCenter, ClearImage.Size)));
            }
            else if (background.IsColor) {
                // The swatch is inset 2 pixels from the square's top-left and is 3 pixels narrower
                // and shorter. With shape X = 3 and width 94, it fills x = 5 to 96, just inside
                // the border drawn later at x = 3 to 97.
                using (Brush brush = new SolidBrush(background.Color))
                    graphics.FillRectangle(brush, new RectangleF(shape.X + 2, shape.Y + 2, shape.Width - 3, shape.Height - 3));
            }
            else if (background.IsBitmap) {
                Core.Photo photo = backgrounds.GetPhoto(background);
                if (photo != null) {
                    // Passing this as the photo client means a thumbnail that is not ready yet
                    // leads to OnPhotoLoaded, which repaints this cell.
                    Image image = photo.GetThumbnail(this);
                    if (image != null)
                        graphics.DrawImage(image, Rectangle.Round(Geometry.AlignAndFitRectangle(shape, ContentAlignment.MiddleCenter, image.Size)));
                    else if (image == null && photo.State == Core.PhotoState.Invalid) {
                        if (BrokenImage != null)
                            graphics.DrawImage(BrokenImage, Rectangle.Round(Geometry.AlignRectangle(shape, ContentAlignment.MiddleCenter, BrokenImage.Size)));
                    }
                    else
                        graphics.DrawString(LoadText, Font, new SolidBrush(ForeColor), shape, column.TextFormat);
                }
            }
            if (background != null) {
                if (validator != null && ValidatedImage != null && validator.Contains(background))
                    graphics.DrawImage(ValidatedImage, Geometry.AlignRectangle(RectangleF.Inflate(shape, -2, -1), ContentAlignment.BottomLeft, ValidatedImage.Size));
                // The border is drawn last so that it frames both the swatch and the thumbnail.
                graphics.DrawRectangle(new Pen(SystemColors.ActiveBorder, 1), shape.X, shape.Y, shape.Width, shape.Height);
            }
        }
        /// <summary>
        /// Resets index because old row numbers no longer match the rebuilt list. Null entries
        /// bypass Match, so a no-background row survives every filter.
        /// </summary>
        protected void InvalidateData() {
            index = -1;
            data.Clear();
            if (backgrounds != null) {
                foreach (Background background in backgrounds)
                    if (background == null || background.Match(filter))
                        data.Add(background);
            }
            RefreshDataSource();
        }
        protected void InvalidateFilterBox() {
            // Acts only when "should have a combo" differs from "has one". Reaching the build
            // branch therefore means backgrounds is non-null, which makes reading
            // backgrounds.Filters safe.
            if ((hasFilterBox && backgrounds != null) != (FilterComboBox != null)) {
                System.Windows.Forms.Control control = null;
                System.Windows.Forms.ComboBox box = FilterComboBox;
                if (box == null) {
                    PopUpScaleSlider slider = sliderDataSource != null ? CreatePopUpScaleSlider(sliderDataSource) : null;
                    box = new System.Windows.Forms.ComboBox();
                    int selected = -1;
                    filters = backgrounds.Filters;
                    foreach (string filter in filters) {
                        if (filter != null) {
                            // Each filter is shown as its localized ".Filter" text if one exists,
                            // otherwise as the raw string. A null filter is shown as the localized
                            // "All" entry.
                            string locale = filter + ".Filter", localization = Localized.String[locale];
                            box.Items.Add(!Equals(locale, localization) ? localization : filter);
                        }
                        else
                            box.Items.Add(Localized.String["All.Filter"]);
                        if (Equals(backgrounds.Filter, filter))
                            selected = box.Items.Count - 1;
                    }

                    // Inserting at 1 moves every entry after the first down by one. For example,
                    // filters [null, "A", "B"] with current filter "B" give selected = 2 before
                    // the insert, and the combo becomes [All, Search, A, B]. The next line then
                    // adds 1, giving 3.
                    box.Items.Insert(1,Localized.String["SearchFromWeb.Action"]);
                    box.SelectedIndex = (selected > 0) ? selected + 1 : selected;
                    box.FlatStyle = FlatStyle.Popup;
                    box.DropDownStyle = ComboBoxStyle.DropDownList;
                    box.IntegralHeight = false;
                    box.TabStop = false;
                    box.Size = new Size(100, 16);
                    // The handler is attached after SelectedIndex is set, so the initial selection
                    // does not count as a user change.
                    box.SelectedIndexChanged += new EventHandler(OnFilterBoxSelectedIndexChanged);
                    // With a slider, the combo starts at x = 16 and is 100 wide, which is why the
                    // panel is 116 wide and holds both.
                    if (slider != null) {
                        System.Windows.Forms.Panel panel = new System.Windows.Forms.Panel();
                        box.Location = new Point(16, 0);
                        box.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
                        slider.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
                        panel.SuspendLayout();
                        panel.Size = new Size(116, 16);
                        panel.Controls.Add(slider);
                        panel.Controls.Add(box);
                        panel.ResumeLayout(false);
                        control = panel;
                    }
                    else
                        control = box;
                }
                else {
                    // The combo is unhooked and filters cleared, and control stays null, so
                    // assigning HorizontalWidget removes the widget.
                    box.SelectedIndexChanged -= OnFilterBoxSelectedIndexChanged;
                    filters = null;
                }
                HorizontalWidget = control;
            }
        }
        protected void OnFilterChanged(object sender, System.EventArgs e) {
            System.Windows.Forms.ComboBox box = FilterComboBox;
            // Setting SelectedIndex here raises OnFilterBoxSelectedIndexChanged, which detaches
            // this handler before it sets the collection's filter, so the two do not loop.
            if (backgrounds != null && box != null && filters != null) {
                if (backgrounds.Filter == null)
                    box.SelectedIndex = 0;
                else {
                    for (int i = 0; i < filters.Length; i++) {
                        if (Equals(filters[i], backgrounds.Filter)) {
                            try {
                                // Filter i appears at combo entry i + 1 because of the search
                                // entry at 1. The setter throws if that entry does not exist, and
                                // the error is logged and then ignored.
                                box.SelectedIndex = i + 1;
                            }
                            catch (Exception error) {
                                Core.Utils.Log.Error(error);
                            }
                            break;
                        }
                    }
                }
                InvalidateData();
                SelectedIndex = -1;
            }
        }
        protected void OnFilterBoxSelectedIndexChanged(object sender, System.EventArgs e) {
            System.Windows.Forms.ComboBox box = sender as System.Windows.Forms.ComboBox;
            if (backgrounds != null && box != null && filters != null) {
                // Detaching keeps the Filter assignment below from raising OnFilterChanged and
                // re-entering this code.
                backgrounds.FilterChanged -= OnFilterChanged;
                try {
                    // Entry 1 is the web-search action rather than a filter. The combo is first
                    // moved back to the current filter's entry; that assignment re-enters this
                    // handler with another index and takes the else branch. Only then does the
                    // modal browser dialog run.
                    if(box.SelectedIndex == 1)
                    {
                        for (int i = 0; i < filters.Length; i++) {
                            if (Equals(filters[i], backgrounds.Filter)) {
                                box.SelectedIndex = i == 0 ? 0 : i + 1;
                                break;
                            }
                        }

                        new BackgroundsBrowserDialog().Run();
                        InvalidateData();
                        // The box is built again, so folders the browser downloaded show in it.
                        HasFilterBox = false;
                        HasFilterBox = true;
                    } else {
                        // Entry 0 clears the filter, and entry k maps to filters[k - 1]. For
                        // example, entry 3 gives filters[2].
                        backgrounds.Filter = box.SelectedIndex == 0 ? null : filters[box.SelectedIndex - 1];
                        InvalidateData();
                        SelectedIndex = -1;
                    }
                }
                catch (Exception error) {
                    Core.Utils.Log.Error(error);
                }
                // Removing before adding leaves exactly one subscription, even if a nested call
                // has already re-attached the handler.
                backgrounds.FilterChanged -= OnFilterChanged;
                backgrounds.FilterChanged += OnFilterChanged;
            }
        }
        /// <summary>
        /// Any validator change can add or remove check marks on any cell, so the whole frame is
        /// repainted.
        /// </summary>
        protected void OnValidatorInvalidated(object sender, System.EventArgs e) {
            InvalidateFrame();
        }
    }



    /// <summary>
    /// Each item is a Triple: Key is the label, Value1 is a Duple whose Key is the Paper and whose
    /// Value is the DocumentCover, and Value2 is the icon.
    /// </summary>
    public class CoverComboBox : System.Windows.Forms.ComboBox {
        public static void OnDrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e) {
            System.Windows.Forms.ComboBox box = sender as System.Windows.Forms.ComboBox;
            System.Collections.ArrayList list = box.DataSource as System.Collections.ArrayList;
            Core.Utils.Triple<string, Fenrinix.Core.Utils.Duple<Fenrinix.Core.Paper, Fenrinix.Core.DocumentCover>, Image> item = list != null && e.Index >= 0 && e.Index < list.Count ? list[e.Index] as Core.Utils.Triple<string, Core.Utils.Duple<Core.Paper, Core.DocumentCover>, Image> : null;
            // Background and focus are drawn even when there is no item, for example when e.Index
            // is -1 for the empty edit area.
            e.DrawBackground();
            e.DrawFocusRectangle();
            if (item != null) {
                Rectangle rect = e.Bounds;
                if (item.Value2 != null) {
                    // The icon box is a square of the item's height, inset 1 pixel. Landscape
                    // paper shrinks its height by a third and centres it; for a height of 14, Y
                    // moves down by 2 and the height becomes 10. Portrait does the same to the
                    // width.
                    Rectangle imageRect = Rectangle.Inflate(new Rectangle(rect.X, rect.Y, rect.Height, rect.Height), -1, -1);
                    switch (item.Value1.Key.Kind) {
                        case Core.PaperKind.Landscape:
                            imageRect.Y += imageRect.Height / 6;
                            imageRect.Height -= imageRect.Height / 3;
                            break;
                        case Core.PaperKind.Portrait:
                            imageRect.X += imageRect.Width / 6;
                            imageRect.Width -= imageRect.Width / 3;
                            break;
                    }
                    e.Graphics.DrawImage(item.Value2, imageRect);
                    // The text starts after the icon's square, so labels stay aligned whatever the
                    // paper kind.
                    rect.X    += rect.Height;
                    rect.Width-= rect.Height;
                }
                Brush brush = new System.Drawing.SolidBrush(e.ForeColor);
               
                try {
                    e.Graphics.DrawString(item.Key, e.Font, brush, rect);
                }
                finally {
                    if (brush != null)
                        ((System.IDisposable)(brush)).Dispose();
                }
            }
        }

        /// <summary>
        /// Builds a new list on every read. Each cover that shares no bit with Plain is paired with
        /// each paper whose Type shares at least one bit with that cover, and the label reads
        /// "cover - paper name".
        /// </summary>
        public static System.Collections.ArrayList Values {
            get {
            System.Collections.ArrayList result = new System.Collections.ArrayList();
            foreach (Core.DocumentCover cover in ((Core.DocumentCover[])(System.Enum.GetValues(typeof(Core.DocumentCover))))) {
                    if ((cover & Core.DocumentCover.Plain) == 0)
                        foreach (Core.Utils.Duple<string, Core.Paper> paper in Preferences.UI.Papers) {
                            if (((int)paper.Value.Type & (int)cover) != 0)
                                result.Add(new Core.Utils.Triple<string, Core.Utils.Duple<Core.Paper, Core.DocumentCover>, Image>(string.Format("{0} - {1}", Localized.String[((System.Object)cover).ToString() + ".Cover"], paper.Key), new Core.Utils.Duple<Core.Paper, Core.DocumentCover>(paper.Value, cover), Localized.Image[((System.Object)cover).ToString() + ".Small"]));
                        }
                }
                return result;
            }
        }
        
        public CoverComboBox() {
            this.DisplayMember = "Key";
            this.ValueMember = "Value";
            this.MaxDropDownItems = 24;
            // Each box gets its own list because Values is rebuilt on each read. OwnerDrawFixed
            // hands all painting to OnDrawItem.
            this.DataSource = CoverComboBox.Values;
            this.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.DrawItem += new System.Windows.Forms.DrawItemEventHandler(CoverComboBox.OnDrawItem);
            this.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        }
    }

    public class CoverStyleComboBox : System.Windows.Forms.ComboBox {
        /// <summary>
        /// Built once in the static constructor and shared as the DataSource of every
        /// CoverStyleComboBox.
        /// </summary>
        public static readonly System.Collections.ArrayList Values;
        /// <summary>
        /// Same layout as the cover combo, but the icon always fills the full square, since there
        /// is no paper whose kind could change it.
        /// </summary>
        public static void OnDrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e) {
            System.Windows.Forms.ComboBox box = sender as System.Windows.Forms.ComboBox;
            System.Collections.ArrayList list = box.DataSource as System.Collections.ArrayList;
            Core.Utils.Triple<string, Core.DocumentCover, System.Drawing.Image> item = list != null && e.Index >= 0 && e.Index < list.Count ? list[e.Index] as Core.Utils.Triple<string, Core.DocumentCover, System.Drawing.Image> : null;
            e.DrawBackground();
            e.DrawFocusRectangle();
            if (item != null) {
                System.Drawing.Rectangle rect = e.Bounds;
                if (item.Value2 != null) {
                    e.Graphics.DrawImage(item.Value2, System.Drawing.Rectangle.Inflate(new System.Drawing.Rectangle(rect.X, rect.Y, rect.Height, rect.Height), -1, -1));
                    rect.X    += rect.Height;
                    rect.Width-= rect.Height;
                }
                
                using (System.Drawing.Brush brush = new System.Drawing.SolidBrush(e.ForeColor)) {
                    e.Graphics.DrawString(item.Key, e.Font, brush, rect);
                }
            }
        }
        static CoverStyleComboBox() {
            Values = new System.Collections.ArrayList();
            foreach (Core.DocumentCover cover in ((Core.DocumentCover[])(System.Enum.GetValues(typeof(Core.DocumentCover))))) {
                // The same Plain bit test as in CoverComboBox.Values, but without pairing each
                // cover with papers.
                if ((cover & Core.DocumentCover.Plain) == 0)
                    Values.Add(new Core.Utils.Triple<string, Core.DocumentCover, System.Drawing.Image>(Localized.String[((System.Object)cover).ToString() + ".Cover"], cover, Localized.Image[((System.Object)cover).ToString() + ".Small"]));
            }
        }
        public CoverStyleComboBox() {
            this.DisplayMember = "Key";
            this.ValueMember = "Value";
            this.DataSource = CoverStyleComboBox.Values;
            this.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.DrawItem += new System.Windows.Forms.DrawItemEventHandler(CoverStyleComboBox.OnDrawItem);
            this.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        }
    }
}
