/*
 * Builds a photobook Document from the image list inherited from Generator, with cover pages,
 * regular pages filled by layouts, backgrounds, spreads and page numbers. PageCount estimates
 * pages from the image count and the layout style's average images per page. The estimate is kept
 * even and within 10 to 310, and CreateDocument uses it as its budget of regular pages.
 * CreateXPage makes one cover page and fills it through SetupXPage, which applies a matching
 * layout and sets images, title, background and effect. CreateDocument splits the images into
 * per-page counts, picks layouts keyed by those counts and deals the images out in order, with
 * undo recording switched off while it builds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Fenrinix.Core.Utils;

namespace Fenrinix.Core.Generators
{
    public class PhotobookGenerator : Generator
    {
        /// <summary>
        /// Shared instance holding the constructor's defaults; being a single static object, any
        /// change to its fields is seen by every user of Blank.
        /// </summary>
        public static readonly PhotobookGenerator Blank = new PhotobookGenerator();

        /// <summary>
        /// Picks the per-page image range from ImagesPerPage, and Basic also makes CreateDocument
        /// skip the layout lookup.
        /// </summary>
        public PhotobookLayoutStyle Layout;

        /// <summary>
        /// Background for regular pages; when null, CreateDocument uses CoverBackground instead.
        /// </summary>
        public Background Background;

        /// <summary>
        /// Given to every page that SetupXPage prepares (null clears it there), and the fallback
        /// for regular pages.
        /// </summary>
        public Background CoverBackground;

        public Effect Effect;

        /// <summary>
        /// Color.Empty means the cover title color is chosen from CoverBackground's backdrop.
        /// </summary>
        public Color CoverColor;

        /// <summary>
        /// When null, SetupXPage uses the first image in Images.
        /// </summary>
        public string CoverImage;

        public string CoverTitle;

        public PageNumberStyle PageNumber;

        public bool UseOnlyUniversalLayouts;

        /// <summary>
        /// Sets spread directions on regular pages by index, and on cover pages only when
        /// CoverBackground is set.
        /// </summary>
        public bool UseTwoPageSpread;

        /// <summary>
        /// When true, numbering in CreateDocument starts at doc.Pages index 1.
        /// </summary>
        public bool ExcludePageNumbersOnFirstPage;

        /// <summary>
        /// Packs the minimum (Width) and maximum (Height) images per page into a Size; a style not
        /// listed falls back to 4 to 4.
        /// </summary>
        public static Size ImagesPerPage(PhotobookLayoutStyle style)
        {
            switch (style)
            {
                case PhotobookLayoutStyle.Few:
                    return new Size(1, 3);

                case PhotobookLayoutStyle.Normal:
                    return new Size(2, 4);

                case PhotobookLayoutStyle.Many:
                    return new Size(3, 5);

                case PhotobookLayoutStyle.Basic:
                    return new Size(4, 4);
            }

            return new Size(4, 4);
        }

        /// <summary>
        /// Integer mean of the range, rounded down: Few gives (1+3)/2 = 2, Normal 3, Many 4 and
        /// Basic 4.
        /// </summary>
        public static int ImagesPerPageAverage(PhotobookLayoutStyle style)
        {
            Size s = ImagesPerPage(style);

            return (s.Width + s.Height) / 2;
        }

        public PhotobookGenerator()
        {
            Background = null;
            CoverImage = null;
            CoverColor = Color.Empty;
            CoverBackground = null;
            CoverTitle = null;
            Effect = null;
            Layout = PhotobookLayoutStyle.Normal;
            PageNumber = null;
            UseTwoPageSpread = false;
            UseOnlyUniversalLayouts = false;
            ExcludePageNumbersOnFirstPage = true;
        }

        /// <summary>
        /// Takes images divided by PageCount, raises that to no less than the style average, and
        /// divides the images by it again. Example: 30 images, Normal: PageCount is 10, 30/10 = 3,
        /// average 3, so the result is 30/3 = 10. PageCount is at least 10 and the average at least
        /// 2, so neither division is by zero.
        /// </summary>
        public override int PageIndex
        {
            get
            {
                if (Images.Count > 0)
                {
                    int n = Images.Count / PageCount;
                    int avg = AverageImagesPerPage;

                    if (n < avg)
                    {
                        n = avg;
                    }

                    return Images.Count / n;
                }

                return 0;
            }
        }

        public int AverageImagesPerPage
        {
            get
            {
                return ImagesPerPageAverage(Layout);
            }
        }

        /// <summary>
        /// Divides the images by the style average, rounding down, bumps an odd result to the next
        /// even number, then clamps to 10..310. Example: 25 images, Normal: 25/3 = 8, below 10, so
        /// 10. 1000 images: 333, bumped to 334, capped at 310. With no images it is 10.
        /// </summary>
        public override int PageCount
        {
            get
            {
                int page_count = Images.Count / AverageImagesPerPage;

                if (page_count % 2 != 0)
                {
                    page_count++;
                }

                if (page_count < 10)
                {
                    return 10;
                }
                else if (page_count > 310)
                {
                    return 310;
                }

                return page_count;
            }
        }

        /// <summary>
        /// Fills an existing page according to its style: it applies the layout matching Paper and
        /// the style, or clears the graphics when there is none. It then puts in cover content or
        /// random images, sets the background and spread, and applies Effect.
        /// </summary>
        public void SetupXPage(Layouts layouts, Page page)
        {
            Layout layout = layouts.FindMatch(Paper, page.Style);

            // The cover image defaults to the first image, and it is also kept out of the random
            // picks for regular pages below.
            string cover_image = CoverImage;

            if (cover_image == null && Images.Count > 0)
            {
                cover_image = Images[0];
            }

            if (layout != null)
            {
                layout.Apply(page, page.GetSize(Paper));
            }
            else
            {
                page.Graphics.Clear();
            }

            // For a photo cover without its own layout, it builds front and back pages through
            // CreateXPage, which calls back into this method with those styles. It then splits
            // this page into back, front and spine rectangles and copies each side's graphics from
            // its own page size into its rectangle.
            if (page.Style == PageStyle.PhotoCover && layout == null)
            {
                Page front = CreateXPage(layouts, PageStyle.FrontCover);
                Page back = CreateXPage(layouts, PageStyle.BackCover);
                Rectangle back_rect;
                Rectangle front_rect;
                Rectangle spine_rect;

                Page.GetCoverLayout(
                    new Rectangle(Point.Empty, page.GetSize(Paper.Size, Margin.PhotoCover)),
                    Margin.PhotoCover,
                    out back_rect,
                    out front_rect,
                    out spine_rect);

                // A side is copied only if its own layout gave it graphics.
                if (back.Graphics.Count > 0)
                {
                    page.Graphics.Add(
                        back.Graphics,
                        new Rectangle(Point.Empty, back.GetSize(Paper)),
                        back_rect);
                }

                if (front.Graphics.Count > 0)
                {
                    page.Graphics.Add(
                        front.Graphics,
                        new Rectangle(Point.Empty, front.GetSize(Paper)),
                        front_rect);
                }
            }
            else if (page.Style == PageStyle.FrontCover)
            {
                ImageField image = (ImageField)page.FindMatch(typeof(ImageField));
                TextField text = (TextField)page.FindMatch(typeof(TextField));

                if (text != null)
                {
                    // An explicit CoverColor wins; otherwise the title is white on a Dark
                    // CoverBackground and black in every other case, including a null
                    // CoverBackground.
                    text.Color = CoverColor.Equals(Color.Empty) ? (CoverBackground != null && CoverBackground.Backdrop == BackgroundBackdrop.Dark? Color.White : Color.Black) : CoverColor;
                    text.Text = CoverTitle;
                }

                if (image != null)
                {
                    image.Location = cover_image;
                }
            }
            else if (Images.Count > 0)
            {
                // Records image paths already used on this page, seeded with the cover image.
                Dictionary<string, bool> list =
                    new Dictionary<string, bool>();

                if (cover_image != null)
                {
                    list[cover_image] = true;
                }

                foreach (Graphic graphic in page.Graphics)
                {
                    if (graphic is ImageField)
                    {
                        ImageField image = (ImageField)graphic;
                        string file_name = null;
                        // Redraws only while there are more images than graphics on the page and
                        // the pick is already used; otherwise the first draw stands, so repeats
                        // can occur.
                        do
                        {
                            file_name = Images[Generator.Random.Next(0, Images.Count)];
                        } while (Images.Count > page.Graphics.Count && list.ContainsKey(file_name));

                        image.Location = file_name;
                        list[file_name] = true;
                    }
                }
            }

            // The page gets a background only if CoverBackground is set; with UseTwoPageSpread the
            // front cover then runs right-to-left and the back left-to-right, and every other case
            // gets no spread.
            if (CoverBackground != null)
            {
                page.Background = CoverBackground;

                if (UseTwoPageSpread)
                {
                    if (page.Style == PageStyle.FrontCover)
                    {
                        page.Spread = PageSpreadStyle.RightToLeft;
                    }
                    else if (page.Style == PageStyle.BackCover)
                    {
                        page.Spread = PageSpreadStyle.LeftToRight;
                    }
                    else
                    {
                        page.Spread = PageSpreadStyle.None;
                    }
                }
                else
                {
                    page.Spread = PageSpreadStyle.None;
                }
            }
            else
            {
                page.Background = null;
                page.Spread = PageSpreadStyle.None;
            }

            if (Effect != null)
            {
                // Applied last, after the layout and images are in place.
                ApplyEffect(page, Effect);
            }
        }

        /// <summary>
        /// SetupXPage also calls this to build cover halves for a photo cover.
        /// </summary>
        public override Page CreateXPage(Layouts layouts, PageStyle style)
        {
            Page page = new Page(style);

            SetupXPage(layouts, page);

            return page;
        }

        /// <summary>
        /// Adds cover pages by CoverType, then count regular pages (starting from PageCount) with
        /// the images split across them, then page numbers.
        /// </summary>
        public override Document CreateDocument(Layouts layouts)
        {
            // The same choice also sets the color of the page numbers below.
            Background background = Background != null ? Background : CoverBackground;
            Document doc = new Document(DocumentStyle.Photobook);

            int count = PageCount;

            doc.UndoManager.Enabled = false;
            doc.Cover = Cover;
            doc.Paper = Paper;

            switch (doc.CoverType)
            {
                case DocumentCoverType.Photo:
                {
                    // A photo cover is a single PhotoCover special page filled by SetupXPage.
                    doc.SpecialPages.AddStyle(CreateXPage(layouts, PageStyle.PhotoCover));
                }
                break;

                // A hard cover's front is also copied in as the first regular page. count drops by
                // one so the total stays at PageCount, unless Basic adds a spread below.
                case DocumentCoverType.Hard:
                {
                    Page front = CreateXPage(layouts, PageStyle.FrontCover);

                    doc.SpecialPages.AddStyle(PageStyle.FrontCover);
                    doc.SpecialPages.AddStyle(PageStyle.BackCover);
                    doc.Pages.Add(new Page(front, PageStyle.Regular));
                    count--;
                }
                break;

                case DocumentCoverType.Soft:
                {
                    // A soft cover adds front and back as filled special pages, while a hard cover
                    // adds only their styles.
                    doc.SpecialPages.AddStyle(CreateXPage(layouts, PageStyle.FrontCover));
                    doc.SpecialPages.AddStyle(CreateXPage(layouts, PageStyle.BackCover));
                }
                break;
            }

            doc.SpecialPages.CreateReversePages();

            if (Images.Count > 0)
            {
                int max;
                int min;
                // The target images per page is the images divided by the page budget, raised to
                // the style average. Example: 60 images, Normal, soft cover: count 20, 60/20 = 3,
                // which equals the average.
                int separation = Images.Count / count;
                int n = 0;
                int avg = AverageImagesPerPage;
                int[] images_per_page = null;
                Dictionary<int, List<Layout>> layout_list;

                if (separation < avg)
                {
                    separation = avg;
                }

                // Above the average, the range widens around the target by
                // ceil(sqrt(separation)*0.49). Example: 2790 images, Normal: count 310 and
                // separation 9, giving ceil(1.47) = 2, so 7 to 11. At the average, the style's own
                // range is used.
                if (separation > avg)
                {
                    int diff = (int)Math.Ceiling(Math.Sqrt(separation) * 0.49);

                    min = separation - diff;
                    max = separation + diff;
                }
                else
                {
                    Size range = ImagesPerPage(Layout);

                    min = range.Width;
                    max = range.Height;
                }

                // Non-Basic styles round down, but take no fewer pages than max fills and no more
                // than count, and look layouts up by exact image count. Basic rounds up and has no
                // layouts, so each of its pages falls back to CreatePage.
                if (Layout != PhotobookLayoutStyle.Basic)
                {
                    // Example: 60 images, Normal, hard cover: count 19, separation 3, max 4:
                    // min(19, max(20, 15)) = 19 pages.
                    images_per_page = new int[Math.Min(count, Math.Max(Images.Count/separation, (int)Math.Ceiling((double)Images.Count/(double)max)))];

                    // Results are keyed by image count, which the page loop below looks up with
                    // TryGetValue.
                    layout_list = layouts.FindMatches(Paper, PageStyle.Regular, min, max, UseOnlyUniversalLayouts);
                }
                else
                {
                    images_per_page = new int[(int)Math.Ceiling((double)Images.Count/(double)separation)];

                    // The book grows by a spread while its pages are fewer than Basic's.
                    while (count < images_per_page.Length)
                    {
                        // Example: 50 images, Basic: count 12 and ceil(50/4) = 13 pages are
                        // needed, so count becomes 14 and one page stays blank.
                        count += 2;
                    }

                    layout_list = new Dictionary<int, System.Collections.Generic.List<Layout>>();
                }

                if (images_per_page.Length > 0)
                {
                    // Initial fill: pages 0, 3, 6, … get separation and the rest get min, with n
                    // summing the total. Example with 19 pages, separation 3, min 2: 7×3 + 12×2 =
                    // 45.
                    for (int k = 0; k < images_per_page.Length; k++)
                    {
                        int j = (k%3) == 0 ? separation : min;

                        n += j;

                        images_per_page[k] = j;
                    }

                    // Random pages below max gain one image each until n reaches the image count.
                    // In that example, 15 more are spread over the pages. After 100000 picks of
                    // full pages the loop stops with a logged error.
                    if (min < max)
                    {
                        int misses = 0;

                        while (n < Images.Count)
                        {
                            int rand = Generator.Random.Next(0, images_per_page.Length);

                            if (images_per_page[rand] < max)
                            {
                                images_per_page[rand]++;
                                n++;
                            }
                            else
                            {
                                misses++;

                                if (misses > 100000)
                                {
                                    Log.Error("Deadlock! Shouldn't happen!");

                                    break;
                                }
                            }
                        }
                    }
                }

                // Images are then dealt out in list order, so each page takes the next j images.
                n = 0;

                // count can exceed the number of filled pages, and the extra pages are added
                // blank.
                for (int i = 0; i < count; i++)
                {
                    Page page = null;

                    if (i < images_per_page.Length)
                    {
                        int j = images_per_page[i];
                        string[] images = new string[j];

                        for (int k = 0; k < j; k++)
                        {
                            if (n < Images.Count)
                            {
                                images[k] = Images[n];
                                n++;
                            }
                        }

                        List<Layout> layout_results;

                        // A layout for exactly j images is picked at random; when there is none,
                        // CreatePage builds the page from the images instead.
                        if (layout_list.TryGetValue(j, out layout_results))
                        {
                            Layout layout = layout_results[Generator.Random.Next(0, layout_results.Count)];

                            page = new Page();
                            layout.Apply(page, page.GetSize(Paper));
                            page.Images = images;
                        }
                        else
                        {
                            page = CreatePage(images, true);
                        }

                        if (Effect != null)
                        {
                            ApplyEffect(page, Effect);
                        }
                    }
                    else
                    {
                        page = new Page();
                    }
                    
                    if (page != null)
                    {
                        page.Background = background;

                        if (UseTwoPageSpread)
                        {
                            // Even indexes run left-to-right and odd ones right-to-left.
                            page.Spread = (i % 2) == 0 ? PageSpreadStyle.LeftToRight : PageSpreadStyle.RightToLeft;
                        }
                        else
                        {
                            page.Spread = PageSpreadStyle.None;
                        }

                        doc.Pages.Add(page);
                    }
                }
            }
            else
            {
                // With no images, count blank pages are added under the same background and spread
                // rules.
                for (int i = 0; i < count; i++)
                {
                    Page page = new Page();

                    page.Background = background;

                    if (UseTwoPageSpread)
                    {
                        page.Spread = (i % 2) == 0 ? PageSpreadStyle.LeftToRight : PageSpreadStyle.RightToLeft;
                    }
                    else
                    {
                        page.Spread = PageSpreadStyle.None;
                    }

                    doc.Pages.Add(page);
                }
            }

            if (PageNumber != null)
            {
                // The number color follows the regular background: white on Dark, black otherwise.
                PageNumberStyle pagenumberStyle = new PageNumberStyle(PageNumber,
                    background != null && background.Backdrop == BackgroundBackdrop.Dark ? Color.White : Color.Black);
                PageNumberStyle pagenumberStyleBackside = Page.FlipNumberStyle(pagenumberStyle);

                for (int i = ExcludePageNumbersOnFirstPage ? 1 : 0; i < doc.Pages.Count; i++)
                {
                    Page page = doc.Pages[i];

                    // Odd indexes in doc.Pages, which include a hard cover's front copy at index
                    // 0, get this style, and even ones get the flipped style.
                    page.Number = ((i % 2) == 1) ? pagenumberStyle : pagenumberStyleBackside;
                }
            }

            doc.UndoManager.Enabled = true;

            return doc;
        }
    }
}
