/*
 * Two value sets: photobook layout styles and poster sizes, from defaultSize to A3L.
 */
namespace Fenrinix.Core.Generators
{
  public enum PhotobookLayoutStyle { Basic, Few, Normal, Many }

  public enum PosterSize { defaultSize, A4, A4L, A3, A3L }
}
