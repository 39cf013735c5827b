
/*
 * Builds a one-page poster document whose paper follows Size and whose document style is Style,
 * which defaults to Poster. The single page takes Background with no spread. PageIndex and
 * PageCount report zero, and CreateXPage only constructs a page of the given style.
 */
namespace Fenrinix.Core.Generators
{
    public class PosterGenerator : Generator
    {
        public static readonly PosterGenerator Blank = new PosterGenerator();

        public Background Background;

        public PosterSize Size;

        public DocumentStyle Style;

        public PosterGenerator()
        {
            Background = null;
            Size = PosterSize.defaultSize;
            Style = DocumentStyle.Poster;
        }

        public override int PageIndex
        {
            get
            {
                return 0;
            }
        }

        public override int PageCount
        {
            get
            {
                return 0;
            }
        }

        public override Page CreateXPage(Layouts layouts, PageStyle style)
        {
            return new Page(style);
        }

        public override Document CreateDocument(Layouts layouts)
        {
            Document doc = new Document(Style);
            Page page = new Page();

            doc.UndoManager.Enabled = false;

            // Only A3, A3L, A4 and A4L set the paper; any other PosterSize leaves doc.Paper as the
            // new Document has it, and the generator's own Paper is never used here.
            switch (Size)
            {
                case PosterSize.A3:
                    doc.Paper = Paper.A3;
                    break;

                case PosterSize.A3L:
                    doc.Paper = Paper.A3L;
                    break;

                case PosterSize.A4:
                    doc.Paper = Paper.A4;
                    break;

                case PosterSize.A4L:
                    doc.Paper = Paper.A4L;
                    break;
            }

            page.Background = Background;
            page.Spread = PageSpreadStyle.None;

            doc.Pages.Add(page);

            doc.UndoManager.Enabled = true;

            return doc;
        }
    }
}
