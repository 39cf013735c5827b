using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Fenrinix.Core.Utils
{
  /// <summary>
  /// The EXIF property items of an image, to be copied onto another image, such as a resized copy.
  /// Items the target cannot hold are skipped: libgdiplus (Mono) holds none on a memory bitmap.
  /// </summary>
  public class Exif : IDisposable
  {
    private PropertyItem[] items;

    public Exif(Image image)
    {
      this.items = image.PropertyItems;
    }

    public void CopyTo(Image image)
    {
      foreach (PropertyItem item in this.items)
      {
        try
        {
          image.SetPropertyItem(item);
        }
        catch (NotSupportedException) { }
        catch (ArgumentException) { }
      }
    }

    public void Dispose()
    {
      this.items = null;
    }
  }
}
