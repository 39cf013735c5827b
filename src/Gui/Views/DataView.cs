/*
 * Shows the items of an IDataViewSource in a scrolling control, either as rows split into columns
 * (List mode) or as a grid of square tiles (Tile mode), with single or multiple selection,
 * rubberband selection, tooltips, dragging and per-item context menus. Setters that affect
 * geometry call CalculateLayout, which writes one pixel width per column into columnLayout and
 * sets ContentSize. Painting and per-cell click routing skip their column work unless columnLayout
 * has one entry per column. Single selection is kept in selectedIndex, while multiple selection
 * uses selectedIndexes, a flag per item that CalculateIndexes keeps the same length as the data
 * source. Hit tests, key navigation, tooltips and painting each build tile rectangles inline from
 * GetTileData, so a change to tile placement has to be made in all of them. The nested
 * ColumnCollection ignores duplicate columns and re-runs the owner's layout after every change to
 * its contents.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Fenrinix.Core.Utils;

namespace Fenrinix.Gui.Views {
    public class DataView : ScrollView {
        private ColumnCollection columns;
        /// <summary>
        /// Pixel width per column, index-aligned with columns and filled by CalculateLayout; in
        /// Tile mode every entry holds the tile size. Readers compare its Count with columns.Count
        /// before indexing it.
        /// </summary>
        private List<int> columnLayout;

        private bool allowDrag;
        private bool allowEmptySelection;
        private bool allowMultipleSelection;
        /// <summary>
        /// Defaults to false; while it is false SelectedIndex reads -1 and SelectedIndexes reads
        /// null, whatever the stored fields hold.
        /// </summary>
        private bool allowSelection;
        private bool allowDoubleClick;
        private bool alternateRowBackgrounds;
        private bool autoRowHeight;
        private bool showSummary;
        private bool showColumns;
        private IDataViewSource dataSource;
        private int columnHeight;
        private int tileSize;
        private int rowHeight;
        /// <summary>
        /// Used only when autoRowHeight is on: the row height becomes this ratio times the content
        /// width, so 0.25 at 400 pixels gives 100-pixel rows.
        /// </summary>
        private float rowHeightRatio;
        /// <summary>
        /// Single-selection index, -1 for none; the multiple-selection paths read selectedIndexes
        /// instead.
        /// </summary>
        private int selectedIndex;
        /// <summary>
        /// One flag per item, used only in multiple-selection mode; CalculateIndexes keeps it empty
        /// when multiple selection is off and sized to dataSource.Count when it is on.
        /// </summary>
        private List<bool> selectedIndexes;
        /// <summary>
        /// Gap in pixels around and between tiles; GetTileData may widen it to spread leftover room
        /// evenly.
        /// </summary>
        private Size spacing;
        /// <summary>
        /// Name of a property that GetToolTip reads by reflection from each cell item to get its
        /// tooltip text; null turns item tooltips off.
        /// </summary>
        private string toolTipMember;
        private DisplayModes displayMode;
        private LayoutModes layoutMode;
        /// <summary>
        /// The current rubberband mode and its two corners in the coordinates GetItemIndex uses;
        /// OnMouseUp treats rubberbandFrom equal to Point.Empty as "no band in progress".
        /// </summary>
        private Rubberband rubberband;
        private Point rubberbandFrom;
        private Point rubberbandTo;

        /// <summary>
        /// Asked with the current selection to build a menu for a right click; on a double click
        /// its first item is run as the default action.
        /// </summary>
        public DataViewContextMenuHandler ContextMenuProvider;
        /// <summary>
        /// When set, List painting asks it per column and row, and a false result skips drawing
        /// that cell.
        /// </summary>
        public DataViewCanDisplayColumnHandler CanDisplayColumn;

        /// <summary>
        /// Replace sets the selection to the items under the band, Plus adds them and Minus removes
        /// them.
        /// </summary>
        protected enum Rubberband {
            None,
            Replace,
            Plus,
            Minus,
        }

        public enum DisplayModes {
            List,
            Tile,
        }

        /// <summary>
        /// Horizontal makes CalculateLayout swap the frame's width and height and swap tile row and
        /// column counts.
        /// </summary>
        public enum LayoutModes {
            Horizontal,
            Vertical,
        }

        public event EventHandler SelectedIndexChanged;
        public event EventHandler ItemClicked;

        public DataView() {
            allowDrag = false;
            allowEmptySelection = true;
            allowMultipleSelection = false;
            allowSelection = false;
            allowDoubleClick = false;
            alternateRowBackgrounds = false;
            autoRowHeight = false;
            columns = new ColumnCollection(this);
            columnLayout = new List<int>();
            dataSource = null;
            displayMode = DisplayModes.List;
            tileSize = 128;
            // The default row fits one line of the control's font plus a pixel; columnHeight below
            // is derived from it, so this assignment must come first.
            rowHeight = Font.Height + 1;
            rowHeightRatio = 1.0f;
            rubberband = Rubberband.None;
            rubberbandFrom = Point.Empty;
            rubberbandTo = Point.Empty;

            columnHeight = rowHeight + 2;
            selectedIndex = -1;
            selectedIndexes = new List<bool>();
            showColumns = false;
            spacing = new Size(2, 2);
            showSummary = false;
            layoutMode = LayoutModes.Vertical;
            toolTipMember = null;

            AutoScroll = true;
            BackColor = SystemColors.ControlLightLight;
            Opaque = true;
            Size = new Size(100, 100);
            ShowToolTips = true;
        }

        public bool AllowDrag {
            get { return allowDrag; }
            set {
                if(allowDrag != value) {
                    allowDrag = value;
                }
            }
        }

        public bool AllowDoubleClick {
            get { return allowDoubleClick; }
            set {
                if(allowDoubleClick != value) {
                    allowDoubleClick = value;
                }
            }
        }

        public bool AllowEmptySelection {
            get { return allowEmptySelection; }
            set { allowEmptySelection = value; }
        }

        /// <summary>
        /// CalculateIndexes resizes the flag list: turning this on adds one false flag per item,
        /// turning it off empties the list. The single selectedIndex is left as it is but is not
        /// read while multiple selection is on.
        /// </summary>
        public bool AllowMultipleSelection {
            get { return allowMultipleSelection; }
            set {
                if(allowMultipleSelection != value) {
                    allowMultipleSelection = value;
                    CalculateIndexes();
                    InvalidateFrame();
                }
            }
        }

        /// <summary>
        /// Toggling clears both the single index and all flags, so no earlier selection survives
        /// either change.
        /// </summary>
        public bool AllowSelection {
            get { return allowSelection; }
            set {
                if(allowSelection != value) {
                    allowSelection = value;
                    selectedIndex = -1;
                    selectedIndexes.Clear();
                    CalculateIndexes();
                    InvalidateFrame();
                }
            }
        }

        public bool AlternateRowBackgrounds {
            get { return alternateRowBackgrounds; }
            set {
                if(alternateRowBackgrounds != value) {
                    alternateRowBackgrounds = value;
                    InvalidateFrame();
                }
            }
        }

        /// <summary>
        /// CalculateRowHeight(true) relayouts only when the computed height differs; turning this
        /// off keeps the last computed height.
        /// </summary>
        public bool AutoRowHeight {
            get { return autoRowHeight; }
            set {
                if(autoRowHeight != value) {
                    autoRowHeight = value;
                    CalculateRowHeight(true);
                }
            }
        }

        /// <summary>
        /// Relayouts only while the header is shown; otherwise the new height is used when the
        /// header is next turned on.
        /// </summary>
        public int ColumnHeight {
            get { return columnHeight; }
            set {
                if(columnHeight != value) {
                    columnHeight = value;
                    if(showColumns) {
                        CalculateLayout(true);
                    }
                }
            }
        }

        public ColumnCollection Columns {
            get { return columns; }
        }

        /// <summary>
        /// Only the selection flags are resized here; no relayout or repaint happens, which
        /// RefreshDataSource provides.
        /// </summary>
        public IDataViewSource DataSource {
            get { return dataSource; }
            set {
                if(dataSource != value) {
                    dataSource = value;
                    CalculateIndexes();
                }
            }
        }

        public virtual DisplayModes DisplayMode {
            get { return displayMode; }
            set {
                if(displayMode != value) {
                    displayMode = value;
                    CalculateLayout(true);
                    InvalidateFrame();
                }
            }
        }

        public int ItemCount {
            get {
                if(dataSource == null) {
                    return 0;
                }
                return dataSource.Count;
            }
        }

        public LayoutModes LayoutMode {
            get { return layoutMode; }
            set {
                if(layoutMode != value) {
                    layoutMode = value;
                    CalculateLayout(true);
                }
            }
        }

        /// <summary>
        /// Relayouts only in Tile mode; in List mode the value is kept for later.
        /// </summary>
        public int TileSize {
            get { return tileSize; }
            set {
                if(tileSize != value) {
                    tileSize = value;
                    if(displayMode == DisplayModes.Tile) {
                        CalculateLayout(true);
                        InvalidateFrame();
                    }
                }
            }
        }

        /// <summary>
        /// Each read builds a new menu; its item clears the selection through
        /// OnClearSelectionClicked.
        /// </summary>
        public ContextMenuStrip SingleSelectionContextMenu {
            get {
                return new ContextMenuStrip {
                    Items = {
                        new ToolStripMenuItem(Localized.String["ClearSelection.Action"], null, OnClearSelectionClicked)
                    }
                };
            }
        }

        /// <summary>
        /// Each read builds a new menu wired to the select-all, invert and clear handlers, which do
        /// nothing for select-all and invert unless multiple selection is on.
        /// </summary>
        public ContextMenuStrip MultipleSelectionContextMenu {
            get {
                return new ContextMenuStrip {
                    Items = {
                        new ToolStripMenuItem(Localized.String["SelectAll.Action"], null, OnSelectAllClicked),
                        new ToolStripSeparator(),
                        new ToolStripMenuItem(Localized.String["InvertSelection.Action"], null, OnInvertSelectionClicked),
                        new ToolStripMenuItem(Localized.String["ClearSelection.Action"], null, OnClearSelectionClicked)
                    }
                };
            }
        }

        /// <summary>
        /// Ignored while autoRowHeight is on, because CalculateRowHeight owns the height then.
        /// </summary>
        public int RowHeight {
            get { return rowHeight; }
            set {
                if(!autoRowHeight && rowHeight != value) {
                    rowHeight = value;
                    CalculateLayout(true);
                }
            }
        }

        /// <summary>
        /// Only recomputes the height while autoRowHeight is on; otherwise the ratio waits until it
        /// is turned on.
        /// </summary>
        public float RowHeightRatio {
            get { return rowHeightRatio; }
            set {
                if(rowHeightRatio != value) {
                    rowHeightRatio = value;
                    if(autoRowHeight) {
                        CalculateRowHeight(true);
                    }
                }
            }
        }

        public Rectangle RubberbandRect { get { return Geometry.RectangleFromPoints(rubberbandFrom, rubberbandTo); } }
        
        /// <summary>
        /// Null when nothing is selected; built with Point.Empty as its location, unlike the mouse
        /// paths that pass the click point.
        /// </summary>
        public DataViewSelection Selection {
            get { return GetSelection(Point.Empty); }
        }

        /// <summary>
        /// Returns null when selection is off, nothing is selected or there is no source; in
        /// multiple mode SelectedIndex is -1 unless exactly one item is selected.
        /// </summary>
        public object SelectedDataItem {
            get {
                if(!allowSelection || SelectedIndex < 0 || dataSource == null) {
                    return null;
                }
                return dataSource.GetDataItem(SelectedIndex);
            }
            // Null clears the selection; otherwise the first item that Equals the value is
            // selected by a linear scan, and a value matching no item leaves the selection
            // unchanged.
            set {
                if(value == null) {
                    SelectedIndex = -1;
                }
                else if(dataSource != null) {
                    for(int k = dataSource.Count, i = 0; i < k; i++) {
                        if(Equals(dataSource.GetDataItem(i), value)) {
                            SelectedIndex = i;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// In multiple mode an index is reported only when exactly one flag is set: flags {false,
        /// true, false} give 1, while {true, true, false} give -1, the same as no selection.
        /// </summary>
        public int SelectedIndex {
            get {
                if(allowSelection) {
                    if(allowMultipleSelection) {
                        int result = -1;
                        for(int i = 0; i < selectedIndexes.Count; i++) {
                            if(selectedIndexes[i]) {
                                if(result == -1) {
                                    result = i;
                                }
                                else {
                                    return -1;
                                }
                            }
                        }
                        return result;
                    }
                    else {
                        return selectedIndex;
                    }
                }
                return -1;
            }
            // Compares against the getter's value, so in multiple mode s is -1 both for no
            // selection and for several selected items.
            set {
                int s = SelectedIndex;
                if(allowSelection && s != value) {
                    Rectangle[] r = null;
                    if(allowMultipleSelection) {
                        // With exactly one item selected only its flag is cleared and just the old
                        // and new rectangles are repainted. Otherwise every flag is cleared and r
                        // stays null, which forces a full repaint. A value outside the flag range
                        // sets nothing, so the selection ends up empty.
                        if(s != -1) {
                            r = GetItemRects(new[] { s, value });
                            if(s < selectedIndexes.Count) {
                                selectedIndexes[s] = false;
                            }
                        }
                        else {
                            for(int i = 0; i < selectedIndexes.Count; i++) {
                                selectedIndexes[i] = false;
                            }
                        }
                        if(value >= 0 && value < selectedIndexes.Count) {
                            selectedIndexes[value] = true;
                        }
                    }
                    else {
                        // Single mode stores any value without a range check; an index of -1 gets
                        // Rectangle.Empty from GetItemRects and is skipped when invalidating.
                        r = GetItemRects(new[] { s, value });
                        selectedIndex = value;
                    }
                    // The event fires before the repaint is requested, so handlers see the new
                    // selection but the old pixels.
                    OnSelectedIndexChanged(EventArgs.Empty);
                    if(r != null) {
                        foreach(Rectangle rect in r) {
                            if(!rect.IsEmpty) {
                                InvalidateFrame(rect);
                            }
                        }
                    }
                    else {
                        InvalidateFrame();
                    }
                }
            }
        }

        /// <summary>
        /// Returns null rather than an empty array when nothing is selected; callers such as
        /// GetSelection rely on that.
        /// </summary>
        public int[] SelectedIndexes {
            get {
                if(allowSelection) {
                    if(allowMultipleSelection) {
                        List<int> result = new List<int>();
                        for(int i = 0; i < selectedIndexes.Count; i++) {
                            if(selectedIndexes[i]) {
                                result.Add(i);
                            }
                        }
                        if(result.Count > 0) {
                            return result.ToArray();
                        }
                    }
                    else if(selectedIndex != -1) {
                        return new[] { selectedIndex };
                    }
                }
                return null;
            }
            // In multiple mode each existing flag is set to whether its index appears in value.
            // Values outside the flag range are ignored, and null clears everything. Only the
            // indexes whose flag actually changed are collected, so the event fires once and only
            // on a real change, and only those items are repainted. The scan costs item count
            // times value length.
            set {
                if(allowSelection) {
                    if(allowMultipleSelection) {
                        List<int> uniqueIndexes = new List<int>();
                        for(int i = 0; i < selectedIndexes.Count; i++) {
                            bool newIndex = false;
                            if(value != null) {
                                foreach(int j in value) {
                                    if(j == i) {
                                        newIndex = true;
                                        break;
                                    }
                                }
                            }
                            if(selectedIndexes[i] != newIndex) {
                                uniqueIndexes.Add(i);
                                selectedIndexes[i] = newIndex;
                            }
                        }

                        if(uniqueIndexes.Count > 0) {
                            Rectangle[] r = GetItemRects(uniqueIndexes.ToArray());
                            OnSelectedIndexChanged(EventArgs.Empty);
                            foreach(Rectangle rect in r) {
                                if(!rect.IsEmpty) {
                                    InvalidateFrame(rect);
                                }
                            }
                        }
                    }
                    else {
                        // Single mode accepts only a one-element array; any other length, or null,
                        // clears the selection.
                        SelectedIndex = (value != null && value.Length == 1) ? value[0] : -1;
                    }
                }
            }
        }

        public bool ShowColumns {
            get { return showColumns; }
            set {
                if(showColumns != value) {
                    showColumns = value;
                    CalculateLayout(true);
                }
            }
        }

        public bool ShowSummary {
            get { return showSummary; }
            set {
                if(showSummary != value) {
                    showSummary = value;
                    InvalidateFrame();
                }
            }
        }

        /// <summary>
        /// Spacing only affects the tile grid, so a relayout runs only in Tile mode.
        /// </summary>
        public Size Spacing {
            get { return spacing; }
            set {
                if(!spacing.Equals(value)) {
                    spacing = value;
                    if(displayMode == DisplayModes.Tile) {
                        CalculateLayout(true);
                    }
                }
            }
        }

        /// <summary>
        /// CalculateToolTips is inherited; the regions themselves come from InvalidateToolTips
        /// below.
        /// </summary>
        public string ToolTipMember {
            get { return toolTipMember; }
            set {
                if(toolTipMember != value) {
                    toolTipMember = value;
                    CalculateToolTips();
                }
            }
        }

        /// <summary>
        /// Expands the range from GetVisibleItemIndexes into an inclusive list, loIndex through
        /// hiIndex, or returns an empty array when nothing is visible.
        /// </summary>
        public int[] VisibleItemIndexes {
            get {
                int loIndex, hiIndex;
                if(GetVisibleItemIndexes(out loIndex, out hiIndex)) {
                    int[] result = new int[hiIndex - loIndex + 1];
                    for(int i = 0; i < result.Length; i++) {
                        result[i] = loIndex + i;
                    }
                    return result;
                }
                return new int[0];
            }
        }

        /// <summary>
        /// In List mode only the content height depends on the item count, so column widths are
        /// kept and only the height and selection flags are updated. Tile mode needs a full
        /// relayout because the row count changes, plus fresh tooltip regions.
        /// </summary>
        public void RefreshDataSource() {
            if(displayMode == DisplayModes.List) {
                ContentSize = new Size(ContentSize.Width, ContentHeight);
                CalculateIndexes();
            }
            else {
                CalculateLayout(true);
                CalculateToolTips();
            }
            InvalidateFrame();
        }

        /// <summary>
        /// Negative indexes and indexes beyond the flag list report false rather than throwing.
        /// </summary>
        public bool IsSelected(int index) {
            if(allowSelection && index >= 0) {
                if(allowMultipleSelection) {
                    if(index < selectedIndexes.Count) {
                        return selectedIndexes[index];
                    }
                }
                else if(selectedIndex == index) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the single-selection field directly, so it scrolls to selectedIndex and not to a
        /// multiple selection.
        /// </summary>
        public void ScrollToVisible() {
            if(selectedIndex != -1) {
                ScrollFrame(GetItemRect(selectedIndex));
            }
        }

        /// <summary>
        /// List mode divides the top and bottom of the visible rectangle by rowHeight after
        /// removing the header, e.g. header 16, row 15, Y 100 and height 60 give rows (100-16)/15 =
        /// 5 to (160-16)/15 = 9. Tile mode finds the visible tile rows the same way and then
        /// converts them to item indexes.
        /// </summary>
        public bool GetVisibleItemIndexes(out int loIndex, out int hiIndex) {
            if(dataSource != null && dataSource.Count > 0) {
                Rectangle r = VisibleRectangle;
                if(displayMode == DisplayModes.List) {
                    int ch = showColumns ? columnHeight : 0;
                    loIndex = (r.Y - ch) / rowHeight;
                    hiIndex = (r.Y + r.Height - ch) / rowHeight;
                    if(hiIndex >= 0) {
                        if(loIndex < 0) {
                            loIndex = 0;
                        }
                        return true;
                    }
                }
                else if(displayMode == DisplayModes.Tile) {
                    int itemCount, colSize, colCount, rowCount;
                    Size spacing;
                    GetTileData(out spacing, out itemCount, out colSize, out colCount, out rowCount);
                    // With spacing 2 and tiles 128, Y 300 and height 200 give rows 298/130 = 2 to
                    // 498/130 = 3. With 4 columns that becomes items 8 to (3+1)*4 = 16, clamped to
                    // the item count.
                    loIndex = (r.Y - spacing.Height) / (colSize + spacing.Height);
                    hiIndex = (r.Y + r.Height - spacing.Height) / (colSize + spacing.Height);
                    if(hiIndex >= 0) {
                        loIndex = loIndex * colCount;
                        hiIndex = (hiIndex + 1) * colCount;
                        if(loIndex < 0) {
                            loIndex = 0;
                        }
                        if(hiIndex > itemCount) {
                            hiIndex = itemCount;
                        }
                        return true;
                    }
                }
            }
            loIndex = -1;
            hiIndex = -1;
            return false;
        }

        /// <summary>
        /// Returns -1 for points on the header, below the last row, in tile gaps or outside the
        /// item range. For example, with header 16 and row height 15, Y 40 maps to (40-16)/15 = 1.
        /// </summary>
        public int GetItemIndex(Point p) {
            if(dataSource != null && dataSource.Count > 0) {
                int result = -1;
                if(displayMode == DisplayModes.List) {
                    p.Y = p.Y - (showColumns ? columnHeight : 0);
                    result = (p.Y >= 0) ? (p.Y / rowHeight) : -1;
                    if(result >= 0 && result < dataSource.Count) {
                        return result;
                    }
                }
                else if(displayMode == DisplayModes.Tile) {
                    int itemCount, colSize, colCount, rowCount;
                    Size spacing;
                    GetTileData(out spacing, out itemCount, out colSize, out colCount, out rowCount);
                    // C# integer division truncates toward zero, so a point in the leading margin
                    // maps to column or row 0; the Contains test below rejects it, because the
                    // cell starts after the margin.
                    int x = (p.X - spacing.Width) / (colSize + spacing.Width);
                    int y = (p.Y - spacing.Height) / (colSize + spacing.Height);
                    result = y * colCount + x;
                    if(result >= 0 && result < dataSource.Count) {
                        // The first column may shrink the tile's drawn area through
                        // AdjustCellBounds, so clicks on the unused part of a tile do not hit the
                        // item.
                        Rectangle cell = columns[0].AdjustCellBounds(this, dataSource, result, new Rectangle(spacing.Width + x * (colSize + spacing.Width), spacing.Height + y * (colSize + spacing.Height), colSize, colSize));
                        if(cell.Contains(p)) {
                            return result;
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Used for rubberband selection and only works in Tile mode; List mode, an empty source or
        /// no hits all return null. Each item's full tile cell is tested against r without
        /// AdjustCellBounds.
        /// </summary>
        public int[] GetItemIndexes(Rectangle r) {
            if(dataSource != null && dataSource.Count > 0 && displayMode != DisplayModes.List && displayMode == DisplayModes.Tile) {
                int itemCount, colSize, colCount, rowCount;
                List<int> result = new List<int>();
                Size spacing;
                GetTileData(out spacing, out itemCount, out colSize, out colCount, out rowCount);
                for(int i = 0; i < itemCount; i++) {
                    int y = (colCount > 0) ? i / colCount : 0;
                    int x = i - y * colCount;
                    Rectangle c = new Rectangle(spacing.Width + x * (colSize + spacing.Width), spacing.Height + y * (colSize + spacing.Height), colSize, colSize);
                    if(Geometry.HitTest(r, c)) {
                        result.Add(i);
                    }
                }
                if(result.Count > 0) {
                    return result.ToArray();
                }
            }
            return null;
        }

        /// <summary>
        /// List rows span the full content width, or the frame width when that is larger. Tile
        /// index 6 with 4 columns gives row 1 and column 2, placed at (sp + 2*(size+sp), sp +
        /// 1*(size+sp)). With no columns the row is 0 and x equals the index.
        /// </summary>
        public Rectangle GetItemRect(int index) {
            if(displayMode == DisplayModes.List) {
                Size contentSize = Geometry.Max(ContentSize, FrameRectangle.Size);
                int ch = showColumns ? columnHeight : 0;
                return new Rectangle(0, ch + index * rowHeight, contentSize.Width, rowHeight);
            }
            if(displayMode == DisplayModes.Tile) {
                int itemCount, colSize, colCount, rowCount, x, y;
                Size r;
                GetTileData(out r, out itemCount, out colSize, out colCount, out rowCount);
                y = (colCount > 0) ? index / colCount : 0;
                x = index - y * colCount;
                return new Rectangle(r.Width + x * (colSize + r.Width), r.Height + y * (colSize + r.Height), colSize, colSize);
            }
            return Rectangle.Empty;
        }

        /// <summary>
        /// Negative indexes map to Rectangle.Empty so callers can skip them; the SelectedIndex
        /// setter relies on this when -1 is one of the pair.
        /// </summary>
        public Rectangle[] GetItemRects(int[] indexes) {
            Size contentSize = Geometry.Max(ContentSize, FrameRectangle.Size);
            int ch = showColumns ? columnHeight : 0;
            Rectangle[] result = new Rectangle[indexes.Length];
            if(displayMode == DisplayModes.List) {
                for(int i = 0; i < indexes.Length; i++) {
                    result[i] = (indexes[i] >= 0) ? new Rectangle(0, ch + indexes[i] * rowHeight, contentSize.Width, rowHeight) : Rectangle.Empty;
                }
            }
            else if(displayMode == DisplayModes.Tile) {
                int itemCount, colSize, colCount, rowCount, y, x;
                Size sp;
                GetTileData(out sp, out itemCount, out colSize, out colCount, out rowCount);

                for(int i = 0; i < indexes.Length; i++) {
                    y = (colCount > 0) ? indexes[i] / colCount : 0;
                    x = indexes[i] - y * colCount;
                    result[i] = (indexes[i] >= 0) ? new Rectangle(sp.Width + x * (colSize + sp.Width), sp.Height + y * (colSize + sp.Height), colSize, colSize) : Rectangle.Empty;
                }
            }
            return result;
        }

        /// <summary>
        /// The scroll step is one tile column's share of the content width plus the spacing, e.g.
        /// 520 / 4 + 2 = 132. The tile data is computed from ColumnWidth in every display mode, and
        /// when no column fits the base step is used.
        /// </summary>
        protected override int GetHorizontalSmallChange(int bounds, int contentSize) {
            int itemCount, colSize, colCount, rowCount;
            Size spacing;
            GetTileData(out spacing, out itemCount, out colSize, out colCount, out rowCount);
            if(colCount <= 0) {
                return base.GetHorizontalSmallChange(bounds, contentSize);
            }
            return contentSize / colCount + this.spacing.Width;
        }

        /// <summary>
        /// One row's share of the content height, or the base step when the tile data yields no
        /// rows.
        /// </summary>
        protected override int GetVerticalSmallChange(int bounds, int contentSize) {
            int itemCount, colSize, colCount, rowCount;
            Size spacing;
            GetTileData(out spacing, out itemCount, out colSize, out colCount, out rowCount);
            if(rowCount <= 0) {
                return base.GetVerticalSmallChange(bounds, contentSize);
            }
            return contentSize / rowCount;
        }

        /// <summary>
        /// Zero while the layout is out of step with the columns or there are no columns, so
        /// GetTileData then sizes cells from spacing alone.
        /// </summary>
        protected int ColumnWidth { get { return (columns.Count == columnLayout.Count && columns.Count > 0) ? columnLayout[0] : 0; } }
        
        protected Size ActualContentSize { get { return Geometry.Max(ContentSize, FrameRectangle.Size); } }

        /// <summary>
        /// Rows plus the header when shown: 10 items at 15 pixels with a 16-pixel header give 166.
        /// </summary>
        protected int ContentHeight {
            get {
                int ch = showColumns ? columnHeight : 0;
                return (dataSource != null) ? (dataSource.Count * rowHeight + ch) : ch;
            }
        }

        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
        }

        protected DataViewSelection GetSelection(Point location) {
            int[] si = SelectedIndexes;
            return (si != null) ? new DataViewSelection(this, location, si) : null;
        }

        /// <summary>
        /// The id is the item index registered in InvalidateToolTips. The property is found through
        /// its public getter, named "get_" plus the property name. A result that is not a string
        /// becomes null, and an exception thrown by the getter is swallowed, so that item has no
        /// tooltip.
        /// </summary>
        protected override string GetToolTip(object id) {
            if(toolTipMember != null) {
                object item = dataSource != null ? dataSource.GetCellItem((int)id) : null;
                if(item != null) {

                    MethodInfo mi = item.GetType().GetMethod("get_" + toolTipMember);
                    if(mi != null) {
                        try {
                            return mi.Invoke(item, null) as string;
                        }
                        catch(Exception) { }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Registers one region per item: whole-width rows in List mode, and in Tile mode the same
        /// cell rectangles that painting uses. Nothing is registered without a member name or
        /// items.
        /// </summary>
        protected override void InvalidateToolTips(IToolTipSource source) {
            if((toolTipMember != null) && (dataSource != null) && (dataSource.Count > 0)) {
                int itemCount = dataSource.Count;
                if(displayMode == DisplayModes.List) {
                    Size contentSize = Geometry.Max(ContentSize, FrameRectangle.Size);
                    int ch = showColumns ? columnHeight : 0;
                    for(int i = 0; i < itemCount; i++) {
                        source.AddToolTip(i, new Rectangle(0, ch + i * rowHeight, contentSize.Width, rowHeight));
                    }
                }
                else if(displayMode == DisplayModes.Tile) {
                    int itemCount2, colSize, colCount, rowCount;
                    Size spacing;
                    GetTileData(out spacing, out itemCount2, out colSize, out colCount, out rowCount);

                    for(int y = 0; y < rowCount; y++) {
                        for(int x = 0; x < colCount; x++) {

                            int i = y * colCount + x;
                            if(i < itemCount) {
                                Rectangle cell = new Rectangle(spacing.Width + x * (colSize + spacing.Width), spacing.Height + y * (colSize + spacing.Height), colSize, colSize);
                                source.AddToolTip(i, cell);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Up and Down are always claimed, and Left and Right only in Tile mode, so those keys
        /// reach OnKeyDown instead of moving focus to another control; every other key is left to
        /// the base class.
        /// </summary>
        protected override bool IsInputKey(Keys key) {
            if(key != Keys.Down && key != Keys.Up && (displayMode != DisplayModes.Tile || key != Keys.Left && key != Keys.Right)) {
                return base.IsInputKey(key);
            }
            return true;
        }

        /// <summary>
        /// Assigning null clears the selection in both single and multiple mode.
        /// </summary>
        protected void OnClearSelectionClicked(object sender, EventArgs e) {
            SelectedIndexes = null;
        }

        /// <summary>
        /// Only meaningful in multiple mode; the whole frame is repainted because any number of
        /// items may change.
        /// </summary>
        protected void OnInvertSelectionClicked(object sender, EventArgs e) {
            if(allowMultipleSelection && selectedIndexes.Count > 0) {
                for(int i = 0; i < selectedIndexes.Count; i++) {
                    selectedIndexes[i] = !selectedIndexes[i];
                }
                OnSelectedIndexChanged(EventArgs.Empty);
                InvalidateFrame();
            }
        }

        /// <summary>
        /// Keyboard navigation is handled only for single selection. In List mode Up and Down move
        /// by one and wrap: with 5 items Down from 4 gives 5, which wraps to 0, and Up from 0 gives
        /// -1, which wraps to 4. With nothing selected, Up yields -2, which also wraps to the last
        /// item. Other keys leave newIndex equal to selectedIndex, so no wrap happens.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e) {
            if((allowSelection && !allowMultipleSelection) && dataSource != null) {
                int itemCount = (dataSource != null) ? dataSource.Count : 0;
                int newIndex = selectedIndex;
                if(displayMode == DisplayModes.List) {
                    switch(e.KeyCode) {
                        case Keys.Down:
                            newIndex++;
                            break;

                        case Keys.Up:
                            newIndex--;
                            break;
                    }
                    if(newIndex < 0 && newIndex != selectedIndex) {
                        newIndex = itemCount - 1;
                    }
                    else if(newIndex >= itemCount) {
                        newIndex = 0;
                    }
                }
                else if(displayMode == DisplayModes.Tile && newIndex != -1) {
                    int currentIndex = newIndex;
                    int itemCount2, colSize, colCount, rowCount;
                    Size spacing;
                    GetTileData(out spacing, out itemCount2, out colSize, out colCount, out rowCount);

                    int y = (colCount > 0) ? currentIndex / colCount : 0;
                    int x = currentIndex - y * colCount;
                    switch(e.KeyCode) {
                        case Keys.Left:
                            if(x > 0) {
                                currentIndex = y * colCount + (x - 1);
                            }
                            break;

                        case Keys.Right:
                            if(x + 1 < colCount) {
                                currentIndex = y * colCount + (x + 1);
                            }
                            break;

                        case Keys.Down:
                            if(y + 1 < rowCount) {
                                currentIndex = (y + 1) * colCount + x;
                            }
                            break;

                        case Keys.Up:
                            if(y > 0) {
                                currentIndex = (y - 1) * colCount + x;
                            }
                            break;
                    }
                    if(currentIndex >= 0 && currentIndex < itemCount2) {
                        newIndex = currentIndex;
                    }
                }
                // The selection changes and is scrolled into view only when the index actually
                // moved, and the base handler always runs afterwards.
                if(SelectedIndex != newIndex) {
                    SelectedIndex = newIndex;
                    ScrollToVisible();
                }
            }

            base.OnKeyDown(e);
        }

        protected override void OnMouseDown(MouseEventArgs e) {
            // Taking focus first lets the arrow keys go to this control right after a click.
            Focus();
            base.OnMouseDown(e);

            Point p;
            if(dataSource != null && ConvertPoint(e.Location, out p)) {

                int tmpIndex = GetItemIndex(p);
                if(tmpIndex != -1) {

                    if(e.Button == MouseButtons.Left) {

                        bool clicked = false;
                        // Each column gets its own slice of the row to handle the click; the first
                        // one that returns true consumes the click, and then selection is left
                        // alone.
                        if(columns.Count == columnLayout.Count) {

                            object item = dataSource.GetDataItem(tmpIndex);
                            Rectangle rowRect = GetItemRect(tmpIndex);
                            int colCount = columns.Count;
                            int colX = 0;

                            // Tiles show only the first column, so only that column is offered the
                            // click.
                            if(displayMode == DisplayModes.Tile && colCount > 1) {
                                colCount = 1;
                            }
                            for(int i = 0; i < colCount; i++) {
                                DataViewColumn col = columns[i];
                                int colWidth = columnLayout[i];
                                if(col.ClickCell(this, p, new RectangleF(rowRect.X + colX, rowRect.Y, colWidth, rowRect.Height), item)) {
                                    clicked = true;
                                    break;
                                }
                                colX += colWidth;
                            }
                        }

                        if(!clicked && allowSelection) {
                            // Shift adds the item and Control removes it, each raising the event
                            // and repainting only that item. A plain click goes through
                            // SelectedIndex, whose setter clears the other flags, leaving a single
                            // selected item.
                            if(allowMultipleSelection) {
                                if((ModifierKeys & Keys.Shift) != 0) {
                                    if(tmpIndex < selectedIndexes.Count && !selectedIndexes[tmpIndex]) {
                                        selectedIndexes[tmpIndex] = true;
                                        OnSelectedIndexChanged(EventArgs.Empty);
                                        InvalidateFrame(GetItemRect(tmpIndex));
                                    }
                                }
                                else if((ModifierKeys & Keys.Control) != 0) {
                                    if(tmpIndex < selectedIndexes.Count && selectedIndexes[tmpIndex]) {
                                        selectedIndexes[tmpIndex] = false;
                                        OnSelectedIndexChanged(EventArgs.Empty);
                                        InvalidateFrame(GetItemRect(tmpIndex));
                                    }
                                }
                                else {
                                    SelectedIndex = tmpIndex;
                                }
                            }
                            else if(selectedIndex != tmpIndex) {
                                SelectedIndex = tmpIndex;
                            }
                            // A double click runs the first item of the provider's menu as a
                            // default action and returns, so no rubberband starts and ItemClicked
                            // is not raised.
                            if(allowDoubleClick && ContextMenuProvider != null && e.Clicks > 1) {

                                DataViewSelection s = GetSelection(p);
                                if(s != null) {
                                    ContextMenuStrip m = ContextMenuProvider(s);
                                    if((m != null) && m.Items.Count > 0) {
                                        m.Items[0].PerformClick();
                                    }
                                    return;
                                }
                            }
                        }
                    }
                    else if(e.Button == MouseButtons.Right) {
                        // Right-clicking an unselected item selects it first so the menu acts on
                        // it, while right-clicking an already selected item keeps a multiple
                        // selection intact.
                        if(!IsSelected(tmpIndex)) {
                            SelectedIndex = tmpIndex;
                        }
                        if(ContextMenuProvider != null) {
                            DataViewSelection s = GetSelection(p);
                            if(s != null) {
                                ContextMenuStrip m = ContextMenuProvider(s);
                                if(m != null) {
                                    m.Show(this, e.Location);
                                }
                                // Returning here keeps the control's own ContextMenuStrip, shown
                                // at the end of this method, from opening as well.
                                OnItemClicked(EventArgs.Empty);
                                return;
                            }
                        }
                    }
                }
                // In multiple mode a left press on empty space, or any left press with Shift or
                // Control held, also starts a band. Shift chooses Plus, Control chooses Minus and
                // neither chooses Replace.
                if(allowMultipleSelection && e.Button == MouseButtons.Left && ((tmpIndex == -1) || ((ModifierKeys & (Keys.Shift | Keys.Control)) != 0))) {
                    if((ModifierKeys & Keys.Shift) != 0) {
                        rubberband = Rubberband.Plus;
                    }
                    else if((ModifierKeys & Keys.Control) != 0) {
                        rubberband = Rubberband.Minus;
                    }
                    else {
                        rubberband = Rubberband.Replace;
                    }
                    rubberbandFrom = p;
                    rubberbandTo = p;
                }
                else {
                    // A press on empty space clears the selection only when empty selection is
                    // allowed, and ItemClicked fires only for left presses on an item.
                    if(tmpIndex == -1 && allowEmptySelection) {
                        SelectedIndex = -1;
                    }
                    if(e.Button == MouseButtons.Left && tmpIndex != -1) {
                        OnItemClicked(EventArgs.Empty);
                    }
                }
            }
            // Right presses that the provider did not handle, including presses on empty space,
            // fall back to the control's own ContextMenuStrip.
            if(e.Button == MouseButtons.Right) {
                ContextMenuStrip ctxMenu = ContextMenuStrip;
                if(ctxMenu != null) {
                    ctxMenu.Show(this, e.Location);
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e) {
            base.OnMouseMove(e);

            // While a band is active, moving repaints the union of the old and new rectangles,
            // inflated by one pixel so the old outline is erased.
            if(allowMultipleSelection && rubberband != Rubberband.None) {
                Point p = ConvertPoint(e.Location);
                if(!rubberbandTo.Equals(p)) {
                    Rectangle lastR = RubberbandRect;
                    rubberbandTo = p;
                    InvalidateFrame(Rectangle.Inflate(Rectangle.Union(lastR, RubberbandRect), 1, 1));
                }
            }
            else if(allowDrag && dataSource != null && e.Button == MouseButtons.Left) {
                Point p;
                if(ConvertPoint(e.Location, out p)) {
                    int index = GetItemIndex(p);
                    if(index != -1) {
                        object d = dataSource.GetDragItem(index);
                        if(d != null) {
                            DoDragDrop(d, DragDropEffects.Copy);
                        }
                    }
                }
            }
        }

        protected override void OnMouseUp(MouseEventArgs e) {
            base.OnMouseUp(e);

            // The band state is cleared before the selection changes, so the repaints that follow
            // no longer draw the outline.
            if(allowMultipleSelection && !rubberbandFrom.IsEmpty) {
                Rubberband rt = rubberband;
                Rectangle r = RubberbandRect;
                rubberbandFrom = Point.Empty;
                rubberbandTo = Point.Empty;
                rubberband = Rubberband.None;

                if(!r.IsEmpty) {
                    int[] indexes = GetItemIndexes(r);
                    bool changed = false;
                    // Replace goes through SelectedIndexes, which raises its own event and
                    // repaints the changed items, so changed stays false and only the band area is
                    // repainted below. A null result, such as in List mode, clears the selection.
                    if(rt == Rubberband.Replace) {
                        SelectedIndexes = indexes;
                    }
                    else if(indexes != null) {
                        // Plus and Minus set the flags directly, and changed records whether any
                        // flag flipped.
                        bool s = (rt == Rubberband.Plus);
                        foreach(int index in indexes) {
                            if(index < selectedIndexes.Count && selectedIndexes[index] != s) {
                                selectedIndexes[index] = s;
                                changed = true;
                            }
                        }
                    }
                    if(changed) {
                        OnSelectedIndexChanged(EventArgs.Empty);
                        InvalidateFrame();
                    }
                    else {
                        r.Inflate(1, 1);
                        InvalidateFrame(r);
                    }
                }
            }
        }

        protected override void OnPaintFrame(ScrollViewPaintFrameEventArgs e) {
            // Alternate rows are shaded with black at alpha 22 out of 255, a faint grey over the
            // background.
            const byte alpha = 22;

            int py = 0;
            // Nothing but the rubberband is drawn until the layout has one width per column.
            if(dataSource != null && columns.Count == columnLayout.Count && columns.Count > 0) {

                if(displayMode == DisplayModes.List) {
                    Brush altBrush = alternateRowBackgrounds ? new SolidBrush(Color.FromArgb(alpha, 0, 0, 0)) : null;

                    int itemCount = dataSource.Count;
                    if(showColumns) {
                        Rectangle rowRect = new Rectangle(0, 0, e.ContentSize.Width, columnHeight);
                        if(Geometry.HitTest(e.DirtyRect, rowRect)) {

                            // A column with Merge set has no header of its own; its width is
                            // folded into the next non-merged header. For widths 50, 60 and 70
                            // with column 1 merged, header 0 is drawn at x 0 with width 50, and
                            // column 2's header at x 50 with width 130.
                            int count = columns.Count;
                            int mergeX = -1;
                            int colX = 0;
                            for(int i = 0; i < count; i++) {
                                DataViewColumn col = columns[i];
                                int colWidth = columnLayout[i];

                                if(!col.Merge) {
                                    int mx = colX;
                                    int mw = colWidth;
                                    if(mergeX != -1) {
                                        mx = mergeX;
                                        mw = colX - mergeX + colWidth;
                                        mergeX = -1;
                                    }

                                    Rectangle mr = new Rectangle(mx, py, mw, columnHeight);
                                    // A variable-width column, with Width 0, gets its own
                                    // rectangle as the second argument; a fixed-width column gets
                                    // the merged rectangle twice.
                                    col.DrawHeader(this, e.Graphics, mr, (col.Width == 0) ? new Rectangle(colX, py, colWidth, columnHeight) : mr);
                                }
                                else if(mergeX == -1) {
                                    mergeX = colX;
                                }
                                colX += colWidth;
                            }
                        }
                        py += columnHeight;
                    }

                    // py advances for every row, including rows outside the dirty rectangle, so
                    // each row stays at index times rowHeight below the header.
                    for(int i = 0; i < itemCount; i++) {
                        Rectangle rowRect = new Rectangle(0, py, e.ContentSize.Width, rowHeight);
                        if(Geometry.HitTest(e.DirtyRect, rowRect)) {
                            object d = dataSource.GetCellItem(i);
                            // When summaries are on, the last row is the summary row. It is never
                            // shaded as an alternate row, gets a 2-pixel line across its top, and
                            // each of its cells is drawn three column widths wide.
                            bool sum = showSummary && (i + 1 == itemCount);

                            if(!sum && altBrush != null && i % 2 != 0) {
                                e.Graphics.FillRectangle(altBrush, rowRect);
                            }
                            // The List highlight uses the single-selection field, so
                            // multiple-selection flags are not drawn as highlights in this mode.
                            if(allowSelection && selectedIndex == i) {
                                e.Graphics.FillRectangle(SystemBrushes.Highlight, rowRect);
                            }
                            if(sum) {
                                using(Pen pn = new Pen(SystemColors.ActiveBorder, 2.0f)) {
                                    e.Graphics.DrawLine(pn, rowRect.X, rowRect.Y, rowRect.Width, rowRect.Y);
                                }
                            }
                            if(d != null) {
                                int count = columns.Count;
                                int colX = 0;
                                for(int j = 0; j < count; j++) {
                                    DataViewColumn col = columns[j];
                                    int colWidth = columnLayout[j];
                                    if(CanDisplayColumn == null || CanDisplayColumn(col, i)) {
                                        col.DrawCell(this, e.Graphics, new RectangleF(colX, py, sum ? (colWidth * 3) : colWidth, rowHeight), d, sum, selectedIndex == i);
                                    }
                                    colX += colWidth;
                                }
                            }
                        }
                        py += rowHeight;
                    }
                }
                else if(displayMode == DisplayModes.Tile) {
                    int itemCount, colSize, colCount, rowCount;
                    DataViewColumn col = columns[0];
                    Size spacing;
                    // Uses the paint event's content size and columnLayout[0] instead of the
                    // overload's ActualContentSize and ColumnWidth.
                    GetTileData(e.ContentSize, columnLayout[0], out spacing, out itemCount, out colSize, out colCount, out rowCount);

                    for(int y = 0; y < rowCount; y++) {
                        for(int x = 0; x < colCount; x++) {

                            int i = y * colCount + x;
                            if(i < itemCount) {
                                Rectangle cell = new Rectangle(x * (colSize + spacing.Width) + spacing.Width, y * (colSize + spacing.Height) + spacing.Height, colSize, colSize);
                                object d = dataSource.GetCellItem(i);
                                bool selected = false;
                                if(allowSelection) {

                                    if(allowMultipleSelection) {
                                           if(i < selectedIndexes.Count && selectedIndexes[i]) {
                                            selected = true;
                                        }
                                    }
                                    else if(selectedIndex == i) {
                                        // In single mode the selected tile gets a focus rectangle,
                                        // whereas in multiple mode the flag is passed to DrawCell.
                                        // Only the first column draws tiles.
                                        ControlPaint.DrawFocusRectangle(e.Graphics, cell);
                                    }
                                }
                                if(d != null && Geometry.HitTest(e.DirtyRect, cell)) {
                                    col.DrawCell(this, e.Graphics, cell, d, false, selected);
                                }
                            }
                        }
                    }
                }
            }
            // The band is drawn after the items so its outline stays on top.
            if(rubberband != Rubberband.None) {
                Rectangle r = RubberbandRect;
                if(!r.IsEmpty) {
                    ControlPaint.DrawFocusRectangle(e.Graphics, r);
                }
            }

            base.OnPaintFrame(e);
        }

        protected override void OnResize(EventArgs e) {
            base.OnResize(e);
            // CalculateRowHeight(false) updates the height without relaying out and returns
            // whether it changed. A change forces a full layout; otherwise CalculateLayout(false)
            // relayouts only when the stored widths no longer fit the new size.
            CalculateLayout(CalculateRowHeight(false));
            CalculateToolTips();
        }

        /// <summary>
        /// Only meaningful in multiple mode; the event fires only if some item was not selected
        /// yet.
        /// </summary>
        protected void OnSelectAllClicked(object sender, EventArgs e) {
            if(allowMultipleSelection && selectedIndexes.Count > 0) {
                bool changed = false;
                for(int i = 0; i < selectedIndexes.Count; i++) {
                    if(!selectedIndexes[i]) {
                        selectedIndexes[i] = true;
                        changed = true;
                    }
                }
                if(changed) {
                    OnSelectedIndexChanged(EventArgs.Empty);
                    InvalidateFrame();
                }
            }
        }

        protected virtual void OnItemClicked(EventArgs e) {
            if(ItemClicked != null) {
                ItemClicked(this, e);
            }
        }

        protected virtual void OnSelectedIndexChanged(EventArgs e) {
            if(SelectedIndexChanged != null) {
                SelectedIndexChanged(this, e);
            }
        }

        /// <summary>
        /// Highlight and border colours come from SystemBrushes and SystemColors, so a theme change
        /// needs a repaint.
        /// </summary>
        protected override void OnSystemColorsChanged(EventArgs e) {
            base.OnSystemColorsChanged(e);
            InvalidateFrame();
        }

        /// <summary>
        /// Returns whether a full layout ran in List mode; in Tile mode the layout is always
        /// rebuilt and the argument is returned unchanged. For Horizontal layout the frame's width
        /// and height are swapped first, so "width" always means the extent across which columns or
        /// tiles are placed.
        /// </summary>
        private bool CalculateLayout(bool forceLayout) {
            Rectangle r = FrameRectangle;
            if(layoutMode == LayoutModes.Horizontal) {
                int tmpSize = r.Width;
                r.Width = r.Height;
                r.Height = tmpSize;
            }

            if(displayMode == DisplayModes.List) {
                int colCount = columns.Count;
                // Without forcing, the stored widths are kept unless a fixed column's stored width
                // differs from its Width, or the variable columns no longer fill what is left of
                // the frame. For example, with a 400-pixel frame, 100 fixed and two variable
                // columns of 150, 300 equals 300 and the widths stay; widening the frame to 500
                // makes 300 differ from 400, and a relayout runs.
                if(!forceLayout && columnLayout.Count == colCount) {

                    int fixlayoutW = 0;
                    int varlayoutW = 0;
                    int varlayoutC = 0;
                    for(int i = 0; i < colCount; i++) {
                        int colWidth = columns[i].Width;
                        int layout = columnLayout[i];
                        if(colWidth > 0) {
                            fixlayoutW += layout;
                            if(colWidth == layout) {
                                continue;
                            }
                            forceLayout = true;
                            break;
                        }
                        
                        varlayoutW += layout;
                        varlayoutC++;
                    }
                    if(!forceLayout && varlayoutC > 0 && r.Width - fixlayoutW != varlayoutW) {
                        forceLayout = true;
                    }
                }
                // Variable columns share the width left after the fixed ones equally, e.g. 400 -
                // 100 split three ways gives 100 each, and any integer remainder is left unused.
                // When the fixed columns already exceed the frame, variable columns get 0.
                if(forceLayout) {
                    int prevLayoutCount = columnLayout.Count;
                    int fixlayoutW = 0;
                    int varlayoutC = 0;
                    foreach(DataViewColumn col in columns) {
                        if(col.Width > 0) {
                            fixlayoutW += col.Width;
                        }
                        else {
                            varlayoutC++;
                        }
                    }                    
                    if(prevLayoutCount > colCount) {
                        columnLayout.RemoveRange(colCount, prevLayoutCount - colCount);                        
                    }
                    int varlayoutContentSize = 0;
                    // When every column has a fixed width and room is left over, varlayoutC is 0
                    // and the integer division throws; the catch leaves the share at 0.
                    try {
                        varlayoutContentSize = (r.Width > fixlayoutW) ? ((r.Width - fixlayoutW) / varlayoutC) : 0;
                    }
                    catch(Exception) { }

                    fixlayoutW = 0;
                    for(int i = 0; i < colCount; i++) {
                        DataViewColumn col = columns[i];
                        int lw = col.Width > 0 ? col.Width : varlayoutContentSize;

                        fixlayoutW += lw;
                        if(i < prevLayoutCount) {
                            columnLayout[i] = lw;
                        }
                        else {
                            columnLayout.Add(lw);
                        }
                    }

                    // Content width stays 0, so there is no horizontal scrolling, unless the
                    // columns are wider than the frame, in which case it becomes their total
                    // width.
                    int cw = (fixlayoutW > r.Width) ? fixlayoutW : 0;
                    ContentSize = new Size(cw, ContentHeight);
                    Invalidate(r);
                }
            }
            else if(displayMode == DisplayModes.Tile) {
                int itemSize = tileSize;
                // Starts from ceil((W - sp) / (tile + sp)) columns and drops columns until a full
                // row plus trailing spacing fits strictly inside the frame. With W 400, sp 2 and
                // tile 128, that starts at ceil(398/130) = 4; 4*130+2 = 522 does not fit, while
                // 3*130+2 = 392 does, so 3 columns are used.
                int pageColCount = (int)Math.Ceiling(((float)r.Width - (float)spacing.Width) / ((float)itemSize + (float)spacing.Width));
                int itemCount = (dataSource != null) ? dataSource.Count : 0;
                
                while(pageColCount * (tileSize + spacing.Width) + spacing.Width >= r.Width && pageColCount > 0) {
                    if(pageColCount > 1) {
                        pageColCount--;
                        continue;
                    }
                    // When even one tile does not fit, the tile shrinks to the frame width minus
                    // both margins, e.g. 100 - 4 = 96 pixels, and never below 0.
                    itemSize = (r.Width - 2 * spacing.Width);
                    if(itemSize <= 0) {                        
                        itemSize = 0;
                    }
                    break;                    
                }

                int pageRowCount = (pageColCount > 0) ? (int)Math.Ceiling(((float)itemCount / (float)pageColCount)) : 0;

                if(LayoutMode == LayoutModes.Horizontal) {
                    int temp = pageRowCount;
                    pageRowCount = pageColCount;
                    pageColCount = temp;                    
                }

                // Every column records the tile size; a list longer than the column collection is
                // emptied first so the counts end up equal.
                if(columnLayout.Count > columns.Count) {
                    columnLayout.Clear();
                }
                for(int i = 0; i < columns.Count; i++) {

                    if(i < columnLayout.Count) {
                        columnLayout[i] = itemSize;
                    }
                    else {
                        columnLayout.Add(itemSize);
                    }
                }
                ContentSize = new Size(pageColCount * (itemSize + spacing.Width) + spacing.Width, pageRowCount * (itemSize + spacing.Height) + spacing.Height);
                Invalidate(r);
            }
            // The flags are resized after every layout in multiple mode, so they follow any change
            // in the item count.
            if(allowMultipleSelection) {
                CalculateIndexes();
            }
            return forceLayout;
        }

        /// <summary>
        /// Grows the list with false flags or truncates it from the end; surviving flags keep their
        /// positions, so a selection follows the index rather than the item.
        /// </summary>
        private void CalculateIndexes() {
            int lastCount = allowMultipleSelection && dataSource != null ? dataSource.Count : 0;
            int selected = selectedIndexes.Count;
            if(selected != lastCount) {
                if(selected < lastCount) {
                    for(int i = selected; i < lastCount; i++) {
                        selectedIndexes.Add(false);
                    }
                }
                else {
                    selectedIndexes.RemoveRange(lastCount, selected - lastCount);
                }
            }
        }

        /// <summary>
        /// The new height is the ratio times the content width, e.g. 0.25 * 400 = 100. The method
        /// returns true whenever the height changed and false otherwise; with forceLayout it also
        /// relayouts first.
        /// </summary>
        private bool CalculateRowHeight(bool forceLayout) {
            if(autoRowHeight) {
                int h = (int)(rowHeightRatio * (float)ActualContentSize.Width);
                if(rowHeight != h) {
                    rowHeight = h;
                    return forceLayout ? CalculateLayout(true) : true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the current content size and the stored first-column width; painting calls the full
        /// overload with the event's content size instead.
        /// </summary>
        private void GetTileData(out Size spacing, out int itemCount, out int colSize, out int colCount, out int rowCount) {
            GetTileData(ActualContentSize, ColumnWidth, out spacing, out itemCount, out colSize, out colCount, out rowCount);
        }

        private void GetTileData(Size contentSize, int columnWidth, out Size spacing, out int itemCount, out int colSize, out int colCount, out int rowCount) {
            itemCount = dataSource != null ? dataSource.Count : 0;
            colSize = columnWidth;
            // Columns are counted from the unwidened spacing: W 400, sp 2 and tile 128 give
            // 398/130 = 3 columns, and 10 items then need ceil(10/3) = 4 rows.
            colCount = contentSize.Width > 0 ? (contentSize.Width - this.spacing.Width) / (columnWidth + this.spacing.Width) : 0;
            rowCount = colCount > 0 ? ((int)Math.Ceiling((float)itemCount / (float)colCount)) : 0;
            spacing = this.spacing;

            if(LayoutMode == LayoutModes.Vertical) {
                // Vertical layout spreads leftover width into the horizontal gap. In the example,
                // 3*130 + 4 = 394 is less than 400, so the gap grows by floor((400 - 390 - 4) / 4)
                // = 1, to 3 pixels.
                if(colCount * (columnWidth + this.spacing.Width) + (this.spacing.Width * 2) < contentSize.Width) {
                    spacing.Width += (int)Math.Floor(((float)contentSize.Width - (float)(colCount * (columnWidth + this.spacing.Width)) - (float)(this.spacing.Width * 2)) / ((float)colCount + 1.0f));
                }
            }
            else {
                // Horizontal layout raises the row count to as many rows as fit in the height,
                // then spreads the leftover height into the vertical gap the same way.
                if(rowCount * (columnWidth + this.spacing.Height) + (this.spacing.Height * 2) < contentSize.Height) {
                    int tmpRowCount = (int)Math.Floor(((float)contentSize.Height - (float)(this.spacing.Height * 2.0f)) / ((float)colSize + (float)this.spacing.Height));
                    if(tmpRowCount > rowCount) {
                        rowCount = tmpRowCount;
                    }
                    spacing.Height += (int)Math.Floor(((float)contentSize.Height - (float)(rowCount * (columnWidth + this.spacing.Height)) - (float)(this.spacing.Height * 2.0f)) / ((float)rowCount + 1.0f));
                }
            }
        }

        /// <summary>
        /// List of columns in which each change to the contents calls the owner's
        /// CalculateLayout(true). A column that is already present, by List.Contains, is ignored
        /// without error.
        /// </summary>
        public class ColumnCollection : IList<DataViewColumn> {
            private List<DataViewColumn> data;
            private DataView owner;

            public ColumnCollection(DataView owner) {
                data = new List<DataViewColumn>();
                this.owner = owner;
            }

            #region IList<DataViewColumn> Protocol

            public bool IsReadOnly { get { return false; } }
            public int Count { get { return data.Count; } }

            public DataViewColumn this[int index] {
                get { return data[index]; }
                // Null removes the entry at that index. A column already present anywhere in the
                // list, including the same column at this index, is ignored.
                set {
                    if(value != null) {
                        if(!data.Contains(value)) {
                            data[index] = value;
                            owner.CalculateLayout(true);
                        }
                    }
                    else {
                        RemoveAt(index);
                    }
                }
            }

            public void Add(DataViewColumn value) {
                if(!data.Contains(value)) {
                    data.Add(value);
                    owner.CalculateLayout(true);
                }
            }

            /// <summary>
            /// Adds only the columns not present yet and runs a single layout for the whole batch.
            /// </summary>
            public void Add(params DataViewColumn[] columns) {
                bool added = false;
                foreach(DataViewColumn c in columns) {
                    if(!data.Contains(c)) {
                        data.Add(c);
                        added = true;
                    }
                }
                if(added) {
                    owner.CalculateLayout(true);
                }
            }

            /// <summary>
            /// An empty collection causes no layout.
            /// </summary>
            public void Clear() {
                if(data.Count > 0) {
                    data.Clear();
                    owner.CalculateLayout(true);
                }
            }

            public bool Contains(DataViewColumn value) {
                return data.Contains(value);
            }

            public void CopyTo(DataViewColumn[] array, int arrayIndex) {
                data.CopyTo(array, arrayIndex);
            }

            public IEnumerator<DataViewColumn> GetEnumerator() {
                return data.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
                return data.GetEnumerator();
            }

            public int IndexOf(DataViewColumn value) {
                return data.IndexOf(value);
            }

            public void Insert(int index, DataViewColumn value) {
                if(!data.Contains(value)) {
                    data.Insert(index, value);
                    owner.CalculateLayout(true);
                }
            }

            /// <summary>
            /// Goes through RemoveAt so that the layout is recomputed.
            /// </summary>
            public bool Remove(DataViewColumn value) {
                int index = data.IndexOf(value);
                if(index != -1) {
                    RemoveAt(index);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Out-of-range indexes are silently ignored instead of throwing as
            /// List&lt;T&gt;.RemoveAt would.
            /// </summary>
            public void RemoveAt(int index) {
                if(index >= 0 && index < data.Count) {
                    data.RemoveAt(index);
                    owner.CalculateLayout(true);
                }
            }

            #endregion
        }
    }
}
