// STAND-IN for the Windows shell's system image list (SHGetFileInfo and the shell ImageList handle
// given to a TreeView), which Mono lacks. A managed ImageList holds two drawn icons, a folder and a
// drive, in the requested size; IconIndex picks one of them for a location.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Fenrinix.Win32
{
	public enum SystemImageListSize
	{
		LargeIcons,
		SmallIcons,
		ExtraLargeIcons
	}

	public class SystemImageList : IDisposable
	{
		private const int FolderIndex = 0;
		private const int DriveIndex = 1;

		private ImageList imageList;

		public SystemImageList(SystemImageListSize size)
		{
			int side = (size == SystemImageListSize.SmallIcons) ? 16 : (size == SystemImageListSize.LargeIcons) ? 32 : 48;

			imageList = new ImageList();
			imageList.ColorDepth = ColorDepth.Depth32Bit;
			imageList.ImageSize = new Size(side, side);
			imageList.Images.Add(DrawIcon(side, false));
			imageList.Images.Add(DrawIcon(side, true));
		}

		public ImageList ImageList
		{
			get { return imageList; }
		}

		/// <summary>
		/// A location of at most three characters ("C:\", "/", or the computer's empty location) is
		/// a drive, as FolderView takes it; anything else is a folder. forceLoad has nothing to
		/// load here.
		/// </summary>
		public int IconIndex(string location, bool forceLoad)
		{
			return (location == null || location.Length <= 3) ? DriveIndex : FolderIndex;
		}

		public void Dispose()
		{
			if (imageList != null)
			{
				imageList.Dispose();
				imageList = null;
			}
		}

		/// <summary>
		/// Drawn on a 16 unit grid and scaled to the side.
		/// </summary>
		private static Bitmap DrawIcon(int side, bool drive)
		{
			Bitmap bitmap = new Bitmap(side, side);
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				g.ScaleTransform(side / 16f, side / 16f);
				if (drive)
				{
					g.FillRectangle(Brushes.Silver, 1, 5, 14, 7);
					g.DrawRectangle(Pens.DimGray, 1, 5, 14, 7);
					g.FillRectangle(Brushes.LimeGreen, 11, 9, 2, 2);
				}
				else
				{
					g.FillRectangle(Brushes.Goldenrod, 1, 3, 6, 2);
					g.FillRectangle(Brushes.Gold, 1, 5, 14, 9);
					g.DrawRectangle(Pens.DarkGoldenrod, 1, 5, 14, 9);
				}
			}
			return bitmap;
		}
	}

	public static class SystemImageListHelper
	{
		/// <summary>
		/// Gives the tree the list's images, as its state images when forState is set.
		/// </summary>
		public static void SetTreeViewImageList(TreeView treeView, SystemImageList list, bool forState)
		{
			if (forState)
				treeView.StateImageList = list.ImageList;
			else
				treeView.ImageList = list.ImageList;
		}
	}
}
