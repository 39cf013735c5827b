/*
 * Defines a fixed catalogue of paper formats, grouped by product family in static arrays, plus
 * custom sizes built from width and height. It also lays a paper's pages out in a row or a column.
 * The static constructor fills every group once. Find and Parse look formats up by code or by
 * dimensions, scanning the groups in a fixed order and returning the first match. All instance
 * fields are readonly. Papers compare by area, then width, then height, and are equal only when
 * type, size, code and Xpc all match.
 */
using System;
using System.Collections.Generic;

using Fenrinix.Core.Utils;
using static Fenrinix.Core.Utils.Length;

using System.Drawing;

namespace Fenrinix.Core {
	/// <summary>
	/// Papírméret típus, adatok, műveletek az alapértelmezett papírméretekkel.
	/// </summary>

	public class Paper : IComparable {
		// Public formátum adatok:
		public static readonly Paper[] List;

		public static readonly Paper[] Cal;
		public static readonly Paper[] Postcards;

		public static readonly Paper[] Posters;
		public static readonly Paper[] PostersPaper;
		public static readonly Paper[] PostersKapa5;
		public static readonly Paper[] PostersKapa10;
		public static readonly Paper[] PostersCanvas;

		public static readonly Paper A3;
		public static readonly Paper A4;
		public static readonly Paper A3L;
		public static readonly Paper A4L;

		public static readonly Paper K1;
		public static readonly Paper K2;
		public static readonly Paper K3;
		public static readonly Paper K4;
		public static readonly Paper K5;
		public static readonly Paper K6;
		public static readonly Paper K7;
		public static readonly Paper K8;
		public static readonly Paper K9;
		public static readonly Paper K10;
		public static readonly Paper K11;
		public static readonly Paper K12;

		public static readonly Paper LS1;
		public static readonly Paper PT1;
		public static readonly Paper LS3;
		public static readonly Paper PT3;
		public static readonly Paper SQ1;
		public static readonly Paper SQ3;

		public static readonly Paper Default;

		// Public méret konstansok:
		public static readonly SizeF SpiralSize;
		public static readonly SizeF HoleSize;

		public static readonly SizeF MaxSize;
		public static readonly SizeF MinSize;

