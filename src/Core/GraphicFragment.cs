using System.Drawing;


namespace Fenrinix.Core {
  /// <summary>
  /// Represents an exactly specified fragment of a graphic.
  /// </summary>
  public class GraphicFragment {


    /// <summary>
    /// The one and only owner of the fragment.
    /// </summary>
    public readonly Graphic Graphic;
    /// <summary>
    /// The target fragment tag.
    /// </summary>
    public readonly int Tag;


    /// <summary>
    /// Initializes a new instance of the <see cref="GraphicFragment" /> class using
    /// the owner.
    /// </summary>
    /// <param name="graphic">The one and only owner of the fragment.</param>
    public GraphicFragment(Graphic graphic) : this(graphic, 0) { }
    /// <summary>
    /// Initializes a new instance of the <see cref="GraphicFragment" /> class.
    /// </summary>
    /// <param name="graphic">The one and only owner of the fragment.</param>
    /// <param name="tag">The fragment tag.</param>
    public GraphicFragment(Graphic graphic, int tag) {
      // graphic is not checked. With a null owner, Portion returns RectangleF.Empty.
      this.Graphic = graphic;
      this.Tag = tag;
    }


    /// <remarks>
    /// May return a zero return value if an owner does not support sub graphics.
    /// </remarks>
    /// <value>The portion of the owner's bounding rectangle.</value>
    public RectangleF Portion {
      get {
        // Owners that do not implement IFragment have no sub-graphics, so the portion is empty.
        IFragment tagging = Graphic as IFragment;
        if (tagging == null) {
          return RectangleF.Empty;
        }
        return tagging.GetFragmentRectangle(Tag);
      }
    }


    /// <inherit />
    public override int GetHashCode() {
      // Only Tag is hashed. This stays consistent with Equals, but fragments of different owners
      // with the same tag collide.
      return Tag.GetHashCode();
    }
    /// <inherit />
    public override bool Equals(object obj) {
      return Equals(obj as GraphicFragment);
    }
    /// <summary>
    /// Determines whether the specified object is deep equal to
    /// this instance. Deep equal means that both graphic is the same
    /// object and the fragment tags are the same too.
    /// </summary>
    /// <param name="focus">The value to compare.</param>
    public bool Equals(GraphicFragment focus) {
      if ((object)focus == null) {
        return false;
      }
      if (focus == this) {
        return true;
      }
      // The owner is compared before the tag, and both must match for fragments to be equal.
      if (Graphic != focus.Graphic) {
        return false;
      }
      if (this.Tag != focus.Tag) {
        return false;
      }
      return true;
    }
    /// <inherit />
    public override string ToString() {
      return string.Format("Graphic = {0}, Tag = {1}", Graphic, Tag);
    }


  }
}
