/*
 * Wraps an ornament for use as item data, exposing its location and a display size. Convert
 * returns null for anything that is not an OrnamentData.
 */
using System;
using System.Drawing;

using Fenrinix.Core;

namespace Fenrinix.Gui.Views.Specialized {

  public class OrnamentData {
    
    public readonly Ornament Value;

    public static Ornament Convert(object data) {
      OrnamentData value = (data as OrnamentData);
      if (value == null) {
        return null;
      }
      return value.Value;
    }

    public OrnamentData(Ornament value) {
      Value = value;
    }

    public string Location {
      get {
        return Value.Location;
      }
    }
    
    public Size Size {
      get {
        Photo photo = Preferences.Current.Ornaments.Photos[Value.Location];
        if (photo != null) {
          Image image = photo.GetThumbnail();
          if (image != null) {
            // Half the cached thumbnail size, falling back to 32 by 32 when no photo or thumbnail
            // is available.
            return new Size(image.Width / 2, image.Height / 2);
          }
        }
        return new Size(32, 32);
      }
    }
  }
}
