using System;
using System.IO;
using System.Xml;

namespace Fenrinix.Core
{
  using Utils;

  #region Item

  /// <summary> Represents an item. </summary>
  public abstract partial class Item
  {
    public ItemFlags Flags;

    static public bool Test(Item item)
    {
      if (item == null || item.Document == null) return false;
      return true;
    }

    static public bool Test(Item item, ItemFlags flags)
    {
      // Every bit in flags must be set, so ItemFlags.None reduces this to the document check.
      if (item == null || item.Document == null || (item.Flags & flags) != flags) return false;
      return true;
    }

    static public bool TestEditable(Item item)
    {
      if (item == null || item.Document == null || !item.Editable) return false;
      return true;
    }

    static public bool TestTransformable(Item item)
    {
      if (item == null || item.Document == null || !item.Transformable) return false;
      return true;
    }

    /// <summary>
    /// File.Replace needs an existing destination, so a missing one is simply moved into place.
    /// With ignoreMetadataErrors set, failures to merge attributes do not abort the replace.
    /// </summary>
    static public void Replace(string sourceFileName, string destinationFileName, string destinationBackupFileName)
    {
      if (File.Exists(destinationFileName))
      {
        try
        {
          File.Replace(sourceFileName, destinationFileName, destinationBackupFileName, true);
        }
        catch (Exception ex)
        {
          // If Replace fails, the old file is copied to the backup before it is deleted, so its
          // content survives a failed move. Between the delete and the move, no file exists at the
          // destination.
          Log.Warning(ex);
          if (File.Exists(destinationFileName))
          {
            if (destinationBackupFileName != null)
              File.Copy(destinationFileName, destinationBackupFileName, true);
            File.Delete(destinationFileName);
          }
          File.Move(sourceFileName, destinationFileName);
        }
      }
      else
      {
        File.Move(sourceFileName, destinationFileName);
      }
    }


    public Item()
    {
      this.Flags = ItemFlags.None;
    }

    public Item(Item template)
    {
      // template must not be null, and only its flags are copied.
      this.Flags = template.Flags;
    }

    /// <summary>Invalidates the item.</summary>
    public virtual void Invalidate()
    {
    }


    /// <summary>Gets or sets whether the item is enabled.</summary>
    /// <remarks>Disabled items are not rendered and can't be affected by user input.</remarks>
    public bool Enabled
    {
      // Stored inverted: a clear Disabled bit means enabled, so new items start enabled.
      get { return (Flags & ItemFlags.Disabled) == 0; }
      // Setters compare first, so SetFlags runs only on a real change.
      set { if (Enabled != value) SetFlags(ItemFlags.Disabled, !value); }
    }

    /// <summary>Gets or sets whether the item is fixed.</summary>
    public bool Fixed
    {
      get { return ((Flags & ItemFlags.Fixed) != 0); }
      set { if (Fixed != value) SetFlags(ItemFlags.Fixed, value); }
    }

    /// <summary>Gets or sets whether the item is hidden.</summary>
    /// <remarks>Hidden items are not rendered but can still be affected by user input.</remarks>
    public bool Hidden
    {
      get { return ((Flags & ItemFlags.Hidden) != 0); }
      set { if (Hidden != value) SetFlags(ItemFlags.Hidden, value); }
    }

    /// <summary>Gets or sets whether the item is locked.</summary>
    /// <remarks>Locked items are rendered however they can't be affected by user input.</remarks>
    public bool Locked
    {
      get { return ((Flags & ItemFlags.Locked) != 0); }
      set { if (Locked != value) SetFlags(ItemFlags.Locked, value); }
    }

    /// <summary>Gets whether the item is editable.</summary>
    /// <remarks>Editable items can be modified by the user at runtime.</remarks>
    public bool Editable { get { return ((Flags & (ItemFlags.Disabled | ItemFlags.Locked)) == 0); } }

    /// <summary>Gets whether the item is transformable.</summary>
    /// <remarks>Transformable items can be affected by context bar.</remarks>
    public bool Transformable { get { return ((Flags & (ItemFlags.Disabled | ItemFlags.Locked | ItemFlags.Fixed)) == 0); } }

    /// <summary>Called when it's have been added to a document.</summary>
    public virtual void OnAddedToDocument(Document document)
    {
    }

    /// <summary>Called when it's have been removed from a document.</summary>
    public virtual void OnRemovedFromDocument(Document document)
    {
    }

    /// <summary>Invokes the undo manager.</summary>
    protected void RegisterUndo(string name, bool continous, object argument)
    {
      // NoUndo suppresses recording even when a manager exists. The argument is wrapped in a
      // one-element array, and this item is the target.
      UndoManager manager = (Flags & ItemFlags.NoUndo) != 0 ? null : UndoManager;
      if (manager != null && manager.Enabled)
        manager.Invoke(continous, this, name, new object[] { argument });
    }

    /// <summary>Invokes the undo manager.</summary>
    protected void RegisterUndo(object target, string name, params object[] arguments)
    {
      RegisterUndo(false, target, name, arguments);
    }

    /// <summary>Invokes the undo manager.</summary>
    protected void RegisterUndo(bool continous, object target, string name, object[] arguments)
    {
      // Only NoUndo suppresses the call here. Unlike the overload taking a single argument,
      // manager.Enabled is not consulted.
      UndoManager manager = (Flags & ItemFlags.NoUndo) != 0 ? null : UndoManager;
      if (manager != null)
        manager.Invoke(continous, target, name, arguments);
    }

    /// <summary>Disposes the instance.</summary>
    protected virtual void Dispose(bool disposing) {}

    /// <summary>Sets changed bit.</summary>
    public void SetFlags(ItemFlags flags, bool value)
    {
      // Clearing masks with All ^ flags, so any bit outside All is cleared as well.
      if (value) Flags |= flags;
      else Flags &= ItemFlags.All ^ flags;
    }

    /// <summary>Initializes the content from given XML element.</summary>
    protected virtual void FromXml(XmlReader reader)
    {
      // A missing attribute leaves Flags as they were. A present attribute resets Flags to None
      // and then ORs in each name, silently skipping names Enum.Parse rejects.
      string value = reader.GetAttribute("flags");
      if (value != null)
      {
        string[] split = value.Split(',');
        Flags = ItemFlags.None;
        foreach (string s in split)
          try { Flags |= (ItemFlags)Enum.Parse(typeof(ItemFlags), s); }
          catch (Exception)
          { }
      }
    }

    /// <summary>Converts class to XML.</summary>
    public virtual void ToXml(XmlWriter writer)
    {
      // Nothing is written for None, and FromXml reads that back by leaving the current flags
      // unchanged. Members are written in enum value order, and only those Converter.IsBase2
      // accepts.
      if (Flags != ItemFlags.None)
      {
        string value = "";
        foreach (ItemFlags flag in (ItemFlags[])Enum.GetValues(typeof(ItemFlags)))
          if ((Flags & flag) == flag && Converter.IsBase2((int)flag))
          {
            if (value.Length > 0) value += ",";
            value += flag.ToString();
          }
        if (value.Length > 0)
          writer.WriteAttributeString("flags", value);
      }
    }
  }

  #endregion
}
