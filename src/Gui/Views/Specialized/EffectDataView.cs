/*
 * Shows a list of effects as tiles, each drawn by painting a sample ImageField with that effect.
 * It can also host a combo box, optionally beside a pop-up scale slider, that sets the effect
 * list's filter. For each cell the data view calls GetCellItem, which stores the cell index in the
 * shared index field; Label and the DrawCell handler handed out by Value then read that field, so
 * drawing depends on GetCellItem having run for the same cell. The filters array, the combo box
 * items and effectList.Filter stay index-aligned, and two handlers keep the box and the list in
 * step in both directions.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Fenrinix.Core;
using Fenrinix.Core.Utils;

namespace Fenrinix.Gui.Views.Specialized {
  public class EffectDataView: ToolDataView, IDataViewSource {
    
    /// <summary>
    /// Null means no effects: Count is 0, every index lookup returns null and DrawCell paints
    /// nothing.
    /// </summary>
    protected Effects     effectList;       // Effect list
    /// <summary>
    /// Cell index set by GetCellItem and read by Label and DrawCell; -1 means no valid cell.
    /// </summary>
    protected int         index;            // Drawing effect index
    protected bool        hasFilterBox;     // Has filter box
    protected ImageField  Graphic;          // Graphic
    /// <summary>
    /// Snapshot of effectList.Filters taken when the combo box is built, so box item i stands for
    /// filters[i]; null while no box exists.
    /// </summary>
    protected string[]    filters;          // Box filters
    
    /// <summary>
    /// When null, the filter box is installed on its own, without a slider panel.
    /// </summary>
    protected PopUpScaleSliderDataSource   sliderDataSource;
    
    // Create instance
    public EffectDataView() : this(null) {
    }
    
    public EffectDataView(PopUpScaleSliderDataSource dataSource) : base(null) {
      this.effectList  = null;
      this.index       = -1;
      this.hasFilterBox= false;
      this.Graphic     = new ImageField();
      
      // The view is its own data source, so the data view calls back into the IDataViewSource
      // members below.
      this.DataSource     = this;
      this.sliderDataSource = dataSource;
      
      // The single column is named Value, the property that hands out the DrawCell handler.
      this.Columns.Add(new DataViewColumn("Value"));

      // Lighten the background of the tiles
      this.BackColor = ControlPaint.LightLight(
        ControlPaint.LightLight(SystemColors.InactiveCaption));
    }

    /// <summary>
    /// Finds the combo box whether HorizontalWidget is the box itself or a panel holding slider and
    /// box; returns null when no box is installed, which InvalidateFilterBox uses to tell whether
    /// one exists.
    /// </summary>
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
    
    public bool        HasFilterBox {
      get  {  return(hasFilterBox);  }
      set  {
        // Only a real change adds or removes the widget.
        if(hasFilterBox!=value) {
          hasFilterBox= value;
          InvalidateFilterBox();
        }
      }
    }

    public int         Count {
      get  {  return((effectList!=null)? effectList.Count : 0);  }
    }

    public Effects     Effects {
      get  {  return(effectList);  }
      set  {
        if(this.effectList!=value)  {
          if(this.effectList!=null)  {
            this.effectList.FilterChanged-= new EventHandler(OnFilterChanged);
            // Drop the box built from the old list's filters
            bool shown= this.hasFilterBox;
            this.hasFilterBox= false;
            InvalidateFilterBox();
            this.hasFilterBox= shown;
          }
          this.effectList= value;  
          if(this.effectList!=null)  {
            this.effectList.FilterChanged+= new EventHandler(OnFilterChanged);
          }
          
          // The stored cell index and the selection refer to the old list, so both are reset
          // around the refresh.
          this.index= -1;
          this.RefreshDataSource();
          // Builds a box from the new list's filters when HasFilterBox is set and the list is
          // non-null.
          InvalidateFilterBox();
          SelectedIndex= -1;
        }
      }
    }
    
    public string      Label {
      get {  
        if((effectList!=null)&&(index>=0)&&(index<effectList.Count))  {
          Effect effect= this.effectList[index];
          // A null entry in the list is labelled with Clear.Info; any other effect uses its Name
          // plus .Effect as the localization key.
          return((effect!=null)? 
            Localized.String[effect.Name+".Effect"] : 
            Localized.String["Clear.Info"]);
        }
        return(null);
      }
    }
    
    public object      Value {
      // Each call returns a handler bound to this view, so the cell it draws is whatever the
      // shared index field holds at that moment.
      get {  return(new DataViewDrawCellHandler(DrawCell));  }
    }
    
    public Rectangle GetCellRect(int index, Rectangle rect) {
      return(rect);
    }
    
    /// <summary>
    /// Stores the index for the following DrawCell or Label call and returns the view itself as the
    /// cell item; an out-of-range index gives -1 and null.
    /// </summary>
    public object    GetCellItem(int index) {
      this.index= -1;
      if((this.effectList!=null)&&(index>=0)&&(index<this.effectList.Count))
        this.index= index;
      return((this.index>=0)? this : null);
    }
    
    public object    GetDataItem(int index) {
      return((effectList!=null)&&(index>=0)&&(index<effectList.Count)?
        effectList[index] : null);
    }
    
    /// <summary>
    /// A drag carries the effect wrapped in EffectData, including a null entry.
    /// </summary>
    public object    GetDragItem(int index) {
      if((effectList!=null)&&(index>=0)&&(index<effectList.Count)) {
        Effect effect= effectList[index];
        return(new EffectData(effect));
      }
      return(null);
    }
    
    // Draws cell
    protected void DrawCell(DataViewColumn column, Graphics graphics, RectangleF bounds, bool highlight) {

      // A square whose side is the cell width, fitted and centered in the cell bounds and rounded
      // to whole pixels.
      RectangleF cellBounds= Rectangle.Round(Geometry.AlignAndFitRectangle(
        bounds, ContentAlignment.MiddleCenter, new Size((int)bounds.Width, 
          (int)bounds.Width)));

      if((effectList!=null)&&(index>=0)&&(index<effectList.Count)) {
        Effect effect= this.effectList[index];
        // Corner-style effects use a small 64 by 64 page, all others a 250 by 250 page.
        bool   smallStyle= (effect!=null) && 
          (effect.ViewStyle==EffectViewStyle.Corner);

        // Tile
        RectangleF tile = new RectangleF(
          0,
          0,
          smallStyle ? 64 : 250,
          smallStyle ? 64 : 250
        );

        // Create a device
        Device device= new BitmapDevice(
          graphics,
          DeviceFlags.PaintPlaceholdersWithoutMask,
          bounds,
          null,
          null);

        // Draw a sample
        Graphic.Effect = effect;
        // Corner style offsets the sample by a quarter tile: 64 * 0.25 = 16 gives (16, 16, 64,
        // 64), so the sample reaches past the page's lower right edge. Other effects are inset by
        // 50 on each side, giving (50, 50, 150, 150) in the 250 page.
        Graphic.Bounds = smallStyle ? 
          new RectangleF(
            tile.Width  * 0.25f,
            tile.Height * 0.25f,
            tile.Width, 
            tile.Height
          ) : 
          RectangleF.Inflate(tile, -50, -50);
        // The tile-sized page is mapped into the square inset by 5 pixels; nothing is painted when
        // BeginPage returns false.
        if(device.BeginPage(tile.Size, RectangleF.Inflate(cellBounds, -5, -5)))
        {
          Graphic.Paint(device);
          device.EndPage();
          device.ShowMarks();
        }
      }
    }
    
    // Invalidates filter box
    protected void InvalidateFilterBox() {
      // Check for changes
      bool hasFilter= (this.hasFilterBox) && (this.effectList!=null);
      // Acts only when the wanted state (flag set and list present) differs from whether a box is
      // installed, so repeated calls do nothing.
      ComboBox filterBox= this.FilterComboBox;
      if(hasFilter!=(filterBox!=null)) {
        // Create or delete 
        Control widget = null;
        
        if(filterBox==null) {
          PopUpScaleSlider slider= (this.sliderDataSource==null)? 
            null : this.CreatePopUpScaleSlider(this.sliderDataSource);

          // Create filter box
          filterBox= new ComboBox();
          // Captured here so later lookups use the same order as the box items.
          this.filters= this.effectList.Filters;  
          foreach(string filter in this.filters) {
            if(filter!=null) {
              // When the localization lookup returns the key itself, the raw filter name is shown
              // instead; a null filter becomes the All entry.
              string key = filter+".Filter";
              string text = Localized.String[key];
              filterBox.Items.Add(
                  (!String.Equals(key, text)) 
                  ? text 
                  : filter);
            } else {
              filterBox.Items.Add(Localized.String["All.Filter"]);
            }
            // Selects the item matching the list's current filter; this runs before the change
            // handler is attached, so the initial selection is not written back to the list.
            if(String.Equals(this.effectList.Filter, filter))
              filterBox.SelectedIndex= filterBox.Items.Count-1;
          }
          filterBox.FlatStyle = FlatStyle.Popup;
          filterBox.DropDownStyle = ComboBoxStyle.DropDownList;          
          filterBox.IntegralHeight= false;
          filterBox.TabStop      = false;
          filterBox.Size = new Size(100, 16);
          filterBox.SelectedIndexChanged += new EventHandler(
            OnFilterBoxSelectedIndexChanged);
            
          // Create panel
          if(slider!=null) {
            Panel panel = new Panel();
            // The box starts at x 16, and its 100 width reaches the panel's 116 width; the slider
            // is added first and keeps its default location.
            filterBox.Location = new Point(16, 0);
            filterBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
            slider.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
            panel.SuspendLayout();
            panel.Size = new Size(116, 16);
            panel.Controls.Add(slider);
            panel.Controls.Add(filterBox);
            panel.ResumeLayout(false);
            widget= panel;                        
          } else {
            widget= filterBox;
          }
        } else {
          // Delete filters box
          filterBox.SelectedIndexChanged -= new EventHandler(OnFilterBoxSelectedIndexChanged);
          // While filters is null both handlers return without acting; HorizontalWidget is then
          // set to the null widget, which removes the box.
          this.filters= null;
        }
        
        // Install
        this.HorizontalWidget= widget;
      }
    }
    
    // Handle effect's filter change notification
    protected void OnFilterChanged(object sender, EventArgs e) {
      ComboBox filterBox = this.FilterComboBox;
      if((effectList!=null)&&(filterBox!=null)&&(filters!=null))  {      
        // Find filter index
        if(effectList.Filter==null) {
          // Item 0 is the All entry. For a non-null filter, the box item with the same index as
          // the matching filters entry is selected, and nothing is selected when no entry matches.
          filterBox.SelectedIndex= 0;
        } else {
          for(int i= 0; i < filters.Length; i++)  {
            if(String.Equals(filters[i], effectList.Filter))  {
              try  {  
                // Setting SelectedIndex raises OnFilterBoxSelectedIndexChanged, which writes the
                // same filter back to the list.
                filterBox.SelectedIndex= i;  
              }  catch(Exception exception)  {
                Log.Error(exception);
              }
              break;
            }
          }
        }
        
        // Invalidate and reset index
        this.RefreshDataSource();
        SelectedIndex = -1;
      }
    }
    
    // Handel filter boxes selected index change
    protected void OnFilterBoxSelectedIndexChanged(object sender, EventArgs e) {
      ComboBox filterBox= sender as ComboBox;
      if((effectList!=null)&&(filterBox!=null)&&(filters!=null))  {
        // Set filter          
        this.effectList.FilterChanged-= new EventHandler(
          OnFilterChanged);
        // FilterChanged was unhooked just above, so the list's notification does not come back
        // into OnFilterChanged and set the box again. It is hooked back after the try, even when
        // setting the filter fails.
        try  {
          // Item 0 always clears the filter; any other item i selects filters[i].
          this.effectList.Filter= (filterBox.SelectedIndex==0)? 
            null : filters[filterBox.SelectedIndex];	
          this.RefreshDataSource();
          SelectedIndex = -1;
        }  catch(Exception exception)  {
          Log.Error(exception);
        }
        this.effectList.FilterChanged+= new EventHandler(
          OnFilterChanged);
      }
    }
  } 
}
