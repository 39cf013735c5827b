using System;
using System.Drawing;

namespace Fenrinix.Core
{
  public interface IPhotoClient
  {
    void OnPhotoLoaded(Photo photo);
  }

  public interface IPhotoGraphic
  {
    Photo Photo { get; }
  }

  public interface IDeviceDelegate
  {
    void BeforeGraphics(Device device, Page page);
    void AfterGraphics(Device device, Page page);
  }

  public interface IFragment
  {
    int GetFragmentTag(PointF point);
    RectangleF GetFragmentRectangle(int tag);
  }

  public interface IDocumentSynchronizationContext
  {
    bool InvokeRequired { get; }
    IAsyncResult BeginInvoke(Delegate method, object[] args);
  }

  public delegate void DocumentEventHandler(Document document, DocumentEventArgs e);
  public delegate void DocumentIOEventHandler(Document document, long index, long length);
  public delegate void DocumentSynchronizedHandler(Document document);

  public enum BackgroundBackdrop { Unknown, Light, Dark }

  [Flags]
  public enum DeviceFlags
  {
    None = 0,
    PaintBackground = 1 << 0,
    PaintHints = 1 << 1,
    PaintPlaceholders = 1 << 2,
    PaintBorder = 1 << 3,
    PaintThumbnails = 1 << 4,
    PaintShadow = 1 << 5,
    // Placeholders painted without the mask or without the sample image: tested as whole values.
    PaintPlaceholdersWithoutMask = PaintPlaceholders | 1 << 6,
    PaintPlaceholdersWithoutImages = PaintPlaceholders | 1 << 7,
    PaintBoundingBox = 1 << 8,
    SubstituteText = 1 << 9,
    ExludeInnerEdge = 1 << 10
  }

  public enum DeviceImage { BackLeft, BackRight, ShadowLeft, ShadowRight }

  public enum DeviceState { Undefined, Normal, Overlay }

  public enum DocumentCompression { None, TarGZip }

  /// <summary>
  /// Cover bits line up with DocumentCoverType: Photo, Laminated (soft), Kapa and Folio (hard).
  /// Default and the back mask carry the Plain bit, which keeps them out of the cover lists.
  /// </summary>
  [Flags]
  public enum DocumentCover
  {
    Plain = 1,
    Default = Plain,
    Photo = 2,
    Laminated = 4,
    Kapa = 8,
    Folio = 16,
    BackSmartMask = Plain | 256 | 512
  }

  public enum DocumentCoverBack { Smart = 0, Black = 256, White = 512 }

  [Flags]
  public enum DocumentCoverType { Soft = 4, Hard = 8 | 16, Photo = 2, All = Soft | Hard | Photo }

  public enum DocumentReformatStyle { SizeToFit, DeleteOutOfBounds }

  public enum DocumentStyle { Undefined, Photobook, Photocalendar, Postcard, Poster, PosterPaper, PosterCanvas, PosterKapa5, PosterKapa10 }

  [Flags]
  public enum DocumentValidationResult { OK = 0, BlankPages = 1, BlankTexts = 2, BlankPhotos = 4, LowQualityPhotos = 8, InvalidPhotos = 16 }

  public enum LayoutKind { Any, Similar, Exact }

  public enum PageSpreadStyle { None, Single, LeftToRight, RightToLeft }

  /// <summary>None, Normal and Regular are one style, the inner page: the views test None or Normal.</summary>
  public enum PageStyle { Regular, None = Regular, Normal = Regular, FrontCover, BackCover, FrontCoverReverse, BackCoverReverse, PhotoCover }

  public enum PaperKind { Unknown, Portrait, Landscape, Square }

  public enum PhotoState { Unknown, Valid, Invalid }

  public enum ShadowStyle { Generic }

  [Flags]
  public enum ItemFlags
  {
    None = 0,
    Fixed = 1,
    Locked = 2,
    Hidden = 4,
    Disabled = 8,
    NoUndo = 16,
    Overlay = 32,
    All = Fixed | Locked | Hidden | Disabled | NoUndo | Overlay
  }
}
