/*
 * Abstract drawing surface through which pages, graphics and photos are rendered: subclasses
 * supply the primitives (transform, clipping, fills, strokes, images, text) and this base class
 * builds composite drawing on top of them. A page is drawn between BeginPage, which resets
 * per-page state and derives ScaleFactor from document size and target bounds, and EndPage, which
 * paints and empties the Overlay queue and then the border. DrawPhoto chooses a full
 * representation or a thumbnail, falls back to placeholder text, and records warning or error
 * symbols. ShowMarks(Graphic) and ShowMarks(Page) capture focus and selection while drawing, and
 * ShowMarks() paints them afterwards. Most helpers swap Ctm temporarily and restore it before
 * returning.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Drawing.Imaging;
using System.Security.Permissions;

using Fenrinix.Core.Utils;

namespace Fenrinix.Core {
	public abstract class Device {
		public const double Arc90 = 0.5522847498;

		public const float Dpi = 140.0f;

		/// <summary>
		/// Keys passed to GetString; the base GetString returns null for every key, so placeholder
		/// text is skipped unless a subclass supplies strings.
		/// </summary>
		public enum Strings {
			Undefined,
			ImageFieldPlaceholder,
			ImageFieldLoading,
			ImageFieldErrored,
			TextFieldPlaceholder,
			FrontCover,
			FrontCoverReverse,
			BackCover,
			BackCoverReverse,
			DisabledPage,
		};

		/// <summary>
		/// Each error or warning value carries the Small or Large bit plus its own bit, so testing
		/// against Large alone selects the symbol size, as DrawPhoto does when picking an 18 or 34
		/// inset.
		/// </summary>
		[Flags]
		public enum SymbolType {
			Undefined = 0,
			Small = 1 << 0,
			Large = 1 << 1,
			ErrorSmall = Small | (1 << 2),
			ErrorLarge = Large | (1 << 3),
			WarningSmall = Small | (1 << 4),
			WarningLarge = Large | (1 << 5),
		};

		/// <summary>
		/// Deferred drawing step handed to Effect.Paint, so an effect decides when and how the
		/// actual drawing runs against a device.
		/// </summary>
		public abstract class DrawCommand {
			public DrawCommand() {
			}

			public abstract void Invoke(Device device);
		};

		public class DrawImageCommand : Device.DrawCommand {
			public readonly Image Image;
			public readonly RectangleF ToRect;
			public readonly RectangleF FromRect;

			public DrawImageCommand(Image image, RectangleF toRect, RectangleF fromRect) {
				Image = image;
				ToRect = toRect;
				FromRect = fromRect;
			}

			public override void Invoke(Device device) {
				device.DrawImage(Image, ToRect, FromRect);
			}
		};

		public class DrawPlaceholderCommand : Device.DrawCommand {
			public readonly string Text;
			public readonly RectangleF Bounds;
			public readonly PhotoBox PhotoBox;

			/// <summary>
			/// Draws up to three layers in order: an image from GetImage sized for photoBox, then
			/// the translucent Placeholder mask, then the hint text. Each layer is controlled by
			/// its own flag. The image and mask checks compare against the whole flag value, and
			/// the text also needs a non-null string.
			/// </summary>
			public static void Invoke(Device device, string text, RectangleF bounds, PhotoBox photoBox) {
				if ((device.Flags & DeviceFlags.PaintPlaceholdersWithoutImages) != DeviceFlags.PaintPlaceholdersWithoutImages) {
					Image image = device.GetImage(photoBox.Size);
					if (image != null) {
						// The source rectangle is aligned to fill bounds with no focus offset and
						// zoom 1.
						device.DrawImage(image, bounds, Geometry.AlignRectangle(bounds.Size, image.Size, PointF.Empty, 1.0f, new SizeF(1.0f, 1.0f)));
					}
				}
				if ((device.Flags & DeviceFlags.PaintPlaceholdersWithoutMask) != DeviceFlags.PaintPlaceholdersWithoutMask) {
					device.FillRectangle(DeviceBrushes.Placeholder, bounds);
				}
				if ((device.Flags & DeviceFlags.PaintHints) != 0 && text != null) {
					device.ShowString(text, DeviceBrushes.PlaceholderText, bounds);
				}
			}

			public DrawPlaceholderCommand(string text, RectangleF bounds, PhotoBox photoBox) {
				Text = text;
				Bounds = bounds;
				this.PhotoBox = photoBox;
			}

			public override void Invoke(Device device) {
				Invoke(device, Text, Bounds, this.PhotoBox);
			}
		};

		/// <summary>
		/// Rectangle paired with the transform in effect when it was captured, so ShowMarks can
		/// redraw it later in the same coordinate space even after Ctm has changed.
		/// </summary>
		public struct RectangleTF {
			public static readonly Device.RectangleTF Empty;
			public Transform Transform;
			public RectangleF Data;

			static RectangleTF() {
				Empty = new Device.RectangleTF(Rectangle.Empty);
			}

			public RectangleTF(RectangleF data) {
				Data = data;
				Transform = Transform.Identity;
			}
			public RectangleTF(RectangleF data, Transform transform) {
				Data = data;
				Transform = transform;
			}

			public bool IsEmpty {
				get {
					return Data.IsEmpty;
				}
			}
		};

		public struct Symbol {
			public readonly Device.SymbolType Type;
			public readonly PointF Location;

			public Symbol(Device.SymbolType type, PointF location) {
				Type = type;
				Location = location;
			}
		};

		public readonly static GraphicFont Font;
		public readonly static StringFormat Formatter;

		/// <summary>
		/// Set by ShowMarks(Graphic) during drawing and consumed by ShowMarks(); both start Empty,
		/// which ShowMarks() skips.
		/// </summary>
		protected Device.RectangleTF focusRect;
		protected Device.RectangleTF selectionRect;

		public int Index;
		public bool IgnoreSymbols;
		public Pen Border;
		public RectangleF DirtyRect;
		public SizeF ScaleFactor;
		public DeviceState State;
		public List<Graphic> Overlay;
		public Transform RootCtm;
		public Transform PageCtm;
		public RectangleF BackgroundRect;
		public RectangleF DocumentRect;
		/// <summary>
		/// Flags, Focus and Selection are fixed at construction; ShowMarks compares Focus and
		/// Selection by reference against pages and graphics.
		/// </summary>
		public readonly DeviceFlags Flags;
		public readonly object Focus;
		public readonly object Selection;
		/// <summary>
		/// Filled by DrawPhoto with locations already mapped through Ctm, so ShowMarks draws them
		/// with an identity transform.
		/// </summary>
		public readonly List<Device.Symbol> Symbols;
		public PointF Offset;
		public IDeviceDelegate Delegate;
		public CalendarEvent EditingCalendarEvent;

		/// <summary>
		/// Shared bold font and a centered, single-line, ellipsis-trimmed format; ShowString uses
		/// both.
		/// </summary>
		static Device() {
			Font = new GraphicFont(18.0f, FontStyle.Bold);
			Formatter = new StringFormat();
			Formatter.LineAlignment = StringAlignment.Center;
			Formatter.Alignment = StringAlignment.Center;
			Formatter.Trimming = StringTrimming.EllipsisCharacter;
			Formatter.FormatFlags = StringFormatFlags.NoWrap;
		}

		/// <summary>
		/// Builds a 2p by 2p tile with c1 in the top-left and bottom-right squares and c2 in the
		/// other two. For example, p = 8 gives a 16x16 bitmap, which a texture brush repeats as a
		/// checkerboard.
		/// </summary>
		public static Image CreateCheckerImage(Color c1, Color c2, int p) {
			Image result = new Bitmap(p * 2, p * 2, PixelFormat.Format24bppRgb);
			using (Graphics g = Graphics.FromImage(result)) {
				using (Brush b1 = new SolidBrush(c1)) {
					g.FillRectangle(b1, new Rectangle(0, 0, p, p));
					g.FillRectangle(b1, new Rectangle(p, p, p, p));
				}
				using (Brush b2 = new SolidBrush(c2)) {
					g.FillRectangle(b2, new Rectangle(p, 0, p, p));
					g.FillRectangle(b2, new Rectangle(0, p, p, p));
				}
			}
			return result;
		}
		public static Brush CreateCheckerBrush(Color c1, Color c2, int p) {
			return new TextureBrush(CreateCheckerImage(c1, c2, p));
		}

		/// <summary>
		/// Index stays -1 and State stays Undefined until BeginPage runs.
		/// </summary>
		public Device(DeviceFlags options, object focus, object selection) {
			State = DeviceState.Undefined;
			Index = -1;
			IgnoreSymbols = false;
			Delegate = null;
			BackgroundRect = Rectangle.Empty;
			DocumentRect = Rectangle.Empty;
			EditingCalendarEvent = null;
			Overlay = new List<Graphic>();
			Offset = PointF.Empty;
			RootCtm = Transform.Identity;
			PageCtm = Transform.Identity;
			Flags = options;
			Focus = focus;
			Selection = selection;
			Symbols = new List<Device.Symbol>();
			ScaleFactor = new SizeF(1.0f, 1.0f);
			focusRect = Device.RectangleTF.Empty;
			selectionRect = Device.RectangleTF.Empty;
		}

		public bool BeginPage(SizeF documentSize, RectangleF bounds) {
			return BeginPage(documentSize, bounds, -1);
		}
		/// <summary>
		/// Returns false and leaves all state untouched when bounds has zero or negative width or
		/// height; otherwise rounds the document size and starts the page with no margin.
		/// </summary>
		public bool BeginPage(SizeF documentSize, RectangleF bounds, int index) {
			if (bounds.Width > 0.0f && bounds.Height > 0.0f) {
				BeginPage(Size.Round(documentSize), Margin.Empty, bounds, index);
				return true;
			} else {
				return false;
			}
		}
		/// <summary>
		/// Clears the previous page's overlay, border and offset before setting the new page
		/// geometry.
		/// </summary>
		public virtual void BeginPage(Size paperSize, Margin paperMargin, RectangleF bounds, int index) {
			Overlay.Clear();
			Border = null;
			Offset = PointF.Empty;
			Index = index;
			DocumentRect = new Rectangle(0, 0, paperSize.Width, paperSize.Height);
			// For an odd index the background starts at the inner margin; the width is always
			// reduced by the inner margin; then 8 is added on every side. Example: paper 1000x700,
			// inner 20, index 1 gives (20,0,980,700), inflated to (12,-8,996,716). Index -1 gives
			// a remainder of -1 in C#, so it takes the even branch.
			BackgroundRect = RectangleF.Inflate(new RectangleF(
				Index % 2 == 1 ? paperMargin.Inner : 0.0f,
				0.0f,
				paperSize.Width - paperMargin.Inner,
				paperSize.Height),
				8.0f,
				8.0f);
			State = DeviceState.Normal;
			// Maps document units to target units; bounds 500 wide for a 1000-wide document gives
			// 0.5.
			ScaleFactor = new SizeF(
				bounds.Width / DocumentRect.Width,
				bounds.Height / DocumentRect.Height);
		}

		/// <summary>
		/// The overlay is painted before the border, so the border ends up on top of it.
		/// </summary>
		public virtual void EndPage() {
			PaintOverlay();
			if ((Flags & DeviceFlags.PaintBorder) != 0 && Border != null) {
				PaintBorder(Border);
			}
			State = DeviceState.Undefined;
		}

		/// <summary>
		/// The delegate is called with Ctm reset to RootCtm, so it draws in root space; the
		/// caller's transform is restored afterwards.
		/// </summary>
		public virtual void BeforeGraphics(Page page) {
			if (Delegate != null) {
				Transform ctm = Ctm;
				Ctm = RootCtm;
				Delegate.BeforeGraphics(this, page);
				Ctm = ctm;
			}
		}
		public virtual void AfterGraphics(Page page) {
			if (Delegate != null) {
				Transform ctm = Ctm;
				Ctm = RootCtm;
				Delegate.AfterGraphics(this, page);
				Ctm = ctm;
			}
		}

		/// <summary>
		/// Base image and string lookups return null, which makes the drawing code skip the
		/// matching image or text.
		/// </summary>
		public virtual Image GetImage(Size size) {
			return null;
		}
		public virtual Image GetImage(DeviceImage image) {
			return null;
		}
		public virtual Image GetImage(DocumentCover cover) {
			return null;
		}
		public virtual string GetString(Device.Strings str) {
			return null;
		}

		/// <summary>
		/// Convenience wrappers that concatenate an affine transform or a pure translation;
		/// UndoTranslate concatenates the negated offset to undo a matching Translate(p).
		/// </summary>
		public void Concat(float a, float b, float c, float d, float x, float y) {
			Concat(new Transform(a, b, c, d, x, y));
		}
		public void Translate(PointF p) {
			Translate(p.X, p.Y);
		}
		public void Translate(int x, int y) {
			Concat(new Transform(1.0f, 0.0f, 0.0f, 1.0f, x, y));
		}
		public void Translate(float x, float y) {
			Concat(new Transform(1.0f, 0.0f, 0.0f, 1.0f, x, y));
		}
		public void UndoTranslate(PointF p) {
			Translate(-p.X, -p.Y);
		}

		/// <summary>
		/// Uses a rounded path only when both radii are positive; otherwise falls back to a plain
		/// rectangle.
		/// </summary>
		public void FillRectangle(Brush brush, RectangleF rect, float rx, float ry) {
			if (rx > 0.0f && ry > 0.0f) {
				using (GraphicsPath path = Bezier.Create(rect, rx, ry)) {
					FillPath(brush, path);
				}
			} else {
				FillRectangle(brush, rect);
			}
		}

		public void DrawRectangle(Pen pen, RectangleF rect, float rx, float ry, float blur) {
			if (rx > 0.0f && ry > 0.0f) {
				using (GraphicsPath path = Bezier.Create(rect, rx, ry)) {
					DrawPath(pen, path, blur);
				}
			} else {
				DrawRectangle(pen, rect, blur);
			}
		}

		public abstract SmoothingMode SmoothingMode { get; set; }
		public abstract InterpolationMode InterpolationMode { get; set; }
		public abstract TextRenderingHint TextRenderingHint { get; set; }
		public abstract Transform Ctm { get; set; }
		/// <summary>
		/// SaveGState returns an opaque token that must be passed back to RestoreGState.
		/// </summary>
		public abstract Object SaveGState();
		public abstract void RestoreGState(Object gState);
		public abstract void Concat(Transform transform);
		public abstract void ClipPath(GraphicsPath path);
		public abstract void ClipRectangle(RectangleF rect);
		public virtual void ClipRectangleExclude(Rectangle rect) {
		}
		public abstract void FillEllipse(Brush brush, RectangleF rect);
		public abstract void FillPath(Brush brush, GraphicsPath path);
		public abstract void FillRectangle(Brush brush, RectangleF rect);
		public abstract void DrawEffect(String id, RectangleF bounds);
		public abstract void DrawEllipse(Pen pen, RectangleF rect, float blur);
		public virtual void PaintBorder(Pen pen) {
		}
		public abstract void DrawImage(Image image, RectangleF toRect, RectangleF fromRect);
		public abstract void DrawLine(Pen pen, PointF from, PointF to, float blur);
		public abstract void DrawPath(Pen pen, GraphicsPath path, float blur);
		public abstract void DrawRectangle(Pen pen, RectangleF rect, float blur);
		public abstract void DrawString(String str, GraphicFont font, Brush brush, RectangleF rect, StringFormat format, string substituteText);
		public void DrawRectangle(Pen pen, RectangleF rect) { DrawRectangle(pen, rect, 0.0f); }
		public void DrawString(String str, GraphicFont font, Brush brush, RectangleF rect, StringFormat format) { DrawString(str, font, brush, rect, format, null); }

		/// <summary>
		/// Marks the device as being in Overlay state and shifts by Offset around the painting,
		/// skipping the shift when Offset is empty. The list is cleared afterwards, so each queued
		/// graphic paints once.
		/// </summary>
		protected void PaintOverlay() {
			if (Overlay.Count > 0) {
				State = DeviceState.Overlay;
				if (!Offset.IsEmpty) {
					Translate(Offset);
				}
				foreach (Graphic graphic in Overlay) {
					graphic.Paint(this);
				}
				if (!Offset.IsEmpty) {
					UndoTranslate(Offset);
				}
				Overlay.Clear();
			}
		}

		/// <summary>
		/// Requests a representation sized to bounds in device units, doubled in width for a
		/// two-page spread, then draws only the half that belongs to this page. Locking
		/// Representations keeps the lookup and the drawing under one lock.
		/// </summary>
		public virtual bool DrawPhoto(Photo photo, RectangleF bounds, PageSpreadStyle spread, IPhotoClient client) {
			bool drawn = false;

			if (photo != null) {
				lock (photo.Representations) {
					Image image;
					RectangleF rect;
					if ((Flags & DeviceFlags.PaintThumbnails) == 0 && (image = photo.GetRepresentation(client, new PhotoBox(Size.Round(new SizeF((spread == PageSpreadStyle.Single ? 1.0f : 2) * bounds.Width * ScaleFactor.Width, bounds.Height * ScaleFactor.Height)), PointF.Empty, 1.0f))) != null) {
						rect = new RectangleF(PointF.Empty, image.Size);
						if (spread != PageSpreadStyle.Single) {
							// 14 document units are converted to image pixels and used as an
							// inset. Example: bounds width 400 and image width 1600 give dx 56 and
							// a half width of 800, so X becomes 56; for RightToLeft X becomes 56 +
							// 800 - 112 = 744.
							float dx = (float)Math.Round(14.0f / bounds.Width * rect.Width);
							rect.Width *= 0.5f;
							rect.X += dx;
							if (spread == PageSpreadStyle.RightToLeft) {
								rect.X += rect.Width - 2.0f * dx;
							}
						}
						DrawImage(image, bounds, rect);
						drawn = true;
					} else if ((image = photo.GetThumbnail(client)) != null) {
						if (spread == PageSpreadStyle.LeftToRight || spread == PageSpreadStyle.RightToLeft) {
							rect = Geometry.AlignRectangle(new SizeF(bounds.Width * 2, bounds.Height), image.Size);
							float dx = (float)Math.Round(14.0f / bounds.Width * rect.Width);
							rect.Width *= 0.5f;
							rect.X += dx;
							if (spread == PageSpreadStyle.RightToLeft) {
								rect.X += rect.Width - 2.0f * dx;
							}
							rect = Rectangle.Round(rect);
						} else {
							rect = Geometry.AlignRectangle(bounds.Size, image.Size);
						}
						DrawImage(image, bounds, rect);
						drawn = true;
					}
				}
			}
			return drawn;
		}
		public bool DrawPhoto(Photo photo, Effect effect, RectangleF bounds, PointF focus, float zoom, IPhotoClient client) {
			return DrawPhoto(photo, effect, bounds, focus, zoom, client, true);
		}
		/// <summary>
		/// Returns true only when some image was drawn; placeholder text and symbols are still
		/// produced when it returns false.
		/// </summary>
		public virtual bool DrawPhoto(Photo photo, Effect effect, RectangleF bounds, PointF focus, float zoom, IPhotoClient client, bool preserveAspectRatio) {
			Device.SymbolType symbol = Device.SymbolType.Undefined;
			bool drawn = false;
			string text = null;

			if (photo != null) {
				lock (photo.Representations) {
					RectangleF rect = RectangleF.Empty;
					Image image;
					// A representation is requested at bounds scaled to device units with the
					// given focus and zoom, then drawn whole; the thumbnail path instead picks its
					// source area through AlignRectangle.
					if ((Flags & DeviceFlags.PaintThumbnails) == 0 && (image = photo.GetRepresentation(client, new PhotoBox(Size.Round(Geometry.Mul(bounds.Size, ScaleFactor)), focus, zoom))) != null) {
						rect = new RectangleF(PointF.Empty, image.Size);
						drawn = true;
					} else if ((image = photo.GetThumbnail(client)) != null) {
						rect = Geometry.AlignRectangle(bounds.Size, image.Size, focus, zoom, new SizeF(1.0f, 1.0f));
						drawn = true;
					}
					if (drawn) {
						// The effect is used only when it reports it can paint these bounds; it
						// receives a command so it controls the draw.
						if (effect != null && effect.CanPaint(bounds)) {
							effect.Paint(this, new Device.DrawImageCommand(image, bounds, rect), bounds);
						} else {
							DrawImage(image, bounds, rect);
						}
						// Adds a warning when the photo is too small for the bounds: WarningSmall
						// if it would still suffice at 65% of the size, otherwise WarningLarge.
						if (preserveAspectRatio && (Flags & DeviceFlags.PaintHints) != 0 && !photo.IsLargeEnough(new PhotoBox(bounds.Size, focus, zoom))) {
							(symbol) = ((photo.IsLargeEnough(new PhotoBox(Geometry.Mul(bounds.Size, 0.65f), focus, zoom))) ? (Device.SymbolType.WarningSmall) : (Device.SymbolType.WarningLarge));
						}
					} else if (photo.State == PhotoState.Invalid) {
						// An invalid photo shows the error text and, with hints on, an ErrorSmall
						// symbol; any other undrawn photo shows the loading text.
						text = GetString(Device.Strings.ImageFieldErrored);
						if ((Flags & DeviceFlags.PaintHints) != 0) {
							symbol = Device.SymbolType.ErrorSmall;
						}
					} else {
						text = GetString(Device.Strings.ImageFieldLoading);
					}
				}
			} else if ((Flags & DeviceFlags.PaintPlaceholders) != 0) {
				// With no photo, placeholder text appears only when PaintPlaceholders is set.
				text = GetString(Device.Strings.ImageFieldPlaceholder);
			}
			if (text != null) {
				// The box passed on is bounds in device units, which the placeholder command uses
				// to request its image.
				SizeF box = Geometry.Mul(bounds.Size, ScaleFactor);
				if (effect != null && effect.CanPaint(bounds)) {
					effect.Paint(this, new Device.DrawPlaceholderCommand(text, bounds, new PhotoBox(box, focus, zoom)), bounds);
				} else {
					Device.DrawPlaceholderCommand.Invoke(this, text, bounds, new PhotoBox(box, focus, zoom));
				}
			}
			if (symbol != Device.SymbolType.Undefined && !IgnoreSymbols) {
				// The symbol is inset from the bottom-right corner by 34 for large or 18 for
				// small, then mapped through Ctm. Example: bounds (0,0,200,100) with a small
				// symbol gives (182,82) before mapping.
				float r = ((symbol & Device.SymbolType.Large) != 0) ? 34.0f : 18.0f;
				PointF location = new PointF(bounds.X + bounds.Width - r, bounds.Y + bounds.Height - r);
				Symbols.Add(new Device.Symbol(symbol, Ctm.Apply(location)));
			}
			return drawn;
		}

		/// <summary>
		/// Paints the collected marks with antialiasing. It first sets DirtyRect to the whole
		/// document so ShowString is not culled. It draws the focus outline, the symbols, and the
		/// selection outline unless Selection equals Focus, which is already outlined. Knobs are
		/// drawn only when the selection is a Graphic.
		/// </summary>
		public void ShowMarks() {
			SmoothingMode smoothingMode = SmoothingMode;
			DirtyRect = DocumentRect;
			SmoothingMode = SmoothingMode.AntiAlias;
			if (!focusRect.IsEmpty) {
				Transform ctm = Ctm;
				Ctm = focusRect.Transform;
				ShowRectangle(DevicePens.Highlight, focusRect.Data);
				Ctm = ctm;
			}
			if (Symbols.Count > 0) {
				Transform ctm = Ctm;
				Ctm = Transform.Identity;
				foreach (Device.Symbol item in Symbols) {
					ShowSymbol(item);
				}
				Ctm = ctm;
			}
			if (!selectionRect.IsEmpty) {
				Transform ctm = Ctm;
				Ctm = selectionRect.Transform;
				if (!Object.Equals(Selection, Focus)) {
					ShowRectangle(DevicePens.Knob, selectionRect.Data);
				}
				if (Selection is Graphic) {
					ShowKnobs(selectionRect.Data);
				}
				Ctm = ctm;
			}
			SmoothingMode = smoothingMode;
		}

		/// <summary>
		/// A focused page only sets Border, which EndPage paints when PaintBorder is set.
		/// </summary>
		public void ShowMarks(Page page) {
			if (Focus == page) {
				Border = DevicePens.Highlight;
			}
		}
		/// <summary>
		/// Captures bounds together with the current Ctm. For fragment focus or selection it does
		/// so only when the graphic is the fragment's owner and implements IFragment.
		/// </summary>
		public void ShowMarks(Graphic graphic) {
			if (Focus == graphic) {
				focusRect = new Device.RectangleTF(graphic.Bounds, Ctm);
			} else if (Focus is GraphicFragment) {
				GraphicFragment f = (GraphicFragment)Focus;
				if (f.Graphic == graphic && graphic is IFragment) {
					focusRect = new Device.RectangleTF(((IFragment)graphic).GetFragmentRectangle(f.Tag), Ctm);
				}
			}
			if (Selection == graphic) {
				selectionRect = new Device.RectangleTF(graphic.Bounds, Ctm);
			} else if (Selection is GraphicFragment) {
				GraphicFragment f = (GraphicFragment)Selection;
				if (f.Graphic == graphic && graphic is IFragment) {
					selectionRect = new Device.RectangleTF(((IFragment)graphic).GetFragmentRectangle(f.Tag), Ctm);
				}
			}
		}

		/// <summary>
		/// Draws a filled and outlined ellipse, temporarily forcing antialiasing.
		/// </summary>
		public void ShowKnob(RectangleF rect, Brush fill, Pen stroke) {
			SmoothingMode smoothingMode = SmoothingMode;
			SmoothingMode = SmoothingMode.AntiAlias;
			FillEllipse(fill, rect);
			DrawEllipse(stroke, rect, 0.0f);
			SmoothingMode = smoothingMode;
		}
		/// <summary>
		/// Knob positions are computed in device space from the current Ctm, then drawn with an
		/// identity transform, so knobs keep a constant size at any zoom. A line joins the second
		/// knob (MidXMinY) to the rotation handle, whose knob is one unit smaller.
		/// </summary>
		public void ShowKnobs(RectangleF r) {
			Transform ctm = Ctm;
			Knob[] knobs = Knob.Find(r, ctm, new KnobStyle[] {
				KnobStyle.MinXMidY, KnobStyle.MidXMinY, KnobStyle.MidXMaxY, KnobStyle.MaxXMidY,
				KnobStyle.MinXMinY, KnobStyle.MinXMaxY, KnobStyle.MaxXMinY, KnobStyle.MaxXMaxY,
			});
			PointF rotLocation = Knob.FindRot(r, ctm, Knob.RotDist);
			Brush fill = DeviceBrushes.Knob;
			Pen stroke = DevicePens.Knob;
			float size = Knob.Size;
			Ctm = Transform.Identity;
			DrawLine(stroke, Point.Round(knobs[1].Location), Point.Round(rotLocation), 0.0f);
			ShowKnob(new Knob(KnobStyle.MinXMidY, rotLocation).GetBounds(size - 1), fill, stroke);
			foreach (Knob knob in knobs) {
				ShowKnob(knob.GetBounds(size), fill, stroke);
			}
			Ctm = ctm;
		}

		/// <summary>
		/// Draws the image at its own pixel size centered on the transformed point, ignoring any
		/// scale or rotation in Ctm, and rounds it to whole pixels.
		/// </summary>
		public void ShowImage(Image image, PointF center) {
			Transform ctm = Ctm;
			SizeF size = image.Size;
			center = ctm.Apply(center);
			Ctm = Transform.Identity;
			DrawImage(image, Rectangle.Round(new RectangleF(center.X - size.Width * 0.5f, center.Y - size.Height * 0.5f, size.Width, size.Height)), new RectangleF(PointF.Empty, size));
			Ctm = ctm;
		}
		/// <summary>
		/// When Ctm is only a scale plus offset, the rectangle is mapped by hand and rounded to
		/// whole pixels for a crisp outline. For example, (10,10,50,20) with A = D = 1.5 and X = Y
		/// = 3 gives (18,18,75,30). Any other transform is drawn as a transformed path.
		/// </summary>
		public void ShowRectangle(Pen pen, RectangleF rect) {
			Transform ctm = Ctm;
			Ctm = Transform.Identity;
			if (ctm.IsPrimitive) {
				rect.X = (float)Math.Round(rect.X * ctm.A + ctm.X);
				rect.Y = (float)Math.Round(rect.Y * ctm.D + ctm.Y);
				rect.Width = (float)Math.Round(rect.Width * ctm.A);
				rect.Height = (float)Math.Round(rect.Height * ctm.D);
				DrawRectangle(pen, rect, 0.0f);
			} else {
				using (GraphicsPath path = Bezier.Create(rect, ctm)) {
					DrawPath(pen, path, 0.0f);
				}
			}
			Ctm = ctm;
		}
		/// <summary>
		/// Skips the text when rect does not touch DirtyRect.
		/// </summary>
		public void ShowString(String text, Brush brush, RectangleF rect) {
			if (Geometry.HitTest(DirtyRect, rect)) {
				DrawString(text, Font, brush, rect, Formatter, null);
			}
		}
		public virtual void ShowSymbol(Device.Symbol symbol) {
		}
	};
}
