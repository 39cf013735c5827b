using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Fenrinix.Core;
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
            using (Bitmap bitmap = new Bitmap(width, 30))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                    g.Clear(color);
                bitmap.Save(file, ImageFormat.Jpeg);
            }
        }

        [Fact]
        public void PhotoPanelShowsTheFolderPhotosAndDragsLoadedOnes()
        {
            string folder = NewFolder();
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

                Photo photo = Assert.IsType<Photo>(view.DataSource.GetDataItem(1));
                // Not loaded yet: nothing to drop on a page.
                Assert.Null(view.DataSource.GetDragItem(1));
                photo.GetThumbnail();
                PhotoData data = Assert.IsType<PhotoData>(view.DataSource.GetDragItem(1));
                Assert.Equal(photo.Location, data.Location);
                Assert.Equal(new Size(41, 30), data.Size);

                // A loaded thumbnail is painted in its tile.
                using (Bitmap screen = new Bitmap(300, 200))
                {
                    view.DrawToBitmap(screen, new Rectangle(0, 0, 300, 200));
                    Rectangle tile = view.GetItemRect(1);
                    Color centre = screen.GetPixel(tile.X + tile.Width / 2, tile.Y + tile.Height / 2);
                    Assert.True(centre.R > 200 && centre.G < 60, centre.ToString());
                }

                view.SelectedIndex = 2;
                Assert.Same(library.DataSource[2], view.SelectedPhoto);

                // A new file in the folder reaches the view and clears the selection.
                SavePhoto(Path.Combine(folder, "p3.jpg"), 50, Color.Blue);
                library.DataSource.Refresh();
                Assert.Equal(4, view.ItemCount);
                Assert.Null(view.SelectedPhoto);
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public void FolderTreeListsDrivesAndSubfolders()
        {
            string root = NewFolder();
            Directory.CreateDirectory(Path.Combine(root, "Trips"));
            Directory.CreateDirectory(Path.Combine(root, "Pets"));
            Directory.CreateDirectory(Path.Combine(root, ".cache"));
            SavePhoto(Path.Combine(root, "Trips", "a.jpg"), 20, Color.Green);

            // Mono takes the desktop from XDG_DESKTOP_DIR: the tree's first node is then the test's folder.
            string desktop = Environment.GetEnvironmentVariable("XDG_DESKTOP_DIR");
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
            ImageField field = new ImageField();
            field.Bounds = new RectangleF(20, 20, 120, 80);
            page.Graphics.Add(field);
            using (Bitmap screen = new Bitmap(200, 200))
            {
                using (Graphics g = Graphics.FromImage(screen))
                {
                    Device device = new BitmapDevice(g, DeviceFlags.PaintBackground | DeviceFlags.PaintPlaceholdersWithoutImages,
                        new RectangleF(0, 0, 200, 200));
                    Assert.True(device.BeginPage(new SizeF(200, 200), new RectangleF(0, 0, 200, 200)));
                    page.Paint(device);
                    device.EndPage();
                }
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
            slider.Value = 5;
            Assert.Equal(10, slider.Value);
            slider.Value = 10;
            Assert.Equal(2, changes);
            // A maximum below the minimum takes the minimum and the value with it.
            slider.Maximum = 5;
            Assert.Equal(5, slider.Minimum);
            Assert.Equal(5, slider.Value);

            // The popup slider's source sizes the tiles of the views that share it, within its range.
            PopUpScaleSliderDataSource source = new PopUpScaleSliderDataSource(64, 192);
            using (PhotoDataView view = new PhotoDataView(source))
            {
                Assert.Equal(128, view.TileSize);
                source.Value = 1000;
                Assert.Equal(192, view.TileSize);
            }
        }
    }
}
