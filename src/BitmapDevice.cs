/*
 * Implements the abstract drawing Device on top of a System.Drawing Graphics surface. Most clip,
 * fill, transform and state calls are passed straight to that Graphics. Static fields load the
 * placeholder, error, warning and navigation images and the localized strings once; GetImage,
 * GetString and ShowSymbol choose among them. BeginPage saves the Graphics state, sets quality
 * modes, clips to the page, maps document coordinates onto the page bounds and converts the dirty
 * rectangle into document space. EndPage paints the overlay and restores that state, so each
 * BeginPage must be matched by one EndPage. Lines, ellipses, rectangles and paths with blur above
 * 0.5 become a soft gradient fill instead of a stroke.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Reflection;
using System.Resources;
using Fenrinix.Core;
using Fenrinix.Core.Utils;

namespace Fenrinix
{
    public class BitmapDevice : Device
    {
        /// <summary>
        /// Resolves bitmaps from the "Fenrinix.Resources.Effect" resource set for keys that begin
        /// with "@", caching each lookup under its full key.
        /// </summary>
        public class Images
        {
            protected ResourceManager resources;
            /// <summary>
            /// Keyed by the full key including the "@". A lookup that yields null is stored as
            /// null, so a missing or non-Bitmap resource is not looked up again. A lookup that
            /// throws is not stored and is retried on the next request.
            /// </summary>
            protected Dictionary<string, Bitmap> hotCache;
            public Images()
            {
                resources = new ResourceManager("Fenrinix.Resources.Effect", Assembly.GetExecutingAssembly());
                hotCache = new Dictionary<string, Bitmap>();
            }
            public Bitmap this[string key]
            {
                get
                {
                    Bitmap bm = null;
                    // A null key, or one without the "@" prefix, returns null without touching the
                    // resource set.
                    if (key != null && key.StartsWith("@"))
                    {
                        if (hotCache.TryGetValue(key, out bm))
                        {
                            return bm;
                        }
                        try
                        {
                            // The "@" is stripped before the resource lookup. An object that is
                            // not a Bitmap becomes null through the as-cast.
                            bm = resources.GetObject(key.Substring(1)) as Bitmap;
                            hotCache[key] = bm;
                        }
                        catch (Exception) { }
                    }
                    if (bm != null)
                    {
                        // Only a freshly loaded bitmap reaches this line, because cache hits
                        // return earlier. The 96 dpi resolution is set once, on the shared
                        // instance that every later caller receives.
                        bm.SetResolution(96, 96);
                    }
                    return bm;
                }
            }
        }

        /// <summary>
        /// Each image is loaded once, when the type is first used, and any of them may be null if
        /// its resource is missing. Every consumer below checks for null or passes the value
        /// through.
        /// </summary>
        public static readonly Image PlaceholderImage64 = Localized.Image["Placeholder.Tiny"];
        public static readonly Image PlaceholderImage128 = Localized.Image["Placeholder.Small"];
        public static readonly Image PlaceholderImage256 = Localized.Image["Placeholder.Medium"];
        public static readonly Image PlaceholderImage512 = Localized.Image["Placeholder.Large"];
        public static readonly Image ErrorSmallImage = Localized.Image["Error.Small"];
        public static readonly Image ErrorLargeImage = Localized.Image["Error.Medium"];
        public static readonly Image WarningSmallImage = Localized.Image["Warning.Small"];
        public static readonly Image WarningLargeImage = Localized.Image["Warning.Medium"];
        public static readonly Image BackLeftImage = Localized.Image["BackLeft.Medium"];
        public static readonly Image BackRightImage = Localized.Image["BackRight.Medium"];
        public static readonly string ImageFieldPlaceholder = Localized.String["ImageFieldPlaceholder.Info"];
        public static readonly string ImageFieldLoading = Localized.String["LoadingPlaceholder.Info"];
        public static readonly string ImageFieldError = Localized.String["ImageLoadError.Info"];
        public static readonly string TextFieldPlaceholder = Localized.String["TextFieldPlaceholder.Info"];
        public static readonly string DisabledPage = Localized.String["DisabledPage.Info"];
        /// <summary>
        /// Shared by every device. DrawEffect resolves effect ids through it.
        /// </summary>
        public static readonly Images Image = new Images();
        /// <summary>
        /// Default grid size supplied by the five-argument constructor.
        /// </summary>
        public const float GridSize = 32;

        protected Graphics graphics;
        /// <summary>
        /// Graphics state saved in BeginPage and restored in EndPage. It is null outside a page.
        /// </summary>
        protected GraphicsState pageState;
        /// <summary>
        /// Page rectangle in surface coordinates, set by BeginPage and used by PaintBorder.
        /// </summary>
        private RectangleF pageBounds;
        /// <summary>
        /// Repaint region in surface coordinates, as passed to the constructor. BeginPage converts
        /// it into document coordinates for each page.
        /// </summary>
        private RectangleF pageDirtyRect;

        /// <summary>
        /// Focus and selection default to null.
        /// </summary>
        public BitmapDevice(Graphics graphics, DeviceFlags options, RectangleF dirtyRect)
            : this(graphics, options, dirtyRect, null, null)
        { }
        /// <summary>
        /// Grid color and size default to DeviceColors.Grid and GridSize.
        /// </summary>
        public BitmapDevice(Graphics graphics, DeviceFlags options, RectangleF dirtyRect, object focus, object selection)
            : this(graphics, options, dirtyRect, focus, selection, DeviceColors.Grid, GridSize)
        { }
        public BitmapDevice(
            Graphics graphics, DeviceFlags options, RectangleF dirtyRect,
            object focus, object selection,
            Color gridColor, float gridSize)
            : base(options, focus, selection)
        {
            this.graphics = graphics;
            this.pageState = null;
            this.pageDirtyRect = dirtyRect;
        }
        public override Image GetImage(Size size)
        {
            // The size passes through ToNearestBase2 first. Then the larger edge chooses the
            // biggest placeholder whose threshold it reaches, stepping down when that image is
            // null. Example: if the rounded size is 256x128, the edge is 256, so
            // PlaceholderImage256 is returned if it loaded, otherwise PlaceholderImage128,
            // otherwise PlaceholderImage64.
            size = ((SizeF)size).ToNearestBase2();
            var edge = size.Width > size.Height ? size.Width : size.Height;
            if (edge >= 512 && PlaceholderImage512 != null)
            {
                return PlaceholderImage512;
            }
            else if (edge >= 256 && PlaceholderImage256 != null)
            {
                return PlaceholderImage256;
            }
            else if (edge >= 128 && PlaceholderImage128 != null)
            {
                return PlaceholderImage128;
            }
            // Edges below 128, or missing larger images, end here. This image may itself be null.
            return PlaceholderImage64;
        }
        public override Image GetImage(DeviceImage image)
        {
            switch (image)
            {
                // Only the two back-navigation images are mapped. Every other value yields null.
                case DeviceImage.BackLeft: return BackLeftImage;
                case DeviceImage.BackRight: return BackRightImage;
                default: return null;
            }
        }
        public override Image GetImage(DocumentCover cover)
        {
            // The resource name is the cover value's name plus a size suffix: ".Medium" when
            // painting thumbnails and ".Large" otherwise.
            var name = cover.ToString();
            name += (Flags & DeviceFlags.PaintThumbnails) != 0
                           ? ".Medium"
                           : ".Large";
            return Localized.Image[name];
        }
        public override string GetString(Strings str)
        {
            switch (str)
            {
                case Strings.FrontCover:
                    // Front and back cover titles come from the paginator. The reverse sides use
                    // their own resource strings.
                    return DocumentViewPaginator.GetLocalizedString(PageStyle.FrontCover, false, false, 0);
                case Strings.FrontCoverReverse:
                    return Localized.String["FrontCoverReverse.Info"];
                case Strings.BackCover:
                    return DocumentViewPaginator.GetLocalizedString(PageStyle.BackCover, false, false, 0);
                case Strings.BackCoverReverse:
                    return Localized.String["BackCoverReverse.Info"];
                case Strings.ImageFieldErrored: return ImageFieldError;
                case Strings.ImageFieldLoading: return ImageFieldLoading;
                case Strings.ImageFieldPlaceholder: return ImageFieldPlaceholder;
                case Strings.TextFieldPlaceholder: return TextFieldPlaceholder;
                case Strings.DisabledPage: return DisabledPage;
                default: return null;
            }
        }
        public override void ShowSymbol(Symbol symbol)
        {
            // Only the four error and warning symbol types draw anything. Other types, and symbols
            // whose image did not load, are skipped silently.
            switch (symbol.Type)
            {
                case SymbolType.ErrorSmall:
                    if (ErrorSmallImage != null) ShowImage(ErrorSmallImage, symbol.Location);
                    break;
                case SymbolType.ErrorLarge:
                    if (ErrorLargeImage != null) ShowImage(ErrorLargeImage, symbol.Location);
                    break;
                case SymbolType.WarningSmall:
                    if (WarningSmallImage != null) ShowImage(WarningSmallImage, symbol.Location);
                    break;
                case SymbolType.WarningLarge:
                    if (WarningLargeImage != null) ShowImage(WarningLargeImage, symbol.Location);
                    break;
            }
        }
        public override SmoothingMode SmoothingMode
        {
            get { return graphics.SmoothingMode; }
            set { graphics.SmoothingMode = value; }
        }
        public override InterpolationMode InterpolationMode
        {
            get { return graphics.InterpolationMode; }
            set { graphics.InterpolationMode = value; }
        }
        public override TextRenderingHint TextRenderingHint
        {
            get { return graphics.TextRenderingHint; }
            set { graphics.TextRenderingHint = value; }
        }
        public override Transform Ctm
        {
            // Each read wraps the current Graphics transform in a new Transform. Each write
            // replaces the whole transform.
            get { return new Transform(graphics.Transform); }
            set { graphics.Transform = value.ToMatrix(); }
        }
        public override object SaveGState()
        {
            return graphics.Save();
        }
        public override void RestoreGState(object gState)
        {
            // gState must be a value that SaveGState returned on this same device.
            graphics.Restore(gState as GraphicsState);
        }
        public override void ClipRectangle(RectangleF rect)
        {
            // Narrows the current clip; it never widens it.
            graphics.IntersectClip(rect);
        }
        public override void ClipRectangleExclude(Rectangle rect)
        {
            using (var path = new GraphicsPath())
            {
                path.AddRectangle(rect);
                path.CloseFigure();
                // Exclude removes the rectangle from the current clip rather than replacing the
                // clip.
                graphics.SetClip(path, CombineMode.Exclude);
            }
        }
        public override void ClipPath(GraphicsPath path)
        {
            graphics.SetClip(path, CombineMode.Intersect);
        }
        public override void FillEllipse(Brush brush, RectangleF rect)
        {
            graphics.FillEllipse(brush, rect);
        }
        public override void FillPath(Brush brush, GraphicsPath path)
        {
            graphics.FillPath(brush, path);
        }
        public override void FillRectangle(Brush brush, RectangleF rect)
        {
            graphics.FillRectangle(brush, rect);
        }
        public override void PaintBorder(Pen pen)
        {
            GraphicsState gs = null;
            // With ExludeInnerEdge set on a numbered page, the border is clipped so one vertical
            // side is cut. For even indexes the clip ends 2 units short of the page's right side,
            // which removes the right border line. For odd indexes it starts 2 units inside the
            // page's left side, which removes the left border line. The clip reaches 2 units above
            // and below, so the top and bottom lines survive.
            if ((Flags & DeviceFlags.ExludeInnerEdge) != 0 && Index != -1)
            {
                // The state is saved only when the edge-exclusion clip is applied, and it is
                // restored right after the border is drawn.
                gs = graphics.Save();
                graphics.IntersectClip(new RectangleF(pageBounds.X + ((Index % 2) == 1 ? 2 : -4), pageBounds.Y - 2,
                                                      pageBounds.Width + 2, pageBounds.Height + 4));
            }
            // The page bounds are rounded to whole units and inset by 1 on each side. The border
            // is then drawn as an unblurred stroke, since blur is 0.
            DrawRectangle(pen, Rectangle.Inflate(Rectangle.Round(pageBounds), -1, -1), 0);
            if (gs != null)
            {
                graphics.Restore(gs);
            }
        }
        public override void DrawEffect(string id, RectangleF bounds)
        {
            // Ids without the "@" prefix, or with no matching resource, draw nothing. The whole
            // image, measured in pixels, is stretched into bounds.
            var image = Image[id];
            if (image != null)
            {
                DrawImage(image, bounds, new RectangleF(PointF.Empty, image.Size));
            }
        }
        public override void DrawEllipse(Pen pen, RectangleF rect, float blur)
        {
            // A blur of 0.5 or less draws a plain stroke. A larger blur builds a closed path and
            // hands it to DrawPath for the soft fill. DrawLine and DrawRectangle follow the same
            // rule.
            if (blur > 0.5f)
            {
                using (var path = new GraphicsPath())
                {
                    path.AddEllipse(rect);
                    path.CloseFigure();
                    DrawPath(pen, path, blur);
                }
            }
            else
            {
                graphics.DrawEllipse(pen, rect);
            }
        }
        public override void DrawImage(Image image, RectangleF toRect, RectangleF fromRect)
        {
            graphics.DrawImage(image, toRect, fromRect, GraphicsUnit.Pixel);
        }
        public override void DrawLine(Pen pen, PointF from, PointF to, float blur)
        {
            if (blur > 0.5f)
            {
                using (var path = new GraphicsPath())
                {
                    path.AddLine(from, to);
                    DrawPath(pen, path, blur);
                }
            }
            else
            {
                graphics.DrawLine(pen, from, to);
            }
        }
        public override void DrawPath(Pen pen, GraphicsPath path, float blur)
        {
            if (blur > 0.5f)
            {
                // For a blurred path, the clip is first intersected with the shape Bezier.Create
                // builds around the path's bounds. The state saved here is restored afterwards, so
                // the clip does not leak.
                var gs = SaveGState();
                using (var bezier = Bezier.Create(path.GetBounds(), 10))
                {
                    graphics.SetClip(bezier, CombineMode.Intersect);
                }
                // In a PathGradientBrush, position 0 is the path's outline and 1 is its center.
                // This blend therefore fades from transparent at the edge to the pen color at
                // alpha 180 by 10% of the way in, then holds it to the center. The pen's width
                // plays no part.
                using (var brush = new PathGradientBrush(path))
                {
                    var c = Color.FromArgb(180, pen.Color);
                    var cb = new ColorBlend(3)
                        {
                            Colors = new[] { Color.Transparent, c, c },
                            Positions = new[] { 0, 0.1F, 1 }
                        };
                    brush.WrapMode = WrapMode.Clamp;
                    brush.InterpolationColors = cb;
                    graphics.FillPath(brush, path);
                }
                if (gs != null)
                {
                    RestoreGState(gs);
                }
            }
            else
            {
                graphics.DrawPath(pen, path);
            }
        }
        public override void DrawRectangle(Pen pen, RectangleF rect, float blur)
        {
            if (blur > 0.5f)
            {
                using (var path = new GraphicsPath())
                {
                    path.AddRectangle(rect);
                    path.CloseFigure();
                    DrawPath(pen, path, blur);
                }
            }
            else
            {
                graphics.DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
            }
        }
        public override void DrawString(string str, GraphicFont font, Brush brush, RectangleF rect, StringFormat format, string substituteText)
        {
            // font.Data supplies the Graphics font.
            graphics.DrawString(str, font.Data, brush, rect, format);
        }
        public override void Concat(Transform transform)
        {
            // Graphics.MultiplyTransform prepends by default. Coordinates therefore pass through
            // the given transform before the existing one.
            graphics.MultiplyTransform(transform.ToMatrix());
        }
        public override void BeginPage(Size paperSize, Margin paperMargin, RectangleF bounds, int index)
        {
            RootCtm = Ctm; // save CTM on actual surface, so it can be restored after page
            // RootCtm is captured before the base call and before any page transform, so it holds
            // the surface's own transform.
            base.BeginPage(paperSize, paperMargin, bounds, index);
            pageBounds = bounds;
            // The state is saved before the shadow, quality modes, clip and page transform are
            // set, so the restore in EndPage undoes all of them. The shadow is painted before the
            // clip, so it can reach outside the page.
            pageState = graphics.Save();
            if ((Flags & DeviceFlags.PaintShadow) != 0)
            {
                Shadow.Generic.Paint(graphics, pageBounds);
            }
            graphics.CompositingQuality = CompositingQuality.HighQuality;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.InterpolationMode = InterpolationMode.Bilinear;
            graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
            // With border painting on, content is clipped 1 unit inside the page on every side.
            graphics.IntersectClip((Flags & DeviceFlags.PaintBorder) != 0
                                       ? RectangleF.Inflate(pageBounds, -1, -1)
                                       : pageBounds);
            // Maps DocumentRect onto the page bounds. Because the product is prepended, document
            // coordinates go through this mapping first and then through RootCtm.
            graphics.MultiplyTransform(new Transform(DocumentRect, bounds).ToMatrix());
            // The dirty area is moved into document coordinates, trimmed to the document, then
            // grown by 1 unit on every side. Example: a trimmed rectangle at 10,10 sized 20x20
            // becomes 9,9 sized 22x22.
            DirtyRect = pageDirtyRect.ConvertRect(pageBounds, DocumentRect);
            DirtyRect.Intersect(DocumentRect);
            DirtyRect.Inflate(1, 1);
            // Records the full transform in effect for drawing on this page.
            PageCtm = Ctm;
        }
        public override void EndPage()
        {
            // The overlay is painted before the restore, so it still draws under this page's clip
            // and transform.
            PaintOverlay();
            graphics.Restore(pageState);
            pageState = null;
            base.EndPage();
        }
    }
}
