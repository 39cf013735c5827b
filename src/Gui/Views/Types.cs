/*
 * Delegate and interface types shared by the data views. IDataViewSource hands a view its rows by
 * index: a count, data, cell and drag items, and each cell's rectangle, as PhotoDataView does.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Fenrinix.Gui.Views
{
  public delegate bool DataViewCanDisplayColumnHandler(DataViewColumn column, int rowIndex);
  public delegate ContextMenuStrip DataViewContextMenuHandler(DataViewSelection selection);
  public delegate void DataViewEventHandler(object sender, DataViewEventArgs e);
  public delegate void FolderViewDataSourceEventHandler(FolderViewDataSource sender, FolderViewDataSourceEventArgs e);
  public delegate void ScrollViewPaintFrameEventHandler(object sender, ScrollViewPaintFrameEventArgs e);
  /// <summary>
  /// PhotoDataView.Value returns one wrapping its DrawCell, so a column can have the view draw the
  /// cell.
  /// </summary>
  public delegate void DataViewDrawCellHandler(DataViewColumn column, Graphics graphics, RectangleF bounds, bool highlight);

  public interface IDataViewSource
  {
    int Count { get; }
    object GetDataItem(int index);
    object GetCellItem(int index);
    object GetDragItem(int index);
    Rectangle GetCellRect(int index, Rectangle bounds);
  }

  public interface IToolTipSource
  {
    void AddToolTip(object id, Rectangle bounds);
  }
}
