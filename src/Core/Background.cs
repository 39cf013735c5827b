/*
 * Models a page background as either a solid Color or an image file location, and builds
 * filterable lists of them from a PhotoList. BackgroundInfo reads metadata from an image's file
 * name split on underscores: the first segment is the name, a middle segment is XName, and the
 * last segment carries the DefaultBG, Dark/Light and PT/LS/SQ markers. Background stores its value
 * in Data and derives backdrop brightness and paper kind from it. Backgrounds rebuilds its own
 * contents through Invalidate from Find(filter), where a filter is the first subfolder below a
 * photo location. Setting Filter or calling Refresh triggers that rebuild.
 */
using System;
using System.Drawing;

using Fenrinix.Core.Utils;
using Fenrinix.Core.Evaluators;

namespace Fenrinix.Core
{
  public struct BackgroundInfo
  {
    public BackgroundBackdrop Backdrop;
    public PaperKind Kind;
    public bool Default;
    public string Name;
    public string XName;

    /// <summary>
    /// Searches the whole file name, not only the last segment, and tests "Light" before "Dark", so
    /// a name containing both yields Light; the constructor instead checks only the last segment
    /// and tests Dark first.
    /// </summary>
    static public BackgroundBackdrop FindBackdrop(string location)
    {
      location = System.IO.Path.GetFileNameWithoutExtension(location);
      if (location.Contains("Light")) return BackgroundBackdrop.Light;
      if (location.Contains("Dark")) return BackgroundBackdrop.Dark;
      return BackgroundBackdrop.Unknown;
    }

    /// <summary>
    /// Needs at least one underscore and looks only at the last segment, e.g. "Beach_DarkLS" gives
    /// Landscape while "Beach" gives Unknown; Contains is case-sensitive.
    /// </summary>
    static public PaperKind FindKind(string location)
    {
      var elements = System.IO.Path.GetFileNameWithoutExtension(location).Split('_');
      if (elements.Length > 1)
      {
        var element = elements[elements.Length - 1];
        if (element.Contains("PT")) return PaperKind.Portrait;
        if (element.Contains("LS")) return PaperKind.Landscape;
        if (element.Contains("SQ")) return PaperKind.Square;
      }
      return PaperKind.Unknown;
    }

    /// <summary>
    /// Trace for "Sea_Blue_DarkDefaultBGPT.jpg": segments Sea/Blue/DarkDefaultBGPT give Name "Sea",
    /// XName "Blue", Default true, Backdrop Dark, Kind Portrait; a name without underscores keeps
    /// the whole file name and all defaults.
    /// </summary>
    public BackgroundInfo(string location)
    {
      var fileName = System.IO.Path.GetFileNameWithoutExtension(location);
      var elements = fileName.Split('_');

      this.Backdrop = BackgroundBackdrop.Unknown;
      this.Kind = PaperKind.Unknown;
      this.Default = false;
      this.Name = fileName;
      this.XName = null;

      if (elements.Length > 1)
      {
        var element = elements[elements.Length - 1];

        this.Name = elements[0];

        // With exactly two segments the second one is the marker segment, so XName stays null.
        if (elements.Length > 2) this.XName = elements[1];
        if (element.Contains("DefaultBG")) this.Default = true;

        if (element.Contains("Dark")) this.Backdrop = BackgroundBackdrop.Dark;
        else if (element.Contains("Light")) this.Backdrop = BackgroundBackdrop.Light;

        if (element.Contains("PT")) this.Kind = PaperKind.Portrait;
        else if (element.Contains("LS")) this.Kind = PaperKind.Landscape;
        else if (element.Contains("SQ")) this.Kind = PaperKind.Square;
      }
    }
  }

  public class Background
  {
    public readonly object Data;

    /// <summary>
    /// A null string yields null rather than an empty Background; text starting with "rgb(" becomes
    /// a Color and anything else is taken as a file location.
    /// </summary>
    static public Background Parse(string str)
    {
      if (str != null)
      {
        if (str.StartsWith("rgb("))
          return new Background(ColorEvaluator.ParseColor(str));
        return new Background(str);
      }
      return null;
    }

    public Background()
    {
      Data = null;
    }

    public Background(Color color)
    {
      Data = color;
    }

    public Background(string location)
    {
      Data = location;
    }