		/// <summary>
		/// Runs once, before Paper is first used. Each named field is assigned inside its array
		/// initialiser, so a field such as SQ3 is the very object stored in its array. Default
		/// reads SQ3, so it must be set after List is built.
		/// </summary>
		static Paper() {
			// List is the group that Find(width, height, style) searches for the Undefined and
			// Photobook styles. PT1 and SQ1 carry only Photo | Soft, while the others accept All.
			// Several formats share one Xpc value.
			List = new Paper[] {LS1 = new Paper(DocumentCoverType.All, CM(20.0f), CM(15.0f), "LS1", "FRLL1"),
				PT1 = new Paper(DocumentCoverType.Photo | DocumentCoverType.Soft, CM(15.0f), CM(20.0f), "PT1", "FRLL1"),
				LS3 = new Paper(DocumentCoverType.All, CM(27.0f), CM(19.0f), "LS3", "FRLL3"),
				PT3 = new Paper(DocumentCoverType.All, CM(19.0f), CM(27.0f), "PT3", "FRLL3"),
				SQ1 = new Paper(DocumentCoverType.Photo | DocumentCoverType.Soft, CM(15.0f), CM(15.0f), "SQ1", "FRLL1"),
				SQ3 = new Paper(DocumentCoverType.All, CM(20.0f), CM(20.0f), "SQ3", "FRLL3")};

			// Cal entries use the codes "1", "3" and "2". Find(string) checks List before Cal, so
			// a code resolves to the first group that contains it.
			Cal = new Paper[] {new Paper(DocumentCoverType.Soft, CM(25.0f), CM(20.0f), "1", "FKLL1"),
				new Paper(DocumentCoverType.Soft, CM(36.0f), CM(30.0f), "3", "FKLL3"),
				new Paper(DocumentCoverType.Soft, CM(38.0f), CM(30.0f), "2", "FKLL2")};

			Posters = new Paper[] {A3 = new Paper(CM(29.7f), CM(42.0f), "A3"),
				A4 = new Paper(CM(21.0f), CM(29.7f), "A4"),
				A3L = new Paper(CM(42.0f), CM(29.7f), "A3L"),
				A4L = new Paper(CM(29.7f), CM(21.0f), "A4L")};
			// Every rectangular code appears twice: first in its taller shape, then in its swapped
			// shape. For example, L1350 is built from CM(30) by CM(45) and then from CM(45) by
			// CM(30). Find(string) therefore always returns the first of the pair, while
			// Find(width, height) can reach both.
			PostersPaper = new Paper[] {new Paper(CM(30.0f), CM(45.0f), "L1350"),
				new Paper(CM(40.0f), CM(60.0f), "L2400"),
				new Paper(CM(50.0f), CM(75.0f), "L3750"),
				new Paper(CM(60.0f), CM(90.0f), "L5400"),
				new Paper(CM(45.0f), CM(30.0f), "L1350"),
				new Paper(CM(60.0f), CM(40.0f), "L2400"),
				new Paper(CM(75.0f), CM(50.0f), "L3750"),
				new Paper(CM(90.0f), CM(60.0f), "L5400"),
			    new Paper(CM(30.0f), CM(45.0f), "G1350"),
				new Paper(CM(40.0f), CM(60.0f), "G2400"),
				new Paper(CM(50.0f), CM(75.0f), "G3750"),
				new Paper(CM(60.0f), CM(90.0f), "G5400"),
			    new Paper(CM(45.0f), CM(30.0f), "G1350"),
				new Paper(CM(60.0f), CM(40.0f), "G2400"),
				new Paper(CM(75.0f), CM(50.0f), "G3750"),
				new Paper(CM(90.0f), CM(60.0f), "G5400"),
				new Paper(CM(30.0f), CM(45.0f), "M1350"),
				new Paper(CM(40.0f), CM(60.0f), "M2400"),
				new Paper(CM(50.0f), CM(75.0f), "M3750"),
				new Paper(CM(60.0f), CM(90.0f), "M5400"),
				new Paper(CM(45.0f), CM(30.0f), "M1350"),
				new Paper(CM(60.0f), CM(40.0f), "M2400"),
				new Paper(CM(75.0f), CM(50.0f), "M3750"),
				new Paper(CM(90.0f), CM(60.0f), "M5400"),
				new Paper(CM(25.0f), CM(25.0f), "L625"),
				new Paper(CM(35.0f), CM(35.0f), "L1225"),
				new Paper(CM(50.0f), CM(50.0f), "L2500"),
				new Paper(CM(60.0f), CM(60.0f), "L3600"),
				new Paper(CM(25.0f), CM(25.0f), "G625"),
				new Paper(CM(35.0f), CM(35.0f), "G1225"),
				new Paper(CM(50.0f), CM(50.0f), "G2500"),
				new Paper(CM(60.0f), CM(60.0f), "G3600"),
				new Paper(CM(25.0f), CM(25.0f), "M625"),
				new Paper(CM(35.0f), CM(35.0f), "M1225"),
				new Paper(CM(50.0f), CM(50.0f), "M2500"),
				new Paper(CM(60.0f), CM(60.0f), "M3600")};
			// Both fields refer to the same array object as PostersPaper, so they hold identical
			// entries. A change to an element through one is seen through all three.
			PostersKapa5 = PostersPaper;
			PostersKapa10 = PostersPaper;
			// The M codes here repeat codes already used in PostersPaper, but with other sizes.
			// Find(string) scans PostersPaper first, so Find("M1350") yields the PostersPaper
			// entry. These canvas entries are reached only through this array or a size lookup.
			PostersCanvas = new Paper[] {new Paper(CM(36.0f), CM(51.0f), "S1350"),
				new Paper(CM(46.0f), CM(66.0f), "S2400"),
				new Paper(CM(56.0f), CM(81.0f), "S3750"),
				new Paper(CM(51.0f), CM(36.0f), "S1350"),
				new Paper(CM(66.0f), CM(46.0f), "S2400"),
				new Paper(CM(81.0f), CM(56.0f), "S3750"),
				new Paper(CM(36.0f), CM(51.0f), "M1350"),
				new Paper(CM(46.0f), CM(66.0f), "M2400"),
				new Paper(CM(56.0f), CM(81.0f), "M3750"),
				new Paper(CM(51.0f), CM(36.0f), "M1350"),
				new Paper(CM(66.0f), CM(46.0f), "M2400"),
				new Paper(CM(81.0f), CM(56.0f), "M3750"),
				new Paper(CM(31.0f), CM(31.0f), "S625"),
				new Paper(CM(41.0f), CM(41.0f), "S1225"),
				new Paper(CM(56.0f), CM(56.0f), "S2500"),
				new Paper(CM(31.0f), CM(31.0f), "M625"),
				new Paper(CM(41.0f), CM(41.0f), "M1225"),
				new Paper(CM(56.0f), CM(56.0f), "M2500")};

			// K5 and K6 have the same size, as do K2 and LS1, and K4 and PT1. A size lookup
			// returns whichever entry is scanned first.
			Postcards = new Paper[] {K1 = new Paper(CM(26.0f), CM(18.0f), "K1"),
				K2 = new Paper(CM(20.0f), CM(15.0f), "K2"),
				K3 = new Paper(CM(18.0f), CM(26.0f), "K3"),
				K4 = new Paper(CM(15.0f), CM(20.0f), "K4"),
				K5 = new Paper(CM(20.0f), CM(20.0f), "K5"),
				K6 = new Paper(CM(20.0f), CM(20.0f), "K6"),
				K7 = new Paper(CM(18.0f), CM(13.0f), "K7"),
				K8 = new Paper(CM(15.0f), CM(10.0f), "K8"),
				K9 = new Paper(CM(20.0f), CM(10.0f), "K9"),
				K10 = new Paper(CM(13.0f), CM(18.0f), "K10"),
				K11 = new Paper(CM(10.0f), CM(15.0f), "K11"),
				K12 = new Paper(CM(10.0f), CM(20.0f), "K12")};

			Default = SQ3;

			SpiralSize = new SizeF(CM(0.4237f), CM(0.4237f));
			HoleSize = new SizeF(CM(0.55f), CM(0.55f));
			MaxSize = new SizeF(CM(27.0f), CM(27.0f));
			MinSize = new SizeF(CM(15.0f), CM(15.0f));
		}

