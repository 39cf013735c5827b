using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using Fenrinix.Core.Utils;

namespace Fenrinix.Core {
    /// <summary>
    /// This class represents a graphic object that is placed on a page.
    /// </summary>
    /// <remarks>
    /// The main purpose of this class is to groop all of the graphic-
    /// releated functionalites, and create a homogeneous group from 
    /// its instances. 
    /// </remarks>
    public abstract class Graphic : Item, ICloneable {
        public const float PreferredMinSize = 32.0f;

        /// <summary>
        /// Creates a copy of this graphic.
        /// </summary>
        public abstract object Clone();

        /// <summary>
        /// Tests whether the graphic can be edited.
        /// </summary>
        public static bool TestEditable(Graphic graphic) {
            // A graphic is editable only if it, and its page, both pass.
            if (graphic == null || !Page.TestEditable(graphic.Page) || !graphic.Editable) {
                return (false);
            }

            return (true);
        }

        /// <summary>
        /// Tests whether the graphic can be transformed.
        /// </summary>
        public static bool TestTransformable(Graphic graphic) {
            if (graphic == null || !Page.TestTransformable(graphic.Page) || !graphic.Transformable) {
                return (false);
            }

            return (true);
        }

        //---------------------------

        #region Life-cycle control

        /// <summary>
        /// A constructor that initializes this instance.
        /// </summary>
        public Graphic() {
            bounds = RectangleF.Empty;
            flipHorizontally = false;
            flipVertically = false;
            rotation = 0.0f;
        }

        /// <summary>
        /// A copy constructor that deep-copies this instance.
        /// </summary>
        public Graphic(Graphic template) : base(template) {
            // Page is not copied, so the copy starts detached, with null Document, UndoManager and
            // Container until it is placed on a page.
            this.bounds = template.bounds;
            this.flipHorizontally = template.flipHorizontally;
            this.flipVertically = template.flipVertically;
            this.rotation = template.rotation;
        }

