using System;
using System.Drawing;

namespace Fenrinix.Gui.Views {
	/// <summary>
	/// This class holds data view's event information.
	/// </summary>
	public class DataViewEventArgs {

		/// <summary>
		/// The header column in a click event.
		/// </summary>
		public DataViewColumn Column;

		/// <summary>
		/// The data item in a click event.
		/// </summary>
		public object DataItem;

		/// <summary>
		/// Constructs a new EventArgs.
		/// </summary>
		public DataViewEventArgs(DataViewColumn column, object dataItem) {
			Column = column;
			DataItem = dataItem;
		}
	}

	/// <summary>
	/// This class defines a data source wrapper for arrays.
	/// </summary>
	public class DataViewSource : IDataViewSource {

		/// <summary>
		/// This is the array.
		/// </summary>
		public readonly Array Data;

		/// <summary>
		/// This is the cell that is returned by the data source.
		/// </summary>
		public readonly DataViewSourceCell Cell;

		/// <summary>
		/// Constructs a new instance.
		/// </summary>
		public DataViewSource(Array data) : this(data, null) {
		}

		/// <summary>
		/// Constructs a new instance.
		/// </summary>
		public DataViewSource(Array data, DataViewSourceCell cell) {

			Data = data;
			Cell = cell;
		}

		/// <summary>
		/// This is the data count.
		/// </summary>
		public int Count {
			get {
				if(null == Data) {
					return 0;
				}
				return Data.Length;
			}
		}

		/// <summary>
		/// This gets the cell's rectangle.
		/// </summary>
		public Rectangle GetCellRect(int index, Rectangle rect) {
			return rect;
		}

		/// <summary>
		/// This gets the cell's item.
		/// </summary>
		public object GetCellItem(int index) {
			// A null array or an out-of-range index returns null instead of throwing.
			if(null != Data && index >= 0 && index < Data.Length) {
				if(null != Cell) {
					// The single Cell instance is reused, and each call overwrites its Item. A
					// returned cell is only valid until the next call.
					Cell.Item = Data.GetValue(index);
					return Cell;
				}
				return Data.GetValue(index);
			}
			return null;
		}

		/// <summary>
		/// This gets the data item.
		/// </summary>
		public object GetDataItem(int index) {
			if(null == Data || index < 0 || index >= Data.Length) {
				return null;
			}
			// This returns the raw element, never the Cell wrapper.
			return Data.GetValue(index);
		}

		/// <summary>
		/// This get the drag item.
		/// </summary>
		public object GetDragItem(int index) {
			// There is no drag data, so DataViewSelection.DragItems holds only nulls.
			return null;
		}
	}
}
