/*
 * Represents an image element that points at a photo through a location string and frames it with
 * a zoom, a focus point and an optional effect. Parse reads an imageField element and its nested
 * effect, and ToXml writes the same shape back, leaving out default values. Location is run
 * through the owning document's resources on every get and set. Each setter records undo with the
 * old value before changing state, then invalidates. ValidationResult compares the photo's pixel
 * size against the field's photo box.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using Fenrinix.Core.Utils;

namespace Fenrinix.Core {
	public class ImageField : Graphic, IPhotoClient, IPhotoGraphic {
		/// <summary>
		/// Null means no effect; the Effect setter turns an empty effect into null.
		/// </summary>
		protected Effect effect = null;
		protected string location = null;
		/// <summary>
		/// Kept within 0 to 1 by Parse and the Zoom setter; the default of 1 is not written to XML.
		/// </summary>
		protected float zoom = 1f;
		/// <summary>
		/// Each coordinate is kept within -1 to 1; the default of (0,0) is not written to XML.
		/// </summary>
		protected PointF focus = PointF.Empty;

		public static ImageField Parse(XmlReader reader) {
			if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("imageField")) {
				ImageField field = new ImageField();
				field.location = reader.GetAttribute("location");
				// Out-of-range values are clamped, so a zoom attribute of 1.5 is stored as 1.
				field.zoom = Geometry.Clamp(Converter.ToFloat(reader.GetAttribute("zoom"), 1f), 0f, 1f);
				field.focus = Geometry.Clamp(Converter.ToPointF(reader.GetAttribute("focus")), -1f, 1f);
				field.FromXml(reader);

				// Go for nested nodes
				if (!reader.IsEmptyElement) {
					// Reads until the first imageField end tag; child elements other than effect
					// are passed over.
					while (reader.Read() && (reader.NodeType != XmlNodeType.EndElement || !reader.Name.Equals("imageField"))) {
						if (reader.NodeType == XmlNodeType.Element) {
							switch (reader.Name) {
								case "effect":
									field.effect = Effect.Parse(reader);
									break;
							}
						}
					}
				}

				return field;
			} else {
				return null;
			}
		}

		// Constructors
		public ImageField()
			: base() { }

		public ImageField(ImageField template)
			: base(template) {
			// The effect reference is shared with the template, whereas the Effect setter stores a
			// new Effect built from the value.
			this.effect = template.effect;
			this.location = template.location;
			this.zoom = template.zoom;
			this.focus = template.focus;
		}

		// IPhotoClient impl
		public void OnPhotoLoaded(Photo photo) {
			if (this.location != null) {
				Invalidate();
			}
		}

		public override void OnAddedToDocument(Document document) {
			// On add, only an unresolved location is marked for cleanup; on removal, any non-null
			// location is marked.
			if (!Resource.IsResolved(this.location)) {
				document.MarkForCleanUp(this, this.location);
			}
		}

		public override void OnRemovedFromDocument(Document document) {
			if (this.location != null) {
				document.MarkForCleanUp(this, this.location);
			}
		}

		#region Properties

		public override RectangleF DrawingBounds {
			get {
				RectangleF bounds = this.bounds;
				if (this.effect != null) {
					bounds = this.effect.GetDrawingBounds(bounds);
				}
				// Bounds are transformed only when the field is rotated.
				if (this.rotation != 0) {
					return this.Transform.Apply(bounds);
				} else {
					return bounds;
				}
			}
		}

		public Effect Effect {
			get { return this.effect; }
			set {
				// An empty effect counts as no effect, so setting one on a field without an effect
				// changes nothing.
				if (value != null && value.IsEmpty) {
					value = null;
				}
				if (!object.Equals(effect, value)) {
					// Old bounds are taken before the change so the invalidated area covers both
					// the old and the new effect extents.
					RectangleF bounds = this.DrawingBounds;
					RegisterUndo("set_Effect", false, effect);
					this.effect = value != null ? new Effect(value) : null;
					Invalidate(RectangleF.Union(bounds, this.DrawingBounds));
				}
			}
		}

		public string Location {
			get {
				// Resolve current copy in case this was changed
				Document document = Document;
				if (this.location != null && document != null) {
					// Writes the resolved location back into the field, so a get can change stored
					// state.
					this.location = document.Resources.Resolve(this.location);
				}
				return this.location;
			}
			set {
				// Resolve current and new copies
				Document document = Document;
				if (document != null) {
					value = document.Resources.Resolve(value);
					this.location = document.Resources.Resolve(this.location);
				}

				// Check again
				if (!String.Equals(this.location, value)) {
					// Detaches this field from the old photo before the location is replaced.
					if (this.location != null) {
						Photo photo = GetPhoto(Location);
						if (photo != null) {
							photo.Clear(this);
						}
					}
					RegisterUndo("set_Location", false, this.location);
					this.location = value;
					Invalidate(Document.DirtyFlags.Resources);
				}
			}
		}

		public Photo Photo {
			get {
				string location = Location;
				if (location != null) {
					return GetPhoto(location);
				} else {
					return null;
				}
			}
			// Assigning null clears the location.
			set { Location = value != null ? value.Location : null; }
		}

		public PhotoBox PhotoBox {
			get {
				return new PhotoBox(Size.Round(this.bounds.Size), this.Focus, this.Zoom);
			}
		}

		public override bool IsEmpty {
			get {
				return String.IsNullOrEmpty(this.location);
			}
		}

		public override DocumentValidationResult ValidationResult {
			get {
				DocumentValidationResult result = DocumentValidationResult.OK;
				string location = Location;
				if (!String.IsNullOrEmpty(location)) {
					// Photo available?
					Document document = Document;
					Resource resource = document != null ? document.Resources[Location] : null;
					Photo photo = null;
					// Missing or non-positive resource dimensions fall back to loading the photo
					// itself; a photo without a thumbnail ends validation as invalid.
					if (resource == null || resource.Width <= 0 || resource.Height <= 0) {
						photo = GetPhoto(Location);
						// if resource is invalid, can't do much anyway, so return here
						if (photo == null || photo.GetThumbnail() == null) {
							result |= DocumentValidationResult.InvalidPhotos;
							return result;
						}
					}
					// Uses the loaded photo's size when one was fetched, otherwise the resource's
					// stored width and height.
					if (!Photo.IsLargeEnough((SizeF)(photo != null ? photo.Size : new Size(resource.Width, resource.Height)), new PhotoBox(this.bounds.Size, this.focus, this.zoom))) {
						result |= DocumentValidationResult.LowQualityPhotos;
					}
				}
				return result;
			}
		}

		public float Zoom {
			get { return this.zoom; }
			set {
				// Clamping happens before the comparison, so setting 2 on a field already at 1
				// records no undo and does not invalidate.
				value = Geometry.Clamp(value, 0f, 1f);
				if (this.zoom != value) {
					RegisterUndo("set_Zoom", true, this.zoom);
					this.zoom = value;
					Invalidate();
				}
			}
		}

		public PointF Focus {
			get { return this.focus; }
			set {
				value = Geometry.Clamp(value, -1f, 1f);
				if (!this.focus.Equals(value)) {
					RegisterUndo("set_Focus", true, this.focus);
					this.focus = value;
					Invalidate();
				}
			}
		}

		#endregion
		#region Methods

		public override void GetResources(Dictionary<string, int> resources) {
			string location = this.Location;
			if (location != null) {
				int count;
				// Counts how many times each location is used across all graphics that share this
				// dictionary.
				if (resources.TryGetValue(location, out count)) {
					resources[location] = count + 1;
				} else {
					resources[location] = 1;
				}
			}
		}

		public override void Paint(Device device) {
			if (this.CanDraw(device)) {
				Transform transform = this.Transform;
				object state = null;
				// Graphics state is saved only for a non-identity transform and restored after
				// drawing.
				if (!transform.IsIdentity) {
					state = device.SaveGState();
					device.Concat(transform);
				}

				device.DrawPhoto(GetPhoto(Location), this.effect, this.bounds, this.focus, this.zoom, this);
				if ((device.Flags & DeviceFlags.PaintBoundingBox) != DeviceFlags.None) {
					device.DrawRectangle(Pens.Red, this.bounds, 0f);
				}
				device.ShowMarks(this);
				if (state != null) {
					device.RestoreGState(state);
				}
			}
		}

		public override void ToXml(XmlWriter writer) {
			writer.WriteStartElement("imageField");
			if (!String.IsNullOrEmpty(this.location)) {
				writer.WriteAttributeString("location", this.location);
			}
			if (this.zoom != 1f) {
				writer.WriteAttributeString("zoom", Converter.ToString(this.zoom));
			}
			if (!this.focus.IsEmpty) {
				writer.WriteAttributeString("focus", Converter.ToString(this.focus));
			}
			// Base attributes must be written before the nested effect element, because attributes
			// cannot follow child content.
			base.ToXml(writer);

			// Styles
			if (effect != null) {
				effect.ToXml(writer);
			}

			writer.WriteEndElement();
		}

		public override object Clone() {
			return new ImageField(this);
		}

		#endregion
	}
}
