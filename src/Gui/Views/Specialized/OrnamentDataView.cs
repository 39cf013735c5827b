/*
 * Shows ornaments as icon cells and is its own data source. It works as a cursor: GetCellItem or
 * GetDragItem stores a cell index, then the column reads Value and Label, whose DrawCell handler
 * and label text use the Ornament at that index. An optional filter combo box, alone or in a panel
 * beside a zoom slider, and the list's FilterChanged event keep each other in step. Loaded photos
 * and a changed validator trigger repaints.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

using Fenrinix.Core;
using Fenrinix.Core.Utils;
using Fenrinix.Core.Validators;
using Fenrinix.Gui.Dialogs;

namespace Fenrinix.Gui.Views.Specialized {
    public class OrnamentDataView: ToolDataView, IDataViewSource, IPhotoClient {

        public static readonly string LoadText = Localized.String["LoadingPlaceholder.Info"];
        public static readonly Image BrokenImage = Localized.Image["BrokenImage.Medium"];
        public static readonly Image ClearImage = Localized.Image["Clear.Medium"];
        public static readonly Image ValidatedImage = Localized.Image["Checked.Small"];

        /// <summary>
        /// Kept here instead of passed to the base, and used only to build the zoom slider beside
        /// the filter box.
        /// </summary>
        protected PopUpScaleSliderDataSource sliderDataSource;
        protected Ornaments ornaments;
        protected bool hasFilterBox;
        /// <summary>
        /// Set while the filter box exists: combo index 0 shows filters[0], index 1 is the web
        /// search entry, and index k from 2 up shows filters[k - 1].
        /// </summary>
        protected string[] filters;
        /// <summary>
        /// Cursor set by GetCellItem and GetDragItem and read by Ornament; -1 means no cell.
        /// </summary>
        protected int index;
        protected Validator validator;

        public OrnamentDataView(): this((PopUpScaleSliderDataSource) null){}

        public OrnamentDataView(PopUpScaleSliderDataSource dataSource): base((PopUpScaleSliderDataSource) null) {
            index = -1;
            sliderDataSource = dataSource;
            ornaments = new Ornaments();
            hasFilterBox = false;
            validator = null;
            DataSource = this;
            Columns.Add(new DataViewIconColumn(delegate(DataViewIconColumn column) {
                // The column reads Value and Label from the object GetCellItem returns, which is
                // this view.
                column.DataMember = "Value";
                column.LabelMember = "Label";
            }));
        }

        public ComboBox FilterComboBox {
            get {
                // The combo box sits directly in HorizontalWidget or inside the panel that also
                // holds the zoom slider; anything else gives null.
                Control control = HorizontalWidget;

                if (control is Panel) {
                    Panel panel = control as Panel;

                    foreach (Control widget in panel.Controls) {
                        if (widget is ComboBox) {
                            return (ComboBox) widget;
                        }
                    }
                }

                return control as ComboBox;
            }
        }

        public bool HasFilterBox {
            get {
                return hasFilterBox;
            }
            set {
                if (hasFilterBox != value) {
                    hasFilterBox = value;
                    InvalidateFilterBox();
                }
            }
        }

        public override DisplayModes DisplayMode {
            get {
                return base.DisplayMode;
            }
            set {
                // List mode sizes rows to content and Tile mode keeps them fixed; other modes
                // leave row height as it was.
                if (DisplayMode != value) {
                    base.DisplayMode = value;

                    switch (value) {
                        case DisplayModes.List:
                            AutoRowHeight = true;
                            break;
                        case DisplayModes.Tile:
                            AutoRowHeight = false;
                            break;
                    }
                }
            }
        }

        public int Count {
            get {
                return (ornaments.Count);
            }
        }

        public Ornament SelectedOrnament {
            get {
                int i = SelectedIndex;

                if (i < 0 || i >= ornaments.Count) {
                    return null;
                }

                return ornaments[i];
            }
        }

        public Ornaments Ornaments {
            get {
                return ornaments;
            }
            set {
                // Moves the FilterChanged subscription to the new list, resets cursor and
                // selection, and rebuilds the filter box, which goes away when the list is null.
                if (ornaments != value) {
                    if (ornaments != null) {
                        ornaments.FilterChanged -= OnFilterChanged;
                    }

                    ornaments = value;

                    if (ornaments != null) {
                        ornaments.FilterChanged += OnFilterChanged;
                    }

                    index = -1;
                    RefreshDataSource();
                    InvalidateFilterBox();
                    SelectedIndex = -1;
                }
            }
        }

        public Rectangle GetCellRect(int index, Rectangle rect) {
            // A square as wide as the cell, centred in it.
            return Rectangle.Round(Geometry.AlignAndFitRectangle(rect, ContentAlignment.MiddleCenter, new Size(rect.Width, rect.Width)));
        }

        public object GetCellItem(int index) {
            // Stored even when out of range, so Ornament then yields null.
            this.index = index;

            if (ornaments == null || index < 0 || index >= ornaments.Count) {
                return null;
            }

            return this;
        }

        public object GetDataItem(int index) {
            if (index < 0 || index >= ornaments.Count) {
                return null;
            }

            return ornaments[index];
        }

        public object GetDragItem(int index) {
            this.index = index;

            if (index >= 0 && index < ornaments.Count) {
                Ornament ornament = ornaments[index];

                if (ornament != null) {
                    Photo photo = ornaments.Photos[ornament.Location];

                    // No drag data until the ornament's photo has loaded as valid.
                    if (photo == null ||photo.State != PhotoState.Valid) {
                        return null;
                    }

                    return new OrnamentData(ornament);
                }
            }

            return null;
        }

        public object Value {
            get {
                return new DataViewDrawCellHandler(DrawCell);
            }
        }

        public string Label {
            get {
                // Localized under the name plus ".Ornament", e.g. "Star.Ornament"; when the lookup
                // returns the key unchanged the plain name is used, and with no ornament at the
                // cursor the clear label is shown.
                Ornament ornament = Ornament;

                if (ornament != null) {
                    string key = ornament.Name + ".Ornament";
                    string text = Localized.String[key];

                    if (key == text) {
                        return ornament.Name;
                    }
                    return text;
                }
                return Localized.String["Clear.Info"];
            }
        }

        public Validator Validator {
            get {
                return validator;
            }
            set {
                // The repaint subscription moves with the validator, since its contents decide
                // which cells show the check mark.
                if (validator != value) {
                    if (validator != null) {
                        validator.Invalidated -= OnValidatorInvalidated;
                    }

                    validator = value;

                    if (validator != null) {
                        validator.Invalidated += OnValidatorInvalidated;
                    }
                }
            }
        }

        /// <summary>
        /// Repaints only the cell whose ornament matches the loaded photo's location, found through
        /// IndexOf with an Ornament built from that location.
        /// </summary>
        public void OnPhotoLoaded(Photo photo) {
            if (ornaments.Count > 0) {
                int index = ornaments.IndexOf(new Ornament(photo.Location));

                if (index != -1) {
                    InvalidateFrame(GetItemRect(index));
                }
            }
        }

        protected override void Dispose(bool disposing) {
            // Detaches from the list so its event no longer reaches a disposed view.
            if (disposing && ornaments != null) {
                ornaments.FilterChanged -= OnFilterChanged;
                ornaments = null;
            }

            base.Dispose(disposing);
        }

        protected Ornament Ornament {
            get {
                // Valid only right after GetCellItem or GetDragItem set the cursor for the same
                // cell.
                if (index < 0 || index >= ornaments.Count) {
                    return null;
                }

                return ornaments[index];
            }
        }

        protected void DrawCell(DataViewColumn column, Graphics graphics, RectangleF bounds, bool highlight) {
            Ornament ornament = Ornament;

            // Three-pixel inset on each side; the image area is then a square as wide as the inset
            // cell.
            bounds.Inflate(-3, -3);

            RectangleF imageBounds = Rectangle.Round(Geometry.AlignAndFitRectangle(bounds, ContentAlignment.MiddleCenter, new Size((int) bounds.Width, (int) bounds.Width)));

            if (ornament != null) {
                Photo photo = ornaments.Photos[ornament.Location];

                if (photo != null) {
                    Image image = photo.GetThumbnail(this);

                    // A thumbnail fitted into the square, the broken image when the photo is
                    // invalid, or the loading text while neither applies.
                    if (image != null) {
                        graphics.DrawImage(image, Rectangle.Round(Geometry.AlignAndFitRectangle(imageBounds, ContentAlignment.MiddleCenter, image.Size)));
                    } else if (image == null && photo.State == PhotoState.Invalid) {
                        if (BrokenImage != null) {
                            graphics.DrawImage(BrokenImage, Rectangle.Round(Geometry.AlignRectangle(imageBounds, ContentAlignment.MiddleCenter, BrokenImage.Size)));
                        }
                    } else {
                        graphics.DrawString(LoadText, Font, new SolidBrush(ForeColor), imageBounds, column.TextFormat);
                    }
                }
                if (validator != null && ValidatedImage != null) {
                    if (validator.Contains(ornament.Location)) {
                        // Check mark in the bottom-left corner, inset 2 by 1 pixels, for ornaments
                        // whose location the validator contains.
                        graphics.DrawImage(ValidatedImage, Geometry.AlignRectangle(RectangleF.Inflate(imageBounds, -2, -1), ContentAlignment.BottomLeft, ValidatedImage.Size));
                    }
                }
                graphics.DrawRectangle(new Pen(SystemColors.ActiveBorder, 1), imageBounds.X, imageBounds.Y, imageBounds.Width, imageBounds.Height);
            }
        }

        protected void InvalidateFilterBox() {
            bool showFilterBox = hasFilterBox && ornaments != null;
            ComboBox filterBox = FilterComboBox;

            // Acts only when the wanted state differs from the present one. Building reads
            // ornaments.Filters safely: a missing box with a differing state means the box is
            // wanted, so the list is not null.
            if (showFilterBox != (filterBox != null)) {
                Control control = null;

                if (filterBox == null) {
                    PopUpScaleSlider zoomBox = sliderDataSource != null ? CreatePopUpScaleSlider(sliderDataSource) : null;

                    filterBox = new ComboBox();
                    int selected = -1;
                    filters = ornaments.Filters;
                    foreach (string filter in filters) {
                        if (filter != null) {
                            // Localized under name plus ".Filter", with the raw name when the
                            // lookup returns the key; a null filter is the All entry.
                            string key = filter + ".Filter";
                            string text = Localized.String[key];

                            filterBox.Items.Add(key == text ? filter : text);
                        } else {
                            filterBox.Items.Add(Localized.String["All.Filter"]);
                        }
                        if (string.Equals(ornaments.Filter, filter)) {
                            selected = filterBox.Items.Count - 1;
                        }
                    }

                    // Inserted after the first entry, so a selection past index 0 shifts by one: 2
                    // becomes 3, while 0 and -1 stay.
                    filterBox.Items.Insert(1, Localized.String["SearchFromWeb.Action"]);
                    filterBox.SelectedIndex = (selected > 0) ? selected + 1 : selected;
                    filterBox.FlatStyle = FlatStyle.Popup;
                    filterBox.DropDownStyle = ComboBoxStyle.DropDownList;
                    filterBox.IntegralHeight = false;
                    filterBox.TabStop = false;
                    filterBox.Size = new Size(100, 16);
                    filterBox.SelectedIndexChanged += OnFilterBoxSelectedIndexChanged;
                    if (zoomBox != null) {
                        Panel widget = new Panel();

                        // The filter box sits 16 pixels in from the left of the 116-pixel panel,
                        // beside the zoom slider.
                        filterBox.Location = new Point(16, 0);
                        filterBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
                        zoomBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
                        widget.SuspendLayout();
                        widget.Size = new Size(116, 16);
                        widget.Controls.Add(zoomBox);
                        widget.Controls.Add(filterBox);
                        widget.ResumeLayout(false);
                        control = widget;
                    } else {
                        control = filterBox;
                    }
                } else {
                    // Detaching the handler and clearing filters stops the event handlers from
                    // acting on a box no longer shown; HorizontalWidget becomes null.
                    filterBox.SelectedIndexChanged -= OnFilterBoxSelectedIndexChanged;
                    filters = null;
                }

                HorizontalWidget = control;
            }
        }

        protected void OnFilterChanged(object sender, EventArgs e) {
            ComboBox filterBox = FilterComboBox;

            if (ornaments != null && filterBox != null && filters != null) {
                // Mirrors a filter set elsewhere onto the box: null selects index 0 and filters[i]
                // selects i + 1; then the list is refreshed and the selection cleared.
                if (ornaments.Filter == null) {
                    filterBox.SelectedIndex = 0;
                } else {
                    for (int i = 0; i < filters.Length; i++) {
                        if (string.Equals(filters[i], ornaments.Filter)) {
                            try {
                                filterBox.SelectedIndex = i + 1;
                            } catch (Exception error) {
                                Log.Error(error);
                            }
                            break;
                        }
                    }
                }

                RefreshDataSource();
                SelectedIndex = -1;
            }
        }

        protected void OnFilterBoxSelectedIndexChanged(object sender, EventArgs e) {
            ComboBox filterBox = sender as ComboBox;

            if (ornaments != null && filterBox != null && filters != null) {
                // Detached while the box sets the filter so OnFilterChanged does not run in
                // between; it is reattached after the try block, also after an error.
                ornaments.FilterChanged -= OnFilterChanged;
                try {
                    // Index 1 is an action, not a filter: the previous choice is restored with
                    // this handler detached, the browser dialog runs, and the box is rebuilt.
                    if (filterBox.SelectedIndex == 1) {
                        filterBox.SelectedIndexChanged -= OnFilterBoxSelectedIndexChanged;
                        for (int i = 0; i < filters.Length; i++) {
                            if (string.Equals(filters[i], ornaments.Filter)) {
                                // Index 0 maps to itself; other filters shift one past the web
                                // search entry.
                                filterBox.SelectedIndex = (i == 0) ? 0 : i + 1;
                                break;
                            }
                        }
                        filterBox.SelectedIndexChanged += OnFilterBoxSelectedIndexChanged;
                        new OrnamentsBrowserDialog().Run();
                        RefreshDataSource();
                        // The box is built again, so folders the browser downloaded show in it.
                        HasFilterBox = false;
                        HasFilterBox = true;
                    } else {
                        // Index 0 clears the filter; index k from 2 up selects filters[k - 1], so
                        // index 3 gives filters[2].
                        ornaments.Filter = (filterBox.SelectedIndex == 0) ? null : filters[filterBox.SelectedIndex - 1];
                        RefreshDataSource();
                        SelectedIndex = -1;
                    }
                } catch (Exception error) {
                    Log.Error(error);
                }
                ornaments.FilterChanged += OnFilterChanged;
            }
        }

        protected void OnValidatorInvalidated(object sender, EventArgs e) {
            InvalidateFrame();
        }
    }
}
