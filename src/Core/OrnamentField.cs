/*
 * A document graphic that draws one photo, named by a location string, across its bounds. Parse
 * and ToXml store the location and a format version around the base Graphic's XML. The Location
 * property resolves the string through the owning document's resources. The document callbacks and
 * GetResources report the location so photos can be counted and marked for clean-up. Paint fetches
 * the photo by the resolved location and draws it under the graphic's transform.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;

using Fenrinix.Core.Utils;

namespace Fenrinix.Core
{
	public class OrnamentField : Graphic, IPhotoClient, IPhotoGraphic
	{
		protected string location;
		protected string version;

		public static string Version = "1.0";

		public static OrnamentField Parse(XmlReader reader)
		{
			if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("ornamentField"))
			{
				OrnamentField field = new OrnamentField();

				field.location = reader.GetAttribute("location");  // Not resolved yet.
				field.version = reader.GetAttribute("version");
				// FromXml reads the base graphic's part; any child content is then skipped up to
				// this element's end tag, so the caller's reader resumes after it.
				field.FromXml(reader);

				if (!reader.IsEmptyElement) {
					while (reader.Read()) {
						if (reader.NodeType == XmlNodeType.EndElement && reader.Name.Equals("ornamentField"))
							break;
					}
				}

				return field;
			}

			return null;
		}

		#region Construction

		public OrnamentField()
		{
		}

		public OrnamentField(OrnamentField template)
			: base(template)
		{
			location = template.location;
			version = template.version;
		}

		#endregion

		#region IPhotoClient Interface

		public void OnPhotoLoaded(Photo photo)
		{
			if (location != null)
				Invalidate();
		}

		#endregion

		#region Document Callbacks

		public override void OnAddedToDocument(Document document)
		{
			// Cleanup unused photos.

			if (!Resource.IsResolved(location))
				document.MarkForCleanUp(this, location);
		}


		public override void OnRemovedFromDocument(Document document)
		{
			// Cleanup unused photos.

			if (location != null)
				document.MarkForCleanUp(this, location);
		}

		#endregion

		#region Hit Testing

		public override bool HitTest(PointF point)
		{
			return Geometry.HitTest(DrawingPoints, point);
		}

		#endregion

		#region Properties

		public string Location
		{
			get {
				Document document = this.Document;

				// Each read stores the resolved value back, so later reads and ToXml see the
				// resolved form once the field belongs to a document.
				if (location != null && document != null)
					location = document.Resources.Resolve(location);

				return location; }
			set {
				Document document = this.Document;

				if (document != null)
				{
					// Both values are resolved first, so two spellings of the same resource
					// compare equal and cause no change.
					value = document.Resources.Resolve(value);
					location = document.Resources.Resolve(location);
				}

				if (!string.Equals(location, value))
				{
					if (location != null)
					{
						// Releases the old photo's link to this field; this has to run while
						// location still holds the old value.
						Photo photo = GetPhoto(Location);
						
						if (photo != null)
							photo.Clear(this);
					}

					// Recorded before the assignment, so the undo entry keeps the previous
					// location.
					RegisterUndo("set_Location", false, location);

					location = value;
					Invalidate(Document.DirtyFlags.Resources);
				}
			}
		}

		public Photo Photo
		{
			get {
				string location = Location;

				if (location == null)
					return null;

				return GetPhoto(location); }

			set { Location = (value != null) ? value.Location : null; }
		}

		public PhotoBox PhotoBox
		{
			get { return new PhotoBox(Size.Round(bounds.Size), PointF.Empty, 1.0F); }
		}

		#endregion

		#region Graphic Callbacks

		public override void GetResources(Dictionary<string, int> resources)
		{
			string location = Location;

			if (location != null)
			{
				int count;

				// Counts references per location; for example, two fields sharing one photo leave
				// its entry at 2.
				if (resources.TryGetValue(location, out count))
					resources[location] = count + 1;

				else
					resources[location] = 1;
			}
		}

		#endregion

		#region Rendering


		public override void Paint(Device device)
		{
			if (this.CanDraw(device))
			{
				Transform transform = Transform;
				object state = null;

				// The graphics state is saved only for a non-identity transform, so a null state
				// means there is nothing to restore.
				if (!transform.IsIdentity)
				{
					state = device.SaveGState();
					device.Concat(transform);
				}

				device.DrawPhoto(GetPhoto(Location), null, bounds, PointF.Empty, 1.0F, this, false);

				if ((device.Flags & DeviceFlags.PaintBoundingBox) != 0)
					device.DrawRectangle(Pens.Red, bounds, 0.0F);

				device.ShowMarks(this);

				if (state != null)
					device.RestoreGState(state);
			}
		}
		#endregion

		#region Validation

		public override DocumentValidationResult ValidationResult
		{
			get { return DocumentValidationResult.OK; }
		}
		#endregion

		#region Geometry

		public override RectangleF DrawingBounds {
			// With no rotation, the untransformed bounds are returned directly.
			get { return (rotation == 0) ? bounds : Transform.Apply(bounds); }
		}

		#endregion

		#region Xml Serialization

		public override void ToXml(XmlWriter writer)
		{
			writer.WriteStartElement("ornamentField");
			// Keeps the version read by Parse or copied from a template; a field built with the
			// default constructor has none and writes the static Version.
			writer.WriteAttributeString("version", (!string.IsNullOrEmpty(version)) ? version : Version);

			// Writes the raw field rather than the Location getter, so saving performs no
			// resolution.
			if (!String.IsNullOrEmpty(location))
				writer.WriteAttributeString("location", location);

			base.ToXml(writer);
			writer.WriteEndElement();
		}

		#endregion

		#region Cloning

		public override object Clone()
		{
			return new OrnamentField(this);
		}
		#endregion
	}
}