		/// <summary>
		/// Cover types accepted by this format, as flags. The constructors that take no type set
		/// All.
		/// </summary>
		public readonly DocumentCoverType Type;

		/// <summary>
		/// The key that Find(string) matches and the text ToString returns. It is null for sizes
		/// made with Paper(int, int).
		/// </summary>
		public readonly string Code;
		/// <summary>
		/// For posters and postcards this equals Code. List and Cal entries give a separate value
		/// that several formats share. It is null for custom sizes.
		/// </summary>
		public readonly string Xpc;

		/// <summary>
		/// These are the rounded integer results of the constructor arguments. Equals, CompareTo,
		/// Find(width, height) and the layout methods all work on these integers.
		/// </summary>
		public readonly int Width;
		public readonly int Height;

		/// <summary>Az elemző metódus.</summary>
		/// <returns>Sikeres elemzés esetén a típust, egyébként <c>null</c>-t ad vissza.</returns>
		public static Paper Parse(string str) {
			// Tries a catalogue code first, then a "width,height" pair. For example, "200,150"
			// yields a new Paper with null Code. Extra comma-separated parts are ignored. A
			// missing comma, a bad number or a non-positive value leaves null, because every
			// exception is swallowed.
			Paper paper = null;

			if (str != null) {
				paper = Find(str);

				if (paper == null) {
					try {
						string[] a = str.Split(new char[] {','});

						int w = int.Parse(a[0]);
						int h = int.Parse(a[1]);

						if (w > 0 && h > 0) {
							paper = new Paper(w, h);
						}
					}
					catch (Exception) {}
				}
			}

			return paper;
		}

		/// <summary>
		/// Returns fallback, which may itself be null, whenever the plain Parse gives null.
		/// </summary>
		public static Paper Parse(string str, Paper fallback) {
			Paper paper = Parse(str);

			if (paper == null) {
				return fallback;
			}

			return paper;
		}

