/*
 * xUnit tests of Document and the generators that build it: saving and reopening, photobook
 * placement, reformatting to a new paper, undo and redo, and validation. xUnit runs each test on a
 * fresh instance, so the constructor gives every test its own temporary folder with two small
 * photo files, and Dispose deletes that folder afterwards. Create builds a document of a given
 * style from the current preferences' layouts or templates. Photos picks out a document's filled
 * image fields so that two documents can be compared by them. The undo tests call ClearUndo first,
 * so the steps of building the document are not among those undone.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Fenrinix.Core;
using Fenrinix.Core.Generators;
using Xunit;

namespace Fenrinix.Tests
{
    public class DocumentTests : IDisposable
    {
        /// <summary>
        /// A GUID in the name keeps the folders of separate test instances apart.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "DocumentTests." + Guid.NewGuid().ToString("N"));
        readonly string photo, photo2;

        public DocumentTests()
        {
            Directory.CreateDirectory(folder);
            photo = Path.Combine(folder, "photo.jpg");
            photo2 = Path.Combine(folder, "photo2.jpg");
            // Blank 64 by 48 bitmaps; the second is written as PNG under a .jpg name.
            using (Bitmap bitmap = new Bitmap(64, 48))
            {
                bitmap.Save(photo, ImageFormat.Jpeg);
                bitmap.Save(photo2, ImageFormat.Png);
            }
        }

        public void Dispose()
        {
            // Recursive, so it also removes the .ord files the save test writes here.
            Directory.Delete(folder, true);
        }

        /// <summary>A new document of the style, made as the program makes it.</summary>
        static Document Create(DocumentStyle style, params string[] images)
        {
            Layouts layouts = Preferences.Current.Layouts;
            // The images are used only for a photobook; the other styles ignore them.
            switch (style)
            {
                case DocumentStyle.Photobook:
                    PhotobookGenerator generator = new PhotobookGenerator { Layout = PhotobookLayoutStyle.Few };
                    generator.Images.AddRange(images);
                    return generator.CreateDocument(layouts);
                case DocumentStyle.Photocalendar:
                    // Needs at least one photocalendar template among the current preferences'
                    // templates.
                    return new Document(Preferences.Current.Templates.FindAll(DocumentStyle.Photocalendar)[0]);
                case DocumentStyle.Postcard:
                    return new PostcardGenerator().CreateDocument(layouts);
                default:
                    return new PosterGenerator().CreateDocument(layouts);
            }
        }

        static List<ImageField> Photos(Document document)
        {
            // A field counts only when IsEmpty is false, so empty placeholders are left out of the
            // comparison.
            return new List<ImageField>(document.FindImageFields()).FindAll(field => !field.IsEmpty);
        }

        [Theory]
        [InlineData(DocumentStyle.Photobook)]
        [InlineData(DocumentStyle.Photocalendar)]
        [InlineData(DocumentStyle.Postcard)]
        [InlineData(DocumentStyle.Poster)]
        public void SavedDocumentOpensEqual(DocumentStyle style)
        {
            // Runs the whole round trip once per compression, with a new document on each pass.
            foreach (DocumentCompression compression in new[] { DocumentCompression.None, DocumentCompression.TarGZip })
            {
                // The generator's photos are copied in as the document opens, the photo set
                // on a field of the open document as it is saved.
                Document document = Create(style, photo, photo2);
                Assert.True(document.Open());
                ImageField placed = new ImageField { Bounds = new RectangleF(10, 10, 100, 80) };
                document.Pages[0].Graphics.Add(placed);
                placed.Location = photo;
                // The file name comes from the compression value, for example TarGZip.ord, so the
                // two passes write separate files.
                document.Location = Path.Combine(folder, compression + ".ord");
                Assert.True(document.ToFile(compression, null));
                // A successful save must leave the document with no unsaved changes.
                Assert.False(document.IsDirty);

                // Read back from disk, and opened before its pages are compared.
                Document copy = Document.FromFile(document.Location);
                Assert.False(copy.IsDirty);
                Assert.True(copy.Open());
                Assert.Equal(style, copy.Style);
                Assert.Equal(document.Paper, copy.Paper);
                Assert.Equal(document.Pages.Count, copy.Pages.Count);
                Assert.Equal(document.SpecialPages.Count, copy.SpecialPages.Count);
                // Walks the pages of both documents in step, so their order, and not just their
                // count, must match.
                IEnumerator<Page> pages = copy.GetEnumerator();
                foreach (Page page in document)
                {
                    Assert.True(pages.MoveNext());
                    Assert.Equal(page.Style, pages.Current.Style);
                    Assert.Equal(page.Graphics.Count, pages.Current.Graphics.Count);
                }
                Assert.Equal(Photos(document).Count, Photos(copy).Count);
                foreach (ImageField field in Photos(copy))
                {
                    // Resources maps the field's photo to an entry whose Original must be one of
                    // the two source files. The bytes at the photo's own location must equal that
                    // file's, so the copy kept with the document is exact.
                    string original = copy.Resources[field.Photo].Original;
                    Assert.Contains(original, new[] { photo, photo2 });
                    Assert.Equal(File.ReadAllBytes(original), File.ReadAllBytes(field.Photo.Location));
                }
                document.Dispose();
                copy.Dispose();
            }
        }

        [Fact]
        public void PhotobookPutsEveryPhotoOnARegularPageOnceInEveryStyleAndCover()
        {
            // Covers 4 layouts, 3 covers and 4 photo counts: 48 books in all.
            foreach (PhotobookLayoutStyle layout in new[] { PhotobookLayoutStyle.Few, PhotobookLayoutStyle.Normal, PhotobookLayoutStyle.Many, PhotobookLayoutStyle.Basic })
                foreach (DocumentCover cover in new[] { DocumentCover.Photo, DocumentCover.Laminated, DocumentCover.Kapa })
                    foreach (int count in new[] { 1, 5, 30, 41 })
                    {
                        PhotobookGenerator generator = new PhotobookGenerator { Layout = layout, Cover = cover };
                        // These paths are never created on disk; the test only compares where the
                        // generator places them.
                        for (int i = 0; i < count; i++)
                            generator.Images.Add(Path.Combine(folder, i + ".jpg"));
                        Document book = generator.CreateDocument(Preferences.Current.Layouts);
                        int pages = generator.PageCount;

                        // A hard cover's front copy is the first regular page.
                        List<string> placed = new List<string>();
                        // Images may be null for a page without photos, and is then taken as an
                        // empty list.
                        for (int i = cover == DocumentCover.Kapa ? 1 : 0; i < book.Pages.Count; i++)
                            placed.AddRange(book.Pages[i].Images ?? new string[0]);
                        // Labels a failed assertion with its case, for example "Few Kapa 30".
                        string book_case = layout + " " + cover + " " + count;
                        // Sorting both lists makes the comparison ignore order. Since every path
                        // is unique, each must then be placed exactly once.
                        placed.Sort();
                        generator.Images.Sort();
                        Assert.True(generator.Images.SequenceEqual(placed), book_case);
                        // The document's page count and the generator's PageCount may differ only
                        // by an even number.
                        Assert.Equal(0, (book.Pages.Count - pages) % 2);
                    }
        }

        [Fact]
        public void TransformDocReformatsPagesToTheNewPaper()
        {
            Document document = Create(DocumentStyle.Postcard);
            Page page = document.Pages[0];
            Size size = page.Size;
            // The field's right edge lies 10 units inside the page, because X is the width minus
            // 110 and the field is 100 wide.
            ImageField field = new ImageField { Bounds = new RectangleF(size.Width - 110, 10, 100, 80) };
            page.Graphics.Add(field);

            document.TransformDoc(DocumentReformatStyle.SizeToFit, Paper.K1);
            Assert.Equal(Paper.K1, document.Paper);
            // page.Size now holds the new paper's size and size the old one, so X scales by the
            // width ratio. For a page twice as wide, X goes from W - 110 to 2W - 220. The values
            // are compared to 2 decimal places.
            Assert.Equal(page.Size.Width - 110f * page.Size.Width / size.Width, field.Bounds.X, 2);
            // The height scales by the height ratio instead.
            Assert.Equal(80f * page.Size.Height / size.Height, field.Bounds.Height, 2);

            // With DeleteOutOfBounds the field must be taken off the page rather than resized.
            document.TransformDoc(DocumentReformatStyle.DeleteOutOfBounds, Paper.K11);
            Assert.Equal(Paper.K11, document.Paper);
            Assert.DoesNotContain(field, page.Graphics);
        }

        [Fact]
        public void UndoAndRedoRevertPageEdits()
        {
            Document document = Create(DocumentStyle.Postcard);
            // Drops the steps of building the postcard, so the undos below reach only the edits
            // that follow.
            document.ClearUndo();
            Page back = document.Pages[1];

            // Two steps are recorded in order: first the page removal, then the paper change.
            document.Pages.Remove(back);
            Paper paper = document.Paper;
            document.Paper = Paper.K7;
            // Undo goes newest first: the paper comes back, then the back page returns to index 1
            // and its Document is set again.
            document.Undo();
            Assert.Equal(paper, document.Paper);
            document.Undo();
            Assert.Same(back, document.Pages[1]);
            Assert.Same(document, back.Document);

            // Redo replays the steps in their first order: the removal leaves a single page and
            // clears back.Document, then the paper becomes K7 again.
            document.Redo();
            Assert.Equal(1, document.Pages.Count);
            Assert.Null(back.Document);
            document.Redo();
            Assert.Equal(Paper.K7, document.Paper);
        }

        [Fact]
        public void UndoAndRedoTakeAMultiStepEditAsOneStep()
        {
            Document document = Create(DocumentStyle.Photobook, photo, photo2);
            Assert.True(document.Open());
            Page page = document.Pages[2];
            // top is added last, so it starts at the highest index, on top of the stack.
            Graphic top = new TextField { Bounds = new RectangleF(10, 10, 100, 80) };
            page.Graphics.Add(new ImageField { Bounds = new RectangleF(10, 10, 100, 80) });
            page.Graphics.Add(top);
            // Cleared after the fields are added, so the first Undo below reverts only the move.
            document.ClearUndo();

            // Arrange › Send to back.
            page.Graphics.Move(top, -2);
            // One Undo puts top back at the end and one Redo sends it to index 0, so the move
            // counts as a single step.
            document.Undo();
            Assert.Same(top, page.Graphics[page.Graphics.Count - 1]);
            document.Redo();
            Assert.Same(top, page.Graphics[0]);

            int count = document.Pages.Count;
            // Adds two pages before page, moving it from index 2 to 4. One Undo must take both
            // pages out again.
            page.InsertSheet();
            document.Undo();
            Assert.Equal(count, document.Pages.Count);
            Assert.Same(page, document.Pages[2]);
            document.Redo();
            Assert.Equal(count + 2, document.Pages.Count);
            Assert.Same(page, document.Pages[4]);

            // Rotation and flip are set as two separate steps, and ResetTransform then clears both
            // as a third.
            top.Rotation = 90;
            top.FlipHorizontally = true;
            top.ResetTransform();
            // A single Undo restores both values, so the reset is one step.
            document.Undo();
            Assert.Equal(90, top.Rotation);
            Assert.True(top.FlipHorizontally);
            document.Redo();
            Assert.Equal(0, top.Rotation);
            Assert.False(top.FlipHorizontally);
            // The first Undo reverts the reset again and the second reverts only the flip, which
            // leaves the rotation at 90. This shows the earlier property sets were separate steps.
            document.Undo();
            document.Undo();
            Assert.False(top.FlipHorizontally);
            Assert.Equal(90, top.Rotation);
        }

        [Fact]
        public void ValidationReportsBlankPagesAndBlankFieldsOfFilledPages()
        {
            // Made with no images.
            Document document = Create(DocumentStyle.Photobook);
            document.Pages[1].Graphics.Add(new ImageField { Bounds = new RectangleF(0, 30, 50, 50) });
            // Page 1 holds only an empty image field, yet the result is BlankPages alone. Such a
            // page still counts as blank, and its empty field is not reported as a blank photo.
            Assert.Equal(DocumentValidationResult.BlankPages, document.ValidationResult);

            Page page = document.Pages[0];
            // Once page 0 has text, its empty image field adds BlankPhotos, while the pages that
            // are still blank keep BlankPages set.
            page.Graphics.Add(new TextField { Bounds = new RectangleF(0, 0, 50, 20), Text = "Title" });
            page.Graphics.Add(new ImageField { Bounds = new RectangleF(0, 30, 50, 50) });
            Assert.Equal(DocumentValidationResult.BlankPages | DocumentValidationResult.BlankPhotos, document.ValidationResult);
        }
    }
}
