using System;
using System.Drawing;

namespace Fenrinix.Core.Utils
{
  /// <summary>
  /// Works with colorimetric.
  /// </summary>
  public class Mixer
  {
    /// <summary>
    /// Makes the specified color 10% lighter.
    /// </summary>
    /// <param name="c">Source color.</param>
    public static Color Lighter(Color c)
    {
      // Adds a fixed 22 to each channel, clamped to 0..255, and keeps alpha: (250, 10, 100)
      // becomes (255, 32, 122).
      return Clamp(c.R + 22, c.G + 22, c.B + 22, c.A);
    }

    /// <summary>
    /// Makes the specified color 20% lighter.
    /// </summary>
    /// <param name="c">Source color.</param>
    public static Color Light(Color c)
    {
      return Clamp(c.R + 44, c.G + 44, c.B + 44, c.A);
    }

    /// <summary>
    /// Makes the specified color 10% darker.
    /// </summary>
    /// <param name="c">Source color.</param>
    public static Color Darker(Color c)
    {
      // Subtracts 22 per channel with the same clamp: (10, 100, 200) becomes (0, 78, 178).
      return Clamp(c.R - 22, c.G - 22, c.B - 22, c.A);
    }

    /// <summary>
    /// Makes the specified color 20% darker.
    /// </summary>
    /// <param name="c">Source color.</param>
    public static Color Dark(Color c)
    {
      return Clamp(c.R - 44, c.G - 44, c.B - 44, c.A);
    }

    /// <summary>
    /// Returns Color structure within Alpha=255 and the specified RGB channels.
    /// </summary>
    public static Color Clamp(int r, int g, int b)
    {
      return Color.FromArgb(
       (r > 255) ? 255 : ((r < 0) ? 0 : r),
       (g > 255) ? 255 : ((g < 0) ? 0 : g),
       (b > 255) ? 255 : ((b < 0) ? 0 : b));
    }

    /// <summary>
    /// Returns Color structure within the specified ARGB channels.
    /// </summary>
    public static Color Clamp(int r, int g, int b, int a)
    {
      return Color.FromArgb(
       (a > 255) ? 255 : ((a < 0) ? 0 : a),
       (r > 255) ? 255 : ((r < 0) ? 0 : r),
       (g > 255) ? 255 : ((g < 0) ? 0 : g),
       (b > 255) ? 255 : ((b < 0) ? 0 : b));
    }

    /// <summary>
    /// Opacity.
    /// </summary>
    public static Color Opacity(Color c1, Color c2, int o)
    {
      // o is the percentage taken from c1, the rest from c2, and the result always has alpha 255.
      // Example: o = 25, c1.R = 200, c2.R = 100 gives 50 + 75 = 125. An o outside 0..100
      // extrapolates and is then clamped.
      return Clamp(
          (int)((c1.R * (o / 100f)) + (c2.R * (1.0f - (o / 100f)))),
          (int)((c1.G * (o / 100f)) + (c2.G * (1.0f - (o / 100f)))),
          (int)((c1.B * (o / 100f)) + (c2.B * (1.0f - (o / 100f)))));
    }

    /// <summary>
    /// SoftLight.
    /// </summary>
    public static Color SoftLight(Color c1, Color c2, int o)
    {
      // The blended colour is mixed back over c1, so o = 100 gives the full effect and o = 0
      // returns c1's channels.
      return Opacity(Clamp(
          SoftLightMath(c1.R, c2.R),
          SoftLightMath(c1.G, c2.G),
          SoftLightMath(c1.B, c2.B)), c1, o);
    }

    /// <summary>
    /// Overlay.
    /// </summary>
    public static Color Overlay(Color c1, Color c2, int o)
    {
      return Opacity(Clamp(
          OverlayMath(c1.R, c2.R),
          OverlayMath(c1.G, c2.G),
          OverlayMath(c1.B, c2.B)), c1, o);
    }

    /// <summary>
    /// Calculates the overlay color component.
    /// </summary>
    private static int OverlayMath(int ibase, int blend)
    {
      double fbase = ibase / 255.0;
      double fblend = blend / 255.0;
      // Components are scaled to 0..1 and truncated on the way back: base 0.4 and blend 0.5 give 2
      // * 0.4 * 0.5 = 0.4, which is 102.
      if (fbase < 0.5)
        return (int)((2.0 * fbase * fblend) * 255);
      return (int)((1.0 - 2.0 * (1.0 - fbase) * (1.0 - fblend)) * 255);
    }

    /// <summary>
    /// Calculates the soft light color component.
    /// </summary>
    private static int SoftLightMath(int ibase, int blend)
    {
      double fbase = ibase / 255.0;
      double fblend = blend / 255.0;
      // Here the blend channel, not the base, selects the branch.
      if (fblend < 0.5)
        return (int)(((2.0 * fbase * fblend) + (Math.Pow(fbase, 2.0) * (1.0 - (2.0 * fblend)))) * 255);
      return (int)((Math.Sqrt(fbase) * (2.0 * fblend - 1.0) + (2.0 * fbase) * (1.0 - fblend)) * 255);
    }

  }//Mixer

}
