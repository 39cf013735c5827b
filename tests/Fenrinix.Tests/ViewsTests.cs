/*
 * Drives GUI views, controls and dialogs against real files in temporary folders: photo lists
 * feeding PhotoDataView, the folder tree, painting of an empty image field, scale sliders, the
 * text editor with undo grouping and saving, dropping tool items onto a document in the main
 * window, and the photobook preview's pagination. NewFolder gives each test its own folder,
 * deleted after its asserts, and SavePhoto writes a solid-colour JPEG 30 pixels high at a chosen
 * width, so sizes and colours read back from views can be checked. TextEditor sets the editor's
 * text box and runs its OK handler without showing the dialog. Process-wide state the tests
 * change, an environment variable and Document.SynchronizationContext, is restored in finally
 * blocks.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Fenrinix.Core;
using Fenrinix.Core.Generators;
using Fenrinix.Core.Paginators;
using Fenrinix.Gui;
using Fenrinix.Gui.Controllers;
using Fenrinix.Gui.Dialogs;
using Fenrinix.Gui.Views;
using Fenrinix.Gui.Views.Specialized;
using Xunit;

namespace Fenrinix.Tests
{
    public class ViewsTests
    {
        private static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static void SavePhoto(string file, int width, Color color)
        {
            // Widths vary per photo, so a size read back identifies which file an item is.
            using (Bitmap bitmap = new Bitmap(width, 30))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                    g.Clear(color);
                bitmap.Save(file, ImageFormat.Jpeg);
            }
        }

        /// <summary>Types into the editor's text box and presses OK.</summary>
        private class TextEditor : TextEditorDialog
        {
            public TextEditor(TextField text) : base(text) { }

            public void Type(string value)
            {
                // The OK handler is called directly; the caller reads DialogResult afterwards.
                textBox.Text = value;
                OnOkButtonClicked(this, EventArgs.Empty);
            }
        }

        [Fact]
        public void PhotoPanelShowsTheFolderPhotosAndDragsLoadedOnes()
        {
            string folder = NewFolder();
            // Photos 40, 41 and 42 wide; the text file beside them must not be listed.
            for (int i = 0; i < 3; i++)
                SavePhoto(Path.Combine(folder, "p" + i + ".jpg"), 40 + i, Color.Red);
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "not a photo");

            // As PhotoListWidget joins them: the library's list of the chosen folder.
            using (PhotoLibrary library = new PhotoLibrary(folder))
            using (PhotoDataView view = new PhotoDataView())
            {
                view.Size = new Size(300, 200);
                view.PhotoList = library.DataSource;
                Assert.Equal(3, view.ItemCount);

                // The 41 by 30 size checked below shows that index 1 is p1.jpg.
                Photo photo = Assert.IsType<Photo>(view.DataSource.GetDataItem(1));
                // Not loaded yet: nothing to drop on a page.
                Assert.Null(view.DataSource.GetDragItem(1));
                photo.GetThumbnail();
                PhotoData data = Assert.IsType<PhotoData>(view.DataSource.GetDragItem(1));
                Assert.Equal(photo.Location, data.Location);
                // The drag data carries the photo's pixel size, 41 by 30.
                Assert.Equal(new Size(41, 30), data.Size);

                // A loaded thumbnail is painted in its tile.
                using (Bitmap screen = new Bitmap(300, 200))
                {
                    view.DrawToBitmap(screen, new Rectangle(0, 0, 300, 200));
                    Rectangle tile = view.GetItemRect(1);
                    Color centre = screen.GetPixel(tile.X + tile.Width / 2, tile.Y + tile.Height / 2);
                    // Loose bounds, because JPEG compression and scaling shift the red slightly.
                    Assert.True(centre.R > 200 && centre.G < 60, centre.ToString());
                }

                view.SelectedIndex = 2;
                Assert.Same(library.DataSource[2], view.SelectedPhoto);

                // A new file in the folder reaches the view and clears the selection.
                SavePhoto(Path.Combine(folder, "p3.jpg"), 50, Color.Blue);
                // Refresh rescans the folder; the new item appears and the selection is dropped.
                library.DataSource.Refresh();
                Assert.Equal(4, view.ItemCount);
                Assert.Null(view.SelectedPhoto);
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public void PhotoListRefreshKeepsThePhotosOfEveryLocationAndSubfolder()
        {
            string first = NewFolder(), second = NewFolder();
            Directory.CreateDirectory(Path.Combine(second, "Trips"));
            SavePhoto(Path.Combine(first, "a.jpg"), 40, Color.Red);
            SavePhoto(Path.Combine(second, "b.jpg"), 40, Color.Red);
            SavePhoto(Path.Combine(second, "Trips", "c.jpg"), 40, Color.Red);
            string[] names = { "a.jpg", "b.jpg", "c.jpg" };

            // Keyed by file name, as a document's photo cache keys its list.
            using (PhotoList list = new PhotoList(new[] { first, second }, true, false))
            {
                // Format turns each file into its key; here the bare file name, giving "a.jpg",
                // "b.jpg" and "c.jpg".
                list.Format = (inLocation, outLocation) => Path.GetFileName(outLocation);
                // c.jpg in the Trips subfolder is listed, so subfolders are scanned with these
                // constructor arguments.
                Assert.Equal(names, list.Files.OrderBy(file => file));
                Photo photo = list["a.jpg"];
                bool changed = false;
                list.Changed += (sender, files) => changed = true;

                list.Refresh();
                Assert.Equal(names, list.Files.OrderBy(file => file));
                // A refresh that finds nothing new keeps the same Photo instance for a key and
                // raises no Changed event.
                Assert.Same(photo, list["a.jpg"]);
                Assert.False(changed);
            }
            Directory.Delete(first, true);
            Directory.Delete(second, true);
        }

        [Fact]
        public void FolderTreeListsDrivesAndSubfolders()
        {
            string root = NewFolder();
            Directory.CreateDirectory(Path.Combine(root, "Trips"));
            Directory.CreateDirectory(Path.Combine(root, "Pets"));
            // The dot folder must stay hidden; only Trips holds a photo, so only its label carries
            // a count.
            Directory.CreateDirectory(Path.Combine(root, ".cache"));
            SavePhoto(Path.Combine(root, "Trips", "a.jpg"), 20, Color.Green);

            // Mono takes the desktop from XDG_DESKTOP_DIR: the tree's first node is then the test's folder.
            string desktop = Environment.GetEnvironmentVariable("XDG_DESKTOP_DIR");
            // Set before the view is built and restored in finally, together with deleting root.
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", root);
            try
            {
                using (FolderView view = new FolderView())
                using (PhotoLibrary library = new PhotoLibrary(root))
                {
                    view.CreateControl();
                    view.DataSource = library;

                    FolderViewNode top = (FolderViewNode)view.Nodes[0];
                    Assert.Equal(root, top.Location);
                    // Documents and the computer come first, then the visible subfolders with their photo counts.
                    string[] folders = top.Nodes.Cast<TreeNode>().Skip(2).Select(n => n.Text).OrderBy(t => t).ToArray();
                    Assert.Equal(new[] { "Pets", "Trips (1)" }, folders);

                    FolderViewNode computer = (FolderViewNode)top.Nodes[1];
                    computer.Expand();
                    // Drives of unknown type are not listed, and each listed drive stays a
                    // placeholder after only the computer node was expanded.
                    int drives = DriveInfo.GetDrives().Count(d => d.DriveType != DriveType.Unknown);
                    Assert.True(drives > 0);
                    Assert.Equal(drives, computer.Nodes.Count);
                    Assert.All(computer.Nodes.Cast<FolderViewNode>(), n => Assert.True(n.IsPlaceholder));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", desktop);
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void EditorFlagsPaintThePlaceholderOfAnEmptyImageField()
        {
            // DocumentView and PageDataView paint placeholders, only without the sample image.
            Page page = new Page();
            // The field has no image, so only the placeholder flag makes anything appear inside
            // it.
            ImageField field = new ImageField();
            field.Bounds = new RectangleF(20, 20, 120, 80);
            page.Graphics.Add(field);
            using (Bitmap screen = new Bitmap(200, 200))
            {
                using (Graphics g = Graphics.FromImage(screen))
                {
                    Device device = new BitmapDevice(g, DeviceFlags.PaintBackground | DeviceFlags.PaintPlaceholdersWithoutImages,
                        new RectangleF(0, 0, 200, 200));
                    // The page is laid onto the whole 200 by 200 bitmap, so page and bitmap
                    // coordinates match.
                    Assert.True(device.BeginPage(new SizeF(200, 200), new RectangleF(0, 0, 200, 200)));
                    page.Paint(device);
                    device.EndPage();
                }
                // (10, 10) lies outside the field at (20, 20) and (25, 25) inside it; differing
                // pixels show the placeholder was painted over the background.
                Assert.NotEqual(screen.GetPixel(10, 10), screen.GetPixel(25, 25));
            }
        }

        [Fact]
        public void SlidersKeepTheirValueInRange()
        {
            ScaleSlider slider = new ScaleSlider();
            int changes = 0;
            slider.ValueChanged += delegate { changes++; };
            slider.Minimum = 10;
            slider.Maximum = 20;
            Assert.Equal(20, slider.Value);
            // 5 is below Minimum, so the value is held at 10.
            slider.Value = 5;
            Assert.Equal(10, slider.Value);
            slider.Value = 10;
            Assert.Equal(2, changes);
            // A maximum below the minimum takes the minimum and the value with it.
            slider.Maximum = 5;
            // Lowering the maximum below the minimum pulls the minimum down to 5, and the value
            // with it.
            Assert.Equal(5, slider.Minimum);
            Assert.Equal(5, slider.Value);

            // The popup slider's source sizes the tiles of the views that share it, within its range.
            PopUpScaleSliderDataSource source = new PopUpScaleSliderDataSource(64, 192);
            using (PhotoDataView view = new PhotoDataView(source))
            {
                // The tile size reads 128, halfway between 64 and 192; 1000 is then held at 192
                // and the view follows.
                Assert.Equal(128, view.TileSize);
                source.Value = 1000;
                Assert.Equal(192, view.TileSize);
            }
        }

        [Fact]
        public void TextFromTheEditorIsSavedAndOpened()
        {
            string folder = NewFolder();
            Document document = new PostcardGenerator().CreateDocument(Preferences.Current.Layouts);
            // The document is opened before its pages are edited.
            Assert.True(document.Open());
            TextField field = new TextField { Bounds = new RectangleF(20, 20, 200, 40) };
            document.Pages[0].Graphics.Add(field);

            // As DocumentView's edit command runs the editor: previews on, one undo step kept on OK.
            using (TextEditor editor = new TextEditor(field))
            {
                editor.AllowPreview = true;
                // The editor's changes are grouped, and Ungroup closes the group with whether OK
                // set DialogResult.OK.
                document.UndoManager.Group(true);
                editor.Type("Tere, Tõnis!");
                document.UndoManager.Ungroup(editor.DialogResult == DialogResult.OK);
            }
            Assert.Equal("Tere, Tõnis!", field.Text);

            document.Location = Path.Combine(folder, "card.ord");
            // Saved as TarGZip, then read back; Open must run before the copy's pages are read.
            Assert.True(document.ToFile(DocumentCompression.TarGZip, null));
            Document copy = Document.FromFile(document.Location);
            Assert.True(copy.Open());
            // Contains, because the postcard may already hold other text fields.
            Assert.Contains("Tere, Tõnis!", copy.Pages[0].FindTextFields(true).Select(text => text.Text));
            document.Dispose();
            copy.Dispose();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ToolDropsApplyLayoutObjectEffectAndBackgroundToThePage()
        {
            // The main window with the document controller alone; it makes itself the documents'
            // synchronization context, which comes back after.
            IDocumentSynchronizationContext context = Document.SynchronizationContext;
            try
            {
                using (MainWindow window = new MainWindow(null, new Type[] { typeof(DocumentController) }))
                {
                    // Showing the window creates the handles the view's coordinate conversions
                    // need.
                    window.Show();
                    DocumentController controller = (DocumentController)window.SelectedController;
                    controller.Document = new PosterGenerator().CreateDocument(Preferences.Current.Layouts);
                    Page page = controller.Document.Pages[0];
                    DocumentView view = controller.DocumentEditorWidget.View;
                    // Layouts, effects, backgrounds, ornaments and objects, as the tool tabs list them.
                    DataView[] tools = controller.DocumentEditorWidget.Controls.OfType<TabControl>().Single().TabPages
                        .Cast<TabPage>().Select(tool => (DataView)tool.Controls[0]).ToArray();

                    // Each item is dropped on the middle of the frame, where the poster lies.
                    Rectangle frame = view.FrameRectangle;
                    // DragEventArgs carry screen coordinates, hence PointToScreen.
                    Point point = view.PointToScreen(new Point(frame.X + frame.Width / 2, frame.Y + frame.Height / 2));
                    // OnDragDrop is non-public, so it is invoked by reflection; no real drag takes
                    // place.
                    MethodInfo onDragDrop = typeof(DocumentView).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance);
                    Func<DataView, int, object> drop = (tool, index) =>
                    {
                        // Dragged from the tab as drawn on screen, which sizes the listed objects.
                        using (Bitmap screen = new Bitmap(tool.Width, tool.Height))
                            tool.DrawToBitmap(screen, new Rectangle(Point.Empty, tool.Size));
                        object item = tool.DataSource.GetDragItem(index);
                        onDragDrop.Invoke(view, new object[] { new DragEventArgs(new DataObject(item), 0, point.X, point.Y, DragDropEffects.Copy, DragDropEffects.Copy) });
                        return item;
                    };

                    Layout layout = LayoutData.Convert(drop(tools[0], 3));
                    // The page gets one image field for each image rule of the dropped layout.
                    Assert.Equal(layout.ImageRuleCount, page.FindImageFields(true).Count);
                    // A new image field between the layout's, which takes the effect dropped on it.
                    Graphic added = ObjectData.Convert(drop(tools[4], 0));
                    ImageField field = Assert.IsType<ImageField>(page.Graphics[page.Graphics.Count - 1]);
                    // The page holds a new ImageField, not the dragged object itself.
                    Assert.NotSame(added, field);
                    Effect effect = EffectData.Convert(drop(tools[1], 4));
                    // The effect is dropped at the same point, so it lands on the field just added
                    // there.
                    Assert.Equal(effect.ID, field.Effect?.ID);
                    Background background = BackgroundData.Convert(drop(tools[2], 1));
                    Assert.Same(background, page.Background);
                    // Detaches the document before the window is disposed.
                    controller.Document = null;
                }
            }
            finally
            {
                Document.SynchronizationContext = context;
            }
        }

        [Fact]
        public void PreviewPagesAPhotobookWithItsPhotoCoverAcrossTheFirstView()
        {
            string folder = NewFolder();
            PhotobookGenerator generator = new PhotobookGenerator { Cover = DocumentCover.Photo, Layout = PhotobookLayoutStyle.Few };
            for (int i = 0; i < 6; i++)
            {
                // The photos are written before CreateDocument runs, so every path exists.
                generator.Images.Add(Path.Combine(folder, "p" + i + ".jpg"));
                SavePhoto(generator.Images[i], 40, Color.Red);
            }
            Document book = generator.CreateDocument(Preferences.Current.Layouts);
            Assert.True(book.Open());

            using (DocumentPreviewDialog dialog = new DocumentPreviewDialog(book))
            {
                // The dialog's first control is a DocumentView whose paginator splits pages into
                // views.
                Paginator paginator = ((DocumentView)dialog.Controls[0]).Paginator;
                // The photo cover lies open across the first view, each half at the paper's size as an
                // empty slot is.
                Page cover = book.SpecialPages[PageStyle.PhotoCover];
                Assert.Equal(new[] { cover, cover }, paginator[0]);
                // Each cover half measures like an empty slot, so the first view has the size of
                // two null pages.
                Assert.Equal(paginator.GetLayoutSize(new Page[2], 0, Size.Empty), paginator.GetLayoutSize(paginator[0], 0, Size.Empty));
                // Then the pages, two to a view, with all the photos.
                Page[] pages = Enumerable.Range(1, paginator.Count - 1).SelectMany(i => paginator[i]).Where(p => p != null && p.Style == PageStyle.Regular).ToArray();
                Assert.Equal(book.Pages, pages);
                // Across the pages the image fields add up to the six photos.
                Assert.Equal(6, pages.Sum(p => p.FindImageFields(false).Count));
            }
            book.Dispose();
            Directory.Delete(folder, true);
        }
    }
}
