/*
 * Holds a photo's location together with its size; both are read-only once set.
 */
using System.Drawing;

namespace Fenrinix.Gui.Views.Specialized
{
  public class PhotoData
  {
    public readonly string Location;
    public readonly Size Size;

    /// <summary>
    /// Gives null for anything that is not PhotoData or has no location, so callers need only one
    /// null check.
    /// </summary>
    public static PhotoData Convert(object data)
    {
      PhotoData item = data as PhotoData;
      if (item == null || item.Location == null)
      {
        return null;
      }
      return item;
    }

    public PhotoData(string location, Size size)
    {
      this.Location = location;
      this.Size = size;
    }
  }
}
