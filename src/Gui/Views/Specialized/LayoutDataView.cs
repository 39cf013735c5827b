/*
 * Lists page layouts as drawn miniatures, optionally narrowed by a paper filter and by an exact
 * number of image rules, with a combo box choosing that number. InvalidateData rebuilds the data
 * list of Item pages whenever the layout list, the filter or the image limit changes, laying each
 * matching layout onto a fresh page sized for the filter. GetCellItem stores the cell index that
 * DrawCell then reads, so each draw relies on GetCellItem having been called for the same cell.
 * Dragging a cell yields a LayoutData wrapping the cell's source layout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Fenrinix.Core;
using Fenrinix.Core.Utils;

namespace Fenrinix.Gui.Views.Specialized {
  /// <summary>
  /// Wraps a layout for drag and drop; Convert returns the wrapped layout, or null for null or any
  /// other object.
  /// </summary>
  public class LayoutData {
    public readonly Layout Value;
    public static Layout Convert(object data)  {
      LayoutData layoutData = data as LayoutData;
      return((layoutData!=null)? layoutData.Value : null);
    }
    public LayoutData(Layout value)  {
      this.Value= value;
    }
  }

  // Specialization of data view for rendering layouts
  public class LayoutDataView: ToolDataView, IDataViewSource { 
  
    /// <summary>
    /// Shared by every instance and set once by the static constructor; DrawCell assigns it to each
    /// ImageField of a drawn page.
    /// </summary>
    public static Effect Effect;
    
    // Our layout classification class
    protected class Item: Page {
      /// <summary>
      /// The layout this page was built from; drags hand back this layout, not the page.
      /// </summary>
      public readonly Layout Layout;
      public Item(Layout pageLayout) {
        this.Layout= pageLayout;
      }
    }
    
    static LayoutDataView() {
      Effect = Effect.CreateStrokeEffect(Color.Gray, 3);
    }
    
    // Layouts and items
    protected Layouts            layoutList;    
    protected Document           document;
    /// <summary>
    /// The pages actually shown, in layout-list order; indexes from the data view refer to this
    /// list, not to layoutList.
    /// </summary>
    protected List<Item>         data;

    // has filter and filter paper
    protected bool                 hasFilterBox;
    /// <summary>
    /// Null means no paper restriction: GetCellRect and DrawCell then use the whole inset cell.
    /// </summary>
    protected Paper                filter;
    
    // Current cell index
    protected int index;
    
    // Image limit
    protected int imageLimit;

    // Slider data source
    protected PopUpScaleSliderDataSource sliderDataSource;
    
    // Create instance
    public LayoutDataView(): this(null) {
    }
    
    public LayoutDataView(PopUpScaleSliderDataSource dataSource) : base(null) {
      this.layoutList          = null;
      this.sliderDataSource    = dataSource;
      this.data                = new List<Item>();
      this.filter              = null;
      this.hasFilterBox        = false;
      this.index               = -1;
      // 0 shows layouts with any image rule count; any other value keeps only layouts with exactly
      // that many.
      this.imageLimit          = 0;
      
      this.DataSource          = this;
      this.Columns.Add(new DataViewColumn("Value"));
    }
    
    public ComboBox      FilterComboBox {
      get { 
        Control widget= this.HorizontalWidget;
        if(widget is Panel) {
          // We have an slider and a combo box
          Panel panel= widget as Panel;
          foreach(Control c in panel.Controls) {
            if(c is ComboBox) {
              return((ComboBox)c);
            }
          }
        }
        return((widget is ComboBox)? 
          (ComboBox)widget : null); }
    }
    
    public bool          HasFilterBox {
      get  {  return(hasFilterBox);  }
      set  {
        if(hasFilterBox!=value) {
          hasFilterBox= value;
          InvalidateFilterBox();
        }
      }
    }

    public int     Count {
      get  {  return(this.data.Count);  }
    }

    public Layouts    Layouts {
      get  {  return(this.layoutList);  }
      set  {
        // The box items do not depend on the list's contents, so InvalidateFilterBox only adds or
        // removes the box as the list becomes non-null or null.
        if(this.layoutList!=value)  {
          this.layoutList = value;
          InvalidateData();
          InvalidateFilterBox();
        }
      }
    }

    public Paper    Filter {
      get  {  return(this.filter);  }
      set  {
        // Object.Equals also handles null, so setting the same paper again, or null twice, does
        // not rebuild.
        if(!Object.Equals(this.filter, value))  {
          this.filter= value;
          InvalidateData();
        }
      }
    }
    
    public int    ImageLimit {
      get  {  return(this.imageLimit);  }
      set  {
        if(this.imageLimit!=value)  {
          this.imageLimit= value;
          InvalidateData();
        }
      }
    }

    public object    Value {
      get {  return(new DataViewDrawCellHandler(DrawCell));  }
    }
    
    public Rectangle GetCellRect(int index, Rectangle rect) {
      // With a filter paper, the rectangle narrows to the paper's layout rect for that page inside
      // the cell inset by 3 pixels; without a filter, or for an out-of-range index, the full rect
      // is returned.
      return((this.filter==null)||(index<0)||(index>=this.data.Count)? rect : 
        this.filter.GetLayoutRect(this.data[index], Rectangle.Inflate(rect, -3, -3)));
    }
    
    public object    GetCellItem(int index) {
      this.index= -1;
      if((index>=0)&&(index<this.data.Count))
        this.index= index;
      return((this.index>=0)? this : null);
    }
    
    public object    GetDataItem(int index) {
      return((this.data==null)||(index<0)||(index>=this.data.Count)? 
        null : this.data[index]);
    }
  
    public object    GetDragItem(int index) {
      if((index>=0)&&(index<this.data.Count))  {
        Item item= this.data[index];
        if(item!=null)  {
          return(new LayoutData(item.Layout));
        }
      }
      return(null);
    }
    
    // Invalidates data 
    protected void InvalidateData() {
      // The stored cell index belongs to the old list, so it is reset before the list is cleared.
      index= -1;
      this.data.Clear();
      
      if(this.layoutList!=null)  {
        foreach(Layout pageLayout in this.layoutList)  {
          // Check image rule count
          if((imageLimit==0)||(imageLimit==pageLayout.ImageRuleCount))  {
            // Reaching here means the image count passed: with imageLimit 2 only layouts with
            // ImageRuleCount 2 get this far, and with 0 all of them do. The layout must also match
            // the paper filter.
            if(pageLayout.Match(this.filter))  {
              // Install in the proper position
              Item item= new Item(pageLayout);
              // The new page is laid out at the size it reports for the current filter, the same
              // size DrawCell passes to BeginPage.
              pageLayout.Apply(item, 
                item.GetSize(this.filter));
              this.data.Add(item);
            }
          }
        }
      }

      // Update
      this.RefreshDataSource();
    }
    
    // Draws cell
    protected void DrawCell(DataViewColumn column, Graphics graphics, RectangleF bounds, bool highlight) {
      // Draw layout
      Page page= this.data[this.index];
      // data[index] is read without a range check, so GetCellItem must have set a valid index just
      // before.
      Device device= new BitmapDevice(graphics, 
        DeviceFlags.PaintBorder|DeviceFlags.PaintPlaceholdersWithoutMask, 
        bounds, null, null);
      // Inset by 3 pixels and, with a filter, narrowed by the same GetLayoutRect call that
      // GetCellRect uses, so the drawing matches the reported cell rectangle.
      Rectangle rect= Rectangle.Inflate(Rectangle.Round(bounds), -3, -3);
      if(this.filter!=null)
          rect= this.filter.GetLayoutRect(page, rect);
      // Background and border are drawn first so the page graphics paint on top of them.
      graphics.FillRectangle(DeviceBrushes.Background, rect);
      graphics.DrawRectangle(DevicePens.Border, rect);
      if(device.BeginPage(page.GetSize(this.filter), rect))  {
        foreach(Fenrinix.Core.Graphic graphic in page.Graphics)  {
          if(graphic is ImageField)  {
            // Set effect
            ImageField imageField=(ImageField)graphic;
            // Each image field in the miniature gets the shared gray stroke effect before it
            // paints; other graphics paint as they are.
            imageField.Effect= Effect;
            imageField.Paint(device);
          } else {
            graphic.Paint(device);
          }
        }
        device.EndPage();
        device.ShowMarks();
      }
    }

    // Invalidates filter box
    protected void InvalidateFilterBox() {
      // Check changes
      bool hasFilter= (hasFilterBox) && (this.layoutList!=null);
      ComboBox filterBox= this.FilterComboBox;
      // Acts only when the wanted presence (flag set and layouts present) differs from whether a
      // box is installed.
      if(hasFilter!=(filterBox!=null)) {
        // Create or delete filters box
        Control widget = null;
        if(filterBox==null) {
          // Create slider
          PopUpScaleSlider slider= (this.sliderDataSource==null)? 
            null : this.CreatePopUpScaleSlider(this.sliderDataSource);

          // Create filter box
          filterBox = new ComboBox();
          // Item i stands for image limit i: 0 is All, and 1 to 5 keep layouts with that many
          // image rules.
          filterBox.Items.Add(Localized.String["All.Filter"]);
          filterBox.Items.Add(Localized.String["1Images.Filter"]);
          filterBox.Items.Add(Localized.String["2Images.Filter"]);
          filterBox.Items.Add(Localized.String["3Images.Filter"]);
          filterBox.Items.Add(Localized.String["4Images.Filter"]);
          filterBox.Items.Add(Localized.String["5Images.Filter"]);
          // A limit of 0, or one outside 1 to 5, selects All; this runs before the handler is
          // attached, so it triggers no rebuild.
          filterBox.SelectedIndex= (imageLimit>0)&&(imageLimit<6)? imageLimit : 0;
          
          filterBox.FlatStyle = FlatStyle.Popup;
          filterBox.DropDownStyle = ComboBoxStyle.DropDownList;
          filterBox.IntegralHeight= false;
          filterBox.TabStop       = false;
          filterBox.Size = new Size(100, 16);          
          filterBox.SelectedIndexChanged += new EventHandler(OnFilterBoxSelectedIndexChanged);
          
          // Create panel
          if(slider != null) {
            Panel panel = new Panel();
            // The box starts at x 16, and its 100 width reaches the panel's 116 width, beside the
            // slider added first.
            filterBox.Location = new Point(16, 0);
            filterBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
            slider.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
            panel.SuspendLayout();
            panel.Size = new Size(116, 16);
            panel.Controls.Add(slider);
            panel.Controls.Add(filterBox);
            panel.ResumeLayout(false);
            widget = panel;
          }
          else {
            widget = filterBox;
          }
        } else {
          // Delete filters box
          filterBox.SelectedIndexChanged -= new EventHandler(OnFilterBoxSelectedIndexChanged);
        }
        
        // Install
        this.HorizontalWidget= widget;
      }
    }

    // Handel filter boxes selected index change
    protected void OnFilterBoxSelectedIndexChanged(object sender, EventArgs e) {
      ComboBox filterBox= sender as ComboBox;
      if((this.layoutList!=null)&&(filterBox!=null)) {
        // Set filter
        try  {
          // The field is written directly rather than through ImageLimit, so the rebuild below
          // always runs once, even when the value is unchanged.
          this.imageLimit= filterBox.SelectedIndex;
          InvalidateData();
          SelectedIndex = -1;
        }  catch(Exception exception)  {
          Log.Error(exception);
        }
      }
    }
  }
}
