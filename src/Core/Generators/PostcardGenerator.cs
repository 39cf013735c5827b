
/*
 * Builds a two-page postcard document, on K2 paper unless Paper is changed. The front is blank,
 * with Background and no spread, and the second page is constructed from the front. PageIndex and
 * PageCount report zero, and CreateXPage returns an unfilled page of the requested style.
 */
namespace Fenrinix.Core.Generators
{
    public class PostcardGenerator : Generator
    {
        public static readonly PostcardGenerator Blank = new PostcardGenerator();

        public Background Background;

        public PostcardGenerator()
        {
            Background = null;
            Paper = Paper.K2;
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
            Document doc = new Document(DocumentStyle.Postcard);
            Page front = new Page();

            doc.UndoManager.Enabled = false;
            doc.Paper = Paper;

            front.Background = Background;
            front.Spread = PageSpreadStyle.None;

            doc.Pages.Add(front);
            // The second page comes from the Page(Page) constructor given the front, after the
            // front's background and spread are set.
            doc.Pages.Add(new Page(front));

            doc.UndoManager.Enabled = true;

            return doc;
        }
    }
}