    public BackgroundBackdrop Backdrop
    {
      get
      {
        if (Data is Color)
        {
          var color = (Color)Data;
          // Dark only when every channel is below 127, e.g. (200,20,20) counts as Light because
          // red is too bright.
          return color.R < 127 && color.G < 127 && color.B < 127 ? BackgroundBackdrop.Dark : BackgroundBackdrop.Light;
        }
        else if (Data is string)
        {
          return BackgroundInfo.FindBackdrop((string)Data);
        }
        return BackgroundBackdrop.Unknown;
      }
    }

    public bool IsEmpty { get { return Data == null; } }
    public bool IsBitmap { get { return Data is string; } }
    public bool IsColor { get { return Data is Color; } }
    public bool IsResolved { get { return Fenrinix.Core.Utils.Resource.IsResolved(Data as string); } }

    public string Location { get { return Data as string; } }
    /// <summary>
    /// Falls back to White for bitmap or empty backgrounds, so callers must check IsColor before
    /// trusting it.
    /// </summary>
    public Color Color { get { return Data is Color ? (Color)Data : Color.White; } }

    public PaperKind Kind
    {
      get
      {
        if (Data is string)
          return BackgroundInfo.FindKind((string)Data);
        return PaperKind.Unknown;
      }
    }

    /// <summary>
    /// Rejects only a bitmap whose file-name kind is known and differs from the paper's; colors,
    /// empty backgrounds, unknown kinds and a null paper all match.
    /// </summary>
    public bool Match(Paper paper)
    {
      if (paper != null && Data is string)
      {
        PaperKind kind = this.Kind;
        if (kind != PaperKind.Unknown && kind != paper.Kind)
          return false;
      }
      return true;
    }

    public override int GetHashCode()
    {
      return Data != null ? Data.GetHashCode() : 0;
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as Background);
    }

    public bool Equals(Background obj)
    {
      if (obj == null) return false;
      // Equality and the hash both come from Data alone, so two instances with the same location
      // string or Color compare equal.
      if (!object.Equals(Data, obj.Data)) return false;
      return true;
    }

