/*
 * Represents one image file: its size, resolution, format and state are read on first decode, and
 * scaled images are built lazily for clients. GetThumbnail makes a thumbnail at most 256 pixels on
 * a side. GetRepresentation registers a client against a PhotoBox and queues a
 * RepresentationFromFileTask on TaskScheduler.Default, which decodes the file and installs the
 * image; the client then asks again after OnPhotoLoaded. The Representations dictionary doubles as
 * the lock for the representations and the optional hot cache. The hot cache holds the full
 * decoded original, shared by tasks through a Guard count, so each new box is cropped from memory
 * instead of rereading the file.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections.Generic;
using System.Drawing.Imaging;
using Fenrinix.Core.Utils;

namespace Fenrinix.Core
{
	public class Photo : IDisposable
	{
		public static readonly SizeF MinSize         = new SizeF(32, 32);
		public static readonly SizeF MidSize         = new SizeF(200, 200);
		public static readonly Size UnitSize         = new Size(1, 1);
		public static readonly int ThumbnailSize     = 256;
		public static readonly int DefaultRefreshDelay = 200;

		/// <summary>
		/// Unknown means no decode has finished yet; GetThumbnail only loads while the state is
		/// Unknown.
		/// </summary>
		protected PhotoState state;
		protected Image thumbnail;

		protected Size size;
		protected SizeF dpi;
		protected ImageFormat format;
		protected long length;

		protected DateTime lastUpdate;
		protected bool allowRepresentations;

		/// <summary>
		/// Non-null only while AllowHotCache is on; the Photo itself holds one Guard on it.
		/// </summary>
		protected Representation hotCache;

		public readonly Dictionary<PhotoBox, Representation> Representations;

		public string Location;
		/// <summary>
		/// A value from 1 to 5000 makes a representation task sleep this many milliseconds first
		/// and then check whether its client still wants the box; any other value disables the
		/// wait.
		/// </summary>
		public int RefreshDelay;

		public class Representation : IDisposable
		{
			public Image Image;
			public PhotoState State;
			/// <summary>
			/// Count of current holders; Dispose frees Image only when this is zero, so a task that
			/// raised it can keep using the image after the owner lets go.
			/// </summary>
			public int Guard;

			public readonly List<IPhotoClient> Clients;

			public Representation()
			{
				Image = null;
				Guard = 0;
				State = PhotoState.Unknown;
				Clients = new List<IPhotoClient>();
			}

			~Representation() { Dispose(false); }

			// public methods

			public void Dispose()
			{
				Dispose(true); GC.SuppressFinalize(this);
			}

			// protected methods

			protected void Dispose(bool disposing)
			{
				// if nobody is using the representation (locked resource), dispose of it
				if (Guard == 0 && Image != null) { Image.Dispose(); Image = null; }
			}
		}

		protected class ThumbnailFromFileTask : ITask
		{
			protected Photo photo;
			protected IPhotoClient client;

			public ThumbnailFromFileTask(Photo photo, IPhotoClient client)
			{
				this.photo = photo;
				this.client = client;
			}

			// ITask implementation

			public bool Run()
			{
				// Rechecking the state makes duplicate or late tasks for an already loaded photo
				// do nothing.
				if (photo.state == PhotoState.Unknown)
				{
					PhotoState state;
					photo.thumbnail = CreateImage(PhotoBox.Empty, photo.Location, photo, false, false, out state);
					photo.state = state;
				}
				return true;
			}

			public void Complete()
			{
				client.OnPhotoLoaded(photo);
			}

			public bool Equals(ITask obj)
			{
				ThumbnailFromFileTask comparand = obj as ThumbnailFromFileTask;
				if (comparand == null) { return false; }
				if (comparand == this) { return true; }
				if (photo != comparand.photo) { return false; }
				if (client != comparand.client) { return false; }
				return true;
			}
			public bool MatchID(object id)
			{
				if (id != photo) { return false; }
				return true;
			}
		}

		/// <summary>
		/// Decodes one box for one client on a worker, then installs the result only if that box
		/// and client are still registered when decoding ends.
		/// </summary>
		protected class RepresentationFromFileTask : ITask
		{
			protected Photo photo;
			protected PhotoBox box;
			protected IPhotoClient client;
			protected bool result;

			public RepresentationFromFileTask(Photo photo, PhotoBox box, IPhotoClient client)
			{
				this.photo = photo;
				this.client = client;
				this.box = box;
				this.result = false;
			}

			// ITask implementation

			public bool Run()
			{
				Representation hotCache = null;
				int dt = photo.RefreshDelay;
				bool isActive = false;

				if (dt > 0 && dt <= 5000)
				{
					// The first check decides whether to sleep. After the sleep, result is reset
					// so the check under the next lock alone decides.
					lock (photo.Representations) { isActive = IsActive(); }
					if (isActive) { System.Threading.Thread.Sleep(dt); isActive = false; this.result = false; }
				}
				lock (photo.Representations)
				{
					// Guard++ under the lock keeps the shared original alive even if AllowHotCache
					// is turned off or Clear runs while this task decodes.
					isActive = IsActive(); hotCache = photo.hotCache; if (hotCache != null) { hotCache.Guard++; }
				}
				if (isActive && !result)
				{
					PhotoState state = PhotoState.Unknown; Image  image = null;

					// create an image out of thin air for the box

					if (hotCache != null)
					{
						// The hot cache is filled on first use with the uncropped original
						// (original = true), so later boxes skip the file.
						if (hotCache.Image == null) { hotCache.Image = CreateImage(PhotoBox.Empty, photo.Location, null, true, false, out state); }
						if (hotCache.Image != null) { image = CreateImage(box, hotCache.Image, new PhotoBox(hotCache.Image.Size)); state = PhotoState.Valid; }
					}
					else { image = CreateImage(box, photo.Location, null, false, false, out state); }

					// install the image into the photo's representation

					if (image != null)
					{
						isActive = false; Representation rep;
						lock (photo.Representations)
						{
							if (photo.Representations.TryGetValue(box, out rep))
							{
								result = true;
								// The image is stored only if no other task filled this entry and
								// a client still waits for it; otherwise the image is disposed
								// below.
								if (rep.Image == null && rep.Clients.Count > 0) { rep.Image = image; rep.State = state; isActive = true; }
							}
							// Releasing here and nulling the local keeps the final release below
							// from dropping the Guard a second time.
							if (hotCache != null) { hotCache.Guard--; hotCache.Dispose(); hotCache = null; }
						}
						// if the photo has not been cached, dispose of it now
						if (!isActive) { image.Dispose(); }
					}
				}
				// release the unlocked hotCache, if any
				if (hotCache != null)
				{
					// Covers the paths that made no image: the task was inactive, the box already
					// had an image, or decoding failed.
					lock (photo.Representations) { hotCache.Guard--; hotCache.Dispose(); }
				}
				return true;
			}
			public void Complete()
			{
				// result is set only when the box had an image or this task found its entry still
				// present, so clients are not woken for nothing.
				if (result) { client.OnPhotoLoaded(photo); }
			}

			public bool Equals(ITask obj)
			{
				RepresentationFromFileTask comparand = obj as RepresentationFromFileTask;
				if (comparand == null) { return false; }
				if (comparand == this) { return true; }
				if (photo != comparand.photo) { return false; }
				if (client != comparand.client) { return false; }
				if (!box.Equals(comparand.box)) { return false; }
				return true;
			}
			public bool MatchID(object id)
			{
				if (id != photo) { return false; }
				return true;
			}

			// protected methods

			protected bool IsActive()
			{
				Representation rep; bool isActive = false;
				// Besides answering, this sets result when the box already has an image, which
				// makes Run skip decoding.
				if (photo.Representations.TryGetValue(box, out rep) && rep.Clients.Contains(client))
				{ isActive = true; if (rep.Image != null) { result = true; } }
				return isActive;
			}
		}

		// static methods

		public static bool IsLargeEnough(SizeF imageSize, PhotoBox photoBox)
		{ return IsLargeEnough(photoBox.Size, Geometry.AlignRectangle(photoBox.Size, imageSize, photoBox.Focus, photoBox.Zoom, UnitSize).Size, new SizeF(140, 140)); }
		/// <summary>
		/// Pass 72 dpi as the third argument.
		/// </summary>
		public static bool IsLargeEnough(SizeF imageSize, SizeF photoSize) { return IsLargeEnough(imageSize, photoSize, new SizeF(72, 72)); }
		/// <summary>
		/// Fixed ratios are used: the check passes when photoSize/140 ≥ imageSize/72 on both axes.
		/// For example, MidSize 200 needs a photo at least 389 pixels wide and tall (200/72 ≈ 2.78,
		/// 389/140 ≈ 2.78).
		/// </summary>
		public static bool IsLargeEnough(SizeF imageSize, SizeF photoSize, SizeF photoDpi)
		{
			if (imageSize.Width / 72 > photoSize.Width / 140) { return false; }
			if (imageSize.Height / 72 > photoSize.Height / 140) { return false; }
			return true;
		}

		// underlying routines for converting raw image files into thumbnails

		public static Image CreateImage(string location, PhotoBox box)
		{
			// Copies the source metadata into the result. A failed load returns null, and the
			// state is discarded.
			PhotoState thrash;
			return CreateImage(box, location, null, false, true, out thrash);
		}

		protected static Image CreateImage(PhotoBox outBox, Image inImage, PhotoBox inBox)
		{
			Image outImage = null;

			if (outBox.IsEmpty)
			{
				// An empty box means a thumbnail, so the output is fitted to a 256-pixel square.
				outBox.Size = Size.Round(Geometry.Fit(new Size(ThumbnailSize, ThumbnailSize), SizeF.Empty, inImage.Size));
				outImage = inImage.GetThumbnailImage(outBox.Size.Width, outBox.Size.Height, ThumbnailCallback, IntPtr.Zero);
			}
			else
			{
				// we make an assumption that size == inImage.Size !!!

				Size size      = inImage.Size;
				RectangleF src = outBox.GetImageRect(size);
				outImage       = new Bitmap(outBox.Size.Width, outBox.Size.Height);

				using (Graphics g = Graphics.FromImage(outImage))
				{  // we need a Source.Width = Destination.Width = size.Width form

					g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
					// The source rect is drawn at its own size at the origin, and this transform
					// stretches it to the output. Example: a 1000×500 source into a 200×100 box
					// gives a scale of 0.2, 0.2.
					g.ScaleTransform    (outBox.Size.Width / src.Width, outBox.Size.Height / src.Height);
					g.DrawImage         (inImage, new RectangleF(PointF.Empty, src.Size), src, GraphicsUnit.Pixel);
				}
			}

			return outImage;
		}
		/// <summary>
		/// Decodes a file, either whole (original) or via a stream into a scaled copy. When photo
		/// is given, it records that photo's size, dpi and format. Errors become a state instead of
		/// an exception.
		/// </summary>
		protected static Image CreateImage(PhotoBox outBox, string location, Photo photo, bool original, bool copyMetadata, out PhotoState state)
		{
			Image outImage = null;

			state = PhotoState.Valid;
			try
			{
				if (original)
				{
					outImage = Image.FromFile(location, true);
				}
				else
				{
					using (Stream stream = new FileStream(location, FileMode.Open, FileAccess.Read))
					using (Image inImage = Image.FromStream(stream, true, false))
					{
						if (photo != null)
						{
							photo.size = inImage.Size;
							photo.dpi = new SizeF(inImage.HorizontalResolution, inImage.VerticalResolution);
							photo.format = inImage.RawFormat;
						}
						if ((outImage = CreateImage(outBox, inImage, new PhotoBox(inImage.Size))) != null)
						{
							if (copyMetadata) { using (Exif exif = new Exif(inImage)) { exif.CopyTo(outImage); } }
						}
					}
				}
			}
			catch (FileNotFoundException) { state = PhotoState.Invalid; }
			catch (IOException)           { state = PhotoState.Unknown; }
			catch (Exception)             { state = PhotoState.Invalid; Log.Warning("Encountered invalid image ('{0}')", location); }

			return outImage;
		}

		/// <summary>
		/// GetThumbnailImage requires an abort callback. This one never aborts.
		/// </summary>
		protected static bool ThumbnailCallback() { return true; }

		// high level interface

		public Photo(FileInfo info)
		{
			state = PhotoState.Unknown; hotCache = null;
			// Length and write time are kept so Invalidate can detect a changed file. The format
			// stays Exif until the first decode.
			Location = info.FullName; thumbnail = null; size = Size.Empty; dpi = SizeF.Empty; format = ImageFormat.Exif; length = info.Length;
			lastUpdate = info.LastWriteTimeUtc; allowRepresentations = true; RefreshDelay = 0;
			Representations = new Dictionary<PhotoBox, Representation>();
		}
		public Photo(string location, PhotoState state)
		{
			// Only invalid photos can be built from a bare path, as PhotoProxy does. Length -1 and
			// DateTime.MinValue mark the missing file data.
			if (state != PhotoState.Invalid) { throw new ArgumentException("Only invalid images are supported"); }
			this.state = state; hotCache = null;
			Location = location; thumbnail = null; size = Size.Empty; dpi = SizeF.Empty; format = ImageFormat.Exif; length = -1;
			allowRepresentations = true; lastUpdate = DateTime.MinValue; RefreshDelay = 0;
			Representations = new Dictionary<PhotoBox, Representation>();
		}
		~Photo() { Dispose(false); }

		// public properties

		public bool AllowRepresentations
		{
			get { return allowRepresentations; }
			set { allowRepresentations = value; }
		}
		public bool AllowHotCache
		{
			get { return hotCache == null ? false : true; }
			// Turning on creates an empty cache holding one Guard. Turning off drops that Guard,
			// so the image is freed now, or by the last running task that still guards it.
			set
			{
				lock (Representations)
				{
					if (AllowHotCache != value)
					{
						if (hotCache != null) { hotCache.Guard--; hotCache.Dispose(); hotCache = null; }
						else                  { hotCache = new Representation(); hotCache.Guard++; }
					}
				}
			}
		}

		public List<IPhotoClient> Clients
		{
			get
			{
				List<IPhotoClient> clients = new List<IPhotoClient>();
				// GetRepresentation keeps each client in at most one representation, so a client
				// normally appears here once.
				foreach (KeyValuePair<PhotoBox, Representation> p in Representations) { clients.AddRange(p.Value.Clients); }
				return clients;
			}
		}
		public long Length             { get { return length; } }
		public SizeF Dpi               { get { return dpi; } }
		public string FileName         { get { return Path.GetFileName(Location); } }
		public ImageFormat Format      { get { return format; } }
		public string Name             { get { return Path.GetFileNameWithoutExtension(Location); } }
		public Size Size               { get { return size; } }
		public PhotoState State        { get { return state; } }

		// abstract interface implementation - IDisposable

		public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }

		// public high level functions

		public bool IsLargeEnough()                  { return IsLargeEnough(MidSize,                  Size, Dpi); }
		public bool IsLargeEnough(SizeF imageSize)   { return IsLargeEnough(imageSize,                Size, Dpi); }
		/// <summary>
		/// Compares the box size with the photo size as aligned into the box with MinSize, using
		/// the same 72/140 ratio.
		/// </summary>
		public bool IsLargeEnough(PhotoBox photoBox) { return IsLargeEnough(photoBox.Size, Geometry.AlignRectangle(photoBox.Size, Size, photoBox.Focus, photoBox.Zoom, MinSize).Size, Dpi); }

		public void Abort()
		{
			// Removes queued tasks of this photo; their MatchID compares by reference with this
			// Photo.
			TaskScheduler.Default.Queue.Remove(this);
		}
		public void Wait()
		{
			// Polls every 50 ms until no queued task of this photo remains.
			while (TaskScheduler.Default.Queue.Contains(this)) { System.Threading.Thread.Sleep(50); }
		}
		public void Clear()
		{
			// dispose of thumbnail
			if (thumbnail != null) { thumbnail.Dispose(); thumbnail = null; }

			// dispose of representations
			lock (Representations)
			{
				foreach (KeyValuePair<PhotoBox, Representation> p in Representations) { p.Value.Dispose(); }
				Representations.Clear();
				// A fresh hot cache replaces the old one, so AllowHotCache stays on. The old one
				// is freed once running tasks release their Guards.
				if (hotCache != null) { hotCache.Guard--; hotCache.Dispose(); hotCache = new Representation(); hotCache.Guard++; }
			}
		}
		public void Clear(IPhotoClient client)
		{
			PhotoBox box;
			lock (Representations)
			{
				box = PhotoBox.Empty;
				foreach (KeyValuePair<PhotoBox, Representation> p in Representations)
				{ if (p.Value.Clients.Contains(client)) { p.Value.Clients.Remove(client); box = p.Key; break; } }
				if (!box.IsEmpty && Representations[box].Clients.Count == 0)
				{ Representations[box].Dispose(); Representations.Remove(box); }
			}
		}

		public Image GetThumbnail() { return GetThumbnail(null); }
		public virtual Image GetThumbnail(IPhotoClient client)
		{
			if (state == PhotoState.Unknown)
			{
				// With a client, loading is queued and null or the old thumbnail is returned until
				// OnPhotoLoaded. Without one, the file is decoded at once.
				if (client != null) { TaskScheduler.Default.Queue.Add(new ThumbnailFromFileTask(this, client), 1); }
				else                { thumbnail = CreateImage(PhotoBox.Empty, Location, this, false, false, out state); }
			}
			return thumbnail;
		}
		public virtual Image GetRepresentation(IPhotoClient client, PhotoBox box)
		{
			if (allowRepresentations && State == PhotoState.Valid && client != null && !box.IsEmpty)
			{
				// Clamping before lookup makes equal requests share one dictionary key.
				box.Clamp(Size);
				Representation rep;
				if (Representations.TryGetValue(box, out rep))
				{
					if (!rep.Clients.Contains(client))
					{
						// The client leaves its previous box first. A task is queued only if no
						// image exists yet; the current image, possibly null, is returned.
						Clear(client); rep.Clients.Add(client);
						if (rep.Image == null) { TaskScheduler.Default.Queue.Add(new RepresentationFromFileTask(this, box, client)); }
					}
					return rep.Image;
				}
				else
				{
					PhotoBox emptyBox = PhotoBox.Empty;
					foreach (KeyValuePair<PhotoBox, Representation> p in Representations)
					if (emptyBox.IsEmpty && p.Value.Clients.Contains(client))
					{ p.Value.Clients.Remove(client); emptyBox = p.Key; }
					rep = new Representation(); rep.Clients.Add(client); Representations[box] = rep;
					TaskScheduler.Default.Queue.Add(new RepresentationFromFileTask(this, box, client));
					// The old box is dropped only after the new one is added, and only if no other
					// client still uses it.
					if (!emptyBox.IsEmpty && Representations[emptyBox].Clients.Count == 0)
					{ Representations[emptyBox].Dispose(); Representations.Remove(emptyBox); }
				}
			}
			return null;
		}

		// other helper functions - internally used

		public bool Invalidate(FileInfo info)
		{
			DateTime updateTime = info.LastWriteTimeUtc; long fileLength = info.Length; bool hasChanged = false;
			if (!lastUpdate.Equals(updateTime) || length != fileLength)
			{ Dispose(true); state = PhotoState.Unknown; lastUpdate = updateTime; length = fileLength; hasChanged = true; }
			return hasChanged;
		}
		public override string ToString()
		{
			// Builds a debug text such as "name+T256+R200,150(h1&h2)": T for a thumbnail, H for a
			// filled hot cache (with the photo size), and R for each filled representation with
			// its clients' hash codes.
			string str = Name; lock(Representations)
			{
				if (thumbnail != null) { str += "+T" + ThumbnailSize; }
				if (hotCache != null && hotCache.Image != null) { str += "+H" + Size.Width + "," + Size.Height; }
				foreach (KeyValuePair<PhotoBox, Representation> p in Representations)
				{
					if (p.Value.Image != null)
					{
						str += "+R" + p.Value.Image.Width + "," + p.Value.Image.Height + "(";
						for (int i = 0; i < p.Value.Clients.Count; i++)
						{ if (i > 0) { str += "&"; } str += p.Value.Clients[i].GetHashCode(); }
						str += ")";
					}
				}
			}
			return str;
		}

		// helper functions

		protected void Dispose(bool disposing)
		{
			// Only an explicit Dispose touches the task queue. The finalizer path just frees the
			// images.
			if (disposing) { Abort(); Wait(); }
			Clear();
		}
	}
}
