using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using ICSharpCode.SharpZipLib.Zip;

namespace Fenrinix.Core.Utils
{
  /// <summary>
  /// This class provides a service that optimizes the size of PTE documents.
  /// </summary>
  public class Optimizer
  {
    #region Reduce PTE size

    public static bool Run(string inLocation, string outLocation)
    {
      return false;
    }

    /// <summary>
    /// Groups the image fields that show one photo with an equal clamped PhotoBox.
    /// </summary>
    protected class Bucket
    {
      public readonly PhotoBox PhotoBox;
      public readonly List<ImageField> Items;

      public Bucket(PhotoBox photoBox)
      {
        PhotoBox = photoBox;
        Items = new List<ImageField>();
      }
    }

    #endregion

    /// <summary>
    /// The document to optimize.
    /// </summary>
    public readonly Document Document;

    /// <summary>
    /// Get and set Dpi.
    /// </summary>
    public float Dpi;

    /// <summary>
    /// Creates an instance of the document's optimizer.
    /// </summary>
    public Optimizer(Document document)
    {
       Document = document;
       // Resolution defaults to 72 until the caller sets Dpi.
       Dpi = 72;
    }

    /// <summary>
    /// Optimizes the lenth of the static document's images.
    /// </summary>
    public bool Run()
    {
      PhotoCache cache = Document.Cache;
      // Only a temporary cache is processed; otherwise nothing is done and false is returned.
      if (cache != null && cache.IsTemporary)
      {
        // Keyed by Photo, so grouping relies on Photo's equality and hash code.
        Dictionary<Photo, List<Bucket>> map = new Dictionary<Photo, List<Bucket>>();
        // Creates bucket for every unique PhotoBox.
        foreach (ImageField field in Document.FindImageFields())
        {
          Photo photo = field.Photo;
          // Fields without a photo or a thumbnail are left out of grouping.
          if (photo != null && photo.GetThumbnail() != null)
          {
            // Finds an item within the map.
            PhotoBox box = field.PhotoBox, pbox = box.GetClamped(photo.Size);
            List<Bucket> list = null;
            Bucket item = null;
            // Searches for a ready bucket.
            if (!map.TryGetValue(photo, out list))
            {
              list = new List<Bucket>(); map[photo] = list;
            }
            foreach (Bucket aItem in list)
            {
              if (aItem.PhotoBox.Equals(pbox))
              {
                item = aItem; break;
              }
            }
            if (item == null)
            {
              item = new Bucket(pbox);
              list.Add(item);
            }
            item.Items.Add(field);
          }
        }
        return true;
      }
      return false;
    }

    /// <summary>
    /// Returns the string that represents this Optimizer object.
    /// </summary>
    public override string ToString()
    {
      return base.ToString();
    }

  }
}