		/// <summary>Lekérdezi a kód szerint meghatározott típust.</summary>
		/// <param name="code">A típus kódja.</param>
		/// <returns>Keresés esetén a típus, hibás kód esetén <c>null</c>.</returns>
		public static Paper Find(string code) {
			// Groups are scanned in this fixed order and the first Code match wins. string.Equals
			// is ordinal and case-sensitive, so "a4" matches nothing. The PostersKapa5 and
			// PostersKapa10 loops repeat the PostersPaper scan over the same array.
			foreach (Paper paper in List) { if (string.Equals(paper.Code, code)) { return paper; } }
			foreach (Paper paper in Cal) { if (string.Equals(paper.Code, code)) { return paper; } }
			foreach (Paper paper in Postcards) { if (string.Equals(paper.Code, code)) { return paper; } }
			foreach (Paper paper in Posters) { if (string.Equals(paper.Code, code)) { return paper; } }
			foreach (Paper paper in PostersPaper) { if (string.Equals(paper.Code, code)) { return paper; } }
			foreach (Paper paper in PostersKapa5) { if (string.Equals(paper.Code, code)) { return paper; } }
			foreach (Paper paper in PostersKapa10) { if (string.Equals(paper.Code, code)) { return paper; } }
			foreach (Paper paper in PostersCanvas) { if (string.Equals(paper.Code, code)) { return paper; } }

			return null;
		}

		/// <summary>Lekérdezi a méretek szerint meghatározott típust.</summary>
		/// <param name="width">A szélesség.</param>
		/// <param name="height">A magasság.</param>
		/// <returns>Keresés esetén a típus, hiba esetén <c>null</c>.</returns>
		public static Paper Find(int width, int height) {
			// Undefined lets every group take part in the search.
			return Find(width, height, DocumentStyle.Undefined);
		}

		/// <summary>Lekérdezi a méretek szerint meghatározott típust.</summary>
		/// <param name="width">A szélesség.</param>
		/// <param name="height">A magasság.</param>
		/// <param name="style">A projekt stílusa.</param>
		/// <returns>Keresés esetén a típus, hiba esetén <c>null</c>.</returns>
		public static Paper Find(int width, int height, DocumentStyle style) {
			// Undefined searches every group in the same order as Find(string), so a size shared
			// between groups resolves to the earliest. For example, K5 and SQ3 are both built from
			// CM(20) by CM(20). Without a style SQ3 comes back, and only the Postcard style yields
			// K5. A style that has no branch here returns null.
			if (style == DocumentStyle.Undefined || style == DocumentStyle.Photobook) {
				foreach (Paper paper in List) { if (paper.Width == width && paper.Height == height) { return paper; } }
			}
			if (style == DocumentStyle.Undefined || style == DocumentStyle.Photocalendar) {
				foreach (Paper paper in Cal) { if (paper.Width == width && paper.Height == height) { return paper; } }
			}
			if (style == DocumentStyle.Undefined || style == DocumentStyle.Postcard) {
				foreach (Paper paper in Postcards) { if (paper.Width == width && paper.Height == height) { return paper; } }
			}
			if (style == DocumentStyle.Undefined || style == DocumentStyle.Poster) {
				foreach (Paper paper in Posters) { if (paper.Width == width && paper.Height == height) { return paper; } }
			}
			if (style == DocumentStyle.Undefined || style == DocumentStyle.PosterPaper) {
				foreach (Paper paper in PostersPaper) { if (paper.Width == width && paper.Height == height) { return paper; } }
			}
			if (style == DocumentStyle.Undefined || style == DocumentStyle.PosterKapa5) {
				foreach (Paper paper in PostersKapa5) { if (paper.Width == width && paper.Height == height) { return paper; } }
			}
			if (style == DocumentStyle.Undefined || style == DocumentStyle.PosterKapa10) {
				foreach (Paper paper in PostersKapa10) { if (paper.Width == width && paper.Height == height) { return paper; } }
			}
			if (style == DocumentStyle.Undefined || style == DocumentStyle.PosterCanvas) {
				foreach (Paper paper in PostersCanvas) { if (paper.Width == width && paper.Height == height) { return paper; } }
			}

			return null;
		}

		/// <summary>Létrehoz egy privát próbatípust a megadott paraméterekkel.</summary>
		/// <param name="width">A szélesség.</param>
		/// <param name="height">A magasság.</param>
		public Paper(int width, int height) {
			Code = null;
			Type = DocumentCoverType.All;

			Xpc = null;
			Width = width;
			Height = height;
		}

		/// <summary>
		/// Used for posters and postcards: Type is All and Xpc is copied from code. Math.Round on a
		/// float rounds half to even, so 2.5 becomes 2.
		/// </summary>
		protected Paper(float width, float height, string code) {
			Type = DocumentCoverType.All;

			Code = code;
			Xpc = code;

			Width = (int)Math.Round(width);
			Height = (int)Math.Round(height);
		}