        /// <summary>
        /// Cleans up this instance.
        /// </summary>
        ~Graphic() {
            Dispose(false);
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the bounding rectangle of this graphic.
        /// </summary>
        public RectangleF Bounds {
            get {
                return (bounds);
            }
            set {
                // RectangleF.IsEmpty is true for zero or negative width or height, so such values
                // are silently ignored and bounds can never return to empty once set.
                if (!value.IsEmpty && !bounds.Equals(value)) {
                    // Take a "before" snapshot.
                    RectangleF dirtyRect = DrawingBounds;

                    // Register undo action and apply the change.
                    RegisterUndo("set_Bounds", true, bounds);
                    // The undo entry must record the old value before this assignment, and the old
                    // drawing area was read above, before the change.
                    bounds = value;

                    // Invalidating the union of the "before" and "after" bounds 
                    // should be enough to cover all dirty bits.
                    Invalidate(RectangleF.Union(dirtyRect, DrawingBounds));
                }
            }
        }

        /// <summary>
        /// Gets the graphic collection of the page that holds this graphic.
        /// </summary>
        public virtual Page.GraphicCollection Container {
            get {
                if (Page == null) {
                    return (null);
                }
                return (Page.Graphics);
            }
        }

        /// <summary>
        /// Creates a instance of PointF[] that contains the four corners 
        /// of the graphic, including flip and rotation.
        /// </summary>
        public PointF[] DrawingPoints {
            get {
                // Corners are mapped through rotation and flip, so this can be a rotated
                // quadrilateral, unlike bounds.
                return (Transform.Apply(Geometry.ToPoints(bounds)));
            }
        }

        /// <summary>
        /// Gets the axis-aligned bounding box of DrawingPoints.
        /// </summary>
        public virtual RectangleF DrawingBounds {
            get {
                // A flip alone maps the rectangle onto itself, so with zero rotation the drawing
                // area equals bounds and the transform can be skipped.
                if (rotation != 0.0f) {
                    return (Transform.Apply(bounds));
                } else {
                    return (bounds);
                }
            }
        }

        /// <summary>
        /// Gets the document where this graphic lives.
        /// </summary>
        public override Document Document {
            get {
                if (Page == null) {
                    return (null);
                }
                return (Page.Document);
            }
        }

        /// <summary>
        /// Gets or sets if this graphic should be flipped horizontally.
        /// </summary>
        public bool FlipHorizontally {
            get {
                return (flipHorizontally);
            }
            set {
                if (flipHorizontally != value) {
                    RegisterUndo("set_FlipHorizontally", true, flipHorizontally);
                    flipHorizontally = value;
                    // A flip never changes DrawingBounds, so the current area alone covers both
                    // the before and after images.
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets if this graphic should be flipped vertically.
        /// </summary>
        public bool FlipVertically {
            get {
                return (flipVertically);
            }
            set {
                if (flipVertically != value) {
                    RegisterUndo("set_FlipVertically", true, flipVertically);
                    flipVertically = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Returns true if this graphic is empty.
        /// </summary>
        public virtual bool IsEmpty {
            get {
                return (false);
            }
        }

        /// <summary>
        /// Gets the validation result.
        /// </summary>
        public virtual DocumentValidationResult ValidationResult {
            get {
                return (DocumentValidationResult.OK);
            }
        }

        /// <summary>
        /// Gets or sets the rotation angle in degrees.
        /// </summary>
        public float Rotation {
            get {
                return (rotation);
            }
            set {
                // Clamping happens before the comparison, so a value that clamps to the current
                // angle adds no undo entry and no redraw.
                value = Geometry.Clamp(value);
                if (rotation != value) {
                    // Take a "before" snapshot.
                    RectangleF dirtyRect = DrawingBounds;

                    // Register undo action and apply the change.
                    RegisterUndo("set_Rotation", true, rotation);
                    rotation = value;

                    // Invalidating the union of the "before" and "after" bounds 
                    // should be enough to cover all dirty bits.
                    Invalidate(RectangleF.Union(dirtyRect, DrawingBounds));
                }
            }
        }

        /// <summary>
        /// Composes a transformation matrix for this graphic taking into account rotation angle
        /// and flip values.
        /// </summary>
        public Transform Transform {
            get {
                Transform transform = Transform.Identity;

                if (rotation != 0.0f || flipHorizontally || flipVertically) {
                    if (rotation != 0.0f) {
                        // Rotation turns about the centre of bounds, so the centre stays fixed
                        // while the corners move.
                        transform.RotateInDegrees(rotation, Geometry.Mid(bounds));
                    }
                    if (flipHorizontally) {
                        // Mirrors about the vertical centre line: x' = -x + (2X + W). With X = 10
                        // and W = 20, x = 10 maps to 30 and x = 30 maps to 10, so the rectangle
                        // lands back on itself.
                        transform.Append(-1.0f, 0.0f, 0.0f, 1.0f, bounds.X * 2.0f + bounds.Width, 0.0f);
                    }
                    if (flipVertically) {
                        // Same mirror about the horizontal centre line: y' = -y + (2Y + H).
                        transform.Append(1.0f, 0.0f, 0.0f, -1.0f, 0.0f, bounds.Y * 2.0f + bounds.Height);
                    }
                }

                return (transform);
            }
        }

        /// <summary>
        /// Gets the undo manager of the page or null if the graphic doesn't belong to a page.
        /// </summary>
        public override UndoManager UndoManager {
            get {
                if (Page == null) {
                    return (null);
                }
                return (Page.UndoManager);
            }
        }

        /// <summary>
        /// Gets the coordinates for the specified knob, or sets the bounding rectangle
        /// relative to the specified knob.
        /// </summary>
        public PointF this[KnobStyle type] {
            get {
                return (Knob.Find(bounds, Transform, type).Location);
            }
            set {
                // Moves the graphic without resizing it. If the knob is at (10,10) and value is
                // (15,12), bounds shift by (5,2). Going through Bounds keeps undo and redraw.
                PointF location = Knob.Find(bounds, Transform, type).Location;
                Bounds = Geometry.Offset(bounds, Geometry.Sub(value, location));
            }
        }

        /// <summary>
        /// Gets the resources required for this graphic to be rendered/printed.
        /// </summary>
        /// <remarks>
        /// The first argument is the name of the resource, the second is the index.
        /// </remarks>
        public virtual void GetResources(Dictionary<string, int> resources) {
        }

        /// <summary>
        /// Gets a photo from the page or null if the photo can't be found.
        /// </summary>
        public Photo GetPhoto(string location) {
            if (location == null || Page == null) {
                return (null);
            }
            return (Page.GetPhoto(location));
        }

        //---------------------------

        /// <summary>
        /// Begins a coalesced update.
        /// </summary>
        public void BeginUpdate() {
            Document document = Document;
            if (document != null) {
                document.BeginUpdate();
            }
        }

        /// <summary>
        /// Finishes a coalesced update.
        /// </summary>
        public void EndUpdate() {
            Document document = Document;
            if (document != null) {
                document.EndUpdate();
            }
        }

        /// <summary>
        /// Invalidates this graphic's bounding rectangle.
        /// </summary>
        public override void Invalidate() {
            Invalidate(DrawingBounds);
        }

        /// <summary>
        /// Adds the page/bounds onto the document's dirty list.
        /// </summary>
        public virtual void Invalidate(Document.DirtyFlags flags) {
            Document document = Document;

            // Document is non-null only when Page is set, so the DirtyRect below always names a
            // page.
            if (document != null) {
                document.BeginUpdate();
                document.Invalidate(flags);
                document.Invalidate(new Document.DirtyRect(Page, this, DrawingBounds));
                document.EndUpdate();
            }
        }

        /// <summary>
        /// Adds the page/bounds onto the document's dirty list.
        /// </summary>
        public virtual void Invalidate(RectangleF dirtyRect) {
            Document document = Document;

            if (document != null && Page != null) {
                document.Invalidate(new Document.DirtyRect(Page, this, dirtyRect));
            }
        }

        /// <summary>
        /// Resets the flip and rotation values.
        /// </summary>
        public void ResetTransform() {
            // Coalesces the three setter calls into one document update. Each setter still
            // registers its own undo entry. Without a document each change runs on its own.
            BeginUpdate();
            FlipHorizontally = false;
            FlipVertically = false;
            Rotation = 0.0f;
            EndUpdate();
        }

        /// <summary>
        /// Rounds this graphic's bounds to whole numbers.
        /// </summary>
        public void Round() {
            // Rectangle.Round rounds each component, so a width or height below 0.5 becomes 0; the
            // Bounds setter then rejects the empty result and bounds stay unrounded.
            Bounds = Rectangle.Round(bounds);
        }

        /// <summary>
        /// Returns true if the point lies within the four edges of the graphic.
        /// </summary>
        public virtual bool HitTest(PointF point) {
            // Tests against the transformed corners, so clicks are matched to the rotated or
            // mirrored outline rather than to bounds.
            return (Geometry.HitTest(DrawingPoints, point));
        }

        /// <summary>
        /// By default paints nothing.
        /// </summary>
        public virtual void Paint(Device device) {
        }

        /// <summary>
        /// Returns true if this graphic can be rendered on the device. If a graphic is an overlay
        /// graphic then it gets added onto the device's overlay list.
        /// </summary>
        public bool CanDraw(Device device) {
            if ((Flags & ItemFlags.Hidden) != 0) {
                return (false);
            }

            // In the Normal state an overlay graphic is deferred to the device's overlay list and
            // skipped here. In other states it draws in place. Hidden is tested first, so hidden
            // overlays are never queued.
            if ((Flags & ItemFlags.Overlay) != 0 && device.State == DeviceState.Normal) {
                device.Overlay.Add(this);
                return (false);
            }

            return (true);
        }

        /// <summary>
        /// Gets the transform from this graphic's local-space to the given bounds.
        /// </summary>
        public Transform GetD2U(RectangleF bounds) {
            // Undoes rotation and flip first, then applies the page mapping. GetU2D composes the
            // same two steps in the opposite order.
            Transform transform = Transform;
            transform.Invert();

            if (Page != null) {
                transform.Append(Page.GetD2U(bounds));
            }

            return (transform);
        }

        /// <summary>
        /// Gets the transform from the specified rectangle to this graphic's local-space.
        /// </summary>
        public Transform GetU2D(RectangleF bounds) {
            Transform transform = Page != null ? Page.GetU2D(bounds) : Transform.Identity;
            transform.Append(Transform);
            return (transform);
        }

        /// <summary>
        /// Paints the current bounding box using pen of the specified color and width.
        /// </summary>
        protected void Paint(Device device, Color color, float width) {
            // The pen is disposed as soon as the rectangle is drawn.
            using (Pen pen = new Pen(color, width)) {
                Paint(device, pen);
            }
        }

        /// <summary>
        /// Paints the current bounding box using the specified pen.
        /// </summary>
        protected void Paint(Device device, Pen pen) {
            if (!bounds.IsEmpty) {
                Transform transform = Transform;
                object state = null;

                // Graphics state is saved and restored only when there is a transform; otherwise
                // state stays null and the rectangle is drawn directly.
                if (!transform.IsIdentity) {
                    state = device.SaveGState();
                    device.Concat(transform);
                }

                // Drawn in untransformed coordinates; the concatenated transform supplies rotation
                // and flip.
                device.DrawRectangle(pen, bounds, 0.0f);

                if (state != null) {
                    device.RestoreGState(state);
                }
            }
        }

        /// <summary>
        /// Loads this instance from an XML stream.
        /// </summary>
        protected override void FromXml(XmlReader reader) {
            // Fields are set directly, so loading registers no undo, triggers no redraw and skips
            // rotation clamping.
            this.rotation = Converter.ToFloat(reader.GetAttribute("rotation"));
            this.bounds = Converter.ToRectangleF(reader.GetAttribute("bounds"));
            // flipH and flipV are written only when true, so a missing attribute reads back as
            // false.
            this.flipHorizontally = String.Equals(reader.GetAttribute("flipH"), "yes");
            this.flipVertically = String.Equals(reader.GetAttribute("flipV"), "yes");

            base.FromXml(reader);
        }

        /// <summary>
        /// Saves this instance to an XML stream.
        /// </summary>
        public override void ToXml(XmlWriter writer) {
            writer.WriteAttributeString("bounds", Converter.ToString(bounds));
            if (flipHorizontally) {
                writer.WriteAttributeString("flipH", "yes");
            }
            if (flipVertically) {
                writer.WriteAttributeString("flipV", "yes");
            }
            // Rotation is omitted when zero, and flips are omitted when false, so the loader sees
            // absent attributes for default values.
            if (rotation != 0.0f) {
                writer.WriteAttributeString("rotation", Converter.ToString(rotation));
            }

            // These attributes go out before anything the base writes; XmlWriter accepts
            // attributes only before an element's content.
            base.ToXml(writer);
        }

        #endregion

        protected RectangleF bounds;
        protected bool flipHorizontally;
        protected bool flipVertically;
        protected float rotation;
        public Page Page;
    }
}