    public override string ToString()
    {
      if (Data is Color)
        return ColorEvaluator.ToString((Color)Data);
      return Data as string;
    }
  }

  public class Backgrounds : System.Collections.Generic.List<Background>
  {
    public const string ColorFilter = "Color";
    /// <summary>
    /// Shared by every instance; holds one black color entry that Find adds whenever built-ins are
    /// not excluded.
    /// </summary>
    static public readonly Backgrounds BuiltIn;

    protected string filter;
    protected bool excludeBuiltIn;

    public readonly PhotoList Photos;
    public event EventHandler FilterChanged;
    

    static Backgrounds()
    {
      BuiltIn = new Backgrounds();
      BuiltIn.Add(new Background(Color.Black));
    }

    public Backgrounds()
    {
      filter = null;
      excludeBuiltIn = false;
    }

    public Backgrounds(string location)
      : this(new string[] { location })
    { }

    public Backgrounds(string[] locations)
    {
      filter = null;
      excludeBuiltIn = false;
      Photos = new PhotoList(locations, true, false);
      Invalidate();
    }

    public Backgrounds(PhotoList photos)
    {
      filter = null;
      this.Photos = photos;
      // Lists built from an existing PhotoList omit the Color filter, the built-in colors and the
      // leading null entry.
      excludeBuiltIn = true;
      Invalidate();
    }

    public bool ExcludeBuiltIn { get { return excludeBuiltIn; } }

    /// <summary>
    /// Returns a new Background for the first file whose last name segment contains "DefaultBG", or
    /// null when none does.
    /// </summary>
    public Background DefaultBackground
    {
      get
      {
        if (Photos.Files.Count > 0)
          foreach (string file in Photos.Files)
          {
            BackgroundInfo info = new BackgroundInfo(file);
            if (info.Default)
              return new Background(file);
          }
        return null;
      }
    }

    /// <summary>Gets or sets the backgrounds filter.</summary>
    public string Filter
    {
      get { return filter; }

      set
      {
        // Assigning the current value does nothing; otherwise the list is rebuilt before
        // FilterChanged fires, so handlers already see the new contents.
        if (!object.Equals(filter, value))
        {
          filter = value;
          Invalidate();
          OnFilterChanged(EventArgs.Empty);
        }
      }
    }

    /// <summary>Gets filters.</summary>
    public string[] Filters
    {
      get
      {
        var list = new System.Collections.Generic.List<string>();

        // Color filter
        if (!excludeBuiltIn)
          list.Add(Backgrounds.ColorFilter);

        // Find folders
        try
        {
          // With a Fallback set, filters come from the files' own paths through GetFilter;
          // otherwise they are the immediate subfolder names of each location that exists on disk.
          if (Photos.Fallback != null)
          {
            foreach (string file in Photos.Files)
            {
              string s = GetFilter(file);
              if (!list.Contains(s)) list.Add(s);
            }
          }
          else
          {
            foreach (string location in Photos.Locations)
              if (System.IO.Directory.Exists(location))
              {
                System.IO.DirectoryInfo directory = new System.IO.DirectoryInfo(location);
                foreach (System.IO.DirectoryInfo dir in directory.GetDirectories())
                  if (!list.Contains(dir.Name))
                    list.Add(dir.Name);
              }
          }
        }
        catch (Exception ex)
        {
          // Errors are only logged, so a partially gathered list is still sorted and returned.
          Log.Error(ex);
        }
        list.Sort();

        // Built-In filter
        if (!excludeBuiltIn)
          list.Insert(0, null);

        return list.ToArray();
      }
    }

    /// <summary>Gets filters.</summary>
    public string[] CustomFilters
    {
      get
      {
        var list = new System.Collections.Generic.List<string>();

        try
        {
          // Reads only the single Photos.Location and ignores excludeBuiltIn, so "Color" and null
          // never appear here.
          System.IO.DirectoryInfo directory = new System.IO.DirectoryInfo(Photos.Location);
          foreach (System.IO.DirectoryInfo dir in directory.GetDirectories())
            list.Add(dir.Name);
        }
        catch (Exception ex)
        {
          Log.Error(ex);
        }
        list.Sort();
        return list.ToArray();
      }
    }

    /// <summary>
    /// A null filter returns everything: built-ins first, then all files; "Color" matches the
    /// built-ins case-insensitively, while folder names must match exactly and case-sensitively.
    /// </summary>
    public System.Collections.Generic.List<Background> Find(string filter)
    {
      System.Collections.Generic.List<Background> result = new System.Collections.Generic.List<Background>();

      // :: Built-in ::
      if (!excludeBuiltIn)
        if (filter == null || filter.Equals(Backgrounds.ColorFilter, StringComparison.OrdinalIgnoreCase))
          result.AddRange(Backgrounds.BuiltIn);

      // :: Files ::
      foreach (string location in Photos.Files)
        if (filter == null || String.Equals(GetFilter(location), filter))
          result.Add(new Background(location));

      return result;
    }

    public Background FindFirstBitmap()
    {
      foreach (Background bg in this)
        if (bg != null && bg.IsBitmap)
          return bg;
      return null;
    }

    /// <summary>Finds random background.</summary>
    public Background FindRandom()
    {
      return FindRandom(null);
    }

    /// <summary>Finds random background.</summary>
    public Background FindRandom(string filter)
    {
      System.Collections.Generic.List<Background> list = Find(filter);
      if (list.Count > 0)
      {
        // The upper bound of Next is exclusive, so the index ranges from 0 to Count - 1.
        int index = Document.Random.Next(0, list.Count);
        return list[index];
      }
      return null;
    }

    /// <summary>Gets photo.</summary>
    public Photo GetPhoto(Background background)
    {
      // Color and empty backgrounds have no photo; bitmaps are looked up by their location string.
      if (!background.IsBitmap) return null;
      return Photos[background.Location];
    }

    /// <summary>Refreshes the library.</summary>
    public void Refresh()
    {
      Photos.Clear();
      Invalidate();
    }

    /// <summary>Fills the list with backgrounds.</summary>
    protected void Invalidate()
    {
      // The list is cleared first, so the result is, for example, [null, Black, files…] when the
      // filter is null and built-ins are included.
      this.Clear();

      // Built-In
      if (!excludeBuiltIn)
        this.Add(null);

      // Other
      foreach (Background background in Find(filter))
        Add(background);
    }

    /// <summary>Gets filter from path.</summary>
    protected string GetFilter(string location)
    {
      // Example: loc "C:\Photos" has length 9, so x becomes 10 to skip the separator;
      // "C:\Photos\Nature\a.jpg" finds the next separator at 16 and returns "Nature". A file
      // directly inside a location has no further separator, so the loop moves on and may end with
      // null.
      foreach (string loc in Photos.Locations)
        if (location.StartsWith(loc))
        {
          int x = loc.Length;
          if (!loc.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            x++;

          int index = location.IndexOf(System.IO.Path.DirectorySeparatorChar, x);
          if (index >= 0)
            return location.Substring(x, (index - x));
        }
      return null;
    }

    protected void OnFilterChanged(EventArgs e)
    {
      // Raised only when at least one handler is attached.
      if (FilterChanged != null)
        FilterChanged(this, e);
    }
  }
}
