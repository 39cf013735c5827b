/*
 * Shows an order as rows: one per order item, then rows that GetLogicalItem maps to shipping,
 * express and discount, then a final row. The view is its own data source: the list calls
 * GetCellItem or GetDataItem, which store the row number in index, and then reads properties such
 * as OrderItemPrice, which answer for that row. So index must be set before any of them is read.
 * Setting Order or Products rebuilds the cached total from both. The button handlers change the
 * order and call Invalidate, whose Invalidated event makes OnOrderInvalidated recompute the total
 * and refresh the rows.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Fenrinix.Core;
using Fenrinix.Core.Net;
using Fenrinix.Gui.Dialogs;

namespace Fenrinix.Gui.Views.Specialized
{
  public class OrderDataView : DataView, IDataViewSource
  {
    /// <summary>
    /// Item locations starting with this prefix are gift cards. They get the gift image and text,
    /// and the preview and edit actions are neither shown nor handled for them.
    /// </summary>
    private const string GiftcardPrefix = "GC";

    #region Events
    /// <summary>
    /// Both events pass the clicked item's Location. They are not raised for gift cards, or for
    /// rows that carry no order item.
    /// </summary>
    public event OrderDataViewItemEditEventHandler OrderItemEdit;
    public event OrderDataViewItemEditEventHandler OrderItemPreview;
    #endregion

    public OrderDataView()
    {
      order = null;
      total = null;
      products = null;
      index = -1;

      // Properties
      this.AllowSelection = false;
      this.AlternateRowBackgrounds = true;
      // The view feeds itself: GetCellItem returns this, so each column's DataMember is read as a
      // property of this object for the current index.
      this.DataSource = this;
      this.DoubleBuffer = true;
      this.ShowColumns = true;
      this.ColumnHeight = 20;
      this.RowHeight = 52;
      this.ShowSummary = true;
      this.ShowToolTips = true;
      // Tooltips come from OrderItemToolTip, which returns null except on order item rows.
      this.ToolTipMember = "OrderItemToolTip";
      // Decides, cell by cell, whether a column is drawn on a row. The Tag values set below are
      // what OnCanDisplayColumn tests.
      this.CanDisplayColumn = new DataViewCanDisplayColumnHandler(this.OnCanDisplayColumn);

      // Columns
      this.Columns.Add(new DataViewColumn[]
      {
        new DataViewColumn((DataViewColumn column) =>
        {
          column.DataMember = "OrderItemImage";
          column.Width = 52;
          // Tag marks the column kind for OnCanDisplayColumn. It is the view for data columns, ""
          // for the preview and edit actions, and left null for the quantity buttons and delete.
          column.Tag = this;
          column.Merge = true;
        }),
        new DataViewColumn((DataViewColumn column) =>
        {
          column.HeaderText = Localized.String["OrderItemDescription.Info"];
          column.DataMember = "OrderItemDescription";
          column.Tag = this;
          column.Width = 0;
        }),
        new DataViewColumn((DataViewColumn column) =>
        {
          column.DataMember = "OrderItemQuantity";
          column.Width = 30;
          column.Merge = true;
          column.Tag = this;
        }),
        new DataViewImageColumn((DataViewImageColumn column) =>
        {
          column.Image = Localized.Image["Increase.Small"];
          column.Width = 16;
          column.Merge = true;
          column.Clicked += new DataViewEventHandler(this.OnOrderItemIncreaseQuantityButtonClicked);
        }),
        new DataViewImageColumn((DataViewImageColumn column) =>
        {
          column.HeaderText = Localized.String["OrderItemQuantity.Info"];
          column.Image = Localized.Image["Decrease.Small"];
          column.Width = 16;
          column.Clicked += new DataViewEventHandler(this.OnOrderItemDecreaseQuantityButtonClicked);
        }),
        new DataViewColumn((DataViewColumn column) =>
        {
          column.HeaderText = Localized.String["OrderItemPrice.Info"];
          column.DataMember = "OrderItemPrice";
          column.Tag = this;
          column.Width = 80;
        }),
        new DataViewImageColumn((DataViewImageColumn column) =>
        {
          column.Image = Localized.Image["Preview.Small"];
          column.Width = 18;
          column.Merge = true;
          column.Clicked += new DataViewEventHandler(this.OnOrderItemPreviewButtonClicked);
          column.Tag = "";
        }),
        new DataViewTextColumn((DataViewTextColumn column) =>
        {
          column.Text = Localized.String["OrderItemPreview.Action"];
          column.Width = 60;
          column.Merge = true;
          column.Clicked += new DataViewEventHandler(this.OnOrderItemPreviewButtonClicked);
          column.Tag = "";
        }),
        new DataViewImageColumn((DataViewImageColumn column) =>
        {
          column.Image = Localized.Image["Edit.Small"];
          column.Width = 18;
          column.Merge = true;
          column.Clicked += new DataViewEventHandler(this.OnOrderItemEditButtonClicked);
          column.Tag = "";
        }),
        new DataViewTextColumn((DataViewTextColumn column) =>
        {
          column.Text = Localized.String["OrderItemEdit.Action"];
          column.Width = 60;
          column.Merge = true;
          column.Clicked += new DataViewEventHandler(this.OnOrderItemEditButtonClicked);
          column.Tag = "";
        }),
        new DataViewImageColumn((DataViewImageColumn column) =>
        {
          column.Image = Localized.Image["Delete.Small"];
          column.Width = 18;
          column.Merge = true;
          column.Clicked += new DataViewEventHandler(this.OnOrderItemDeleteButtonClicked);
        }),
        new DataViewTextColumn((DataViewTextColumn column) =>
        {
          column.Text = Localized.String["OrderItemDelete.Action"];
          column.Width = 60;
          column.HeaderText = Localized.String["OrderItemActions.Info"];
          column.Clicked += new DataViewEventHandler(this.OnOrderItemDeleteButtonClicked);
        })
      });
    }

    #region Interface
    public Order Order
    {
      get { return order; }
      set
      {
        // Only a different instance rewires, so assigning the same order again neither adds a
        // second Invalidated handler nor refreshes.
        if (!object.ReferenceEquals(order, value))
        {
          if (order != null)
          {
            order.Invalidated -= this.OnOrderInvalidated;
          }
          order = value;
          // The old row position means nothing for the new order.
          index = -1;
          if (order != null)
          {
            order.Invalidated += this.OnOrderInvalidated;
          }
          // total stays null until both Order and Products are set. Until then Count is 0 and
          // every getter returns null.
          this.CalculateTotal();
          this.RefreshDataSource();
        }
      }
    }

    public WebProducts Products
    {
      get { return products; }
      set
      {
        // Products feed the price lookup in GetTotal, so a new instance needs the same
        // recalculation as a new order.
        if (!object.ReferenceEquals(products, value))
        {
          products = value;
          this.CalculateTotal();
          this.RefreshDataSource();
        }
      }
    }
    #endregion

    #region IDataViewSource interface
    public int Count
    {
      get
      {
        // Adds one extra row at the end to the logical rows. For example, LogicalCount 5 gives 6
        // rows.
        return total == null ? 0 : total.LogicalCount + 1;
      }
    }

    public Image OrderItemImage
    {
      get
      {
        if (total != null)
        {
          // Rows below total.Count are order items. Higher rows go through GetLogicalItem, and
          // kinds not listed there get no image.
          if (index >= 0 && index < total.Count)
          {
            Order.DataItem item = total[index].Context;
            switch (item.Attributes.Style)
            {
              case DocumentStyle.Photobook:
                return Localized.Image["Photobook.Medium"];
              case DocumentStyle.Photocalendar:
                return Localized.Image["Photocalendar.Medium"];
              case DocumentStyle.Postcard:
                return Localized.Image["Postcard.Medium"];
              case DocumentStyle.Poster:
              // All poster variants share one image.
              case DocumentStyle.PosterPaper:
              case DocumentStyle.PosterKapa5:
              case DocumentStyle.PosterKapa10:
              case DocumentStyle.PosterCanvas:
                return Localized.Image["Poster.Medium"];
              default:
                // Unknown styles show the gift image only when the location carries the gift card
                // prefix, otherwise no image.
                return item.Attributes.Location.StartsWith(GiftcardPrefix) ? Localized.Image["Gift.Medium"] : null;
            }
          }
          switch (total.GetLogicalItem(index))
          {
            case Order.Total.LogicalItem.ShippingCost:
              return Localized.Image["Transportation.Medium"];
            case Order.Total.LogicalItem.ExpressOrder:
              return Localized.Image["ExpressOrder.Medium"];
            case Order.Total.LogicalItem.Discount:
              return Localized.Image["Discount.Medium"];
          }
        }
        return null;
      }
    }

    public string OrderItemPrice
    {
      get
      {
        if (total != null)
        {
          if (index >= 0 && index < total.Count)
          {
            // Item rows show the unit price in the total's currency.
            return Localized.FractionToMoney(total[index].Unit, total.Currency);
          }
          switch (total.GetLogicalItem(index))
          {
            case Order.Total.LogicalItem.ShippingCost:
              return Localized.FractionToMoney(total.ShippingCost, total.Currency);
            case Order.Total.LogicalItem.ExpressOrder:
              return Localized.FractionToMoney(total.ExpressCost, total.Currency);
            case Order.Total.LogicalItem.Discount:
              return Localized.FractionToMoney(total.Discount, total.Currency);
            default:
              // Any row not matched above, including the final one, shows the order's total price.
              return Localized.FractionToMoney(total.Price, total.Currency);
          }
        }
        return null;
      }
    }

    public string OrderItemDescription
    {
      get
      {
        if (total != null)
        {
          if (index >= 0 && index < total.Count)
          {
            Order.DataItem item = total[index].Context;
            string text = item.Attributes.Name + " - ";
            switch (item.Attributes.Style)
            {
              case DocumentStyle.Photobook:
                // GetProductName falls back to the BaseID when no localized product name exists.
                text += GetProductName(item);
                text += string.Format(", {0} {1}, {2}", item.Attributes.PageCount, Localized.String["page.Unit"],
                  Preferences.UI.FindTitle(item.Attributes.Paper, item.Attributes.Cover));
                break;
              case DocumentStyle.Photocalendar:
                text += GetProductName(item);
                // A calendar is counted as two pages per month, so 24 pages read as 12 months. The
                // paper title is looked up as laminated, whatever cover the item has.
                text += string.Format(", {0} {1}, {2}", item.Attributes.PageCount / 2, Localized.String["months.Unit"],
                  Preferences.UI.FindTitle(item.Attributes.Paper, DocumentCover.Laminated));
                break;
              case DocumentStyle.Postcard:
              case DocumentStyle.Poster:
              case DocumentStyle.PosterPaper:
              case DocumentStyle.PosterKapa5:
              case DocumentStyle.PosterKapa10:
              case DocumentStyle.PosterCanvas:
                text += GetProductName(item);
                text += string.Format(", {0}", Localized.Paper(item.Attributes.Paper));
                break;
              default:
                if (item.Attributes.Location.StartsWith(GiftcardPrefix))
                {
                  // A gift card replaces the whole text, dropping the item name and the dash.
                  text = Localized.String["Giftcard.Info"];
                }
                else
                {
                  text += Localized.String["DocumentTypeUndefined.Info"];
                }
                break;
            }
            // Any non-zero validation result adds a second line that names the warnings.
            if (item.Attributes.ValidationResult != 0)
            {
              text += "\n" + string.Format(Localized.String["DocumentContainsWarning.Info"],
                Localized.DocumentWarnings(item.Attributes.ValidationResult));
            }
            return text;
          }
          switch (total.GetLogicalItem(index))
          {
            case Order.Total.LogicalItem.ShippingCost:
              return Localized.String["Transportation.Info"];
            case Order.Total.LogicalItem.ExpressOrder:
              return Localized.String["ExpressOrder.Info"];
            case Order.Total.LogicalItem.Discount:
              // The label format receives the discount percentage as its argument.
              return string.Format(Localized.String["Discount.Info"], total.DiscountPercentage);
          }
        }
        return null;
      }
    }

    public string OrderItemToolTip
    {
      get
      {
        // Only order item rows have a file location to show.
        if (total != null && index >= 0 && index < total.Count)
        {
          return string.Format(Localized.String["FileLocation.Info"], total[index].Context.Attributes.Location);
        }
        return null;
      }
    }

    public string OrderItemQuantity
    {
      get
      {
        if (total != null)
        {
          if (index >= 0 && index < total.Count)
          {
            return total[index].Context.Quantity.ToString();
          }
          // Shipping, express and discount rows show no quantity.
          if (total.GetLogicalItem(index) != Order.Total.LogicalItem.OutOfRange)
          {
            return null;
          }
          // Past the logical items, this column carries the sum label. At exactly total.Count it
          // also needs a zero shipping cost. For example, with total.Count 3, index 3 shows the
          // label only if ShippingCost is 0, while index 4 always does.
          if (index > total.Count || (index == total.Count && total.ShippingCost == 0))
          {
            return Localized.String["TotalSum.Info"];
          }
        }
        return null;
      }
    }

    public Rectangle GetCellRect(int index, Rectangle rect)
    {
      return rect;
    }

    public object GetCellItem(int index)
    {
      // Stores the row for the property getters that follow. Every cell of the row is read through
      // this same object.
      this.index = index;
      return this;
    }

    public object GetDataItem(int index)
    {
      // Also moves index. Click handlers get the order item, or null for logical rows, and they
      // ignore null.
      this.index = index;
      return total == null || index < 0 || index >= total.Count ? null : total[index];
    }

    public object GetDragItem(int index)
    {
      return null;
    }
    #endregion

    #region Handle events
    protected bool OnCanDisplayColumn(DataViewColumn column, int rowIndex)
    {
      // Gift card rows lose the preview and edit columns, whose Tag is "". Otherwise data columns
      // (Tag set to the view) always show, while action columns show only on order item rows.
      // Summary rows therefore keep just image, text, quantity and price.
      Order.Total.DataItem item = rowIndex < total.Count ? total[rowIndex] : null;
      if (item != null && item.Context.Attributes.Location.StartsWith(GiftcardPrefix) && object.Equals(column.Tag, ""))
      {
        return false;
      }
      return (column.Tag != null && !object.Equals(column.Tag, "")) || total == null || rowIndex < total.Count;
    }

    protected void OnOrderItemEditButtonClicked(object sender, DataViewEventArgs e)
    {
      Order.Total.DataItem item = e.DataItem as Order.Total.DataItem;
      // Copying the delegate first means the null check and the call see the same subscribers.
      OrderDataViewItemEditEventHandler handler = OrderItemEdit;
      if (item != null && handler != null && !item.Context.Attributes.Location.StartsWith(GiftcardPrefix))
      {
        handler(this, item.Context.Attributes.Location);
      }
    }

    protected void OnOrderItemPreviewButtonClicked(object sender, DataViewEventArgs e)
    {
      Order.Total.DataItem item = e.DataItem as Order.Total.DataItem;
      OrderDataViewItemEditEventHandler handler = OrderItemPreview;
      if (item != null && handler != null && !item.Context.Attributes.Location.StartsWith(GiftcardPrefix))
      {
        handler(this, item.Context.Attributes.Location);
      }
    }

    protected void OnOrderItemDeleteButtonClicked(object sender, DataViewEventArgs e)
    {
      Order.Total.DataItem item = e.DataItem as Order.Total.DataItem;
      // Asks for confirmation first. The order is invalidated only when Remove reports success,
      // and the rows are then rebuilt through OnOrderInvalidated.
      if (item != null && order != null)
      {
        DialogResult result = AlertDialog.Show(
          string.Format(Localized.String["ConfirmOrderItemDeleteDialog.Message"], item.Context.Attributes.Name),
          Localized.String["ConfirmOrderItemDeleteDialog.Title"],
          MessageBoxButtons.YesNo, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
        if (result == DialogResult.Yes && order.Remove(item.Context))
        {
          order.Invalidate();
        }
      }
    }

    protected void OnOrderItemIncreaseQuantityButtonClicked(object sender, DataViewEventArgs e)
    {
      Order.Total.DataItem item = e.DataItem as Order.Total.DataItem;
      if (item != null && order != null)
      {
        // Invalidate raises Invalidated, so OnOrderInvalidated recomputes prices and redraws.
        item.Context.Quantity++;
        order.Invalidate();
      }
    }

    protected void OnOrderItemDecreaseQuantityButtonClicked(object sender, DataViewEventArgs e)
    {
      Order.Total.DataItem item = e.DataItem as Order.Total.DataItem;
      if (item != null && order != null)
      {
        // The quantity never drops below 1 here. At 1, decrease becomes the delete path with its
        // confirmation, so declining keeps the quantity at 1.
        if (item.Context.Quantity > 1)
        {
          item.Context.Quantity--;
          order.Invalidate();
        }
        else
        {
          this.OnOrderItemDeleteButtonClicked(sender, e);
        }
      }
    }

    protected void OnOrderInvalidated(object sender, EventArgs e)
    {
      // Recomputes from the current order and products, the same way as when they are assigned.
      this.CalculateTotal();
      this.RefreshDataSource();
    }

    protected override void Dispose(bool disposing)
    {
      // Detaches from the order so its Invalidated event no longer calls into a disposed view.
      if (order != null)
      {
        order.Invalidated -= this.OnOrderInvalidated;
      }
      base.Dispose(disposing);
    }
    #endregion

    #region Helper methods
    private static string GetProductName(Order.DataItem item)
    {
      // Looks up "<BaseID>.Product". When the lookup gives back the key unchanged, the raw BaseID
      // is shown: BaseID "A5" without an entry reads as "A5".
      string key = string.Format("{0}.Product", item.BaseID);
      string name = Localized.String[key];
      return key.Equals(name) ? item.BaseID : name;
    }

    private void CalculateTotal()
    {
      // Needs both inputs. Otherwise total is null and the view shows nothing.
      total = order != null && products != null ? order.GetTotal(products) : null;
    }
    #endregion

    #region Implementation
    /// <summary>
    /// Rows and prices derived from order and products. They are replaced by CalculateTotal, never
    /// edited here.
    /// </summary>
    protected Order.Total total;
    protected Order order;
    protected WebProducts products;
    /// <summary>
    /// The row the property getters answer for. It is set by GetCellItem and GetDataItem, and reset
    /// to -1 on a new order.
    /// </summary>
    protected int index;
    #endregion
  }
}
