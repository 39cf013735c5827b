using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace Fenrinix.Gui.Views {
	/// <summary>
	/// Holds information about an item in a data view.
	/// </summary>
	public class DataViewSelection {

		/// <summary>
		/// This is the item's data view.
		/// </summary>
		public readonly DataView Owner;

		/// <summary>
		/// This is the point where the item is clicked.
		/// </summary>
		public readonly Point Location;

		/// <summary>
		/// These are the indexes of the selected items.
		/// </summary>
		public readonly int[] Indexes;

		/// <summary>
		/// Constructs a new data item.
		/// </summary>
		public DataViewSelection(DataView owner, Point location, int[] indexes) {
			Owner = owner;
			Location = location;
			Indexes = indexes;
		}

		/// <summary>
		/// This is the item's index. If more than one item is selected it's set to -1.
		/// </summary>
		public int Index {
			get {
				// An empty selection also yields -1, not only a selection of two or more items.
				if(Indexes.Length != 1) {
					return -1;
				}

				return Indexes[0];
			}
		}

		/// <summary>
		/// This is the item's data item. If more than one item is selected it's set to null.
		/// </summary>
		public object DataItem {
			get {
				if(Indexes.Length != 1) {
					return null;
				}

				return Owner.DataSource.GetDataItem(Indexes[0]);
			}
		}

		/// <summary>
		/// This is item's data items.
		/// </summary>
		public object[] DataItems {
			get {
				// One entry per index, in selection order. An empty selection gives an empty
				// array.
				object[] items = new object[Indexes.Length];
				for(int i = 0; i < Indexes.Length; ++i) {
					items[i] = Owner.DataSource.GetDataItem(Indexes[i]);
				}
				return items;
			}
		}

		/// <summary>
		/// This is the item's drag item. If more than one item is selected it's set to null.
		/// </summary>
		public object DragItem {
			get {
				if(Indexes.Length != 1) {
					return null;
				}

				return Owner.DataSource.GetDragItem(Indexes[0]);
			}
		}

		/// <summary>
		/// This is the item's drag items.
		/// </summary>
		public object[] DragItems {
			get {
				object[] items = new object[Indexes.Length];
				for(int i = 0; i < Indexes.Length; ++i) {
					items[i] = Owner.DataSource.GetDragItem(Indexes[i]);
				}

				return items;
			}
		}
	}

	/// <summary>
	/// Defines the column of a data view.
	/// </summary>
	public class DataViewColumn {

		/// <summary>
		/// This specifies the text format to be used to render the text of cells.
		/// It defaults to center alignment with text trimming at the end of lines.
		/// </summary>
		protected StringFormat textFormat;

		/// <summary>
		/// This specifies the listview column's width.
		/// </summary>
		public int Width;

		/// <summary>
		/// This specifies the listview column's name
		/// </summary>
		public string HeaderText;

		/// <summary>
		/// This specifies how the cell's data is rendered.
		/// </summary>
		public string DataFormat;

		/// <summary>
		/// This specifies which data is rendered by the cell.
		/// </summary>
		public string DataMember;

		/// <summary>
		/// This specifies if the cell's data should be merged with the cell at left.
		/// </summary>
		public bool Merge;

		/// <summary>
		/// Optional datum stored with the header.
		/// </summary>
		public object Tag;

		/// <summary>
		/// Occurs when the user clicks on the column.
		/// </summary>
		public event DataViewEventHandler Clicked;

		/// <summary>
		/// Constructs a new column.
		/// </summary>
		public DataViewColumn() {
			// Every column centres text vertically, keeps it on one line and trims it with an
			// ellipsis. Horizontal alignment keeps the StringFormat default (near). Only the
			// data-member constructor and the icon column centre it.
			textFormat = new StringFormat();
			textFormat.LineAlignment = StringAlignment.Center;
			textFormat.FormatFlags |= StringFormatFlags.NoWrap;
			textFormat.Trimming = StringTrimming.EllipsisCharacter;
		}

		/// <summary>
		/// This delegate is used to initialize columns and is invoked from their constructors.
		/// </summary>
		public delegate void Initializer(DataViewColumn column);

		/// <summary>
		/// Constructs a new column using an initializer.
		/// </summary>
		public DataViewColumn(Initializer initializer) : this() {
			// This runs after this(), so the initializer can already adjust TextFormat. A null
			// initializer throws.
			initializer(this);
		}

		/// <summary>
		/// Constructs a new column.
		/// </summary>
		public DataViewColumn(string dataMember) : this() {
			this.DataMember = dataMember;
			this.TextFormat.Alignment = StringAlignment.Center;
		}

		/// <summary>
		/// This is the text format.
		/// </summary>
		public StringFormat TextFormat {
			get {
				return this.textFormat;
			}
		}

		/// <summary>
		/// This returns true if a client is subscribed to the clicked event.
		/// </summary>
		public bool CanClick {
			get {
				if(null == this.Clicked) {
					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// This is called by the data view to adjust the cell's bounds.
		/// </summary>
		public virtual Rectangle AdjustCellBounds(DataView view, IDataViewSource dataSource, int itemIndex, Rectangle bounds) {
			// The data source may move or shrink the rectangle. DataViewSource returns it
			// unchanged.
			return dataSource.GetCellRect(itemIndex, bounds);
		}

		/// <summary>
		/// This is called by the data view when the user clicks the cell.
		/// </summary>
		public virtual bool ClickCell(DataView view, Point point, RectangleF bounds, object dataItem) {
			// The whole cell is the hit area. With no subscriber, nothing is raised and false is
			// returned, even when the point lies inside.
			if(null != this.Clicked && bounds.Contains((PointF)point)) {
				this.OnClicked(view, new DataViewEventArgs(this, dataItem));
				return true;
			}
			return false;
		}

		/// <summary>
		/// This is called by the data view to draw the cell.
		/// </summary>
		public virtual void DrawCell(DataView view, Graphics graphics, RectangleF bounds, object dataItem, bool boldStyle, bool highlight) {
			// Value kinds are tested in this order. An Image is drawn centred at its own size. A
			// DataViewDrawCellHandler draws the cell itself. Anything else non-null is drawn as
			// text, and null draws nothing.
			object dataValue = this.GetDataValue(dataItem, this.DataMember);

			if(dataValue is Image) {
				Image image = (Image)dataValue;
				graphics.DrawImage(image, Core.Utils.Geometry.AlignRectangle(bounds, ContentAlignment.MiddleCenter, image.Size));
			}
			else if(dataValue is DataViewDrawCellHandler) {
				DataViewDrawCellHandler handler = (DataViewDrawCellHandler)dataValue;
				handler(this, graphics, bounds, highlight);
			}
			else if(null != dataValue) {
				string text = dataValue.ToString();
				Font font = view.Font;

				if(null != this.Clicked) {
					font = new Font(font, FontStyle.Underline);
				}

				if(boldStyle) {
					font = new Font(font, FontStyle.Bold);
				}

				if(null != this.DataFormat) {
					// The format receives the already converted string, so it can only wrap the
					// text. With "{0} KB", a value of 12 draws "12 KB", and numeric specifiers
					// have no number to act on.
					text = string.Format(this.DataFormat, text);
				}

				graphics.DrawString(text, font, highlight ? SystemBrushes.HighlightText : new SolidBrush(view.ForeColor), bounds, this.textFormat);
			}
		}

		/// <summary>
		/// This is called by the data view to draw the column's header.
		/// </summary>
		public virtual void DrawHeader(DataView view, Graphics graphics, Rectangle bounds, Rectangle textBounds) {
			ControlPaint.DrawButton(graphics, bounds, ButtonState.Flat);

			if(null != this.HeaderText) {
				// The text is inset 2 pixels left and right and 1 pixel top and bottom. A 100 x 20
				// header draws its text in 96 x 18.
				graphics.DrawString(this.HeaderText, view.Font, new SolidBrush(view.ForeColor), Rectangle.Inflate(textBounds, -2, -1), this.textFormat);
			}
		}

		/// <summary>
		/// This gets the data item's value.
		/// </summary>
		protected object GetDataValue(object dataItem, string dataMember) {
			if(null != dataItem) {
				if(null != dataMember) {
					// A member X is read through its getter method get_X. DataMember must name a
					// public property without parameters, and fields are never found.
					System.Reflection.MethodInfo method = dataItem.GetType().GetMethod("get_" + dataMember);
					if(null != method) {
						try {
							return method.Invoke(dataItem, null);
						}
						catch(Exception) {
						}
					}
				}
				// A null DataMember, a missing member or a throwing getter all fall back to the
				// item itself, so the cell shows the item rather than staying empty.
				return dataItem;
			}
			return null;
		}

		/// <summary>
		/// This method raises the clicked event.
		/// </summary>
		protected void OnClicked(object sender, DataViewEventArgs e) {
			if(null != this.Clicked) {
				this.Clicked(sender, e);
			}
		}
	}

	/// <summary>
	/// Defines a column that renders only images.
	/// </summary>
	public class DataViewImageColumn : DataViewColumn {

		/// <summary>
		/// This specifies the fixed image.
		/// </summary>
		public Image Image;

		/// <summary>
		/// Constructs a new column.
		/// </summary>
		public DataViewImageColumn() {
		}

		/// <summary>
		/// This delegate is used to initialize columns and is invoked from their constructors.
		/// </summary>
		public delegate void Initializer(DataViewImageColumn column);

		/// <summary>
		/// Constructs a new column using an initializer.
		/// </summary>
		public DataViewImageColumn(Initializer initializer) {
			// The implicit base() call has already built the text format before the initializer
			// runs.
			initializer(this);
		}

		/// <summary>
		/// This is called by the data view when the user clicks the cell.
		/// </summary>
		public override bool ClickCell(DataView view, Point point, RectangleF bounds, object dataItem) {
			if(this.CanClick) {
				if(this.Image != null) {
					// The hit area is the image rectangle centred in the cell, the same place
					// DrawCell puts it. Clicks in the margin are ignored.
					if(Core.Utils.Geometry.AlignRectangle(bounds, ContentAlignment.MiddleCenter, this.Image.Size).Contains((PointF)point)) {
						this.OnClicked(view, new DataViewEventArgs(this, dataItem));
						return true;
					}
				}
				else {
					return base.ClickCell(view, point, bounds, dataItem);
				}
			}
			return false;
		}

		/// <summary>
		/// This is called by the data view to draw the cell.
		/// </summary>
		public override void DrawCell(DataView view, Graphics graphics, RectangleF bounds, object dataItem, bool boldStyle, bool highlight) {
			// The fixed Image replaces the row's item, so every row shows the same picture, and a
			// set DataMember is read from the Image. ClickCell still reports the row's item.
			base.DrawCell(view, graphics, bounds, this.Image, boldStyle, highlight);
		}
	}

	/// <summary>
	/// Defines a column that renders only texts.
	/// </summary>
	public class DataViewTextColumn : DataViewColumn {

		/// <summary>
		/// This specifies the fixed text.
		/// </summary>
		public string Text;

		/// <summary>
		/// Constructs a new column.
		/// </summary>
		public DataViewTextColumn() {
		}

		/// <summary>
		/// This delegate is used to initialize columns and is invoked from their constructors.
		/// </summary>
		public delegate void Initializer(DataViewTextColumn column);

		/// <summary>
		/// Constructs a new column using an initializer.
		/// </summary>
		public DataViewTextColumn(Initializer initializer) {
			initializer(this);
		}

		/// <summary>
		/// This is called by the data view to draw the cell.
		/// </summary>
		public override void DrawCell(DataView view, Graphics graphics, RectangleF bounds, object dataItem, bool boldStyle, bool highlight) {
			// Every row draws the same Text, still shaped by DataFormat and underlined when
			// clickable. A null Text draws nothing.
			base.DrawCell(view, graphics, bounds, this.Text, boldStyle, highlight);
		}
	}

	/// <summary>
	/// Defines a column that renders icons and texts.
	/// </summary>
	public class DataViewIconColumn : DataViewColumn {

		/// <summary>
		/// This specifies which data is rendered at the bottom of the cell.
		/// </summary>
		public string LabelMember;

		/// <summary>
		/// This specifies which format the data is rendered.
		/// </summary>
		public string LabelFormat;

		/// <summary>
		/// Constructs a new column.
		/// </summary>
		public DataViewIconColumn() {
			this.textFormat.Alignment = StringAlignment.Center;
		}

		/// <summary>
		/// This delegate is used to initialize columns and is invoked from their constructors.
		/// </summary>
		public delegate void Initializer(DataViewIconColumn column);

		/// <summary>
		/// Constructs a new column using an initializer.
		/// </summary>
		public DataViewIconColumn(Initializer initializer) : this() {
			initializer(this);
		}

		/// <summary>
		/// This is called by the data view to adjust the cell's bounds.
		/// </summary>
		public override Rectangle AdjustCellBounds(DataView view, IDataViewSource dataSource, int itemIndex, Rectangle bounds) {
			// With LabelMember null the item itself is the label value, so a strip is reserved for
			// every non-null item.
			object labelValue = this.GetDataValue(dataSource.GetCellItem(itemIndex), this.LabelMember);
			int labelHeight = 0;

			if(null != labelValue) {
				// The strip is taken off before the data source sizes the icon area and added back
				// afterwards. A 64-high cell with a 13-pixel font gives the source 49 pixels and
				// returns its height plus 15.
				labelHeight = view.Font.Height + 2;
				bounds = new Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height - labelHeight);
			}
			bounds = dataSource.GetCellRect(itemIndex, bounds);
			bounds.Height += labelHeight;

			return bounds;
		}

		/// <summary>
		/// This is called by the data view to draw the cell.
		/// </summary>
		public override void DrawCell(DataView view, Graphics graphics, RectangleF bounds, object dataItem, bool boldStyle, bool highlight) {
			// This must match AdjustCellBounds: the same label value and the same strip height of
			// font height plus 2.
			object labelValue = this.GetDataValue(dataItem, this.LabelMember);

			if(null != labelValue) {
				int labelHeight = view.Font.Height + 2;

				if(null != this.LabelFormat) {
					// Unlike DataFormat, LabelFormat receives the raw value, so numeric specifiers
					// apply here.
					labelValue = string.Format(this.LabelFormat, labelValue);
				}

				bounds = new RectangleF(bounds.X, bounds.Y, bounds.Width, bounds.Height - labelHeight);
				RectangleF labelBounds = new RectangleF(bounds.X, bounds.Y + bounds.Height, bounds.Width, labelHeight);

				if(highlight) {
					int charactersFitted, linesFilled;
					string text = labelValue.ToString();
					SizeF textSize = graphics.MeasureString(text, view.Font, labelBounds.Size, this.textFormat, out charactersFitted, out linesFilled);
					// Only the text's own extent is filled, centred like the text. An 80-wide
					// strip with 50-wide text is filled from X + 15.
					graphics.FillRectangle(SystemBrushes.Highlight, new RectangleF(
						labelBounds.X + (labelBounds.Width - textSize.Width) / 2,
						labelBounds.Y + (labelBounds.Height - textSize.Height) / 2,
						textSize.Width,
						textSize.Height));
					graphics.DrawString(text, view.Font, SystemBrushes.HighlightText, labelBounds, textFormat);
				}
				else {
					graphics.DrawString(labelValue.ToString(), view.Font, new SolidBrush(view.ForeColor), labelBounds, this.textFormat);
				}
			}

			// The icon is drawn last, in the bounds without the label strip.
			base.DrawCell(view, graphics, bounds, dataItem, boldStyle, highlight);
		}
	}
}
