/*
 * Handler for editing an OrderDataView item, given the view and a location.
 */
namespace Fenrinix.Gui.Views.Specialized
{
  public delegate void OrderDataViewItemEditEventHandler(OrderDataView sender, string location);
}