		protected Paper(DocumentCoverType type, float width, float height, string code, string xpc) {
			Type = type;

			Code = code;
			Xpc = xpc;

			Width = (int)Math.Round(width);
			Height = (int)Math.Round(height);
		}

		public Rectangle Bounds { get { return new Rectangle(0, 0, Width, Height); } }

		/// <summary>
		/// A paper is Square only when width equals height, because the landscape and portrait
		/// checks come first.
		/// </summary>
		public PaperKind Kind { get { if (IsLandscape) { return PaperKind.Landscape; } if (IsPortrait) { return PaperKind.Portrait; } return PaperKind.Square; } }

		/// <summary>Megadja, hogy a papír álló-e.</summary>
		public bool IsPortrait { get { if (this.Width < this.Height) { return true; } return false; } }

		/// <summary>Megadja, hogy a papír fekvő-e.</summary>
		public bool IsLandscape { get { if (this.Width > this.Height) { return true; } return false; } }

		/// <summary>Megadja, hogy a papír négyzet-e.</summary>
		public bool IsSquare { get { if (this.Width == this.Height) { return true; } return false; } }

		/// <summary>Új méretet létesít, függvényben a papírtípustól mm pontossággal.</summary>
		public Size Size { get { return new Size(Width, Height); } }

		/// <summary>
		/// In the shorter overloads, zoom100 of 0 means 10000, which is scale 1:1. Spacing defaults
		/// to Size.Empty and horizontal to true.
		/// </summary>
		public Size GetLayoutSize(Page page) { return GetLayoutSize(new Page[] {page}); }
		public Size GetLayoutSize(Page[] pages) { return GetLayoutSize(pages, 0, Size.Empty); }
		public Size GetLayoutSize(Page[] pages, int zoom100) { return GetLayoutSize(pages, zoom100, Size.Empty); }
		public Size GetLayoutSize(Page[] pages, int zoom100, Size spacing) { return GetLayoutSize(pages, zoom100, spacing, true); }

		/// <summary>
		/// Lays the pages in a row when horizontal is true, otherwise in a column. Along the row
		/// the scaled sizes are summed; across it the largest is kept. Each size comes from
		/// Page.GetSize given this paper's size, or the paper size for a null entry. Spacing adds a
		/// gap before, between and after the pages along the row, and a margin on both sides across
		/// it. Example: two 200x150 pages at zoom100 5000 with spacing 10x10 give (100+100+30) by
		/// (75+20), which is 230x95.
		/// </summary>
		public Size GetLayoutSize(Page[] pages, int zoom100, Size spacing, bool horizontal) {
			Size result = Size.Empty;

			if (zoom100 == 0) {
				zoom100 = 10000;
			}

			foreach (Page page in pages) {
				Size item = (page != null) ? page.GetSize(this.Size) : Size;

				if (horizontal) {
					// Scaling is integer division per page, so fractions are dropped before
					// summing. The product is computed in int, so a size above 214748 at zoom100
					// 10000 overflows.
					result.Width += item.Width * zoom100 / 10000;

					item.Height = item.Height * zoom100 / 10000;
					if (item.Height > result.Height) {
						result.Height = item.Height;
					}
				}
				else {
					item.Width = item.Width * zoom100 / 10000;

					result.Height += item.Height * zoom100 / 10000;
					if (item.Width > result.Width) {
						result.Width = item.Width;
					}
				}
			}

			if (horizontal) {
				result.Width += spacing.Width * (pages.Length + 1);
				result.Height += spacing.Height * 2;
			}
			else {
				result.Width += spacing.Width * 2;
				result.Height += spacing.Height * (pages.Length + 1);
			}

			return result;
		}

		public Rectangle GetLayoutRect(Page page, Rectangle bounds) { return GetLayoutRects(new Page[] {page}, bounds, Size.Empty, true)[0]; }
		public Rectangle GetLayoutRect(Page page, Rectangle bounds, Size spacing) { return GetLayoutRects(new Page[] {page}, bounds, spacing, true)[0]; }
		public Rectangle[] GetLayoutRects(Page[] pages, Rectangle bounds) { return GetLayoutRects(pages, bounds, Size.Empty, true); }
		public Rectangle[] GetLayoutRects(Page[] pages, Rectangle bounds, Size spacing) { return GetLayoutRects(pages, bounds, spacing, true); }

