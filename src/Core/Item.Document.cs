namespace Fenrinix.Core
{
  using Utils;

  public abstract partial class Item
  {
    private Document document;

    /// <summary> The document that holds the item. </summary>
    public virtual Document Document
    {
      get { return document; }
      set { document = value; }
    }

    /// <summary> The undo manager of the item's document. </summary>
    public virtual UndoManager UndoManager
    {
      get { return Document != null ? Document.UndoManager : null; }
    }
  }
}
