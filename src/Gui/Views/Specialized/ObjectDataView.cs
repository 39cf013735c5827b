/*
 * Shows an array of graphics as icon cells with a localized type caption, and lets a cell be
 * dragged out as ObjectData. The icon column reads the Value member for a draw handler and the
 * Label member for the caption. Label and DrawCell both use the index stored by the preceding
 * GetCellItem or GetDragItem call. DrawCell resizes the graphic to fit a square page and paints it
 * through a bitmap device, then outlines the square.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Fenrinix.Core;

namespace Fenrinix.Gui.Views.Specialized {
  // Represents object data
  public class ObjectData {
    /// <summary>
    /// The wrapped graphic; Convert returns it, or null for null or any other object type.
    /// </summary>
    public readonly Graphic Value;
    public static Graphic Convert(object data)  {
      ObjectData objectData = data as ObjectData;
      return((objectData!=null)? objectData.Value : null);
    }
    public ObjectData(Graphic value)  {
      this.Value= value;
    }
  }
  
  // Specialization of data view for rendering object
  public class ObjectDataView: ToolDataView, IDataViewSource { 
  
    // The object list
    protected Graphic[]      graphics;
    
    // The currently rendering object
    protected int index;
    
    // Create instance
    public ObjectDataView() : this(null) {
    }
    
    public ObjectDataView(PopUpScaleSliderDataSource dataSource) :
      base(dataSource)
    {
      this.graphics= null;
      this.index= -1;

      this.DataSource= this;
      // The icon column takes its drawing from Value and its caption from Label.
      this.Columns.Add(new DataViewIconColumn(delegate(DataViewIconColumn column) {
        column.DataMember= "Value";
        column.LabelMember= "Label";
      }));
    }
    
    public Rectangle GetCellRect(int index, Rectangle rect) {
      return(rect);
    }
    
    public object    GetCellItem(int index) {
      this.index= -1;
      if((this.graphics!=null)&&(index>=0)&&(index<this.graphics.Length))
        this.index= index;
      return((this.index>=0)? this : null);
    }
    
    public object    GetDataItem(int index) {
      return((this.graphics!=null)&&(index>=0)&&(index<this.graphics.Length)?
        this.graphics[index] : null);
    }
    
    public object    GetDragItem(int index) {
      if((this.graphics!=null)&&(index>=0)&&(index<this.graphics.Length)) {
        // A drag also sets the current index, so Label and DrawCell then refer to the dragged
        // graphic.
        this.index= index;
        return(new ObjectData(this.graphics[index]));
      }
      return(null);
    }
  
    public int         Count {
      get  {  return((graphics!=null)? graphics.Length : 0);  }
    }

    public Graphic[]  Graphics {
      get  {  return(this.graphics);  }
      set {
        // A new array invalidates the stored index and the selection, so both are reset after the
        // refresh.
        if(this.graphics!=value) {
          this.graphics= value;
          this.index= -1;
          this.RefreshDataSource();
          SelectedIndex = -1;
        }
      }
    }
    
    public string      Label {
      get {
        if((graphics!=null)&&(index>=0)&&(index<graphics.Length))  {
          Graphic graphic= this.graphics[index];
          // Only these three field types get a caption; any other graphic gives null.
          if(graphic is ImageField) {
            return(Localized.String["ImageField.Info"]);
          }  else  if(graphic is TextField) {
            return(Localized.String["TextField.Info"]);
          }  else  if(graphic is CalendarField) {
            return(Localized.String["CalendarField.Info"]);
          }
        }
        return(null);
      }
    }

    public object    Value {
      get {  return(new DataViewDrawCellHandler(DrawCell));  }
    }
    
    // Draws cell
    protected void DrawCell(DataViewColumn column, Graphics graphics, RectangleF bounds, bool highlight) {
      // Deflate cell
      bounds.Inflate(-3, -3);
      
      // Get square bounds
      RectangleF cellBounds= Rectangle.Round(Fenrinix.Core.Utils.Geometry.AlignAndFitRectangle(
        bounds, ContentAlignment.MiddleCenter, new Size((int)bounds.Width, 
          (int)bounds.Width)));

      // Get visible item
      if((this.graphics!=null)&&(this.index>=0)&&(index<this.graphics.Length)) {
        // Get graphic
        Device device= new BitmapDevice(graphics,
          DeviceFlags.PaintHints|DeviceFlags.PaintPlaceholders, bounds, null, null);
        // Inside DrawCell, graphics is the Graphics parameter and this.graphics is the array; the
        // device above draws on the parameter.
        Graphic graphic= this.graphics[this.index];

        // Draw graphic at a reasonable size
        graphic.Bounds= new RectangleF(2, 2, cellBounds.Size.Width-4, cellBounds.Size.Height-4);
        // The stored graphic's Bounds are overwritten with the page size minus a 2-pixel margin,
        // so a 100 by 100 square gives (2, 2, 96, 96). The page of that square's size is then
        // mapped into the square inset by 5 pixels.
        if(device.BeginPage(cellBounds.Size, 
          RectangleF.Inflate(cellBounds, -5, -5)))
        {
          graphic.Paint(device);
          device.EndPage();
          device.ShowMarks();
        }
        // Draw border
        graphics.DrawRectangle(new Pen(SystemColors.ActiveBorder, 1),
          cellBounds.X, cellBounds.Y, 
          cellBounds.Width, cellBounds.Height);
      }
    }
  }
}