		/// <summary>
		/// Measures the pages at full scale with no spacing. It fits that size into bounds reduced
		/// by spacing: pages.Length + 2 gaps along the row and 2 across it. Null or empty pages
		/// give an empty array. The single-page overloads always pass one element, so their [0]
		/// index always exists.
		/// </summary>
		public Rectangle[] GetLayoutRects(Page[] pages, Rectangle bounds, Size spacing, bool horizontal) {
			if (pages != null && pages.Length > 0) {
				Size size = GetLayoutSize(pages, 0, Size.Empty, horizontal);
				RectangleF area = Geometry.FitRectangle(new Rectangle(bounds.X, bounds.Y, bounds.Width - spacing.Width * ((horizontal ? pages.Length : 0) + 2), bounds.Height - spacing.Height * ((!horizontal ? pages.Length : 0) + 2)), size);

				Rectangle[] result = new Rectangle[pages.Length];

				// One ratio taken along the row scales every page. Example: a natural size of
				// 400x150 fitted into an area 200 wide gives 0.5, so a 200x150 page becomes
				// 100x75.
				float ratio = horizontal ? area.Width / size.Width : area.Height / size.Height;
				// The first rectangle starts at the fitted location with no leading gap. Each
				// later one is shifted by the previous rounded width or height plus one spacing
				// gap.
				Point p = Point.Round(area.Location);
				for (int i = 0; i < pages.Length; i++) {
					Page page = pages[i];
					result[i] = new Rectangle(p, Size.Round(Geometry.Mul((SizeF)(page != null ? page.GetSize(Size) : Size), ratio)));

					if (horizontal) {
						p.X += result[i].Width + spacing.Width;
					}
					else {
						p.Y += result[i].Height + spacing.Height;
					}
				}

				return result;
			}

			return new Rectangle[0];
		}

		/// <summary>
		/// Uses only Width + Height, so papers that Equals matches hash alike. 200x150 and 150x200
		/// also collide.
		/// </summary>
		public override int GetHashCode() { return (Width + Height).GetHashCode(); }

		#region IComparable Members

		/// <summary>
		/// Objects that are not Paper, and null, become null here and compare as 0.
		/// </summary>
		public int CompareTo(object obj) { return CompareTo(obj as Paper); }

		/// <summary>
		/// Identical sizes short-cut to 0 even when the codes differ, so CompareTo can be 0 while
		/// Equals is false. Paper defines no == operator, so != here compares references.
		/// </summary>
		public int CompareTo(Paper paper) {
			int result = 0;

			if (paper != null && paper != this) {
				// Hogy rögtön meg is nézzük, ha azonos-e.
				if (this.Width != paper.Width || this.Height != paper.Height) {
					result = (Width * Height).CompareTo(paper.Width * paper.Height);
					if (result == 0) {
						result = this.Width.CompareTo(paper.Width);
					}
					if (result == 0) {
						result = Height.CompareTo(paper.Height);
					}
				}
			}

			return result;
		}
		
		#endregion

		public override bool Equals(object obj) { return Equals(obj as Paper); }

		/// <summary>
		/// Reference identity short-cuts to true. Otherwise all five fields must match, with Code
		/// and Xpc compared ordinally and two nulls counting as equal. Two custom sizes with the
		/// same dimensions are therefore equal.
		/// </summary>
		public bool Equals(Paper paper) {
			if (paper == null) {
				return false;
			}

			if (this == paper) {
				return true;
			}

			// Típusok.
			if (this.Type != paper.Type) {
				return false;
			}

			// Szélesség.
			if (this.Width != paper.Width) {
				return false;
			}

			// Magasság.
			if (this.Height != paper.Height) {
				return false;
			}

			// Code ellenőrzése.
			if (!string.Equals(this.Code, paper.Code)) {
				return false;
			}

			// XPC ellenőrzése.
			if (!string.Equals(this.Xpc, paper.Xpc)) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Named formats print their Code, which Parse maps back to the first entry with that code.
		/// That may not be this object: a landscape L1350 parses back as the taller L1350.
		/// </summary>
		public override string ToString() { return (Code != null) ? Code : string.Format("{0},{1}", Width, Height); }
	}
}
